namespace PelbeRex.Core
{
    /// <summary>
    /// Class that describes map and image variables including where their files are found.
    /// </summary>
    class FileVizVariable
    {
        /// <summary>
        /// Static name.
        /// </summary>
        public string Name;

        /// <summary>
        /// Display name.
        /// </summary>
        public string DisplayName;

        /// <summary>
        /// Datasheet name.
        /// </summary>
        public string DataSheetName;

        /// <summary>
        /// Column name.
        /// </summary>
        public string ColumnName;

        /// <summary>
        /// Filter column.
        /// </summary>
        public string FilterColumn;

        /// <summary>
        /// Color map source.
        /// </summary>
        public string ColorMapSource;

        /// <summary>
        /// Item ID of a filtered variable; 0 for a plain variable.
        /// </summary>
        public int ItemId;

        /// <summary>
        /// Datasheet the item ID belongs to; null for a plain variable.
        /// </summary>
        public string ItemSource;

        /// <summary>
        /// Extended identifier.
        /// </summary>
        public string ExtendedIdentifier;

        /// <summary>
        /// Title override.
        /// </summary>
        public string TitleOverride;

        /// <summary>
        /// Subset filter expression.
        /// </summary>
        public string SubsetFilter;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="item">LayoutItem obtained from the map or image layout.</param>
        /// <param name="library">Library associated with this variable.</param>
        public FileVizVariable(LayoutItem item, Library library)
        {
            this.SetFileVizVariableValues(item.Name, item.DisplayName, 0, null, item);
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Name to use for the variable.</param>
        /// <param name="displayName">Display name to use for the variable.</param>
        /// <param name="itemId">Item ID of the variable.</param>
        /// <param name="itemSource">Datasheet the item ID belongs to.</param>
        /// <param name="item">LayoutItem obtained from the map or image layout.</param>
        /// <param name="library">Library associated with this variable.</param>
        public FileVizVariable(string name, string displayName, int itemId, string itemSource, LayoutItem item, Library library)
        {
            this.SetFileVizVariableValues(name, displayName, itemId, itemSource, item);
        }

        private void SetFileVizVariableValues(string name, string displayName, int itemId, string itemSource, LayoutItem item)
        {
            this.Name = name;
            this.DisplayName = displayName;
            this.ItemId = itemId;
            this.ItemSource = itemSource;
            this.DataSheetName = CoreShared.GetRequiredProperty(item, "dataSheet");
            this.ColumnName = CoreShared.GetRequiredProperty(item, "column");
            this.FilterColumn = CoreShared.GetOptionalProperty(item, "filter", null);
            this.ColorMapSource = CoreShared.GetOptionalProperty(item, "colorMapSource", null);
            this.ExtendedIdentifier = CoreShared.GetOptionalProperty(item, "extendedIdentifier", null);
            this.SubsetFilter = CoreShared.GetOptionalProperty(item, "subsetFilter", null);

            // A variable expanded from a filter row carries the row's name, so the item's title
            // override is not used for it.
            if (name == item.Name)
            {
                this.TitleOverride = CoreShared.GetOptionalProperty(item, "titleOverride", null);
            }
        }
    }
}
