namespace QuavaNex.VisualStudio.Scm.Application.Services
{
    using System;
    using System.IO;
    using QuavaNex.VisualStudio.CATSCMBase;
    using QuavaNex.VisualStudio.Common.Foundation.Services;
    using QuavaNex.VisualStudio.Scm.Business.Model;
    using QuavaNex.VisualStudio.Scm.Business.Services;
    using QuavaNex.VisualStudio.Scm.Infrastructure.Services;

    /// <summary>
    /// Keeps the current workspace for the engine layer and among the recent workspaces, with its
    /// build-time and run-time architectures.
    /// </summary>
    public class WorkspaceService : IWorkspaceService
    {
        private readonly FileService _fileService;

        /// <summary>
        /// Kept as handed in; nothing calls a member of it.
        /// </summary>
        private readonly IWsDataService _wsDataService;

        public WorkspaceService(FileService fileService, IWsDataService wsDataService)
        {
            _fileService = fileService;
            _wsDataService = wsDataService;
        }

        public Workspace Workspace { get; private set; }

        public string BuildTimeArchitecture { get; private set; }

        public string RunTimeArchitecture { get; private set; }

        public FileService FileService
        {
            get { return _fileService; }
        }

        /// <summary>
        /// Makes the workspace current for the engine layer and records it first among the recent
        /// workspaces, without a second entry for the same folder. A folder that does not exist
        /// is refused and nothing changes.
        /// </summary>
        public void SetWorkspace(Workspace workspace)
        {
            if (!_fileService.DirectoryExists(workspace.Path))
                throw new DirectoryNotFoundException(workspace.Path);

            Workspace = workspace;
            CatToolServices.Instance.CurrentWorkspacePath = workspace.Path;

            var recent = WsMRU.Instance.ScmWsRU;
            recent.RemoveAll(info => string.Equals(info.Path, workspace.Path, StringComparison.OrdinalIgnoreCase));
            recent.Insert(0, new WsOpenInfo(workspace.Path));
            WsMRU.Instance.Save();
        }

        /// <summary>
        /// Kept as given; the workspace is not checked against it.
        /// </summary>
        public void SetBuildTimeArchitecture(string architecture)
        {
            BuildTimeArchitecture = architecture;
        }

        /// <summary>
        /// Kept as given; the workspace is not checked against it.
        /// </summary>
        public void SetRunTimeArchitecture(string architecture)
        {
            RunTimeArchitecture = architecture;
        }
    }
}
