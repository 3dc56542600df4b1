namespace QuavaNex.VisualStudio.ADLProvider.Services
{
    using System;
    using Common.Application.Services;
    using IDE.Application.Shell.Services;
    using IDE.Package.Shell.Views.ObjectBrowser;
    using Scm.Application.Services;
    using Scm.Business.Model;
    using Scm.Business.Services;

    /// <summary>
    /// UI for Workspace service
    /// </summary>
    public partial class ScmWorkspaceUIService : Scm.Application.Services.IWorkspaceUIService
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the ScmWorkspaceUIService class.
        /// </summary>
        /// <param name="messageService">Message service instance</param>
        /// <param name="workspaceService">Workspace service instance</param>
        public ScmWorkspaceUIService(IMessageService messageService, IWorkspaceService workspaceService)
        {
            // Both services are required, because every workspace operation and message below goes
            // through them.
            if (messageService == null)
                throw new ArgumentNullException("messageService");
            if (workspaceService == null)
                throw new ArgumentNullException("workspaceService");

            _messageService = messageService;
            _workspaceService = workspaceService;
        }

        #endregion

        #region Properties

        /// <summary>
        /// GetMessage Service property
        /// </summary>
        public IMessageService MessageService
        {
            get { return _messageService; }
        }


        /// <summary>
        /// Workspace Service property
        /// </summary>
        public IWorkspaceService WorkspaceService
        {
            get { return _workspaceService; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Location to save the workspace
        /// </summary>
        /// <param name="workspace">Workspace instance</param>
        public void SetWorkspace(Workspace workspace)
        {
            // Saving is delegated entirely; this class keeps no copy of the workspace.
            WorkspaceService.SetWorkspace(workspace);
        }

        /// <summary>
        /// Set BuildTime
        /// </summary>
        /// <param name="architecture">Architecture for the workspace</param>
        public void SetBuildTime(string architecture)
        {
            // The architecture string is passed on unchecked, so any validation is up to the
            // workspace service.
            WorkspaceService.SetBuildTimeArchitecture(architecture);
        }

        /// <summary>
        /// Set RunTime
        /// </summary>
        /// <param name="architecture">Architecture for the workspace</param>
        public void SetRunTime(string architecture)
        {
            WorkspaceService.SetRunTimeArchitecture(architecture);
        }
        #endregion

        #region IChoiceItem Members

        /// <summary>
        /// Icon's title for an element in this case I use for a Explorer's Element: Source Control
        /// </summary>
        public string Title
        {
            // Fixed text shown as the choice item's title in the source control explorer.
            get { return "MKMK Workspace for SCM"; }
        }


        /// <summary>
        /// Icon's description for an element in this case I use for a Explorer's Element: Source Control
        /// </summary>
        public string Description
        {
            // Description and image are left empty, so the item shows with its title alone.
            get { return string.Empty; }
        }

        /// <summary>
        /// Icon's image for an element in this case I use for a Explorer's Element: Source Control
        /// </summary>
        public string ImageName
        {
            get { return string.Empty; }
        }

        #endregion

        /// <summary>
        /// Show Help Viewer
        /// </summary>
        public void ShowHelpViewer()
        {
        }

        /// <summary>
        /// Show Object Browser
        /// </summary>
        public void ShowObjectBrowser()
        {
            // A new browser window is built on each call from the current workspace service, so
            // several may be open together.
            var objBrowser = new ObjectBrowser(WorkspaceService);
            objBrowser.Show();
        }

        /// <summary>
        /// Workspace View
        /// </summary>
        public object ExplorerView
        {
            // Stored as object so this service does not depend on the view type; callers cast it
            // back themselves.
            get { return _explorerView; }

            set { _explorerView = value; }
        }

        /// <summary>
        /// Instance that enable displays messages
        /// </summary>
        private readonly IMessageService _messageService;

        /// <summary>
        /// Instance WorkspaceService
        /// </summary>
        private readonly IWorkspaceService _workspaceService;

        /// <summary>
        /// This variable contains an instance of the WorkspaceExplorerView class
        /// </summary>
        private object _explorerView;

    }
}
