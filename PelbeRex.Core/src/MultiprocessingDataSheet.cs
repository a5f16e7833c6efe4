/*
 * Seeds the multiprocessing table with one default row when it has no current rows. Both
 * multiprocessing switches are off.
 */
using System.Data;
using PelbeRex.Process;

namespace PelbeRex.Core
{
    internal class MultiprocessingDataSheet : DataSheet
    {
        protected internal override void AddDefaultRecords(DataStore store)
        {
            DataTable table = GetData(store);

            if (table.DefaultView.Count == 0)
            {
                DataRow row = table.NewRow();
                // The default job count is one less than the processor count. For example, 8
                // processors give 7, and a single processor gives 0.
                row["MaximumJobs"] = Processor.GetProcessorCount() - 1;
                row["EnableMultiprocessing"] = Booleans.BoolToInt(false);
                row["EnableMultiScenario"] = Booleans.BoolToInt(false);
                table.Rows.Add(row);
                Changes.Add(new ChangeRecord(this, "Add Default Records"));
            }
        }
    }
}
