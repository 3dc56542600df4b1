namespace QuavaNex.VisualStudio.ADELEWSViewUI
{
    using System;
    using System.Collections.Generic;
    using QuavaNex.VisualStudio.CATSCMBase;
    using Window = EnvDTE.Window;

    /// <summary>
    /// The engine's statuses and its SCM log.
    /// </summary>
    public class AdlAdeleServices
    {
        private static readonly AdlAdeleServices _instance = new AdlAdeleServices();
        private readonly Dictionary<string, SourceControlStatus> _adlDico = new Dictionary<string, SourceControlStatus>();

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
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Raised when a line is added to the SCM log.
        /// </summary>
        public event EventHandler ScmLogChanged;

        public Window ScmWindow
        {
            get { throw new NotImplementedException(); }
        }

        public void RefreshLsOutDictionary() { throw new NotImplementedException(); }

        public void UpdateElementStatus(string quotedFiles) { throw new NotImplementedException(); }
    }
}
