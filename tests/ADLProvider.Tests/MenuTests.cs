/*
 * Runs each Solution Explorer menu command through the host that HostTest builds, then checks four
 * things: the engine's own record of the file through Status, the file on disk, the glyph, and the
 * commands recorded from ScmCommandExecuted. A test calls Open with the files to select. It queues
 * any dialog answer with UiDriver.Answer before Host.Exec, because the command shows its dialog
 * while Exec runs. Each test starts from the same fresh workspace and fresh recorded lists, since
 * HostTest builds them in its constructor and disposes them after every test.
 */
namespace QuavaNex.VisualStudio.ADLProvider.Tests
{
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using Microsoft.VisualStudio.Shell.Interop;
    using QuavaNex.VisualStudio.ADELEWSViewUI;
    using QuavaNex.VisualStudio.ADELEWSViewUI.Properties;
    using QuavaNex.VisualStudio.CATSCMBase;
    using Xunit;
    using CmdId = QuavaNex.VisualStudio.ADLProvider.GuidList.AdlProviderCmdId;

    /// <summary>
    /// The menu commands on Solution Explorer's selection, as Visual Studio's stand-in runs them.
    /// </summary>
    public sealed class MenuTests : HostTest
    {
        [Fact]
        public void CheckOut()
        {
            Open("in.cs");
            Host.Exec(CmdId.icmdCheckout);

            // Status 2 is the number the engine reports for out.cs, which the setup checks out, so
            // in.cs now matches a checked-out file.
            Assert.Equal(2, Status("in.cs"));
            Assert.False(Workspace.IsReadOnly("in.cs"));
            // Checking out keeps the content, which TestWorkspace writes as the file's own name;
            // carriage returns are stripped so the comparison holds with either line ending.
            Assert.Equal("in.cs\n", File.ReadAllText(Full("in.cs")).Replace("\r", ""));
            Assert.Equal(VsStateIcon.STATEICON_CHECKEDOUT, Glyph("in.cs"));
            Assert.Equal(new[] { "AdlCheckout \"~/in.cs\"" }, Executed);
        }

        [Fact]
        public void CheckOutPassesOverAFileMissingOnDisk()
        {
            Workspace.Write("gone.cs", "gone\n");
            Workspace.Adl("mk_elem gone.cs");
            Open("gone.cs", "in.cs");
            // The file is deleted only after Open, so it is still in the selection when the
            // command runs; in.cs must still be checked out.
            File.Delete(Full("gone.cs"));
            Host.Exec(CmdId.icmdCheckout);

            Assert.Equal(2, Status("in.cs"));
        }

        /// <summary>
        /// Enough files for two batches; the first one changed on disk, so every batch goes with
        /// -no_check.
        /// </summary>
        [Fact]
        public void CheckOutInBatchesTakesAChangedFile()
        {
            // Range(10, 20) yields 10 to 29, so there are 20 names, each 60 f's plus two digits
            // plus ".cs", which is 65 characters before the workspace folder is added.
            var files = Enumerable.Range(10, 20).Select(i => new string('f', 60) + i + ".cs").ToArray();
            foreach (var file in files)
            {
                Workspace.Write(file, file + "\n");
                Workspace.Adl("mk_elem " + file);
            }
            // Rewritten after mk_elem, so the file on disk differs from what the engine stored.
            Workspace.Write(files[0], "changed\n");
            Open(files);
            Host.Exec(CmdId.icmdCheckout);

            Assert.All(files, file => Assert.Equal(2, Status(file)));
            // The checkout must not replace the changed content with the engine's copy.
            Assert.Equal("changed\n", File.ReadAllText(Full(files[0])));
        }

        /// <summary>
        /// Each selected node is asked whether it is a virtual folder, not only the first one.
        /// </summary>
        [Fact]
        public void AFileSelectedAfterAVirtualFolderIsPartOfTheSelection()
        {
            Open();
            // The folder holds free.cs, so selecting it does not also select in.cs.
            Host.Solution.Project.AddFolder(Full("Sources"), Full("free.cs"));
            Host.Select("Sources", "in.cs");
            Host.Exec(CmdId.icmdCheckout);

            Assert.Equal(2, Status("in.cs"));
        }

        [Fact]
        public void MakePrivate()
        {
            Open("in.cs");
            Host.Exec(CmdId.icmdPriv);

            Assert.Equal(4, Status("in.cs"));
            Assert.False(Workspace.IsReadOnly("in.cs"));
            Assert.Equal(VsStateIcon.STATEICON_CHECKEDOUTSHAREDOTHER, Glyph("in.cs"));
            Assert.Equal(new[] { "AdlMakePrivate \"~/in.cs\"" }, Executed);
        }

