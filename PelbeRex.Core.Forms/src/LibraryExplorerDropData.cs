using System;
using System.Collections.Generic;

namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// What the library explorer puts on the clipboard when items are copied: the library file
    /// they are in, their kind and their ids.
    /// </summary>
    [Serializable]
    internal class LibraryExplorerDropData
    {
        private readonly List<int> m_Ids = new List<int>();

        /// <summary>
        /// Gets or sets the file of the library that holds the items.
        /// </summary>
        public string LibraryFileName { get; set; }

        /// <summary>
        /// Gets or sets the kind of the items (folders, projects or scenarios).
        /// </summary>
        public LibraryTreeNodeType NodeType { get; set; }

        /// <summary>
        /// Gets the ids of the items.
        /// </summary>
        public List<int> Ids
        {
            get { return m_Ids; }
        }
    }
}
