// Part of VsHost, which stands in for Visual Studio to host the package on Mono.
namespace QuavaNex.VisualStudio.Stubs
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Microsoft.VisualStudio;
    using Microsoft.VisualStudio.OLE.Interop;
    using Microsoft.VisualStudio.Shell.Interop;

    /// <summary>
    /// Stands in for Visual Studio's solution: IVsSolution, which is also the solution's
    /// IVsHierarchy, over a solution file of its own at the workspace's top and one project over
    /// the workspace's files. It sends the solution events, and reads and writes the package's
    /// solution properties as global sections of the solution file.
    /// </summary>
    public sealed class Solution
    {
        private readonly VsHost _host;
        private readonly Dictionary<uint, IVsSolutionEvents> _sinks = new Dictionary<uint, IVsSolutionEvents>();
        private uint _nextCookie = 1;
        private string _written = "";

        public Solution(VsHost host)
        {
            _host = host;
            Proxy = Answerer.Create<IVsSolution>(this, typeof(IVsHierarchy));
        }

        /// <summary>
        /// The SVsSolution service; it is also the solution's hierarchy.
        /// </summary>
        public IVsSolution Proxy { get; private set; }

        public Project Project { get; private set; }

        public bool IsOpen { get; private set; }

        /// <summary>
        /// The solution file, named after the workspace folder.
        /// </summary>
        public string FileName
        {
            get { return Path.Combine(_host.Workspace, Path.GetFileName(_host.Workspace) + ".sln"); }
        }

        /// <summary>
        /// The solution node's glyph, as the package last set it.
        /// </summary>
        public VsStateIcon Glyph { get; private set; }

        /// <summary>
        /// Opens the solution: the packages read their solution properties, then the project
        /// opens, then the solution.
        /// </summary>
        public void Open()
        {
            Project = new Project(_host);
            IsOpen = true;
            var file = FileName;
            if (File.Exists(file))
            {
                var text = File.ReadAllText(file);
                foreach (Match section in Regex.Matches(text, @"GlobalSection\((.+?)\) = (pre|post)Solution\r?\n(.*?)\tEndGlobalSection", RegexOptions.Singleline))
                {
                    var bag = new PropertyBag();
                    foreach (Match line in Regex.Matches(section.Groups[3].Value, @"^\s*(.+?) = (.*?)\r?$", RegexOptions.Multiline))
                        bag.Values[line.Groups[1].Value] = line.Groups[2].Value;
                    _host.Package.ReadSolutionProps(null, null, null, section.Groups[1].Value, section.Groups[2].Value == "pre" ? 1 : 0, bag);
                }
            }
            foreach (var sink in _sinks.Values.ToList())
                sink.OnAfterOpenProject(Project.Proxy, 0);
            foreach (var sink in _sinks.Values.ToList())
                sink.OnAfterOpenSolution(null, File.Exists(file) ? 0 : 1);
            if (!File.Exists(file))
                Save();
            _host.Output.WriteLine("Solution " + Path.GetFileName(file) + " opened");
        }

        /// <summary>
        /// Closes the solution, saving it first when it is dirty.
        /// </summary>
        public void Close()
        {
            var cancel = 0;
            foreach (var sink in _sinks.Values.ToList())
                sink.OnQueryCloseSolution(null, ref cancel);
            if (cancel != 0)
                return;
            if (IsDirty)
                Save();
            foreach (var sink in _sinks.Values.ToList())
                sink.OnBeforeCloseSolution(null);
            foreach (var sink in _sinks.Values.ToList())
                sink.OnBeforeCloseProject(Project.Proxy, 0);
            foreach (var sink in _sinks.Values.ToList())
                sink.OnAfterCloseSolution(null);
            IsOpen = false;
            _host.Dte.CloseWindows();
            _host.Selection.Clear();
            Glyph = VsStateIcon.STATEICON_NOSTATEICON;
            _host.Output.WriteLine("Solution closed");
        }

        /// <summary>
        /// Dirty while the solution file does not exist or a package has dirty properties.
        /// </summary>
        public bool IsDirty
        {
            get { return !File.Exists(FileName) || QuerySave() == VSQUERYSAVESLNPROPS.QSP_HasDirtyProps; }
        }

        /// <summary>
        /// Writes the solution file with the properties of the package, unless it has none.
        /// </summary>
        public void Save()
        {
            _written = "";
            if (QuerySave() != VSQUERYSAVESLNPROPS.QSP_HasNoProps)
                _host.Package.SaveSolutionProps(null, Answerer.Create<IVsSolutionPersistence>(this));
            File.WriteAllText(FileName, "Microsoft Visual Studio Solution File, Format Version 12.00\nGlobal\n" + _written + "EndGlobal\n");
        }

        private VSQUERYSAVESLNPROPS QuerySave()
        {
            var save = new VSQUERYSAVESLNPROPS[1];
            _host.Package.QuerySaveSolutionProps(null, save);
            return save[0];
        }

        /// <summary>
        /// IVsSolutionPersistence: the package writes its properties into a bag kept as a section.
        /// </summary>
        public int SavePackageSolutionProps(int fPreLoad, IVsHierarchy pHierarchy, IVsPersistSolutionProps pPSP, string pszKey)
        {
            var bag = new PropertyBag();
            pPSP.WriteSolutionProps(pHierarchy, pszKey, bag);
            _written += "\tGlobalSection(" + pszKey + ") = " + (fPreLoad != 0 ? "pre" : "post") + "Solution\n"
                + string.Concat(bag.Values.Select(pair => "\t\t" + pair.Key + " = " + pair.Value + "\n")) + "\tEndGlobalSection\n";
            return VSConstants.S_OK;
        }

        #region IVsSolution

        public int GetSolutionInfo(out string pbstrSolutionDirectory, out string pbstrSolutionFile, out string pbstrUserOptsFile)
        {
            pbstrSolutionDirectory = IsOpen ? _host.Workspace : null;
            pbstrSolutionFile = IsOpen ? FileName : null;
            pbstrUserOptsFile = null;
            return IsOpen ? VSConstants.S_OK : VSConstants.E_UNEXPECTED;
        }

        public int AdviseSolutionEvents(IVsSolutionEvents pSink, out uint pdwCookie)
        {
            pdwCookie = _nextCookie++;
            _sinks[pdwCookie] = pSink;
            return VSConstants.S_OK;
        }

        public int UnadviseSolutionEvents(uint dwCookie)
        {
            _sinks.Remove(dwCookie);
            return VSConstants.S_OK;
        }

        /// <summary>
        /// The loaded project; EPF_MATCHTYPE keeps it only when its type is the one asked for.
        /// </summary>
        public int GetProjectEnum(uint grfEnumFlags, ref Guid rguidEnumOnlyThisType, out IEnumHierarchies ppenum)
        {
            var projects = new List<IVsHierarchy>();
            if (IsOpen && (grfEnumFlags & (uint)__VSENUMPROJFLAGS.EPF_LOADEDINSOLUTION) != 0 && ((grfEnumFlags & (uint)__VSENUMPROJFLAGS.EPF_MATCHTYPE) == 0 || rguidEnumOnlyThisType == Project.TypeGuid))
                projects.Add(Project.Proxy);
            ppenum = Answerer.Create<IEnumHierarchies>(new Enumerator(projects));
            return VSConstants.S_OK;
        }

        public int SaveSolutionElement(uint grfSaveOpts, IVsHierarchy pHier, uint docCookie)
        {
            if (IsDirty)
                Save();
            return VSConstants.S_OK;
        }

        #endregion

        #region IVsHierarchy of the solution node

        public int SetProperty(uint itemid, int propid, object var)
        {
            if (propid != (int)__VSHPROPID.VSHPROPID_StateIconIndex)
                return VSConstants.DISP_E_MEMBERNOTFOUND;
            if (Glyph != (VsStateIcon)var)
                _host.Output.WriteLine(Path.GetFileName(FileName) + ": " + Project.Describe((VsStateIcon)var));
            Glyph = (VsStateIcon)var;
            return VSConstants.S_OK;
        }

        #endregion

        /// <summary>
        /// IEnumHierarchies over a list.
        /// </summary>
        public sealed class Enumerator
        {
            private readonly List<IVsHierarchy> _items;
            private int _next;

            public Enumerator(List<IVsHierarchy> items)
            {
                _items = items;
            }

            public int Next(uint celt, IVsHierarchy[] rgelt, out uint pceltFetched)
            {
                pceltFetched = 0;
                while (pceltFetched < celt && _next < _items.Count)
                    rgelt[pceltFetched++] = _items[_next++];
                return pceltFetched == celt ? VSConstants.S_OK : VSConstants.S_FALSE;
            }
        }

        /// <summary>
        /// IPropertyBag over names and values.
        /// </summary>
        public sealed class PropertyBag : IPropertyBag
        {
            public Dictionary<string, object> Values { get; } = new Dictionary<string, object>();

            public void Read(string pszPropName, out object pVar, IErrorLog pErrorLog, uint VARTYPE, object pUnkObj)
            {
                if (!Values.TryGetValue(pszPropName, out pVar))
                    throw new ArgumentException(pszPropName);
            }

            public void Write(string pszPropName, ref object pVar)
            {
                Values[pszPropName] = pVar;
            }
        }
    }
}
