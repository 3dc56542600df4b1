/*
 * Asks the provider hosted in VsHost the questions Visual Studio asks before an edit, save,
 * rename, delete or add, over the fixture's files in.cs, out.cs, priv.cs and free.cs. Most
 * theories set a policy, arm a dialog answer where one is expected and call the provider or the
 * host. They then check the verdict, the element's status and the file's read-only bit. In the
 * edit and save tests, status 1 is asserted together with a read-only file.
 */
namespace QuavaNex.VisualStudio.ADLProvider.Tests
{
    using System.IO;
    using System.Windows.Forms;
    using Microsoft.VisualStudio.Shell.Interop;
    using Xunit;

    /// <summary>
    /// The questions Visual Studio asks the provider before a file is edited, saved, renamed,
    /// deleted or added, as the stand-in asks them.
    /// </summary>
    public sealed class GuardTests : HostTest
    {
        /// <summary>
        /// Arms the answer to the checked-in file's dialog: Cancel, or OK on the named choice.
        /// </summary>
        private static void Answer(string choice)
        {
            // A null choice arms nothing. The ampersand is stripped because radio button texts may
            // carry a mnemonic marker.
            if (choice == "Cancel")
                UiDriver.Answer("Cancel");
            else if (choice != null)
                UiDriver.Answer("OK", form => UiDriver.Find<RadioButton>(form, r => r.Text.Replace("&", "") == choice).Checked = true);
        }

        /// <summary>
        /// Policies 1 and 4 check out without asking, to status 2 and 4. Policy 5 allows the edit
        /// with info 4 but leaves status 1 and the file read-only. Policy 0 asks, and Cancel
        /// refuses. With flags 16 and no answer armed, the edit is refused with info 320; with
        /// flags 4, the file is checked out.
        /// </summary>
        [Theory]
        [InlineData(1, 0u, null, 0u, 1u, 2)]
        [InlineData(4, 0u, null, 0u, 1u, 4)]
        [InlineData(5, 0u, null, 0u, 4u, 1)]
        [InlineData(0, 0u, "Private check out", 0u, 1u, 4)]
        [InlineData(0, 0u, "Cancel", 1u, 0u, 1)]
        [InlineData(0, 16u, null, 1u, 320u, 1)]
        [InlineData(0, 4u, null, 0u, 1u, 2)]
        [InlineData(1, 0u, null, 0u, 1u, 2, true)]
        public void EditingACheckedInFileFollowsThePolicy(int policy, uint flags, string choice, uint verdict, uint info, int status, bool checkedInOutside = false)
        {
            // Checked out when the solution opens, then checked in outside Visual Studio.
            if (checkedInOutside)
                Workspace.Adl("co in.cs");
            // Opening while in.cs is checked out and checking it in afterwards means the provider
            // has to see the current status, not the one at open.
            Open();
            if (checkedInOutside)
                Workspace.Adl("unco in.cs");
            Policy(policy);
            Answer(choice);
            uint gotVerdict, gotInfo;
            Host.Provider.QueryEditFiles(flags, 1, new[] { Full("in.cs") }, new uint[1], null, out gotVerdict, out gotInfo);

            Assert.Equal(verdict, gotVerdict);
            Assert.Equal(info, gotInfo);
            Assert.Equal(status, Status("in.cs"));
            Assert.Equal(status == 1, Workspace.IsReadOnly("in.cs"));
        }

        [Theory]
        [InlineData("Yes", 0u)]
        [InlineData("No", 1u)]
        public void EditingAReadOnlyUncontrolledFileAsks(string answer, uint verdict)
        {
            // Yes gives verdict 0 and clears the read-only bit; No gives verdict 1 and leaves it
            // set.
            File.SetAttributes(Full("free.cs"), FileAttributes.ReadOnly);
            Start(answer);
            Host.OpenWorkspace();
            uint gotVerdict, info;
            Host.Provider.QueryEditFiles(0, 1, new[] { Full("free.cs") }, new uint[1], null, out gotVerdict, out info);

            Assert.Equal(verdict, gotVerdict);
            Assert.Equal(verdict == 1, Workspace.IsReadOnly("free.cs"));
            Assert.Contains("read-only and not under source control", Shown.ToString());
        }

