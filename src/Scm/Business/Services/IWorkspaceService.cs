namespace QuavaNex.VisualStudio.Scm.Business.Services
{
    using System.Runtime.InteropServices;
    using QuavaNex.VisualStudio.Scm.Business.Model;

    /// <summary>
    /// Keeps the current workspace and its architectures.
    /// </summary>
    [Guid("6a1e3f52-8d0c-4b7e-9a51-2f3c7d9e4b10")]
    public interface IWorkspaceService : IDE.Business.Shell.Services.IWorkspaceService
    {
        Workspace Workspace { get; }

        string BuildTimeArchitecture { get; }

        string RunTimeArchitecture { get; }

        void SetWorkspace(Workspace workspace);

        void SetBuildTimeArchitecture(string architecture);

        void SetRunTimeArchitecture(string architecture);
    }
}
