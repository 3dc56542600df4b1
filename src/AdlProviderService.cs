/*
 * Implements a Visual Studio source control provider that reports and guards file states kept by
 * ADL storages. A table maps each controlled hierarchy, the solution included, to an
 * AdlProviderStorage; entries are added by RegisterSccProject when a solution or project opens and
 * cleared when it closes. Glyph, tooltip, edit, save, remove and rename callbacks resolve each
 * path through GetFileStatus, then allow, refuse, prompt or check out according to that status and
 * the checkout policy setting. Most paths do nothing until the engine flag is set. The constructor
 * subscribes to solution, document and SCM/CAT events, and Dispose detaches them.
 */
namespace QuavaNex.VisualStudio.ADLProvider {
    #region Imports usings...

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Windows.Forms;
    using ADELEWSViewUI;
    using ADELEWSViewUI.Properties;
    using CATSCMBase;
    using CATWSDialog;
    using CATWSInterop;
    using Scm.Business;
    using EnvDTE;
    using EnvDTE80;
    using Microsoft.VisualStudio;
    using Microsoft.VisualStudio.OLE.Interop;
    using Microsoft.VisualStudio.Shell;
    using Microsoft.VisualStudio.Shell.Interop;

    #endregion

    /// <summary>
    /// Class that implements Source Control provider
    /// </summary>
    [Guid( "B0BAC05D-1000-41D1-A6C3-704E6C1A3DE2" )]
    public sealed class AdlProviderService :
        IVsSccProvider,
        IVsSccManager2,
        IVsSccManagerTooltip,
        IVsSolutionEvents2,
        IVsQueryEditQuerySave2,
        IVsTrackProjectDocumentsEvents2,
        IDisposable {
        #region Class members

        /// <summary>
        /// Package that supplies every Visual Studio service used here, the solution folder
        /// enumeration, the solution file name and the RefreshNodesGlyphs call that repaints
        /// Solution Explorer icons.
        /// </summary>
        private readonly ADLProviderPackage _adlProvider;

        /// <summary>
        /// Records paths the user allowed to edit in memory, keyed by the lower-cased full path
        /// with the value true; written by QueryEditFiles and emptied in OnAfterCloseSolution.
        /// </summary>
        private readonly Hashtable _approvedForInMemoryEdit = new Hashtable();

        /// <summary>
        /// Maps an IVsHierarchy to its AdlProviderStorage; the solution is keyed by the hierarchy
        /// returned from the SVsSolution service. Its values are the storages GetFileStatus
        /// consults, its keys drive GetControlledProjectsContainingFile, and its count decides
        /// AnyItemsUnderSourceControl.
        /// </summary>
        private readonly Hashtable _controlledProjects = new Hashtable();
        /// <summary>
        /// Cleared when the SCM reports a closed database and set again on a database change; while
        /// false, newly opened projects get no glyph refresh and OnAfterAddFilesEx returns early.
        /// </summary>
        private bool _activeView = true;
        /// <summary>
        /// Master switch: while false, file status is always uncontrolled, registration is refused
        /// and the event handlers ignore SCM results. It is set by SetActive, by an SCM logon or
        /// preference request and by a CAT SCM change naming ADLEngineUI, and reset by SetInactive
        /// and on solution close.
        /// </summary>
        private bool _activeEngine;
        /// <summary>
        /// Location handed in through LoadingControlledSolutionLocation before a controlled
        /// solution opens; OnAfterOpenSolution passes it to RegisterSccProject, copies it into
        /// _solutionLocation and resets it to empty, as do a merge and a close.
        /// </summary>
        private string _loadingControlledSolutionLocation = "";
        private string _solutionLocation;
        /// <summary>
        /// Cookies returned by the two Advise calls in the constructor; Dispose needs them to
        /// unadvise and sets each back to 0 once done, so a second Dispose skips that step.
        /// </summary>
        private uint _tpdTrackProjectDocumentsCookie;
        private uint _vsSolutionEventsCookie;

        /// <summary>
        /// Public read of the engine flag; only this class can change it through the private
        /// setter.
        /// </summary>
        public bool ActiveEngine {
            get { return _activeEngine; }
            private set { _activeEngine = value; }
        }

        #endregion

        #region Constructor / Destructor

        /// <summary>
        /// Needs the package to look up services; the assertions catch a null package or a zero
        /// cookie in debug builds only, and a release build with a null package skips both Advise
        /// calls and leaves the cookies at 0.
        /// </summary>
        public AdlProviderService( ADLProviderPackage adlProvider ) {
            Debug.Assert( null != adlProvider );
            _adlProvider = adlProvider;
            // init context group
            _activeEngine = false;

            if ( _adlProvider != null ) {
                var vsSolution = ( IVsSolution ) _adlProvider.GetService( typeof ( SVsSolution ) );
                // Passing this makes Visual Studio call the IVsSolutionEvents2 members below for
                // every solution and project open, close and merge.
                vsSolution.AdviseSolutionEvents( this, out _vsSolutionEventsCookie );
            }
            Debug.Assert( 0 != _vsSolutionEventsCookie );

            if ( _adlProvider != null ) {
                var vsProject = ( IVsTrackProjectDocuments2 ) _adlProvider.GetService( typeof ( SVsTrackProjectDocuments ) );
                // Subscribes to the IVsTrackProjectDocumentsEvents2 callbacks, which deliver the
                // add, remove and rename queries and notifications handled further down.
                vsProject.AdviseTrackProjectDocumentsEvents( this, out _tpdTrackProjectDocumentsCookie );
            }
            Debug.Assert( 0 != _tpdTrackProjectDocumentsCookie );

            // The event managers are singletons, so each subscription keeps this instance
            // reachable until Dispose removes the same four handlers.
            ScmEventManager.Instance().ScmCommandExecuted += AfterScmEvent;
            ScmEventManager.Instance().ScmCommandExecuting += OnScmEvent;
            ScmEventManager.Instance().RequestScmCommand += OnScmRequest;

            CatEventManager.Instance().CmdRequested += OnCatEventRequest;
        }


        /// <summary>
        /// Standard dispose pattern; there is no finalizer work, so the unmanaged branch of
        /// Dispose(bool) has nothing to do.
        /// </summary>
        public void Dispose() {
            Dispose( true );
            GC.SuppressFinalize( this );
        }


        /// <summary>
        /// Only the disposing path releases anything; event handlers are removed first, then each
        /// Visual Studio subscription is unadvised only if its cookie is non-zero.
        /// </summary>
        private void Dispose( bool disposing ) {
            if ( !disposing ) return;

            // detach from the singleton event managers
            ScmEventManager.Instance().ScmCommandExecuted -= AfterScmEvent;
            ScmEventManager.Instance().ScmCommandExecuting -= OnScmEvent;
            ScmEventManager.Instance().RequestScmCommand -= OnScmRequest;
            CatEventManager.Instance().CmdRequested -= OnCatEventRequest;

            // unadvise from events
            if ( 0 != _vsSolutionEventsCookie ) {
                var vsSolution = ( IVsSolution ) _adlProvider.GetService( typeof ( SVsSolution ) );
                if ( vsSolution != null ) vsSolution.UnadviseSolutionEvents( _vsSolutionEventsCookie );
                _vsSolutionEventsCookie = 0;
            }

            // A zero tracking cookie means the document events were never advised or were already
            // released, so there is nothing left to do.
            if ( 0 == _tpdTrackProjectDocumentsCookie ) return;
            if ( _adlProvider != null ) {
                var vsProject = ( IVsTrackProjectDocuments2 ) _adlProvider.GetService( typeof ( SVsTrackProjectDocuments ) );
                if ( vsProject != null ) vsProject.UnadviseTrackProjectDocumentsEvents( _tpdTrackProjectDocumentsCookie );
            }
            _tpdTrackProjectDocumentsCookie = 0;
        }

        #endregion

        #region Other Methods...

        /// <summary>
        /// Called by Visual Studio when this provider becomes the active source control provider;
        /// after this, registration and status queries start returning real data.
        /// </summary>
        public int SetActive() {
            _activeEngine = true;
            return VSConstants.S_OK;
        }


        /// <summary>
        /// Called when another provider takes over; existing entries in the controlled table stay,
        /// but every status query now reports uncontrolled.
        /// </summary>
        public int SetInactive() {
            _activeEngine = false;
            return VSConstants.S_OK;
        }


        /// <summary>
        /// This method is called while Visual Studio is determining whether or not to enable SCC commands.
        /// This method returns a Boolean value to Visual Studio to indicate whether any files in the solution are under source control.
        /// If the SCC package does not return TRUE to this method call, Visual Studio will not enable SCC commands.
        /// The "AnyItemsUnderSourceControl" property is set to TRUE when a project is registered.
        /// </summary>
        /// <param name="pfResult"></param>
        /// <returns>S_OK</returns>
        public int AnyItemsUnderSourceControl( out int pfResult ) {
            // Reporting no controlled items while inactive keeps the SCC commands disabled even if
            // hierarchies are still registered.
            if ( !_activeEngine ) {
                pfResult = 0;
                return VSConstants.S_OK;
            }

            // Any registered hierarchy counts, so a controlled solution alone, with no controlled
            // projects, is enough to enable the commands.
            pfResult = _controlledProjects.Count == 0 ? 0 : 1;
            return VSConstants.S_OK;
        }


        public int BrowseForProject( out string pbstrDirectory, out int pfOk ) {
            pbstrDirectory = null;
            pfOk = 0;

            return VSConstants.E_NOTIMPL;
        }


        public int CancelAfterBrowseForProject() {
            return VSConstants.E_NOTIMPL;
        }


        /// <summary>
        /// Determines if the provider is installed
        /// </summary>
        /// <param name="pbInstalled"></param>
        /// <returns>S</returns>
        public int IsInstalled( out int pbInstalled ) {
            // Always reports the provider as installed; no check is made.
            pbInstalled = 1;
            return VSConstants.S_OK;
        }


        /// <summary>
        /// This method determines which icon will appear depending on the file status
        /// </summary>
        /// <param name="cFiles"></param>
        /// <param name="rgpszFullPaths"></param>
        /// <param name="rgsiGlyphs"></param>
        /// <param name="rgdwSccStatus"></param>
        /// <returns></returns>
        public int GetSccGlyph( [In] int cFiles, [In] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr,SizeParamIndex = 0 )] string[] rgpszFullPaths,
                               [Out] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.I4, SizeParamIndex = 0 )] VsStateIcon[] rgsiGlyphs,
                               [Out] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 0 )] uint[] rgdwSccStatus ) {
            // Only index 0 of each array is read or written, so with several files every file
            // after the first is left unset; the status array is optional and skipped when null.
            Debug.Assert( cFiles == 1, "Only getting one file icon at a time is supported" );
            if ( rgpszFullPaths == null ) throw new ArgumentNullException( "rgpszFullPaths" );
            if ( rgsiGlyphs == null ) throw new ArgumentNullException( "rgsiGlyphs" );

            // Checked-in and published files share the checked-in glyph; a private checkout is
            // shown with the checked-out-by-other glyph and OUTOTHER status; any other status,
            // uncontrolled included, gets a blank glyph and NOTCONTROLLED.
            switch ( GetFileStatus( rgpszFullPaths[0] ) ) {
                case SourceControlStatus.SCS_CHECKEDIN:
                case SourceControlStatus.SCS_PUBLISHED:
                    rgsiGlyphs[0] = VsStateIcon.STATEICON_CHECKEDIN;
                    if ( rgdwSccStatus != null ) rgdwSccStatus[0] = ( uint ) __SccStatus.SCC_STATUS_CONTROLLED;
                    break;
                case SourceControlStatus.SCS_CHECKEDOUT:
                    rgsiGlyphs[0] = VsStateIcon.STATEICON_CHECKEDOUT;
                    if ( rgdwSccStatus != null ) rgdwSccStatus[0] = ( uint ) __SccStatus.SCC_STATUS_CHECKEDOUT;
                    break;
                case SourceControlStatus.SCS_PRIVATE:
                    rgsiGlyphs[0] = VsStateIcon.STATEICON_CHECKEDOUTSHAREDOTHER;
                    if ( rgdwSccStatus != null ) rgdwSccStatus[0] = ( uint ) __SccStatus.SCC_STATUS_OUTOTHER;
                    break;
				default:
                    rgsiGlyphs[0] = VsStateIcon.STATEICON_BLANK;
                    if ( rgdwSccStatus != null ) rgdwSccStatus[0] = ( uint ) __SccStatus.SCC_STATUS_NOTCONTROLLED;
                    break;
            }

            return VSConstants.S_OK;
        }


        /// <summary>
        /// Reverse mapping from an SCC status value to a glyph; the switch matches whole values, so
        /// a combined value such as CONTROLLED with CHECKEDOUT matches no case and yields the blank
        /// glyph.
        /// </summary>
        public int GetSccGlyphFromStatus( [In] uint dwSccStatus, [Out] VsStateIcon[] psiGlyph ) {
            if ( psiGlyph == null ) throw new ArgumentNullException( "psiGlyph" );

            switch ( dwSccStatus ) {
                case ( int ) __SccStatus.SCC_STATUS_CHECKEDOUT:
                    psiGlyph[0] = VsStateIcon.STATEICON_CHECKEDOUT;
                    break;
                case ( int ) __SccStatus.SCC_STATUS_OUTOTHER:
                    psiGlyph[0] = VsStateIcon.STATEICON_CHECKEDOUTSHAREDOTHER;
                    break;
                case ( int ) __SccStatus.SCC_STATUS_CONTROLLED:
                    psiGlyph[0] = VsStateIcon.STATEICON_CHECKEDIN;
                    break;
                default:
                    psiGlyph[0] = VsStateIcon.STATEICON_BLANK;
                    break;
            }
            return VSConstants.S_OK;
        }


        /// <summary>
        /// Adds a hierarchy to the controlled table. Returns S_FALSE while inactive, -1 without a
        /// package, S_OK without storing when no provider name is given, and E_FAIL when the name
        /// differs from ADLProviderPackage.ProviderName by ordinal comparison.
        /// </summary>
        public int RegisterSccProject( [In] IVsSccProject2 pscp2Project, [In] string pszSccProjectName, [In] string pszSccAuxPath, [In] string pszSccLocalPath, [In] string pszProvider ) {
            if ( !_activeEngine ) return VSConstants.S_FALSE;

            if ( _adlProvider == null ) {
                return -1;
            }

            if ( pszProvider == null ) return VSConstants.S_OK;

            if ( String.Compare( pszProvider, ADLProviderPackage.ProviderName, StringComparison.Ordinal ) != 0 ) return VSConstants.E_FAIL;

            IVsHierarchy hier;
            AdlProviderStorage storage;
            // A null project means the solution itself: it is keyed by the solution hierarchy and
            // stored with a fresh storage whatever that storage reports, whereas a project is
            // stored only when its new storage answers IsControlled. Registering the same
            // hierarchy again replaces its storage.
            if ( pscp2Project == null ) {
                hier = ( IVsHierarchy ) _adlProvider.GetService( typeof ( SVsSolution ) );
                storage = new AdlProviderStorage();
                if ( hier != null ) _controlledProjects[hier] = storage;
            } else {
                hier = ( IVsHierarchy ) pscp2Project;
                storage = new AdlProviderStorage();
                if ( storage.IsControlled() ) _controlledProjects[hier] = storage;
            }
            return VSConstants.S_OK;
        }


        /// <summary>
        /// Removes a hierarchy from the table; a null project again means the solution hierarchy,
        /// and an unknown hierarchy returns S_FALSE with nothing changed.
        /// </summary>
        public int UnregisterSccProject( [In] IVsSccProject2 pscp2Project ) {
            if ( _adlProvider == null ) {
                return -1;
            }

            IVsHierarchy hier;
            if ( pscp2Project == null ) {
                hier = ( IVsHierarchy ) _adlProvider.GetService( typeof ( SVsSolution ) );
            } else {
                hier = ( IVsHierarchy ) pscp2Project;
            }

            if ( _controlledProjects == null || !_controlledProjects.ContainsKey( hier ) ) return VSConstants.S_FALSE;
            _controlledProjects.Remove( hier );

            return VSConstants.S_OK;
        }


        /// <summary>
        /// Tooltip for a Solution Explorer node; the text follows the same status groups as
        /// GetSccGlyph, read from localized resources, with a fixed literal for files the storages
        /// do not know.
        /// </summary>
        public int GetGlyphTipText( [In] IVsHierarchy phierHierarchy, [In] uint itemidNode, out string pbstrTooltipText ) {
            pbstrTooltipText = "";

            if ( _adlProvider == null ) {
                return -1;
            }

            // A node may map to several files, but only the first decides the tooltip; a node with
            // none keeps the empty text.
            IList<string> lstFileNames = ADLProviderPackage.GetNodeFiles( phierHierarchy, itemidNode );
            if ( lstFileNames.Count == 0 ) return VSConstants.S_OK; // not an error

            switch ( GetFileStatus( lstFileNames[0] ) ) {
                case SourceControlStatus.SCS_PUBLISHED:
                case SourceControlStatus.SCS_CHECKEDIN:
                    pbstrTooltipText = ADLProvider_nls.ResourceManager.GetString( "Status_CheckedIn" );
                    break;
                case SourceControlStatus.SCS_CHECKEDOUT:
                    pbstrTooltipText = ADLProvider_nls.ResourceManager.GetString( "Status_CheckedOut" );
                    break;
                case SourceControlStatus.SCS_PRIVATE:
                    pbstrTooltipText = ADLProvider_nls.ResourceManager.GetString( "Status_PrivCO" );
                    break;
                default:
                    pbstrTooltipText = "Not in SCM";
                    break;
            }

            return VSConstants.S_OK;
        }


        /// <summary>
        /// Since VS does not notify SCC when a solution is closed, there is no place to unregister all projects.
        /// In order to support this we are using OnAfterCloseSolution to empties the collection of projects that are under SCC
        /// </summary>
        /// <param name="pUnkReserved"></param>
        /// <returns></returns>
        public int OnAfterCloseSolution( [In] object pUnkReserved ) {
            // Resets every piece of per-solution state so the next solution starts from scratch:
            // controlled table, dirty flag, the shared ADL dictionary, both locations, in-memory
            // approvals and the engine flag, which must be set again before the next solution is
            // tracked.
            if ( _adlProvider == null ) {
                return -1;
            }

            _controlledProjects.Clear();
            _adlProvider.SolutionHasDirtyProps = false;
            AdlAdeleServices.Instance.AdlDico.Clear();
            _loadingControlledSolutionLocation = "";
            _solutionLocation = "";
            _approvedForInMemoryEdit.Clear();
            _activeEngine = false;
            return VSConstants.S_OK;
        }


        /// <summary>
        /// Opens a project in the solution
        /// </summary>
        /// <param name="pStubHierarchy"></param>
        /// <param name="pRealHierarchy"></param>
        /// <returns></returns>
        public int OnAfterLoadProject( [In] IVsHierarchy pStubHierarchy, [In] IVsHierarchy pRealHierarchy ) {
            return VSConstants.S_OK;
        }


        /// <summary>
        /// Only projects added to an already open solution are handled here, because projects
        /// present at solution load are registered in OnAfterOpenSolution; the new project is
        /// registered only when the solution itself is controlled.
        /// </summary>
        public int OnAfterOpenProject( [In] IVsHierarchy pHierarchy, [In] int fAdded ) {
            if ( fAdded != 1 ) return VSConstants.S_OK;

            var slnHier = ( IVsHierarchy ) _adlProvider.GetService( typeof ( SVsSolution ) );
            if ( !IsProjectControlled( slnHier ) ) return VSConstants.S_OK;

            var project = ( IVsSccProject2 ) pHierarchy;
            // Uses the location stored when the solution opened, so a project added later is
            // registered with the same location as its siblings.
            RegisterSccProject( project, _solutionLocation, "", "", ADLProviderPackage.ProviderName );

            // Repaints only the root node of the new project; skipped while the SCM database is
            // closed.
            if ( _activeView ) {
                var glyphsToRefresh = new List<VSITEMSELECTION>();
                VSITEMSELECTION glyph;

                glyph.itemid = VSConstants.VSITEMID_ROOT;
                glyph.pHier = pHierarchy;
                glyphsToRefresh.Add( glyph );
                _adlProvider.RefreshNodesGlyphs( glyphsToRefresh );
            }
            return VSConstants.S_OK;
        }


        /// <summary>
        /// Called when a solution is opening,
        /// looping all project and register to the SCC each of them. Done after solusion fully load
        /// </summary>
        /// <param name="pUnkReserved"></param>
        /// <param name="fNewSolution"></param>
        /// <returns></returns>
        public int OnAfterOpenSolution( [In] object pUnkReserved, [In] int fNewSolution ) {
            // Runs once the whole solution has loaded; inactive engines leave the solution
            // unregistered and return S_FALSE.
            if ( !_activeEngine ) return VSConstants.S_FALSE;

            var glyphsToRefresh = new List<VSITEMSELECTION>();
            //register the solution
            RegisterSccProject( null, _loadingControlledSolutionLocation, "", "", ADLProviderPackage.ProviderName );
            VSITEMSELECTION glyph;
            glyph.itemid = VSConstants.VSITEMID_ROOT;
            glyph.pHier = null;
            glyphsToRefresh.Add( glyph );

            // Each key of the solution folder table is a hierarchy; a null key is not registered
            // but still gets a refresh entry with a null hierarchy, like the solution root.
            Hashtable sln = _adlProvider.SolutionFoldersEnum;
            IVsSccProject2 project;
            foreach ( IVsHierarchy hier in sln.Keys ) {
                if ( hier != null ) {
                    project = ( IVsSccProject2 ) hier;
                    RegisterSccProject( project, _loadingControlledSolutionLocation, "", "", ADLProviderPackage.ProviderName );
                }
                glyph.itemid = VSConstants.VSITEMID_ROOT;
                glyph.pHier = hier;
                glyphsToRefresh.Add( glyph );
            }

            _adlProvider.RefreshNodesGlyphs( glyphsToRefresh );

            // The pending location becomes the current one, used by OnAfterOpenProject, and the
            // pending value is cleared so a later open does not reuse it.
            _solutionLocation = _loadingControlledSolutionLocation;
            _loadingControlledSolutionLocation = "";
            return VSConstants.S_OK;
        }


        /// <summary>
        /// Repaints the solution root and the root of every hierarchy in the solution folder table,
        /// controlled or not; always returns S_OK.
        /// </summary>
        private int RefreshAllGlyphs() {
            var glyphsToRefresh = new List<VSITEMSELECTION>();
            VSITEMSELECTION glyph;
            glyph.itemid = VSConstants.VSITEMID_ROOT;
            glyph.pHier = null;
            glyphsToRefresh.Add( glyph );

            Hashtable sln = _adlProvider.SolutionFoldersEnum;
            foreach ( var key in sln.Keys ) {
                glyph.itemid = VSConstants.VSITEMID_ROOT;
                glyph.pHier = ( IVsHierarchy ) key;
                glyphsToRefresh.Add( glyph );
            }

            _adlProvider.RefreshNodesGlyphs( glyphsToRefresh );
            return VSConstants.S_OK;
        }


        public int OnBeforeCloseProject( [In] IVsHierarchy pHierarchy, [In] int fRemoved ) {
            // note that we don't control the project in this preclosing event because
            // some projects can be closed without being controlled
            return VSConstants.S_OK;
        }


        /// <summary>
        /// Since VS does not notify SCC when a solution is closed, there is no place to unregister all projects.
        /// In order to support this we are using OnAfterCloseSolution to empties the collection of projects that are under SCC
        /// </summary>
        /// <param name="pUnkReserved"></param>
        /// <returns></returns>
        public int OnBeforeCloseSolution( [In] object pUnkReserved ) {
            //unregister the projects
            Hashtable sln = _adlProvider.SolutionFoldersEnum;
            // Projects are unregistered one by one, skipping keys that are not IVsSccProject2,
            // then the solution; OnAfterCloseSolution clears the table again in any case.
            foreach ( var key in sln.Keys ) {
                var project = key as IVsSccProject2;
                if ( project != null ) UnregisterSccProject( project );
            }

            //unregister the solution
            UnregisterSccProject( null );

            return VSConstants.S_OK;
        }


        public int OnBeforeUnloadProject( [In] IVsHierarchy pRealHierarchy, [In] IVsHierarchy pStubHierarchy ) {
            return VSConstants.S_OK;
        }


        public int OnQueryCloseProject( [In] IVsHierarchy pHierarchy, [In] int fRemoving, [In] ref int pfCancel ) {
            return VSConstants.S_OK;
        }


        public int OnQueryCloseSolution( [In] object pUnkReserved, [In] ref int pfCancel ) {
            return VSConstants.S_OK;
        }


        public int OnQueryUnloadProject( [In] IVsHierarchy pRealHierarchy, [In] ref int pfCancel ) {
            return VSConstants.S_OK;
        }


        /// <summary>
        /// A merge drops any pending solution location so it is not applied to the merged solution.
        /// </summary>
        public int OnAfterMergeSolution( [In] object pUnkReserved ) {
            _loadingControlledSolutionLocation = "";
            return VSConstants.S_OK;
        }


        /// <summary>
        /// Called by the environment, telling the SCC client that it should
        /// begin behaving as if the specified files need to be edited and
        /// updated in a batch.
        /// </summary>
        /// <returns>
        /// Returns S_OK if the function succeeds and an error code otherwise.
        /// </returns>
        public int BeginQuerySaveBatch() {
            return VSConstants.S_OK;
        }


        /// <summary>
        /// Called by the environment, telling the SCC client that it should
        /// stop behaving as if the specified files need to be edited and
        /// updated in a batch.
        /// </summary>
        /// <returns>
        /// Returns S_OK if the function succeeds and an error code otherwise.
        /// </returns>
        public int EndQuerySaveBatch() {
            return VSConstants.S_OK;
        }


        /// <summary>
        /// Called by the environment, telling the SCC client whether or not
        /// a particular file can be reloaded given its current state and state
        /// of the document in memory.
        /// </summary>
        /// <returns>
        /// Returns S_OK if the function succeeds and an error code otherwise.
        /// </returns>
        public int DeclareReloadableFile( [In] string pszMkDocument, [In] uint rgf, [In] VSQEQS_FILE_ATTRIBUTE_DATA[] pFileInfo ) {
            return VSConstants.S_OK;
        }


        public int DeclareUnreloadableFile( [In] string pszMkDocument, [In] uint rgf, [In] VSQEQS_FILE_ATTRIBUTE_DATA[] pFileInfo ) {
            return VSConstants.S_OK;
        }


        /// <summary>
        /// Every file is reported as reloadable; the related declare and save callbacks accept
        /// without acting.
        /// </summary>
        public int IsReloadable( [In] string pszMkDocument, out int pbResult ) {
            pbResult = 1;
            return VSConstants.S_OK;
        }


        public int OnAfterSaveUnreloadableFile( [In] string pszMkDocument, [In] uint rgf, [In] VSQEQS_FILE_ATTRIBUTE_DATA[] pFileInfo ) {
            return VSConstants.S_OK;
        }


        /// <summary>
        /// Called by the G during a Save operation to determine if the
        /// called files are editable.
        /// </summary>
        /// <returns>
        /// Returns S_OK if the function succeeds and an error code otherwise.
        /// </returns>
        public int QueryEditFiles( [In] uint rgfQueryEdit, [In] int cFiles, [In] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 1 )] string[] rgpszMkDocuments,
                                  [In] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 1 )] uint[] rgrgf, [In] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPArray ),] VSQEQS_FILE_ATTRIBUTE_DATA[] rgFileInfo,
                                  out uint pfEditVerdict,
                                  out uint prgfMoreInfo ) {
            // Decides for each file whether an edit may go ahead, prompting or checking out as
            // needed. The overall verdict starts at QER_EditOK and each file's verdict is OR-ed
            // in; since EditOK is zero, one refused file makes the whole call refuse, and the
            // more-info flags of all files are merged.
            if ( rgpszMkDocuments == null ) throw new ArgumentNullException( "rgpszMkDocuments" );
            pfEditVerdict = ( uint ) tagVSQueryEditResult.QER_EditOK;
            prgfMoreInfo = 0;

            try {
                for ( var idx = 0 ; idx < cFiles ; idx++ ) {
                    // Each file is refused unless a branch below allows it.
                    uint localVerdict = ( uint ) tagVSQueryEditResult.QER_EditNotOK;
                    // We don't want any more information unless otherwise required
                    uint localMoreInfo = 0;

                    var fileStatus = GetFileStatus( rgpszMkDocuments[idx] );
                    var fileExist = File.Exists( rgpszMkDocuments[idx] );
                    var fileReadOnly = false;
                    // The read-only attribute is the on-disk sign of a checked-in file; a missing
                    // file counts as writable.
                    if ( fileExist ) fileReadOnly = ( File.GetAttributes( rgpszMkDocuments[idx] ) & FileAttributes.ReadOnly ) == FileAttributes.ReadOnly;

					//force exact status for something currently checkedin/out, only on windows level. 
                    //used in the case where a user uncheckout/checkin a file without CATIA.
                    switch ( fileStatus ) {
                        // When the disk disagrees with the recorded status, the checked-out list
                        // is reloaded and the status read again. Example: a file recorded as
                        // checked out that is now read-only was probably unchecked outside this
                        // tool, so after the refresh it is usually treated as checked in.
                        case SourceControlStatus.SCS_CHECKEDOUT:
                        case SourceControlStatus.SCS_PRIVATE:
                            if ( fileReadOnly ) {
                                AdlAdeleServices.Instance.RefreshLsOutDictionary();
                                fileStatus = GetFileStatus( rgpszMkDocuments[idx] );
                            }
                            break;
                        case SourceControlStatus.SCS_CHECKEDIN:
                            if ( !fileReadOnly ) {
                                AdlAdeleServices.Instance.RefreshLsOutDictionary();
                                fileStatus = GetFileStatus( rgpszMkDocuments[idx] );
                            }
                            break;
                    }

                    // A missing or writable file may always be edited, whatever its status; only
                    // read-only files reach the status-specific handling.
                    if ( !fileExist || !fileReadOnly ) {
                        localVerdict = ( uint ) tagVSQueryEditResult.QER_EditOK;
                        // The file can be edited
                    } else {
                        // The file can't be edited
                        switch ( fileStatus ) {
                            // Checked-in and read-only: a report-only query just returns a fixed
                            // flag value and keeps the refusal, while a real query resolves an
                            // answer from silent mode, the policy or the dialog.
                            case SourceControlStatus.SCS_CHECKEDIN:
                                // Always ok to edit a CheckedIn in memory file
                                if ( ( rgfQueryEdit & ( uint ) tagVSQueryEditFlags.QEF_ReportOnly ) != 0 ) {
                                    localMoreInfo = 320;
                                } else {
                                    // Prompt the user to see if it is OK to edit the checkedin file
                                    // and if so, check it out.
                                    var diagResult = DialogResult.None;
                                    var fileToEditOn = Path.GetFileName( rgpszMkDocuments[idx] );
                                    using ( var diag = new DlgQueryEditCheckedInFile( fileToEditOn ) ) {
                                        // In silent mode no window may open, so the answer is
                                        // forced to a regular checkout.
                                        if ( ( rgfQueryEdit & ( uint ) tagVSQueryEditFlags.QEF_SilentMode ) != 0 ) {
                                            // Silent mode: no dialog, the file is checked out.
                                            diagResult = DialogResult.OK;
                                            diag.Answer = ( int ) UserQueryAnswers.Checkout;
                                        } else {
                                            // The result is preset to OK so policies that set an
                                            // answer directly go straight to acting on it; only
                                            // the Manager policy shows the dialog and can return
                                            // another result. A policy value matched by no case
                                            // keeps the dialog's initial answer.
                                            diagResult = DialogResult.OK;
                                            switch ( Settings1.Default.CheckoutPolicy ) {
                                                case ( int ) AggregateAccessType.Manager:
                                                    diagResult = diag.ShowDialog();
                                                    break;
                                                case ( int ) AggregateAccessType.ManagerWithModification:
                                                    diag.Answer = ( int ) UserQueryAnswers.PrivateCheckOut;
                                                    break;
                                                case ( int ) AggregateAccessType.Reserver:
                                                    diag.Answer = ( int ) UserQueryAnswers.Checkout;
                                                    break;
                                                case ( int ) AggregateAccessType.ReserverWithModification:
                                                    diag.Answer = ( int ) UserQueryAnswers.AllowInMemoryEdit;
                                                    break;
                                            }
                                        }

                                        // Any dialog result other than OK leaves the file refused
                                        // with no extra flags.
                                        if ( diagResult == DialogResult.OK ) {
                                            switch ( ( UserQueryAnswers ) diag.Answer ) {
                                                case UserQueryAnswers.Checkout:
                                                case UserQueryAnswers.PrivateCheckOut:
                                                    // A plain checkout passes 0 and a private one 1; the
                                                    // helper rechecks that the file is still checked in
                                                    // before calling the ADL checkout.
                                                    CheckoutFileAndRefreshProjectGlyphs( rgpszMkDocuments[idx], diag.Answer == ( int ) UserQueryAnswers.Checkout ? 0 : 1 );
                                                    localVerdict = ( uint ) tagVSQueryEditResult.QER_EditOK;
                                                    // Repaints the nodes holding the file, and tells
                                                    // Visual Studio the file may have been checked out
                                                    // so it rereads its state.
                                                    var glyphs = GetControlledProjectsContainingFile( rgpszMkDocuments[idx] );
                                                    _adlProvider.RefreshNodesGlyphs( glyphs );
                                                    localMoreInfo = ( uint ) tagVSQueryEditResultFlags.QER_MaybeCheckedout;
                                                    break;
                                                case UserQueryAnswers.AllowInMemoryEdit:
                                                    localVerdict = ( uint ) tagVSQueryEditResult.QER_EditOK;
                                                    localMoreInfo = ( uint ) tagVSQueryEditResultFlags.QER_InMemoryEdit;
                                                    // The edit is allowed in memory only; the read-only
                                                    // file stays as it is on disk, and its lower-cased
                                                    // path is recorded.
                                                    _approvedForInMemoryEdit[rgpszMkDocuments[idx].ToLowerInvariant()] = true;
                                                    break;
                                                case UserQueryAnswers.Cancel:
                                                    localVerdict = ( uint ) tagVSQueryEditResult.QER_EditNotOK;
                                                    // Cancel refuses the edit and reports a fixed flag
                                                    // value.
                                                    localMoreInfo = 288;
                                                    break;
                                            }
                                        }
                                    }
                                }
                                break;
                                //managing the differents cas for a not yet controlled file
                            case SourceControlStatus.SCS_UNCONTROLLED:
                            case SourceControlStatus.SCS_CHECKEDOUT:
                            case SourceControlStatus.SCS_PRIVATE:
                                // Always ok to edit a CheckedIn in memory file
                                if ( ( rgfQueryEdit & ( uint ) tagVSQueryEditFlags.QEF_ReportOnly ) != 0 ) {
                                    localMoreInfo = 192;
                                } else {
                                    // Prompt the user to see if it is OK to edit the checkedin file
                                    // and if so, check it out.
                                    var manualEditOk = false;
                                    if ( ( rgfQueryEdit & ( uint ) tagVSQueryEditFlags.QEF_SilentMode ) != 0 ) { //silent mode: the user cannot be asked
                                        localMoreInfo = 208;
                                    } else {
                                        // Asks Yes/No with No as the default; if the resource
                                        // string is missing no question is asked and the file
                                        // stays refused.
                                        var svc = ( IVsUIShell ) _adlProvider.GetService( typeof ( SVsUIShell ) );
                                        var clsid = Guid.Empty;
                                        const OLEMSGICON infoIcon = OLEMSGICON.OLEMSGICON_INFO;
                                        int result;
                                        var msg = ADLProvider_nls.ResourceManager.GetString( "QEQS_EditUncontrolledReadOnly" );
                                        if ( msg != null )
                                            if ( svc.ShowMessageBox( 0, ref clsid, "", string.Format( CultureInfo.CurrentUICulture, msg, rgpszMkDocuments[idx] ), string.Empty, 0, OLEMSGBUTTON.OLEMSGBUTTON_YESNO, OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_SECOND, infoIcon, 0, out result ) == VSConstants.S_OK )
                                                manualEditOk = ( result == ( int ) DialogResult.Yes );
                                        if ( manualEditOk ) {
                                            // The user has opted to edit the read-only file in-place. We need to
                                            // remove the RO file flag. We will not check out since that is not
                                            // appropriate to the file status.
                                            File.SetAttributes( rgpszMkDocuments[idx], FileAttributes.Normal );
                                            localVerdict = ( uint ) tagVSQueryEditResult.QER_EditOK;
                                        }
                                    }
                                }
                                break;
                        }
                    }

                    // Accumulates this file's outcome into the totals returned for the whole
                    // batch.
                    prgfMoreInfo |= localMoreInfo;
                    pfEditVerdict |= localVerdict;
                }
            } catch ( Exception ) {
                pfEditVerdict = ( uint ) tagVSQueryEditResult.QER_EditNotOK;
                prgfMoreInfo = ( uint ) tagVSQueryEditResultFlags.QER_EditNotPossible;
            }

            // The decision travels in the out parameters; the return code is S_OK even when edits
            // are refused.
            return VSConstants.S_OK;
        }


        /// <summary>
        /// Called by the G on save of an edited file
        /// SaveFile method is called for exclusive checkout, and either SaveFile or SaveFiles gets called
        /// for multiple checkout depending on whether documents are open in multiple editors
        /// </summary>
        /// <returns>
        /// Returns S_OK if the function succeeds and an error code otherwise.
        /// </returns>
        public int QuerySaveFile( [In] string pszMkDocument, [In] uint rgf, [In] VSQEQS_FILE_ATTRIBUTE_DATA[] pFileInfo, out uint pdwQsResult ) {
            // simply call main QuerySaveFiles
            string[] files = new string[1];
            // Wraps the single file and its flags into one-element arrays and reuses the batch
            // logic, with the file flags also passed as the batch flags.
            uint[] flags = new uint[1];
            files[0] = pszMkDocument;
            flags[0] = rgf;
            return QuerySaveFiles( rgf, 1, files, flags, pFileInfo, out pdwQsResult );
        }


        /// <summary>
        /// Called by the G, before save, to see if a file can be saved
        /// normal behavior is to request a checkout, but this may be situation-dependent
        /// </summary>
        /// <returns>
        /// Returns S_OK if the function succeeds and an error code otherwise.
        /// </returns>
        public int QuerySaveFiles( [In] uint rgfQuerySave, [In] int cFiles, [In] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 1 )] string[] rgpszMkDocuments,
                                  [In] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 1 )] uint[] rgrgf, [In] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPArray, SizeParamIndex = 1 )] VSQEQS_FILE_ATTRIBUTE_DATA[] rgFileInfo,
                                  out uint pdwQsResult ) {
            // Decides whether each file may be saved. The result is overwritten for every file
            // rather than combined, so the last file handled decides; with a cancelled checked-in
            // file followed by a checked-out one, the call returns SaveOK. Published files match
            // no case and leave the previous value.
            if ( rgpszMkDocuments == null ) throw new ArgumentNullException( "rgpszMkDocuments" );
            pdwQsResult = ( uint ) tagVSQuerySaveResult.QSR_SaveOK;

            try {
                for ( var idx = 0 ; idx < cFiles ; idx++ ) {
                    var fileStatus = GetFileStatus( rgpszMkDocuments[idx] );
                    var fileExist = File.Exists( rgpszMkDocuments[idx] );
                    var fileReadOnly = false;
                    if ( fileExist ) fileReadOnly = ( File.GetAttributes( rgpszMkDocuments[idx] ) & FileAttributes.ReadOnly ) == FileAttributes.ReadOnly;

                    // Stays None on the silent path, so only the answer field decides there.
                    var diagResult = DialogResult.None;

                    switch ( fileStatus ) {
                        case SourceControlStatus.SCS_CHECKEDIN:
                            var fileToSave = Path.GetFileName( rgpszMkDocuments[idx] );
                            using ( var diag = new DlgQuerySaveCheckedInFile( fileToSave ) ) {
                                // Silent saves never check out; the SaveAs answer clears the
                                // read-only flag and saves in place.
                                if ( ( rgfQuerySave & ( uint ) tagVSQuerySaveFlags.QSF_SilentMode ) != 0 ) {
                                    diag.Answer = ( int ) UserQueryAnswers.SaveAs;
                                } else {
                                    // Here policy 0 shows the dialog, 4 selects the private
                                    // checkout, 5 forces SaveAs, and 1 keeps the dialog's starting
                                    // answer, the checkout.
                                    diagResult = DialogResult.Yes;
                                    // Preset to Yes so a policy that sets the answer directly
                                    // skips the Cancel test below.
                                    switch ( Settings1.Default.CheckoutPolicy ) {
                                        case ( int ) AggregateAccessType.Manager:
                                            diagResult = diag.ShowDialog();
                                            break;
                                        case ( int ) AggregateAccessType.ManagerWithModification:
                                            diag.Answer = ( int ) UserQueryAnswers.PrivateCheckOut;
                                            break;
                                        case ( int ) AggregateAccessType.Reserver:
                                            break;
                                        case ( int ) AggregateAccessType.ReserverWithModification:
                                            diag.Answer = ( int ) UserQueryAnswers.SaveAs;
                                            break;
                                    }
                                }

                                // Only a dialog Cancel maps to a user cancel; any other dialog
                                // result is decided by the answer the dialog holds.
                                if ( diagResult == DialogResult.Cancel ) {
                                    pdwQsResult = ( uint ) tagVSQuerySaveResult.QSR_NoSave_UserCanceled;
                                } else
                                    switch ( ( UserQueryAnswers ) diag.Answer ) {
                                        case UserQueryAnswers.Checkout:
                                            CheckoutFileAndRefreshProjectGlyphs( rgpszMkDocuments[idx], 0 );
                                            pdwQsResult = ( uint ) tagVSQuerySaveResult.QSR_SaveOK;
                                            break;
                                        case UserQueryAnswers.PrivateCheckOut:
                                            CheckoutFileAndRefreshProjectGlyphs( rgpszMkDocuments[idx], 1 );
                                            pdwQsResult = ( uint ) tagVSQuerySaveResult.QSR_SaveOK;
                                            break;
                                        case UserQueryAnswers.SaveAs:
                                            // SaveAs here writes over the checked-in file in place
                                            // after removing the read-only flag, without any
                                            // checkout.
                                            if ( fileExist && fileReadOnly ) File.SetAttributes( rgpszMkDocuments[idx], FileAttributes.Normal );
                                            pdwQsResult = ( uint ) tagVSQuerySaveResult.QSR_SaveOK;
                                            break;
                                        default:
                                            // Any other answer, including one the dialog never
                                            // set, blocks the save.
                                            pdwQsResult = ( uint ) tagVSQuerySaveResult.QSR_NoSave_Cancel;
                                            break;
                                    }
                            }
                            break;
                        case SourceControlStatus.SCS_CHECKEDOUT:
                        case SourceControlStatus.SCS_PRIVATE:
                            // In both those cases we are not going to perform a review or check out a file.
                            // The only thing to do is check whether it is read-only,
                            // and if so, change that
                            if ( fileExist && fileReadOnly ) File.SetAttributes( rgpszMkDocuments[idx], FileAttributes.Normal );
                            // Save is allowed once the file is writable, with no other SCM step.
                            pdwQsResult = ( uint ) tagVSQuerySaveResult.QSR_SaveOK;
                            break;
                        case SourceControlStatus.SCS_UNCONTROLLED: //Uncontrolled files ask for a save as, to save in a controlled folder
                            // A read-only uncontrolled file gets a warning naming it, when the
                            // shell service is available, and Visual Studio is told to force a
                            // Save As so it is written elsewhere; writable uncontrolled files save
                            // normally.
                            if ( fileExist && fileReadOnly ) {
                                var clsid = Guid.Empty;
                                const OLEMSGICON warningIcon = OLEMSGICON.OLEMSGICON_WARNING;
                                int result;
                                var svc = ( IVsUIShell ) _adlProvider.GetService( typeof ( SVsUIShell ) );
                                if ( svc != null ) svc.ShowMessageBox( 0, ref clsid, "A file is Read only:", rgpszMkDocuments[idx], string.Empty, 0, OLEMSGBUTTON.OLEMSGBUTTON_OK, OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST, warningIcon, 0, out result );
                                pdwQsResult = ( uint ) tagVSQuerySaveResult.QSR_ForceSaveAs;
                            } else
                                pdwQsResult = ( uint ) tagVSQuerySaveResult.QSR_SaveOK;
                            break;
                    }
                }
            } catch ( Exception ) {
                // Any exception blocks the save of the batch.
                pdwQsResult = ( uint ) tagVSQuerySaveResult.QSR_NoSave_Cancel;
            }

            return VSConstants.S_OK;
        }


        public int OnQueryAddFiles( [In] IVsProject pProject, [In] int cFiles, [In] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 1 )] string[] rgpszMkDocuments, [In] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 1 )] VSQUERYADDFILEFLAGS[] rgFlags,
                                   [Out] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 1 )] VSQUERYADDFILERESULTS[] pSummaryResult, [Out] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 1 )] VSQUERYADDFILERESULTS[] rgResults ) {
            return VSConstants.E_NOTIMPL;
        }


        public int OnAfterAddFilesEx( [In] int cProjects, [In] int cFiles, [In] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.Interface, SizeParamIndex = 0 )] IVsProject[] rgpProjects,
                                     [In] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.I4, SizeParamIndex = 0 )] int[] rgFirstIndices,
                                     [In] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 1 )] string[] rgpszMkDocuments, [In] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 1 )] VSADDFILEFLAGS[] rgFlags ) {
            // While the SCM database is closed nothing is refreshed and the call returns 2 before
            // the arrays are checked.
            if ( !_activeView ) return 2;

            if ( rgFirstIndices == null ) throw new ArgumentNullException( "rgFirstIndices" );
            if ( rgpProjects == null ) throw new ArgumentNullException( "rgpProjects" );
            if ( rgpszMkDocuments == null ) throw new ArgumentNullException( "rgpszMkDocuments" );

            // Files are grouped by project: project i owns indices from rgFirstIndices[i] up to
            // the next project's first index, and the last project runs to cFiles. Example: two
            // projects, five files, first indices {0, 3} give files 0 to 2 to the first project
            // and 3 to 4 to the second.
            for ( var projIdx = 0 ; projIdx < cProjects ; projIdx++ ) {
                var prjService = rgpProjects[projIdx] as IVsSccProject2;
                // the IVsHierarchy interface from the pscp2Project object can be used to identify
                // which hierarchy is having files being added and is required for the provider to
                // localize where the source control calls are destined for.
                var pHier = rgpProjects[projIdx] as IVsHierarchy;
                // If not our project, skip to the next one...
                if ( prjService == null || !IsProjectControlled( pHier ) ) continue; // Not one of ours

                var first = rgFirstIndices[projIdx];
                var last = cFiles;
                if ( projIdx < cProjects - 1 ) last = rgFirstIndices[projIdx + 1];

                for ( var idx = first; idx < last ; idx++ ) {

                    // Each added file in a controlled project has its containing nodes repainted
                    // so the new file's glyph appears.
                    var glyphs = GetControlledProjectsContainingFile( rgpszMkDocuments[idx] );
                    _adlProvider.RefreshNodesGlyphs( glyphs );
                }
            }
            return VSConstants.S_OK;
        }


        public int OnQueryAddDirectories( [In] IVsProject pProject, [In] int cDirectories, [In] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 1 )] string[] rgpszMkDocuments, [In] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 1 )] VSQUERYADDDIRECTORYFLAGS[] rgFlags,
                                         [Out] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 2 )] VSQUERYADDDIRECTORYRESULTS[] pSummaryResult, [Out] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 1 )] VSQUERYADDDIRECTORYRESULTS[] rgResults ) {
            // Every directory add is refused, both in the summary and per directory, and the call
            // returns S_FALSE; a null per-directory array leaves only the summary set.
            if ( pSummaryResult == null ) throw new ArgumentNullException( "pSummaryResult" );
            pSummaryResult[0] = VSQUERYADDDIRECTORYRESULTS.VSQUERYADDDIRECTORYRESULTS_AddNotOK;

            if ( rgResults == null ) return VSConstants.S_FALSE;

            for ( var idx = 0 ; idx < cDirectories ; idx++ ) rgResults[idx] = VSQUERYADDDIRECTORYRESULTS.VSQUERYADDDIRECTORYRESULTS_AddNotOK;

            return VSConstants.S_FALSE;
        }


        public int OnAfterAddDirectoriesEx( [In] int cProjects, [In] int cDirectories, [In] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.I4, SizeParamIndex = 0 )] IVsProject[] rgpProjects,
                                           [In] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.I4, SizeParamIndex = 0 )] int[] rgFirstIndices,
                                           [In] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 1 )] string[] rgpszMkDocuments, [In] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 1 )] VSADDDIRECTORYFLAGS[] rgFlags ) {
            return VSConstants.E_NOTIMPL;
        }


        /// <summary>
        /// Called to check things before remove
        /// </summary>
        public int OnQueryRemoveFiles( [In] IVsProject pProject, [In] int cFiles, [In] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 1 )] string[] rgpszMkDocuments,
                                      [In] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 1 )] VSQUERYREMOVEFILEFLAGS[] rgFlags,
                                      [Out] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 2 )] VSQUERYREMOVEFILERESULTS[] pSummaryResult,
                                      [Out] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 1 )] VSQUERYREMOVEFILERESULTS[] rgResults ) {
            // While inactive the output arrays are left untouched and S_FALSE is returned.
            if ( !_activeEngine ) return VSConstants.S_FALSE;

            if ( rgpszMkDocuments == null ) throw new ArgumentNullException( "rgpszMkDocuments" );
            if ( pSummaryResult == null ) throw new ArgumentNullException( "pSummaryResult" );
            if ( rgResults == null ) throw new ArgumentNullException( "rgResults" );

            // Removal is allowed until any known controlled file is met; then both its own entry
            // and the summary refuse.
            pSummaryResult[0] = VSQUERYREMOVEFILERESULTS.VSQUERYREMOVEFILERESULTS_RemoveOK; // set summary result to allow removal

            try {
                for ( var idx = 0 ; idx < cFiles ; idx++ ) {
					// Statuses not listed, such as published, leave their entry as the caller
					// supplied it.
					switch ( GetFileStatus( rgpszMkDocuments[idx] ) ) {
                        case SourceControlStatus.SCS_CHECKEDIN:
                        case SourceControlStatus.SCS_CHECKEDOUT:
                        case SourceControlStatus.SCS_PRIVATE:
                            rgResults[idx] = VSQUERYREMOVEFILERESULTS.VSQUERYREMOVEFILERESULTS_RemoveNotOK;
                            pSummaryResult[0] = VSQUERYREMOVEFILERESULTS.VSQUERYREMOVEFILERESULTS_RemoveNotOK;
                            break;
                        case SourceControlStatus.SCS_UNCONTROLLED:
                            rgResults[idx] = VSQUERYREMOVEFILERESULTS.VSQUERYREMOVEFILERESULTS_RemoveOK;
                            break;
                    }
                }
            } catch {
            }

            return VSConstants.S_OK;
        }


        public int OnAfterRemoveFiles( [In] int cProjects, [In] int cFiles, [In] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.Interface, SizeParamIndex = 0 )] IVsProject[] rgpProjects,
                                      [In] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.I4, SizeParamIndex = 0 )] int[] rgFirstIndices,
                                      [In] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 1 )] string[] rgpszMkDocuments, [In] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 1 )] VSREMOVEFILEFLAGS[] rgFlags ) {
            return VSConstants.E_NOTIMPL;
        }


        public int OnQueryRemoveDirectories( [In] IVsProject pProject, [In] int cDirectories, [In] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 1 )] string[] rgpszMkDocuments, [In] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 1 )] VSQUERYREMOVEDIRECTORYFLAGS[] rgFlags,
                                            [Out] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 2 )] VSQUERYREMOVEDIRECTORYRESULTS[] pSummaryResult, [Out] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 1 )] VSQUERYREMOVEDIRECTORYRESULTS[] rgResults ) {
            // Every directory removal is refused; the E_NOTIMPL return accompanies the filled
            // results.
            if ( pSummaryResult == null ) throw new ArgumentNullException( "pSummaryResult" );
            pSummaryResult[0] = VSQUERYREMOVEDIRECTORYRESULTS.VSQUERYREMOVEDIRECTORYRESULTS_RemoveNotOK;

            if ( rgResults == null ) return VSConstants.E_NOTIMPL;

            for ( var idx = 0 ; idx < cDirectories ; idx++ ) rgResults[idx] = VSQUERYREMOVEDIRECTORYRESULTS.VSQUERYREMOVEDIRECTORYRESULTS_RemoveNotOK;

            return VSConstants.E_NOTIMPL;
        }


        public int OnAfterRemoveDirectories( [In] int cProjects, [In] int cDirectories, [In] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.I4, SizeParamIndex = 0 )] IVsProject[] rgpProjects,
                                            [In] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.I4, SizeParamIndex = 0 )] int[] rgFirstIndices,
                                            [In] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 1 )] string[] rgpszMkDocuments, [In] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 1 )] VSREMOVEDIRECTORYFLAGS[] rgFlags ) {
            return VSConstants.E_NOTIMPL;
        }


        public int OnQueryRenameFiles( [In] IVsProject pProject, [In] int cFiles, [In] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 1 )] string[] rgszMkOldNames,
                                      [In] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 1 )] string[] rgszMkNewNames, [In] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 1 )] VSQUERYRENAMEFILEFLAGS[] rgFlags,
                                      [Out] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 2 )] VSQUERYRENAMEFILERESULTS[] pSummaryResult, [Out] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 1 )] VSQUERYRENAMEFILERESULTS[] rgResults ) {
            // Controlled files refuse the rename; uncontrolled ones are renamed at once through
            // VsShellUtilities.RenameDocument during this query step and accepted.
            if ( pSummaryResult == null ) throw new ArgumentNullException( "pSummaryResult" );
            if ( rgResults == null ) throw new ArgumentNullException( "rgResults" );
            if ( rgszMkNewNames == null ) throw new ArgumentNullException( "rgszMkNewNames" );
            if ( rgszMkOldNames == null ) throw new ArgumentNullException( "rgszMkOldNames" );

            pSummaryResult[0] = VSQUERYRENAMEFILERESULTS.VSQUERYRENAMEFILERESULTS_RenameOK;

            try {
                for ( var idx = 0 ; idx < cFiles ; idx++ ) {
                    switch ( GetFileStatus( rgszMkOldNames[idx] ) ) {
                        case SourceControlStatus.SCS_CHECKEDIN:
                        case SourceControlStatus.SCS_CHECKEDOUT:
                        case SourceControlStatus.SCS_PRIVATE:
                            rgResults[idx] = VSQUERYRENAMEFILERESULTS.VSQUERYRENAMEFILERESULTS_RenameNotOK;
                            pSummaryResult[0] = VSQUERYRENAMEFILERESULTS.VSQUERYRENAMEFILERESULTS_RenameNotOK;
                            break;
                        case SourceControlStatus.SCS_UNCONTROLLED:
                            VsShellUtilities.RenameDocument( CatToolServices.Instance.ServiceProvider, rgszMkOldNames[idx], rgszMkNewNames[idx] );
                            rgResults[idx] = VSQUERYRENAMEFILERESULTS.VSQUERYRENAMEFILERESULTS_RenameOK;
                            break;
                    }
                }
            } catch ( Exception exc ) {
                Debug.WriteLine( "Exception while renaming document: " + exc );
                pSummaryResult[0] = VSQUERYRENAMEFILERESULTS.VSQUERYRENAMEFILERESULTS_RenameNotOK;
            }
            return VSConstants.S_OK;
        }


        public int OnAfterRenameFiles( [In] int cProjects, [In] int cFiles, [In] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.Interface, SizeParamIndex = 0 )] IVsProject[] rgpProjects,
                                      [In] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.I4, SizeParamIndex = 0 )] int[] rgFirstIndices,
                                      [In] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 1 )] string[] rgszMkOldNames, [In] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 1 )] string[] rgszMkNewNames,
                                      [In] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 1 )] VSRENAMEFILEFLAGS[] rgFlags ) {
            // After a rename, controlled files are moved back to their old names on disk and their
            // storage is told about the old and new names; uncontrolled files keep the new name.
            if ( !_activeEngine ) return VSConstants.S_OK;

            if ( rgszMkOldNames == null ) throw new ArgumentNullException( "rgszMkOldNames" );
            if ( rgpProjects == null ) throw new ArgumentNullException( "rgpProjects" );
            if ( rgszMkNewNames == null ) throw new ArgumentNullException( "rgszMkNewNames" );

            // Only the first project is used, and its storage serves every renamed file in the
            // batch; a project missing from the table returns S_FALSE.
            var pHier = rgpProjects[0] as IVsHierarchy;
            if ( pHier == null ) return VSConstants.S_OK;

            var providerStorage = _controlledProjects[pHier] as AdlProviderStorage;
            if ( providerStorage == null ) return VSConstants.S_FALSE;

            for ( var idx = 0 ; idx < cFiles ; idx++ ) {
                // Uncontrolled files keep their new name
                var fileStatus = GetFileStatus( rgszMkOldNames[idx] );
                // Status is checked on the old name, which the storage still knows; the new name
                // would report uncontrolled.
                if ( fileStatus == SourceControlStatus.SCS_UNCONTROLLED ) {
                    continue;
                }

                // Controlled file: the rename is undone on disk
                File.Move( rgszMkNewNames[idx], rgszMkOldNames[idx] );

                // Update the AdlProviderStorage
                providerStorage.RenameFileInStorage( rgszMkOldNames[idx], rgszMkNewNames[idx] );
            }

            return VSConstants.S_OK;
        }


        public int OnQueryRenameDirectories( [In] IVsProject pProject, [In] int cDirs, [In] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 1 )] string[] rgszMkOldNames,
                                            [In] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 1 )] string[] rgszMkNewNames, [In] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 1 )] VSQUERYRENAMEDIRECTORYFLAGS[] rgFlags,
                                            [Out] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 2 )] VSQUERYRENAMEDIRECTORYRESULTS[] pSummaryResult, [Out] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 1 )] VSQUERYRENAMEDIRECTORYRESULTS[] rgResults ) {
            return VSConstants.E_NOTIMPL;
        }


        public int OnAfterRenameDirectories( [In] int cProjects, [In] int cDirs, [In] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.Interface, SizeParamIndex = 0 )] IVsProject[] rgpProjects,
                                            [In] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.I4, SizeParamIndex = 0 )] int[] rgFirstIndices,
                                            [In] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 1 )] string[] rgszMkOldNames, [In] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 1 )] string[] rgszMkNewNames,
                                            [In] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 1 )] VSRENAMEDIRECTORYFLAGS[] rgFlags ) {
            return VSConstants.E_NOTIMPL;
        }


        public int OnAfterSccStatusChanged( [In] int cProjects, [In] int cFiles, [In] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.Interface, SizeParamIndex = 0 )] IVsProject[] rgpProjects,
                                           [In] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.I4, SizeParamIndex = 0 )] int[] rgFirstIndices,
                                           [In] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 1 )] string[] rgpszMkDocuments, [In] [MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 1 )] uint[] rgdwRccStatus ) {
            return VSConstants.E_NOTIMPL;
        }


        /// <summary>
        /// A fileName stored that will prefix the solution folder when package load and close solution will be done
        /// </summary>
        public string LoadingControlledSolutionLocation {
            // Write-only; consumed by OnAfterOpenSolution, which registers the solution with it
            // and then clears it.
            set { _loadingControlledSolutionLocation = value; }
        }

        #endregion

        #region ADLProvider methods...

        /// <summary>
        /// A null hierarchy is taken to mean the solution; the answer is false whenever the engine
        /// is inactive, whatever the table holds.
        /// </summary>
        public bool IsProjectControlled( IVsHierarchy pHier ) {
            if ( !_activeEngine ) return false;
            if ( pHier == null ) pHier = ( IVsHierarchy ) _adlProvider.GetService( typeof ( SVsSolution ) );
            return _controlledProjects.ContainsKey( pHier );
        }


        /// <summary>
        /// Asks each registered storage in turn and returns the first status other than
        /// uncontrolled. Table order is not defined, so if two storages know the same file, either
        /// answer may win.
        /// </summary>
        public SourceControlStatus GetFileStatus( string fileName ) {
            if ( !_activeEngine ) return SourceControlStatus.SCS_UNCONTROLLED;

            // Removes every "ToolsData\" plus visual-version segment from the path so a file under
            // that folder is looked up under the path without it.
            fileName = fileName.Replace( "ToolsData\\" + CatToolServices.VisualVersion, "" );
            foreach ( AdlProviderStorage val in _controlledProjects.Values ) {
                if ( val == null ) continue;
                var crtFileStatus = val.GetFileStatus( fileName );
                if ( crtFileStatus != SourceControlStatus.SCS_UNCONTROLLED ) {
                    return crtFileStatus;
                }
            }
            return SourceControlStatus.SCS_UNCONTROLLED;
        }


        /// <summary>
        /// Adds the file to the storage of each controlled hierarchy found to contain it;
        /// hierarchies without a storage are skipped.
        /// </summary>
        public void AddFileToSourceControl( string file ) {
            IList<string> lFiles = new List<string>();
            lFiles.Add( file );
            var lstProject = GetControlledProjectsContainingFile( file );
            foreach ( var oProject in lstProject ) {
                var hier = _controlledProjects[oProject.pHier] as AdlProviderStorage;
                if ( hier != null ) hier.AddFilesToStorage( lFiles );
            }
        }


        /// <summary>
        /// Saves the solution first if it is dirty and stops when that save does not return S_OK;
        /// the static check-in then runs once, only if some storage knows the file.
        /// </summary>
        public void CheckInFile( string file ) {
            var solution = ( IVsSolution ) _adlProvider.GetService( typeof ( SVsSolution ) );
            if ( VSConstants.S_OK != solution.SaveSolutionElement( ( uint ) __VSSLNSAVEOPTIONS.SLNSAVEOPT_SaveIfDirty, null, 0 ) ) return;

            foreach ( AdlProviderStorage val in _controlledProjects.Values ) {
                if ( val == null ) continue;
                if ( val.GetFileStatus( file ) == SourceControlStatus.SCS_UNCONTROLLED ) {
                    //To continue if the file is not present on the current project we look for
                    continue;
                }
                AdlProviderStorage.CheckInFile( file );
                break;
            }
        }


        /// <summary>
        /// Builds the ADL argument text, a space followed by the quoted relative path, and starts
        /// one checkout when the first storage that knows the file is found. A null storage ends
        /// the search without checking out.
        /// </summary>
        private void CheckoutFile( string file, string checkoutOption ) {
            var filesToCheckInOut = new StringBuilder();
            foreach ( AdlProviderStorage val in _controlledProjects.Values ) {
                if ( val == null ) return;

                if ( val.GetFileStatus( file ) == SourceControlStatus.SCS_UNCONTROLLED ) {
                    //To continue if the file is not present on the current project we look for
                    continue;
                }

                var filePathRelative = CatToolServices.FromFullPathToRelative( file );
                filesToCheckInOut.Append( " \"" + filePathRelative + "\"" );

                ADLEngineUI.AdlCheckOutUi( filesToCheckInOut.ToString(), checkoutOption );

                break;
            }
        }


        /// <summary>
        /// Passes the file and option straight to the ADL UI without checking its status.
        /// </summary>
        public void ForgetChangesForFile( string file, string forgetOption ) {
            ADLEngineUI.AdlForgetChangeUi( file, forgetOption );
        }


        /// <summary>
        /// Same search as CheckoutFile, but only a storage reporting the file as checked in
        /// triggers the private checkout; other statuses are skipped.
        /// </summary>
        private void CheckoutPrivFile( string file, string checkPrivOption ) {
            var filesToCheckInOut = new StringBuilder();
            foreach ( AdlProviderStorage val in _controlledProjects.Values ) {
                if ( val == null ) return;

                if ( val.GetFileStatus( file ) != SourceControlStatus.SCS_CHECKEDIN ) {
                    //To continue if the file is not present on the current project we look for
                    continue;
                }

                var filePathRelative = CatToolServices.FromFullPathToRelative( file );
                filesToCheckInOut.Append( " \"" + filePathRelative + "\"" );

                ADLEngineUI.AdlMakePrivateUi( filesToCheckInOut.ToString(), checkPrivOption );

                break;
            }
        }


        /// <summary>
        /// Status is not checked; the loop only ensures that at least one storage is registered,
        /// then asks for confirmation once and runs the uncheckout on Yes.
        /// </summary>
        public void UnCheckoutFile( string file ) {
            foreach ( AdlProviderStorage val in _controlledProjects.Values ) {
                if ( val == null ) continue;

                var question = string.Format( ADLProvider_nls.DoYouWantToRemoveAcquisitionOf0, file );
                if ( MessageBox.Show( question, ADLProvider_nls.RemoveAcquisition, MessageBoxButtons.YesNo ) == DialogResult.Yes )
                    ADLEngineUI.AdlUncheckOutUi( file );

                break;
            }
        }


        /// <summary>
        /// Same pattern as UnCheckoutFile for a private acquisition: one confirmation if any
        /// storage is registered, with no status check.
        /// </summary>
        public void RmPrivFile( string file ) {
            foreach ( AdlProviderStorage val in _controlledProjects.Values ) {
                if ( val == null ) continue;

                var question = string.Format( ADLProvider_nls.DoYouWantToRemoveThePrivateAcquisitionOf0, file );
                if ( MessageBox.Show( question, ADLProvider_nls.RemoveAcquisition, MessageBoxButtons.YesNo ) == DialogResult.Yes )
                    ADLEngineUI.AdlRemovePrivateUi( file );

                break;
            }
        }


        /// <summary>
        /// Opens the ADL compare of the given type once, for the first storage that knows the file.
        /// </summary>
        public void Compare( string file, int type ) {
            foreach ( AdlProviderStorage val in _controlledProjects.Values ) {
                if ( val == null ) continue;
                if ( val.GetFileStatus( file ) == SourceControlStatus.SCS_UNCONTROLLED ) {
                    //To continue if the file is not present on the current project we look for
                    continue;
                }
                ADLEngineUI.AdlCompareUi( file, type );
                break;
            }
        }


        /// <summary>
        /// Remove the given file from its storage and delete it
        /// </summary>
        /// <param name="filesList">the file to be managed</param>
        public void RemoveFiles( List<string> filesList ) {
            // Lists all files, one per line, in a single confirmation and stops unless the answer
            // is Yes. Each file is then removed from the first non-null storage, whether or not
            // that storage holds it.
            if ( filesList == null ) throw new ArgumentNullException( "filesList" );
            var fileName = "";
            foreach ( var file in filesList )
                fileName = fileName + file + Environment.NewLine;
            var sQuestion = string.Format( ADLProvider_nls.DoYouWantToRemove0, "" );
            if (ConfirmPanel.Show( ADLProvider_nls.Warning, sQuestion, fileName ) != DialogResult.Yes ) 
                return;
            foreach ( var file in filesList ) {
                foreach ( AdlProviderStorage val in _controlledProjects.Values ) {
                    if ( val == null ) continue;
                    // remove the file from a storage
                    val.RemoveFile( file );
                    break;
                }
            }

            // Deletion goes through Solution Explorer commands: show it, delete its current
            // selection, then hide and show it again and reactivate it, so the tree reflects the
            // removal.
            var dte2 = ( DTE2 ) CatToolServices.Instance.ServiceProvider.GetService( typeof ( DTE ) );
            dte2.ExecuteCommand( "View.SolutionExplorer", "" );
            dte2.ExecuteCommand( "Edit.Delete", "" );
            dte2.ToolWindows.SolutionExplorer.Parent.Activate();
            dte2.ExecuteCommand( "Window.Hide", "" );
            dte2.ExecuteCommand( "View.SolutionExplorer", "" );
            dte2.ToolWindows.SolutionExplorer.Parent.Activate();
        }


        /// <summary>
        /// Returns the nodes to repaint for a file. The solution entry matches only when the file
        /// is the solution file itself, compared case-insensitively, and adds a root item with a
        /// null hierarchy; project entries are asked through IsDocumentInProject. Null or empty
        /// input throws.
        /// </summary>
        private IList<VSITEMSELECTION> GetControlledProjectsContainingFile( string file ) {
            if ( string.IsNullOrEmpty( file ) ) throw new ArgumentNullException( "file" );

            IList<VSITEMSELECTION> projectsList = new List<VSITEMSELECTION>();
            foreach ( IVsHierarchy controlledProject in _controlledProjects.Keys ) {
                var slnHierarchy = ( IVsHierarchy ) _adlProvider.GetService( typeof ( SVsSolution ) );
                if ( slnHierarchy == controlledProject ) {
                    // A controlled solution
                    if ( String.Compare( file.ToLowerInvariant(), _adlProvider.SolutionFileName.ToLowerInvariant(), StringComparison.Ordinal ) != 0 ) {
                        //To continue if the file is not present on the current solution
                        continue;
                    }
                    VSITEMSELECTION fileItem;
                    fileItem.itemid = VSConstants.VSITEMID_ROOT;
                    fileItem.pHier = null;
                    projectsList.Add( fileItem );
                    continue;
                }

                var prjService = controlledProject as IVsProject2;
                var result = new VSDOCUMENTPRIORITY[1];
                uint itemId;
                int bResult;
                if ( prjService == null || prjService.IsDocumentInProject( file, out bResult, result, out itemId ) != VSConstants.S_OK || bResult == 0 ) {
                    //To continue if the file is not present on the current project we look for
                    continue;
                }
                VSITEMSELECTION item;
                item.itemid = itemId;
                item.pHier = controlledProject;
                projectsList.Add( item );
                // The first project that contains the file ends the search, so at most one project
                // item is returned, plus possibly the solution root.
                break; //For now it's not possible to have a document present on two controlled projects
            }
            return projectsList;
        }


        /// <summary>
        /// Does nothing unless the file is checked in; 0 selects the regular checkout and any other
        /// value the private one, both with the same option text. Callers repaint glyphs themselves
        /// afterwards.
        /// </summary>
        private void CheckoutFileAndRefreshProjectGlyphs( string file, int isPrivate ) {
            if ( GetFileStatus( file ) != SourceControlStatus.SCS_CHECKEDIN ) return;

            if ( isPrivate == 0 ) CheckoutFile( file, " -no_check" );
            else CheckoutPrivFile( file, " -no_check" );
        }

        #endregion

        #region Interoperability

        /// <summary>
        /// Runs after each SCM command; only action events carry the element path, and every other
        /// event type is ignored.
        /// </summary>
        private void AfterScmEvent( object sender, ScmEventArgs args ) {
            if ( !_activeEngine ) return;

            if ( args == null ) throw new ArgumentNullException( "args" );
            var additionalArg = args as ScmActionEventArgs;
            if ( additionalArg == null ) return;

            var elementName = additionalArg.ElementPath;
            Debug.WriteLine( "modified element : \t" + elementName );
            switch ( args.ScmCmdId ) {
                case AdlCommands.AdlCreateEntry:
                case AdlCommands.AdlCreateDirEntry:
                // A create or delete triggers a solution refresh only when the path names an
                // existing directory.
                case AdlCommands.AdlDeleteEntry:
                    // nouvel element cree : on rafraichit l'etat
                    if ( Directory.Exists( elementName ) ) CatEventManager.Instance().SendRequestEvent( new CatEventArgs( "", "", CATCommands.CatRefreshSolution, "" ) );
                    break;

                // These commands change local state, so the solution is refreshed unconditionally.
                case AdlCommands.AdlRmPrivateCheckout:
                case AdlCommands.AdlRemoveWork:
                case AdlCommands.AdlMakePrivate:
                case AdlCommands.AdlUncheckOut:
                    CatEventManager.Instance().SendRequestEvent( new CatEventArgs( "", "", CATCommands.CatRefreshSolution, "" ) );
                    break;
                case AdlCommands.AdlCheckout:
                case AdlCommands.AdlCheckin:
                case AdlCommands.AdlModifyEntry:
                case AdlCommands.AdlImportModifyEntry:
                case AdlCommands.AdlMoveRenameEntry:
                case AdlCommands.AdlBreakDown:
                case AdlCommands.AdlModifyDirEntry:
                case AdlCommands.AdlPromote:
                    // The path may hold several quoted names. Example: "a.cs" "b.cs" after
                    // trimming loses its first and last characters, giving a.cs" "b.cs, and
                    // splitting on the quote-space-quote delimiter yields a.cs and b.cs.
                    elementName = elementName.Trim();
                    if ( elementName.Contains( "\"" ) )
                        elementName = elementName.Substring( 1, elementName.Length - 2 );
                    var delim = new[] { "\" \"" };
                    var fileNames = elementName.Split( delim, StringSplitOptions.RemoveEmptyEntries );
                    var isStatusUpdated = false;
                    foreach ( var fileName in fileNames ) {
                        // At most one storage update happens: the first file found in a controlled
                        // project updates that project's storage with the whole re-quoted list,
                        // and later files are skipped. A file in no project sends the list to the
                        // solution's storage and ends the loop.
                        var glyphs = GetControlledProjectsContainingFile( fileName );
                        if ( isStatusUpdated ) continue;
                        if ( glyphs.Count > 0 ) {
                            foreach ( var item in glyphs ) {
                                var storage = _controlledProjects[item.pHier] as AdlProviderStorage;
                                if ( storage == null ) continue;
                                storage.UpdateElementStatus( "\"" + elementName + "\"" );
                                isStatusUpdated = true;
                                break;
                            }
                        } else {
                            var slnHier = ( IVsHierarchy ) _adlProvider.GetService( typeof ( SVsSolution ) );
                            var storage = _controlledProjects[slnHier] as AdlProviderStorage;
                            if ( storage == null ) continue;
                            storage.UpdateElementStatus( "\"" + elementName + "\"" );
                            break;
                        }
                    }
                    // Requests a full refresh even when no storage was updated, through the
                    // CatRefreshSolution handler below.
                    CatEventManager.Instance().SendRequestEvent( new CatEventArgs( "", "", CATCommands.CatRefreshSolution, "" ) );
                    break;
            }
        }


        /// <summary>
        /// Logon and preference requests activate the engine; a save request asks the user how to
        /// check out the file if it is still checked in.
        /// </summary>
        private void OnScmRequest( object sender, ScmEventArgs args ) {
            if ( args == null )
                throw new ArgumentNullException( "args" );

            switch ( args.ScmCmdId ) {
                case AdlCommands.AdlPLMEditPreference:
                case AdlCommands.AdlLogonFromFavoritesContext:
                    ActiveEngine = true; //necessary to initialise reporting of ADL states for open projects files
                    break;
                case AdlCommands.AdlRequestSave:
                    var argsChg = args as ScmActionEventArgs;
                    if (argsChg != null) FileChangeStatus(argsChg.ElementPath);
                    break;
            }
        }


        /// <summary>
        /// Runs before SCM commands: closing the database turns off glyph refresh, and changing it
        /// turns refresh back on and repaints every node.
        /// </summary>
        private void OnScmEvent( object sender, ScmEventArgs args ) {
            if ( args == null ) throw new ArgumentNullException( "args" );

            switch ( args.ScmCmdId ) {
                case AdlCommands.AdlCloseDatabase:
                    _activeView = false;
                    break;
                case AdlCommands.AdlChangeDatabase:
                    _activeView = true;
                    RefreshAllGlyphs();
                    break;
            }
        }


        /// <summary>
        /// A solution refresh reloads the checked-out list and repaints all nodes, only while the
        /// engine is active; an SCM change activates the engine only when the element path is
        /// exactly ADLEngineUI.
        /// </summary>
        private void OnCatEventRequest( object sender, CatEventArgs args ) {
            if ( args == null ) throw new ArgumentNullException( "args" );
            if ( _adlProvider == null ) return;

            switch ( args.CmdId ) {
                case CATCommands.CatRefreshSolution:
                    if ( !_activeEngine ) return;

                    if ( _activeEngine ) AdlAdeleServices.Instance.RefreshLsOutDictionary();

                    RefreshAllGlyphs();
                    break;
                case CATCommands.CatScmChange:
                    //Checking wether ADL engine we do have a new ADL Engine selected
                    ActiveEngine = "ADLEngineUI".Equals( args.ScmElementPath );
                    if ( ActiveEngine ) {
                        var providerRegistration = Package.GetGlobalService( typeof ( IVsRegisterScciProvider ) ) as IVsRegisterScciProvider;
                        // On activation the provider also registers itself with Visual Studio as
                        // the active source control provider.
                        providerRegistration.RegisterSourceControlProvider( GuidList.GuidAdlProvider );
                    }
                    break;
            }
        }

        /// <summary>
        /// Acts only on checked-in files while the engine is active. The answer comes from the
        /// dialog under the Manager policy or is set directly for two other policies; the dialog
        /// result is not checked.
        /// </summary>
        private void FileChangeStatus(string fileName) {
            if ( !_activeEngine )
                return;
            if (GetFileStatus(fileName) != SourceControlStatus.SCS_CHECKEDIN)
                return;

            using ( var diag = new DlgQueryEditCheckedInFile( fileName ) ) {
                diag.ForceCheckChoice();
                switch ( Settings1.Default.CheckoutPolicy ) {
                    case ( int ) AggregateAccessType.Manager:
                        diag.ShowDialog();
                        break;
                    case ( int ) AggregateAccessType.ManagerWithModification:
                        diag.Answer = ( int ) UserQueryAnswers.PrivateCheckOut;
                        break;
                    case ( int ) AggregateAccessType.Reserver:
                        diag.Answer = ( int ) UserQueryAnswers.Checkout;
                        break;
                }
                // Checkout as the answer gives a regular checkout; any other answer, cancel
                // included, is sent to the private checkout path.
                CheckoutFileAndRefreshProjectGlyphs( fileName, diag.Answer == ( int ) UserQueryAnswers.Checkout ? 0 : 1 );

                // Repaints the nodes holding the file so its new state shows.
                var glyphs = GetControlledProjectsContainingFile( fileName );
                _adlProvider.RefreshNodesGlyphs( glyphs );
            }
        }
        #endregion
    }
}
