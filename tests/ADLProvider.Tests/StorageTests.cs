/*
 * Drives AdlProviderStorage through one workspace the way the service calls it, covering status
 * lookup, adding files, check-in after a check-out, rename and remove. Each step is verified both
 * by the status the storage reports and by what the adl command prints in the workspace. All steps
 * share one TestWorkspace, so each assertion depends on the state left by the steps before it.
 */
namespace QuavaNex.VisualStudio.ADLProvider.Tests
{
    using System.IO;
    using QuavaNex.VisualStudio.CATSCMBase;
    using Xunit;

    public class StorageTests
    {
        [Fact]
        public void Storage_AsTheServiceCallsIt_KeepsTheEngineAndTheStatuses()
        {
            using (var ws = new TestWorkspace("old.cs", "a.cs", "sub/b.cs"))
            {
                // old.cs becomes an element through adl directly, before the storage exists, so
                // the first status read must find an element that the storage did not add itself.
                ws.Adl("mk_elem old.cs");
                var storage = new AdlProviderStorage();
                Assert.Equal(SourceControlStatus.SCS_CHECKEDIN, storage.GetFileStatus(ws.FullPath("old.cs")));
                Assert.Equal(SourceControlStatus.Unknown, storage.GetFileStatus(ws.FullPath("a.cs")));

                storage.AddFilesToStorage(new[] { ws.FullPath("a.cs"), ws.FullPath("sub/b.cs") });
                // After the add, all three files are listed, including the one under sub.
                Assert.Equal("1 a.cs\n1 old.cs\n1 sub/b.cs\n", ws.Adl("ls"));
                Assert.Equal(SourceControlStatus.SCS_CHECKEDIN, storage.GetFileStatus(ws.FullPath("sub/b.cs")));
                Assert.True(ws.IsReadOnly("a.cs"));

                ws.Adl("co a.cs");
                ws.Write("a.cs", "v2\n");
                // The path is passed wrapped in double quotes, and the status lookup that follows
                // uses the unquoted path, so the storage must match the two.
                storage.UpdateElementStatus("\"" + ws.FullPath("a.cs") + "\"");
                Assert.Equal(SourceControlStatus.SCS_CHECKEDOUT, storage.GetFileStatus(ws.FullPath("a.cs")));
                AdlProviderStorage.CheckInFile(ws.FullPath("a.cs"));
                Assert.Equal("1 a.cs\n", ws.Adl("ls a.cs"));
                // Index 1 is the second line of the hist output; after the check-in it must start
                // with "2 ".
                Assert.StartsWith("2 ", ws.Adl("hist a.cs").Split('\n')[1]);
                Assert.Equal(SourceControlStatus.SCS_CHECKEDIN, storage.GetFileStatus(ws.FullPath("a.cs")));
                Assert.True(ws.IsReadOnly("a.cs"));

                Assert.True(storage.RenameFileInStorage(ws.FullPath("old.cs"), ws.FullPath("new.cs")));
                Assert.Equal("1 a.cs\n1 new.cs\n1 sub/b.cs\n", ws.Adl("ls"));
                Assert.True(File.Exists(ws.FullPath("new.cs")));
                Assert.Equal(SourceControlStatus.SCS_CHECKEDIN, storage.GetFileStatus(ws.FullPath("new.cs")));
                // After the rename the old path must report Unknown, so the storage cannot keep
                // its earlier checked-in status.
                Assert.Equal(SourceControlStatus.Unknown, storage.GetFileStatus(ws.FullPath("old.cs")));

                storage.RemoveFile(ws.FullPath("sub/b.cs"));
                Assert.Equal("1 a.cs\n1 new.cs\n", ws.Adl("ls"));
                Assert.Equal(SourceControlStatus.Unknown, storage.GetFileStatus(ws.FullPath("sub/b.cs")));
            }
        }
    }
}
