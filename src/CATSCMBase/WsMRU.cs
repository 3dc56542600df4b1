namespace QuavaNex.VisualStudio.CATSCMBase
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// A workspace that was opened; it shows as its path.
    /// </summary>
    public class WsOpenInfo
    {
        public WsOpenInfo(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }

        public override string ToString()
        {
            return Path;
        }
    }

    /// <summary>
    /// The recently opened workspaces, one path a line in a file of the user's application data folder.
    /// </summary>
    public class WsMRU
    {
        private static WsMRU _instance;
        private readonly List<WsOpenInfo> _scmWsRU;

        private WsMRU()
        {
            _scmWsRU = File.Exists(FileName)
                ? File.ReadAllLines(FileName).Where(line => line.Length > 0).Select(line => new WsOpenInfo(line)).ToList()
                : new List<WsOpenInfo>();
        }

        public static WsMRU Instance
        {
            get { return _instance ?? (_instance = new WsMRU()); }
        }

        public static string FileName
        {
            get { return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "QuavaNex", "ADLProvider", "WsMRU.txt"); }
        }

        public List<WsOpenInfo> ScmWsRU
        {
            get { return _scmWsRU; }
        }

        public void Save()
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(FileName));
            File.WriteAllLines(FileName, _scmWsRU.Select(info => info.Path));
        }
    }
}
