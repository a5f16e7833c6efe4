using System.Data;

namespace PelbeRex.Core
{
    /// <summary>
    /// Supplies the single default options row when the sheet is empty.
    /// </summary>
    internal class SpatialMultiprocessingOptionDataSheet : DataSheet
    {
        protected internal override void AddDefaultRecords(DataStore store)
        {
            DataTable dt = GetData(store);

            if (dt.DefaultView.Count == 0)
            {
                // Prepare the datatable for a new row
                DataRow dr = dt.NewRow();

                // Configurable number of allowed procs for merging
                dr["MaxThreadsForMerge"] = 2;

                // Add new row to datatable
                dt.Rows.Add(dr);
                // Records the change so the new default row is treated as a pending edit to save.
                Changes.Add(new ChangeRecord(this, "Add Default Records"));
            }
        }
    }
}
