using System;

namespace PelbeRex.Core
{
    /// <summary>
    /// Class that describes chart variables including how that data is retrieved and presented.
    /// </summary>
    class ChartVariable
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
        /// Filter columns.
        /// </summary>
        public string FilterColumns;

        /// <summary>
        /// Whether to skip timestep zero.
        /// </summary>
        public bool SkipTimestepZero;

        /// <summary>
        /// Source column for variable name mapping.
        /// </summary>
        public string VariableSourceColumnName;

        /// <summary>
        /// Value required in the variable source column for this variable to be included.
        /// </summary>
        public int? VariableSourceValue;

        /// <summary>
        /// Subset filter expression.
        /// </summary>
        public string SubsetFilter;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="item">LayoutItem obtained from chart collection in layout descriptor.</param>
        /// <param name="parent">Optional parent LayoutItem obtained from chart collection in layout descriptor.</param>
        /// <param name="variableSourceColumnName">Source column for variable name mapping.</param>
        /// <param name="variableSourceValue">Value required in the variable source column for the variable to be included.</param>
        /// <param name="library">Library associated with this chart.</param>
        public ChartVariable(LayoutItem item, LayoutItem parent, string variableSourceColumnName, int? variableSourceValue, Library library)
        {
            // The display name is worked out before the shared setter runs, since only this
            // constructor has a parent item.
            string displayName = GetDisplayName(item, parent);
           
            this.SetChartVariableValues(item.Name, displayName, item, variableSourceColumnName, variableSourceValue, library);
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Name to use for the variable.</param>
        /// <param name="displayName">Display name to use for the variable.</param>
        /// <param name="item">LayoutItem obtained from chart collection in layout descriptor.</param>
        /// <param name="variableSourceColumnName">Source column for variable name mapping.</param>
        /// <param name="variableSourceValue">Value required in the variable source column for the variable to be included.</param>
        /// <param name="library">Library associated with this chart.</param>        
        public ChartVariable(string name, string displayName, LayoutItem item, string variableSourceColumnName, int? variableSourceValue, Library library)
        {
            this.SetChartVariableValues(name, displayName, item, variableSourceColumnName, variableSourceValue, library);
        }

        /// <summary>
        /// Method to determine if a column is one of the valid filter columns.
        /// </summary>
        /// <param name="columnName">Column name to test</param>
        /// <returns></returns>
        public bool IsValidFilterColumn(string columnName)
        {           
            if (this.FilterColumns == null)
            {
                return false;
            }

            // Filter columns are a pipe-separated list compared without regard to case; for
            // example, "Stratum|Age" matches "age".
            string[] columns = this.FilterColumns.Split(new char[] { '|' });

            foreach (string testColumn in columns)
            {
                if (string.Compare(testColumn, columnName, true) == 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Method to set the chart variable values.
        /// </summary>
        /// <param name="name">Name to use for the variable.</param>
        /// <param name="displayName">Display name to use for the variable.</param>
        /// <param name="item">LayoutItem obtained from chart collection in layout descriptor.</param>
        /// <param name="variableSourceColumnName">Source column for variable name mapping.</param>
        /// <param name="variableSourceValue">Value required in the variable source column for the variable to be included.</param>
        /// <param name="library">Library associated with this chart.</param>
        private void SetChartVariableValues(string name, string displayName, LayoutItem item, string variableSourceColumnName, int? variableSourceValue, Library library)
        {
            this.Name = name;
            this.DisplayName = displayName;
            this.DataSheetName = CoreShared.GetRequiredProperty(item, "dataSheet");
            this.ColumnName = CoreShared.GetRequiredProperty(item, "column");
            this.SkipTimestepZero = CoreShared.GetOptionalProperty(item, "skipTimestepZero", false);
            this.FilterColumns = CoreShared.GetOptionalProperty(item, "filter", null);
            this.VariableSourceColumnName = variableSourceColumnName;
            this.VariableSourceValue = variableSourceValue;
            this.SubsetFilter = CoreShared.GetOptionalProperty(item, "subsetFilter", null);
            
            // Validation is the last step because it reads both FilterColumns and DataSheetName
            // set above.
            this.ValidateFilterColumns(library);
        }

        /// <summary>
        /// Method to get the display name.
        /// </summary>
        /// <param name="item">Layout item.</param>
        /// <param name="parent">Parent layout item.</param>
        /// <returns></returns>
        private static string GetDisplayName(LayoutItem item, LayoutItem parent)
        {
            string customTitle = CoreShared.GetOptionalProperty(item, "customTitle", null);
            bool prefixFolderName = CoreShared.GetOptionalProperty(item, "prefixFolderName", true);

            // A non-blank custom title wins outright and is never prefixed with the parent's name.
            if (!string.IsNullOrWhiteSpace(customTitle))
            {
                return customTitle;
            }

            string displayName = item.DisplayName;

            // If so requested, prepend the parent's display name

            if (prefixFolderName && parent != null)
            {
                // For example, parent "Area" and item "Total" give "Area Total"; prefixing is on
                // by default.
                displayName = $"{parent.DisplayName} {displayName}";
            }

            return displayName;
        }

        /// <summary>
        /// Method to validate filter columns.
        /// </summary>
        /// <param name="library">The library containing daasheet metadata.</param>
        private void ValidateFilterColumns(Library library)
        {
            // Return right away if no filter columns

            if (this.FilterColumns == null)
            {
                return;
            }

            // Validation runs after DataSheetName is assigned, since the metadata is looked up by
            // that name.
            DataSheetMetaData m = library.GetDataSheetMetaData(this.DataSheetName);

            string[] cs = this.FilterColumns.Split(new char[] { '|' });

            foreach (string c in cs)
            {
                // An empty entry comes from a leading, trailing or doubled pipe, as in "A||B", and
                // is rejected.
                if (string.IsNullOrEmpty(c))
                {
                    CoreShared.ThrowInvalidOperationException
                        ("The chart filter is not in the correct format for variable: '{0}", this.Name);
                }

                // Each filter column must exist in the variable's datasheet metadata, so a bad
                // layout fails when the variable is built rather than when the chart is drawn.
                if (!m.DataSheetColumnMetaData.Contains(c))
                {
                    CoreShared.ThrowInvalidOperationException
                        ("The chart filter column does not belong to the variable datasheet: {0}.{1}", this.DataSheetName, c);
                }
            }
        }
    }
}
