using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Globalization;
using PelbeRex.Apex;

namespace PelbeRex.Core
{
    /// <summary>
    /// Builds the rows behind one results chart. There is one row per panel, scenario, transformer,
    /// iteration, series type and X point. X and Y are stored as formatted text. All the work
    /// happens in the constructor, so Output is complete once the object exists.
    /// </summary>
    internal class VizManagerChartSimulator
    {
        /// <summary>
        /// The chart output.
        /// </summary>
        public DataTable Output { get; set; }

        /// <summary>
        /// The chart type.
        /// </summary>
        public ChartType ChartType
        {
            get { return m_ChartType; }
        }

        #region Private variable members

        private readonly DataRow m_ChartRow;
        private readonly Layout m_Layout;
        private readonly ChartSettingsHelper m_ChartHelper;
        private readonly ChartDescriptor m_XDescriptor;
        private readonly ChartDescriptorCollection m_YDescriptors;
        private readonly List<int?> m_YVariableTransformers;
        private readonly ScenarioResultCollection m_Scenarios;

        private readonly bool m_IsDateTimeBasedLibrary;

        private readonly ChartType m_ChartType;
        private readonly IterationType m_IterationType;
        private readonly ErrorBarType m_ErrorBarType;
        private readonly bool m_PanelNoDataAsZero;
        private readonly int m_SingleIteration;   // if chart is configured for single iteration, this is the iteration number;
                                                  // otherwise it's the minimum iteration.
        private List<int> m_Timesteps;
        private string m_YValueFormat;
        private string m_XValueFormat;
        public double? MinPercentile;
        public double? MaxPercentile;

        #endregion

        /// <summary>
        /// Constructor (primary)
        /// </summary>
        /// <param name="chartId"></param>
        /// <param name="chartRow"></param>
        /// <param name="layout"></param>
        /// <param name="xDescriptor"></param>
        /// <param name="yDescriptors"></param>
        /// <param name="yVariableTransformers"></param>
        /// <param name="scenarios"></param>
        /// <param name="store"></param>
        public VizManagerChartSimulator(
            int chartId, 
            DataRow chartRow, 
            Project project, 
            Layout layout, 
            ChartDescriptor xDescriptor, 
            ChartDescriptorCollection yDescriptors, 
            List<int?> yVariableTransformers, 
            ScenarioResultCollection scenarios, 
            DataStore store)
        {
            m_ChartHelper = new ChartSettingsHelper(chartId, project);
            m_ChartRow = chartRow;
            m_Layout = layout;
            m_XDescriptor = xDescriptor;
            m_YDescriptors = yDescriptors;
            m_YVariableTransformers = yVariableTransformers;
            m_Scenarios = scenarios;
            m_IsDateTimeBasedLibrary = CoreShared.IsDateTimeBasedLibrary(project.Library);

            // The chart type has to be read before GetTimesteps, because the timestep list is
            // built differently for line and column charts. The iteration type has to be known
            // before the iteration and timestep setup that follows.
            m_ChartType = m_ChartHelper.GetChartType();
            m_IterationType = m_ChartHelper.GetIterationType();
            m_ErrorBarType = m_ChartHelper.GetErrorBarType();
            // Stores the single iteration, or the minimum iteration, across all scenarios and
            // transformers. Each scenario later reuses this value in single-iteration mode.
            m_SingleIteration = GetSingleIterOrMinIter(store);
            m_Timesteps = GetTimesteps(store);
            m_PanelNoDataAsZero = m_ChartHelper.GetChartBool("PanelNoDataAsZero");

            // The output table, the number formats and the percentiles must all exist before
            // AppendData runs. It formats every X and Y value and reads MinPercentile and
            // MaxPercentile while writing rows.
            this.Output = CreateOutputTable();

            SetupFormats();
            SetupPercentiles(store);

            this.AppendData(store, project);
        }

        #region Public methods

