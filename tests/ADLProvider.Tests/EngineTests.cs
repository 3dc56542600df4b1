namespace QuavaNex.VisualStudio.ADLProvider.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Forms;
    using QuavaNex.VisualStudio.ADELEWSViewUI;
    using QuavaNex.VisualStudio.ADELEWSViewUI.Properties;
    using QuavaNex.VisualStudio.CATSCMBase;
    using QuavaNex.VisualStudio.CATWSInterop;
    using Xunit;

    public class EngineTests
    {
        private static Dictionary<string, SourceControlStatus> Dico
        {
            get { return AdlAdeleServices.Instance.AdlDico; }
        }

        [Fact]
        public void MenuCommands_RunTheEngine_KeepStatuses_AndRaiseEvents()
        {
            using (var ws = new TestWorkspace("a.cs", "b.cs"))
            {
                ws.Adl("mk_elem a.cs");
                ws.Adl("mk_elem b.cs");
                AdlAdeleServices.Instance.RefreshLsOutDictionary();
                var events = new List<string>();
                EventHandler<ScmEventArgs> record = (sender, e) => events.Add(e.ScmCmdId + " " + ((ScmActionEventArgs)e).ElementPath.Replace(ws.Path, "~"));
                ScmEventManager.Instance().ScmCommandExecuted += record;
                try
                {
                    Assert.True(ADLEngineUI.AdlCheckOutUi(" \"a.cs\" \"b.cs\"", ""));
                    Assert.Equal("2 a.cs\n2 b.cs\n", ws.Adl("ls"));
                    Assert.False(ws.IsReadOnly("a.cs"));
                    Assert.Equal(SourceControlStatus.SCS_CHECKEDOUT, Dico["b.cs"]);

                    Assert.True(ADLEngineUI.AdlUncheckOutUi(" \"b.cs\""));
                    Assert.True(ADLEngineUI.AdlMakePrivateUi(" \"b.cs\"", ""));
                    Assert.Equal("2 a.cs\n4 b.cs\n", ws.Adl("ls"));
                    Assert.Equal(SourceControlStatus.SCS_PRIVATE, Dico["b.cs"]);
                    Assert.True(ADLEngineUI.AdlRemovePrivateUi(" \"b.cs\""));
                    Assert.True(ws.IsReadOnly("b.cs"));

                    ws.Write("a.cs", "a2\n");
                    Settings1.Default.Responsible = "alice";
                    Assert.True(ADLEngineUI.AdlCheckInUi(ws.FullPath("a.cs"), ""));
                    Assert.StartsWith("2 alice", ws.Adl("hist a.cs").Split('\n')[1]);
                    Assert.Equal("1 a.cs\n1 b.cs\n", ws.Adl("ls"));
                    Assert.True(ws.IsReadOnly("a.cs"));
                    Assert.Equal(SourceControlStatus.SCS_CHECKEDIN, Dico["a.cs"]);

                    Assert.True(ADLEngineUI.AdlCompareUi(ws.FullPath("a.cs"), 1));
                    var window = Application.OpenForms.Cast<Form>().Last();
                    Assert.Contains("+a2", UiDriver.Find<TextBox>(window, t => t.ReadOnly).Text);
                    window.Close();

                    Assert.True(ADLEngineUI.AdlCheckOutUi(" \"a.cs\"", ""));
                    ws.Write("a.cs", "lost\n");
                    Assert.True(ADLEngineUI.AdlForgetChangeUi(" \"a.cs\"", " -local -all_chg"));
                    Assert.Equal("a2\n", File.ReadAllText(ws.FullPath("a.cs")));
                    Assert.True(ws.IsReadOnly("a.cs"));

                    UiDriver.Answer("Cancel");
                    Assert.Equal("", ADLEngineUI.AdlMoveUi("a.cs", ""));
                    UiDriver.Answer("OK", form => UiDriver.Find<TextBox>(form, t => t.Text == "a.cs").Text = "sub/c.cs");
                    Assert.Equal(ws.FullPath("sub/c.cs"), ADLEngineUI.AdlMoveUi("a.cs", ""));
                    Assert.Equal("1 b.cs\n1 sub/c.cs\n", ws.Adl("ls"));
                    Assert.Equal(new[] { "b.cs", "sub/c.cs" }, Dico.Keys.OrderBy(k => k));

                    Assert.True(ADLEngineUI.AdlRemoveUi(ws.FullPath("sub/c.cs")));
                    Assert.Equal("1 b.cs\n", ws.Adl("ls"));
                    Assert.Equal(new[] { "b.cs" }, Dico.Keys);

                    ws.Write("b.cs", "stale\n");
                    Assert.True(ADLEngineUI.AdlSyncUi());
                    Assert.Equal("b.cs" + Environment.NewLine, File.ReadAllText(ws.FullPath("b.cs")));

                    UiDriver.Answer("Yes");
                    AdlMenus.Instance()._OnPromote(null, null);
                    Assert.Equal("8 b.cs\n", ws.Adl("ls"));
                    Assert.Equal(SourceControlStatus.SCS_PUBLISHED, Dico["b.cs"]);
                }
                finally
                {
                    ScmEventManager.Instance().ScmCommandExecuted -= record;
                    Settings1.Default.Responsible = "";
                }

                Assert.Equal(new[]
                {
                    "AdlCheckout \"~/a.cs\" \"~/b.cs\"", "AdlUncheckOut \"~/b.cs\"", "AdlMakePrivate \"~/b.cs\"",
                    "AdlRmPrivateCheckout \"~/b.cs\"", "AdlCheckin \"~/a.cs\"", "AdlCheckout \"~/a.cs\"", "AdlRemoveWork \"~/a.cs\"",
                    "AdlMoveRenameEntry \"~/a.cs\" \"~/sub/c.cs\"", "AdlDeleteEntry \"~/sub/c.cs\"", "AdlModifyEntry \"~/b.cs\"",
                    "AdlPromote \"~/b.cs\""
                }, events);
            }
        }

        [Fact]
        public void Refusals_AreShownLogged_AndRaiseNoExecutedEvent()
        {
            using (var ws = new TestWorkspace("a.cs"))
            {
                ws.Adl("mk_elem a.cs");
                var executing = new List<AdlCommands>();
                var executed = 0;
                var logChanges = 0;
                EventHandler<ScmEventArgs> before = (sender, e) => executing.Add(e.ScmCmdId);
                EventHandler<ScmEventArgs> after = (sender, e) => executed++;
                EventHandler logged = (sender, e) => logChanges++;
                ScmEventManager.Instance().ScmCommandExecuting += before;
                ScmEventManager.Instance().ScmCommandExecuted += after;
                AdlAdeleServices.Instance.ScmLogChanged += logged;
                try
                {
                    Assert.Equal("adl: a.cs: not checked out", Refused(() => ADLEngineUI.AdlCheckInUi(ws.FullPath("a.cs"), "")));
                    Assert.Contains("adl ci \"" + ws.FullPath("a.cs") + "\"", AdlAdeleServices.Instance.ScmLog);
                    Assert.Contains("adl: a.cs: not checked out", AdlAdeleServices.Instance.ScmLog);
                    Assert.True(logChanges >= 2);

                    ws.Write("a.cs", "changed\n");
                    Assert.Contains("use -no_check", Refused(() => ADLEngineUI.AdlCheckOutUi(" \"a.cs\"", "")));
                    Assert.Equal(0, executed);
                    Assert.True(ADLEngineUI.AdlCheckOutUi(" \"a.cs\"", "-no_check"));
                    Assert.Equal("2 a.cs\n", ws.Adl("ls"));
                    Assert.Equal("changed\n", File.ReadAllText(ws.FullPath("a.cs")));

                    Assert.Contains("promote refused", Refused(() =>
                    {
                        AdlMenus.Instance()._OnPromote(null, null);
                        return false;
                    }, "Yes"));
                    Assert.Equal("2 a.cs\n", ws.Adl("ls"));
                    Assert.Equal("AdlCheckin AdlCheckout AdlCheckout AdlPromote", string.Join(" ", executing));
                    Assert.Equal(1, executed);
                }
                finally
                {
                    ScmEventManager.Instance().ScmCommandExecuting -= before;
                    ScmEventManager.Instance().ScmCommandExecuted -= after;
                    AdlAdeleServices.Instance.ScmLogChanged -= logged;
                }
            }
        }

        [Theory]
        [InlineData("sub/a.cs", "sub/a.cs")]
        [InlineData("~/sub/a.cs", "sub/a.cs")]
        [InlineData("~x/a.cs", "~x/a.cs")]
        public void FromFullPathToRelative_CutsOnlyTheWorkspaceFolder(string path, string relative)
        {
            using (var ws = new TestWorkspace())
                Assert.Equal(relative.Replace("~", ws.Path), CatToolServices.FromFullPathToRelative(path.Replace("~", ws.Path)));
        }

        /// <summary>
        /// Runs a command that the engine refuses; returns the message shown, after answering the
        /// question the command asks first, if any.
        /// </summary>
        private static string Refused(Func<bool> command, string firstAnswer = null)
        {
            string message = null;
            Action<Form> read = form => message = (string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            if (firstAnswer == null)
                UiDriver.Answer("OK", read);
            else
                UiDriver.Answer(firstAnswer, question => UiDriver.Answer("OK", read));
            Assert.False(command());
            return message;
        }
    }
}
