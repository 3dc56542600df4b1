namespace QuavaNex.VisualStudio.ADLProvider.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Microsoft.VisualStudio.Shell.Interop;
    using QuavaNex.VisualStudio.ADELEWSViewUI.Properties;
    using QuavaNex.VisualStudio.CATWSInterop;
    using QuavaNex.VisualStudio.Stubs;

    /// <summary>
    /// A test through the Visual Studio stand-in over a workspace whose in.cs is checked in, out.cs
    /// checked out, priv.cs checked out privately and free.cs not controlled.
    /// </summary>
    public abstract class HostTest : IDisposable
    {
        private readonly int _policy = Settings1.Default.CheckoutPolicy;
        private readonly string _responsible = Settings1.Default.Responsible;

        protected HostTest()
        {
            Workspace = new TestWorkspace("in.cs", "out.cs", "priv.cs", "free.cs");
            Workspace.Adl("mk_elem in.cs");
            Workspace.Adl("mk_elem out.cs");
            Workspace.Adl("mk_elem priv.cs");
            Workspace.Adl("co out.cs");
            Workspace.Adl("mk_priv priv.cs");
            Shown = new StringWriter();
            Executed = new List<string>();
            ScmEventManager.Instance().ScmCommandExecuted += Record;
        }

        protected TestWorkspace Workspace { get; private set; }

        protected VsHost Host { get; private set; }

        /// <summary>
        /// What the host showed.
        /// </summary>
        protected StringWriter Shown { get; private set; }

        /// <summary>
        /// The commands the engine executed, each with its elements, the workspace folder as ~.
        /// </summary>
        protected List<string> Executed { get; private set; }

        /// <summary>
        /// Starts the host: the package is loaded. The answers are the lines typed at its questions.
        /// </summary>
        protected void Start(string answers = "")
        {
            Host = new VsHost(Workspace.Path, new StringReader(answers), Shown);
        }

        /// <summary>
        /// Starts the host, opens the workspace and its solution, and selects the files.
        /// </summary>
        protected void Open(params string[] selection)
        {
            Start();
            Host.OpenWorkspace();
            if (selection.Length > 0)
                Host.Select(selection);
        }

        protected string Full(string file)
        {
            return Workspace.FullPath(file);
        }

        /// <summary>
        /// The engine's status of the file, 0 when it is no element.
        /// </summary>
        protected int Status(string file)
        {
            var line = Workspace.Adl("ls " + file);
            return line.Length == 0 ? 0 : int.Parse(line.Split(' ')[0]);
        }

        /// <summary>
        /// The file's glyph in Solution Explorer.
        /// </summary>
        protected VsStateIcon Glyph(string file)
        {
            return Host.Solution.Project.Glyph(Full(file));
        }

        protected static void Policy(int policy)
        {
            Settings1.Default.CheckoutPolicy = policy;
        }

        private void Record(object sender, ScmEventArgs e)
        {
            Executed.Add(e.ScmCmdId + " " + ((ScmActionEventArgs)e).ElementPath.Replace(Workspace.Path, "~"));
        }

        public void Dispose()
        {
            ScmEventManager.Instance().ScmCommandExecuted -= Record;
            if (Host != null)
                Host.Dispose();
            Settings1.Default.CheckoutPolicy = _policy;
            Settings1.Default.Responsible = _responsible;
            Workspace.Dispose();
        }
    }
}
