namespace QuavaNex.VisualStudio.ADLProvider
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using ADELEWSViewUI;
    using CATSCMBase;

    /// <summary>
    /// This class provide infos when a project refresh status
    /// </summary>
    public class AdlProviderStorage
    {
        private readonly Dictionary<string, SourceControlStatus> _dico = new Dictionary<string, SourceControlStatus>();
        private int _workspacepathLength = -1;

        /// <summary>
        /// Initializes a new instance of the AdlProviderStorage class.
        /// </summary>
        public AdlProviderStorage()
        {
            // Loading happens once per instance, so a workspace change afterwards leaves the
            // stored prefix length out of date.
            this.ReadStorageFile();
        }

        /// <summary>
        /// Method loads the status dictionary if needed and stores the workspace path length
        /// </summary>
        private void ReadStorageFile()
        {
            // An empty shared dictionary is taken to mean it was never filled, so it is refreshed
            // only then and not on every new storage.
            if (AdlAdeleServices.Instance.AdlDico.Count == 0)
            {
                AdlAdeleServices.Instance.RefreshLsOutDictionary();
            }

            var workSpacePath = CatToolServices.Instance.CurrentWorkspacePath;
            // The extra one skips the separator after the workspace root, e.g. root "C:\ws" (5
            // chars) gives 6, so "C:\ws\a.cs" becomes "a.cs".
            this._workspacepathLength = workSpacePath.Length + 1;
        }

        /// <summary>
        /// Method informs vs of a change in an element's status
        /// </summary>
        /// <param name="modifiedElement">element to get updated status</param>
        public void UpdateElementStatus(string modifiedElement)
        {
            AdlAdeleServices.Instance.UpdateElementStatus(modifiedElement);
        }

        /// <summary>
        /// Method return true
        /// </summary>
        /// <returns>ControlledStatus</returns>
        public bool IsControlled()
        {
            return true;
        }

        /// <summary>
        /// Add new element(s) to project in workspace
        /// </summary>
        /// <param name="files">element to be added</param>
        public void AddFilesToStorage(IList<string> files)
        {
            if (files == null)
            {
                throw new ArgumentNullException("files");
            }

            IList<string> addedList = new List<string>();
            foreach (string filename in files)
            {
                // Every file is assumed to sit under the workspace root; a shorter path makes
                // Substring throw.
                var name = filename.Substring(this._workspacepathLength);

                // Only names the engine accepted go into the list, which is not used after the
                // loop.
                if (ADLEngineUI.AdlMakeElementUi(name, "")) addedList.Add(name);
            }
        }

        /// <summary>
        /// Rename an element of project in workspace
        /// </summary>
        /// <param name="oldName">old element name before rename</param>
        /// <param name="newName">new element name after rename</param>
        /// <returns>boolean if renamed or not</returns>
        public bool RenameFileInStorage(string oldName, string newName)
        {
            if (string.IsNullOrEmpty(oldName))
                throw new ArgumentException("oldName");
            if (string.IsNullOrEmpty(newName))
                throw new ArgumentException("newName");

            bool isRenamed = false;
            // Both names are trimmed before the move so the dictionary keys match the relative
            // form used by GetFileStatus.
            string oldFilename = oldName.Substring(this._workspacepathLength);
            string newFilename = newName.Substring(this._workspacepathLength);

            // The move receives the full paths; an empty or null result means it did not happen
            // and the dictionary is left alone.
            if (!string.IsNullOrEmpty(ADLEngineUI.AdlMoveUi(oldName, newName)))
            {
                if (this._dico != null)
                {
                    // The engine layer has usually entered the element under its new name
                    // already; the old entry is carried over only where it has not.
                    if (AdlAdeleServices.Instance.AdlDico.ContainsKey(oldFilename) && !AdlAdeleServices.Instance.AdlDico.ContainsKey(newFilename))
                        AdlAdeleServices.Instance.AdlDico.Add(newFilename, AdlAdeleServices.Instance.AdlDico[oldFilename]);
                    AdlAdeleServices.Instance.AdlDico.Remove(oldFilename);
                }

                isRenamed = true;
            }

            return isRenamed;
        }

        /// <summary>
        /// Extract name for Adele from Visual name
        /// </summary>
        /// <param name="filename">visual file name</param>
        /// <returns>Adele file name</returns>
        private string GetAdeleName(string filename)
        {
            if (string.IsNullOrEmpty(filename))
                throw new ArgumentException("filename");

            // The prefix is stripped only when the name is longer than it, so short or relative
            // names pass through unchanged instead of throwing.
            if (this._workspacepathLength > 0 && this._workspacepathLength < filename.Length)
            {
                return filename.Substring(this._workspacepathLength);
            }
            else
            {
                return filename;
            }
        }

        /// <summary>
        /// Method get status of specified file
        /// </summary>
        /// <param name="fileName">Name of file to get status of</param>
        /// <returns>File status</returns>
        public SourceControlStatus GetFileStatus(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentException("fileName");

            fileName = this.GetAdeleName(fileName);

            // Names not in the dictionary report Unknown rather than failing.
            return AdlAdeleServices.Instance.AdlDico.ContainsKey(fileName)
                       ? AdlAdeleServices.Instance.AdlDico[fileName]
                       : SourceControlStatus.Unknown;
        }


        /// <summary>
        /// Check-in files to server
        /// </summary>
        /// <param name="fileName">files to be Check-in</param>
        public static void CheckInFile(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentException("fileName");

            if (!ADLEngineUI.AdlCheckInUi(fileName, ""))
            {
                return;
            }
        }

        public void RemoveFile(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentException("fileName");

            // The relative key is computed before removal so the dictionary entry can be dropped
            // once the engine confirms.
            var adeleName = fileName.Substring(this._workspacepathLength);

            // If the engine refuses, the status entry stays, keeping the dictionary in step with
            // the server.
            if (!ADLEngineUI.AdlRemoveUi(fileName)) return;

            if (AdlAdeleServices.Instance.AdlDico != null)
                AdlAdeleServices.Instance.AdlDico.Remove(adeleName);
        }
    }
}
