namespace QuavaNex.VisualStudio.IDE.Package.Shell.Views.ObjectBrowser
{
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using QuavaNex.VisualStudio.Scm.Business.Services;

    /// <summary>
    /// A window over the current workspace: its path, architectures and top folders. They are read
    /// once, when the window is built; before any workspace is set it shows an empty path and no
    /// folders.
    /// </summary>
    public class ObjectBrowser : Form
    {
        public ObjectBrowser(IWorkspaceService workspaceService)
        {
            var workspace = workspaceService.Workspace;
            var folders = new ListBox { Dock = DockStyle.Fill };
            if (workspace != null)
            {
                // Folder names only, sorted, as the workspace holds them one level down.
                foreach (var folder in workspaceService.FileService.GetDirectories(workspace.Path).Select(Path.GetFileName).OrderBy(name => name))
                    folders.Items.Add(folder);
            }

            Text = "Object Browser";
            // Docked controls are laid out from the last added to the first: the path goes on
            // top, then the two architectures, and the list fills the rest.
            Controls.Add(folders);
            Controls.Add(NewLine("Run time: " + workspaceService.RunTimeArchitecture));
            Controls.Add(NewLine("Build time: " + workspaceService.BuildTimeArchitecture));
            Controls.Add(NewLine("Workspace: " + (workspace == null ? string.Empty : workspace.Path)));
        }

        private static Label NewLine(string text)
        {
            return new Label { Text = text, Dock = DockStyle.Top };
        }
    }
}
