namespace QuavaNex.VisualStudio.IDE.Application.Shell.Services
{
    using System;

    /// <summary>
    /// The workspace shell; the workspace viewer that loads beside the package hands it in.
    /// </summary>
    public interface IWorkspaceShell
    {
        void AddServiceProvider(string key, IServiceProvider provider);
    }
}
