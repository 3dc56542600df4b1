/*
 * Tests ScmWorkspaceUIService, built by NewService over concrete message, file, workspace and
 * legacy client services. The tests check that setting a workspace updates CatToolServices'
 * current path and the recent-workspaces file, and that a missing folder is refused without
 * changing either. They also check what the object browser window lists. Each TestWorkspace
 * constructor makes its folder current, so checks on the current path compare against the state
 * that construction left.
 */
namespace QuavaNex.VisualStudio.ADLProvider.Tests
{
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using QuavaNex.VisualStudio.ADLProvider.Services;
    using QuavaNex.VisualStudio.CATSCMBase;
    using QuavaNex.VisualStudio.Common.Foundation.Services;
    using QuavaNex.VisualStudio.Common.Package.Services;
    using QuavaNex.VisualStudio.IDE.Package.Shell.Views.ObjectBrowser;
    using QuavaNex.VisualStudio.Scm.Application.Services;
    using QuavaNex.VisualStudio.Scm.Business.Model;
    using Xunit;

    /// <summary>
    /// The workspace services as Initialize joins them.
    /// </summary>
    public class WorkspaceTests
    {
        /// <summary>
        /// A new service per test. State that outlives it sits in singletons such as
        /// CatToolServices.Instance and WsMRU.
        /// </summary>
        private static ScmWorkspaceUIService NewService()
        {
            return new ScmWorkspaceUIService(new MessageService(), new WorkspaceService(new FileService(), new ScmClientLegacyService()));
        }

        [Fact]
        public void SetWorkspaceMakesTheFolderCurrentAndMostRecent()
        {
            using (var first = new TestWorkspace())
            using (var second = new TestWorkspace())
            {
                var service = NewService();
                service.SetWorkspace(new Workspace { Path = first.Path });
                service.SetWorkspace(new Workspace { Path = second.Path });
                // Setting first, then second, then first again must leave first at the top and
                // second next. The repeated folder moves to the top instead of being added twice.
                service.SetWorkspace(new Workspace { Path = first.Path });

                Assert.Equal(first.Path, CatToolServices.Instance.CurrentWorkspacePath);
                var recent = File.ReadAllLines(WsMRU.FileName);
                Assert.Equal(new[] { first.Path, second.Path }, recent.Take(2));
                // With a value, Assert.Single checks that first.Path appears exactly once in the
                // whole file, not only in the first two lines.
                Assert.Single(recent, first.Path);
            }
        }

        [Fact]
        public void SetWorkspaceRefusesAMissingFolder()
        {
            using (var workspace = new TestWorkspace())
            {
                var missing = workspace.FullPath("missing");
                // The path lies inside the workspace folder but is never created.
                Assert.Throws<DirectoryNotFoundException>(() => NewService().SetWorkspace(new Workspace { Path = missing }));
                // The current path is still the one the TestWorkspace constructor set, so the
                // refused call left it unchanged.
                Assert.Equal(workspace.Path, CatToolServices.Instance.CurrentWorkspacePath);
                Assert.DoesNotContain(missing, WsMRU.Instance.ScmWsRU.Select(info => info.Path));
            }
        }

        [Fact]
        public void ShowObjectBrowserListsTheWorkspace()
        {
            using (var workspace = new TestWorkspace("src/a.cpp", "doc/readme.txt", "top.txt"))
            {
                var service = NewService();
                service.SetWorkspace(new Workspace { Path = workspace.Path });
                service.SetBuildTime("win_b64");
                service.SetRunTime("intel_a");
                // The labels come first, top to bottom, then the list items. Only the folders doc
                // and src are listed, in that order, and the top-level file top.txt is left out.
                Assert.Equal(new[] { "Workspace: " + workspace.Path, "Build time: win_b64", "Run time: intel_a", "doc", "src" }, ShowObjectBrowser(service));
            }
        }

        [Fact]
        public void ShowObjectBrowserBeforeAnyWorkspaceListsNothing()
        {
            // With no workspace, build time or run time set on this service, the three labels show
            // empty values and the list has no items.
            Assert.Equal(new[] { "Workspace: ", "Build time: ", "Run time: " }, ShowObjectBrowser(NewService()));
        }

        /// <summary>
        /// Opens the browser, reads its lines top down and then its list, and closes it.
        /// </summary>
        private static string[] ShowObjectBrowser(ScmWorkspaceUIService service)
        {
            service.ShowObjectBrowser();
            // Single fails if another ObjectBrowser is still open, which is why every call closes
            // its window.
            var browser = Application.OpenForms.OfType<ObjectBrowser>().Single();
            try
            {
                Assert.True(browser.Visible);
                var lines = browser.Controls.OfType<Label>().OrderBy(label => label.Top).Select(label => label.Text);
                // Find with a match that is always true returns the first ListBox anywhere under
                // the browser, searching nested controls depth first. Its items are cast to
                // string.
                return lines.Concat(UiDriver.Find<ListBox>(browser, list => true).Items.Cast<string>()).ToArray();
            }
            finally
            {
                // Closing in finally means a failed assertion still leaves no browser open for the
                // next test's Single lookup.
                browser.Close();
            }
        }
    }
}
