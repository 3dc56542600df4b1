// Part of VsHost, which stands in for Visual Studio to host the package on Mono.
namespace QuavaNex.VisualStudio.Stubs
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using Microsoft.VisualStudio;
    using Microsoft.VisualStudio.OLE.Interop;
    using Microsoft.VisualStudio.Shell.Interop;

    /// <summary>
    /// Stands in for a Visual Studio project: one project over the workspace's files (its .adl
    /// store and the solution file left out), as IVsHierarchy, IVsSccProject2 and IVsProject2.
    /// Its root holds the files as leaves and the virtual folders that hold some of them; it keeps
    /// each file's glyph as the provider gives it.
    /// </summary>
    public sealed class Project
    {
        private readonly VsHost _host;
        private readonly SortedDictionary<uint, string> _files = new SortedDictionary<uint, string>();
        private readonly Dictionary<uint, VsStateIcon> _glyphs = new Dictionary<uint, VsStateIcon>();
        private readonly Dictionary<uint, string> _folders = new Dictionary<uint, string>();
        private readonly Dictionary<uint, uint> _parents = new Dictionary<uint, uint>();
        private uint _nextId = 1;

        public Project(VsHost host)
        {
            _host = host;
            Proxy = Answerer.Create<IVsHierarchy>(this, typeof(IVsSccProject2), typeof(IVsProject2));
            var store = Path.Combine(host.Workspace, ".adl") + Path.DirectorySeparatorChar;
            foreach (var file in Directory.GetFiles(host.Workspace, "*", SearchOption.AllDirectories).OrderBy(file => file, StringComparer.Ordinal))
            {
                if (!file.StartsWith(store, StringComparison.Ordinal) && file != host.Solution.FileName)
                    Add(file);
            }
        }

        /// <summary>
        /// A C# project's type.
        /// </summary>
        public static readonly Guid TypeGuid = new Guid("FAE04EC0-301F-11D3-BF4B-00C04F79EFBC");

        public IVsHierarchy Proxy { get; private set; }

        public IEnumerable<string> Files
        {
            get { return _files.Values; }
        }

        /// <summary>
        /// A file's or a virtual folder's item id.
        /// </summary>
        public uint ItemId(string file)
        {
            foreach (var pair in _files.Concat(_folders))
            {
                if (string.Equals(pair.Value, file, StringComparison.OrdinalIgnoreCase))
                    return pair.Key;
            }
            throw new ArgumentException(file + " is not in the project");
        }

        public string File(uint itemid)
        {
            return _files[itemid];
        }

        /// <summary>
        /// The glyph that Solution Explorer shows for the file.
        /// </summary>
        public VsStateIcon Glyph(string file)
        {
            VsStateIcon glyph;
            return _glyphs.TryGetValue(ItemId(file), out glyph) ? glyph : VsStateIcon.STATEICON_NOSTATEICON;
        }

        public void Add(string file)
        {
            _files[_nextId++] = file;
        }

        /// <summary>
        /// Puts project files into a new virtual folder at the root. The folder is named by a path
        /// as files are, though it has no folder on disk nor file of its own.
        /// </summary>
        public void AddFolder(string folder, params string[] files)
        {
            var itemid = _nextId++;
            _folders[itemid] = folder;
            foreach (var file in files)
                _parents[ItemId(file)] = itemid;
        }

        public void Remove(string file)
        {
            var itemid = ItemId(file);
            _files.Remove(itemid);
            _glyphs.Remove(itemid);
        }

        public void Rename(string oldFile, string newFile)
        {
            _files[ItemId(oldFile)] = newFile;
        }

        /// <summary>
        /// A glyph as Solution Explorer's tooltip would name it.
        /// </summary>
        public static string Describe(VsStateIcon glyph)
        {
            return glyph.ToString().Substring(10).ToLowerInvariant();
        }

        #region IVsHierarchy

        /// <summary>
        /// The walk from the root (first child, next sibling, expandable; item ids come boxed as
        /// Int32) and a file's or a virtual folder's project item.
        /// </summary>
        public int GetProperty(uint itemid, int propid, out object pvar)
        {
            switch ((__VSHPROPID)propid)
            {
                case __VSHPROPID.VSHPROPID_FirstChild:
                    var children = Children(itemid);
                    pvar = (int)(children.Count > 0 ? children[0] : VSConstants.VSITEMID_NIL);
                    return VSConstants.S_OK;
                case __VSHPROPID.VSHPROPID_NextSibling:
                    var ids = Children(Parent(itemid));
                    var next = ids.IndexOf(itemid) + 1;
                    pvar = (int)(next > 0 && next < ids.Count ? ids[next] : VSConstants.VSITEMID_NIL);
                    return VSConstants.S_OK;
                case __VSHPROPID.VSHPROPID_Expandable:
                    pvar = itemid == VSConstants.VSITEMID_ROOT || _folders.ContainsKey(itemid) ? 1 : 0;
                    return VSConstants.S_OK;
                case __VSHPROPID.VSHPROPID_ExtObject:
                    if (_folders.ContainsKey(itemid))
                        pvar = Answerer.Create<EnvDTE.ProjectItem>(new Dte.FolderItem(Children(itemid).Select(File).ToList()));
                    else
                        pvar = _files.ContainsKey(itemid) ? Answerer.Create<EnvDTE.ProjectItem>(new Dte.FileItem(_files[itemid])) : null;
                    return pvar == null ? VSConstants.DISP_E_MEMBERNOTFOUND : VSConstants.S_OK;
                default:
                    pvar = null;
                    return VSConstants.DISP_E_MEMBERNOTFOUND;
            }
        }

        #endregion

        /// <summary>
        /// The files and virtual folders under the node, in item id order.
        /// </summary>
        private List<uint> Children(uint itemid)
        {
            return _files.Keys.Concat(_folders.Keys).Where(id => Parent(id) == itemid).OrderBy(id => id).ToList();
        }

        private uint Parent(uint itemid)
        {
            uint parent;
            return _parents.TryGetValue(itemid, out parent) ? parent : VSConstants.VSITEMID_ROOT;
        }

        #region IVsSccProject2

        /// <summary>
        /// A file item's file, in memory that the caller frees; the root has none of its own.
        /// </summary>
        public int GetSccFiles(uint itemid, CALPOLESTR[] pCaStringsOut, CADWORD[] pCaFlagsOut)
        {
            string file;
            if (_files.TryGetValue(itemid, out file))
            {
                pCaStringsOut[0].cElems = 1;
                pCaStringsOut[0].pElems = Marshal.AllocCoTaskMem(IntPtr.Size);
                // Mono's PtrToStringAuto, with which the package reads it, reads UTF-8.
                Marshal.WriteIntPtr(pCaStringsOut[0].pElems, Marshal.StringToCoTaskMemAuto(file));
            }
            else
            {
                pCaStringsOut[0].cElems = 0;
                pCaStringsOut[0].pElems = IntPtr.Zero;
            }
            pCaFlagsOut[0].cElems = 0;
            pCaFlagsOut[0].pElems = IntPtr.Zero;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// New glyphs for the nodes; no nodes means all of them, asked of the provider again.
        /// </summary>
        public int SccGlyphChanged(int cAffectedNodes, uint[] rgitemidAffectedNodes, VsStateIcon[] rgsiNewGlyphs, uint[] rgdwNewSccStatus)
        {
            var manager = (IVsSccManager2)_host.Provider;
            for (var i = 0; i < (cAffectedNodes == 0 ? _files.Count : cAffectedNodes); i++)
            {
                var itemid = cAffectedNodes == 0 ? _files.Keys.ElementAt(i) : rgitemidAffectedNodes[i];
                var glyph = new VsStateIcon[1];
                if (cAffectedNodes == 0)
                    manager.GetSccGlyph(1, new[] { _files[itemid] }, glyph, new uint[1]);
                else
                    glyph[0] = rgsiNewGlyphs[i];
                VsStateIcon old;
                if (!_glyphs.TryGetValue(itemid, out old) || old != glyph[0])
                    _host.Output.WriteLine(_host.Relative(_files[itemid]) + ": " + Describe(glyph[0]));
                _glyphs[itemid] = glyph[0];
            }
            return VSConstants.S_OK;
        }

        #endregion

        #region IVsProject2

        public int IsDocumentInProject(string pszMkDocument, out int pfFound, VSDOCUMENTPRIORITY[] pdwPriority, out uint pitemid)
        {
            var found = _files.FirstOrDefault(pair => string.Equals(pair.Value, pszMkDocument, StringComparison.OrdinalIgnoreCase));
            pfFound = found.Value == null ? 0 : 1;
            pitemid = found.Value == null ? VSConstants.VSITEMID_NIL : found.Key;
            if (pdwPriority != null && pdwPriority.Length > 0)
                pdwPriority[0] = found.Value == null ? VSDOCUMENTPRIORITY.DP_Unsupported : VSDOCUMENTPRIORITY.DP_Standard;
            return VSConstants.S_OK;
        }

        #endregion
    }
}
