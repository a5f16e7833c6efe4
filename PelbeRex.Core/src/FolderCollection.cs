/*
 * Keeps folders keyed by their Id and ordered by name with a current-culture comparer, and
 * produces folder names that don't collide with existing ones. Both lookups scan Items in order.
 * They treat deleted folders, and child folders when skipChildren is set, as absent.
 * GetNextFolderName relies on them to add " - Copy" when the original folder is still present,
 * then to add a numbered suffix until no live folder has that exact name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace PelbeRex.Core
{
    public sealed class FolderCollection : PelbeRexKeyedCollection<int, Folder>
    {
        private readonly FolderNameComparer nameComparer = new FolderNameComparer();

        internal FolderCollection()
        {
            IsSorted = true;
        }

        protected override int GetKeyForItem(Folder item)
        {
            return item.Id;
        }

        protected override IComparer<Folder> ItemComparer()
        {
            return nameComparer;
        }

        /// <summary>
        /// Linear scan rather than a keyed lookup, so the deleted and child filters apply; returns
        /// null when nothing matches.
        /// </summary>
        private Folder GetFolderById(int id, bool skipChildren)
        {
            foreach (var folder in Items)
            {
                if (folder.IsDeleted)
                {
                    continue;
                }

                if (skipChildren && folder.IsChild)
                {
                    continue;
                }

                if (folder.Id == id)
                {
                    return folder;
                }
            }

            return null;
        }

        internal Folder GetFolder(string name, bool skipChildren)
        {
            foreach (var folder in Items)
            {
                if (folder.IsDeleted)
                {
                    continue;
                }

                if (skipChildren && folder.IsChild)
                {
                    continue;
                }

                // Exact ordinal match, returning the first live folder in Items order.
                if (string.Compare(folder.Name, name, StringComparison.Ordinal) == 0)
                {
                    return folder;
                }
            }

            return null;
        }

        internal string GetNextFolderName(string proposedName, bool skipChildren, bool isCopy, int? originalId)
        {
            string proposedNewName = proposedName;

            if (isCopy)
            {
                // originalId must have a value whenever isCopy is true, because .Value throws on
                // null.
                if (GetFolderById(originalId.Value, skipChildren) != null)
                {
                    proposedNewName = proposedName + " - Copy";
                }
            }

            int i = 1;
            string newName = proposedNewName;

            // Example: if "Report" and "Report (2)" both exist, the loop yields "Report (3)".
            // Numbering starts at 2 because i is incremented before the first format.
            while (GetFolder(newName, skipChildren) is object)
            {
                i += 1;
                newName = string.Format(CultureInfo.InvariantCulture, "{0} ({1})", proposedNewName, i);
            }

            return newName;
        }

        private class FolderNameComparer : IComparer<Folder>
        {
            public int Compare(Folder x, Folder y)
            {
                return string.Compare(x.Name, y.Name, StringComparison.CurrentCulture);
            }
        }
    }
}
