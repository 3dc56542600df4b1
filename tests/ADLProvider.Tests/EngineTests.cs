/*
 * Calls the engine's UI entry points directly over a temporary workspace, without VsHost. The
 * refusal test arms an OK answer that reads each refusal box's text. It counts the Executing and
 * Executed events and the log changes around refused and accepted commands. The theory checks how
 * a full path is cut down to a workspace-relative one.
 */
namespace QuavaNex.VisualStudio.ADLProvider.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Windows.Forms;
    using QuavaNex.VisualStudio.ADELEWSViewUI;
    using QuavaNex.VisualStudio.CATSCMBase;
    using QuavaNex.VisualStudio.CATWSInterop;
    using Xunit;

    public class EngineTests
    {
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
                // These managers and the log service are shared instances, so the handlers are
                // removed in finally; otherwise they would go on counting events in later tests.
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
                    // With a.cs changed, a plain check-out is refused and its message points to
                    // -no_check. With that option it succeeds, the listing reads "2 a.cs" and the
                    // local text survives.
                    Assert.Contains("use -no_check", Refused(() => ADLEngineUI.AdlCheckOutUi(" \"a.cs\"", "")));
                    Assert.Equal(0, executed);
                    Assert.True(ADLEngineUI.AdlCheckOutUi(" \"a.cs\"", "-no_check"));
                    Assert.Equal("2 a.cs\n", ws.Adl("ls"));
                    Assert.Equal("changed\n", File.ReadAllText(ws.FullPath("a.cs")));

                    Assert.Contains("promote refused", Refused(() =>
                    {
                        // Promote first asks a question, answered Yes, and then shows its refusal.
                        // The handler returns nothing, so the lambda returns false to fit Refused.
                        AdlMenus.Instance()._OnPromote(null, null);
                        return false;
                    }, "Yes"));
                    Assert.Equal("2 a.cs\n", ws.Adl("ls"));
                    // Executing fires for every attempt, refused or not, while Executed fired
                    // once, for the accepted check-out.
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

        /// <summary>
        /// The "~x" row names a sibling folder whose name starts with the workspace path, so it
        /// stays whole: the cut needs a separator right after the workspace folder.
        /// </summary>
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
            // Read by reflection from the form's private msgbox_text field, so renaming that field
            // breaks these tests.
            Action<Form> read = form => message = (string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            // With a first answer, the question's handler arms the OK handler for the refusal box
            // that is shown after the question.
            if (firstAnswer == null)
                UiDriver.Answer("OK", read);
            else
                UiDriver.Answer(firstAnswer, question => UiDriver.Answer("OK", read));
            Assert.False(command());
            return message;
        }
    }
}
