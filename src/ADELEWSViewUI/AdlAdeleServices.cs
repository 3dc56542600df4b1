namespace QuavaNex.VisualStudio.ADELEWSViewUI
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using EnvDTE;
    using EnvDTE80;
    using QuavaNex.VisualStudio.CATSCMBase;
    using Window = EnvDTE.Window;

    /// <summary>
    /// The engine's statuses and its SCM log.
    /// </summary>
    public class AdlAdeleServices
    {
        private const string ScmPaneName = "SCM";
        private static readonly AdlAdeleServices _instance = new AdlAdeleServices();
        private readonly Dictionary<string, SourceControlStatus> _adlDico = new Dictionary<string, SourceControlStatus>();
        private readonly StringBuilder _scmLog = new StringBuilder();

        public static AdlAdeleServices Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Status of each element, keyed by its workspace-relative path.
        /// </summary>
        public Dictionary<string, SourceControlStatus> AdlDico
        {
            get { return _adlDico; }
        }

        /// <summary>
        /// The SCM log: every engine command and what it answered.
        /// </summary>
        public string ScmLog
        {
            get { return _scmLog.ToString(); }
        }

        /// <summary>
        /// Raised when a line is added to the SCM log.
        /// </summary>
        public event EventHandler ScmLogChanged;

        /// <summary>
        /// The Output window once the log's "SCM" pane exists in it; null before, or without a DTE.
        /// </summary>
        public Window ScmWindow
        {
            get
            {
                var dte = Dte;
                if (dte == null || FindScmPane(dte) == null)
                    return null;
                return dte.Windows.Item(EnvDTE.Constants.vsWindowKindOutput);
            }
        }

        /// <summary>
        /// Reads the status of every element of the workspace again.
        /// </summary>
        public void RefreshLsOutDictionary()
        {
            _adlDico.Clear();
            foreach (var listed in ReadStatuses(string.Empty))
                _adlDico[listed.Key] = listed.Value;
        }

        /// <summary>
        /// Reads again the status of the given elements, quoted full or relative paths; those the
        /// engine no longer lists leave the dictionary.
        /// </summary>
        public void UpdateElementStatus(string quotedFiles)
        {
            var names = SplitElements(quotedFiles).Select(ToKey).ToList();
            if (names.Count == 0)
                return;

            var statuses = ReadStatuses(string.Concat(names.Select(n => " \"" + n + "\"")));
            foreach (var name in names)
            {
                if (!statuses.ContainsKey(name))
                    _adlDico.Remove(name);
            }
            foreach (var listed in statuses)
                _adlDico[listed.Key] = listed.Value;
        }

        /// <summary>
        /// Adds a command line and the engine's answer to the log, and to the Output window's
        /// "SCM" pane when a DTE is at hand.
        /// </summary>
        internal void AddToLog(string commandLine, string answer)
        {
            AddLine(commandLine);
            foreach (var line in answer.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                AddLine(line);
        }

        /// <summary>
        /// The paths of a list of quoted paths, such as "a.cs" "src\b.cs"; a text without quotes is one path.
        /// </summary>
        internal static List<string> SplitElements(string quotedFiles)
        {
            if (quotedFiles.IndexOf('"') < 0)
                return quotedFiles.Trim().Length == 0 ? new List<string>() : new List<string> { quotedFiles.Trim() };
            return quotedFiles.Split('"').Where((part, index) => index % 2 == 1 && part.Length > 0).ToList();
        }

        /// <summary>
        /// Runs "adl ls" on the paths (all elements when empty): the status of each listed element.
        /// Status queries go to the log only when the engine refuses them.
        /// </summary>
        private Dictionary<string, SourceControlStatus> ReadStatuses(string paths)
        {
            string output;
            string error;
            if (ADLEngineUI.Run("ls" + paths, out output, out error) != 0)
                AddToLog("adl ls" + paths, error);

            var statuses = new Dictionary<string, SourceControlStatus>();
            foreach (var line in output.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var space = line.IndexOf(' ');
                statuses[ToKey(line.Substring(space + 1))] = (SourceControlStatus)int.Parse(line.Substring(0, space));
            }
            return statuses;
        }

        private void AddLine(string line)
        {
            _scmLog.AppendLine(line);
            var dte = Dte;
            if (dte != null)
            {
                var pane = FindScmPane(dte) ?? dte.ToolWindows.OutputWindow.OutputWindowPanes.Add(ScmPaneName);
                pane.OutputString(line + Environment.NewLine);
            }
            var handler = ScmLogChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// The dictionary's key of a full or relative path: relative, with the system's separator.
        /// </summary>
        private static string ToKey(string path)
        {
            return CatToolServices.FromFullPathToRelative(path).Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
        }

        private static OutputWindowPane FindScmPane(DTE2 dte)
        {
            foreach (OutputWindowPane pane in dte.ToolWindows.OutputWindow.OutputWindowPanes)
            {
                if (pane.Name == ScmPaneName)
                    return pane;
            }
            return null;
        }

        private static DTE2 Dte
        {
            get
            {
                var serviceProvider = CatToolServices.Instance.ServiceProvider;
                return serviceProvider == null ? null : serviceProvider.GetService(typeof(DTE)) as DTE2;
            }
        }
    }
}
