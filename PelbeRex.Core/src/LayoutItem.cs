/*
 * A named node in a layout tree: either a leaf or a group whose children sit in its own name-keyed
 * collection, with metadata properties attached. The constructor validates the name and chooses
 * the display name. A non-blank value given by the caller is kept and flagged as explicit;
 * otherwise the display name is derived from the name. The name, group flag and visibility flag
 * are fixed at construction, while DisplayName can still be reassigned.
 */
using System;
using PelbeRex.Core.Properties;

namespace PelbeRex.Core
{
    // Item in a layout
    public sealed class LayoutItem
    {
        // Constructor
        public LayoutItem(string name, string displayName, bool isGroup)
            : this(name, displayName, isGroup, false)
        {
        }

        // Constructor
        public LayoutItem(string name, string displayName, bool isGroup,
            bool visibleIfBuiltForPackageInPipeline)
        {
            // Null, empty or whitespace-only names throw, so every item has a usable collection
            // key.
            if (string.IsNullOrWhiteSpace(name))
            {
                CoreShared.ThrowArgumentException(Resources.CORE_LAYOUT_ITEM_NAME_NOT_VALID);
            }

            this.m_Name = name;
            this.m_IsGroup = isGroup;

            // A whitespace-only display name counts as absent and falls through to the derived
            // name.
            if (!string.IsNullOrWhiteSpace(displayName))
            {
                this.DisplayName = displayName;
                this.m_DisplayNameExplicit = true;
            }
            else
            {
                this.DisplayName = name;

                if (this.DisplayName.Contains("_") == true)
                {
                    // Only the second piece after splitting on underscores is kept: "ns_Item"
                    // gives "Item", "a_b_c" gives "b", and "x_" gives an empty string.
                    this.DisplayName = this.DisplayName.Split('_')[1];
                }

                // Layout cloning reads this flag to decide whether to pass the display name on or
                // let it be derived again.
                this.m_DisplayNameExplicit = false;
            }
            this.m_VisibleIfBuiltForPackageInPipeline = visibleIfBuiltForPackageInPipeline;
        }

        // Name
        public string Name
        {
            get { return this.m_Name; }
        }

        // Display name
        public string DisplayName
        {
            get { return this.m_DisplayName; }
            // Assigning here does not change DisplayNameExplicit.
            set { this.m_DisplayName = value; }
        }

        // Return true if display name was explicitly set
        internal bool DisplayNameExplicit
        {
            get { return this.m_DisplayNameExplicit; }
        }

        // Is item a group?
        public bool IsGroup
        {
            get { return this.m_IsGroup; }
        }

        // Is item visible if built for package in pipeline?
        public bool VisibleIfBuiltForPackageInPipeline
        {
            get { return this.m_VisibleIfBuiltForPackageInPipeline; }
        }

        // Child items
        public LayoutItemCollection Items
        {
            get { return this.m_Items; }
        }

        // Layout item properties
        public MetaDataPropertyCollection Properties
        {
            get { return this.m_Properties; }
        }

        // To string
        public override string ToString()
        {
            return this.Name;
        }

        // Member variables
        private readonly string m_Name;
        private string m_DisplayName;
        private readonly bool m_DisplayNameExplicit;
        private readonly bool m_IsGroup;
        private readonly bool m_VisibleIfBuiltForPackageInPipeline;
        private readonly LayoutItemCollection m_Items = new LayoutItemCollection();
        private readonly MetaDataPropertyCollection m_Properties = new MetaDataPropertyCollection();
    }
}