        /// <summary>
        /// Flags 1 under policy 0 save at once, leaving status 1; Cancel returns 1 and keeps the
        /// file read-only.
        /// </summary>
        [Theory]
        [InlineData(1, 0u, null, 0u, 2)]
        [InlineData(4, 0u, null, 0u, 4)]
        [InlineData(5, 0u, null, 0u, 1)]
        [InlineData(0, 1u, null, 0u, 1)]
        [InlineData(0, 0u, "Private check out", 0u, 4)]
        [InlineData(0, 0u, "Cancel", 1u, 1)]
        public void SavingACheckedInFileFollowsThePolicy(int policy, uint flags, string choice, uint result, int status)
        {
            Open();
            Policy(policy);
            Answer(choice);
            uint got;
            Host.Provider.QuerySaveFile(Full("in.cs"), flags, null, out got);

            Assert.Equal(result, got);
            Assert.Equal(status, Status("in.cs"));
            Assert.Equal(result == 1, Workspace.IsReadOnly("in.cs"));
        }

        /// <summary>
        /// out.cs saves with result 0 and is left writable. free.cs returns 2, stays read-only and
        /// shows the read-only message.
        /// </summary>
        [Theory]
        [InlineData("out.cs", 0u)]
        [InlineData("free.cs", 2u)]
        public void SavingAReadOnlyFileThatIsNotCheckedIn(string file, uint result)
        {
            File.SetAttributes(Full(file), FileAttributes.ReadOnly);
            Start("OK");
            Host.OpenWorkspace();
            uint got;
            Host.Provider.QuerySaveFiles(0, 1, new[] { Full(file) }, new uint[1], null, out got);

            Assert.Equal(result, got);
            Assert.Equal(result == 2, Workspace.IsReadOnly(file));
            Assert.Equal(result == 2, Shown.ToString().Contains("A file is Read only: " + Full(file)));
        }

        [Theory]
        [InlineData("in.cs", false)]
        [InlineData("out.cs", false)]
        [InlineData("priv.cs", false)]
        [InlineData("free.cs", true)]
        public void OnlyUncontrolledFilesAreRenamedAndDeleted(string file, bool allowed)
        {
            // Host.Rename moves the file only when the provider's rename query keeps RenameOK.
            // Edit.Delete then acts on what Select chose: the new name after an allowed rename,
            // otherwise the original, which must survive.
            Open();
            Assert.Equal(allowed, Host.Rename(file, "renamed.cs"));
            Assert.Equal(allowed, File.Exists(Full("renamed.cs")));

            Host.Select(allowed ? "renamed.cs" : file);
            Host.Dte.ExecuteCommand("Edit.Delete", "");
            Assert.Equal(!allowed, File.Exists(Full(file)));
            Assert.False(File.Exists(Full("renamed.cs")));
        }

        [Fact]
        public void TheEngineMovesAControlledFileRenamedInTheProject()
        {
            // The file and the project entry are moved first, and then only the after-rename
            // notice reaches the provider, which has to move the element too. After that, in.cs
            // reports status 0 and moved.cs reports 1.
            Open();
            File.Move(Full("in.cs"), Full("moved.cs"));
            Host.Solution.Project.Rename(Full("in.cs"), Full("moved.cs"));
            Host.Provider.OnAfterRenameFiles(1, 1, new[] { (IVsProject)Host.Solution.Project.Proxy }, new[] { 0 }, new[] { Full("in.cs") }, new[] { Full("moved.cs") }, new VSRENAMEFILEFLAGS[1]);

            Assert.Equal(0, Status("in.cs"));
            Assert.Equal(1, Status("moved.cs"));
            Assert.True(File.Exists(Full("moved.cs")));
            Assert.False(File.Exists(Full("in.cs")));
        }

        [Fact]
        public void AddedFilesGetGlyphs()
        {
            // NewFile reports the file through the documents sink that the package advised, and
            // then its glyph is read.
            Open();
            Host.NewFile("added.cs", "added");
            Assert.Equal(VsStateIcon.STATEICON_BLANK, Glyph("added.cs"));
        }
    }
}
