using System;
using System.Collections.Generic;
using System.Text;

namespace PelbeRex.Core
{
    // LayoutItem collection
    public sealed class LayoutItemCollection : System.Collections.ObjectModel.KeyedCollection<string, LayoutItem>
    {
        // Internal constructor
        internal LayoutItemCollection()
        {
        }

        // Internal set library metadata
        internal Package LibraryPackage
        {
            // Setting a package turns on the namespace fallback in the lookups below. Null turns
            // it off.
            set { this.m_LibraryPackage = value; }
        }

        // Extract layout item name and return it
        protected override string GetKeyForItem(LayoutItem item)
        {
            return item.Name;
        }

        // Overload to include SearchPrimary input as access modifier
        public LayoutItem GetItem(string name)
        {
            return GetItem(name, true);
        }

        // Return layout item whose name equals the specified value (case-sensitive look-up)
        // Will search primary layout (with namespace prefix) if item not found in supplied layout 
        public LayoutItem GetItem(string name, bool searchPrimary)
        {
            LayoutItem Item = GetItemImplementation(name);

            // The fallback runs only after an exact miss, and only when the rewritten name differs
            // from the one given.
            if ((Item == null) && (this.m_LibraryPackage != null) && searchPrimary == true)
            {
                // Item not found, try with namespace prefix
                string NewName = LookinForPrimaryNamespaceItemName(name);

                if (NewName != name)
                {
                    Item = GetItemImplementation(NewName);
                }
            }

            return Item;
        }

        // Overload to include SearchPrimary input as access modifier
        public LayoutItem FindItem(string name)
        {
            return FindItem(name, true);
        }

        // Return first layout item whose name equals the specified value and search group children (case-sensitive look-up)
        // Will search primary layout (with namespace prefix) if item not found in supplied layout 
        public LayoutItem FindItem(string name, bool searchPrimary)
        {
            // The search covers the whole tree depth-first, but descends only into group items.
            LayoutItem Item = FindItemImplementation(name, this.Items);

            if ((Item == null) && (this.m_LibraryPackage != null) && searchPrimary == true)
            {
                // Item not found, try with namespace prefix
                string NewName = LookinForPrimaryNamespaceItemName(name);

                if (NewName != name)
                {
                    Item = FindItemImplementation(NewName, this.Items);
                }
            }
            
            return Item;
        }

        // Does the collection contain any children with visible property set to true? Searches recursively.
        public bool HasVisibleIfBuiltForPackageInPipelineItem()
        {
            return (FindItemImplementation(this.Items,
                l => l.VisibleIfBuiltForPackageInPipeline) != null);
        }

        // Return layout item with specified path, split by pipe character into tree hierarchy
        public LayoutItem GetItemByPath(string name)
        {
            return GetItemByPath(name, true);
        }

        // Return layout item with specified path, split by pipe character into tree hierarchy
        // Will search primary layout (with namespace prefix) if item not found in supplied layout 
        public LayoutItem GetItemByPath(string name, bool searchPrimary)
        {
            // A name without a pipe is looked up among top-level items only, not in nested
            // children.
            if (name.Contains("|") == true)
            {
                LayoutItem Item = GetItemByPathImplementation(name, null, this.Items);

                if ((Item == null) && (this.m_LibraryPackage != null) && searchPrimary == true)
                {
                    // Item not found, try with namespace prefix
                    string NewName = LookinForPrimaryNamespacePath(name);

                    if (NewName != name)
                    {
                        Item = GetItemByPathImplementation(NewName, null, this.Items);
                    }
                }

                return Item;
            }
            else
            {
                return GetItem(name, searchPrimary);
            }
        }

        // Return position of item with specified name
        public int GetItemPosition(string name)
        {
            return GetItemPositionImplementation(name);
        }

        // Given a layout item name with our without the namespace prefix, looks in the primary
        // layout for the same name but with the namespace prefix and then returns the new name
        private string LookinForPrimaryNamespaceItemName(string oldName)
        {
            if (oldName.Contains("_") == true)
            {
                // Everything before the first underscore is replaced by the package namespace, and
                // anything after a second underscore is dropped. For example, "old_Name" becomes
                // Namespace + "Name". Names without an underscore come back unchanged, so no retry
                // happens for them.
                string newName = oldName.Split('_')[1];
                return this.m_LibraryPackage.Namespace + newName;
            }
            else
            {
                return oldName;
            }
        }

        // Given a layout item path with our without the namespace prefix, look in the primary
        // layout for the same name but with the namespace prefix and then returns the resulting path
        private string LookinForPrimaryNamespacePath(string oldPath)
        {
            StringBuilder sb = new StringBuilder();
            string[] tokens = oldPath.Split('|');

            foreach (string s in tokens)
            {
                // Each path segment is rewritten on its own. For example, "a_X|b_Y" becomes
                // Namespace+"X|"+Namespace+"Y".
                sb.Append(LookinForPrimaryNamespaceItemName(s) + "|");
            }

            return sb.ToString().TrimEnd('|');
        }

        // Return position of item with specified path
        private int GetItemPositionImplementation(string name)
        {
            int index = 0;

            foreach (LayoutItem Item in this.Items)
            {
                if (Item.Name == name)
                {
                    return index;
                }

                index++;
            }

            // A missing name throws. The return below exists only to satisfy the compiler.
            CoreShared.ThrowArgumentException("An item with the specified name was not found: {0}", name);
            return 0;
        }

        // Return layout item whose name equals the specified value and search group children (case-sensitive look-up)
        private LayoutItem GetItemImplementation(string name)
        {
            if (this.Contains(name))
            {
                return this[name];
            }

            return null;
        }

        // Return layout item with specified path, split by pipe character into tree hierarchy
        private static LayoutItem GetItemByPathImplementation(string name,
            string currentPathToSearch, IList<LayoutItem> Children)
        {
            // A path match descends into every item's children whether or not it is a group,
            // unlike FindItemImplementation.
            foreach (LayoutItem Item in Children)
            {
                string Path = Item.Name;

                if (currentPathToSearch != null)
                {
                    Path = currentPathToSearch + "|" + Path;
                }

                if (Path == name)
                {
                    return Item;
                }

                LayoutItem ChildItem = GetItemByPathImplementation(name, Path, Item.Items);

                if (ChildItem != null)
                {
                    return ChildItem;
                }
            }

            return null;
        }

        // Return layout item whose name equals the specified value and search group children (case-sensitive look-up)
        private static LayoutItem FindItemImplementation(string name,
            IList<LayoutItem> Children)
        {
            return FindItemImplementation(Children, l => (l.Name.Equals(name)));
        }

        // Find the first instance of an item matching the specified predicate, searching group children.
        private static LayoutItem FindItemImplementation(IList<LayoutItem> Children, Predicate<LayoutItem> pred)
        {
            foreach (LayoutItem Item in Children)
            {
                if (pred(Item) == true)
                {
                    return Item;
                }

                // The search is pre-order: a parent is tested before its children, and the first
                // match wins.
                if (Item.IsGroup == true)
                {
                    LayoutItem ChildItem = FindItemImplementation(Item.Items, pred);

                    if (ChildItem != null)
                    {
                        return ChildItem;
                    }
                }
            }

            return null;
        }

        // Member variables
        internal Package m_LibraryPackage;
    }
}
