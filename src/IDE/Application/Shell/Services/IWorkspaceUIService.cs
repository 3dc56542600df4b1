namespace QuavaNex.VisualStudio.IDE.Application.Shell.Services
{
    /// <summary>
    /// The workspace UI service as the workspace shell knows it.
    /// </summary>
    public interface IWorkspaceUIService
    {
    }
}
