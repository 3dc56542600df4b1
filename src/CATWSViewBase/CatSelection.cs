namespace QuavaNex.VisualStudio.CATWSViewBase
{
    using System.Collections.Generic;
    using EnvDTE;
    using QuavaNex.VisualStudio.CATSCMBase;

    /// <summary>
    /// The files selected outside Solution Explorer.
    /// </summary>
    public static class CatSelection
    {
        /// <summary>
        /// The DTE's selected items, else the active document.
        /// </summary>
        public static IList<string> GetSelectionFiles()
        {
            var files = new List<string>();
            var dte = (DTE)CatToolServices.Instance.ServiceProvider.GetService(typeof(DTE));
            if (dte == null)
                return files;
            if (dte.SelectedItems != null)
            {
                foreach (SelectedItem item in dte.SelectedItems)
                {
                    if (item.ProjectItem != null && item.ProjectItem.FileCount > 0)
                        files.Add(item.ProjectItem.get_FileNames(1));
                }
            }
            if (files.Count == 0 && dte.ActiveDocument != null)
                files.Add(dte.ActiveDocument.FullName);
            return files;
        }
    }
}
