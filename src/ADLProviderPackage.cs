/*
 * Turns a Visual Studio package into a source control provider that sets up its services, menu
 * commands and solution bindings. Initialize builds the workspace and UI services and an
 * AdlProviderService, publishes them to the shell, maps each command ID to an Exec_ handler and
 * registers the provider GUID. The shell calls IOleCommandTarget.QueryStatus, whose QueryStatus_
 * helpers read the selection through AdlSelectionFiles and enable a command when a file's
 * SourceControlStatus fits it. Exec_ handlers read the same selection, batch paths into calls on
 * _adlServiceProvider or ADLEngineUI, then refresh Solution Explorer glyphs. Two solution property
 * bag values mark a solution as controlled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Window = EnvDTE.Window;

using QuavaNex.VisualStudio.ADELEWSViewUI;
using QuavaNex.VisualStudio.CATSCMBase;
using QuavaNex.VisualStudio.CATWSDialog;
using QuavaNex.VisualStudio.CATWSInterop;
using QuavaNex.VisualStudio.CATWSViewBase;

// ReSharper disable once CheckNamespace
namespace QuavaNex.VisualStudio.ADLProvider
{
    /// <summary>
    /// Implements the ADL source control provider.
    /// </summary>
    [Guid("b0bac05d-2000-41d1-a6c3-704e6c1a3de2")]

    //--- Provided Services ---//
    [ProvideService(typeof(AdlProviderService), ServiceName = "ADELE Provider Service")]
    [ProvideService(typeof(QuavaNex.VisualStudio.Scm.Application.Services.IWorkspaceUIService))]
    [ProvideService(typeof(QuavaNex.VisualStudio.Scm.Business.Services.IWorkspaceService))]

    //--- Package Registration ---//
    [PackageRegistration(UseManagedResourcesOnly = true)]

    //--- SCC Provider Registration ---//
    [SourceControlProvider("Managed ADELE Provider", "#100")]
    [ProvideSolutionProps("ADELEProviderSolutionProperties")]

    //--- Load a solution with IDEViewer enabled  ---//
    [ProvideAutoLoad("b0bac05d-0000-41d1-a6c3-704e6c1a3de2")]

    //--- Loaded keywork (Help->About)  ---//
    [ProvideLoadKey("Standard", "1.0", @"ADLProvider", "QuavaNex", 1)]

    //--- Options Page  ---//
    [ProvideOptionPage(typeof(ADLProviderOptions), "QuavaNex", "3DS SCM Page", 106, 107, true)]

    //--- Tool Window ---//
    [ProvideToolWindow(typeof(ScmInfoPane))]

    //--- Menus ---//
    [ProvideMenuResource("Menus.ctmenu", 1)]
    public sealed class ADLProviderPackage : Package
                                            , IOleCommandTarget
                                            , IVsPersistSolutionProps
                                            , IVsPersistSolutionOpts
    {
        /// <summary>
        /// Returned by the static ProviderName property. The GUID in braces is the same one as the
        /// class Guid attribute, written in upper case.
        /// </summary>
        private const String StrProviderName = "ADELE Provider:{B0BAC05D-2000-41D1-A6C3-704E6C1A3DE2}";

        #region IVsPersistSolutionProps implementation properties

        /// <summary>
        /// Bag value names. WriteSolutionProps writes both, and ReadSolutionProps reads the
        /// controlled flag first and then the bindings.
        /// </summary>
        private const String StrSolutionBindingsProperty = "SolutionBindings";
        private const String StrSolutionControlledProperty = "SolutionIsControlled";
        /// <summary>
        /// Section key. It matches the name in the ProvideSolutionProps attribute, is passed to
        /// SavePackageSolutionProps, and ReadSolutionProps compares it with pszKey before it reads
        /// anything.
        /// </summary>
        private const String StrSolutionPersistanceKey = "ADELEProviderSolutionProperties";

        /// <summary>
        /// Created and published in Initialize, disposed and set to null in Dispose. QueryStatus,
        /// the Exec_ handlers and the solution property methods all dereference it, so they depend
        /// on Initialize getting past its DTE and workspace shell checks, which return early
        /// otherwise.
        /// </summary>
        private AdlProviderService _adlServiceProvider;

        public static String ProviderName
        {
            get { return StrProviderName; }
        }

        private Scm.Business.Services.IWorkspaceService _workspaceService;
        /// <summary>
        /// Assigned in Initialize from the same instance that was registered with the shell as
        /// IWorkspaceService.
        /// </summary>
        private Scm.Business.Services.IWorkspaceService WorkspaceService
        {
            get { return _workspaceService; }
            set { _workspaceService = value; }
        }

        private Scm.Application.Services.IWorkspaceUIService _wsUIService;
        /// <summary>
        /// Assigned in Initialize from the same instance that was registered as
        /// IWorkspaceUIService.
        /// </summary>
        private Scm.Application.Services.IWorkspaceUIService WsUIService 
        {
            get { return _wsUIService; }
            set { _wsUIService = value; }
        }
        #endregion

        #region Folder identifiers

        /// <summary>
        /// Passed by reference as the project type argument to GetProjectEnum in
        /// SolutionFoldersEnum. GetLoadedControllableProjectsEnum passes Guid.Empty instead.
        /// </summary>
        private readonly Guid _guidSolutionFolderProject = Guid.Parse("2150E333-8FDC-42A3-9474-1A3956D46DE8");

        #endregion

        public ADLProviderPackage()
        {
            // Each package instance adds one more listener, so the Trace.WriteLine calls in
            // Initialize and Dispose also go to the console.
            Trace.Listeners.Add(new TextWriterTraceListener(Console.Out));
        }

        public object GetService(Type serviceType)
        {
            // Forwards to the Package lookup. The same lookup serves the DTE, selection, solution
            // and menu services used throughout the class.
            return base.GetService(serviceType);
        }
        // -------------------------------------------------------------------------

        public static void OnActiveStateChange()
        {
            // Sends the same context-changed event that Initialize sends as its last step, with
            // all three string arguments empty.
            CatEventManager.Instance().SendRequestEvent(new CatEventArgs(String.Empty, String.Empty, CATCommands.CATCmdContextSCMChanged, String.Empty));
        }

        /// <summary>
        /// Computed fresh on every read and never cached, so each QueryStatus_ helper call repeats
        /// the whole selection walk. With Solution Explorer active, project hierarchies are
        /// expanded to files. Any other active window defers to CatSelection.
        /// </summary>
        public IList<String> AdlSelectionFiles
        {
            get
            {
                // Resolved through CatToolServices.Instance.ServiceProvider, which Initialize
                // points at this package. Reading the property before that assignment therefore
                // has no provider to use.
                DTE2 dte = (DTE2)CatToolServices.Instance.ServiceProvider.GetService(typeof(DTE));
                // Compares the window that hosts Solution Explorer with the active window. A
                // document window or tool pane being active sends the lookup to CatSelection
                // instead.
                if (dte.ToolWindows.SolutionExplorer.Parent == dte.ActiveWindow)
                {
                    return GetSelectedFilesInControlledProjects();
                }
                else
                {
                    return CatSelection.GetSelectionFiles();
                }
            }
        }

        /// <summary>
        /// Checks that the cached SCC status agrees with the read-only attribute on disk. ReadOnly
        /// status expects a read-only file; Updated and Private expect a writable one. On a
        /// mismatch the ls-out cache is refreshed and the status is read again. The method returns
        /// false only if the mismatch remains after that refresh. Any other status returns true
        /// without touching the cache. A file missing on disk counts as writable.
        /// </summary>
        public bool VerifyStatusSynchronization(String filePath)
        {
            // The first read may come from a cache that is out of date. The switch below decides
            // whether to refresh it, based on the read-only bit of the file on disk.
            SourceControlStatus enumSccStatus = _adlServiceProvider.GetFileStatus(filePath);
            bool bFileReadOnly = File.Exists(filePath) && (File.GetAttributes(filePath) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly;
            // Statuses other than the three listed skip the refresh and fall through to the second
            // switch, whose default returns true.
            switch (enumSccStatus)
            {
                case SourceControlStatus.SCC_ReadOnly: //ReadOnly
                    if (!bFileReadOnly)
                    {
                        AdlAdeleServices.Instance.RefreshLsOutDictionary();
                    }
                    else return true;
                    // Reached only after a refresh. Execution continues to the second read so the
                    // refreshed status is checked against the same bFileReadOnly.
                    break;

                case SourceControlStatus.SCC_Updated:
                case SourceControlStatus.SCC_Private:  //Writable
                    if (bFileReadOnly)
                        AdlAdeleServices.Instance.RefreshLsOutDictionary();
                    else return true;
                    break;
            }
            // The status is read again because RefreshLsOutDictionary may have changed it. For
            // example, if the cache says SCC_ReadOnly but the file is writable, a refresh that
            // still says SCC_ReadOnly returns false, and a refresh that now says SCC_Updated
            // returns true.
            switch (_adlServiceProvider.GetFileStatus(filePath))
            {
                case SourceControlStatus.SCC_ReadOnly: //ReadOnly
                    return bFileReadOnly;
                case SourceControlStatus.SCC_Updated:
                case SourceControlStatus.SCC_Private:  //Writable
                    return !bFileReadOnly;
                default:
                    return true;
            }
        }
        // =========================================================================
        /// <summary>
        /// This function is called by the IDE to find out the command status. When the command status
        /// is requested, it is passed a pointer to an OLECMD structure containing the identifier (CmdID) 
        /// of the command being queried. Only one command can be queried per call.
        /// </summary>
        int IOleCommandTarget.QueryStatus(ref Guid pguidCmdGroup, uint cCmds, OLECMD[] prgCmds, IntPtr pCmdText)
        {
            // Only active in debug builds. Release builds silently read prgCmds[0] and ignore any
            // further entries.
            Debug.Assert(cCmds == 1, "Multiple commands");
            if (prgCmds == null)
                throw new ArgumentNullException("prgCmds");

            // Answering NOTSUPPORTED for any other group lets the shell go on to ask other command
            // targets.
            if (pguidCmdGroup != GuidList.GuidAdlProviderCmdSet)
                return (int)Microsoft.VisualStudio.OLE.Interop.Constants.OLECMDERR_E_NOTSUPPORTED;

            OLECMDF enumOleCommandFlags = OLECMDF.OLECMDF_SUPPORTED;

            // While the engine is inactive, every command in this group is reported as SUPPORTED
            // and DEFHIDEONCTXTMENU without ENABLED. The command stays known to the shell but is
            // greyed out and hidden on context menus.
            if (!_adlServiceProvider.ActiveEngine)
            {
                enumOleCommandFlags = OLECMDF.OLECMDF_DEFHIDEONCTXTMENU | enumOleCommandFlags;
                // Clears ENABLED from the combined flags. Since only SUPPORTED and
                // DEFHIDEONCTXTMENU are set here, the final value is exactly those two bits.
                enumOleCommandFlags = ~OLECMDF.OLECMDF_ENABLED & enumOleCommandFlags;
                prgCmds[0].cmdf = (uint)enumOleCommandFlags;
                return VSConstants.S_OK;
            }

            // Always enable the SCM checker command
            if (prgCmds[0].cmdID == (uint)GuidList.AdlProviderCmdId.icmdCheckerSpy)
            {
                prgCmds[0].cmdf = (uint)(OLECMDF.OLECMDF_SUPPORTED | OLECMDF.OLECMDF_ENABLED);
                return VSConstants.S_OK;
            }

            // Each helper returns either ENABLED or DEFHIDEONCTXTMENU, OR-ed onto SUPPORTED. For
            // example, icmdCheckin with one SCC_Updated file gives SUPPORTED|ENABLED, and with
            // none it gives SUPPORTED|DEFHIDEONCTXTMENU.
            switch (prgCmds[0].cmdID)
            {
                case (uint) GuidList.AdlProviderCmdId.icmdAddToSourceControl:
                    enumOleCommandFlags |= QueryStatus_icmdAddToSourceControl();
                    break;

                case (uint) GuidList.AdlProviderCmdId.icmdCheckin:
                    enumOleCommandFlags |= QueryStatus_icmdCheckin();
                    break;

                case (uint) GuidList.AdlProviderCmdId.icmdCheckout:
                    enumOleCommandFlags |= QueryStatus_icmdCheckout();
                    break;

                case (uint) GuidList.AdlProviderCmdId.icmdPriv:
                    enumOleCommandFlags |= QueryStatus_icmdPriv();
                    break;

                case (uint) GuidList.AdlProviderCmdId.icmdRmv:
                    enumOleCommandFlags |= QueryStatus_icmdRmv();
                    break;

                case (uint) GuidList.AdlProviderCmdId.icmdUnCheckout:
                    enumOleCommandFlags |= QueryStatus_icmdUnCheckout();
                    break;

                // Both compare IDs are enabled whenever the engine is active, with no solution or
                // selection test. Their Exec handler checks for a solution itself.
                case (uint) GuidList.AdlProviderCmdId.icmdCompare2:
                case (uint) GuidList.AdlProviderCmdId.icmdCompare:
                    enumOleCommandFlags |= OLECMDF.OLECMDF_ENABLED;
                    break;

                case (uint) GuidList.AdlProviderCmdId.icmdForget:
                    enumOleCommandFlags |= QueryStatus_icmdForget();
                    break;

                case (uint) GuidList.AdlProviderCmdId.icmdSCMCompare:
                    enumOleCommandFlags |= QueryStatus_icmdCompare();
                    break;

                case (uint) GuidList.AdlProviderCmdId.icmdSCMHistory:
                    enumOleCommandFlags |= QueryStatus_icmdHistory();
                    break;

                case (uint) GuidList.AdlProviderCmdId.icmdSynchro:
                    enumOleCommandFlags |= QueryStatus_icmdSynchro();
                    break;

                // SolveMerge shares Promote's test, which only needs an open solution. Each ID
                // still has its own Exec handler registered in Initialize.
                case (uint) GuidList.AdlProviderCmdId.icmdSolveMerge:
                case (uint) GuidList.AdlProviderCmdId.icmdPromote:
                    enumOleCommandFlags |= QueryStatus_icmdPromote();
                    break;

                case (uint) GuidList.AdlProviderCmdId.icmdMove:
                    enumOleCommandFlags |= QueryStatus_icmdMove();
                    break;

                // IDs in this group with no case here, as well as unknown ones, are reported as
                // NOTSUPPORTED rather than disabled.
                default:
                    return (int)Microsoft.VisualStudio.OLE.Interop.Constants.OLECMDERR_E_NOTSUPPORTED;
            }

            prgCmds[0].cmdf = (uint)enumOleCommandFlags;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Enabled as soon as one selected file is SCC_Updated. An empty selection or no open
        /// solution hides the command.
        /// </summary>
        private OLECMDF QueryStatus_icmdCheckin()
        {
            if (!IsThereASolution())
                return OLECMDF.OLECMDF_DEFHIDEONCTXTMENU;
            foreach (String selectedFile in AdlSelectionFiles)
            {
                var enumSccStatus = _adlServiceProvider.GetFileStatus(selectedFile);
                if (enumSccStatus == SourceControlStatus.SCC_Updated)
                    return OLECMDF.OLECMDF_ENABLED;
            }
            return OLECMDF.OLECMDF_DEFHIDEONCTXTMENU;
        }

        /// <summary>
        /// Enabled when any selected file is SCC_ReadOnly or SCC_Private, the same two statuses
        /// Exec_icmdCheckout acts on. A file that is not read-only asks GetFileStatus twice.
        /// </summary>
        private OLECMDF QueryStatus_icmdCheckout()
        {
            if (!IsThereASolution())
                return OLECMDF.OLECMDF_DEFHIDEONCTXTMENU;
            IList<String> lstGetSelectionFiles = AdlSelectionFiles;
            return lstGetSelectionFiles.Any(selectedFile => _adlServiceProvider.GetFileStatus(selectedFile) == SourceControlStatus.SCC_ReadOnly ||
                                                                    _adlServiceProvider.GetFileStatus(selectedFile) == SourceControlStatus.SCC_Private)
                ? OLECMDF.OLECMDF_ENABLED
                : OLECMDF.OLECMDF_DEFHIDEONCTXTMENU;
        }

        /// <summary>
        /// Enabled when any selected file is SCC_ReadOnly or SCC_Updated. Exec_icmdMove itself
        /// sends every selected file to the move dialog, whatever its status.
        /// </summary>
        private OLECMDF QueryStatus_icmdMove()
        {
            if (!IsThereASolution())
            {
                return OLECMDF.OLECMDF_DEFHIDEONCTXTMENU;
            }
            IList<String> enuSelectedFiles = AdlSelectionFiles;
            foreach (String selectedFile in enuSelectedFiles)
            {
                switch (_adlServiceProvider.GetFileStatus(selectedFile))
                {
                    case SourceControlStatus.SCC_ReadOnly:
                    case SourceControlStatus.SCC_Updated:
                        return OLECMDF.OLECMDF_ENABLED;
                }
            }
            return OLECMDF.OLECMDF_DEFHIDEONCTXTMENU;
        }

        /// <summary>
        /// Enabled for SCC_Updated or SCC_Private. These are the two statuses Exec_icmdUnCheckout
        /// sorts into its separate batches.
        /// </summary>
        private OLECMDF QueryStatus_icmdUnCheckout()
        {
            if (!IsThereASolution())
                return OLECMDF.OLECMDF_DEFHIDEONCTXTMENU;
            foreach (String selectedFile in AdlSelectionFiles)
            {
                switch (_adlServiceProvider.GetFileStatus(selectedFile))
                {
                    case SourceControlStatus.SCC_Updated:
                    case SourceControlStatus.SCC_Private:
                        return OLECMDF.OLECMDF_ENABLED;
                }
            }
            return OLECMDF.OLECMDF_DEFHIDEONCTXTMENU;
        }

        /// <summary>
        /// Enabled when any selected file is SCC_ReadOnly or SCC_Updated. Exec_icmdForgetChg then
        /// asks for confirmation and sends all selected files, with no status filter.
        /// </summary>
        private OLECMDF QueryStatus_icmdForget()
        {
            if (!IsThereASolution())
                return OLECMDF.OLECMDF_DEFHIDEONCTXTMENU;
            foreach (String selectedFile in AdlSelectionFiles)
            {
                switch (_adlServiceProvider.GetFileStatus(selectedFile))
                {
                    case SourceControlStatus.SCC_ReadOnly:
                    case SourceControlStatus.SCC_Updated:
                        return OLECMDF.OLECMDF_ENABLED;
                }
            }
            return OLECMDF.OLECMDF_DEFHIDEONCTXTMENU;
        }

        //Synchro
        private OLECMDF QueryStatus_icmdSynchro()
        {
            // Needs nothing but an open solution, because the synchro UI works without a file
            // selection.
            if (!IsThereASolution())
                return OLECMDF.OLECMDF_DEFHIDEONCTXTMENU;
            return OLECMDF.OLECMDF_ENABLED;
        }

        //Promote
        private OLECMDF QueryStatus_icmdPromote()
        {
            // Shared by icmdPromote and icmdSolveMerge. Only an open solution is required.
            if (!IsThereASolution())
                return OLECMDF.OLECMDF_DEFHIDEONCTXTMENU;
            return OLECMDF.OLECMDF_ENABLED;
        }

        //Compare
        private OLECMDF QueryStatus_icmdCompare()
        {
            // Only the first selected file decides, since both switch branches return. For
            // example, a selection whose first file is SCC_NotControlled and whose second is
            // SCC_Updated is hidden. An empty selection reaches the final return and is hidden
            // too.
            if (!IsThereASolution())
                return OLECMDF.OLECMDF_DEFHIDEONCTXTMENU;
            foreach (var selectedFile in AdlSelectionFiles)
            {
                switch (_adlServiceProvider.GetFileStatus(selectedFile))
                {
                    case SourceControlStatus.SCC_NotControlled:
                    case SourceControlStatus.SCC_NoFile:
                        return OLECMDF.OLECMDF_DEFHIDEONCTXTMENU;
                    default:
                        return OLECMDF.OLECMDF_ENABLED;
                }
            }
            return OLECMDF.OLECMDF_DEFHIDEONCTXTMENU;
        }

        /// <summary>
        /// Works like QueryStatus_icmdCompare: the first file's status alone decides, and
        /// SCC_NotControlled or SCC_NoFile hides the command.
        /// </summary>
        private OLECMDF QueryStatus_icmdHistory()
        {
            if (!IsThereASolution())
                return OLECMDF.OLECMDF_DEFHIDEONCTXTMENU;
            foreach (String selectedFile in AdlSelectionFiles)
            {
                switch (_adlServiceProvider.GetFileStatus(selectedFile))
                {
                    case SourceControlStatus.SCC_NotControlled:
                    case SourceControlStatus.SCC_NoFile:
                        return OLECMDF.OLECMDF_DEFHIDEONCTXTMENU;
                    default:
                        return OLECMDF.OLECMDF_ENABLED;
                }
            }
            return OLECMDF.OLECMDF_DEFHIDEONCTXTMENU;
        }

        /// <summary>
        /// Enabled when any selected file is SCC_ReadOnly, the only status Exec_icmdPriv sends on.
        /// </summary>
        private OLECMDF QueryStatus_icmdPriv()
        {
            if (!this.IsThereASolution())
                return OLECMDF.OLECMDF_DEFHIDEONCTXTMENU;
            foreach (String selectedFile in AdlSelectionFiles)
                if (_adlServiceProvider.GetFileStatus(selectedFile) == SourceControlStatus.SCC_ReadOnly)
                    return OLECMDF.OLECMDF_ENABLED;
            return OLECMDF.OLECMDF_DEFHIDEONCTXTMENU;
        }

        /// <summary>
        /// Enabled when any selected file is SCC_ReadOnly. Exec_icmdRmv then takes every file that
        /// is not SCC_NotControlled, including SCC_Updated and SCC_Private ones.
        /// </summary>
        private OLECMDF QueryStatus_icmdRmv()
        {
            if (!this.IsThereASolution())
                return OLECMDF.OLECMDF_DEFHIDEONCTXTMENU;
            return AdlSelectionFiles.Any(selectedFile =>
                                         (_adlServiceProvider.GetFileStatus(selectedFile) == SourceControlStatus.SCC_ReadOnly))
                ? OLECMDF.OLECMDF_ENABLED
                : OLECMDF.OLECMDF_DEFHIDEONCTXTMENU;
        }

        //Add to source control
        private OLECMDF QueryStatus_icmdAddToSourceControl()
        {
            // Files outside the workspace are skipped using an ordinal, case-insensitive prefix
            // test. For example, C:\WS\src\a.cs passes when the workspace is c:\ws. The command is
            // enabled only if one of the remaining files is SCC_NotControlled.
            if (!this.IsThereASolution())
                return OLECMDF.OLECMDF_DEFHIDEONCTXTMENU;
            String strWorkspacePath = CatToolServices.Instance.CurrentWorkspacePath;
            foreach (String strSelectedFile in AdlSelectionFiles)
            {
                if (!strSelectedFile.StartsWith(strWorkspacePath, StringComparison.OrdinalIgnoreCase))
                    continue;
                SourceControlStatus enumSccStatus = _adlServiceProvider.GetFileStatus(strSelectedFile);
                if (enumSccStatus == SourceControlStatus.SCC_NotControlled)
                    return OLECMDF.OLECMDF_ENABLED;
            }
            return OLECMDF.OLECMDF_DEFHIDEONCTXTMENU;
        }

        /// <summary>
        /// Uses the same workspace-prefix filter and status test as its QueryStatus helper. Each
        /// uncontrolled file is added with its own AddFileToSourceControl call, and nothing is
        /// batched.
        /// </summary>
        private void Exec_icmdAddToSourceControl(Object sender, EventArgs e)
        {
            if (!IsThereASolution())
                return;
            IList<VSITEMSELECTION> lstVsItemSelection;
            IList<String> enuSelectedFiles = AdlSelectionFiles;
            String strWorkspacePath = CatToolServices.Instance.CurrentWorkspacePath;
            foreach (String strSelectedFile in enuSelectedFiles)
            {
                if (!strSelectedFile.StartsWith(strWorkspacePath, StringComparison.OrdinalIgnoreCase))
                    continue;
                SourceControlStatus enumSccStatus = _adlServiceProvider.GetFileStatus(strSelectedFile);
                if (enumSccStatus == SourceControlStatus.SCC_NotControlled)
                    _adlServiceProvider.AddFileToSourceControl(strSelectedFile);
            }
            // The selection is read again only to get the hierarchy nodes for the glyph refresh,
            // and the file list it returns is dropped. When the solution node is selected, those
            // nodes are every controlled project root plus the solution.
            GetSelectedFilesInControlledProjects(out lstVsItemSelection);
            RefreshNodesGlyphs(lstVsItemSelection);
        }

        /// <summary>
        /// Exec_icmdCompare, Exec_icmdSCMCompare and Exec_icmdSCMHistory share this loop. They
        /// differ only in the second argument passed to Compare, and every file that is not
        /// SCC_NotControlled gets its own call.
        /// </summary>
        private void Exec_icmdCompare(Object sender, EventArgs e)
        {
            if (!IsThereASolution())
                return;
            IList<VSITEMSELECTION> lstVsItemSelection;
            IList<String> enuSelectedFiles = AdlSelectionFiles;
            foreach (String selectedFile in enuSelectedFiles)
            {
                SourceControlStatus enumSccStatus = _adlServiceProvider.GetFileStatus(selectedFile);
                if (enumSccStatus != SourceControlStatus.SCC_NotControlled)
                    _adlServiceProvider.Compare(selectedFile, 0);
            }
            GetSelectedFilesInControlledProjects(out lstVsItemSelection);
            RefreshNodesGlyphs(lstVsItemSelection);
        }

        /// <summary>
        /// The same loop as Exec_icmdCompare, passing 1 as the second argument to Compare.
        /// </summary>
        private void Exec_icmdSCMCompare(Object sender, EventArgs e)
        {
            if (!IsThereASolution())
                return;
            IList<VSITEMSELECTION> lstVsItemSelection;
            IList<String> enuSelectedFiles = AdlSelectionFiles;
            foreach (String selectedFile in enuSelectedFiles)
            {
                SourceControlStatus enumSccStatus = _adlServiceProvider.GetFileStatus(selectedFile);
                if (enumSccStatus != SourceControlStatus.SCC_NotControlled)
                    _adlServiceProvider.Compare(selectedFile, 1);
            }
            GetSelectedFilesInControlledProjects(out lstVsItemSelection);
            RefreshNodesGlyphs(lstVsItemSelection);
        }

        /// <summary>
        /// The same loop, passing 2. Unlike the two compare handlers, this one does not refresh
        /// glyphs afterwards.
        /// </summary>
        private void Exec_icmdSCMHistory(Object sender, EventArgs e)
        {
            if (!IsThereASolution())
                return;
            IList<String> enuSelectedFiles = AdlSelectionFiles;
            foreach (String selectedFile in enuSelectedFiles)
            {
                SourceControlStatus enumSccStatus = _adlServiceProvider.GetFileStatus(selectedFile);
                if (enumSccStatus != SourceControlStatus.SCC_NotControlled)
                    _adlServiceProvider.Compare(selectedFile, 2);
            }

        }

        /// <summary>
        /// Ignores the selection entirely. The UI call runs over the whole workspace context.
        /// </summary>
        private void Exec_icmdSynchro(Object sender, EventArgs e)
        {
            if (!IsThereASolution())
                return;
            ADLEngineUI.AdlSyncUi();
        }
        /// <summary>
        /// Needs only an open solution, like Exec_icmdSynchro, and hands the work to ADLEngineUI.
        /// </summary>
        private void Exec_icmdSolveMerge(Object sender, EventArgs e)
        {
            if (!IsThereASolution())
                return;
            ADLEngineUI.AdlSolveMerges();
        }

        /// <summary>
        /// Calls the Promote menu handler directly, with a null sender and null event args.
        /// </summary>
        private void Exec_icmdPromote(Object sender, EventArgs e)
        {
            if (!IsThereASolution())
                return;
            AdlMenus.Instance()._OnPromote(null, null);
        }

        /// <summary>
        /// Checks in one file per call with no batching, for each selected file whose status is
        /// SCC_Updated. Glyphs are refreshed once after the loop ends.
        /// </summary>
        private void Exec_icmdCheckin(Object sender, EventArgs e)
        {
            if (!IsThereASolution())
                return;
            IList<VSITEMSELECTION> lstVsItemSelection;
            IList<String> enuSelectedFiles = AdlSelectionFiles;
            foreach (String selectedFile in enuSelectedFiles)
            {
                SourceControlStatus enumSccStatus = _adlServiceProvider.GetFileStatus(selectedFile);
                if (enumSccStatus == SourceControlStatus.SCC_Updated)
                    _adlServiceProvider.CheckInFile(selectedFile);
            }
            GetSelectedFilesInControlledProjects(out lstVsItemSelection);
            RefreshNodesGlyphs(lstVsItemSelection);
        }

        /// <summary>
        /// Collects quoted relative paths of SCC_ReadOnly and SCC_Private files into
        /// space-separated batches for AdlCheckOutUi. Every file not yet past a synchronization
        /// mismatch is checked first, so a refreshed status is the one the switch sees.
        /// </summary>
        private void Exec_icmdCheckout(Object sender, EventArgs e)
        {
            if (!IsThereASolution())
                return;
            IList<VSITEMSELECTION> lstVsItemSelection;
            IList<String> enuSelectedFiles = AdlSelectionFiles;

            StringBuilder sbCommand = new StringBuilder();
            // Stays empty until the first file fails VerifyStatusSynchronization and then holds
            // "-no_check" for the rest of the run. Because of the short-circuit, no later file is
            // checked again. A batch that was already sent before the change keeps the empty
            // filter.
            string strFilter = "";
            foreach (String selectedFile in enuSelectedFiles)
            {
                // Force check Synchronization
                if (String.IsNullOrEmpty(strFilter) && !VerifyStatusSynchronization(selectedFile))
                {
                    strFilter = "-no_check";
                }
                // Read after the check, which may have refreshed the status
                SourceControlStatus enumSccStatus = _adlServiceProvider.GetFileStatus(selectedFile);
                // Only the two statuses below are checked out. Every other status, including
                // SCC_Updated, is passed over silently.
                switch (enumSccStatus)
                {
                    case SourceControlStatus.SCC_ReadOnly:
                    case SourceControlStatus.SCC_Private:
                        // Paths are made relative before they are quoted, so each entry adds its
                        // relative length plus three characters: a space and two quotes.
                        String strRelativePath = CatToolServices.FromFullPathToRelative(selectedFile);
                        sbCommand.Append(" \"" + strRelativePath + "\"");
                        // The limit is tested after appending, so a batch can run past 900
                        // characters by one path. For example, 890 characters plus "
                        // \"src\\Form1.cs\"" gives 906, and only then is the batch sent. Every
                        // batch passes strFilter.
                        if (sbCommand.Length > 900)
                        {
                            ADLEngineUI.AdlCheckOutUi(sbCommand.ToString(), strFilter);
                            sbCommand = new StringBuilder();
                        }
                        break;
                    default:
                        break;
                }
            }
            // Sends what remains after the loop. A selection with no eligible file sends nothing
            // but still refreshes glyphs.
            if (sbCommand.Length > 0)
            {
                ADLEngineUI.AdlCheckOutUi(sbCommand.ToString(), strFilter);
            }

            GetSelectedFilesInControlledProjects(out lstVsItemSelection);
            RefreshNodesGlyphs(lstVsItemSelection);
        }

        private void Exec_icmdMove(Object sender, EventArgs e)
        {
            if (!IsThereASolution())
                return;
            IList<String> enuSelectedFiles = AdlSelectionFiles;
            // Fetched once before the loop and used to close and reopen the editor of each moved
            // file.
            DTE2 dte = (DTE2)CatToolServices.Instance.ServiceProvider.GetService(typeof(DTE));
            foreach (String selectedFile in enuSelectedFiles)
            {
                String strRelativePath = CatToolServices.FromFullPathToRelative(selectedFile);
                // Shows the move dialog for one file at a time, with an empty second argument. An
                // empty or null result means the file was not moved, so it is skipped. Only files
                // open in a code view are closed and reopened under the new path.
                String strNewFile = ADLEngineUI.AdlMoveUi(strRelativePath, "");
                if (String.IsNullOrEmpty(strNewFile))
                    continue;
                // Close current file if opened
                if (!dte.get_IsOpenFile(EnvDTE.Constants.vsViewKindCode, selectedFile))
                    continue;
                // Close the document of the moved file, not the active one
                dte.Documents.Item(selectedFile).Close(vsSaveChanges.vsSaveChangesPrompt);
                // Open the new file
                dte.ItemOperations.OpenFile(strNewFile, EnvDTE.Constants.vsViewKindPrimary);
            }
        }

        /// <summary>
        /// Asks once for confirmation, then sends every selected file with the " -local -all_chg"
        /// options, in 900-character batches like the checkout handler. No status filter and no
        /// synchronization check are applied.
        /// </summary>
        private void Exec_icmdForgetChg(Object sender, EventArgs e)
        {
            if (!this.IsThereASolution())
                return;
            IList<VSITEMSELECTION> lstVsItemSelection;
            IList<String> enuSelectedFiles = AdlSelectionFiles;
            // The count is the size of the whole selection, which matches the number of files
            // later sent.
            String strQuestion = String.Format("Do YouReally Want To Restore {0} file(s)?", enuSelectedFiles.Count) + Environment.NewLine;
            String strFiles = "";
            // Lists the files in reverse selection order, one relative path per line. The files
            // are sent in forward order afterwards.
            for (int i = enuSelectedFiles.Count - 1; i >= 0; i--)
            {
                strFiles += CatToolServices.FromFullPathToRelative(enuSelectedFiles[i]) + Environment.NewLine;
            }
            // Any answer other than Yes leaves the files and the glyphs untouched.
            if (ConfirmPanel.Show("Forget Local Changes", strQuestion, strFiles) != DialogResult.Yes)
                return;
            StringBuilder sbCommand = new StringBuilder();
            foreach (String selectedFile in enuSelectedFiles)
            {
                String strRelativePath = CatToolServices.FromFullPathToRelative(selectedFile);
                sbCommand.Append(" \"" + strRelativePath + "\"");
                if (sbCommand.Length > 900)
                {
                    _adlServiceProvider.ForgetChangesForFile(sbCommand.ToString(), " -local -all_chg");
                    sbCommand = new StringBuilder();
                }
            }
            if (sbCommand.Length > 0)
                _adlServiceProvider.ForgetChangesForFile(sbCommand.ToString(), " -local -all_chg");
            GetSelectedFilesInControlledProjects(out lstVsItemSelection);
            RefreshNodesGlyphs(lstVsItemSelection);
        }

        /// <summary>
        /// Sorts the selection into two independent batches. SCC_Updated files go to UnCheckoutFile
        /// and SCC_Private files go to RmPrivFile. For example, a selection of a.cs (Updated), b.cs
        /// (Private) and c.cs (ReadOnly) ends with one UnCheckoutFile for a.cs and one RmPrivFile
        /// for b.cs, and c.cs is ignored.
        /// </summary>
        private void Exec_icmdUnCheckout(Object sender, EventArgs e)
        {
            if (!IsThereASolution())
                return;
            IList<VSITEMSELECTION> lstVsItemSelection;
            IList<String> enuSelectedFiles = AdlSelectionFiles;

            StringBuilder sbChgCommand = new StringBuilder();
            StringBuilder sbPrivCommand = new StringBuilder();
            foreach (String selectedFile in enuSelectedFiles)
            {
                SourceControlStatus enumSccStatus = _adlServiceProvider.GetFileStatus(selectedFile);
                switch (enumSccStatus)
                {
                    case SourceControlStatus.SCC_Updated:
                        String strRelativePath = CatToolServices.FromFullPathToRelative(selectedFile);
                        sbChgCommand.Append(" \"" + strRelativePath + "\"");
                        // Each builder is flushed on its own threshold, so one list can be sent
                        // several times while the other is still filling.
                        if (sbChgCommand.Length > 900)
                        {
                            _adlServiceProvider.UnCheckoutFile(sbChgCommand.ToString());
                            sbChgCommand = new StringBuilder();
                        }
                        break;
                    case SourceControlStatus.SCC_Private:
                        // Declared in the SCC_Updated section. Switch sections share one scope, so
                        // it can only be assigned here, not declared again.
                        strRelativePath = CatToolServices.FromFullPathToRelative(selectedFile);
                        sbPrivCommand.Append(" \"" + strRelativePath + "\"");
                        if (sbPrivCommand.Length > 900)
                        {
                            _adlServiceProvider.RmPrivFile(sbPrivCommand.ToString());
                            sbPrivCommand = new StringBuilder();
                        }
                        break;
                }
            }
            // Execute remaining modifs
            if (sbChgCommand.Length > 0)
                _adlServiceProvider.UnCheckoutFile(sbChgCommand.ToString());
            if (sbPrivCommand.Length > 0)
                _adlServiceProvider.RmPrivFile(sbPrivCommand.ToString());

            GetSelectedFilesInControlledProjects(out lstVsItemSelection);
            RefreshNodesGlyphs(lstVsItemSelection);
        }

        /// <summary>
        /// Batches only SCC_ReadOnly files for AdlMakePrivateUi. Synchronization is checked for
        /// each file until the first mismatch, even for files that are then skipped, and from then
        /// on every batch carries "-no_check".
        /// </summary>
        private void Exec_icmdPriv(Object sender, EventArgs e)
        {
            if (!IsThereASolution())
                return;
            IList<VSITEMSELECTION> lstVsItemSelection;
            IList<String> enuSelectedFiles = AdlSelectionFiles;
            StringBuilder sbCommand = new StringBuilder();
            String strFilter = "";
            foreach (String selectedFile in enuSelectedFiles)
            {
                // Force check Synchronization
                if (String.IsNullOrEmpty(strFilter) && !VerifyStatusSynchronization(selectedFile))
                {
                    strFilter = "-no_check";
                }
                SourceControlStatus enumSccStatus = _adlServiceProvider.GetFileStatus(selectedFile);
                // Checked after VerifyStatusSynchronization, so a status that changed in the
                // refresh decides whether the file is included.
                if (enumSccStatus != SourceControlStatus.SCC_ReadOnly)
                    continue;
                String strRelativePath = CatToolServices.FromFullPathToRelative(selectedFile);
                sbCommand.Append(" \"" + strRelativePath + "\"");
                if (sbCommand.Length > 900)
                {
                    ADLEngineUI.AdlMakePrivateUi(sbCommand.ToString(), strFilter);
                    sbCommand = new StringBuilder();
                }
            }
            if (sbCommand.Length > 0)
                ADLEngineUI.AdlMakePrivateUi(sbCommand.ToString(), strFilter);
            GetSelectedFilesInControlledProjects(out lstVsItemSelection);
            RefreshNodesGlyphs(lstVsItemSelection);
        }

        /// <summary>
        /// Collects full paths, not relative ones, of every file that is not SCC_NotControlled, and
        /// hands them to RemoveFiles in groups of 20. For example, 45 such files give calls of 20,
        /// 20 and 5. Glyphs are not refreshed here.
        /// </summary>
        private void Exec_icmdRmv(Object sender, EventArgs e)
        {
            if (!this.IsThereASolution())
                return;
            IList<String> enuSelectedFiles = AdlSelectionFiles;
            List<String> lstFiles = new List<String>();
            foreach (String selectedFile in enuSelectedFiles)
            {
                SourceControlStatus enumSccStatus = _adlServiceProvider.GetFileStatus(selectedFile);
                if (enumSccStatus == SourceControlStatus.SCC_NotControlled)
                    continue;
                lstFiles.Add(selectedFile);
                if (lstFiles.Count < 20)
                    continue;
                _adlServiceProvider.RemoveFiles(lstFiles);
                // The same list instance is passed to each RemoveFiles call and then emptied for
                // the next group.
                lstFiles.Clear();
            }
            if (lstFiles.Count > 0)
                _adlServiceProvider.RemoveFiles(lstFiles);
        }
        /// <summary>
        /// Static and independent of the solution. QueryStatus always enables this command while
        /// the engine is active, and nothing happens when no SCM window exists.
        /// </summary>
        private static void Exec_icmdSCMChecker(Object sender, EventArgs e)
        {
            Window scmWindow = AdlAdeleServices.Instance.ScmWindow;
            if (scmWindow != null) scmWindow.Activate();
        }
        #region Selection
        /// <summary>
        /// Set of loaded projects that implement IVsSccProject2, used as a set of keys with each
        /// value set to true. Only projects loaded in the solution are enumerated.
        /// </summary>
        private Hashtable GetLoadedControllableProjectsEnum()
        {
            Hashtable projects = new Hashtable();
            IVsSolution ivsSolution = (IVsSolution)GetService(typeof(SVsSolution));
            // GetProjectEnum takes the type GUID by reference, so Guid.Empty has to be held in a
            // local variable.
            Guid empty = Guid.Empty;
            IEnumHierarchies enumHierarchies;
            ErrorHandler.ThrowOnFailure(ivsSolution.GetProjectEnum((uint)__VSENUMPROJFLAGS.EPF_LOADEDINSOLUTION, ref empty, out enumHierarchies));
            // One-element buffer that Next overwrites on every step. Only hierarchies that cast to
            // IVsSccProject2 are kept as keys.
            IVsHierarchy[] hierarchies = new IVsHierarchy[1];
            uint fetched;
            // Next returns S_OK with one fetched element per step; anything else ends the
            // enumeration.
            while (enumHierarchies.Next(1U, hierarchies, out fetched) == VSConstants.S_OK && fetched == 1U)
            {
                if (hierarchies[0] is IVsSccProject2)
                    projects[hierarchies[0]] = true;
            }
            return projects;
        }

        private bool IsThereASolution()
        {
            // True whenever SolutionFileName yields a name. Every QueryStatus_ helper and almost
            // every Exec_ handler checks this first.
            return SolutionFileName != null;
        }

        /// <summary>
        /// Scans the selection for a solution-level item, meaning a null pHier or an IVsSolution
        /// hierarchy, and reports it through solutionSelected. The returned table holds the
        /// IVsSccProject2 hierarchies. The list passed by ref is not changed.
        /// </summary>
        private static Hashtable GetSelectedHierarchies(ref IList<VSITEMSELECTION> sel, out bool solutionSelected)
        {
            solutionSelected = false;
            Hashtable projects = new Hashtable();
            foreach (VSITEMSELECTION selItem in sel)
            {
                
                //if we have a null pHier then the solution is selected
                //if we have the IVsSolution object then the solution is selected
                if (selItem.pHier == null || (selItem.pHier as Microsoft.VisualStudio.Shell.Interop.IVsSolution) != null)
                {
                    solutionSelected = true;
                }
                // The solution test above runs before this filter, so a solution item still sets
                // the flag even when it is skipped here.
                var controlledProject = selItem.pHier as IVsSccProject2;
                //if its not one of ours then dont do anything
                if (controlledProject == null)
                {
                    continue;
                }
                if (selItem.pHier != null)
                {
                    projects[selItem.pHier] = true;
                }
            }
            return projects;
        }

        private IList<VSITEMSELECTION> GetSelectedNodes()
        {
            // Throws InvalidOperationException when the selection monitor service cannot be found.
            // The assert only reports that case in debug builds.
            IVsMonitorSelection ivsMonitorSelection = this.GetService(typeof (IVsMonitorSelection)) as IVsMonitorSelection;
            Debug.Assert(ivsMonitorSelection != null,
                         "Could not get the IVsMonitorSelection object from the services exposed by this project");
            if (ivsMonitorSelection == null)
            {
                throw new InvalidOperationException();
            }
            var list = new List<VSITEMSELECTION>();
            IntPtr ppHier = IntPtr.Zero;
            IntPtr ppSC = IntPtr.Zero;
            try
            {
                uint itemid;
                IVsMultiItemSelect ppMIS;
                ErrorHandler.ThrowOnFailure(ivsMonitorSelection.GetCurrentSelection(out ppHier, out itemid, out ppMIS, out ppSC));
                // GetCurrentSelection describes three cases. A single item has a real itemid and
                // ppHier, nothing selected is VSITEMID_NIL, and a multiple selection is
                // VSITEMID_SELECTION with the items held in ppMIS.
                if (VSConstants.VSITEMID_SELECTION != itemid)
                {
                    // VSITEMID_NIL means nothing is selected, so the list stays empty.
                    if (itemid != VSConstants.VSITEMID_NIL)
                    {
                        VSITEMSELECTION item;
                        // A single item with no hierarchy pointer is kept with a null pHier.
                        // GetSelectedHierarchies counts that as the solution being selected.
                        if (ppHier == IntPtr.Zero)
                        {
                            item.pHier = null;
                            item.itemid = itemid;

                            list.Add(item);
                        }
                        else
                        {
                            // Wraps the raw pointer in a runtime callable wrapper. The pointer
                            // reference received from GetCurrentSelection is still released in the
                            // finally block.
                            var hier = (IVsHierarchy) Marshal.GetObjectForIUnknown(ppHier);
                            item.pHier = hier;
                            item.itemid = itemid;
                            list.Add(item);
                        }
                    }
                }
                else if (ppMIS != null)
                {
                    uint pCItems;
                    int pfSingleHierarchy;
                    // pfSingleHierarchy is not used. The item array is sized from pCItems and
                    // filled in a single GetSelectedItems call.
                    ErrorHandler.ThrowOnFailure(ppMIS.GetSelectionInfo(out pCItems, out pfSingleHierarchy));
                    Debug.Assert(pCItems != 0, "Bad number of selected itemd");
                    if (pCItems != 0)
                    {
                        var pItems = new VSITEMSELECTION[pCItems];
                        ErrorHandler.ThrowOnFailure(ppMIS.GetSelectedItems(0, pCItems, pItems));
                        list.AddRange(pItems);
                    }
                }
            }
            finally
            {
                // Releases both interface pointers from GetCurrentSelection even when a later call
                // throws. ppMIS arrives as a managed object and is not released here.
                if (ppHier != IntPtr.Zero)
                {
                    Marshal.Release(ppHier);
                }
                if (ppSC != IntPtr.Zero)
                {
                    Marshal.Release(ppSC);
                }
            }
            return list;
        }

        /// <summary>
        /// Gets the selected files in controlled projects.
        /// </summary>
        /// <returns></returns>
        private IList<String> GetSelectedFilesInControlledProjects()
        {
            IList<VSITEMSELECTION> selectedNodes;
            // Used by AdlSelectionFiles, which needs only the file list and discards the nodes.
            return GetSelectedFilesInControlledProjects(out selectedNodes);
        }

        /// <summary>
        /// Gets the selected files in controlled projects.
        /// </summary>
        /// <param name="selectedNodes">Returns the selected nodes.</param>
        /// <returns></returns>
        private IList<String> GetSelectedFilesInControlledProjects(out IList<VSITEMSELECTION> selectedNodes)
        {
            // Turns the selection into file paths. Project nodes are walked down to their files,
            // virtual folders contribute a directory, and nodes without IVsSccProject2 contribute
            // the solution file. selectedNodes is passed back so callers can refresh glyphs for
            // the same nodes.
            IList<String> lstFiles = new List<String>();

            selectedNodes = GetSelectedNodes();

            bool bSolutionSelected;
            // Only the solutionSelected flag is used here. The returned table of project
            // hierarchies is discarded.
            GetSelectedHierarchies(ref selectedNodes, out bSolutionSelected);
            Debug.Assert(selectedNodes != null);
            // A selected solution replaces the whole selection. It becomes the root of each loaded
            // controllable project that the provider reports as controlled, plus the solution
            // itself if it is controlled. Because selectedNodes is the out parameter, callers then
            // refresh glyphs for all of those nodes.
            if (bSolutionSelected)   //MULTIPLE PROJECT SELECTION: -add files for all controlled projects in solution... 
            {
                selectedNodes.Clear();
                foreach (IVsHierarchy ivsHierarchy in GetLoadedControllableProjectsEnum().Keys)
                {
                    if (!_adlServiceProvider.IsProjectControlled(ivsHierarchy))
                        continue;

                    VSITEMSELECTION item;
                    item.pHier = ivsHierarchy;
                    item.itemid = VSConstants.VSITEMID_ROOT;
                    selectedNodes.Add(item);
                }

                // A null hierarchy asks whether the solution itself is controlled, the same test
                // QuerySaveSolutionProps uses.
                if (_adlServiceProvider.IsProjectControlled(null))
                {
                    // solution ----> from OnSelectionChange()
                    VSITEMSELECTION item;
                    // The solution object is added as the root node. In the loop below, any node
                    // that does not cast to IVsSccProject2 adds SolutionFileName.
                    item.pHier = (IVsHierarchy)GetService(typeof(SVsSolution));    //solution
                    item.itemid = VSConstants.VSITEMID_ROOT;
                    selectedNodes.Add(item);
                }
            }

            foreach (VSITEMSELECTION item in selectedNodes)
            {
                var sccProject = item.pHier as IVsSccProject2;

                // Each such node adds the solution file name again. Several of them therefore
                // produce duplicate entries, and a missing solution adds null.
                if (sccProject == null)
                {
                    lstFiles.Add(SolutionFileName);
                    continue;
                }
                // -----------------------
                // Add all files of project
                // -----------------------
                // The virtual-folder test reads the project item of the node the loop is on.
                object extObject;
                // A node whose ext object is not a ProjectItem of virtual-folder kind takes the
                // else branch and is walked as ordinary project items.
                item.pHier.GetProperty(item.itemid, (int)__VSHPROPID.VSHPROPID_ExtObject, out extObject);
                var prjItem = extObject as ProjectItem;
                if (prjItem != null && prjItem.Kind == EnvDTE.Constants.vsProjectItemKindVirtualFolder) // Virtual folder
                {
                    // Add all files in directory
                    String strPath = "";
                    // A virtual folder has no path of its own. The directory of the first member
                    // file that exists on disk stands in for it, and the folder's own files are
                    // not added. A folder with no member file on disk adds nothing.
                    if (prjItem.FileCount > 0)
                    {
                        foreach (ProjectItem memberItem in prjItem.ProjectItems)
                        {
                            strPath = memberItem.get_FileNames(0);
                            if(File.Exists(strPath))
                            {
                                break;
                            }
                            strPath = "";
                        }
                    }
                    if (strPath.Length == 0)
                        continue;

                    strPath = Path.GetDirectoryName(strPath);
                    lstFiles.Add(strPath);
                }
                else
                {
                    // Walks from this item down, so a project root yields the files of every node
                    // in the project, and a single file node yields its own files.
                    foreach (String s in GetProjectFiles(sccProject, item.itemid))
                        lstFiles.Add(s);
                }

            }
            return lstFiles;
        }

        /// <summary>
        /// Gets the files for the node.
        /// </summary>
        /// <param name="hier">The hierarchy.</param>
        /// <param name="itemId">The item id.</param>
        /// <returns></returns>
        public static IList<String> GetNodeFiles(IVsHierarchy hier, UInt32 itemId)
        {
            // A hierarchy that is not IVsSccProject2 becomes null, and the private overload then
            // returns an empty list.
            var nodePrj = hier as IVsSccProject2;
            return GetNodeFiles(nodePrj, itemId);
        }

        /// <summary>
        /// Gets the files for the node.
        /// </summary>
        /// <param name="pscp2">The PSCP2.</param>
        /// <param name="itemid">The itemid.</param>
        /// <returns></returns>
        private static IList<String> GetNodeFiles(IVsSccProject2 pscp2, UInt32 itemid)
        {
            // GetSccFiles and GetSccSpecialFiles return counted arrays whose strings and arrays
            // are allocated with CoTaskMem, and this method frees them all after copying the
            // strings into managed strings. Each file is followed by any special files that its
            // flag asks for.
            IList<String> lstFiles = new List<String>();
            if (pscp2 == null) 
                return lstFiles;

            var pbstrSccFiles = new CALPOLESTR[1];
            var pdwSccFiles = new CADWORD[1];
            // When the call does not succeed, nothing has been allocated for the caller, so the
            // method returns an empty list without freeing anything.
            if (pscp2.GetSccFiles(itemid, pbstrSccFiles, pdwSccFiles) != VSConstants.S_OK)
                return lstFiles;

            // CALPOLESTR is a structure with an unsigned int (number of elements) and a pointer to array of pointers to strings
            // CADWORD and tagCADWORD similarly but with ints
            for (int pbstrSccFilesPtr = 0; pbstrSccFilesPtr < pbstrSccFiles[0].cElems; pbstrSccFilesPtr++)
            {
                try
                {
                    // Reads the pointer at index i in the string-pointer array, stepping
                    // IntPtr.Size bytes per entry.
                    var ptr = Marshal.ReadIntPtr(pbstrSccFiles[0].pElems, pbstrSccFilesPtr * IntPtr.Size); // pbstrSccFiles.pElems + ptr * IntPtr.Size
                    var sccFile = Marshal.PtrToStringAuto(ptr);	// Such a beast: GetSccFiles donne le nom du projet comme 1er fichier dans "pbstrSccFiles[0].pElems"
                    lstFiles.Add(sccFile);

                    if (pdwSccFiles.Length > 0 && pdwSccFiles[0].cElems != 0)
                    {
                        // Sometimes pdwSccFiles[0].tagCADWORD0.cElems != 0, but pdwSccFiles[0].tagCADWORD0.pElems is a corrupted address
                        //   => GetSccSpecialFiles() raises an Exception. Then we check de 2nd tagCADWORD value
                        var curElem = Marshal.ReadInt32(pdwSccFiles[0].pElems, pbstrSccFilesPtr * Marshal.SizeOf(typeof(Int32))); // pdwSccFiles.pElems + cntActualParent * sizeof(uint)
                        // The flag for file i sits at the same index in the CADWORD array, with
                        // entries 4 bytes apart. Only a nonzero flag triggers the lookup of
                        // special files for that file.
                        if (curElem != 0)
                        {
                            var pbstrSccFiles1 = new CALPOLESTR[1];
                            var pdwSccFiles1 = new CADWORD[1];

                            // ------------------------------------------------------------------------------------
                            // Retrieve with IVsSccProject2.GetSccSpecialFiles in our case only C# specific files :
                            // - ProjectName.xx.settings
                            // - AssembyInfo.cs
                            // ------------------------------------------------------------------------------------
                            if (pscp2.GetSccSpecialFiles(itemid, sccFile, pbstrSccFiles1, pdwSccFiles1) == VSConstants.S_OK)
                            {
                                for (int pbstrSccFilesPtr1 = 0; pbstrSccFilesPtr1 < pbstrSccFiles1[0].cElems; pbstrSccFilesPtr1++)
                                {
                                	// Each special-file string is copied and then freed at once.
                                	// The array that holds the pointers is freed after the loop.
                                	var ptrSpecial = Marshal.ReadIntPtr(pbstrSccFiles1[0].pElems, pbstrSccFilesPtr1 * IntPtr.Size);
                                	var sccSpecialFile = Marshal.PtrToStringAuto(ptrSpecial);
                                    lstFiles.Add(sccSpecialFile);

                                    Marshal.FreeCoTaskMem(ptrSpecial);
                                }
                            }
                            // When GetSccSpecialFiles does not succeed, both structs keep their
                            // default zero counts, so these frees are skipped.
                            if (pbstrSccFiles1[0].cElems != 0)
                            {
                                Marshal.FreeCoTaskMem(pbstrSccFiles1[0].pElems);
                            }
                            if (pdwSccFiles1[0].cElems != 0)
                            {
                                Marshal.FreeCoTaskMem(pdwSccFiles1[0].pElems);
                            }
                        }
                    }
                    // The element string is freed only after sccFile has been passed to
                    // GetSccSpecialFiles. An exception within one element is swallowed by the
                    // empty catch, and the loop moves on to the next index.
                    Marshal.FreeCoTaskMem(ptr);
                }
                catch (Exception)
                {
                }
            }
            // The outer pointer array and the flags are freed after all elements are read, because
            // the loop reads through them.
            if (pbstrSccFiles[0].cElems != 0)
            {
                Marshal.FreeCoTaskMem(pbstrSccFiles[0].pElems);
            }
            if (pdwSccFiles[0].cElems != 0)
            {
                Marshal.FreeCoTaskMem(pdwSccFiles[0].pElems);
            }
            return lstFiles;
        }

        /// <summary>
        /// Refreshes the nodes glyphs.
        /// </summary>
        /// <param name="selectedNodes">The selected nodes.</param>
        public void RefreshNodesGlyphs(IEnumerable<VSITEMSELECTION> selectedNodes)
        {
            // Root nodes without IVsSccProject2 are treated as the solution. Their glyph is
            // computed from the solution file and written to the solution hierarchy's state icon.
            // Every project node gets a full glyph refresh of its project.
            if (selectedNodes == null)
                throw new ArgumentNullException("selectedNodes");

            foreach (VSITEMSELECTION item in selectedNodes)
            {
                var node = item.pHier as IVsSccProject2;
                if (item.itemid == VSConstants.VSITEMID_ROOT)
                {
                    if (node == null)
                    {
                        var solutionFiles = new[] { SolutionFileName };
                        // A missing solution file name ends the whole refresh, so nodes that come
                        // after this one are not processed.
                        if (solutionFiles[0] == null)
                            return;
                        var rgsiGlyphs = new VsStateIcon[1];
                        var rgdwSccStatus = new UInt32[1];
                        // Asks for the glyph of the one solution file. rgsiGlyphs[0] is then set
                        // as the state icon of the solution root.
                        _adlServiceProvider.GetSccGlyph(1, solutionFiles, rgsiGlyphs, rgdwSccStatus);

                        var solution = (IVsHierarchy)GetService(typeof(SVsSolution));
                        // ReSharper disable once PossibleNullReferenceException
                        solution.SetProperty(VSConstants.VSITEMID_ROOT, (Int32)__VSHPROPID.VSHPROPID_StateIconIndex, rgsiGlyphs[0]);
                    }
                    else
                    {
                        // A count of zero with null arrays asks the project to refresh the glyphs
                        // of all of its nodes, not just the selected one.
                        node.SccGlyphChanged(0, null, null, null);
                    }
                }
                else
                {
                    // Non-root nodes also refresh their whole project. Nodes without
                    // IVsSccProject2 below the root are skipped.
                    if (node != null)
                        node.SccGlyphChanged(0, null, null, null);
                }
            }
        }

        /// <summary>
        /// Gets the name of the solution file.
        /// </summary>
        /// <value>The name of the solution file.</value>
        public string SolutionFileName
        {
            get
            {
                string strSolutionDirectory;
                string strSolutionFile;
                string strUserOptionsFile;
                IVsSolution ivsSolution = (IVsSolution)this.GetService(typeof(SVsSolution));
                // Asks the solution service every time it is read, with no caching. Returns null
                // when GetSolutionInfo does not return S_OK, which IsThereASolution and
                // RefreshNodesGlyphs both depend on.
                return ivsSolution.GetSolutionInfo(out strSolutionDirectory, out strSolutionFile, out strUserOptionsFile) == VSConstants.S_OK ? strSolutionFile : null;
            }
        }

        #region Diag & temp
        /// <summary>
        /// Has an empty body. GetProjectItems calls it for each node it visits.
        /// </summary>
        private static void DebugWalkingNode(IVsHierarchy pHier, UInt32 itemid)
        {
        }
        #endregion

        /// <summary>
        /// Breadth-first walk of the hierarchy from startItemid. Every dequeued node is recorded,
        /// and each child is either queued for expansion or recorded directly. For example, a root
        /// R with a file A and an expandable folder F that holds B gives R, A, F, B.
        /// </summary>
        private static IEnumerable<UInt32> GetProjectItems(IVsHierarchy pHier, UInt32 startItemid)
        {
            var itemIds = new List<UInt32>();
            var visitItemIds = new Queue<UInt32>();
            visitItemIds.Enqueue(startItemid);
            while (visitItemIds.Count > 0)
            {
                var itemId = visitItemIds.Dequeue();
                itemIds.Add(itemId);

                DebugWalkingNode(pHier, itemId);
                object nodeAsObj;
                var result = pHier.GetProperty(itemId, (int)__VSHPROPID.VSHPROPID_FirstChild, out nodeAsObj);
                if (result != VSConstants.S_OK)
                {
                    continue;
                }
                // The property comes back as a boxed Int32. Converting through int keeps the bit
                // pattern, so -1 becomes VSITEMID_NIL.
                var firstChild = (UInt32)(Int32)nodeAsObj;

                if (firstChild == VSConstants.VSITEMID_NIL)
                {
                    continue;
                }
                DebugWalkingNode(pHier, firstChild);

                // A child is expanded if it reports Expandable as a nonzero int or
                // HasEnumerationSideEffects as true. Otherwise it is a leaf and is recorded
                // without a queue round trip.
                if ((pHier.GetProperty(firstChild, (int) __VSHPROPID.VSHPROPID_Expandable, out nodeAsObj) == VSConstants.S_OK && (int) nodeAsObj != 0)
                    || (pHier.GetProperty(firstChild, (int) __VSHPROPID.VSHPROPID_HasEnumerationSideEffects, out nodeAsObj) == VSConstants.S_OK && (bool) nodeAsObj))
                {
                    visitItemIds.Enqueue(firstChild);
                }
                else
                {
                    itemIds.Add(firstChild);
                }
                // Walks the remaining siblings until VSITEMID_NIL or a failed property read. Each
                // sibling gets the same expand-or-record test as the first child.
                while (pHier.GetProperty(firstChild, (int)__VSHPROPID.VSHPROPID_NextSibling, out nodeAsObj) == VSConstants.S_OK)
                {
                    firstChild = (UInt32)(Int32)nodeAsObj;
                    if (firstChild == VSConstants.VSITEMID_NIL)
                    {
                        break;
                    }

                    DebugWalkingNode(pHier, firstChild);
                    if ((pHier.GetProperty(firstChild, (int)__VSHPROPID.VSHPROPID_Expandable, out nodeAsObj) == VSConstants.S_OK && (int)nodeAsObj != 0)
                        || (pHier.GetProperty(firstChild, (int)__VSHPROPID.VSHPROPID_HasEnumerationSideEffects, out nodeAsObj) == VSConstants.S_OK && (bool)nodeAsObj))
                    {
                        visitItemIds.Enqueue(firstChild);
                    }
                    else
                    {
                        itemIds.Add(firstChild);
                    }
                }
            }

            return itemIds;
        }

        private static IEnumerable<String> GetProjectFiles(IVsSccProject2 sccProject, UInt32 startItemId)
        {
            var pHier = (IVsHierarchy)sccProject;
            var itemsRoots = GetProjectItems(pHier, startItemId);
            // ToList runs every GetNodeFiles call before returning, so all the COM reads and frees
            // happen here rather than during a later enumeration.
            return itemsRoots.SelectMany(itemid => GetNodeFiles(sccProject, itemid)).ToList();
        }
        #endregion

        #region Solution

        /// <summary>
        /// Builds a new table on every read. Every loaded hierarchy returned by GetProjectEnum
        /// becomes a key with the value true, and unlike GetLoadedControllableProjectsEnum there is
        /// no IVsSccProject2 filter.
        /// </summary>
        public Hashtable SolutionFoldersEnum
        {
            get
            {
                Hashtable projects = new Hashtable();
                IVsSolution ivsSolution = (IVsSolution)GetService(typeof(SVsSolution));
                Guid rguidProjectType = _guidSolutionFolderProject;
                IEnumHierarchies enumHierarchies;
                ErrorHandler.ThrowOnFailure(ivsSolution.GetProjectEnum((uint)__VSENUMPROJFLAGS.EPF_LOADEDINSOLUTION, ref rguidProjectType, out enumHierarchies));
                IVsHierarchy[] hierarchies = new IVsHierarchy[1];
                uint fetched;
                while (enumHierarchies.Next(1U, hierarchies, out fetched) == VSConstants.S_OK && fetched == 1U)
                    projects[hierarchies[0]] = true;
                return projects;
            }
        }
        #endregion


        #region Package Members
        /// <summary>
        /// Initialises the package.
        /// </summary>
        protected override void Initialize()
        {
            // Called once by the shell when the package loads. A missing DTE or workspace shell
            // returns early, before any service or command is registered and with
            // _adlServiceProvider still null.
            Trace.WriteLine(string.Format(CultureInfo.CurrentUICulture, "Entering Initialize() of: {0}", ToString()));
            // Runs before anything else so the package's service container and menu command
            // service exist.
            base.Initialize();

            // Get the shell
            IServiceContainer shell = this;
            var objDte = shell.GetService(typeof(DTE)) as DTE;
            if (objDte == null)
            {
                Trace.WriteLine(string.Format(CultureInfo.CurrentUICulture, "Cannot get service: {0}.", typeof(DTE)));
                return;
            }
            // Must be set before any command runs, because AdlSelectionFiles and other helpers
            // reach the DTE through CatToolServices.
            CatToolServices.Instance.ServiceProvider = this;

            var workspaceShell = shell.GetService(typeof(QuavaNex.VisualStudio.IDE.Application.Shell.Services.IWorkspaceShell))
                as QuavaNex.VisualStudio.IDE.Application.Shell.Services.IWorkspaceShell;
            if (workspaceShell == null)
            {
                Trace.WriteLine(string.Format(CultureInfo.CurrentUICulture, "Cannot get service: {0}.", typeof(QuavaNex.VisualStudio.IDE.Application.Shell.Services.IWorkspaceShell)));
                return;
            }

            // Add a file services to the shell environment
            var fileService = new QuavaNex.VisualStudio.Common.Foundation.Services.FileService();

            // Add a message service to the uish
            var messageService = new QuavaNex.VisualStudio.Common.Package.Services.MessageService();

            // Add a client service implementation to the shell.
            // This custom client service would track source files close, open, added or deleted events.
            var scmClientService = new Services.ScmClientLegacyService();

            // Add a workspace service to the shell. 

            var workspaceService = new QuavaNex.VisualStudio.Scm.Application.Services.WorkspaceService(fileService, scmClientService);

            // Add a worspace UI services to the shell. This UI service class allows to make operations 
            // on the file, including.

            var workspaceUIService = new Services.ScmWorkspaceUIService(messageService, workspaceService) { ExplorerView = null };

            // The final true promotes each service to the shell, so other packages can query these
            // interfaces as well.
            shell.AddService(typeof(QuavaNex.VisualStudio.Scm.Business.Services.IWorkspaceService), workspaceService, true);
            shell.AddService(typeof(QuavaNex.VisualStudio.Scm.Application.Services.IWorkspaceUIService), workspaceUIService, true);

            // Pet IDEViewer new services as IDEE core provider
            var implementation = new System.ComponentModel.Design.ServiceContainer();
            // From IDE Workspace Shell with new Services
            implementation.AddService(typeof(QuavaNex.VisualStudio.IDE.Business.Shell.Services.IWorkspaceService), workspaceService);
            implementation.AddService(typeof(QuavaNex.VisualStudio.IDE.Application.Shell.Services.IWorkspaceUIService), workspaceUIService);
            // Registers the same two instances, under the IDE-layer interface types, as a provider
            // keyed by the ScmPackage type GUID string.
            workspaceShell.AddServiceProvider(typeof(QuavaNex.VisualStudio.Scm.Package.ScmPackage).GUID.ToString(), implementation);

            // Save without conversion
            WorkspaceService = workspaceService;
            WsUIService = workspaceUIService;

            // Built after the workspace services are registered, and also promoted to the shell,
            // so it can be found by its own type.
            _adlServiceProvider = new AdlProviderService(this);
            shell.AddService(typeof(AdlProviderService), _adlServiceProvider, true);

            // Init menus
            var oleMenuCommandService = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;

            // Each ID in the command set is bound to its Exec_ handler. IOleCommandTarget.Exec
            // finds these MenuCommand objects by group and ID, so an ID missing here cannot run.
            if (oleMenuCommandService != null)
            {
                //  New ADL commands for Managed SCCP
                CommandID menuCommandID;

                // icmdCheckout
                menuCommandID = new CommandID(GuidList.GuidAdlProviderCmdSet, (int)GuidList.AdlProviderCmdId.icmdCheckout);
                var menuItemCheckout = new MenuCommand(Exec_icmdCheckout, menuCommandID);
                oleMenuCommandService.AddCommand(menuItemCheckout);
                // icmdPriv
                menuCommandID = new CommandID(GuidList.GuidAdlProviderCmdSet, (int)GuidList.AdlProviderCmdId.icmdPriv);
                var menuItemPriv = new MenuCommand(Exec_icmdPriv, menuCommandID);
                oleMenuCommandService.AddCommand(menuItemPriv);
                // icmdUnCheckout
                menuCommandID = new CommandID(GuidList.GuidAdlProviderCmdSet, (int)GuidList.AdlProviderCmdId.icmdUnCheckout);
                var menuItemUnCheckout = new MenuCommand(Exec_icmdUnCheckout, menuCommandID);
                oleMenuCommandService.AddCommand(menuItemUnCheckout);
                // icmdCheckin
                menuCommandID = new CommandID(GuidList.GuidAdlProviderCmdSet, (int)GuidList.AdlProviderCmdId.icmdCheckin);
                var menuItemCheckin = new MenuCommand(Exec_icmdCheckin, menuCommandID);
                oleMenuCommandService.AddCommand(menuItemCheckin);
                // icmdForget
                menuCommandID = new CommandID(GuidList.GuidAdlProviderCmdSet, (int)GuidList.AdlProviderCmdId.icmdForget);
                var menuItemForgetChg = new MenuCommand(Exec_icmdForgetChg, menuCommandID);
                oleMenuCommandService.AddCommand(menuItemForgetChg);
                // icmdAddToSourceControl
                menuCommandID = new CommandID(GuidList.GuidAdlProviderCmdSet, (int)GuidList.AdlProviderCmdId.icmdAddToSourceControl);
                var menuItemAddToSccp = new MenuCommand(Exec_icmdAddToSourceControl, menuCommandID);
                oleMenuCommandService.AddCommand(menuItemAddToSccp);
                // icmdCompare
                menuCommandID = new CommandID(GuidList.GuidAdlProviderCmdSet, (int)GuidList.AdlProviderCmdId.icmdCompare);
                var menuItemCompare = new MenuCommand(Exec_icmdCompare, menuCommandID);
                oleMenuCommandService.AddCommand(menuItemCompare);
                // icmdSCMCompare
                menuCommandID = new CommandID(GuidList.GuidAdlProviderCmdSet, (int)GuidList.AdlProviderCmdId.icmdSCMCompare);
                var menuItemSCMCompare = new MenuCommand(Exec_icmdSCMCompare, menuCommandID);
                oleMenuCommandService.AddCommand(menuItemSCMCompare);
                // icmdSCMHistory
                menuCommandID = new CommandID(GuidList.GuidAdlProviderCmdSet, (int)GuidList.AdlProviderCmdId.icmdSCMHistory);
                var menuItemHistory = new MenuCommand(Exec_icmdSCMHistory, menuCommandID);
                oleMenuCommandService.AddCommand(menuItemHistory);
                // icmdRmv
                menuCommandID = new CommandID(GuidList.GuidAdlProviderCmdSet, (int)GuidList.AdlProviderCmdId.icmdRmv);
                var menuItemRmv = new MenuCommand(Exec_icmdRmv, menuCommandID);
                oleMenuCommandService.AddCommand(menuItemRmv);
                // icmdCheckerConsole
                menuCommandID = new CommandID(GuidList.GuidAdlProviderCmdSet, (int)GuidList.AdlProviderCmdId.icmdCheckerSpy);
                var menuItemChecker = new MenuCommand(Exec_icmdSCMChecker, menuCommandID);
                oleMenuCommandService.AddCommand(menuItemChecker);
                //--------------------------
                // SCC Menu
                //--------------------------
                // icmdSynchro
                menuCommandID = new CommandID(GuidList.GuidAdlProviderCmdSet, (int)GuidList.AdlProviderCmdId.icmdSynchro);
                var menuItemSynchro = new MenuCommand(Exec_icmdSynchro, menuCommandID);
                oleMenuCommandService.AddCommand(menuItemSynchro);
                // icmdSolveMerge
                menuCommandID = new CommandID(GuidList.GuidAdlProviderCmdSet, (int)GuidList.AdlProviderCmdId.icmdSolveMerge);
                var menuItemSolveMerge = new MenuCommand(Exec_icmdSolveMerge, menuCommandID);
                oleMenuCommandService.AddCommand(menuItemSolveMerge);
                // icmdPromote
                menuCommandID = new CommandID(GuidList.GuidAdlProviderCmdSet, (int)GuidList.AdlProviderCmdId.icmdPromote);
                var menuItemPromote = new MenuCommand(Exec_icmdPromote, menuCommandID);
                oleMenuCommandService.AddCommand(menuItemPromote);
                // icmdMove
                menuCommandID = new CommandID(GuidList.GuidAdlProviderCmdSet, (int)GuidList.AdlProviderCmdId.icmdMove);
                var menuItemMove = new MenuCommand(Exec_icmdMove, menuCommandID);
                oleMenuCommandService.AddCommand(menuItemMove);
            }

            // Register the source control provider
            var sccService = (IVsRegisterScciProvider)GetService(typeof(IVsRegisterScciProvider));
            // Registers the provider GUID at startup. ReadSolutionProps registers it again when a
            // solution carrying this package's section is loaded.
            sccService.RegisterSourceControlProvider(GuidList.GuidAdlProvider);

            // Sends the same context-changed event as OnActiveStateChange, once setup has
            // finished.
            CatEventManager.Instance().SendRequestEvent(new CatEventArgs(String.Empty, String.Empty, CATCommands.CATCmdContextSCMChanged, String.Empty));
        }

        /// <summary>
        /// Disposes the provider service and clears the field before the base dispose, so later
        /// calls find null.
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            Trace.WriteLine(string.Format(CultureInfo.CurrentUICulture, "Entering Dispose() of: {0}", ToString()));
            if (_adlServiceProvider != null)
                _adlServiceProvider.Dispose();
            _adlServiceProvider = null;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Finds the MenuCommand registered in Initialize for this group and ID and invokes its
        /// handler. nCmdexecopt, pvaIn and pvaOut are ignored, and S_OK comes back even when no
        /// command matches.
        /// </summary>
        int IOleCommandTarget.Exec(ref Guid pguidCmdGroup, uint nCmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            var service = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
            if (service != null)
            {
                MenuCommand command = service.FindCommand(new CommandID(pguidCmdGroup, (int)nCmdID));
                if (command != null)
                {
                    command.Invoke();
                }
            }
            return VSConstants.S_OK;
        }
        #endregion

        /// <summary>
        /// Takes no action and reports success.
        /// </summary>
        public int OnProjectLoadFailure([In] IVsHierarchy pStubHierarchy, [In] string pszProjectName, [In] string pszProjectMk, [In] string pszKey)
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// When the solution is not controlled, the shell is told there are no properties, so
        /// nothing is saved. Otherwise SolutionHasDirtyProps decides whether a save is needed.
        /// </summary>
        public int QuerySaveSolutionProps([In] IVsHierarchy pHierarchy, [Out] VSQUERYSAVESLNPROPS[] pqsspSave)
        {
            if (pqsspSave == null) throw new ArgumentNullException("pqsspSave", "is null");
            if (!_adlServiceProvider.IsProjectControlled(null))
                pqsspSave[0] = VSQUERYSAVESLNPROPS.QSP_HasNoProps;
            else
                pqsspSave[0] = SolutionHasDirtyProps ? VSQUERYSAVESLNPROPS.QSP_HasDirtyProps : VSQUERYSAVESLNPROPS.QSP_HasNoDirtyProps;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Writes the solution properties by calling the ISccProvider::OnWriteProps() for the project
        /// </summary>
        public int SaveSolutionProps([In] IVsHierarchy pHierarchy, [In] IVsSolutionPersistence pPersistence)
        {
            if (pPersistence == null) throw new ArgumentNullException("pPersistence", "is null");
            // Asks the persistence object to save the section under StrSolutionPersistanceKey. The
            // persistence object then calls WriteSolutionProps with that key and a property bag.
            pPersistence.SavePackageSolutionProps(1, null, this, StrSolutionPersistanceKey);
            // Cleared only after the save request, so a later QuerySaveSolutionProps reports no
            // dirty properties until something sets the flag again.
            SolutionHasDirtyProps = false;
            return VSConstants.S_OK;
        }

        public int WriteSolutionProps([In] IVsHierarchy pHierarchy, [In] string pszKey, [In] IPropertyBag pPropBag)
        {
            if (pPropBag == null) throw new ArgumentNullException("pPropBag", "is null");
            // Always writes this fixed text as the bindings value. On load, ReadSolutionProps
            // copies whatever bindings text it finds into LoadingControlledSolutionLocation.
            const string strSolutionWriter = "<Solution Location In Database>"; // have this for now cuz hashing sccp path will be clumsy
            // Uses the invariant form "True", which is the string ReadSolutionProps compares the
            // stored flag against.
            object propertyValue = true.ToString(CultureInfo.InvariantCulture);
            pPropBag.Write(StrSolutionControlledProperty, ref propertyValue);
            propertyValue = strSolutionWriter;
            pPropBag.Write(StrSolutionBindingsProperty, ref propertyValue);

            return VSConstants.S_OK;
        }

        public int ReadSolutionProps([In] IVsHierarchy pHierarchy, [In] string pszProjectName, [In] string pszProjectMk, [In] string pszKey, [In] int fPreLoad, [In] IPropertyBag pPropBag)
        {
            // While the engine is inactive, stored bindings are ignored and the provider is not
            // registered from here.
            if (!_adlServiceProvider.ActiveEngine)
                return VSConstants.S_OK;

            if (pPropBag == null) throw new ArgumentNullException("pPropBag", "is null");
            // Only the section written under this package's key is read. Other keys return S_OK
            // untouched.
            if (StrSolutionPersistanceKey.CompareTo(pszKey) == 0)
            {
                var sccService = (IVsRegisterScciProvider)GetService(typeof(IVsRegisterScciProvider));
                sccService.RegisterSourceControlProvider(GuidList.GuidAdlProvider);
                object propertyValue;
                pPropBag.Read(StrSolutionControlledProperty, out propertyValue, null, 0, null);
                // Continues only when the stored flag equals "True". A stored "False" returns
                // before the bindings are read.
                if (propertyValue.ToString().CompareTo(true.ToString(CultureInfo.InvariantCulture)) != 0)
                    return VSConstants.S_OK;
                pPropBag.Read(StrSolutionBindingsProperty, out propertyValue, null, 0, null);
                // Passes the stored bindings text to the provider service as the location of the
                // controlled solution being loaded.
                _adlServiceProvider.LoadingControlledSolutionLocation = propertyValue.ToString();
            }
            return VSConstants.S_OK;
        }
        /// <summary>
        /// Read by QuerySaveSolutionProps and reset after SaveSolutionProps. Nothing in this class
        /// sets it to true.
        /// </summary>
        public bool SolutionHasDirtyProps { get; set; }

        /// <summary>
        /// User options are not persisted: all four option methods return S_OK without writing or
        /// reading anything.
        /// </summary>
        public int SaveUserOptions(IVsSolutionPersistence pPersistence)
        {
            return VSConstants.S_OK;
        }

        public int WriteUserOptions(IStream pOptionsStream, string pszKey)
        {
            return VSConstants.S_OK;
        }

        public int LoadUserOptions(IVsSolutionPersistence pPersistence, uint grfLoadOpts)
        {
            return VSConstants.S_OK;
        }

        public int ReadUserOptions(IStream pOptionsStream, string pszKey)
        {
            return VSConstants.S_OK;
        }
    }
}
