using Xunit;

// The provider's services are singletons: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuavaNex.VisualStudio.ADLProvider.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using QuavaNex.VisualStudio.ADELEWSViewUI;
    using QuavaNex.VisualStudio.CATSCMBase;

    /// <summary>
    /// A workspace folder of the test's own, current for the engine layer, with stubs/adl on PATH
    /// and the recent workspaces saved under a temporary application data folder, not the user's.
    /// </summary>
    public sealed class TestWorkspace : IDisposable
    {
        static TestWorkspace()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (dir != null && !System.IO.File.Exists(System.IO.Path.Combine(dir.FullName, "stubs", "adl")))
                dir = dir.Parent;
            if (dir != null)
                Environment.SetEnvironmentVariable("PATH", System.IO.Path.Combine(dir.FullName, "stubs") + System.IO.Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "adlws-config-" + Guid.NewGuid().ToString("N")));
        }

        public TestWorkspace(params string[] files)
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "adlws-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
            foreach (var file in files)
                Write(file, file + Environment.NewLine);
            CatToolServices.Instance.CurrentWorkspacePath = Path;
            AdlAdeleServices.Instance.AdlDico.Clear();
        }

        public string Path { get; private set; }

        /// <summary>
        /// Full path of a workspace-relative file.
        /// </summary>
        public string FullPath(string relativePath)
        {
            return System.IO.Path.Combine(Path, relativePath);
        }

        public void Write(string relativePath, string content)
        {
            var full = FullPath(relativePath);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(full));
            if (System.IO.File.Exists(full))
                System.IO.File.SetAttributes(full, FileAttributes.Normal);
            System.IO.File.WriteAllText(full, content);
        }

        public bool IsReadOnly(string relativePath)
        {
            return (System.IO.File.GetAttributes(FullPath(relativePath)) & FileAttributes.ReadOnly) != 0;
        }

        /// <summary>
        /// Runs the engine stand-in in the workspace and returns what it printed; throws when it refuses.
        /// </summary>
        public string Adl(string arguments)
        {
            var info = new ProcessStartInfo("adl", arguments)
            {
                WorkingDirectory = Path,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (var process = Process.Start(info))
            {
                var output = process.StandardOutput.ReadToEnd();
                var error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new InvalidOperationException(error);
                return output;
            }
        }

        public void Dispose()
        {
            foreach (var file in Directory.GetFiles(Path, "*", SearchOption.AllDirectories))
                System.IO.File.SetAttributes(file, FileAttributes.Normal);
            Directory.Delete(Path, true);
        }
    }
}