        /// <summary>
        /// With Yes, a public checkout is undone with AdlUncheckOut and a private one with
        /// AdlRmPrivateCheckout; with No, out.cs keeps status 2 and nothing is recorded.
        /// </summary>
        [Theory]
        [InlineData("out.cs", "Yes", 1, "AdlUncheckOut \"~/out.cs\"")]
        [InlineData("priv.cs", "Yes", 1, "AdlRmPrivateCheckout \"~/priv.cs\"")]
        [InlineData("out.cs", "No", 2, null)]
        public void UndoCheckOutOnceConfirmed(string file, string answer, int status, string executed)
        {
            Open(file);
            UiDriver.Answer(answer);
            Host.Exec(CmdId.icmdUnCheckout);

            Assert.Equal(status, Status(file));
            // The file is read-only exactly when it is back to status 1, checked in.
            Assert.Equal(status == 1, Workspace.IsReadOnly(file));
            Assert.Equal(status == 1 ? VsStateIcon.STATEICON_CHECKEDIN : VsStateIcon.STATEICON_CHECKEDOUT, Glyph(file));
            Assert.Equal(executed == null ? new string[0] : new[] { executed }, Executed);
        }

        [Fact]
        public void CheckIn()
        {
            Workspace.Write("out.cs", "v2\n");
            // Set before Open, so the command runs with this responsible already in the settings.
            Settings1.Default.Responsible = "alice";
            Open("out.cs");
            Host.Exec(CmdId.icmdCheckin);

            Assert.Equal(1, Status("out.cs"));
            Assert.True(Workspace.IsReadOnly("out.cs"));
            // The history's second line must start with revision 2 and the responsible set above,
            // which shows the check-in used the settings value.
            Assert.StartsWith("2 alice", Workspace.Adl("hist out.cs").Split('\n')[1]);
            Assert.Equal(VsStateIcon.STATEICON_CHECKEDIN, Glyph("out.cs"));
            Assert.Equal(new[] { "AdlCheckin \"~/out.cs\"" }, Executed);
        }

        [Theory]
        [InlineData("Yes", "out.cs\n")]
        [InlineData("No", "lost\n")]
        public void ForgetLocalChangesOnceConfirmed(string answer, string content)
        {
            // The local change is made before opening; Yes brings back the stored content
            // "out.cs\n", and No keeps "lost\n".
            Workspace.Write("out.cs", "lost\n");
            Open("out.cs");
            UiDriver.Answer(answer);
            Host.Exec(CmdId.icmdForget);

            Assert.Equal(content, File.ReadAllText(Full("out.cs")).Replace("\r", ""));
            Assert.Equal(answer == "Yes", Workspace.IsReadOnly("out.cs"));
            Assert.Equal(answer == "Yes" ? new[] { "AdlRemoveWork \"~/out.cs\"" } : new string[0], Executed);
        }

        [Fact]
        public void AddToSourceControl()
        {
            Open("free.cs");
            Host.Exec(CmdId.icmdAddToSourceControl);

            Assert.Equal(1, Status("free.cs"));
            Assert.Equal(VsStateIcon.STATEICON_CHECKEDIN, Glyph("free.cs"));
            Assert.Equal(new[] { "AdlCreateEntry \"~/free.cs\"" }, Executed);
        }

        [Fact]
        public void RemoveFromSourceControlOnceConfirmed()
        {
            Open("in.cs");
            UiDriver.Answer("Yes");
            Host.Exec(CmdId.icmdRmv);

            Assert.Equal(0, Status("in.cs"));
            // AdlDico is keyed by the path relative to the workspace, so removal must also drop
            // the key "in.cs".
            Assert.False(AdlAdeleServices.Instance.AdlDico.ContainsKey("in.cs"));
            Assert.False(File.Exists(Full("in.cs")));
            Assert.DoesNotContain(Full("in.cs"), Host.Solution.Project.Files);
            Assert.Equal(new[] { "AdlDeleteEntry \"~/in.cs\"" }, Executed);
        }

