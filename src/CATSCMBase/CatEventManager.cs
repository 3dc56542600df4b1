namespace QuavaNex.VisualStudio.CATSCMBase
{
    using System;

    /// <summary>
    /// Commands that the environment asks of the provider.
    /// </summary>
    public enum CATCommands
    {
        CatRefreshSolution,
        CATCmdContextSCMChanged,
        CatScmChange
    }

    /// <summary>
    /// A command request and the element it is about.
    /// </summary>
    public class CatEventArgs : EventArgs
    {
        public CatEventArgs(string source, string target, CATCommands cmdId, string scmElementPath)
        {
            CmdId = cmdId;
            ScmElementPath = scmElementPath;
        }

        public CATCommands CmdId { get; private set; }

        public string ScmElementPath { get; private set; }
    }

    /// <summary>
    /// Carries the environment's command requests to whoever listens.
    /// </summary>
    public class CatEventManager
    {
        private static readonly CatEventManager _instance = new CatEventManager();

        public static CatEventManager Instance()
        {
            return _instance;
        }

        public event EventHandler<CatEventArgs> CmdRequested;

        public void SendRequestEvent(CatEventArgs args)
        {
            var handler = CmdRequested;
            if (handler != null)
                handler(this, args);
        }
    }
}