        /// <summary>
        /// Append the data table with simulator output data.
        /// </summary>
        /// <param name="store"></param>
        public void AppendData(DataStore store, Project project)
        {
            // Outer-most loop over "panels"
            foreach (ChartDescriptor yDescriptor in m_YDescriptors)
            {
                // For time-linked libraries, an additional dimension associated
                // with time (e.g. iteration or timestep) can be optionally enabled
                // on line charts. If the chart descriptor actually contains a time
                // dimension (see next condition), loop over each of these additional
                // dimensions, and each grouping of data in a single line series. If
                // enabled, this set of enumerations should be configured as a data
                // point annotation.
                List<int> timeEnums = new List<int>();
                if (m_Timesteps == null || !CoreShared.DataSheetHasTimeDimension(project, yDescriptor.DatasheetName))
                {
                    // -1 is the "no timestep constraint" entry. It is used when no timestep range
                    // could be built, or when this panel's datasheet has no time dimension, so the
                    // panel still gets one pass through the timestep loop.
                    timeEnums.Add(-1);
                }
                else
                {
                    for (int t = 0; t < m_Timesteps.Count(); t++)
                    {
                        timeEnums.Add(m_Timesteps.ElementAtOrDefault(t));
                    }
                }

                // For each Scenario
                foreach (Scenario scenario in m_Scenarios)
                {
                    // For each YVariableTransformer
                    foreach (int? yTransformer in 
                        CoreShared.GetYVariableTransformerList(scenario, m_YVariableTransformers, store))
                    {
                        // The same descriptor objects are reused for every transformer. The id has
                        // to be set here, before the existence check and before the nested
                        // AppendData, because AppendDataPoints reads yDescriptor.TransformerId
                        // when it writes the Transformer column.
                        yDescriptor.TransformerId = yTransformer;
                        if (CoreShared.TransformerDataExists(yDescriptor, scenario, store))
                        {
                            if (m_XDescriptor != null)
                            {
                                // The X descriptor is given the Y transformer so both computation
                                // tables come from the same transformer's data.
                                m_XDescriptor.TransformerId = yTransformer;
                            }
                            AppendData(
                                yDescriptor, 
                                scenario, yTransformer, timeEnums, 
                                store);
                        }
                    }
                }
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Append the data table with simulator output data
        /// </summary>
        /// <param name="yDescriptor"></param>
        /// <param name="scenario"></param>
        /// <param name="transformerId"></param>
        /// <param name="timestepConstraints"></param>
        /// <param name="store"></param>
        private void AppendData(
            ChartDescriptor yDescriptor, 
            Scenario scenario, int? transformerId, 
            List<int> timestepConstraints, 
            DataStore store)
        {
            var minIteration = this.GetMinIteration(scenario, transformerId, store);
            var maxIteration = this.GetMaxIteration(scenario, transformerId, store);
            var singleOrMinIteration = this.GetSingleIterOrMinIter(scenario, transformerId, store);
            var timestepZero = this.GetTimestepZero(scenario, store);

            if (singleOrMinIteration.HasValue && maxIteration.HasValue)
            {
                // In single-iteration mode the chart-wide iteration can lie beyond this scenario
                // or transformer's last iteration. For example, chart iteration 10 against a
                // maximum of 5 adds no rows for this combination.
                if (singleOrMinIteration.Value > maxIteration.Value)
                {
                    // User set single iteration but this transformer doesn't have that iteration,
                    // just skip it.
                    return;
                }
            }

            ComputationTable computationTable = ChartComputationTable.CreateComputationTable(yDescriptor, scenario, 
                timestepConstraints, minIteration, maxIteration, m_IsDateTimeBasedLibrary, store);

            ComputationTable xComputationTable = ChartComputationTable.CreateXVariableComputationTable(scenario, 
                timestepConstraints, minIteration, maxIteration, m_IsDateTimeBasedLibrary, m_XDescriptor, store);

            // When calculating error bars we to check whether it's possible, which involves making sure
            // we have a minimum iteration defined (which is always iteration 1 when the iteration
            // type is by range with sampling "All" or iteration 1 when the iteration type is by
            // single iteration (which may not be the same as minIteration) as well as the percentile
            // values if we're doing a percentile error bar.
            //
            bool allowErrorBar = this.ShouldCalculateErrorBar(scenario, transformerId, store) && computationTable.HasIterations;

            // SingleValue and All both take one pass. For All, the X and Y lookups get the All
            // type, so the iterations are combined inside those lookups rather than by looping
            // here.
            if (m_IterationType == IterationType.SingleValue || m_IterationType == IterationType.AllValue)
            {
                // In this use case, we only have one iteration value to process
                this.AppendSingleIterationData(yDescriptor, m_IterationType, 
                    singleOrMinIteration, timestepZero, allowErrorBar, minIteration, maxIteration, 
                    timestepConstraints, computationTable, xComputationTable, scenario);
            }
            else
            {
                if (minIteration.HasValue && computationTable.HasIterations)
                {
                    // Multiple iterations are "rolled-up" to calculate the chart data point
                    for (int i = minIteration.Value; i <= maxIteration.Value; i++)
                    {
                        AppendSingleIterationData(yDescriptor, IterationType.SingleValue, i, 
                            timestepZero, allowErrorBar, minIteration, maxIteration,
                            timestepConstraints, computationTable, xComputationTable, scenario);
                    }
                }
                else
                {
                    // We don't have iterations
                    AppendSingleIterationData(yDescriptor, IterationType.SingleValue, singleOrMinIteration, 
                        timestepZero, allowErrorBar, minIteration, maxIteration,
                        timestepConstraints, computationTable, xComputationTable, scenario);
                }
            }
        }

        /// <summary>
        /// Appends data to a table for single iteration chart data.
        /// </summary>
        /// <param name="yDescriptor">The ChartDescriptor used to get data for the Y axis.</param>
        /// <param name="iterationType">The IterationType of the chart.</param>
        /// <param name="iteration">The iteration to append data for.</param>
        /// <param name="timestepZero">The Timestep Zero timestep.</param>
        /// <param name="allowErrorBar">Whether error bars are allowed in this chart.</param>
        /// <param name="minIteration">The minimum iteration in the computation table.</param>
        /// <param name="maxIteration">The maximum iteration in the computation table.</param>
        /// <param name="timestepConstraints">The timestep constraints as integer values.</param>
        /// <param name="computationTable">The computation table to append data from.</param>
        /// <param name="xComputationTable">A second computation table for the X variable.</param>
        /// <param name="scenario">The scenario being processed.</param>
        private void AppendSingleIterationData(
            ChartDescriptor yDescriptor,
            IterationType iterationType,
            int? iteration,
            int? timestepZero,
            bool allowErrorBar,
            int? minIteration, int? maxIteration,
            List<int> timestepConstraints,
            ComputationTable computationTable,
            ComputationTable xComputationTable,
            Scenario scenario)
        {
            foreach (int timestep in timestepConstraints)
            {
                // The timestep-zero point is skipped only when the descriptor asks for it and this
                // scenario actually has a timestep zero.
                if (yDescriptor.SkipTimestepZero)
                {
                    if (timestepZero.HasValue)
                    {
                        if (timestep == timestepZero.Value)
                        {
                            continue;
                        }
                    }
                }
                object xObject = CoreShared.GetLineChartXAxisValue(iteration, timestep, xComputationTable, iterationType, m_IsDateTimeBasedLibrary);
                // Points with no X value are dropped entirely, so no Y, YMin or YMax row is
                // written for them.
                if (xObject != DBNull.Value)
                {
                    object yObject = CoreShared.GetLineChartYAxisValue(iteration, timestep, computationTable, iterationType);
                    // With PanelNoDataAsZero, a missing Y becomes 0 and then goes through the same
                    // validation and formatting as a real value. Without it, the point keeps a
                    // null Y, and error bars are skipped for it.
                    if (yObject == DBNull.Value && m_PanelNoDataAsZero)
                    {
                        yObject = GetYValueToDBValue(0d);
                    }// Set point to zero

                    if (yObject != DBNull.Value)
                    {
                        var d = Convert.ToDouble(yObject, CultureInfo.InvariantCulture);
                        CoreShared.ValidateChartSeriesValue(d, scenario);
                        yObject = GetYValueToDBValue(d);
                    }

                    // Row has no iteration value if there are no iterations in library or all iterations are combined
                    int? rowIteration = iteration;
                    // When iterations are combined, or the table has none, the Iteration column is
                    // left null. This means every row for the point looks the same whichever
                    // iteration produced it.
                    if (!computationTable.HasIterations || iterationType == IterationType.AllValue)
                    {
                        rowIteration = null;
                    }

                    if (allowErrorBar && yObject != DBNull.Value)
                    {
                        double minValue = double.NaN;
                        double maxValue = double.NaN;

                        if (m_ErrorBarType == ErrorBarType.MinMax)
                        {
                            minValue = ChartComputationTable.CalculateMinimum(timestep, computationTable, this.m_PanelNoDataAsZero);
                            maxValue = ChartComputationTable.CalculateMaximum(timestep, computationTable, this.m_PanelNoDataAsZero);
                        }
                        else
                        {
                            // minIteration.Value cannot be null here. allowErrorBar is only true
                            // when ShouldCalculateErrorBar found a per-scenario minimum iteration.
                            ChartComputationTable.CalculatePercentiles(timestep,
                                minIteration.Value, maxIteration.Value, MinPercentile, MaxPercentile, this.m_PanelNoDataAsZero,
                                ref minValue, ref maxValue, computationTable);
                        }

                        // Add MinMax values
                        // Add YValue
                        AppendDataPoints(yDescriptor, scenario, rowIteration, xObject, "YMax", maxValue);
                        AppendDataPoints(yDescriptor, scenario, rowIteration, xObject, "Y", yObject);
                        AppendDataPoints(yDescriptor, scenario, rowIteration, xObject, "YMin", minValue);
                    }
                    else
                    {
                        // No iterations in library - no error bars; add YValue only
                        AppendDataPoints(yDescriptor, scenario, rowIteration, xObject, "Y", yObject);
                    }
                }
            }
        }

        /// <summary>
        /// Append single data point
        /// </summary>
        /// <remarks>
        /// If iteration has no value, the temporary table will contain null value
        /// </remarks>
        /// <param name="yDescriptor"></param>
        /// <param name="scenario"></param>
        /// <param name="iteration"></param>
        /// <param name="xValue"></param>
        /// <param name="seriesType"></param>
        /// <param name="yValue"></param>
        private void AppendDataPoints(ChartDescriptor yDescriptor, Scenario scenario, 
            int? iteration, object xValue, string seriesType, object yValue)
        {
            DataRow newRow = this.Output.NewRow();

            // Panel and Scenario hold the descriptor and scenario ids. Transformer and Iteration
            // become DBNull when they have no value.
            newRow["Panel"] = yDescriptor.Id;
            newRow["Scenario"] = scenario.Id;
            newRow["Transformer"] = GetDBValue(yDescriptor.TransformerId);
            newRow["Iteration"] = GetDBValue(iteration);
            newRow["SeriesType"] = seriesType;
            newRow["XValue"] = GetXValueToDBValue(xValue);
            newRow["YValue"] = GetYValueToDBValue(yValue);
            
            this.Output.Rows.Add(newRow);
        }

        /// <summary>
        /// Returns an (empty) DataTable representation of the Vizualization layer
        /// </summary>
        /// <returns></returns>
        private static DataTable CreateOutputTable()
        {
            // Every column is typed object so that one column can hold ids, DBNull and the
            // formatted strings.
            DataTable output = new DataTable()
            {
                Columns =
                {
                    { "Panel", typeof(object) },
                    { "Scenario", typeof(object) },
                    { "Transformer", typeof(object) },
                    { "Iteration", typeof(object) },
                    { "SeriesType", typeof(object) },
                    { "XValue", typeof(object) },
                    { "YValue", typeof(object) }
                }
            };

            // The captions differ from the column names for the first four columns and SeriesType.
            // Code reading by name must use "Panel", "Scenario" and so on, not the captions.
            output.Columns["Panel"].Caption = "PanelId";
            output.Columns["Scenario"].Caption = "ScenarioId";
            output.Columns["Transformer"].Caption = "TransformerId";
            output.Columns["Iteration"].Caption = "Iteration";
            output.Columns["SeriesType"].Caption = "Series";
            output.Columns["XValue"].Caption = "XValue";
            output.Columns["YValue"].Caption = "YValue";
            
            return output;
        }

        /// <summary>
        /// Formats the X value.
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        private object GetXValueToDBValue(object x)
        {
            double d = Convert.ToDouble(x);
            if (this.m_IsDateTimeBasedLibrary)
            {
                return DateTime.FromOADate(d).ToString("yyyy-MM-dd");
            }
            else
            {
                // In a non-date library, an X of -1 is written as null rather than as the text
                // "-1". In a date library, X is treated as an OLE Automation date and written as a
                // yyyy-MM-dd string.
                if (d == -1.0)
                {
                    return DBNull.Value;
                }
                else
                {
                    return d.ToString(this.m_XValueFormat);
                }
            }
        }

        /// <summary>
        /// Formats the Y value
        /// </summary>
        /// <param name="y"></param>
        /// <returns></returns>
        private object GetYValueToDBValue(object y)
        {
            if (y == DBNull.Value)
            {
                return DBNull.Value;
            }
            else
            {
                return Convert.ToDouble(y).ToString(this.m_YValueFormat);
            }
        }

        /// <summary>
        /// Gets the iteration to start running from on the simulator's insert.
        /// </summary>
        /// <param name="store"></param>
        /// <returns></returns>
        private int GetSingleIterOrMinIter(DataStore store)
        {
            var maxIteration = this.GetMaxIteration(store);
            var minIteration = this.GetMinIteration(store);
            if (minIteration.HasValue && maxIteration.HasValue)
            {
                var singleIteration = m_ChartHelper.GetIteration();
                if (singleIteration.HasValue)
                {
                    // The configured iteration is used only if it lies inside the chart-wide
                    // min..max range. Otherwise this falls back to the minimum iteration, and to 1
                    // when there are no iterations at all.
                    if (singleIteration.Value >= minIteration.Value && singleIteration.Value <= maxIteration.Value)
                    {
                        return singleIteration.Value;
                    }
                }
            }
            if (minIteration.HasValue)
            {
                return minIteration.Value;
            }
            return 1;
        }

        internal int? GetSingleIterOrMinIter(Scenario scenario, int? transformerId, DataStore store)
        {
            var iter = GetMinIteration(scenario, transformerId, store);
            // Returns the chart-wide iteration, not this scenario's own minimum. The range check
            // against this scenario's maximum is done by the caller.
            if (this.m_IterationType == IterationType.SingleValue && iter.HasValue)
            {
                return m_SingleIteration;
            }
            return iter;
        }

        /// <summary>
        /// Gets the minimum iteration from chart data.
        /// </summary>
        /// <param name="scenario"></param>
        /// <param name="transformerId"></param>
        /// <param name="store"></param>
        /// <returns></returns>
        private int? GetMinIteration(Scenario scenario, int? transformerId, DataStore store)
        {
            return CoreShared.GetMinIteration(
                scenario, m_Layout,
                m_YDescriptors, m_XDescriptor,
                transformerId,
                store);
        }

        private int? GetMaxIteration(Scenario scenario, int? transformerId, DataStore store)
        {
            return CoreShared.GetMaxIteration(
                scenario, m_Layout,
                m_YDescriptors, m_XDescriptor,
                transformerId,
                store);
        }

        private int? GetMinIteration(DataStore store)
        {
            return CoreShared.GetMinIteration(m_Scenarios, m_Layout,
                m_YDescriptors, m_YVariableTransformers, m_XDescriptor, store);
        }

        private int? GetMaxIteration(DataStore store)
        {
            return CoreShared.GetMaxIteration(m_Scenarios, m_Layout,
                m_YDescriptors, m_YVariableTransformers, m_XDescriptor, store);
        }

        private int? GetMinOfMaxIterations(DataStore store)
        {
            return CoreShared.GetMinOfMaxIteration(m_Scenarios, m_Layout,
                m_YDescriptors, m_YVariableTransformers, m_XDescriptor, store);
        }

        private int? GetMinTimestepAsInteger(DataStore store)
        {
            return CoreShared.GetMinTimestepAsInteger(m_Scenarios, m_Layout,
                m_YDescriptors, m_XDescriptor, store);
        }

        private int? GetMaxTimestepAsInteger(DataStore store)
        {
            return CoreShared.GetMaxTimestepAsInteger(m_Scenarios, m_Layout,
                m_YDescriptors, m_XDescriptor, store);
        }

        private DateTime? GetMinTimestepAsDateTime(DataStore store)
        {
            return CoreShared.GetMinTimestepAsDateTime(m_Scenarios, m_Layout,
                m_YDescriptors, m_XDescriptor, store);
        }

        private DateTime? GetMaxTimestepAsDateTime(DataStore store)
        {
            return CoreShared.GetMaxTimestepAsDateTime(m_Scenarios, m_Layout,
                m_YDescriptors, m_XDescriptor, store);
        }

        internal int? GetTimestepZero(Scenario scenario, DataStore store)
        {
            return CoreShared.GetTimestepZero(scenario, m_Layout,
                m_YDescriptors, m_XDescriptor,
                m_IsDateTimeBasedLibrary, store);
        }

        private List<int> GetTimesteps(DataStore store)
        {
            if (m_IsDateTimeBasedLibrary)
            {
                return GetTimestepsAsDateTime(store);
            }
            else
            {
                return GetTimestepsAsInteger(store);
            }
        }

        /// <summary>
        /// Returns timestep constraint list as numeric (OADate) values.
        /// </summary>
        /// <param name="store"></param>
        /// <returns></returns>
        private List<int> GetTimestepsAsDateTime(DataStore store)
        {
            List<int> timesteps = new List<int>();
            string chartTimesteps = m_ChartHelper.GetTimesteps(m_ChartType);
            DateTime? minTimestep = this.GetMinTimestepAsDateTime(store);
            DateTime? maxTimestep = this.GetMaxTimestepAsDateTime(store);
            if (minTimestep == null || maxTimestep == null)
            {
                // Returning null rather than an empty list tells AppendData to use the single -1
                // entry instead of looping over no timesteps at all.
                return null; // User must generate
            }
            if (chartTimesteps == null)
            {
                // Construct from min-max range
                if (m_ChartType == ChartType.Line)
                {
                    string s = CoreShared.FormatDateTimeRange(minTimestep.Value, maxTimestep.Value);
                    CoreShared.GetTimestepsListAsDateTime_LineChart(s, minTimestep.Value, maxTimestep.Value, timesteps);
                }
                else
                {
                    // With no saved timestep setting, a column chart is built from the maximum
                    // timestep only. A line chart is built from the full min..max range.
                    CoreShared.GetTimestepsListAsDateTime_ColChart(null, maxTimestep.Value, timesteps);
                }
            }
            else
            {
                if (m_ChartType == ChartType.Line)
                {
                    CoreShared.GetTimestepsListAsDateTime_LineChart(chartTimesteps, minTimestep.Value, maxTimestep.Value, timesteps);
                }
                else
                {
                    CoreShared.GetTimestepsListAsDateTime_ColChart(chartTimesteps, maxTimestep.Value, timesteps);
                }
            }
            return timesteps;
        }

        /// <summary>
        /// Returns timestep constraint list as integer values.
        /// </summary>
        /// <param name="store"></param>
        /// <returns></returns>
        private List<int> GetTimestepsAsInteger(DataStore store)
        {
            List<int> timesteps = new List<int>();
            string chartTimesteps = m_ChartHelper.GetTimesteps(m_ChartType);
            int? minTimestep = this.GetMinTimestepAsInteger(store);
            int? maxTimestep = this.GetMaxTimestepAsInteger(store);
            if (minTimestep == null || maxTimestep == null)
            {
                return null; // User must generate
            }
            if (chartTimesteps == null)
            {
                // Construct from min-max range
                if (m_ChartType == ChartType.Line)
                {
                    string s = CoreShared.FormatIntegerRange(minTimestep.Value, maxTimestep.Value);
                    CoreShared.GetTimestepsListAsInteger_LineChart(s, minTimestep.Value, maxTimestep.Value, timesteps);
                }
                else
                {
                    // With no saved timestep setting, a column chart is built from the maximum
                    // timestep only. A line chart gets the full min..max range, formatted as a
                    // range string first.
                    CoreShared.GetTimestepsListAsInteger_ColChart(null, maxTimestep.Value, timesteps);
                }
            }
            else
            {
                if (m_ChartType == ChartType.Line)
                {
                    CoreShared.GetTimestepsListAsInteger_LineChart(chartTimesteps, minTimestep.Value, maxTimestep.Value, timesteps);
                }
                else
                {
                    CoreShared.GetTimestepsListAsInteger_ColChart(chartTimesteps, maxTimestep.Value, timesteps);
                }
            }
            return timesteps;
        }

        private bool ShouldCalculateErrorBar(Scenario scenario, int? transformerId, DataStore store)
        {
            // None means no error bars are wanted. Percentile bars also need a minimum
            // percentile, and both min/max and percentile bars need iterations to exist, both
            // chart-wide and for this scenario.
            if (m_ErrorBarType == ErrorBarType.None)
            {
                return false;
            }
            if (m_ErrorBarType == ErrorBarType.Percentile && !this.MinPercentile.HasValue)
            {
                return false;
            }
            if (GetMinIteration(store).HasValue == false)
            {
                return false;
            }
            int? minIteration = GetMinIteration(scenario, transformerId, store);
            if (minIteration.HasValue == false)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Configures string-formatting objects for number display.
        /// </summary>
        private void SetupFormats()
        {
            int yDecimals = m_ChartHelper.GetYAxisDecimalPlaces();
            int xDecimals = m_ChartHelper.GetXAxisDecimalPlaces();
            m_YValueFormat = GetNumericFormatString(yDecimals);
            m_XValueFormat = GetNumericFormatString(xDecimals);
        }

        /// <summary>
        /// Configures percentile values if applicable.
        /// </summary>
        /// <param name="store"></param>
        private void SetupPercentiles(DataStore store)
        {
            // Percentiles are set up only when iterations exist and percentile bars are selected.
            // In every other case MinPercentile stays null, and ShouldCalculateErrorBar then
            // rejects percentile bars.
            if (GetMinIteration(store).HasValue && m_ErrorBarType == ErrorBarType.Percentile)
            {
                // The iteration count given to the helper is the smallest of the per-scenario
                // maximum iterations. This keeps the percentile bounds checked against the
                // scenario with the fewest iterations.
                var numIterations = GetMinOfMaxIterations(store);
                var percentileHelper = new PercentileHelper(m_ChartRow, numIterations);
                if (percentileHelper.ArePercentileValuesValid() == false)
                {
                    System.Console.WriteLine("WARNING: Percentile values invalid. Using defaults.");
                    // Clearing these cells changes the chart row the caller passed in, not a copy.
                    // The helper used on the next lines was built from the row before it was
                    // cleared.
                    m_ChartRow["ErrorBarMinPercentile"] = DBNull.Value;
                    m_ChartRow["ErrorBarMaxPercentile"] = DBNull.Value;
                }
                MinPercentile = percentileHelper.GetMinPercentile();
                MaxPercentile = percentileHelper.GetMaxPercentile();
            }
        }

        #endregion

        #region "Static"

        /// <summary>
        /// Convert a nullable integer type to a database value
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal static object GetDBValue(int? value)
        {
            // For int? the default is null, so only a missing value becomes DBNull. An iteration
            // or transformer id of 0 is kept as 0.
            if (value == default)
            {
                return DBNull.Value;
            }
            return (object)value;
        }

        /// <summary>
        /// Returns a format string following .NET conventions.
        /// </summary>
        /// <param name="n">The number of decimal places.</param>
        /// <returns></returns>
        internal static string GetNumericFormatString(int n)
        {
            // Zero decimals uses "F0". Otherwise a custom pattern is built, with one 0 per decimal
            // place. For example, n = 2 gives "0.00", so 3.14159 is written as "3.14" and 0.5 as
            // "0.50".
            if (n == 0)
            {
                return "F0";
            }
            string result = "0.";
            for (int i = 0; i < n; i++)
            {
                result += "0";
            }
            return result;
        }

        #endregion

    }
}
