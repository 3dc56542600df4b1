namespace QuavaNex.VisualStudio.IDE.Business.Shell.Services
{
    /// <summary>
    /// The workspace service as the workspace shell knows it.
    /// </summary>
    public interface IWorkspaceService
    {
    }
}
