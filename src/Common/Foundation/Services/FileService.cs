namespace QuavaNex.VisualStudio.Common.Foundation.Services
{
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// The file system calls of the workspace services.
    /// </summary>
    public class FileService
    {
        /// <summary>
        /// True when the folder exists.
        /// </summary>
        public bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        /// <summary>
        /// Full paths of the folders directly under the folder, in no set order.
        /// </summary>
        public IEnumerable<string> GetDirectories(string path)
        {
            return Directory.GetDirectories(path);
        }
    }
}
