// Part of VsHost, which stands in for Visual Studio to host the package on Mono.
namespace QuavaNex.VisualStudio.Stubs
{
    using System;
    using System.Collections.Generic;
    using QuavaNex.VisualStudio.IDE.Application.Shell.Services;

    /// <summary>
    /// Stands in for the workspace viewer's shell, which Visual Studio loads beside the package:
    /// it keeps the service providers that it is given.
    /// </summary>
    public sealed class WorkspaceShell : IWorkspaceShell
    {
        public Dictionary<string, IServiceProvider> Providers { get; } = new Dictionary<string, IServiceProvider>();

        public void AddServiceProvider(string key, IServiceProvider provider)
        {
            Providers[key] = provider;
        }
    }
}
