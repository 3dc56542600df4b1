// Part of VsHost, which stands in for Visual Studio to host the package on Mono.
namespace QuavaNex.VisualStudio.Stubs
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using EnvDTE;
    using EnvDTE80;
    using Microsoft.VisualStudio;

    /// <summary>
    /// Stands in for Visual Studio's automation model (DTE, also DTE2): Solution Explorer, the
    /// Output window and its panes, the open files and the active window, the selected items, item
    /// operations and the few commands the package runs by name.
    /// </summary>
    public sealed class Dte
    {
        private readonly VsHost _host;
        private readonly List<HostWindow> _documents = new List<HostWindow>();
        private readonly List<Pane> _panes = new List<Pane>();
        private HostWindow _active;

        public Dte(VsHost host)
        {
            _host = host;
            Proxy = Answerer.Create<DTE>(this, typeof(DTE2));
            SolutionExplorerWindow = new HostWindow(this, "Solution Explorer", null) { Kind = Constants.vsWindowKindSolutionExplorer };
            OutputToolWindow = new HostWindow(this, "Output", null) { Kind = Constants.vsWindowKindOutput };
            _active = SolutionExplorerWindow;
        }

        public DTE Proxy { get; private set; }

        public HostWindow SolutionExplorerWindow { get; private set; }

        public HostWindow OutputToolWindow { get; private set; }

        public HostWindow Active
        {
            get { return _active; }
        }

        /// <summary>
        /// The open files, the active one last.
        /// </summary>
        public IEnumerable<string> OpenFiles
        {
            get { return _documents.Select(document => document.File); }
        }

        /// <summary>
        /// Makes the window the active one and tells so when it changes.
        /// </summary>
        public void Activate(HostWindow window)
        {
            if (_active != window)
                _host.Output.WriteLine("Active window: " + window.Caption);
            _active = window;
            window.Visible = true;
            if (window.File != null)
            {
                _documents.Remove(window);
                _documents.Add(window);
            }
        }

        public void Close(HostWindow window)
        {
            _documents.Remove(window);
            _host.Output.WriteLine("Closed " + window.Caption);
            if (_active == window)
                _active = _documents.LastOrDefault() ?? SolutionExplorerWindow;
        }

        public void CloseWindows()
        {
            foreach (var document in _documents.ToList())
                Close(document);
        }

        #region DTE

        public string get_Version()
        {
            // A fixed version string, whatever host runs the package; Visual Studio reports its
            // own version.
            return "17.0";
        }

        public ToolWindows get_ToolWindows()
        {
            return Answerer.Create<ToolWindows>(this);
        }

        public Window get_ActiveWindow()
        {
            return _active == null ? null : _active.Window;
        }

        /// <summary>
        /// The active file when a file is the active window, else the files selected in Solution Explorer.
        /// </summary>
        public SelectedItems get_SelectedItems()
        {
            var files = _active != null && _active.File != null
                ? new[] { _active.File }
                : _host.Selection.Where(item => item.pHier == _host.Solution.Project.Proxy && item.itemid != VSConstants.VSITEMID_ROOT)
                    .Select(item => _host.Solution.Project.File(item.itemid)).ToArray();
            return Answerer.Create<SelectedItems>(new Items(files.Select(file => Answerer.Create<ProjectItem>(new FileItem(file), typeof(SelectedItem))).ToList()));
        }

        public Document get_ActiveDocument()
        {
            var document = _documents.LastOrDefault();
            return document == null ? null : document.Document;
        }

        public Documents get_Documents()
        {
            return Answerer.Create<Documents>(new DocumentList(this));
        }

        public Windows get_Windows()
        {
            return Answerer.Create<Windows>(new WindowList(this));
        }

        public ItemOperations get_ItemOperations()
        {
            return Answerer.Create<ItemOperations>(this);
        }

        /// <summary>
        /// ViewKind is ignored here, so a file counts as open in any view, whereas Visual Studio
        /// asks whether it is open in a view of that kind.
        /// </summary>
        public bool get_IsOpenFile(string ViewKind, string FileName)
        {
            return _documents.Any(document => string.Equals(document.File, FileName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The commands that the package runs by name.
        /// </summary>
        public void ExecuteCommand(string CommandName, string CommandArgs)
        {
            // Only these three names are answered and CommandArgs is ignored; any other command
            // throws ArgumentException here, whereas Visual Studio runs any command it has
            // available.
            switch (CommandName)
            {
                case "View.SolutionExplorer":
                    Activate(SolutionExplorerWindow);
                    break;
                // Delete acts only on the Solution Explorer selection; with a file window active
                // it does nothing here.
                case "Edit.Delete":
                    if (_active == SolutionExplorerWindow)
                        _host.DeleteSelection();
                    break;
                case "Window.Hide":
                    _active.Visible = false;
                    break;
                default:
                    throw new ArgumentException("Command \"" + CommandName + "\" is not available.");
            }
        }

        /// <summary>
        /// ItemOperations: opens the file in a window of its own, or activates the one it has.
        /// </summary>
        public Window OpenFile(string FileName, string ViewKind)
        {
            // ViewKind is ignored and the file is neither read nor checked to exist; each path
            // gets one window, matched regardless of case.
            var window = _documents.FirstOrDefault(document => string.Equals(document.File, FileName, StringComparison.OrdinalIgnoreCase))
                ?? new HostWindow(this, Path.GetFileName(FileName), FileName);
            Activate(window);
            return window.Window;
        }

        /// <summary>
        /// ToolWindows.
        /// </summary>
        public UIHierarchy get_SolutionExplorer()
        {
            return Answerer.Create<UIHierarchy>(new Explorer(this));
        }

        public OutputWindow get_OutputWindow()
        {
            return Answerer.Create<OutputWindow>(new Output(this, _host));
        }

        #endregion

        /// <summary>
        /// A window: a tool window, or a file's window that is also its document.
        /// </summary>
        public sealed class HostWindow
        {
            private readonly Dte _dte;

            public HostWindow(Dte dte, string caption, string file)
            {
                _dte = dte;
                Caption = caption;
                File = file;
                Window = Answerer.Create<Window>(this);
                Document = file == null ? null : Answerer.Create<Document>(this);
            }

            public string Caption { get; private set; }

            /// <summary>
            /// A tool window's kind.
            /// </summary>
            public string Kind { get; set; }

            public string File { get; private set; }

            public bool Visible { get; set; }

            public Window Window { get; private set; }

            public Document Document { get; private set; }

            public void Activate()
            {
                _dte.Activate(this);
            }

            public string get_FullName()
            {
                return File;
            }

            /// <summary>
            /// SaveChanges is ignored: nothing is ever saved or asked about. A file's window leaves
            /// the open files, and a tool window is only hidden.
            /// </summary>
            public void Close(vsSaveChanges SaveChanges)
            {
                if (File != null)
                    _dte.Close(this);
                else
                    Visible = false;
            }
        }

        /// <summary>
        /// Documents: an open file's document by its full name.
        /// </summary>
        public sealed class DocumentList
        {
            private readonly Dte _dte;

            public DocumentList(Dte dte)
            {
                _dte = dte;
            }

            public Document Item(object index)
            {
                var document = _dte._documents.FirstOrDefault(d => string.Equals(d.File, (string)index, StringComparison.OrdinalIgnoreCase));
                if (document == null)
                    throw new ArgumentException("No document " + index);
                return document.Document;
            }
        }

        /// <summary>
        /// Windows: a tool window by its kind.
        /// </summary>
        public sealed class WindowList
        {
            private readonly Dte _dte;

            public WindowList(Dte dte)
            {
                _dte = dte;
            }

            public Window Item(object index)
            {
                var window = new[] { _dte.SolutionExplorerWindow, _dte.OutputToolWindow }.FirstOrDefault(w => string.Equals(w.Kind, (string)index, StringComparison.OrdinalIgnoreCase));
                if (window == null)
                    throw new ArgumentException("No window " + index);
                return window.Window;
            }
        }

        /// <summary>
        /// Solution Explorer (UIHierarchy).
        /// </summary>
        public sealed class Explorer
        {
            private readonly Dte _dte;

            public Explorer(Dte dte)
            {
                _dte = dte;
            }

            public Window get_Parent()
            {
                return _dte.SolutionExplorerWindow.Window;
            }
        }

        /// <summary>
        /// A file's project item (ProjectItem), and the same as a selected item (SelectedItem).
        /// </summary>
        public sealed class FileItem
        {
            private readonly string _file;

            public FileItem(string file)
            {
                _file = file;
            }

            public string get_Kind()
            {
                return Constants.vsProjectItemKindPhysicalFile;
            }

            public short get_FileCount()
            {
                return 1;
            }

            /// <summary>
            /// The index is ignored because a file item holds one file; in Visual Studio the index
            /// counts from 1.
            /// </summary>
            public string get_FileNames(short index)
            {
                return _file;
            }

            public ProjectItem get_ProjectItem()
            {
                return Answerer.Create<ProjectItem>(this);
            }
        }

        /// <summary>
        /// A virtual folder's project item (ProjectItem): its project items are its files'.
        /// </summary>
        public sealed class FolderItem
        {
            private readonly List<string> _files;

            public FolderItem(List<string> files)
            {
                _files = files;
            }

            public string get_Kind()
            {
                return Constants.vsProjectItemKindVirtualFolder;
            }

            public short get_FileCount()
            {
                return (short)_files.Count;
            }

            public ProjectItems get_ProjectItems()
            {
                return Answerer.Create<ProjectItems>(new Items(_files.Select(file => Answerer.Create<ProjectItem>(new FileItem(file))).ToList()));
            }
        }

        /// <summary>
        /// SelectedItems, and a virtual folder's ProjectItems.
        /// </summary>
        public sealed class Items
        {
            private readonly List<ProjectItem> _items;

            public Items(List<ProjectItem> items)
            {
                _items = items;
            }

            public IEnumerator GetEnumerator()
            {
                return _items.GetEnumerator();
            }
        }

        /// <summary>
        /// The Output window (OutputWindow) and its panes (OutputWindowPanes).
        /// </summary>
        public sealed class Output
        {
            private readonly Dte _dte;
            private readonly VsHost _host;

            public Output(Dte dte, VsHost host)
            {
                _dte = dte;
                _host = host;
            }

            public OutputWindowPanes get_OutputWindowPanes()
            {
                return Answerer.Create<OutputWindowPanes>(this);
            }

            public IEnumerator GetEnumerator()
            {
                return _dte._panes.Select(pane => pane.Proxy).ToList().GetEnumerator();
            }

            public OutputWindowPane Add(string Name)
            {
                var pane = new Pane(_host, Name);
                _dte._panes.Add(pane);
                return pane.Proxy;
            }
        }

        /// <summary>
        /// An Output window pane; what is written to it is printed.
        /// </summary>
        public sealed class Pane
        {
            private readonly VsHost _host;

            public Pane(VsHost host, string name)
            {
                _host = host;
                Name = name;
                Proxy = Answerer.Create<OutputWindowPane>(this);
            }

            public string Name { get; private set; }

            public OutputWindowPane Proxy { get; private set; }

            /// <summary>
            /// The text goes straight to the host's output, and the pane keeps none of it.
            /// </summary>
            public void OutputString(string Text)
            {
                _host.Output.Write(Text);
            }
        }
    }
}
