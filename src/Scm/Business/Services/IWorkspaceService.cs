namespace QuavaNex.VisualStudio.Scm.Business.Services
{
    using System.Runtime.InteropServices;
    using QuavaNex.VisualStudio.Common.Foundation.Services;
    using QuavaNex.VisualStudio.Scm.Business.Model;

    /// <summary>
    /// Keeps the current workspace and its architectures. The package proffers it under this GUID.
    /// </summary>
    [Guid("6a1e3f52-8d0c-4b7e-9a51-2f3c7d9e4b10")]
    public interface IWorkspaceService : IDE.Business.Shell.Services.IWorkspaceService
    {
        /// <summary>
        /// The workspace last set; null until SetWorkspace is called.
        /// </summary>
        Workspace Workspace { get; }

        /// <summary>
        /// The architecture the workspace is built for.
        /// </summary>
        string BuildTimeArchitecture { get; }

        /// <summary>
        /// The architecture the workspace runs on.
        /// </summary>
        string RunTimeArchitecture { get; }

        /// <summary>
        /// The file system calls made on the workspace.
        /// </summary>
        FileService FileService { get; }

        void SetWorkspace(Workspace workspace);

        void SetBuildTimeArchitecture(string architecture);

        void SetRunTimeArchitecture(string architecture);
    }
}
