/*
 * Represents a named layout owned by a package, holding a tree of layout items, metadata
 * properties and a list of source layouts. Clone builds a new Layout with the same name and
 * package, copies each property into a new MetaDataProperty, and rebuilds the item tree one level
 * at a time through CloneLayoutItemsImplementation. The copy therefore gets its own item and
 * property objects, while property values are passed through as they are. Items, properties and
 * source layouts are created empty with the object and never replaced, so callers fill them in
 * place.
 */
using System.Collections.Generic;
using PelbeRex.Core.Properties;

namespace PelbeRex.Core
{
    // Layout object in package
    public sealed class Layout
    {
        // Constructor
        internal Layout(string name, Package package)
        {
            // A null, empty or whitespace-only name is rejected before any field is set; the
            // package is stored without a check.
            if (string.IsNullOrWhiteSpace(name))
            {
                CoreShared.ThrowArgumentException(Resources.CORE_LAYOUT_NAME_NOT_VALID);
            }

            this.m_Name = name;
            this.m_Package = package;
        }

        // Layout name
        public string Name
        {
            get { return this.m_Name; }
        }

        // Items in this layout
        public LayoutItemCollection Items
        {
            get { return this.m_Items; }
        }

        // Source layouts
        internal List<Layout> SourceLayouts
        {
            get { return this.m_SourceLayouts; }
        }
        
        // Layout properties
        public MetaDataPropertyCollection Properties
        {
            get { return this.m_Properties; }
        }

        // Package that this layout pertains to
        internal Package Package
        {
            get { return this.m_Package; }
        }

        // To string
        public override string ToString()
        {
            return this.Name;
        }

        // Perform a deep copy (actually, everything should be immutable so it's OK, but to be safe)
        internal Layout Clone()
        {
            return this.CloneImplementation();
        }

        // Implementation of the clone method
        private Layout CloneImplementation()
        {
            // Only properties and items are carried into the copy; its SourceLayouts list starts
            // empty.
            Layout NewLayout = new Layout(this.Name, this.Package);

            // Clone properties
            foreach (MetaDataProperty Property in this.Properties)
            {
                NewLayout.Properties.Add(new MetaDataProperty(Property.Name, Property.Value));
            }

            // Clone items
            foreach (LayoutItem Item in this.Items)
            {
                string DisplayName = null;

                // Only an explicit display name is passed on; passing null makes the LayoutItem
                // constructor derive it from the name again, so DisplayNameExplicit comes out the
                // same in the copy.
                if (Item.DisplayNameExplicit == true)
                {
                    DisplayName = Item.DisplayName;
                }

                // The three-argument constructor is used, so the copied item's
                // VisibleIfBuiltForPackageInPipeline is false.
                LayoutItem NewItem =
                    new LayoutItem(Item.Name, DisplayName, Item.IsGroup);

                foreach (MetaDataProperty Property in Item.Properties)
                {
                    NewItem.Properties.Add(new MetaDataProperty(
                        Property.Name, Property.Value));
                }

                // Children are copied only for groups, and they are filled in before the new item
                // is added to its parent.
                if (NewItem.IsGroup == true)
                {
                    CloneLayoutItemsImplementation(Item, NewItem);
                }

                // The collection is keyed by item name, so adding a duplicate name would throw;
                // names taken from an existing keyed collection are already unique.
                NewLayout.Items.Add(NewItem);
            }

            return NewLayout;
        }

        // Clone layout items
        private static void CloneLayoutItemsImplementation(LayoutItem ItemIn,
            LayoutItem ItemOut)
        {
            // Clone items
            foreach (LayoutItem Item in ItemIn.Items)
            {
                string DisplayName = null;

                if (Item.DisplayNameExplicit == true)
                {
                    DisplayName = Item.DisplayName;
                }

                LayoutItem NewItem =
                    new LayoutItem(Item.Name, DisplayName, Item.IsGroup);

                foreach (MetaDataProperty Property in Item.Properties)
                {
                    NewItem.Properties.Add(new MetaDataProperty(
                        Property.Name, Property.Value));
                }

                if (NewItem.IsGroup == true)
                {
                    // The recursion goes one level deeper for each nested group, so its depth
                    // equals the depth of the item tree.
                    CloneLayoutItemsImplementation(Item, NewItem);
                }

                ItemOut.Items.Add(NewItem);
            }
        }

        // Member variables
        private readonly string m_Name;
        private readonly LayoutItemCollection m_Items = new LayoutItemCollection();
        /// <summary>
        /// Filled by other code in the core; Clone does not copy it.
        /// </summary>
        private readonly List<Layout> m_SourceLayouts = new List<Layout>();
        private readonly MetaDataPropertyCollection m_Properties = new MetaDataPropertyCollection();
        private readonly Package m_Package;
    }
}
