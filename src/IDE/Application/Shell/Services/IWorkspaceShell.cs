namespace QuavaNex.VisualStudio.IDE.Application.Shell.Services
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The workspace shell; the workspace viewer that loads beside the package hands it in. The
    /// package asks for it as a service, keyed by this GUID.
    /// </summary>
    [Guid("f0f96c7c-162f-437b-b5ca-a5a1c92d10d2")]
    public interface IWorkspaceShell
    {
        void AddServiceProvider(string key, IServiceProvider provider);
    }
}
