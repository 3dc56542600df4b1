// Part of VsHost, which stands in for Visual Studio to host the package on Mono.
namespace QuavaNex.VisualStudio.Stubs
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Design;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using EnvDTE;
    using Microsoft.VisualStudio;
    using Microsoft.VisualStudio.OLE.Interop;
    using Microsoft.VisualStudio.Shell;
    using Microsoft.VisualStudio.Shell.Interop;
    using QuavaNex.VisualStudio.ADLProvider;
    using QuavaNex.VisualStudio.CATSCMBase;
    using QuavaNex.VisualStudio.CATWSInterop;
    using QuavaNex.VisualStudio.IDE.Application.Shell.Services;
    using QuavaNex.VisualStudio.Scm.Business.Model;

    /// <summary>
    /// Stands in for Visual Studio: creates ADLProviderPackage, puts the services that it asks for
    /// into its service container and runs Initialize as IVsPackage.SetSite would (SetSite itself
    /// goes through WPF's dispatcher, which Mono lacks). Then it opens a workspace and its solution,
    /// keeps the selection and hands the package's commands and guards what the user does.
    /// </summary>
    public sealed class VsHost : IDisposable
    {
        private static readonly string[][] _buttons =
        {
            new[] { "OK" }, new[] { "OK", "Cancel" }, new[] { "Abort", "Retry", "Ignore" },
            new[] { "Yes", "No", "Cancel" }, new[] { "Yes", "No" }, new[] { "Retry", "Cancel" }
        };

        private readonly TextReader _input;
        private readonly List<VSITEMSELECTION> _selection = new List<VSITEMSELECTION>();
        private IVsTrackProjectDocumentsEvents2 _documentsSink;

        /// <summary>
        /// Builds the services and the package over the workspace folder and initialises it.
        /// </summary>
        public VsHost(string workspace, TextReader input, TextWriter output)
        {
            Workspace = Path.GetFullPath(workspace).TrimEnd(Path.DirectorySeparatorChar);
            _input = input;
            Output = output;
            WorkspaceShell = new WorkspaceShell();
            Solution = new Solution(this);
            Dte = new Dte(this);

            Package = new ADLProviderPackage();
            IServiceContainer services = Package;
            services.AddService(typeof(DTE), Dte.Proxy);
            services.AddService(typeof(SVsSolution), Solution.Proxy);
            services.AddService(typeof(IVsMonitorSelection), Answerer.Create<IVsMonitorSelection>(this));
            services.AddService(typeof(SVsTrackProjectDocuments), Answerer.Create<IVsTrackProjectDocuments2>(this));
            services.AddService(typeof(IVsRegisterScciProvider), Answerer.Create<IVsRegisterScciProvider>(this));
            services.AddService(typeof(SVsUIShell), Answerer.Create<IVsUIShell>(this));
            services.AddService(typeof(IWorkspaceShell), WorkspaceShell);
            typeof(Package).GetMethod("Initialize", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Package, null);
            Provider = (AdlProviderService)Package.GetService(typeof(AdlProviderService));
        }

        public string Workspace { get; private set; }

        public TextWriter Output { get; private set; }

        public ADLProviderPackage Package { get; private set; }

        /// <summary>
        /// The source control service that the package registered.
        /// </summary>
        public AdlProviderService Provider { get; private set; }

        public Solution Solution { get; private set; }

        public Dte Dte { get; private set; }

        public WorkspaceShell WorkspaceShell { get; private set; }

        /// <summary>
        /// The providers registered through IVsRegisterScciProvider, in order.
        /// </summary>
        public List<Guid> RegisteredProviders { get; } = new List<Guid>();

        /// <summary>
        /// Solution Explorer's selection.
        /// </summary>
        public IList<VSITEMSELECTION> Selection
        {
            get { return _selection; }
        }

        /// <summary>
        /// Opens the workspace through the workspace UI service that the package gave the workspace
        /// shell, makes the provider active and opens the solution.
        /// </summary>
        public void OpenWorkspace()
        {
            WorkspaceUI.SetWorkspace(new Workspace { Path = Workspace });
            ((IVsSccProvider)Provider).SetActive();
            Solution.Open();
        }

        /// <summary>
        /// The workspace UI service, as the workspace viewer finds it in the workspace shell.
        /// </summary>
        public Scm.Application.Services.IWorkspaceUIService WorkspaceUI
        {
            get
            {
                var provider = WorkspaceShell.Providers[typeof(Scm.Package.ScmPackage).GUID.ToString()];
                return (Scm.Application.Services.IWorkspaceUIService)provider.GetService(typeof(IDE.Application.Shell.Services.IWorkspaceUIService));
            }
        }

        /// <summary>
        /// Selects nodes in Solution Explorer and makes it the active window: workspace-relative
        /// files or virtual folders, "*" for the project, nothing for the solution.
        /// </summary>
        public void Select(params string[] names)
        {
            _selection.Clear();
            if (names.Length == 0)
                _selection.Add(Item((IVsHierarchy)Solution.Proxy, VSConstants.VSITEMID_ROOT));
            foreach (var name in names)
                _selection.Add(name == "*" ? Item(Solution.Project.Proxy, VSConstants.VSITEMID_ROOT) : Item(Solution.Project.Proxy, Solution.Project.ItemId(FullPath(name))));
            Dte.SolutionExplorerWindow.Activate();
        }

        public string FullPath(string relativePath)
        {
            return Path.Combine(Workspace, relativePath);
        }

        /// <summary>
        /// The state of a package command, as a menu asks it.
        /// </summary>
        public OLECMDF QueryStatus(GuidList.AdlProviderCmdId command)
        {
            var group = GuidList.GuidAdlProviderCmdSet;
            var commands = new[] { new OLECMD { cmdID = (uint)command } };
            var hr = ((IOleCommandTarget)Package).QueryStatus(ref group, 1, commands, IntPtr.Zero);
            return hr == VSConstants.S_OK ? (OLECMDF)commands[0].cmdf : 0;
        }

        /// <summary>
        /// Runs a package command, as a menu does.
        /// </summary>
        public void Exec(GuidList.AdlProviderCmdId command)
        {
            var group = GuidList.GuidAdlProviderCmdSet;
            ((IOleCommandTarget)Package).Exec(ref group, (uint)command, 0, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// Adds a new file to the project, as Add > New Item does.
        /// </summary>
        public void NewFile(string relativePath, string text)
        {
            var file = FullPath(relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
            Solution.Project.Add(file);
            _documentsSink.OnAfterAddFilesEx(1, 1, new[] { (IVsProject)Solution.Project.Proxy }, new[] { 0 }, new[] { file }, new[] { VSADDFILEFLAGS.VSADDFILEFLAGS_NoFlags });
            Output.WriteLine("Added " + relativePath);
        }

        /// <summary>
        /// Renames a project file when the provider allows it, as Solution Explorer does.
        /// </summary>
        public bool Rename(string oldRelativePath, string newRelativePath)
        {
            string[] oldNames = { FullPath(oldRelativePath) }, newNames = { FullPath(newRelativePath) };
            var summary = new[] { VSQUERYRENAMEFILERESULTS.VSQUERYRENAMEFILERESULTS_RenameOK };
            var results = new[] { VSQUERYRENAMEFILERESULTS.VSQUERYRENAMEFILERESULTS_RenameOK };
            _documentsSink.OnQueryRenameFiles((IVsProject)Solution.Project.Proxy, 1, oldNames, newNames, new[] { VSQUERYRENAMEFILEFLAGS.VSQUERYRENAMEFILEFLAGS_NoFlags }, summary, results);
            if (summary[0] != VSQUERYRENAMEFILERESULTS.VSQUERYRENAMEFILERESULTS_RenameOK)
            {
                Output.WriteLine("Rename of " + oldRelativePath + " refused");
                return false;
            }
            File.Move(oldNames[0], newNames[0]);
            Solution.Project.Rename(oldNames[0], newNames[0]);
            _documentsSink.OnAfterRenameFiles(1, 1, new[] { (IVsProject)Solution.Project.Proxy }, new[] { 0 }, oldNames, newNames, new[] { VSRENAMEFILEFLAGS.VSRENAMEFILEFLAGS_NoFlags });
            Output.WriteLine("Renamed " + oldRelativePath + " to " + newRelativePath);
            return true;
        }

        /// <summary>
        /// Deletes the files selected in Solution Explorer that the provider lets go (Edit.Delete).
        /// </summary>
        public void DeleteSelection()
        {
            var files = _selection.Where(item => item.pHier == Solution.Project.Proxy && item.itemid != VSConstants.VSITEMID_ROOT)
                .Select(item => Solution.Project.File(item.itemid)).ToArray();
            var summary = new[] { VSQUERYREMOVEFILERESULTS.VSQUERYREMOVEFILERESULTS_RemoveOK };
            var results = files.Select(file => VSQUERYREMOVEFILERESULTS.VSQUERYREMOVEFILERESULTS_RemoveOK).ToArray();
            var flags = files.Select(file => VSQUERYREMOVEFILEFLAGS.VSQUERYREMOVEFILEFLAGS_NoFlags).ToArray();
            _documentsSink.OnQueryRemoveFiles((IVsProject)Solution.Project.Proxy, files.Length, files, flags, summary, results);
            var removed = files.Where((file, i) => results[i] == VSQUERYREMOVEFILERESULTS.VSQUERYREMOVEFILERESULTS_RemoveOK).ToArray();
            foreach (var file in files.Except(removed))
                Output.WriteLine("Delete of " + Relative(file) + " refused");
            if (removed.Length == 0)
                return;
            foreach (var file in removed)
            {
                File.SetAttributes(file, FileAttributes.Normal);
                File.Delete(file);
                Solution.Project.Remove(file);
                Output.WriteLine("Deleted " + Relative(file));
            }
            _selection.Clear();
            _documentsSink.OnAfterRemoveFiles(1, removed.Length, new[] { (IVsProject)Solution.Project.Proxy }, new[] { 0 }, removed,
                removed.Select(file => VSREMOVEFILEFLAGS.VSREMOVEFILEFLAGS_NoFlags).ToArray());
        }

        public string Relative(string file)
        {
            return file.StartsWith(Workspace + Path.DirectorySeparatorChar, StringComparison.Ordinal) ? file.Substring(Workspace.Length + 1) : file;
        }

        /// <summary>
        /// Closes the solution and lets the package go. One process hosts one package at a time, so
        /// its service leaves the engine's and the environment's event managers too.
        /// </summary>
        public void Dispose()
        {
            if (Solution.IsOpen)
                Solution.Close();
            Dte.CloseWindows();
            Detach(ScmEventManager.Instance(), "ScmCommandExecuted", "AfterScmEvent");
            Detach(ScmEventManager.Instance(), "ScmCommandExecuting", "OnScmEvent");
            Detach(ScmEventManager.Instance(), "RequestScmCommand", "OnScmRequest");
            Detach(CatEventManager.Instance(), "CmdRequested", "OnCatEventRequest");
            ((IVsPackage)Package).Close();
        }

        private void Detach(object manager, string eventName, string handlerName)
        {
            var info = manager.GetType().GetEvent(eventName);
            info.RemoveEventHandler(manager, Delegate.CreateDelegate(info.EventHandlerType, Provider, handlerName));
        }

        private static VSITEMSELECTION Item(IVsHierarchy hierarchy, uint itemid)
        {
            return new VSITEMSELECTION { pHier = hierarchy, itemid = itemid };
        }

        #region Services that the package asks for

        /// <summary>
        /// IVsMonitorSelection: one node comes as its hierarchy's IUnknown and item, several as a
        /// multiple selection.
        /// </summary>
        public int GetCurrentSelection(out IntPtr ppHier, out uint pitemid, out IVsMultiItemSelect ppMIS, out IntPtr ppSC)
        {
            ppHier = IntPtr.Zero;
            ppSC = IntPtr.Zero;
            ppMIS = null;
            pitemid = VSConstants.VSITEMID_NIL;
            if (_selection.Count == 1)
            {
                ppHier = Marshal.GetIUnknownForObject(_selection[0].pHier);
                pitemid = _selection[0].itemid;
            }
            else if (_selection.Count > 1)
            {
                pitemid = VSConstants.VSITEMID_SELECTION;
                ppMIS = Answerer.Create<IVsMultiItemSelect>(this);
            }
            return VSConstants.S_OK;
        }

        /// <summary>
        /// IVsMultiItemSelect.
        /// </summary>
        public int GetSelectionInfo(out uint pcItems, out int pfSingleHierarchy)
        {
            pcItems = (uint)_selection.Count;
            pfSingleHierarchy = _selection.Select(item => item.pHier).Distinct().Count() == 1 ? 1 : 0;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// IVsMultiItemSelect.
        /// </summary>
        public int GetSelectedItems(uint grfGSI, uint cItems, VSITEMSELECTION[] rgItemSel)
        {
            _selection.Take((int)cItems).ToArray().CopyTo(rgItemSel, 0);
            return VSConstants.S_OK;
        }

        /// <summary>
        /// IVsTrackProjectDocuments2: the project tells this sink of its added, removed and renamed files.
        /// </summary>
        public int AdviseTrackProjectDocumentsEvents(IVsTrackProjectDocumentsEvents2 pEventSink, out uint pdwCookie)
        {
            _documentsSink = pEventSink;
            pdwCookie = 1;
            return VSConstants.S_OK;
        }

        public int UnadviseTrackProjectDocumentsEvents(uint dwCookie)
        {
            _documentsSink = null;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// IVsRegisterScciProvider.
        /// </summary>
        public int RegisterSourceControlProvider(Guid guidProviderService)
        {
            RegisteredProviders.Add(guidProviderService);
            return VSConstants.S_OK;
        }

        /// <summary>
        /// IVsUIShell: shows the message and its buttons, and reads the pressed button's name; an
        /// empty line presses the default button.
        /// </summary>
        public int ShowMessageBox(uint dwCompRole, ref Guid rclsidComp, string pszTitle, string pszText, string pszHelpFile, uint dwHelpContextID,
            OLEMSGBUTTON msgbtn, OLEMSGDEFBUTTON msgdefbtn, OLEMSGICON msgicon, int fSysAlert, out int pnResult)
        {
            var buttons = _buttons[(int)msgbtn];
            Output.WriteLine("[" + msgicon.ToString().Substring(11).ToLowerInvariant() + "] " + pszTitle + " " + pszText);
            Output.WriteLine(string.Join(" ", buttons.Select(button => "[" + button + "]")));
            var answer = (_input.ReadLine() ?? "").Trim();
            var pressed = buttons.FirstOrDefault(button => button.Equals(answer, StringComparison.OrdinalIgnoreCase)) ?? buttons[(int)msgdefbtn];
            pnResult = (int)Enum.Parse(typeof(DialogResult), pressed);
            return VSConstants.S_OK;
        }

        #endregion
    }
}
