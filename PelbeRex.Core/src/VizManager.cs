using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;

namespace PelbeRex.Core
{
    // This internal class provides management functions for visualizations (charts, maps, and images),
    // including creating and deleting charts, maps, and images, as well as retrieving chart, map, and image
    // variables and criteria.

    internal class VizManager
    {
        /// <summary>
        /// Checks for a duplicate name, ignoring case, across all rows of the sheet's Name column.
        /// A null value matches only rows whose name converts to null.
        /// </summary>
        private bool ValueExists(string value, string dataSheetName, Project project, DataStore store)
        {
            DataSheet sheet = project.GetDataSheet(dataSheetName);

            foreach (DataRow row in sheet.GetData(store).Rows)
            {
                string s = Convert.ToString(row["Name"]);

                if (string.Compare(s, value, true) == 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Creates a new chart record.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="name">The name of the new visualization.</param>
        /// <param name="id">The ID of the new visualization.</param>
        /// <param name="store">The data store.</param>
        /// <exception cref="Exception">
        /// - Thrown if the chart layout is not found.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// - Thrown if the chart layout options contain an invalid option to turn off replacing NoData with 0.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// - Thrown if the chart layout options are not in the correct format.
        /// </exception>
        private void CreateNewChartRecord(Project project, string name, int id, DataStore store)
        {
            Layout chartVariableLayout = CoreShared.GetChartVariableLayout(project, store);

            if (chartVariableLayout == null)
            {
                throw new Exception(Core.Properties.Resources.CORE_ERROR_NO_CHART_LAYOUT);
            }

            CreateNewChartRecord(name, project, id, chartVariableLayout);
        }

        /// <summary>
        /// Creates a new chart record.
        /// </summary>
        /// <param name="chartName">The name of the new visualization.</param>
        /// <param name="p">The project.</param>
        /// <param name="chartId">The ID of the new visualization.</param>
        /// <exception cref="Exception">
        /// - Thrown if the chart layout is not found.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// - Thrown if the chart layout options contain an invalid option to turn off replacing NoData with 0.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// - Thrown if the chart layout options are not in the correct format.
        /// </exception>
        internal void CreateNewChartRecord(string chartName, Project p, int chartId)
        {
            Library lib = p.Library;
            Layout layout = null;

            // The store is only needed to read the layout, so it is disposed before the row is
            // created.
            using (DataStore store = lib.CreateDataStore())
            {
                layout = CoreShared.GetChartVariableLayout(p, store);

                if (layout == null)
                {
                    throw new Exception(Core.Properties.Resources.CORE_ERROR_NO_CHART_LAYOUT);
                }
            }

            CreateNewChartRecord(chartName, p, chartId, layout);
        }
        
        /// <summary>
        /// Adds a chart row to the project's in-memory core_Chart table with default display
        /// settings. It does not check the name or id; the public callers are responsible for that.
        /// </summary>
        private static void CreateNewChartRecord(string chartName, Project p, int chartId, Layout layout)
        {
            Library lib = p.Library;
            DataSheet chartDataSheet = p.GetDataSheet("core_Chart");
            DataTable chartTable = chartDataSheet.GetData();
            DataRow row = chartTable.NewRow();
            Dictionary<string, string> options = GetLayoutOptions(layout);
            bool isDateTimeLibrary = CoreShared.IsDateTimeBasedLibrary(lib);
            
            // Blank values are charted as zero unless the layout options say "False". Only the
            // exact strings "True" and "False" are accepted, and the match is case-sensitive.
            bool noDataAsZero = true;

            if (options.ContainsKey("noDataAsZero"))
            {
                string noDataAsZeroOption = options["noDataAsZero"];

                if (noDataAsZeroOption == "True")
                {
                    noDataAsZero = true;
                }
                else if (noDataAsZeroOption == "False")
                {
                    noDataAsZero = false;
                }
                else
                {
                    CoreShared.ThrowArgumentException("The 'noDataAsZero' attribute value is not valid: {0}", noDataAsZeroOption);
                }
            }

            row["ChartId"] = chartId;
            row["Name"] = chartName;
            row["ChartType"] = Convert.ToInt32(ChartType.Line, CultureInfo.InvariantCulture);
            row["IterationType"] = Convert.ToInt32(IterationType.MeanValue, CultureInfo.InvariantCulture);
            row["ErrorBarType"] = Convert.ToInt32(ErrorBarType.None, CultureInfo.InvariantCulture);
            row["ChartShowLegend"] = Booleans.BoolToInt(true);
            row["ChartLegendShowScenarioName"] = Booleans.BoolToInt(true);
            row["ChartLegendShowScenarioId"] = Booleans.BoolToInt(true);
            row["ChartLegendShowStageName"] = Booleans.BoolToInt(false);
            row["ChartLegendShowTimestamp"] = Booleans.BoolToInt(true);
            row["PanelShowToolTips"] = Booleans.BoolToInt(true);
            row["PanelShowTitles"] = Booleans.BoolToInt(true);
            row["PanelFixedYAxisIntervals"] = Booleans.BoolToInt(true);
            row["PanelNoDataAsZero"] = Booleans.BoolToInt(noDataAsZero);
            row["PanelLineThickness"] = 2;
            row["PanelYAxisNumberStyle"] = Convert.ToInt32(ChartNumberStyle.Number, CultureInfo.InvariantCulture);
            row["PanelYAxisDecimalPlaces"] = 2;
            row["PanelYAxisShowThousandsSep"] = Booleans.BoolToInt(true);

            // Date-time libraries show the X axis as dates, and other libraries show plain
            // numbers.
            if (isDateTimeLibrary)
            {
                row["PanelXAxisNumberStyle"] = Convert.ToInt32(ChartNumberStyle.DateTime_yyyy_MM_dd, CultureInfo.InvariantCulture);
            }
            else
            {
                row["PanelXAxisNumberStyle"] = Convert.ToInt32(ChartNumberStyle.Number, CultureInfo.InvariantCulture);
            }

            row["PanelXAxisDecimalPlaces"] = 0;
            row["PanelXAxisShowThousandsSep"] = Booleans.BoolToInt(false);

            // The change record marks the sheet as modified so the new row is saved with the
            // project.
            chartTable.Rows.Add(row);
            chartDataSheet.Changes.Add(new ChangeRecord(chartDataSheet, "New"));
        }

        /// <summary>
        /// Walks the layout tree depth first, so variables appear in layout order. A leaf with
        /// "variableSourceColumn" expands into one variable per identifier row. Any other leaf
        /// becomes one variable, tagged with its enclosing group; top-level leaves get a null
        /// group.
        /// </summary>
        private static void GetChartVariables(
            List<ChartVariable> v, LayoutItemCollection items, LayoutItem group, Project project, DataStore store)
        {
            foreach (LayoutItem item in items)
            {
                if (item.IsGroup)
                {
                    GetChartVariables(v, item.Items, item, project, store);
                }
                else if (item.Properties.Contains("variableSourceColumn"))
                {
                    string sheetColName = item.Properties["variableSourceColumn"].Value;
                    ExpandChartVariableGroup(item, v, sheetColName, project, store);
                }
                else
                {
                    ChartVariable cVar = new ChartVariable(item, group, null, null, project.Library);
                    v.Add(cVar);
                }
            }
        }

        /// <summary>
        /// Creates one variable per row of the datasheet named by the column's Formula1, sorted by
        /// display member. Each name is the item name plus the row id, for example item "Cover"
        /// with id 12 gives "Cover-12".
        /// </summary>
        private static void ExpandChartVariableGroup(
            LayoutItem item, List<ChartVariable> v, string sheetColName, Project project, DataStore store)
        {
            string dataSheetName = CoreShared.GetRequiredProperty(item, "dataSheet");
            DataSheetColumnMetaData columnData = project.Library.GetColumnMetaData(dataSheetName, sheetColName);

            if (columnData == null)
            {
                CoreShared.ThrowInvalidOperationException("The chart filter column '{0}' does not belong to datasheet '{1}'.", sheetColName, dataSheetName);
            }

            DataSheet identifierSheet = project.GetDataSheet(columnData.Formula1);

            if (identifierSheet == null)
            {
                CoreShared.ThrowInvalidOperationException(
                    "The datasheet specified the chart filter column was not found: {0}", columnData.Formula1);
            }

            if (!identifierSheet.CanValidate)
            {
                CoreShared.ThrowInvalidOperationException(
                    "The datasheet specified by the chart filter column cannot be used as a variable source: {0}", columnData.Formula1);
            }

            DataTable identifiers = identifierSheet.GetData(store);
            // Sorting on the display member fixes the order of the generated variables, and
            // CurrentRows leaves out deleted rows.
            DataView identifierView = new DataView(identifiers, null, identifierSheet.DisplayMember, DataViewRowState.CurrentRows);

            foreach (DataRowView viewRow in identifierView)
            {
                int? id = Convert.ToInt32(viewRow.Row[identifierSheet.ValueMember]);
                string name = string.Format(CultureInfo.InvariantCulture, "{0}-{1}", item.Name, id);
                string displayName = Convert.ToString(viewRow.Row[identifierSheet.DisplayMember]);
                ChartVariable cVar = new ChartVariable(name, displayName, item, sheetColName, id, project.Library);
                v.Add(cVar);
            }
        }

        /// <summary>
        /// Parses the layout "options" property, written as "key=value|key=value", into a
        /// dictionary. Keys and values are trimmed. When a key repeats, the first value wins. A
        /// segment without exactly one '=' throws, which includes an empty segment left by a
        /// trailing '|'. A layout with no options gives an empty dictionary.
        /// </summary>
        private static Dictionary<string, string> GetLayoutOptions(Layout chartLayout)
        {
            var options = new Dictionary<string, string>();

            if (chartLayout.Properties != null && chartLayout.Properties.Contains("options"))
            {
                var layoutOptions = chartLayout.Properties["options"].Value;
                string[] optionsArray = layoutOptions.Split('|');

                foreach (var option in optionsArray)
                {
                    var keyValue = option.Split('=');

                    if (keyValue.Length != 2)
                    {
                        CoreShared.ThrowArgumentException("The chart layout option is not in the correct format: {0}", option);
                    }

                    string key = keyValue[0].Trim();
                    string value = keyValue[1].Trim();

                    if (!options.ContainsKey(key))
                    {
                        options.Add(key, value);
                    }
                }
            }

            return options;
        }

        private void PopulateChartDescriptors(
            ChartVariable cVar, ChartDescriptorCollection descriptors, ChartCriteria criteria, Project project, DataStore store)
        {
            //The default chart filter expression and description.

            string filterExpressionSQL = GetChartFilter(cVar, criteria, project, store);

            //Get each column that is designated to be used for filtering plot series.
            //For each column, get the data items with which it is populated.  For each
            //data item, check to see if it is included in the series criteria.
            //Continue to recursively append data to get all possible combinations of
            //included data items.

            List<string> selectedDisaggregates = criteria.GetSelectedDisaggregates(cVar.Name);

            // With no filter columns, or no disaggregates selected for this variable, a single
            // unsplit series is produced. Its column filter is null.
            if (cVar.FilterColumns == null || selectedDisaggregates.Count == 0)
            {
                descriptors.Add(new ChartDescriptor(
                    cVar.Name,
                    cVar.DisplayName,
                    cVar.DataSheetName,
                    cVar.ColumnName,
                    null, null,
                    filterExpressionSQL,
                    cVar.SkipTimestepZero,
                    cVar.VariableSourceColumnName,
                    cVar.VariableSourceValue,
                    cVar.SubsetFilter));
            }
            else
            {
                List<List<IncludeDataItem>> filterColumns = GetChartFilterColumnData(cVar, criteria, selectedDisaggregates, project, store);

                // If no column data was found, no descriptor is added for this variable at all.
                if (filterColumns.Count > 0)
                {
                    PopulateChartDescriptor(cVar, filterExpressionSQL, descriptors, filterColumns, 0, null, null);
                }
            }
        }

        /// <summary>
        /// Recursively builds the cartesian product of the filter column values, one descriptor per
        /// combination. Two columns with 2 and 3 included items produce 6 descriptors. Each call
        /// picks one item at position and carries the expression and description accumulated so
        /// far. filterColumns must be non-empty and none of its inner lists may be null.
        /// </summary>
        private void PopulateChartDescriptor(
            ChartVariable cVar,
            string filterExpressionSQL,
            ChartDescriptorCollection descriptors,
            List<List<IncludeDataItem>> filterColumns,
            int position,
            string parentExpression,
            string parentDescription)
        {
            foreach (IncludeDataItem item in filterColumns[position])
            {
                string description = parentDescription + item.Name + ", ";
                string expression;

                // -9999 is the id used for a blank filter value; it becomes an IS NULL test rather
                // than an equality test, because blank values are stored as nulls.
                if (item.Id == CoreConstants.CHART_INCLUDE_DATA_NULL_ID)
                {
                    //Blank data showed as (Blank) in editor and NODATA in database
                    expression = parentExpression + string.Format(CultureInfo.InvariantCulture, "([{0}] IS NULL) AND ", item.Column);
                }
                else
                {
                    expression = parentExpression + string.Format(CultureInfo.InvariantCulture, "([{0}]={1}) AND ", item.Column, item.Id);
                }

                // The last column completes a combination. Every earlier level recurses into the
                // next column.
                if (position == filterColumns.Count - 1)
                {
                    // Each level appends " AND " (5 characters), so the last one is trimmed here.
                    // For example "([A]=1) AND ([B] IS NULL) AND " becomes "([A]=1) AND ([B] IS
                    // NULL)".
                    string finalExpression = expression.Substring(0, expression.Length - 5);
                    // The ", " separator is 2 characters. For example "North, Blank, " becomes
                    // "North, Blank".
                    string finalDescription = description.Substring(0, description.Length - 2);

                    descriptors.Add(
                        new ChartDescriptor(cVar.Name, cVar.DisplayName, cVar.DataSheetName, cVar.ColumnName, finalDescription, finalExpression, 
                        filterExpressionSQL, cVar.SkipTimestepZero, cVar.VariableSourceColumnName, cVar.VariableSourceValue, cVar.SubsetFilter));
                }
                else
                {
                    PopulateChartDescriptor(
                        cVar, filterExpressionSQL, descriptors, filterColumns, position + 1, expression, description);
                }
            }
        }

        private List<List<IncludeDataItem>> GetChartFilterColumnData(
            ChartVariable cVar, ChartCriteria crit, List<string> columnNames, Project project, DataStore store)
        {
            var filterColumnData = new List<List<IncludeDataItem>>();

            // Sorts the caller's list in place, so the series combinations come out in a stable
            // column order. The caller's list is changed.
            columnNames.Sort();

            foreach (string columnName in columnNames)
            {
                List<IncludeDataItem> columnData = GetIncludeColumnData(cVar, columnName, crit, project, store);

                // GetIncludeColumnData never returns null as shown, so every listed column adds an
                // entry.
                if (columnData != null)
                {
                    filterColumnData.Add(columnData);
                }
            }

            return filterColumnData;
        }

        // Gets an ordered list of include values to be used in generating chart series descriptors.  Returns all possible 
        // values that exist in the database if no values are selected in the include.

        private List<IncludeDataItem> GetIncludeColumnData(
            ChartVariable cVar, string columnName, ChartCriteria criteria, Project project, DataStore store)
        {
            List<IncludeDataItem> includeItems = new List<IncludeDataItem>();
            DataSheetColumnMetaData meta = project.Library.GetColumnMetaData(cVar.DataSheetName, columnName);
            ValidationTable validationTable = GetChartFilterValidationTable(cVar.DataSheetName, columnName, project, store);
            bool isBlankPresent = false;

            foreach (DataRowView row in validationTable.SortedView)
            {
                int id = Convert.ToInt32(row[validationTable.ValueMember], CultureInfo.InvariantCulture);
                string name = Convert.ToString(row[validationTable.DisplayMember], CultureInfo.InvariantCulture);

                if (criteria.IsIncludeDataItemSelected(cVar.Name, columnName, id, validationTable.DataSource.TableName))
                {
                    includeItems.Add(new IncludeDataItem(id, name, columnName));

                    //If the blank id already exists in the list, don't insert it.  This handles the situation when there are two identical
                    //display values with one being -9999 and one not.

                    isBlankPresent |= id == CoreConstants.CHART_INCLUDE_DATA_NULL_ID;
                }
            }

            //If we allow nulls, include an option for blanks, but only if the blank option wasn't already added in the above code.

            if (!isBlankPresent && meta.AllowDBNull && criteria.IsIncludeDataItemSelected(cVar.Name, columnName, CoreConstants.CHART_INCLUDE_DATA_NULL_ID, validationTable.DataSource.TableName))
            {
                includeItems.Add(new IncludeDataItem(CoreConstants.CHART_INCLUDE_DATA_NULL_ID, "(Blank)", columnName));
            }

            //If we didn't select any items, select all items.  This handles case where the filter choice wasn't saved correctly or if a new ID
            //was added to the validation table after the chart criteria was last saved.  In this case a new ID association to a chart would 
            //be null, and mean we would want to include all series for a chart.

            if (includeItems.Count == 0)
            {
                // Resets the flag so the blank check below reflects only the full list built in
                // this branch.
                isBlankPresent = false;

                foreach (DataRowView row in validationTable.SortedView)
                {
                    int id = Convert.ToInt32(row[validationTable.ValueMember], CultureInfo.InvariantCulture);
                    string name = Convert.ToString(row[validationTable.DisplayMember], CultureInfo.InvariantCulture);

                    includeItems.Add(new IncludeDataItem(id, name, columnName));

                    //If the blank id already exists in the list, don't insert it.  This handles the situation when there are two identical
                    //display values with one being -9999 and one not.

                    isBlankPresent |= id == CoreConstants.CHART_INCLUDE_DATA_NULL_ID;
                }

                //If we allow nulls, include an option for blanks, but only if the blank option wasn't already added in the above code.

                if (!isBlankPresent && meta.AllowDBNull)
                {
                    includeItems.Add(new IncludeDataItem(CoreConstants.CHART_INCLUDE_DATA_NULL_ID, "(Blank)", columnName));
                }
            }

            return includeItems;
        }

        // Gets an ordered list of include values to be used for generating a chart filter expression, which is different
        // from get include column data because if every include value is checked, we return null.

        private List<IncludeDataItem> GetChartFilterColumnData(
            ChartVariable cVar, string columnName, ChartCriteria criteria, Project project, DataStore store)
        {
            List<IncludeDataItem> include = new List<IncludeDataItem>();
            DataSheetColumnMetaData meta = project.Library.GetColumnMetaData(cVar.DataSheetName, columnName);

            ValidationTable validationTable = GetChartFilterValidationTable(cVar.DataSheetName, columnName, project, store);
            // The total is taken before the blank option is counted. It is used to tell whether
            // every value is selected.
            int totalTableRows = validationTable.SortedView.Count;
            bool isBlankPresent = false;

            foreach (DataRowView row in validationTable.SortedView)
            {
                int id = Convert.ToInt32(row[validationTable.ValueMember], CultureInfo.InvariantCulture);
                string name = Convert.ToString(row[validationTable.DisplayMember], CultureInfo.InvariantCulture);

                if (criteria.IsIncludeDataItemSelected(cVar.Name, columnName, id, validationTable.DataSource.TableName))
                {
                    include.Add(new IncludeDataItem(id, name, columnName));

                    //If the blank id already exists in the list, don't insert it.  This handles the situation when there are two identical
                    //display values with one being -9999 and one not.

                    isBlankPresent |= id == CoreConstants.CHART_INCLUDE_DATA_NULL_ID;
                }
            }

            //If we allow nulls, include an option for blanks, but only if the blank option wasn't already added in the above code.

            if (!isBlankPresent && meta.AllowDBNull)
            {
                if (criteria.IsIncludeDataItemSelected(cVar.Name, columnName, CoreConstants.CHART_INCLUDE_DATA_NULL_ID, validationTable.DataSource.TableName))
                {
                    include.Add(new IncludeDataItem(CoreConstants.CHART_INCLUDE_DATA_NULL_ID, "(Blank)", columnName));
                }

                // The blank option counts as one more possible value whether or not it is
                // selected, so "all selected" includes it.
                totalTableRows++;
            }

            //If we selected all the items (or none), no filter is needed for this column.

            if (include.Count == 0 || include.Count == totalTableRows)
            {
                return null;
            }

            return include;
        }

        /// <summary>
        /// Builds a filter from the pipe-separated FilterColumns. For each restricted column it
        /// adds "[col] IN (ids)", with "OR [col] IS NULL" added when blank is included, and the
        /// clauses are joined with AND. It returns null when FilterColumns is null or no column is
        /// restricted. For example ids 3 and 7 plus blank on column X give "([X] IN (3,7) OR [X] IS
        /// NULL)".
        /// </summary>
        private string GetChartFilter(ChartVariable cVar, ChartCriteria criteria, Project project, DataStore store)
        {
            if (cVar.FilterColumns == null)
            {
                return null;
            }

            StringBuilder expression = new StringBuilder();

            foreach (string columnName in cVar.FilterColumns.Split('|'))
            {
                bool isNullRequired = false;
                StringBuilder columnFilters = new StringBuilder();
                List<IncludeDataItem> dataItems = GetChartFilterColumnData(cVar, columnName, criteria, project, store);

                if (dataItems != null)
                {
                    foreach (IncludeDataItem dataItem in dataItems)
                    {
                        if (dataItem.Id == CoreConstants.CHART_INCLUDE_DATA_NULL_ID)
                        {
                            isNullRequired = true;
                        }
                        else
                        {
                            // The ids are written with the invariant culture, so the list is
                            // comma-separated digits in any locale.
                            columnFilters.AppendFormat(CultureInfo.InvariantCulture, "{0},", dataItem.Id);
                        }
                    }

                    string list = columnFilters.ToString();

                    // Only blank was selected, so the clause is a plain IS NULL test with no IN
                    // list.
                    if (string.IsNullOrEmpty(list))
                    {
                        if (isNullRequired)
                        {
                            expression.AppendFormat(CultureInfo.InvariantCulture, "([{0}] IS NULL) AND ", columnName);
                        }
                    }
                    else
                    {
                        list = list.TrimEnd(',');

                        if (isNullRequired)
                        {
                            expression.AppendFormat(CultureInfo.InvariantCulture, "([{0}] IN ({1}) OR [{0}] IS NULL) AND ", columnName, list);
                        }
                        else
                        {
                            expression.AppendFormat(CultureInfo.InvariantCulture, "([{0}] IN ({1})) AND ", columnName, list);
                        }
                    }
                }
            }

            string filter = expression.ToString();

            if (string.IsNullOrEmpty(filter))
            {
                return null;
            }

            // Removes the trailing " AND " (5 characters) left by the last clause.
            return filter.Substring(0, filter.Length - 5);
        }

        /// <summary>
        /// Walks the layout tree depth first. An item with an itemId gives one legacy variable tied
        /// to that fixed id and its itemSource expression. Otherwise a "filter" item expands per
        /// identifier row, and a plain item gives one variable.
        /// </summary>
        private static void GetFileVizVariables(
            List<FileVizVariable> v, LayoutItemCollection items, Project project, DataStore store)
        {
            foreach (LayoutItem item in items)
            {
                if (item.IsGroup)
                {
                    GetFileVizVariables(v, item.Items, project, store);
                }
                else
                {
                    //Without an itemId, a filter variable gets one FileVizVariable for each row of the filter column's datasheet,
                    //and any other variable gets a single FileVizVariable.

                    string filterColName = CoreShared.GetOptionalProperty(item, "filter", null);
                    string itemIdColValue = CoreShared.GetOptionalProperty(item, "itemId", null);

                    if (itemIdColValue == null)
                    {
                        if (filterColName == null)
                        {
                            FileVizVariable vVar = new FileVizVariable(item, project.Library);
                            v.Add(vVar);
                        }
                        else
                        {
                            GetFileVizVariables(item, v, filterColName, project, store);
                        }
                    }
                    else
                    {
                        //If there is an itemID there is no filter, since this is the legacy associated itemID case.

                        CoreShared.ValidateCustomFilteredFileVizVariable(item);
                        // itemId is converted with the current culture and throws if it is not an
                        // integer.
                        int itemId = Convert.ToInt32(itemIdColValue);
                        string legacyExpression = CoreShared.GetRequiredProperty(item, "itemSource");
                        FileVizVariable vVar = new FileVizVariable(item.Name, item.DisplayName, itemId, legacyExpression, item, project.Library);
                        v.Add(vVar);
                    }
                }
            }
        }

        /// <summary>
        /// Creates one variable per identifier row, named "item-id", and records the identifier
        /// sheet name as the item source.
        /// </summary>
        private static void GetFileVizVariables(
            LayoutItem item, List<FileVizVariable> v, string filterColName, Project project, DataStore store)
        {
            string dataSheetName = CoreShared.GetRequiredProperty(item, "dataSheet");
            DataSheetColumnMetaData columnData = project.Library.GetColumnMetaData(dataSheetName, filterColName);

            if (columnData == null)
            {
                CoreShared.ThrowInvalidOperationException("The filter column '{0}' does not belong to datasheet '{1}'.", filterColName, dataSheetName);
            }

            DataSheet identifierSheet = project.GetDataSheet(columnData.Formula1);

            if (identifierSheet == null)
            {
                CoreShared.ThrowInvalidOperationException(
                    "The datasheet specified the filter column was not found: {0}", columnData.Formula1);
            }

            if (!identifierSheet.CanValidate)
            {
                CoreShared.ThrowInvalidOperationException(
                    "The datasheet specified by the filter column cannot be used as a variable source: {0}", columnData.Formula1);
            }

            DataTable identifiers = identifierSheet.GetData(store);
            DataView identifierView = new DataView(identifiers, null, identifierSheet.DisplayMember, DataViewRowState.CurrentRows);

            foreach (DataRowView viewRow in identifierView)
            {
                int id = Convert.ToInt32(viewRow.Row[identifierSheet.ValueMember]);
                string name = string.Format(CultureInfo.InvariantCulture, "{0}-{1}", item.Name, id);
                string displayName = Convert.ToString(viewRow.Row[identifierSheet.DisplayMember]);
                FileVizVariable vVar = new FileVizVariable(name, displayName, id, identifierSheet.Name, item, project.Library);
                v.Add(vVar);
            }
        }

        /// <summary>
        /// Gets the project that owns the specified chart.
        /// </summary>
        /// <param name="chartId">The chart ID.</param>
        /// <param name="library">The library.</param>
        /// <returns>The chart's project.</returns>
        public Project GetChartProject(int chartId, Library library)
        {
            return CoreShared.GetChartProject(chartId, library);
        }

        /// <summary>
        /// Gets the charts for the specified project, sorted by name.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <returns>A list of charts.</returns>
        public List<VizManagerChart> GetCharts(Project project)
        {
            List<VizManagerChart> charts = new List<VizManagerChart>();
            DataSheet chartDataSheet = project.GetDataSheet("core_Chart");

            if (chartDataSheet != null)
            {
                DataView chartView = new DataView(chartDataSheet.GetData(), null, "Name", DataViewRowState.CurrentRows);

                foreach (DataRowView viewRow in chartView)
                {
                    DataRow row = viewRow.Row;
                    int chartId = Convert.ToInt32(row["ChartId"]);
                    string name = Convert.ToString(row["Name"]);
                    bool isPublish = CoreShared.GetDataBool(row["IsPublish"]);
                    bool isReadOnly = CoreShared.GetDataBool(row["IsReadOnly"]);
                    ChartType chartType = (ChartType)Convert.ToInt32(row["ChartType"]);

                    charts.Add(new VizManagerChart(chartId, name, isPublish, isReadOnly, chartType));
                }
            }

            return charts;
        }

        /// <summary>
        /// Creates a new chart.
        /// </summary>
        /// <param name="name">The name of the new chart.</param>
        /// <param name="project">The project.</param>
        /// <param name="store">The data store.</param>
        /// <returns>The new chart item.</returns>
        public VizManagerItem CreateChart(string name, Project project, DataStore store)
        {
            if (string.IsNullOrEmpty(name))
            {
                CoreShared.ThrowArgumentException("The chart name is required.");
            }

            // The duplicate check ignores case, so "Chart A" and "chart a" conflict.
            if (ValueExists(name, "core_Chart", project, store))
            {
                CoreShared.ThrowArgumentException("A chart with the name '{0}' already exists.", name);
            }

            // The id comes from a sequence shared by charts, maps and images, so ids are unique
            // across all three kinds.
            int chartId = Library.GetNextVisualizationSequenceId(store);
            CreateNewChartRecord(project, name, chartId, store);

            return new VizManagerItem(chartId, name, false, false);
        }

        /// <summary>
        /// Deletes the specified chart.
        /// </summary>
        /// <param name="chartId">The chart ID.</param>
        /// <param name="project">The project.</param>
        public void DeleteChart(int chartId, Project project)
        {
            DataSheet chartDataSheet = project.GetDataSheet("core_Chart");
            DataRow row = CoreShared.GetChartRow(chartId, project.Library);

            // Finds the row through the library rather than the project, so the chart id must
            // exist or GetChartRow decides the outcome.
            CoreShared.DeleteTableRow(row.Table, row);
            chartDataSheet.Changes.Add(new ChangeRecord(chartDataSheet, "Delete"));
        }

        /// <summary>
        /// Gets the chart variable with the specified name.
        /// </summary>
        /// <param name="name">The variable name.</param>
        /// <param name="project">The project.</param>
        /// <param name="store">The data store.</param>
        /// <returns>The chart variable.</returns>
        public ChartVariable GetChartVariable(string name, Project project, DataStore store)
        {
            Layout layout = CoreShared.GetChartVariableLayoutCheckExists(project, store);

            foreach (ChartVariable cVar in GetChartVariables(layout, project, store))
            {
                if (string.Compare(cVar.Name, name, true) == 0)
                {
                    return cVar;
                }
            }

            // This throws, so the return below only satisfies the compiler.
            CoreShared.ThrowArgumentException("The chart variable does not exist: {0}", name);
            return null;
        }

        /// <summary>
        /// Gets the chart variables for the specified project.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="store">The data store.</param>
        /// <returns>A list of chart variables.</returns>
        public List<ChartVariable> GetChartVariables(Project project, DataStore store)
        {
            Layout layout = CoreShared.GetChartVariableLayoutCheckExists(project, store);
            List<ChartVariable> v = new List<ChartVariable>();

            GetChartVariables(v, layout.Items, null, project, store);
            return v;
        }

        /// <summary>
        /// Gets the chart variables for the specified layout.
        /// </summary>
        /// <param name="layout">The chart variable layout.</param>
        /// <param name="project">The project.</param>
        /// <param name="store">The data store.</param>
        /// <returns>A list of chart variables.</returns>
        public List<ChartVariable> GetChartVariables(Layout layout, Project project, DataStore store)
        {
            List<ChartVariable> v = new List<ChartVariable>();

            GetChartVariables(v, layout.Items, null, project, store);
            return v;
        }

        /// <summary>
        /// Gets the criteria stored in the specified column of a chart.
        /// </summary>
        /// <param name="chartId">The chart ID.</param>
        /// <param name="columnName">The criteria column name.</param>
        /// <param name="lib">The library.</param>
        /// <returns>The chart criteria.</returns>
        public ChartCriteria GetChartCriteria(int chartId, string columnName, Library lib)
        {
            DataRow row = CoreShared.GetChartRow(chartId, lib);
            ChartCriteria criteria = new ChartCriteria(chartId);

            criteria.Deserialize(row[columnName]);
            return criteria;
        }

        /// <summary>
        /// Stores the criteria in the specified column of a chart.
        /// </summary>
        /// <param name="chartId">The chart ID.</param>
        /// <param name="criteria">The chart criteria.</param>
        /// <param name="columnName">The criteria column name.</param>
        /// <param name="project">The project.</param>
        public void SetChartCriteria(int chartId, ChartCriteria criteria, string columnName, Project project)
        {
            ChartSettingsHelper helper = new ChartSettingsHelper(chartId, project);
            helper.SetChartValue(columnName, criteria.Serialize());
        }

        /// <summary>
        /// Gets the chart descriptors for the specified chart and criteria.
        /// </summary>
        /// <param name="chartId">The chart ID.</param>
        /// <param name="criteria">The chart criteria.</param>
        /// <param name="project">The project.</param>
        /// <returns>The chart descriptors.</returns>
        public ChartDescriptorCollection GetChartDescriptors(int chartId, ChartCriteria criteria, Project project)
        {
            using (DataStore store = project.Library.CreateDataStore())
            {
                return GetChartDescriptors(chartId, criteria, project, store);
            }
        }

        /// <summary>
        /// Gets the chart descriptors for the specified chart and criteria.
        /// </summary>
        /// <param name="chartId">The chart ID.</param>
        /// <param name="criteria">The chart criteria.</param>
        /// <param name="project">The project.</param>
        /// <param name="store">The data store.</param>
        /// <returns>The chart descriptors.</returns>
        public ChartDescriptorCollection GetChartDescriptors(int chartId, ChartCriteria criteria, Project project, DataStore store)
        {
            // Variables are resolved against the project that owns the chart, which may differ
            // from the project passed in.
            Project chartProject = CoreShared.GetChartProject(chartId, project.Library);
            Layout layout = CoreShared.GetChartVariableLayoutCheckExists(chartProject, store);
            List<string> selectedVars = criteria.GetSelectedVariables();

            bool IsSelected(string name)
            {
                foreach (string selected in selectedVars)
                {
                    // The selected names are compared against the upper-cased variable name. This
                    // assumes the criteria store names in upper case; if they do not, nothing
                    // matches.
                    if (selected == name.ToUpper())
                    {
                        return true;
                    }
                }

                return false;
            }

            List<ChartVariable> variables = GetChartVariables(layout, chartProject, store);
            ChartDescriptorCollection descriptors = new ChartDescriptorCollection();

            foreach (ChartVariable cVar in variables)
            {
                if (IsSelected(cVar.Name))
                {
                    PopulateChartDescriptors(cVar, descriptors, criteria, chartProject, store);
                }
            }

            // Descriptor ids are renumbered 0..n-1 in the order they were added, after all
            // variables are processed.
            int id = 0;

            foreach (ChartDescriptor descriptor in descriptors)
            {
                descriptor.Id = id;
                id++;
            }

            return descriptors;
        }

        /// <summary>
        /// Gets the first chart descriptor for the specified chart and criteria.
        /// </summary>
        /// <param name="chartId">The chart ID.</param>
        /// <param name="criteria">The chart criteria.</param>
        /// <param name="project">The project.</param>
        /// <param name="store">The data store.</param>
        /// <returns>The descriptor, or null if there are none.</returns>
        public ChartDescriptor GetChartXVariableDescriptor(int chartId, ChartCriteria criteria, Project project, DataStore store)
        {
            ChartDescriptorCollection descriptors = GetChartDescriptors(chartId, criteria, project, store);

            if (descriptors.Count == 0)
            {
                return null;
            }

            // The first descriptor is the one from the first selected variable in layout order,
            // and its first combination.
            return descriptors[0];
        }

        /// <summary>
        /// Gets the IDs of the transformers selected in the chart criteria.  If any are selected, a null entry is appended.
        /// </summary>
        /// <param name="criteria">The chart criteria.</param>
        /// <param name="project">The project.</param>
        /// <param name="store">The data store.</param>
        /// <returns>A list of transformer IDs.</returns>
        public List<int?> GetChartSelectedTransformers(ChartCriteria criteria, Project project, DataStore store)
        {
            List<int?> transformers = new List<int?>();
            DataSheet transformerSheet = project.GetDataSheet("core_Transformer");
            DataView transformerView = new DataView(transformerSheet.GetData(store), null, "DisplayName", DataViewRowState.CurrentRows);

            if (transformerView.Count > 0)
            {
                bool anySelected = false;

                foreach (DataRowView viewRow in transformerView)
                {
                    int id = Convert.ToInt32(viewRow.Row[transformerSheet.PrimaryKeyColumn.Name]);
                    string name = Convert.ToString(viewRow.Row["Name"]);

                    // A transformer is only included if it has its own output and is selected in
                    // the criteria.
                    if (CoreShared.TransformerSpecificOutputExists(name, project.Library) && criteria.IsTransformerSelected(name))
                    {
                        transformers.Add(id);
                        anySelected = true;
                    }
                }

                // A trailing null entry is appended only when at least one transformer matched. No
                // selection gives an empty list, with no null.
                if (anySelected)
                {
                    transformers.Add(null);
                }
            }

            return transformers;
        }

        /// <summary>
        /// Gets the validation table for a chart filter column.
        /// </summary>
        /// <param name="dataSheetName">The datasheet name.</param>
        /// <param name="columnName">The column name.</param>
        /// <param name="project">The project.</param>
        /// <param name="store">The data store.</param>
        /// <returns>The validation table.</returns>
        public ValidationTable GetChartFilterValidationTable(string dataSheetName, string columnName, Project project, DataStore store)
        {
            DataSheetColumnMetaData meta = project.Library.GetColumnMetaData(dataSheetName, columnName);

            if (meta.ValidationTable != null)
            {
                return meta.ValidationTable;
            }

            ValidationTable providerTable = CoreShared.ProviderGetValidationTable(dataSheetName, columnName, project, store);

            if (providerTable != null)
            {
                return providerTable;
            }

            if (string.IsNullOrEmpty(meta.Formula1))
            {
                CoreShared.ThrowInvalidOperationException(
                    "A filter column's formula1 attribute must specify a filter datasheet: {0}.{1}", dataSheetName, columnName);
            }

            DataSheet filterSheet = project.GetDataSheet(meta.Formula1);

            if (filterSheet == null)
            {
                CoreShared.ThrowInvalidOperationException(
                    "The filter column's formula1 attribute does not specify a valid datasheet: {0}.{1}", dataSheetName, columnName);
            }

            if (!filterSheet.CanValidate)
            {
                CoreShared.ThrowInvalidOperationException(
                    "The filter column's formula1 attribute specifies a datasheet that cannot validate: {0}.{1}", dataSheetName, columnName);
            }

            return new ValidationTable(filterSheet.GetData(store), filterSheet.ValueMember, filterSheet.DisplayMember);
        }

        /// <summary>
        /// Gets the project that owns the specified map or image.
        /// </summary>
        /// <param name="fileVizId">The map or image ID.</param>
        /// <param name="isMap">True for a map, false for an image.</param>
        /// <param name="library">The library.</param>
        /// <returns>The owning project.</returns>
        public Project GetFileVizProject(int fileVizId, bool isMap, Library library)
        {
            string tableName = isMap ? "core_Map" : "core_Image";
            return CoreShared.GetFileVizProject(fileVizId, library, tableName);
        }

        /// <summary>
        /// Gets the maps or images for the specified project, sorted by name.
        /// </summary>
        /// <param name="isMap">True for maps, false for images.</param>
        /// <param name="project">The project.</param>
        /// <returns>A list of maps or images.</returns>
        public List<VizManagerFileBasedObject> GetFileVizObjects(bool isMap, Project project)
        {
            string tableName = isMap ? "core_Map" : "core_Image";
            string idColumnName = isMap ? "MapId" : "ImageId";
            List<VizManagerFileBasedObject> objects = new List<VizManagerFileBasedObject>();
            DataSheet dataSheet = project.GetDataSheet(tableName);

            if (dataSheet != null)
            {
                DataView view = new DataView(dataSheet.GetData(), null, "Name", DataViewRowState.CurrentRows);

                foreach (DataRowView viewRow in view)
                {
                    DataRow row = viewRow.Row;
                    int id = Convert.ToInt32(row[idColumnName]);
                    string name = Convert.ToString(row["Name"]);
                    bool isPublish = CoreShared.GetDataBool(row["IsPublish"]);
                    bool isReadOnly = CoreShared.GetDataBool(row["IsReadOnly"]);

                    objects.Add(new VizManagerFileBasedObject(id, name, isPublish, isReadOnly));
                }
            }

            return objects;
        }

        /// <summary>
        /// Creates a new map or image.
        /// </summary>
        /// <param name="name">The name of the new map or image.</param>
        /// <param name="isMap">True for a map, false for an image.</param>
        /// <param name="project">The project.</param>
        /// <param name="store">The data store.</param>
        /// <returns>The new item.</returns>
        public VizManagerItem CreateFileVizObject(string name, bool isMap, Project project, DataStore store)
        {
            if (string.IsNullOrEmpty(name))
            {
                // This message says "chart" even though the item is a map or image.
                CoreShared.ThrowArgumentException("The chart name is required.");
            }

            string tableName = isMap ? "core_Map" : "core_Image";

            if (ValueExists(name, tableName, project, store))
            {
                if (isMap)
                {
                    CoreShared.ThrowArgumentException("A map with the name '{0}' already exists.", name);
                }
                else
                {
                    CoreShared.ThrowArgumentException("An image with the name '{0}' already exists.", name);
                }
            }

            int id = Library.GetNextVisualizationSequenceId(store);
            CoreShared.CreateFileVizRecord(project, name, id, tableName);

            return new VizManagerItem(id, name, false, false);
        }

        /// <summary>
        /// Deletes the specified map or image and its facet records.
        /// </summary>
        /// <param name="fileVizId">The map or image ID.</param>
        /// <param name="isMap">True for a map, false for an image.</param>
        /// <param name="project">The project.</param>
        public void DeleteFileVizObject(int fileVizId, bool isMap, Project project)
        {
            string tableName = isMap ? "core_Map" : "core_Image";
            string facetTableName = isMap ? "core_MapFacet" : "core_ImageFacet";
            string idColumnName = isMap ? "MapId" : "ImageId";

            // The main record is deleted first and then its facet rows are cleared, both keyed by
            // the same id.
            CoreShared.DeleteFileVizRecord(fileVizId, project, tableName);
            CoreShared.ClearFileVizFacetRecords(fileVizId, project, facetTableName, idColumnName);
        }

        /// <summary>
        /// Gets the map or image variable with the specified name.
        /// </summary>
        /// <param name="name">The variable name.</param>
        /// <param name="isMap">True for a map, false for an image.</param>
        /// <param name="project">The project.</param>
        /// <param name="store">The data store.</param>
        /// <returns>The variable.</returns>
        public FileVizVariable GetFileVizVariable(string name, bool isMap, Project project, DataStore store)
        {
            Layout layout = isMap ? 
                CoreShared.GetMapVariableLayoutCheckExists(project, store) : 
                CoreShared.GetImageVariableLayoutCheckExists(project, store);

            foreach (FileVizVariable vVar in GetFileVizVariables(layout, project, store))
            {
                if (string.Compare(vVar.Name, name, true) == 0)
                {
                    return vVar;
                }
            }

            CoreShared.ThrowArgumentException("The variable does not exist: {0}", name);
            return null;
        }

        /// <summary>
        /// Gets the map or image variables for the specified project.
        /// </summary>
        /// <param name="isMap">True for maps, false for images.</param>
        /// <param name="project">The project.</param>
        /// <param name="store">The data store.</param>
        /// <returns>A list of variables.</returns>
        public List<FileVizVariable> GetFileVizVariables(bool isMap, Project project, DataStore store)
        {
            Layout layout = isMap ? 
                CoreShared.GetMapVariableLayoutCheckExists(project, store) : 
                CoreShared.GetImageVariableLayoutCheckExists(project, store);

            return GetFileVizVariables(layout, project, store);
        }

        /// <summary>
        /// Gets the map or image variables for the specified layout.
        /// </summary>
        /// <param name="layout">The variable layout.</param>
        /// <param name="project">The project.</param>
        /// <param name="store">The data store.</param>
        /// <returns>A list of variables.</returns>
        public List<FileVizVariable> GetFileVizVariables(Layout layout, Project project, DataStore store)
        {
            List<FileVizVariable> v = new List<FileVizVariable>();

            GetFileVizVariables(v, layout.Items, project, store);
            return v;
        }

        /// <summary>
        /// Gets the criteria for the specified map or image.
        /// </summary>
        /// <param name="fileVizId">The map or image ID.</param>
        /// <param name="isMap">True for a map, false for an image.</param>
        /// <param name="lib">The library.</param>
        /// <returns>The criteria.</returns>
        public FileVizCriteria GetFileVizCriteria(int fileVizId, bool isMap, Library lib)
        {
            string tableName = isMap ? "core_Map" : "core_Image";
            DataRow row = CoreShared.GetFileVizRow(fileVizId, lib, tableName);
            FileVizCriteria criteria = new FileVizCriteria(fileVizId);

            criteria.Deserialize(row["Criteria"]);
            return criteria;
        }

        /// <summary>
        /// Stores the criteria for the specified map or image.
        /// </summary>
        /// <param name="fileVizId">The map or image ID.</param>
        /// <param name="isMap">True for a map, false for an image.</param>
        /// <param name="criteria">The criteria.</param>
        /// <param name="project">The project.</param>
        public void SetFileVizCriteria(int fileVizId, bool isMap, FileVizCriteria criteria, Project project)
        {
            VizSettingsHelper helper = new VizSettingsHelper(isMap ? "core_Map" : "core_Image", fileVizId, project);
            helper.SetValue("Criteria", criteria.Serialize());
        }

        /// <summary>
        /// Gets the descriptors for the variables selected for the specified map or image.
        /// </summary>
        /// <param name="fileVizId">The map or image ID.</param>
        /// <param name="isMap">True for a map, false for an image.</param>
        /// <param name="project">The project.</param>
        /// <param name="store">The data store.</param>
        /// <returns>The descriptors.</returns>
        public FileVizDescriptorCollection GetFileVizDescriptors(int fileVizId, bool isMap, Project project, DataStore store)
        {
            Layout layout = isMap ? 
                CoreShared.GetMapVariableLayoutCheckExists(project, store) : 
                CoreShared.GetImageVariableLayoutCheckExists(project, store);

            FileVizDescriptorCollection descriptors = new FileVizDescriptorCollection();
            // The criteria are read through the library by id, so the map or image must already
            // have a row.
            FileVizCriteria criteria = GetFileVizCriteria(fileVizId, isMap, project.Library);
            List<string> selectedVars = criteria.GetSelectedVariables();

            bool IsSelected(string name)
            {
                foreach (string selected in selectedVars)
                {
                    // This has the same upper-case assumption as the chart selection check.
                    if (selected == name.ToUpper())
                    {
                        return true;
                    }
                }

                return false;
            }

            foreach (FileVizVariable vVar in GetFileVizVariables(layout, project, store))
            {
                if (IsSelected(vVar.Name))
                {
                    // Looks the layout item up by the variable's name. Expanded names such as
                    // "item-12" may not be found, and then all the raster and lookup properties
                    // stay null.
                    LayoutItem item = layout.Items.FindItem(vVar.Name);
                    string idRasterDatasheet = null;
                    string idRasterColumn = null;
                    string idLookupDatasheet = null;
                    string lookupIdColumn = null;
                    string lookupNameColumn = null;
                    string lookupName2Column = null;

                    if (item != null)
                    {
                        idRasterDatasheet = CoreShared.GetOptionalProperty(item, "idRasterDatasheet", null);
                        idRasterColumn = CoreShared.GetOptionalProperty(item, "idRasterColumn", null);
                        idLookupDatasheet = CoreShared.GetOptionalProperty(item, "idLookupDatasheet", null);
                        lookupIdColumn = CoreShared.GetOptionalProperty(item, "lookupIdColumn", null);
                        lookupNameColumn = CoreShared.GetOptionalProperty(item, "lookupNameColumn", null);
                        lookupName2Column = CoreShared.GetOptionalProperty(item, "lookupName2Column", null);
                    }

                    descriptors.Add(new FileVizDescriptor(
                        vVar.Name, vVar.DisplayName, vVar.DataSheetName, vVar.ColumnName, vVar.ItemId, vVar.ItemSource,
                        vVar.ExtendedIdentifier, vVar.TitleOverride, vVar.SubsetFilter,
                        idRasterDatasheet, idRasterColumn, idLookupDatasheet, lookupIdColumn, lookupNameColumn, lookupName2Column));
                }
            }

            return descriptors;
        }
    }

    /// <summary>
    /// A VizManagerItem.
    /// </summary>

    internal class VizManagerFileBasedObject : VizManagerItem
    {
        /// <summary>
        /// Create a new VizManagerFileBasedObject.
        /// </summary>
        /// <param name="id">The ID.</param>
        /// <param name="name">The name.</param>
        /// <param name="isPublish">If the item has been selected for publishing.</param>
        /// <param name="isReadOnly">If the item is read only.</param>
        public VizManagerFileBasedObject(int id, string name, bool isPublish, bool isReadOnly) 
            : base(id, name, isPublish, isReadOnly) 
        {
        }
    }

    /// <summary>
    /// A VizManagerChart.
    /// </summary>

    internal class VizManagerChart : VizManagerItem
    {
        /// <summary>
        /// The ChartType enumeration.
        /// </summary>

        public ChartType ChartType;

        /// <summary>
        /// Create a new VizManagerChart.
        /// </summary>
        /// <param name="id">The chart ID.</param>
        /// <param name="name">The chart name.</param>
        /// <param name="isPublish">If the chart has been selected for publishing.</param>
        /// <param name="isReadOnly">If the chart is read only.</param>
        /// <param name="chartType">The chart type.</param>
        public VizManagerChart(int id, string name, bool isPublish, bool isReadOnly, ChartType chartType) 
            : base(id, name, isPublish, isReadOnly)
        {
            this.ChartType = chartType;
        }
    }
}
