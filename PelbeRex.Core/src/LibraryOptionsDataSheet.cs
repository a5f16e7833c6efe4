/*
 * Seeds the library options table with a single row of defaults when it has no current rows.
 * Automatic temp-file deletion and date-time appending are on, the scenario row limit is 200, and
 * external files are not excluded for result scenarios.
 */
using System.Data;

namespace PelbeRex.Core
{
    internal class LibraryOptionsDataSheet : DataSheet
    {
        protected internal override void AddDefaultRecords(DataStore store)
        {
            DataTable table = GetData(store);

            // The default view shows only current rows, so deleted rows do not count as existing
            // data.
            if (table.DefaultView.Count == 0)
            {
                DataRow row = table.NewRow();
                row["AutoDeleteTempFiles"] = Booleans.BoolToInt(true);
                row["AppendDateTime"] = Booleans.BoolToInt(true);
                row["ScenarioRowLimit"] = 200;
                row["ResultScenarioExcludeExternalFiles"] = Booleans.BoolToInt(false);
                table.Rows.Add(row);
                Changes.Add(new ChangeRecord(this, "Add Default Records"));
            }
        }
    }
}
