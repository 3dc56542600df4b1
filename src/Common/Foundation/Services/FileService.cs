namespace QuavaNex.VisualStudio.Common.Foundation.Services
{
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// The file system calls of the workspace services.
    /// </summary>
    public class FileService
    {
        public bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        public IEnumerable<string> GetDirectories(string path)
        {
            return Directory.GetDirectories(path);
        }
    }
}