        /// <summary>
        /// The file moved is the active document, or the one selected in Solution Explorer while
        /// out.cs is the active document; out.cs stays open. Cancel moves nothing.
        /// </summary>
        [Theory]
        [InlineData(false, "OK")]
        [InlineData(true, "OK")]
        [InlineData(false, "Cancel")]
        public void MoveAsksTheNewNameAndReopensTheFile(bool otherActive, string answer)
        {
            Open("in.cs");
            Host.Dte.OpenFile(Full("in.cs"), EnvDTE.Constants.vsViewKindPrimary);
            if (otherActive)
            {
                Host.Dte.OpenFile(Full("out.cs"), EnvDTE.Constants.vsViewKindPrimary);
                Host.Dte.SolutionExplorerWindow.Activate();
            }
            // The callback fills the dialog's first text box with the new relative name before the
            // answer button is pressed.
            UiDriver.Answer(answer, form => UiDriver.Find<TextBox>(form, t => true).Text = "sub/moved.cs");
            Host.Exec(CmdId.icmdMove);

            var moved = answer == "OK";
            var open = Full(moved ? "sub/moved.cs" : "in.cs");
            Assert.Equal(moved ? 0 : 1, Status("in.cs"));
            Assert.Equal(moved ? 1 : 0, Status("sub/moved.cs"));
            Assert.Equal(moved, File.Exists(Full("sub/moved.cs")));
            Assert.Equal(moved, AdlAdeleServices.Instance.AdlDico.ContainsKey("sub/moved.cs"));
            Assert.NotEqual(moved, AdlAdeleServices.Instance.AdlDico.ContainsKey("in.cs"));
            // When out.cs was opened second it stays first in the list, and the moved or unmoved
            // file follows it.
            Assert.Equal(otherActive ? new[] { Full("out.cs"), open } : new[] { open }, Host.Dte.OpenFiles);
            Assert.Equal(moved ? new[] { "AdlMoveRenameEntry \"~/in.cs\" \"~/sub/moved.cs\"" } : new string[0], Executed);
        }

        [Theory]
        [InlineData(CmdId.icmdCompare, "out.cs", "adl diff", "+changed")]
        [InlineData(CmdId.icmdSCMCompare, "in.cs", "adl diff -prev", "+v2")]
        [InlineData(CmdId.icmdSCMHistory, "in.cs", "adl hist", "2 ")]
        public void ComparisonsShowTheEnginesAnswerInAWindow(CmdId command, string file, string title, string text)
        {
            // The setup leaves out.cs changed on disk and commits in.cs as revision 2 with "v2",
            // so each command has a difference or a history entry to show.
            Workspace.Write("out.cs", "changed\n");
            Workspace.Adl("co in.cs");
            Workspace.Write("in.cs", "v2\n");
            Workspace.Adl("ci in.cs");
            Open(file);
            Host.Exec(command);

            // The engine's answer opens in a new form, which the test takes as the last one in
            // Application.OpenForms.
            var window = Application.OpenForms.Cast<Form>().Last();
            var shown = UiDriver.Find<TextBox>(window, t => true).Text;
            window.Close();
            Assert.StartsWith(title + " \"", window.Text);
            Assert.Contains(text, shown);
        }

        /// <summary>
        /// Synchronising restores in.cs to its stored content. solve_merge keeps the stale text and
        /// is recorded with no element path after the space. promote needs a Yes and records all
        /// three elements, leaving in.cs at status 8.
        /// </summary>
        [Theory]
        [InlineData(CmdId.icmdSynchro, "adl sync", "in.cs\n", 1, "AdlModifyEntry \"~/in.cs\"")]
        [InlineData(CmdId.icmdSolveMerge, "adl solve_merge", "stale\n", 1, "AdlImportModifyEntry ")]
        [InlineData(CmdId.icmdPromote, "adl promote", "stale\n", 8, "AdlPromote \"~/in.cs\" \"~/out.cs\" \"~/priv.cs\"")]
        public void WorkspaceCommandsRunTheEngine(CmdId command, string line, string content, int status, string executed)
        {
            // Undoing both checkouts leaves every element checked in; only in.cs then differs on
            // disk.
            Workspace.Adl("unco out.cs");
            Workspace.Adl("rm_priv priv.cs");
            Workspace.Write("in.cs", "stale\n");
            Open();
            if (command == CmdId.icmdPromote)
                UiDriver.Answer("Yes");
            Host.Exec(command);

            // Shown collects what the host printed, which must include the engine command line
            // that was run.
            Assert.Contains(line + "\n", Shown.ToString().Replace("\r", ""));
            Assert.Equal(content, File.ReadAllText(Full("in.cs")).Replace("\r", ""));
            Assert.Equal(status, Status("in.cs"));
            // The engine's number, cast to SourceControlStatus, must equal the provider's cached
            // entry, so the cache is refreshed after the command.
            Assert.Equal((SourceControlStatus)status, AdlAdeleServices.Instance.AdlDico["in.cs"]);
            Assert.Equal(new[] { executed }, Executed);
        }

        [Fact]
        public void ScmWindowShowsTheLogOnceItHasOne()
        {
            Open();
            // Before any engine command there is no log, so the active window stays Solution
            // Explorer.
            Host.Exec(CmdId.icmdCheckerSpy);
            Assert.Same(Host.Dte.SolutionExplorerWindow, Host.Dte.Active);

            Host.Exec(CmdId.icmdSynchro);
            Host.Exec(CmdId.icmdCheckerSpy);
            Assert.Same(Host.Dte.OutputToolWindow, Host.Dte.Active);
        }
    }
}
