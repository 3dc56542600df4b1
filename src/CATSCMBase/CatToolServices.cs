namespace QuavaNex.VisualStudio.CATSCMBase
{
    using System;
    using System.IO;
    using EnvDTE;

    /// <summary>
    /// Services shared by the provider and the engine layer: the package's service provider and
    /// the current workspace.
    /// </summary>
    public class CatToolServices
    {
        private static readonly CatToolServices _instance = new CatToolServices();
        private string _currentWorkspacePath = string.Empty;

        public static CatToolServices Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Set by the package when it initialises.
        /// </summary>
        public IServiceProvider ServiceProvider { get; set; }

        /// <summary>
        /// Set by WorkspaceService.SetWorkspace; the engine runs in this folder.
        /// </summary>
        public string CurrentWorkspacePath
        {
            get { return _currentWorkspacePath; }
            set { _currentWorkspacePath = value ?? string.Empty; }
        }

        /// <summary>
        /// The Visual Studio version folder under ToolsData, read from the DTE; empty while no DTE is at hand.
        /// </summary>
        public static string VisualVersion
        {
            get
            {
                var serviceProvider = Instance.ServiceProvider;
                var dte = serviceProvider == null ? null : serviceProvider.GetService(typeof(DTE)) as DTE;
                return dte == null ? string.Empty : dte.Version;
            }
        }

        /// <summary>
        /// Path relative to the current workspace, as the engine takes it. A path outside the
        /// workspace (a sibling folder that merely starts with the same letters, too) is returned
        /// unchanged.
        /// </summary>
        public static string FromFullPathToRelative(string path)
        {
            var workspacePath = Instance.CurrentWorkspacePath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            if (string.IsNullOrEmpty(path) || workspacePath.Length == 0 || path.Length <= workspacePath.Length
                || !path.StartsWith(workspacePath, StringComparison.OrdinalIgnoreCase))
                return path;
            var separator = path[workspacePath.Length];
            if (separator != Path.DirectorySeparatorChar && separator != Path.AltDirectorySeparatorChar)
                return path;
            return path.Substring(workspacePath.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }
    }
}
