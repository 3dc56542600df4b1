namespace QuavaNex.VisualStudio.IDE.Package.Shell.Views.ObjectBrowser
{
    using System.Windows.Forms;
    using QuavaNex.VisualStudio.Scm.Business.Services;

    /// <summary>
    /// A window over the current workspace: its path, architectures and top folders.
    /// </summary>
    public class ObjectBrowser : Form
    {
        public ObjectBrowser(IWorkspaceService workspaceService)
        {
        }
    }
}
