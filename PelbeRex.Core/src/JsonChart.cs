/*
 * Turns a chart layout into per-scenario lists of panel data points ready for JSON output. The
 * JsonChart constructor reads the chart row and builds one ChartPanel per descriptor. It then
 * fills jsonChartPanels with one JsonChartPanel per scenario and panel, cut from a simulator's
 * output table, and adds filtered copies when the project has a publish filter source.
 * Column-chart panels that share a disaggregation and filter are merged into one panel of category
 * points. Each panel is then flagged for all-null or all-zero Y values and given a Y-value
 * signature, which GetPanelList reads to return each scenario's distinct, non-empty panels.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace PelbeRex.Core
{
    /// <summary>
    /// All work happens in the constructor; the getters below only expose the results, and nothing
    /// rebuilds the panels afterwards.
    /// </summary>
    internal class JsonChart
    {
        private int chartLayout;
        public int ChartLayout { get => chartLayout; set => chartLayout = value; }
        private string chartLayoutTitle;
        public string ChartLayoutTitle { get => chartLayoutTitle; set => chartLayoutTitle = value; }
        private ChartType chartType;
        public ChartType ChartType { get => chartType; set => chartType = value; }
        private IterationType iterationType;
        public IterationType IterationType { get => iterationType; set => iterationType = value; }
        private ErrorBarType errorBarType;
        public ErrorBarType ErrorBarType { get => errorBarType; set => errorBarType = value; }
        private double? minPercentile;
        public double? MinPercentile { get => minPercentile; set => minPercentile = value; }
        private double? maxPercentile;
        public double? MaxPercentile { get => maxPercentile; set => maxPercentile = value; }
        private string xAxisTitle;
        public string XAxisTitle { get => xAxisTitle; set => xAxisTitle = value; }
        private string yAxisTitle;
        public string YAxisTitle { get => yAxisTitle; set => yAxisTitle = value; }
        private bool noDataAsZero;
        public bool NoDataAsZero { get => noDataAsZero; set => noDataAsZero = value; }
        /// <summary>
        /// Sorted by descriptor Id in CreateChartPanels; both population passes walk this list, so
        /// its order sets the order of each scenario's JsonChartPanel list.
        /// </summary>
        private readonly List<ChartPanel> chartPanels = new List<ChartPanel>();

        // Scenario Id key, list of JsonChartPanels
        private readonly Dictionary<int, List<JsonChartPanel>> jsonChartPanels = new Dictionary<int, List<JsonChartPanel>>();
        /// <summary>
        /// Set only by the filter pass, and only when at least one descriptor references the filter
        /// source; otherwise it stays null. GetDistinctFilterSourceValues reads it, so it must be
        /// assigned before that call.
        /// </summary>
        internal ChartDescriptor FirstApplicableFilterDescriptor;
        private readonly ScenarioResultCollection scenarios;
        private readonly Library library;
        private readonly Project project;

        public JsonChart(
            DataRow chartRow,
            ScenarioResultCollection scenarios,
            Library library,
            Project project)
        {
            this.scenarios = scenarios;
            this.library = library;
            this.project = project;

            ChartLayout = Convert.ToInt32(chartRow["ChartId"]);
            ChartLayoutTitle = CoreShared.GetDataStr(chartRow["Name"]);
            ChartType = (ChartType)Convert.ToInt32(chartRow["ChartType"]);
            IterationType = (IterationType)Convert.ToInt32(chartRow["IterationType"]);
            ErrorBarType = (ErrorBarType)Convert.ToInt32(chartRow["ErrorBarType"]);
            XAxisTitle = CoreShared.GetDataStr(chartRow["ChartXAxisTitle"]);
            YAxisTitle = CoreShared.GetDataStr(chartRow["ChartYAxisTitle"]);
            NoDataAsZero = CoreShared.GetDataBool(chartRow["PanelNoDataAsZero"]);

            // Both restrictions are checked before any descriptors or data are loaded.
            if (chartRow["CriteriaXVariable"] != DBNull.Value)
            {
                CoreShared.ThrowPublishException("Charts with an x-axis variable cannot be published at this time: {0}", ChartLayoutTitle);
            }

            if (IterationType != IterationType.MeanValue)
            {
                CoreShared.ThrowPublishException("Charts with an Iteration Type of 'Single' or 'All' cannot be published at this time: {0}", ChartLayoutTitle);
            }

            // Order matters: populating reads chartPanels, aggregation needs the populated lists,
            // and the flags and signatures come last so the merged aggregate panels get them too;
            // GetPanelList relies on those signatures.
            CreateChartPanels();
            PopulateJsonChartPanels();
            AggregateDisaggregatedJsonChartPanels();
            FilterJsonChartPanelsWithDuplicateYData();
        }

        public List<ChartPanel> GetChartPanels() { return chartPanels; }

        public Dictionary<int, List<JsonChartPanel>> Panels() { return jsonChartPanels; }

        /// <summary>
        /// Returns a new list holding the scenario's panels in stored order, minus duplicates and
        /// empty panels; the stored lists are not changed.
        /// </summary>
        public List<JsonChartPanel> GetPanelList(int scenarioId)
        {
            List<JsonChartPanel> retList = new List<JsonChartPanel>();
            Dictionary<string, bool> yValuesMap = new Dictionary<string, bool>(); // key is yvalues string

            // An unknown scenario Id yields an empty list rather than an error.
            if (jsonChartPanels.ContainsKey(scenarioId))
            {
                foreach (JsonChartPanel panel in jsonChartPanels[scenarioId])
                {
                    // A panel is kept only if it is the first with its signature and has at least
                    // one non-zero Y. The signature begins with the filter, so matching data under
                    // different filters is kept for each; two unfiltered panels both signed
                    // "Filter=-1.5-2" keep only the first in list order.
                    if (!yValuesMap.ContainsKey(panel.YValuesString) && !panel.IsAllNullYValues && !panel.IsAllZeroYValues)
                    {
                        retList.Add(panel);
                        yValuesMap.Add(panel.YValuesString, true);
                    }
                }
            }
            return retList;
        }

        // Create ChartDescriptor/ChartPanels for a chart layout
        private void CreateChartPanels()
        {
            var scs = new VizManager();
            // This GetChartDescriptors overload takes no data store; each descriptor's Id becomes
            // the panel Id later matched against the Panel column of the simulator output.
            ChartCriteria criteria = scs.GetChartCriteria(ChartLayout, "Criteria", library);

            foreach (ChartDescriptor descriptor in scs.GetChartDescriptors(ChartLayout, criteria, project))
            {
                chartPanels.Add(new ChartPanel(descriptor));
            }

            // Sort the panels
            chartPanels.Sort((cp1, cp2) => cp1.Id.CompareTo(cp2.Id));
        }

        private void PopulateJsonChartPanels()
        {
            // With no descriptors, jsonChartPanels stays empty and no data store is opened.
            if (chartPanels.Count == 0) { return; }

            // The same data store serves the unfiltered and the filtered load and is disposed
            // after both.
            using (DataStore ds = library.CreateDataStore())
            {
                // The unfiltered load must run first: the filter pass only appends to scenarios
                // already present in jsonChartPanels.
                LoadDataAndPopulateJsonChartPanels(ds);

                string filterSource = CoreShared.GetPublishFilterSource(project);
                // A null filter source means only unfiltered panels are produced.
                if (filterSource != null)
                {
                    LoadDataAndPopulateJsonChartPanelsByFilter(filterSource, ds);
                }
            }
        }

        // If any panels share the same Disaggregation value and have 1 datapoint, collapse them down into 1 panel instead of many
        // This only applies to column charts, so leave all other charts alone
        private void AggregateDisaggregatedJsonChartPanels()
        {
            // Only the list contents change inside this loop, never the dictionary's keys, so
            // enumerating Keys stays valid.
            foreach (int scenarioId in jsonChartPanels.Keys)
            {
                // The key comes from Keys, so TryGetValue always finds a list here.
                jsonChartPanels.TryGetValue(scenarioId, out List<JsonChartPanel> panels);

                // Get the list of distinct list of disaggregations and iterate over it
                var disaggregations = panels
                    .Where(panel => !string.IsNullOrEmpty(panel.DisaggregatedBy) && (panel.ChartType == ChartType.Column))
                    .Select(panel => new { panel.DisaggregatedBy, panel.Filter })
                    .Distinct()
                    .ToList();

                // Distinct on the anonymous type compares by value, so each (DisaggregatedBy,
                // Filter) pair is handled once; column panels disaggregated by D under filters
                // null and 3 give two separate aggregates.
                foreach (var disagg in disaggregations)
                {
                    // For each disaggregation, list all chart panels with that disaggregation and create a new "aggregation" panel for it
                    List<JsonChartPanel> panelListForDisagg = panels.Where(panel => panel.DisaggregatedBy == disagg.DisaggregatedBy && panel.Filter == disagg.Filter).ToList();
                    // The aggregate takes the first match's Id and uses the disaggregation name as
                    // its title. Built with the short constructor, its DisaggregatedBy stays null
                    // and ChartType keeps its default, so later passes of this loop never remove
                    // it.
                    var newPanel = new JsonChartPanel(panelListForDisagg[0].PanelId, panelListForDisagg[0].DisaggregatedBy, disagg.Filter);

                    // Fill in the new aggregate chart panel with all of the sub-panel data
                    newPanel.DataPoints.AddRange(
                        panelListForDisagg.SelectMany(disaggPanel =>
                        {
                            // Each sub-panel becomes one category point. The key "" carries the
                            // sub-panel title, and only its first data point is used. A
                            // sub-panel with no points adds none. YMin and YMax are copied only
                            // when present.
                            if (disaggPanel.DataPoints.Count == 0) { return new List<Dictionary<string, string>>(); }
                            var result = new List<Dictionary<string, string>>(1)
                            {
                                new Dictionary<string, string>(3)
                                {
                                    { "", disaggPanel.PanelTitle },
                                    { "Y", disaggPanel.DataPoints[0]["Y"] },
                                }
                            };

                            // Keys are copied only when the sub-panel's first point has them, so
                            // error-bar bounds carry over without adding empty entries.
                            if (disaggPanel.DataPoints[0].ContainsKey("YMin"))
                            {
                                result[0].Add("YMin", disaggPanel.DataPoints[0]["YMin"]);
                            }

                            if (disaggPanel.DataPoints[0].ContainsKey("YMax"))
                            {
                                result[0].Add("YMax", disaggPanel.DataPoints[0]["YMax"]);
                            }

                            return result;
                        })
                    );

                    // Remove all panels with the same disaggregation and put the new aggregate panel in place for them
                    panels.RemoveAll(panel => panel.DisaggregatedBy == disagg.DisaggregatedBy && panel.Filter == disagg.Filter);
                    // The aggregate goes to the end of the list, after the panels that were not
                    // merged.
                    panels.Add(newPanel);
                }
            }
        }

        // Flag panels whose Y values are all null or all zero and record their Y values so duplicates can be skipped
        private void FilterJsonChartPanelsWithDuplicateYData()
        {
            // This returns early exactly when no panels were populated, since both population
            // passes iterate chartPanels.
            if (chartPanels.Count == 0) { return; }
            foreach (var scenarioPanels in jsonChartPanels.Values)
            {
                foreach (var panel in scenarioPanels)
                {
                    // IsAllYValsNull returns true once any Y is non-empty, so the negation flags a
                    // panel whose Y values are all null or empty, or that has no points at all.
                    panel.IsAllNullYValues = !IsAllYValsNull(panel);
                    // An all-null panel also counts as all-zero; otherwise a panel is all-zero
                    // when no Y converts to a non-zero number.
                    panel.IsAllZeroYValues = panel.IsAllNullYValues || !IsAnyYValNonZero(panel);
                    panel.YValuesString = GetYValuesString(panel);
                }
            }
        }

        /// <summary>
        /// Builds the duplicate signature from the filter and each point's Y in order. With filter
        /// 3 and Y values "1.5" and "", the builder holds "Filter=3-1.5-NULL-", which is returned
        /// as "Filter=3-1.5-NULL"; a null filter gives "Filter=-...".
        /// </summary>
        private static string GetYValuesString(JsonChartPanel panel)
        {
            var builder = new StringBuilder($"Filter={panel.Filter}-");

            foreach (var dataPoint in panel.DataPoints)
            {
                // Every data point needs a "Y" key here; the dictionary indexer throws
                // KeyNotFoundException otherwise.
                var yValue = dataPoint["Y"];
                if (string.IsNullOrEmpty(yValue))
                {
                    builder.Append("NULL");
                }
                else
                {
                    builder.Append(yValue);
                }

                builder.Append("-");
            }

            // TrimEnd strips every trailing '-', dropping the last separator; a panel with no
            // points and a null filter gives "Filter=".
            return builder.ToString().TrimEnd('-');
        }

        private static bool IsAnyYValNonZero(JsonChartPanel panel)
        {
            foreach (var dataPoint in panel.DataPoints)
            {
                try
                {
                    // Conversion uses the current culture. A null string converts to 0, while
                    // empty or non-numeric text throws and is swallowed, so none of these counts
                    // as non-zero.
                    if (Convert.ToDouble(dataPoint["Y"]) != 0) { return true; }
                }
                catch { }
            }

            return false;
        }

        private static bool IsAllYValsNull(JsonChartPanel panel)
        {
            // Returns true at the first point with a non-empty Y, and false when all are null or
            // empty or there are no points; the caller negates the result.
            foreach (var dataPoint in panel.DataPoints)
            {
                if (!string.IsNullOrEmpty(dataPoint["Y"])) { return true; }
            }

            return false;
        }

        /// <summary>
        /// Builds one simulator over all descriptors and scenarios, then cuts its Output table into
        /// one JsonChartPanel per scenario and chart panel.
        /// </summary>
        private void LoadDataAndPopulateJsonChartPanels(DataStore dataStore)
        {
            var scs = new VizManager();
            DataRow chartRow = CoreShared.GetChartRow(ChartLayout, library);
            Layout variableLayout = CoreShared.GetChartVariableLayout(project, dataStore);
            ChartCriteria criteria = scs.GetChartCriteria(ChartLayout, "Criteria", library);

            ChartDescriptorCollection panelDescriptors = scs.GetChartDescriptors(ChartLayout, criteria, project, dataStore);
            List<int?> selectedTransformers = scs.GetChartSelectedTransformers(criteria, project, dataStore);
            VizManagerChartSimulator simulator = new VizManagerChartSimulator(
                ChartLayout,
                chartRow,
                project,
                variableLayout,
                null,       // No X Variable data frame
                panelDescriptors,
                selectedTransformers,
                scenarios,
                dataStore);

            foreach (Scenario scenario in scenarios)
            {
                var series = new List<JsonChartPanel>();

                foreach (var panel in chartPanels)
                {
                    // The chart type comes from the simulator rather than from this chart's row. A
                    // null filter marks the panel as unfiltered.
                    var newPanel = new JsonChartPanel(
                        panel.Id,
                        panel.Title,
                        scenario.Id,
                        simulator.Output,
                        null,
                        panel.DisaggregatedBy,
                        simulator.ChartType);
                    series.Add(newPanel);
                }

                // Dictionary.Add throws ArgumentException on a repeated scenario Id, so this
                // relies on unique scenario Ids and on running once.
                jsonChartPanels.Add(scenario.Id, series);
            }

            // Percentile bounds are copied only for percentile error bars; otherwise they stay
            // null.
            if (ErrorBarType == ErrorBarType.Percentile)
            {
                MinPercentile = simulator.MinPercentile;
                MaxPercentile = simulator.MaxPercentile;
            }
        }

        /// <summary>
        /// Adds a filtered copy of each panel that references the filter source, one per filter
        /// value, each built from its own simulator run over narrowed descriptors.
        /// </summary>
        private void LoadDataAndPopulateJsonChartPanelsByFilter(string filterSource, DataStore ds)
        {
            var scs = new VizManager();
            DataRow chartRow = CoreShared.GetChartRow(ChartLayout, library);
            Layout variableLayout = CoreShared.GetChartVariableLayout(project, ds);
            ChartCriteria criteria = scs.GetChartCriteria(ChartLayout, "Criteria", library);
            ChartDescriptorCollection panelDescriptors = scs.GetChartDescriptors(ChartLayout, criteria, project, ds);
            List<int?> selectedTransformers = scs.GetChartSelectedTransformers(criteria, project, ds);

            var descriptorsWithFilterSource = CoreShared.GetDescriptorsForPublishFilter(panelDescriptors, filterSource, project);
            // When no descriptor references the filter source, no filtered panels are made and
            // FirstApplicableFilterDescriptor stays null.
            if (descriptorsWithFilterSource.Count == 0)
            {
                return;
            }

            // Must be set before GetDistinctFilterSourceValues, which takes its column from it;
            // which descriptor comes first follows the dictionary's enumeration order.
            FirstApplicableFilterDescriptor = descriptorsWithFilterSource.Values.First();

            List<int> distinctFilterSourceValues = GetDistinctFilterSourceValues(filterSource);
            // Each filter value gets a fresh simulator whose descriptors have their include filter
            // narrowed to that value.
            foreach (int filterValue in distinctFilterSourceValues)
            {
                ChartDescriptorCollection filteredPanelDescriptors =
                    GetFilteredChartDescriptors(
                        panelDescriptors,
                        descriptorsWithFilterSource,
                        filterSource,
                        filterValue);

                VizManagerChartSimulator simulator = new VizManagerChartSimulator(
                        ChartLayout,
                        chartRow,
                        project,
                        variableLayout,
                        null,       // No X Variable data frame
                        filteredPanelDescriptors,
                        selectedTransformers,
                        scenarios,
                        ds);

                    foreach (Scenario scenario in scenarios)
                    {
                        // Scenarios missing from the unfiltered pass get no filtered panels.
                        if (jsonChartPanels.ContainsKey(scenario.Id))
                        {
                            var series = new List<JsonChartPanel>();

                            foreach (var panel in chartPanels)
                            {
                                // Only panels whose descriptor references the filter source get a
                                // filtered copy, each carrying filterValue as its Filter.
                                if (descriptorsWithFilterSource.ContainsKey(panel.Descriptor.Id))
                                {
                                    var newPanel = new JsonChartPanel(
                                    panel.Id,
                                    panel.Title,
                                    scenario.Id,
                                    simulator.Output,
                                    filterValue,
                                        panel.DisaggregatedBy,
                                        simulator.ChartType);
                                series.Add(newPanel);
                                }
                            }

                        // Filtered panels go after the scenario's unfiltered ones, ordered by
                        // filter value, then by panel.
                        List<JsonChartPanel> existingPanels = jsonChartPanels[scenario.Id];
                        foreach (var panel in series)
                        {
                            existingPanels.Add(panel);
                        }
                    }
                    }
            }
        }

        /// <summary>
        /// Returns a clone of every descriptor; clones that reference the filter source get a
        /// clause on their first matching column. For a column C and value 3, a null filter becomes
        /// "(C=3)" and "(A=1)" becomes "(A=1) AND (C=3)".
        /// </summary>
        private ChartDescriptorCollection GetFilteredChartDescriptors(
            ChartDescriptorCollection descriptors,
            Dictionary<int, ChartDescriptor> descriptorsWithFilterSource,
            string filterSource,
            int filterValue)
        {
            ChartDescriptorCollection filteredChartDescriptors = new ChartDescriptorCollection();

            foreach (ChartDescriptor descriptor in descriptors)
            {
                // Cloning leaves the shared panelDescriptors untouched, so each filter value
                // starts from the original include filter instead of stacking clauses.
                ChartDescriptor filteredDescriptor = descriptor.Clone();
                if (descriptorsWithFilterSource.ContainsKey(filteredDescriptor.Id))
                {
                    // Only the first column that references the filter source is used.
                    DataSheetColumn col = CoreShared.GetColumnsWithFilterSourceReference(filteredDescriptor, filterSource, project).First<DataSheetColumn>();

                    if (filteredDescriptor.IncludeDataFilter == null)
                    {
                        filteredDescriptor.IncludeDataFilter = $"({col.Name}={filterValue})";
                    }
                    else
                    {
                        filteredDescriptor.IncludeDataFilter += $" AND ({col.Name}={filterValue})";
                    }
                }

                filteredChartDescriptors.Add(filteredDescriptor);
            }

            return filteredChartDescriptors;
        }

        private List<int> GetDistinctFilterSourceValues(string filterSource)
        {
            List<int> lookupValues = new List<int>();

            // Values come from the first matching column's validation table in sorted-view order;
            // each ValueMember cell must convert to an int.
            DataSheetColumn col = CoreShared.GetColumnsWithFilterSourceReference(FirstApplicableFilterDescriptor, filterSource, project).First<DataSheetColumn>();
            ValidationTable validationTable = col.ValidationTable;
            foreach (DataRowView row in validationTable.SortedView)
            {
                lookupValues.Add(Convert.ToInt32(row.Row[validationTable.ValueMember]));
            }

            // Add -9999 for NULL
            if (col.AllowDBNull) { lookupValues.Add(CoreConstants.CHART_INCLUDE_DATA_NULL_ID); }

            return lookupValues;
        }
    }

    /// <summary>
    /// Pairs a descriptor with the display title and disaggregation name used when building
    /// JsonChartPanels.
    /// </summary>
    internal class ChartPanel
    {
        public int Id;
        public string Title;
        internal ChartDescriptor Descriptor;

        private string disaggregatedBy;
        internal string DisaggregatedBy { get => disaggregatedBy; set => disaggregatedBy = value; }

        public ChartPanel(ChartDescriptor descriptor)
        {
            Id = descriptor.Id;
            Descriptor = descriptor;
            // A disaggregated descriptor shows its disaggregate title and records the display name
            // as DisaggregatedBy; otherwise the display name is the title and DisaggregatedBy
            // stays null.
            if (!string.IsNullOrEmpty(descriptor.DisaggregateTitle))
            {
                Title = descriptor.DisaggregateTitle;
                DisaggregatedBy = descriptor.DisplayName;
            }
            else
            {
                Title = descriptor.DisplayName;
            }

            // Each suffix is removed at most once, in this order: "A [Type] -  - (No Data)" loses
            // the first suffix and then " [Type]", ending as "A".
            Title = ChopSuffix(Title, " -  - (No Data)");
            Title = ChopSuffix(Title, " [Type]");
        }

        private static string ChopSuffix(string s, string suffix)
        {
            if (s.EndsWith(suffix)) return s.Substring(0, s.Length - suffix.Length);
            return s;
        }
    }

    /// <summary>
    /// Holds one panel's data points for one scenario, and optionally one filter value, together
    /// with the flags and signature JsonChart uses to drop empty or duplicate panels.
    /// </summary>
    internal class JsonChartPanel
    {
        private int panelId;
        public int PanelId { get => panelId; set => panelId = value; }
        private string panelTitle;
        public string PanelTitle { get => panelTitle; set => panelTitle = value; }
        private readonly int? filter;
        public int? Filter { get => filter; }
        /// <summary>
        /// Each point maps "X" (or "" for aggregate category points) and series names such as "Y",
        /// "YMin" and "YMax" to string values.
        /// </summary>
        public List<Dictionary<string, string>> DataPoints { get => dataPoints; }
        private bool isAllZeroYValues;
        internal bool IsAllZeroYValues { get => isAllZeroYValues; set => isAllZeroYValues = value; }
        private bool isAllNullYValues;
        internal bool IsAllNullYValues { get => isAllNullYValues; set => isAllNullYValues = value; }
        private string yValuesString;
        internal string YValuesString { get => yValuesString; set => yValuesString = value; }
        private string disaggregatedBy;
        internal string DisaggregatedBy { get => disaggregatedBy; set => disaggregatedBy = value; }
        private ChartType chartType;
        internal ChartType ChartType { get => chartType; set => chartType = value; }

        private readonly List<Dictionary<string, string>> dataPoints = new List<Dictionary<string, string>>();
        /// <summary>
        /// Used only while the constructor builds DataPoints; keyed by the integer x key.
        /// </summary>
        private readonly Dictionary<int, TempRow> rowsByXValue = new Dictionary<int, TempRow>();
        private readonly List<TempRow> sortedRows = new List<TempRow>();

        /// <summary>
        /// Selects this panel's rows for one scenario from the simulator output and makes one point
        /// per distinct x value, holding every series' Y value. It works in two passes over the
        /// same view, then sorts by x.
        /// </summary>
        public JsonChartPanel(
            int panelId,
            string panelTitle,
            int scenarioId,
            DataTable panelData,
            int? filter,
            string disaggregatedBy,
            ChartType chartType)
        {
            PanelId = panelId;
            if (chartType == ChartType.Column)
            {
                // Column charts prefix the disaggregation name, so "D" and "Title" give "D -
                // Title"; a null disaggregation gives " - Title".
                PanelTitle = $"{disaggregatedBy} - {panelTitle}";
            }
            else
            {
                PanelTitle = panelTitle;
            }

            this.filter = filter;
            DisaggregatedBy = disaggregatedBy;
            this.ChartType = chartType;

            // Rows are matched on the Panel and Scenario columns of the simulator output.
            string where = $"Panel={panelId} AND Scenario={scenarioId}";
            var view = new DataView(panelData, where, null, DataViewRowState.CurrentRows);

            // The first pass creates one TempRow per distinct x key, so the second pass always
            // finds a row for its key.
            foreach (DataRowView row in view)
            {
                // Create a row for each unique xvalue (if xvalue exists) that will contain a dictionary
                int key = GetXValueKey(row);
                if (!rowsByXValue.ContainsKey(key))
                {
                    var tr = new TempRow(key);
                    tr.Values.Add("X", GetXValue(row));
                    rowsByXValue.Add(key, tr);
                }
            }

            foreach (DataRowView row in view)
            {
                // Populate the row dictionary with all the values for each series
                string seriesName = Convert.ToString(row.Row["SeriesType"]);
                int key = GetXValueKey(row);
                string seriesValue = Convert.ToString(row.Row["YValue"]);
                // Dictionary.Add throws if two rows share Panel, Scenario, XValue and SeriesType,
                // or if a series is named "X".
                rowsByXValue[key].Values.Add(seriesName, seriesValue);
            }

            // Now get the values into a sorted list
            foreach (TempRow row in rowsByXValue.Values)
            {
                sortedRows.Add(row);
            }
            // Sorting uses the integer key, so a null x (key -1) comes before non-negative x
            // values.
            sortedRows.Sort((r1, r2) => (r1.XValue.CompareTo(r2.XValue)));
            foreach (TempRow row in sortedRows)
            {
                // DataPoints holds the TempRow dictionaries themselves; rows at XValue 2 with
                // series Y = 4.5 and YMin = 3 give {"X": "2", "Y": "4.5", "YMin": "3"}.
                DataPoints.Add(row.Values);
            }

            // Internal function to get the xvalue as a key to the row collection
            int GetXValueKey(DataRowView drv)
            {
                // A null XValue and an XValue of -1 both map to key -1 and so share one row.
                if (drv.Row["XValue"] == DBNull.Value) return -1;
                return Convert.ToInt32(drv.Row["XValue"]);
            }

            // Internal function to get the xvalue from the row
            string GetXValue(DataRowView drv)
            {
                if (drv.Row["XValue"] == DBNull.Value) return "null";
                return Convert.ToString(drv.Row["XValue"]);
            }
        }

        /// <summary>
        /// Used for the aggregate panels: it starts with no data points, a null DisaggregatedBy and
        /// the default ChartType.
        /// </summary>
        internal JsonChartPanel(int panelId, string panelTitle, int? filter)
        {
            PanelId = panelId;
            PanelTitle = panelTitle;
            this.filter = filter;
        }

        /// <summary>
        /// One point under construction: the integer x key used for sorting and the dictionary that
        /// becomes the data point.
        /// </summary>
        private class TempRow
        {
            public int XValue;
            public Dictionary<string, string> Values = new Dictionary<string, string>();

            public TempRow(int xVal)
            {
                XValue = xVal;
            }
        }
    }
}
