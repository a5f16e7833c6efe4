using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;

namespace Settings
{
    /// <summary>
    /// The per-user list of recently opened library files, most recent first.
    /// </summary>
    internal sealed class RecentLibraries : ApplicationSettingsBase, IEnumerable<string>
    {
        [UserScopedSetting]
        public StringCollection Files
        {
            get { return (StringCollection)this["Files"]; }
            set { this["Files"] = value; }
        }

        private StringCollection GetFiles()
        {
            if (Files == null)
            {
                Files = new StringCollection();
            }

            return Files;
        }

        /// <summary>
        /// Puts a library file at the top of the list.
        /// </summary>
        public void AddFile(string fileName)
        {
            RemoveFile(fileName);
            GetFiles().Insert(0, fileName);
        }

        /// <summary>
        /// Removes a library file from the list.
        /// </summary>
        public void RemoveFile(string fileName)
        {
            StringCollection files = GetFiles();

            for (int i = files.Count - 1; i >= 0; i--)
            {
                if (string.Equals(files[i], fileName, StringComparison.OrdinalIgnoreCase))
                {
                    files.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// The number of library files in the list.
        /// </summary>
        public int GetFileCount()
        {
            return GetFiles().Count;
        }

        /// <summary>
        /// Saves the list.
        /// </summary>
        public void SaveList()
        {
            Save();
        }

        public IEnumerator<string> GetEnumerator()
        {
            foreach (string fileName in GetFiles())
            {
                yield return fileName;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
