namespace QuavaNex.VisualStudio.Scm.Application.Services
{
    using System.Runtime.InteropServices;
    using QuavaNex.VisualStudio.Common.Application.Services;
    using QuavaNex.VisualStudio.Scm.Business.Model;
    using QuavaNex.VisualStudio.Scm.Business.Services;

    /// <summary>
    /// The workspace operations offered to the user.
    /// </summary>
    [Guid("c52b7d14-3e6f-4a09-8b2d-71e5a9c03f86")]
    public interface IWorkspaceUIService : IDE.Application.Shell.Services.IWorkspaceUIService
    {
        IMessageService MessageService { get; }

        IWorkspaceService WorkspaceService { get; }

        string Title { get; }

        string Description { get; }

        string ImageName { get; }

        object ExplorerView { get; set; }

        void SetWorkspace(Workspace workspace);

        void SetBuildTime(string architecture);

        void SetRunTime(string architecture);

        void ShowHelpViewer();

        void ShowObjectBrowser();
    }
}
