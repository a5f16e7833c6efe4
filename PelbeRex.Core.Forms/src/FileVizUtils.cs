using System;
using System.Data;
using System.Globalization;
using System.IO;

namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// Finds the custom id raster of a map variable and the lookup of names for its ids.
    /// </summary>
    internal static class FileVizUtils
    {
        /// <summary>
        /// Creates the view of the lookup data sheet, sorted by its id column so that ids can be found.
        /// </summary>
        public static void CreateCustomIdLookupView(Scenario scenario, FileVizDescriptor descriptor, ref DataSheet lookupDataSheet, ref DataView lookupDataView, DataStore store)
        {
            lookupDataSheet = scenario.GetDataSheet(descriptor.CustomIdLookupDatasheetName);

            if (lookupDataSheet == null)
            {
                CoreShared.ThrowArgumentException("Custom ID: The lookup datasheet was not found: {0}", descriptor.CustomIdLookupDatasheetName);
            }

            DataTable data = (store == null) ? lookupDataSheet.GetData() : lookupDataSheet.GetData(store);
            lookupDataView = new DataView(data, null, descriptor.CustomIdLookupDatasheetIdColumnName, DataViewRowState.CurrentRows);
        }

        /// <summary>
        /// Gets the full name of the custom id raster: the file named in the first row of the
        /// custom id data sheet. Null when the sheet names no file.
        /// </summary>
        public static string GetCustomIdRasterFileName(Scenario scenario, FileVizDescriptor descriptor, DataStore store)
        {
            DataSheet ds = scenario.GetDataSheet(descriptor.CustomIdRasterDatasheetName);

            if (ds == null)
            {
                return null;
            }

            DataRow dr = (store == null) ? ds.GetDataRow() : ds.GetDataRow(store);

            if (dr == null || dr[descriptor.CustomIdRasterDatasheetColumnName] == DBNull.Value)
            {
                return null;
            }

            string fileName = Convert.ToString(dr[descriptor.CustomIdRasterDatasheetColumnName], CultureInfo.InvariantCulture);
            return Path.Combine(scenario.Library.GetFolderName(LibraryFolderType.Data, ds, false), fileName);
        }
    }
}
