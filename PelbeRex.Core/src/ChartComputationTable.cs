/*
 * Builds tables of summed chart values, one row per iteration and one column per timestep, and
 * computes statistics from them. CreateComputationTable asks GetAggregateData for summed rows,
 * which come first from a package chart provider, then from ChartCache keyed by scenario,
 * generated SQL and provider tag, and last from a fresh query that is then cached. Each summed row
 * is keyed by its iteration and timestep and placed into the matching cell of the new table.
 * CalculateSingle, CalculateMean, CalculateMinimum, CalculateMaximum and CalculatePercentiles then
 * each read one timestep column of that table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace PelbeRex.Core
{
    /// <summary>
    /// Has no fields; all state lives in the tables passed in and in ChartCache.
    /// </summary>
    internal class ChartComputationTable
    {
       /// <summary>
       /// Column names are "t" plus the timestep, so timestep 10 gives "t10" and the no-timestep
       /// column is "t-1".
       /// </summary>
       private static string CreateColumnName(int timestep)
        {
            return string.Format(CultureInfo.InvariantCulture, "t{0}", timestep);
        }

        /// <summary>
        /// The summed rows and the table-filling loop both build their keys here, so they must
        /// agree; iteration 3 and timestep 10 give "i-3-t10".
        /// </summary>
        private static string GetKeyForIterationTimestep(int iteration, int timestep)
        {
            return string.Format(CultureInfo.InvariantCulture, "i-{0}-t{1}", iteration, timestep);
        }

        private static string GetKeyForRow(DataRow row)
        {
            int iteration = GetIteration(row);
            int timestep = GetTimestep(row);

            return GetKeyForIterationTimestep(iteration, timestep);
        }

        /// <summary>
        /// Used when timesteps are dates: the date in the timestep column is turned into an integer
        /// by CoreShared.DateTimeToOADateTimestep, so the requested timesteps must be in that same
        /// integer form to match. A missing or null date keeps timestep -1.
        /// </summary>
        private static string GetKeyForRowAsDateTime(DataRow row)
        {
            int iteration = GetIteration(row);
            int timestep = -1;

            if (row.Table.Columns.Contains(CoreConstants.TIMESTEP_COLUMN_NAME) && row[CoreConstants.TIMESTEP_COLUMN_NAME] != DBNull.Value)
            {
                timestep = CoreShared.DateTimeToOADateTimestep(Convert.ToDateTime(row[CoreConstants.TIMESTEP_COLUMN_NAME], CultureInfo.InvariantCulture));
            }
            
            return GetKeyForIterationTimestep(iteration, timestep);
        }

        /// <summary>
        /// A missing or null iteration reads as 0, which matches the single row built when a table
        /// has no iterations.
        /// </summary>
        private static int GetIteration(DataRow row)
        {
            if (!row.Table.Columns.Contains(CoreConstants.ITERATION_COLUMN_NAME) || row[CoreConstants.ITERATION_COLUMN_NAME] == DBNull.Value)
            {
                return 0;
            }

            return Convert.ToInt32(row[CoreConstants.ITERATION_COLUMN_NAME]);
        }

        /// <summary>
        /// A missing or null timestep reads as -1, which matches the "t-1" column used when no
        /// timesteps are requested.
        /// </summary>
        private static int GetTimestep(DataRow row)
        {
            if (!row.Table.Columns.Contains(CoreConstants.TIMESTEP_COLUMN_NAME) || row[CoreConstants.TIMESTEP_COLUMN_NAME] == DBNull.Value)
            {
                return -1;
            }

            return Convert.ToInt32(row[CoreConstants.TIMESTEP_COLUMN_NAME]);
        }

        /// <summary>
        /// Adds empty integer iteration and timestep columns where absent, so later steps see both
        /// columns whatever grouping the query used; their null cells read as iteration 0 and
        /// timestep -1.
        /// </summary>
        private static void GuaranteeDataColumns(DataTable dt)
        {
            if (!dt.Columns.Contains(CoreConstants.ITERATION_COLUMN_NAME))
            {
                dt.Columns.Add(new DataColumn(CoreConstants.ITERATION_COLUMN_NAME, typeof(int)));
            }

            if (!dt.Columns.Contains(CoreConstants.TIMESTEP_COLUMN_NAME))
            {
                dt.Columns.Add(new DataColumn(CoreConstants.TIMESTEP_COLUMN_NAME, typeof(int)));
            }
        }

        /// <summary>
        /// Tries three sources in order and returns the first table found: a package chart
        /// provider, ChartCache, then a direct query. Provider tables are returned without being
        /// cached. A cache hit is returned as is, because tables this method stores already had the
        /// key columns added before caching.
        /// </summary>
        private static DataTable GetAggregateData(DataStore store, ChartDescriptor descriptor, DataSheet dataSheet, bool isTimestepDateTime)
        {
            DataTable dt;
            string sql;

            dt = ProviderGetData(store, descriptor, dataSheet);

            if (dt != null)
            {
                GuaranteeDataColumns(dt);
                return dt;
            }

            // The SQL is built even when the query may not run, because it is part of the cache
            // lookup together with the tag.
            sql = GetAggregateSql(dataSheet, descriptor);
            string cacheTag = GetProviderCacheTag(dataSheet.Library, descriptor);

            dt = ChartCache.GetCachedData(dataSheet.Scenario, sql, cacheTag, isTimestepDateTime);

            if (dt != null)
            {
                return dt;
            }

            dt = store.CreateDataTableFromQuery(sql, "ChartData");
            GuaranteeDataColumns(dt);

            ChartCache.SetCachedData(dataSheet.Scenario, sql, dt, cacheTag);

            return dt;
        }

        /// <summary>
        /// Builds a SUM query over the descriptor's column for one scenario. The WHERE clause
        /// starts with the scenario id test, and each further condition is appended with AND in its
        /// own parentheses; filter strings are inserted as written. The GROUP BY follows whichever
        /// of the iteration and timestep columns the data sheet has, so the result holds one sum
        /// per iteration and timestep pair, per iteration, per timestep, or a single total row.
        /// </summary>
        private static string GetAggregateSql(DataSheet datasheet, ChartDescriptor descriptor)
        {
            string ssWhere;
            string sumClause;
            string sql;
            bool ssIncludesIteration;
            bool ssIncludesTimestep;

            ssWhere = string.Format(
                CultureInfo.InvariantCulture,
                "([{0}]={1})",
                CoreConstants.SCENARIO_ID_COLUMN_NAME,
                datasheet.Scenario.Id);

            sumClause = string.Format(
                CultureInfo.InvariantCulture,
                "SUM([{0}]) AS {1}",
                descriptor.ColumnName,
                CoreConstants.SUM_OF_AMOUNT_COLUMN_NAME);

            // Keeps only rows whose source column equals the descriptor's source value.
            if (descriptor.VariableSourceColumnName != null)
            {
                ssWhere = string.Format(
                    CultureInfo.InvariantCulture,
                    "{0} AND ([{1}]={2})",
                    ssWhere,
                    descriptor.VariableSourceColumnName,
                    descriptor.VariableSourceValue);
            }

            if (!string.IsNullOrEmpty(descriptor.DisaggregateFilter))
            {
                ssWhere = string.Format(
                    CultureInfo.InvariantCulture,
                    "{0} AND ({1})",
                    ssWhere,
                    descriptor.DisaggregateFilter);
            }
            
            if (!string.IsNullOrEmpty(descriptor.IncludeDataFilter))
            {
                ssWhere = string.Format(
                    CultureInfo.InvariantCulture,
                    "{0} AND ({1})",
                    ssWhere,
                    descriptor.IncludeDataFilter);
            }

            if (!string.IsNullOrEmpty(descriptor.SubsetFilter))
            {
                ssWhere = string.Format(
                    CultureInfo.InvariantCulture,
                    "{0} AND ({1})",
                    ssWhere,
                    descriptor.SubsetFilter);
            }

            // Only sheets with a transformer column get this test: a set TransformerId keeps that
            // transformer's rows, and a null one keeps only rows with a null TransformerID.
            if (datasheet.Columns.Contains(CoreConstants.TRANSFORMER_ID_COLUMN_NAME))
            {
                if (descriptor.TransformerId != null)
                {
                    ssWhere = string.Format(
                        CultureInfo.InvariantCulture,
                        "{0} AND (TransformerID={1})",
                        ssWhere,
                        descriptor.TransformerId.GetValueOrDefault());
                }
                else
                {
                    ssWhere = string.Format(
                        CultureInfo.InvariantCulture,
                        "{0} AND (TransformerID IS NULL)",
                        ssWhere);
                }
            }

            ssIncludesIteration = datasheet.Columns.Contains(CoreConstants.ITERATION_COLUMN_NAME);
            ssIncludesTimestep = datasheet.Columns.Contains(CoreConstants.TIMESTEP_COLUMN_NAME);

            if (ssIncludesIteration & ssIncludesTimestep)
            {
                sql = string.Format(
                    CultureInfo.InvariantCulture,
                    "SELECT {0},{1},{2} FROM [{3}] WHERE {4} GROUP BY [{5}],[{6}]",
                    CoreConstants.ITERATION_COLUMN_NAME,
                    CoreConstants.TIMESTEP_COLUMN_NAME,
                    sumClause,
                    descriptor.DatasheetName,
                    ssWhere,
                    CoreConstants.ITERATION_COLUMN_NAME,
                    CoreConstants.TIMESTEP_COLUMN_NAME);
            }
            else if (ssIncludesIteration)
            {
                sql = string.Format(
                    CultureInfo.InvariantCulture,
                    "SELECT {0},{1} FROM [{2}] WHERE {3} GROUP BY [{4}]",
                    CoreConstants.ITERATION_COLUMN_NAME,
                    sumClause,
                    descriptor.DatasheetName,
                    ssWhere,
                    CoreConstants.ITERATION_COLUMN_NAME);
            }
            else if (ssIncludesTimestep)
            {
                sql = string.Format(
                    CultureInfo.InvariantCulture,
                    "SELECT {0},{1} FROM [{2}] WHERE {3} GROUP BY [{4}]",
                    CoreConstants.TIMESTEP_COLUMN_NAME,
                    sumClause,
                    descriptor.DatasheetName,
                    ssWhere,
                    CoreConstants.TIMESTEP_COLUMN_NAME);
            }
            else
            {
                // With neither column the query yields one total row; once GuaranteeDataColumns
                // has run its key is "i-0-t-1", which the single iteration-0 row and the "t-1"
                // column pick up when neither iterations nor timesteps are requested.
                sql = string.Format(
                    CultureInfo.InvariantCulture,
                    "SELECT {0} FROM [{1}] WHERE {2}",
                    sumClause,
                    descriptor.DatasheetName,
                    ssWhere);
            }

            return sql;
        }

        /// <summary>
        /// Convenience overload for one timestep; the table gets a single column for it.
        /// </summary>
        internal static ComputationTable CreateComputationTable(
            ChartDescriptor descriptor,
            Scenario scenario,
            int timestep,
            int? minimumIteration,
            int? maximumIteration,
            bool isTimestepDateTime,
            DataStore store)
        {
            List<int> ssTimesteps;

            ssTimesteps = new List<int>() { timestep };

            return CreateComputationTable(
                descriptor,
                scenario,
                ssTimesteps,
                minimumIteration,
                maximumIteration,
                isTimestepDateTime,
                store);
        }

        /// <summary>
        /// Returns null when no x-variable descriptor is given; otherwise builds the table the same
        /// way as for any other descriptor.
        /// </summary>
        internal static ComputationTable CreateXVariableComputationTable(
            Scenario scenario,
            IEnumerable<int> timesteps,
            int? minimumIteration,
            int? maximumIteration,
            bool isTimestepDateTime,
            ChartDescriptor xVariableDescriptor,
            DataStore store)
        {
            if (xVariableDescriptor == null)
            {
                return null;
            }

            return CreateComputationTable(
                xVariableDescriptor,
                scenario,
                timesteps,
                minimumIteration,
                maximumIteration,
                isTimestepDateTime,
                store);
        }

        /// <summary>
        /// Works in three steps: one nullable double column per requested timestep, a dictionary of
        /// summed values by iteration-timestep key, then one row per iteration filled from that
        /// dictionary. Cells with no matching sum stay DBNull. For example, iterations 1 to 3 and
        /// timesteps {0, 5} give three rows with columns "t0" and "t5", and the cell for iteration
        /// 2 in "t5" takes the value under "i-2-t5".
        /// </summary>
        internal static ComputationTable CreateComputationTable(
            ChartDescriptor descriptor,
            Scenario scenario,
            IEnumerable<int> timesteps,
            int? minimumIteration,
            int? maximumIteration,
            bool isTimestepDateTime,
            DataStore store)
        {
            ComputationTable ssComputationTable;
            DataColumn ssColumn;
            DataSheet ssDataSheet;
            DataTable ssAggregateData;
            Dictionary<string, double> ssValues;
            int ssMinIteration;
            int ssMaxIteration;

            ssComputationTable = new ComputationTable();
            ssComputationTable.Locale = CultureInfo.InvariantCulture;

            // A null timestep list means a single "t-1" column, which matches rows from sheets
            // without a timestep column.
            if (timesteps != null)
            {
                foreach (int ssTimestep in timesteps)
                {
                    ssColumn = new DataColumn(CreateColumnName(ssTimestep), typeof(double));
                    ssColumn.DefaultValue = System.DBNull.Value;
                    ssComputationTable.Columns.Add(ssColumn);
                }
            }
            else
            {
                ssColumn = new DataColumn(CreateColumnName(-1), typeof(double));
                ssColumn.DefaultValue = System.DBNull.Value;
                ssComputationTable.Columns.Add(ssColumn);
            }

            ssDataSheet = scenario.GetDataSheet(descriptor.DatasheetName);
            ssAggregateData = GetAggregateData(store, descriptor, ssDataSheet, isTimestepDateTime);

            // With no summed rows the table keeps its columns but has no rows, and CalculateSingle
            // turns that into DBNull.
            if (ssAggregateData.Rows.Count == 0)
            {
                return ssComputationTable;
            }

            ssValues = new Dictionary<string, double>();

            foreach (DataRow ssRow in ssAggregateData.Rows)
            {
                string ssKey;
                
                ssKey = (isTimestepDateTime ? GetKeyForRowAsDateTime(ssRow) : GetKeyForRow(ssRow));
                object ssValue = ssRow[CoreConstants.SUM_OF_AMOUNT_COLUMN_NAME];
                
                // Null sums are skipped, and when two rows give the same key only the first is
                // kept.
                if (ssValue != System.DBNull.Value && !ssValues.ContainsKey(ssKey))
                {
                    ssValues.Add(ssKey, Convert.ToDouble(ssValue, CultureInfo.InvariantCulture));
                }
            }

            ssMinIteration = 0;
            ssMaxIteration = 0;

            // Iterations are used only when a minimum is given and the sheet has an iteration
            // column; maximumIteration must then have a value too. The minimum is stored in
            // ExtendedProperties so CalculateSingle can map an iteration to a row index. Otherwise
            // min and max both stay 0, so exactly one row is built, for iteration 0.
            if (minimumIteration.HasValue & ssDataSheet.Columns.Contains(CoreConstants.ITERATION_COLUMN_NAME))
            {
                ssMinIteration = minimumIteration.Value;
                ssMaxIteration = maximumIteration.Value;
                ssComputationTable.HasIterations = true;
                ssComputationTable.ExtendedProperties["MinimumIteration"] = ssMinIteration;
            }
            else
            {
                ssComputationTable.HasIterations = false;
            }

            // Rows are added in iteration order, so a row's index equals its iteration minus the
            // minimum.
            for (int ssIteration = ssMinIteration; ssIteration <= ssMaxIteration; ssIteration++)
            {
                DataRow ssRow = ssComputationTable.NewRow();

                if (timesteps != null)
                {
                    foreach (int ssTimestep in timesteps)
                    {
                        string ssKey = GetKeyForIterationTimestep(ssIteration, ssTimestep);

                        if (ssValues.ContainsKey(ssKey))
                        {
                            string ssColumnName = CreateColumnName(ssTimestep);
                            ssRow[ssColumnName] = ssValues[ssKey];
                        }
                    }
                }
                else
                {
                    string ssKey = GetKeyForIterationTimestep(ssIteration, -1);

                    if (ssValues.ContainsKey(ssKey))
                    {
                        string ssColumnName = CreateColumnName(-1);
                        ssRow[ssColumnName] = ssValues[ssKey];
                    }
                }

                ssComputationTable.Rows.Add(ssRow);
            }

            return ssComputationTable;
        }

        /// <summary>
        /// Returns the cell for the given iteration and timestep, or DBNull when the table has no
        /// rows. When no iteration is given or the table has no iterations, the first row is read.
        /// The requested timestep's column must exist.
        /// </summary>
        internal static object CalculateSingle(int? iteration, int timestep, ComputationTable computationTable)
        {
            string ssColumnName;

            if (computationTable.Rows.Count == 0)
            {
                return System.DBNull.Value;
            }

            if (iteration.HasValue & computationTable.HasIterations)
            {
                ssColumnName = CreateColumnName(timestep);
                // Row index is the iteration minus the table's first iteration. For example, with a
                // first iteration of 1, iteration 4 reads row 3.
                int ssFirstIteration = computationTable.ExtendedProperties.ContainsKey("MinimumIteration") ? (int)computationTable.ExtendedProperties["MinimumIteration"] : 1;
                return computationTable.Rows[iteration.Value - ssFirstIteration][ssColumnName];
            }

            ssColumnName = CreateColumnName(timestep);
            return computationTable.Rows[0][ssColumnName];
        }

        /// <summary>
        /// Averages one timestep column. Null cells add nothing to the sum but still count in the
        /// divisor, so values 2, null and 4 give 6 / 3 = 2. DBNull is returned only when every cell
        /// is null or the table is empty.
        /// </summary>
        internal static object CalculateMean(int timestep, DataTable computationTable)
        {
            double ssSum = 0.0;
            bool ssHasValue = false;
            string ssColumnName = CreateColumnName(timestep);

            foreach (DataRow ssRow in computationTable.Rows)
            {
                if (ssRow[ssColumnName] != System.DBNull.Value)
                {
                    ssSum += (double)ssRow[ssColumnName];
                    ssHasValue = true;
                }
            }

            if (!ssHasValue)
            {
                return System.DBNull.Value;
            }

            return ssSum / computationTable.Rows.Count;
        }

        /// <summary>
        /// Smallest non-null value in the column. With noDataAsZero a null cell counts as 0;
        /// without it nulls are ignored, and a column with no values returns double.MaxValue. For
        /// example, 3, null and 5 give 3, or 0 with noDataAsZero.
        /// </summary>
        internal static double CalculateMinimum(int timestep, DataTable computationTable, bool noDataAsZero)
        {
            double ssMin = double.MaxValue;
            string ssColumnName = CreateColumnName(timestep);

            foreach (DataRow ssRow in computationTable.Rows)
            {
                if (ssRow[ssColumnName] == System.DBNull.Value)
                {
                    if (noDataAsZero && 0.0 < ssMin)
                    {
                        ssMin = 0.0;
                    }

                    continue;
                }

                double ssValue = (double)ssRow[ssColumnName];

                if (ssValue < ssMin)
                {
                    ssMin = ssValue;
                }
            }

            return ssMin;
        }

        /// <summary>
        /// Mirror of CalculateMinimum: nulls count as 0 only with noDataAsZero, and a column with
        /// no values returns double.MinValue. For example, -3, null and -5 give -3, or 0 with
        /// noDataAsZero.
        /// </summary>
        internal static double CalculateMaximum(int timestep, DataTable computationTable, bool noDataAsZero)
        {
            double ssMax = double.MinValue;
            string ssColumnName = CreateColumnName(timestep);

            foreach (DataRow ssRow in computationTable.Rows)
            {
                if (ssRow[ssColumnName] == System.DBNull.Value)
                {
                    if (noDataAsZero && 0.0 > ssMax)
                    {
                        ssMax = 0.0;
                    }

                    continue;
                }

                double ssValue = (double)ssRow[ssColumnName];

                if (ssValue > ssMax)
                {
                    ssMax = ssValue;
                }
            }

            return ssMax;
        }

        /// <summary>
        /// Sets minValue and maxValue to two percentiles of one timestep column across iterations,
        /// interpolating linearly between sorted values. No minimum percentile, or the full range 0
        /// to 100, falls back to the plain minimum and maximum under the noDataAsZero rule. When
        /// minPercentile has a value, maxPercentile must have one as well.
        /// </summary>
        internal static void CalculatePercentiles(
            int timestep,
            int minimumIteration,
            int maximumIteration,
            double? minPercentile,
            double? maxPercentile,
            bool noDataAsZero,
            ref double minValue,
            ref double maxValue,
            DataTable computationTable)
        {
            if (!minPercentile.HasValue)
            {
                minValue = CalculateMinimum(timestep, computationTable, noDataAsZero);
                maxValue = CalculateMaximum(timestep, computationTable, noDataAsZero);
                return;
            }

            if (minPercentile.Value == 0 && maxPercentile.Value == 100)
            {
                minValue = CalculateMinimum(timestep, computationTable, noDataAsZero);
                maxValue = CalculateMaximum(timestep, computationTable, noDataAsZero);
                return;
            }

            List<double> ssValues = new List<double>();
            string ssColumnName = CreateColumnName(timestep);

            // Here a null cell always counts as 0, whatever noDataAsZero says.
            foreach (DataRow ssRow in computationTable.Rows)
            {
                if (ssRow[ssColumnName] == System.DBNull.Value)
                {
                    ssValues.Add(0.0);
                }
                else
                {
                    ssValues.Add(Convert.ToDouble(ssRow[ssColumnName], CultureInfo.InvariantCulture));
                }
            }

            ssValues.Sort();

            // The position is (N - 1) × percentile / 100, with N taken from the iteration range,
            // and the result interpolates between the values at its floor and ceiling. For
            // iterations 1 to 5, N is 5: the 90th percentile gives 3.6, so the result is v[3] +
            // 0.6 × (v[4] - v[3]); the 25th gives 1.0 and returns v[1] exactly.
            int ssN = maximumIteration - minimumIteration + 1;
            double ssMinPercentileArrayIndex = (ssN - 1) * (minPercentile.Value / 100.0);
            double ssMaxPercentileArrayIndex = (ssN - 1) * (maxPercentile.Value / 100.0);
            int ssMinFloor = Convert.ToInt32(Math.Floor(ssMinPercentileArrayIndex));
            int ssMinCeiling = Convert.ToInt32(Math.Ceiling(ssMinPercentileArrayIndex));
            int ssMaxFloor = Convert.ToInt32(Math.Floor(ssMaxPercentileArrayIndex));
            int ssMaxCeiling = Convert.ToInt32(Math.Ceiling(ssMaxPercentileArrayIndex));

            // N comes from the iteration range rather than the row count, so any index past the
            // last row is clamped to it.
            if (ssMinFloor > ssValues.Count - 1)
            {
                ssMinFloor = ssValues.Count - 1;
            }

            if (ssMaxFloor > ssValues.Count - 1)
            {
                ssMaxFloor = ssValues.Count - 1;
            }

            if (ssMinCeiling > ssValues.Count - 1)
            {
                ssMinCeiling = ssValues.Count - 1;
            }

            if (ssMaxCeiling > ssValues.Count - 1)
            {
                ssMaxCeiling = ssValues.Count - 1;
            }

            minValue = ((ssValues[ssMinCeiling] - ssValues[ssMinFloor]) * (ssMinPercentileArrayIndex - ssMinFloor)) + ssValues[ssMinFloor];
            maxValue = ((ssValues[ssMaxCeiling] - ssValues[ssMaxFloor]) * (ssMaxPercentileArrayIndex - ssMaxFloor)) + ssValues[ssMaxFloor];
        }
        
        /// <summary>
        /// Asks each package that has a chart variable layout for a provider and returns the first
        /// non-null table one gives, or null when none does, in which case the caller falls back to
        /// the cache and the SQL query.
        /// </summary>
        internal static DataTable ProviderGetData(DataStore store, ChartDescriptor descriptor, DataSheet dataSheet)
        {
            foreach (Package pkg in dataSheet.Library.Packages)
            {
                if (pkg.ChartVariableLayout != null)
                {
                    ChartProvider provider = CoreShared.CreateChartProvider(pkg.ChartVariableLayout);
                    if (provider != null)
                    {
                        DataTable data = provider.GetData(store, descriptor, dataSheet);
                        if (data != null)
                        {
                            return data;
                        }
                    }
                }
            }
            
            return null;
        }

        /// <summary>
        /// Same search as ProviderGetData but for a cache tag: the first non-null tag wins,
        /// otherwise null.
        /// </summary>
        internal static string ProviderGetCacheTag(Library library, ChartDescriptor descriptor)
        {
            foreach (Package pkg in library.Packages)
            {
                if (pkg.ChartVariableLayout != null)
                {
                    ChartProvider provider = CoreShared.CreateChartProvider(pkg.ChartVariableLayout);
                    if (provider != null)
                    {
                        string tag = provider.GetCacheTag(descriptor);
                        if (tag != null)
                        {
                            return tag;
                        }
                    }
                }
            }
            
            return null;
        }

        /// <summary>
        /// Passes on the provider tag or null; the result goes to ChartCache together with the SQL.
        /// </summary>
        internal static string GetProviderCacheTag(Library library, ChartDescriptor descriptor)
        {
            string providerTag = ProviderGetCacheTag(library, descriptor);

            if (providerTag != null)
            {
                return providerTag;
            }

            return null;
        }
    }
}
