/*
 * Keeps chart rows and their in-memory criteria in step. When the chart data is saved, and when a
 * package is removed, criteria that no longer resolve in the library are purged, and charts losing
 * criteria are marked modified in their settings. Save then writes changed Y and X criteria back
 * into the row before the base save runs. Import first runs the base pre-import step, then
 * normalizes each row's line and column timestep text.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace PelbeRex.Core
{
    internal class ChartDataSheet : VizDataSheetBase
    {
        protected override void PackageRemoved()
        {
            // Cleans up chart criteria when a package is uninstalled

            PurgeUnreferencedCriteria(GetData());
        }

        protected internal override void Save(DataStore store)
        {
            // The purge must run before serialization so that the strings written next already
            // leave out the purged criteria.
            PurgeUnreferencedCriteria(GetData(store));
            SaveChartCriteriaStringsIfRequired(store);

            // The base save runs last so that the criteria strings written into the rows above are
            // included in what is stored.
            base.Save(store);
        }

        protected internal override void BeforeImportData(DataTable proposedData, string importFileName)
        {
            base.BeforeImportData(proposedData, importFileName);

            foreach (DataRow row in proposedData.Rows)
            {
                FormatTimestepsLine(row);
                FormatTimestepsColumn(row);
            }
        }

        // Save criteria, disallow changes when read only

        private void SaveChartCriteriaStringsIfRequired(DataStore store)
        {
            foreach (DataRow row in GetData(store).Rows)
            {
                // Reading current values from a deleted row throws in ADO.NET, so deleted rows are
                // skipped.
                if (row.RowState == DataRowState.Deleted) continue;

                int chartId = Convert.ToInt32(row["ChartId"]);
                bool isReadOnly = CoreShared.GetDataBool(row, "IsReadOnly");

                // Criteria are looked up per chart id, so the Y and X collections hold separate
                // choices for each chart.
                ChartCriteria choicesY = ChartCriteriaCollectionY.GetChoices(chartId, Project);
                if (choicesY.HasChanges == true)
                {
                    row["Criteria"] = choicesY.Serialize();
                }

                ChartCriteria choicesX = ChartCriteriaCollectionX.GetChoices(chartId, Project);
                if (choicesX.HasChanges == true)
                {
                    row["CriteriaXVariable"] = choicesX.Serialize();
                }

                // Don't allow the save to change a read only chart, this can happen during internal
                // recalcs

                if (row.RowState != DataRowState.Added && row.RowState == DataRowState.Modified)
                {
                    // RejectChanges rolls back every column, including the criteria just written.
                    // The read-only flag captured before the rollback is then assigned again.
                    if (isReadOnly == true)
                    {
                        row.RejectChanges();
                        row["IsReadOnly"] = Booleans.BoolToInt(isReadOnly);
                    }
                }
            }
        }

        private void FormatTimestepsLine(DataRow row)
        {
            string s = GetTimestepText(row, "TimestepsLine");

            // Null string

            if (s == null)
            {
                return;
            }

            // Validate the range is in the form 'T1 - T2'

            string[] range = s.Split('-');

            // For example, "5 - 10" splits into "5 " and " 10". Text with no dash, or with two or
            // more dashes, fails this check.
            if (range.Length != 2)
            {
                CoreShared.ThrowDataException("The line chart timesteps must be in the format 'T1 - T2': {0}", s);
            }

            int? firstTimestep = GetTimestepValue(range[0]);
            int? lastTimestep = GetTimestepValue(range[1]);

            // The ordering check is skipped when either side gives no value. For example, "10 - 5"
            // throws, while "10 - " does not reach it.
            if (firstTimestep.HasValue && lastTimestep.HasValue)
            {
                if (firstTimestep > lastTimestep)
                {
                    CoreShared.ThrowDataException("The first timestep must be less than or equal to the last timestep: {0}", s);
                }
            }

            // Null string (the chart can contain only null values)

            if (firstTimestep == null && lastTimestep == null)
            {
                // When neither side has a value, the column is cleared instead of holding a range
                // with two empty ends.
                row["TimestepsLine"] = DBNull.Value;
                return;
            }

            // Add missing timestep or validate minimum range (2 timesteps)

            row["TimestepsLine"] = CoreShared.FormatTimestepRangeAsInteger(s);
        }

        private void FormatTimestepsColumn(DataRow row)
        {
            string s = GetTimestepText(row, "TimestepsColumn");

            // Null string

            if (s == null)
            {
                return;
            }

            // Validate the format (t or t1 - t2 or a combination of these formats)

            List<int> list = new List<int>();

            // The parsed list only tests the format and is then discarded. The stored value comes
            // from a separate conversion of the original text.
            if (CoreShared.GetTimestepsListAsInteger_ColChart(s, 0, list) == false)
            {
                CoreShared.ThrowDataException("The column chart timesteps must be in the format 'T' or 'T1 - T2' (or a combination of these formats): {0}", s);
            }

            // Integer conversion

            row["TimestepsColumn"] = CoreShared.FormatTimestepsFreeFormAsInteger(s);
        }

        // Cleans up criteria items that are no longer referenced

        private void PurgeUnreferencedCriteria(DataTable data)
        {
            foreach (DataRow row in data.Rows)
            {
                if (row.RowState == DataRowState.Deleted) continue;
                // Read-only charts are never purged, so their stored criteria stay as they are.
                if (CoreShared.GetDataBool(row, "IsReadOnly") == true) continue;

                int chartId = Convert.ToInt32(row["ChartId"]);
                ChartCriteria cY = ChartCriteriaCollectionY.GetChoices(chartId, Project);
                // Criteria already changed in memory are kept. Otherwise the choices are loaded
                // from the row, so the purge works on the stored state.
                if (cY.HasChanges == false) cY.Deserialize(row["Criteria"]);

                ChartCriteria cX = ChartCriteriaCollectionX.GetChoices(chartId, Project);
                if (cX.HasChanges == false) cX.Deserialize(row["CriteriaXVariable"]);

                CoreShared.PurgeUnreferencedCriteria(Library, cY);
                CoreShared.PurgeUnreferencedCriteria(Library, cX);

                // HasChanges is true here either from earlier edits or because the purge removed
                // an item.
                if (cY.HasChanges == true || cX.HasChanges == true)
                {
                    // Mark the dependent ChartSettings record as modified

                    ChartSettingsHelper helper = new ChartSettingsHelper(chartId, Project);
                    helper.SetChartModified(false);
                }
            }
        }
    }
}
