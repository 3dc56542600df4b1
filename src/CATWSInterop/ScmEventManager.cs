namespace QuavaNex.VisualStudio.CATWSInterop
{
    using System;

    /// <summary>
    /// The engine's commands, as its events name them.
    /// </summary>
    public enum AdlCommands
    {
        AdlCreateEntry,
        AdlCreateDirEntry,
        AdlDeleteEntry,
        AdlRmPrivateCheckout,
        AdlRemoveWork,
        AdlMakePrivate,
        AdlUncheckOut,
        AdlCheckout,
        AdlCheckin,
        AdlModifyEntry,
        AdlImportModifyEntry,
        AdlMoveRenameEntry,
        AdlBreakDown,
        AdlModifyDirEntry,
        AdlPromote,
        AdlPLMEditPreference,
        AdlLogonFromFavoritesContext,
        AdlRequestSave,
        AdlCloseDatabase,
        AdlChangeDatabase
    }

    /// <summary>
    /// An engine command.
    /// </summary>
    public class ScmEventArgs : EventArgs
    {
        public ScmEventArgs(AdlCommands scmCmdId)
        {
            ScmCmdId = scmCmdId;
        }

        public AdlCommands ScmCmdId { get; private set; }
    }

    /// <summary>
    /// An engine command and the elements it acts on, as quoted full paths.
    /// </summary>
    public class ScmActionEventArgs : ScmEventArgs
    {
        public ScmActionEventArgs(AdlCommands scmCmdId, string elementPath)
            : base(scmCmdId)
        {
            ElementPath = elementPath;
        }

        public string ElementPath { get; private set; }
    }

    /// <summary>
    /// Carries the engine's events: a command starting, a command done, a command requested.
    /// </summary>
    public class ScmEventManager
    {
        private static readonly ScmEventManager _instance = new ScmEventManager();

        public static ScmEventManager Instance()
        {
            return _instance;
        }

        public event EventHandler<ScmEventArgs> ScmCommandExecuting;

        public event EventHandler<ScmEventArgs> ScmCommandExecuted;

        public event EventHandler<ScmEventArgs> RequestScmCommand;

        public void SendScmCommandExecuting(ScmEventArgs args)
        {
            Send(ScmCommandExecuting, args);
        }

        public void SendScmCommandExecuted(ScmEventArgs args)
        {
            Send(ScmCommandExecuted, args);
        }

        public void SendRequestScmCommand(ScmEventArgs args)
        {
            Send(RequestScmCommand, args);
        }

        private void Send(EventHandler<ScmEventArgs> handler, ScmEventArgs args)
        {
            if (handler != null)
                handler(this, args);
        }
    }
}
