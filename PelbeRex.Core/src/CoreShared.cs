/*
 * Gathers shared static helpers: they move data sheet rows out to a zipped CSV and read zipped
 * CSV, parquet or another library's scenario rows back through parameterized inserts in one
 * transaction scope, merge healthy packages' layouts into one tree, compute chart iteration
 * ranges, and format and parse text. The one shared state is the custom system data folder, which
 * SetCustomSystemEnvironment sets and the system data folder lookups read, so it must be set
 * before those folders are asked for. ExternalizeDataSheet writes the zip and .ref file before
 * purging rows; LocalizeDataSheet purges, imports through the reference, then deletes it.
 */
using Microsoft.Win32;
using PelbeRex.Core.Properties;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;


namespace PelbeRex.Core
{
    internal static partial class CoreShared
    {
        #region External Data
        /// <summary>
        /// Extracts every entry of the outer sheet's ExtData zip into pqFolder, then loads
        /// &lt;nested sheet name&gt;.pq into the nested sheet and deletes that one file. The outer
        /// sheet only locates the zip in its scenario's external data folder, while the nested
        /// sheet names the parquet file and receives the rows. extDataHash is only carried into
        /// error messages. Other extracted files stay in pqFolder for the caller to remove.
        /// </summary>
        private static void UncompressParquetPackage(
            DataSheet outer, DataSheet nested, string extDataHash, string pqFolder)
        {
            string zipFname = GetExtDataZipFileName(outer, false);

            // A missing zip raises DataException, while the later failures in this method raise
            // ExternalDataException, so a caller catching only one of the two types will not see
            // the other.
            if (!System.IO.File.Exists(zipFname))
            {
                ThrowDataException("The zip file was not found in the external data folder: {0}", zipFname);
            }

            using (System.IO.Compression.ZipArchive arc = System.IO.Compression.ZipFile.OpenRead(zipFname))
            {
                foreach (System.IO.Compression.ZipArchiveEntry entry in arc.Entries)
                {
                    // Combine keeps any ".." part of the entry name as it is, so the resolved
                    // destination is checked before anything is written for this entry.
                    string dest = System.IO.Path.Combine(pqFolder, entry.FullName);
                    // Throws if the destination resolves outside pqFolder; for example an entry
                    // named "../x.pq" resolves to the parent of pqFolder and stops the extraction
                    // at that entry, leaving files already written by earlier entries.
                    ValidateExtDataEntryPath(dest, pqFolder, entry.FullName, extDataHash);

                    // An entry with an empty name part is a folder entry, its full name ending in
                    // a slash, so only a directory is made for it.
                    if (string.IsNullOrEmpty(entry.Name))
                    {
                        System.IO.Directory.CreateDirectory(dest);
                    }
                    else
                    {
                        // A file may come before its folder entry, or have no folder entry at all,
                        // so its parent folder is made here when missing.
                        string dir = System.IO.Path.GetDirectoryName(dest);

                        if (!System.IO.Directory.Exists(dir))
                        {
                            System.IO.Directory.CreateDirectory(dir);
                        }

                        // The last argument overwrites a file already at the destination, so a
                        // leftover from an earlier import into the same folder does not stop this
                        // one.
                        System.IO.Compression.ZipFileExtensions.ExtractToFile(entry, dest, true);
                    }
                }
            }

            // Only the nested sheet's own parquet file is read; any other file in the package is
            // extracted but not used here.
            string fname = System.IO.Path.Combine(pqFolder, nested.Name + ".pq");

            if (!System.IO.File.Exists(fname))
            {
                // The second argument is the value passed in as extDataHash, which
                // ImportDataFromExternalRef sets to the zip's file name.
                ThrowExternalDataException("No parquet file for '{0}' found in: {1}", nested.Name, extDataHash);
            }

            // Loading comes before the delete, so if loading throws, the .pq file stays in
            // pqFolder for the caller's cleanup.
            DataSheetReadFromParquetFile(fname, nested, extDataHash);

            System.IO.File.Delete(fname);
        }

        /// <summary>
        /// Reads every row group of the parquet file into memory first, then inserts the rows one
        /// by one with the sheet's insert command inside one transaction scope. Parquet columns are
        /// matched to command parameters by name without regard to case; the primary key column is
        /// skipped so each row gets a new key, a parquet column with no matching parameter throws,
        /// and null cells are written as DBNull.
        /// </summary>
        private static void DataSheetReadFromParquetFile(string fromParquetFile, DataSheet toDataSheet, string extDataHash)
        {
            using (PelbeRexTransactionScope scope = Session.CreateTransactionScope())
            {
                using (DataStore store = toDataSheet.Library.CreateDataStore())
                {
                    using (IDbCommand oCmd = store.CreateInsertCommand(toDataSheet))
                    {
                        oCmd.CommandType = CommandType.Text;
                        oCmd.Connection = (IDbConnection)store.DatabaseConnection;

                        // Null when the sheet has no primary key; then no parquet column is
                        // skipped, because string.Equals against null is false for every non-null
                        // name.
                        string skipColumnName = toDataSheet.PrimaryKeyColumn?.Name;

                        // Maps each parameter's source column to the parameter so each cell sets
                        // its value by name; with the case-insensitive comparer a column "Value"
                        // in the file fills a parameter for "value". Two parameters whose source
                        // columns differ only by case make Add throw.
                        var paramByColumn = new Dictionary<string, DbParameter>(StringComparer.OrdinalIgnoreCase);

                        foreach (DbParameter param in oCmd.Parameters)
                        {
                            // Parameters without a source column are never filled from the file
                            // and keep whatever value the insert command gave them.
                            if (param.SourceColumn != null)
                            {
                                paramByColumn.Add(param.SourceColumn, param);
                            }
                        }

                        // Both are written inside ReadAllAsync and read afterwards; waiting on its
                        // result below ensures they are filled before the insert loop starts.
                        Parquet.Schema.DataField[] dataFields = null;
                        var rowGroups = new List<Parquet.Data.DataColumn[]>();

                        // The async reader runs on a pool thread and is waited on, so this method
                        // stays synchronous and the awaits inside need nothing from the calling
                        // thread's context; GetResult rethrows a reading exception as itself
                        // rather than wrapped in an AggregateException.
                        System.Threading.Tasks.Task.Run(() => ReadAllAsync()).GetAwaiter().GetResult();

                        // Local function capturing dataFields and rowGroups: it reads the schema
                        // once, then every column of every row group, so the whole file sits in
                        // memory before the first insert.
                        async System.Threading.Tasks.Task ReadAllAsync()
                        {
                            using (Parquet.ParquetReader reader = await Parquet.ParquetReader.CreateAsync(fromParquetFile))
                            {
                                dataFields = reader.Schema.GetDataFields();

                                // Row groups are read in order, so rows are inserted in the order
                                // they appear in the file.
                                for (int i = 0; i < reader.RowGroupCount; ++i)
                                {
                                    using (Parquet.ParquetRowGroupReader groupReader = reader.OpenRowGroupReader(i))
                                    {
                                        var columns = new Parquet.Data.DataColumn[dataFields.Length];

                                        for (int j = 0; j < dataFields.Length; j++)
                                        {
                                            // Columns are read in schema order, which keeps
                                            // columns[j] aligned with dataFields[j] for the lookup
                                            // by index in the insert loop.
                                            columns[j] = await groupReader.ReadColumnAsync(dataFields[j]);
                                        }

                                        rowGroups.Add(columns);
                                    }
                                }
                            }
                        }

                        foreach (Parquet.Data.DataColumn[] rowGroup in rowGroups)
                        {
                            // The row count of a group comes from its first column; a group with
                            // no columns inserts nothing. For example a group whose first column
                            // holds 500 values gives 500 inserts.
                            int rows = rowGroup.Length == 0 ? 0 : rowGroup[0].Data.Length;

                            for (int r = 0; r < rows; r++)
                            {
                                for (int c = 0; c < dataFields.Length; c++)
                                {
                                    string columnName = dataFields[c].Name;

                                    // Any primary key values in the file are dropped so the insert
                                    // gives each row a new key.
                                    if (string.Equals(columnName, skipColumnName, StringComparison.OrdinalIgnoreCase))
                                    {
                                        continue;
                                    }

                                    // Checked per cell, so a file with an unknown column fails on
                                    // its first row before that row is inserted; Complete is then
                                    // never called on the scope.
                                    if (!paramByColumn.ContainsKey(columnName))
                                    {
                                        ThrowExternalDataException("The parquet file '{0}' contains an unexpected column name: {1}",
                                            extDataHash, columnName);
                                    }

                                    // GetValue boxes the cell; a nullable parquet column gives
                                    // null for a missing value, which the next line turns into
                                    // DBNull.
                                    object value = rowGroup[c].Data.GetValue(r);
                                    paramByColumn[columnName].Value = value ?? DBNull.Value;
                                }

                                // One insert per row; parameters whose column is not in the file
                                // keep the same value for every row.
                                oCmd.ExecuteNonQuery();
                            }
                        }
                    }
                }

                // Reached only after every row is inserted; an exception anywhere above skips the
                // call.
                scope.Complete();
            }
        }

        // Captures the current contents of a folder as the absolute file paths found beneath it, including files in nested 
        // sub-folders; a folder that does not exist yields an empty set
        private static HashSet<string> SnapshotFolderFiles(string folder)
        {
            // Case-insensitive, so the snapshot and the later check treat paths differing only in
            // case as the same file.
            var files = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // Any error while listing, such as a sub-folder that cannot be read, is swallowed and
            // the set gathered so far, possibly empty, is returned.
            try
            {
                if (System.IO.Directory.Exists(folder))
                {
                    foreach (string file in System.IO.Directory.GetFiles(folder, "*", System.IO.SearchOption.AllDirectories))
                    {
                        files.Add(file);
                    }
                }
            }
            catch { }

            return files;
        }

        // Deletes every file beneath the given folder (recursively, including nested sub-folders) that is not contained in the snapshot, 
        // leaving any preexisting files untouched; only files are deleted and no folders are removed, so any sub-folder 
        // left empty remains behind
        private static void DeleteFilesAddedSince(string folder, HashSet<string> snapshot)
        {
            // Every error is swallowed, so the cleanup never throws and can run in a finally block
            // without replacing the exception already in flight.
            try
            {
                if (!System.IO.Directory.Exists(folder))
                {
                    return;
                }

                foreach (string file in System.IO.Directory.GetFiles(folder, "*", System.IO.SearchOption.AllDirectories))
                {
                    // Paths come from the same GetFiles pattern the snapshot used, so a file that
                    // was already there gives the same string and is kept.
                    if (!snapshot.Contains(file))
                    {
                        try
                        {
                            // Each file is deleted on its own; a file that cannot be deleted is
                            // left and the rest are still tried.
                            System.IO.File.Delete(file);
                        }
                        catch { }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Throws ExternalDataException unless a zip entry's destination resolves to a path inside
        /// the extraction folder. Both paths are made absolute first, so ".." parts are resolved
        /// before they are compared.
        /// </summary>
        private static void ValidateExtDataEntryPath(string destPath, string extractFolder, string entryName, string extDataHash)
        {
            string fullExtractFolder = System.IO.Path.GetFullPath(extractFolder);

            // The trailing separator makes the prefix test stop at folder boundaries: without it,
            // a destination C:\tmp\ExtData2\a.pq would pass as lying inside C:\tmp\ExtData.
            if (!fullExtractFolder.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
            {
                fullExtractFolder += System.IO.Path.DirectorySeparatorChar;
            }

            string fullDest = System.IO.Path.GetFullPath(destPath);

            // The prefix compare ignores case on every platform.
            if (!fullDest.StartsWith(fullExtractFolder, StringComparison.OrdinalIgnoreCase))
            {
                ThrowExternalDataException("The external data reference '{0}' contains a zip entry with a path that would " +
                    "extract outside the data folder: '{1}'", extDataHash, entryName);
            }
        }

        /// <summary>
        /// True when any data feed of any package reports extDataHash in its data sheet meta data;
        /// packages are checked in order and the search stops at the first hit.
        /// </summary>
        private static bool IsExternalDataReferenced(Library library, string extDataHash)
        {
            foreach (Package p in library.Packages)
            {
                foreach (DataFeedMetaData dataFeedMetaData in p.DataFeedMetaData)
                {
                    if (dataFeedMetaData.DataSheetMetaData.Contains(extDataHash))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Serves references of type Url; the message always names that type, and the argument,
        /// which ImportDataFromExternalRef sets to the sheet name, fills the placeholder.
        /// </summary>
        private static void ThrowExtDataResolverTypeNotSupported(string typeName)
        {
            ThrowExternalDataException("External references of type 'Url' are not supported yet: {0}", typeName);
        }
        #endregion

        /// <summary>
        /// Reads the library's core_Terminology row and returns its TimestepLabel, or "Timestep"
        /// when the label is not set.
        /// </summary>
        public static string GetTimestepLabel(Library library)
        {
            DataRow row = library.GetDataSheet("core_Terminology").GetDataRow();
            return ResolveTimestepLabel("TimestepLabel", row);
        }

        /// <summary>
        /// Same as the overload above but reads the row through the given store, for callers
        /// already holding one.
        /// </summary>
        public static string GetTimestepLabel(Library library, DataStore store)
        {
            DataRow row = library.GetDataSheet("core_Terminology").GetDataRow(store);
            return ResolveTimestepLabel("TimestepLabel", row);
        }

        // Resolves the display label for the timestep from a core_Terminology row, falling back to a default value when 
        // the row or value is not set
        private static string ResolveTimestepLabel(string columnName, DataRow row)
        {
            // A missing row and a DBNull cell both give the default; a row without the column
            // would throw from the indexer instead.
            if (row == null || row[columnName] == DBNull.Value)
            {
                return "Timestep";
            }

            string label = Convert.ToString(row[columnName]);

            // An empty label also gives the default; a label made only of spaces is returned as it
            // is.
            if (string.IsNullOrEmpty(label))
            {
                return "Timestep";
            }

            return label;
        }

        /// <summary>
        /// Scans each project's core_Chart rows, skipping deleted ones, and returns the first
        /// project holding a chart with this id; an unknown id throws ArgumentException.
        /// </summary>
        internal static Project GetChartProject(int chartId, Library lib)
        {
            foreach (Project p in lib.Projects)
            {
                foreach (DataRow row in p.GetDataSheet("core_Chart").GetData().Rows)
                {
                    if (row.RowState != DataRowState.Deleted)
                    {
                        // The ChartId cell is converted in the invariant culture; a DBNull cell
                        // here makes Convert.ToInt32 throw InvalidCastException.
                        if (Convert.ToInt32(row["ChartId"], CultureInfo.InvariantCulture) == chartId)
                        {
                            return p;
                        }
                    }
                }
            }

            ThrowArgumentException("The chart Id is not valid: {0}", chartId);
            // Not reached, as the call above always throws; it only gives the method a value to
            // return.
            return null;
        }

        /// <summary>
        /// Finds the project through GetChartProject, which throws for an unknown id, then scans
        /// that project's core_Chart rows again to return the row itself.
        /// </summary>
        internal static DataRow GetChartRow(int chartId, Library lib)
        {
            DataSheet chartSheet = GetChartProject(chartId, lib).GetDataSheet("core_Chart");

            foreach (DataRow row in chartSheet.GetData().Rows)
            {
                if (row.RowState != DataRowState.Deleted)
                {
                    if (Convert.ToInt32(row["ChartId"], CultureInfo.InvariantCulture) == chartId)
                    {
                        return row;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first name of the form _ChartN, counting from 1, that no live chart of the
        /// project uses; for example with _Chart1 and _Chart2 taken it returns _Chart3.
        /// </summary>
        internal static string GetInitialChartName(Project p)
        {
            int increment = 1;
            string chartName = "_Chart1";

            // Each step rescans the whole chart sheet, and names compare without case, so a chart
            // named _chart1 also blocks _Chart1.
            while (ChartNameExists(chartName, p))
            {
                increment++;
                chartName = string.Format(CultureInfo.InvariantCulture, "_Chart{0}", increment);
            }

            return chartName;
        }

        /// <summary>
        /// Deleted rows are ignored, so a name freed by a delete that is not yet saved can be used
        /// again at once.
        /// </summary>
        internal static bool ChartNameExists(string chartName, Project p)
        {
            foreach (DataRow row in p.GetDataSheet("core_Chart").GetData().Rows)
            {
                if (row.RowState != DataRowState.Deleted)
                {
                    if (string.Compare(Convert.ToString(row["Name"],
                        CultureInfo.InvariantCulture), chartName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Builds a chart provider for each package with a chart layout and returns the first
        /// validation table any provider gives for this sheet and column, in package order; null
        /// when none does. A new provider is made for each package on every call.
        /// </summary>
        internal static ValidationTable ProviderGetValidationTable(string datasheetName, string columnName, Project project, DataStore store)
        {
            foreach (Package p in project.Library.Packages)
            {
                if (p.ChartVariableLayout != null)
                {
                    ChartProvider lp = CreateChartProvider(p.ChartVariableLayout);

                    if (lp != null)
                    {
                        ValidationTable vt = lp.GetCustomValidationTable(store, datasheetName, columnName, project);

                        if (vt != null)
                        {
                            return vt;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gives the X value of one line chart point. A date-time axis takes the timestep as it is;
        /// with an X computation table the value is the single-iteration result or the mean over
        /// iterations, chosen by iteration type; otherwise the timestep as a double, so 5 gives
        /// 5.0.
        /// </summary>
        internal static object GetLineChartXAxisValue(int? iteration, int timestep, ComputationTable computationTableXVariable, IterationType iterationType, bool isDateTime)
        {
            if (isDateTime)
            {
                // Returned boxed as an int, unlike the double of the last branch, so callers
                // receive either type from this method.
                return timestep;
            }

            if (computationTableXVariable != null)
            {
                if (iterationType == IterationType.SingleValue)
                {
                    return ChartComputationTable.CalculateSingle(iteration, timestep, computationTableXVariable);
                }
                else
                {
                    return ChartComputationTable.CalculateMean(timestep, computationTableXVariable);
                }
            }
            else
            {
                return Convert.ToDouble(timestep);
            }
        }

        /// <summary>
        /// SingleValue reads the given iteration from the computation table; any other iteration
        /// type takes the mean across iterations at that timestep.
        /// </summary>
        internal static object GetLineChartYAxisValue(int? iteration, int timestep, ComputationTable computationTable, IterationType iterationType)
        {
            if (iterationType == IterationType.SingleValue)
            {
                return ChartComputationTable.CalculateSingle(iteration, timestep, computationTable);
            }
            else
            {
                return ChartComputationTable.CalculateMean(timestep, computationTable);
            }
        }

        /// <summary>
        /// Returns the named sheet of the first result scenario that is not deleted, or null when
        /// there is none; later result scenarios are never consulted.
        /// </summary>
        internal static DataSheet GetReferenceDataSheet(string name, Project project)
        {
            foreach (Scenario s in project.Results)
            {
                if (!s.IsDeleted)
                {
                    return s.GetDataSheet(name);
                }
            }

            return null;
        }

        /// <summary>
        /// Reads the item's required "dataSheet" property and resolves it against the project's
        /// results; a missing property or sheet throws, naming the layout.
        /// </summary>
        internal static DataSheet GetReferenceDataSheet(LayoutItem item, Project project, Layout layout)
        {
            string dataSheetName = GetRequiredProperty(item, "dataSheet");

            DataSheet ds = GetReferenceDataSheet(dataSheetName, project);

            if (ds == null)
            {
                ThrowInvalidOperationException(Resources.CORE_ERROR_LAYOUT_DATA_SHEET_NOT_FOUND, dataSheetName, layout.Name);
            }

            return ds;
        }

        /// <summary>
        /// Returns the column's validation table or throws InvalidOperationException naming the
        /// column and the layout.
        /// </summary>
        internal static ValidationTable GetReferenceValidationTable(DataSheetColumn c, Layout layout)
        {
            if (c.ValidationTable != null)
            {
                return c.ValidationTable;
            }

            ThrowInvalidOperationException(Resources.CORE_ERROR_LAYOUT_VALIDATION_TABLE_NOT_FOUND, c.DisplayName, layout.Name);
            return null;
        }

        /// <summary>
        /// Checks a '|'-separated list of filter column names, for example "A|B"; each must be a
        /// column of the sheet with a validation table, and the first that is not throws.
        /// </summary>
        internal static void ValidateFilterColumns(string variableName, string filterColumns, DataSheet ds, Layout layout)
        {
            string[] columns = filterColumns.Split('|');

            if (columns.Count() == 0)
            {
                ThrowInvalidOperationException(Resources.CORE_ERROR_LAYOUT_FILTER_COLUMN_FORMAT_INVALID, variableName);
            }

            // Split always gives at least one name; an empty filter string gives one empty name,
            // which is then looked up as a column.
            foreach (string columnName in columns)
            {
                DataSheetColumn c = GetDataSheetColumn(ds, columnName, layout);

                if (GetReferenceValidationTable(c, layout) == null)
                {
                    ThrowInvalidOperationException(Resources.CORE_ERROR_LAYOUT_FILTER_COLUMN_INVALID, variableName);
                }
            }
        }

        /// <summary>
        /// True as soon as one filter column's validation table shows a row in its default view, so
        /// the view's row filter applies and a table whose rows are all filtered out counts as
        /// empty. Names resolve as in ValidateFilterColumns, so an unknown column throws.
        /// </summary>
        internal static bool AtLeastOneFilterWithData(string filterColumns, DataSheet ds, Layout layout)
        {
            foreach (string columnName in filterColumns.Split('|'))
            {
                DataSheetColumn c = GetDataSheetColumn(ds, columnName, layout);
                ValidationTable t = GetReferenceValidationTable(c, layout);
                if (t.DataSource.DefaultView.Count > 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Rejects the two double extremes, NaN and both infinities, each with an
        /// InvalidOperationException naming the scenario and the kind of value; every other finite
        /// value passes.
        /// </summary>
        internal static void ValidateChartSeriesValue(double value, Scenario scenario)
        {
            // Compared exactly, so only the extreme itself is rejected and any value just inside
            // it passes.
            if (value == double.MinValue)
            {
                ThrowInvalidOperationException("The scenario '{0}' contains an invalid data value " +
                    "of: Double.MinValue", scenario.DisplayName);
            }

            if (value == double.MaxValue)
            {
                ThrowInvalidOperationException("The scenario '{0}' contains an invalid data value " +
                    "of: Double.MaxValue", scenario.DisplayName);
            }

            if (double.IsNaN(value))
            {
                ThrowInvalidOperationException("The scenario '{0}' contains an invalid data value of: NaN", scenario.DisplayName);
            }

            if (double.IsNegativeInfinity(value))
            {
                ThrowInvalidOperationException("The scenario '{0}' contains an invalid data value of: -INF", scenario.DisplayName);
            }

            if (double.IsPositiveInfinity(value))
            {
                ThrowInvalidOperationException("The scenario '{0}' contains an invalid data value of: +INF", scenario.DisplayName);
            }
        }

        /// <summary>
        /// Gives the first iteration for one scenario and transformer. Without a transformer the
        /// layout's MinimumIteration setting wins when any source layout sets it; otherwise the
        /// smallest Iteration in the raw data for the descriptors is used. No Y descriptors gives
        /// null.
        /// </summary>
        internal static int? GetMinIteration(Scenario scenario, Layout layout, IEnumerable<DescriptorBase> yDescriptors, DescriptorBase xDescriptor, int? transformerId, DataStore store)
        {
            if (yDescriptors == null || yDescriptors.Count() == 0)
            {
                return null;
            }

            // The configuration value is read only when no transformer is given; with one, the raw
            // data alone decides.
            if (transformerId == null)
            {
                int? minIteration = GetConfigSheetMinValue(scenario, layout, "MinimumIteration", store);
                if (minIteration != null)
                {
                    return minIteration;
                }
            }

            return GetRawDataMinValue(scenario, yDescriptors, xDescriptor, "Iteration", transformerId, store);
        }

        /// <summary>
        /// Mirror of GetMinIteration using the MaximumIteration setting and the largest raw
        /// Iteration.
        /// </summary>
        internal static int? GetMaxIteration(Scenario scenario, Layout layout, IEnumerable<DescriptorBase> yDescriptors, DescriptorBase xDescriptor, int? transformerId, DataStore store)
        {
            if (yDescriptors == null || yDescriptors.Count() == 0)
            {
                return null;
            }

            if (transformerId == null)
            {
                int? minIteration = GetConfigSheetMaxValue(scenario, layout, "MaximumIteration", store);
                if (minIteration != null)
                {
                    return minIteration;
                }
            }

            return GetRawDataMaxValue(scenario, yDescriptors, xDescriptor, "Iteration", transformerId, store);
        }

        /// <summary>
        /// Smallest first iteration over each active result scenario and each of its Y
        /// transformers; pairs that give null are skipped, and null comes back when all do or when
        /// there are no scenarios or descriptors. For example minimums 3 and 1 across two scenarios
        /// give 1.
        /// </summary>
        internal static int? GetMinIteration(ScenarioResultCollection activeResults, Layout layout, IEnumerable<DescriptorBase> yDescriptors, List<int?> yTransformers, DescriptorBase xDescriptor, DataStore store)
        {
            if (yDescriptors == null || yDescriptors.Count() == 0 || activeResults.Count == 0)
            {
                return null;
            }

            bool foundValue = false;
            // The int.MaxValue seed lets the first non-null result replace it; foundValue tells a
            // real answer from the seed.
            int result = int.MaxValue;

            foreach (Scenario s in activeResults)
            {
                // Each int? yielded is passed on as the transformer id, where null means no
                // transformer.
                foreach (int? y in GetYVariableTransformerList(s, yTransformers, store))
                {
                    int? localResult = GetMinIteration(s, layout, yDescriptors, xDescriptor, y, store);
                    if (localResult != null)
                    {
                        if (localResult.Value < result)
                        {
                            result = localResult.Value;
                            foundValue = true;
                        }
                    }
                }
            }

            if (foundValue)
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Largest last iteration over each active scenario and Y transformer, with the same null
        /// rules as the minimum overload; maximums 10 and 20 give 20.
        /// </summary>
        internal static int? GetMaxIteration(ScenarioResultCollection activeResults, Layout layout, IEnumerable<DescriptorBase> yDescriptors, List<int?> yTransformers, DescriptorBase xDescriptor, DataStore store)
        {
            if (yDescriptors == null || yDescriptors.Count() == 0 || activeResults.Count == 0)
            {
                return null;
            }

            bool foundValue = false;
            int result = int.MinValue;

            foreach (Scenario s in activeResults)
            {
                foreach (int? y in GetYVariableTransformerList(s, yTransformers, store))
                {
                    int? localResult = GetMaxIteration(s, layout, yDescriptors, xDescriptor, y, store);
                    if (localResult != null)
                    {
                        if (localResult.Value > result)
                        {
                            foundValue = true;
                            result = localResult.Value;
                        }
                    }
                }
            }

            if (foundValue)
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Smallest last iteration among scenario and transformer pairs that span more than one
        /// iteration, so every counted pair has data up to the result. For example maximums 10 and
        /// 5, both with minimum 1, plus a pair whose minimum and maximum are both 1, give 5; the
        /// single-iteration pair is left out.
        /// </summary>
        internal static int? GetMinOfMaxIteration(ScenarioResultCollection activeResults, Layout layout, IEnumerable<DescriptorBase> yDescriptors, List<int?> yTransformers, DescriptorBase xDescriptor, DataStore store)
        {
            if (yDescriptors == null || yDescriptors.Count() == 0 || activeResults.Count == 0)
            {
                return null;
            }

            bool foundValue = false;
            int result = int.MaxValue;

            foreach (Scenario s in activeResults)
            {
                foreach (int? y in GetYVariableTransformerList(s, yTransformers, store))
                {
                    int? maxIteration = GetMaxIteration(s, layout, yDescriptors, xDescriptor, y, store);

                    if (maxIteration != null)
                    {
                        int? minIteration = GetMinIteration(s, layout, yDescriptors, xDescriptor, y, store);

                        // Equal minimum and maximum means a single iteration, which does not take
                        // part in the minimum.
                        if (minIteration.Value != maxIteration.Value)
                        {
                            if (maxIteration.Value < result)
                            {
                                result = maxIteration.Value;
                                foundValue = true;
                            }
                        }
                    }
                }
            }

            if (foundValue)
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Collects the library data sheet layouts of packages whose general and resolution status
        /// are neither failed nor missing and merges them with ConsolidateLayouts; null when no
        /// such package has one.
        /// </summary>
        internal static Layout GetLibraryDataSheetLayout(Library library)
        {
            List<Layout> layouts = new List<Layout>();

            foreach (Package p in library.Packages)
            {
                if (!p.GeneralStatusFailedOrMissing() && !p.ResolutionStatusFailedOrMissing())
                {
                    if (p.LibraryDataSheetLayout != null)
                    {
                        layouts.Add(p.LibraryDataSheetLayout);
                    }
                }
            }

            return ConsolidateLayouts(layouts);
        }

        /// <summary>
        /// Same as the library version, for project data sheet layouts.
        /// </summary>
        internal static Layout GetProjectDataSheetLayout(Library library)
        {
            List<Layout> layouts = new List<Layout>();

            foreach (Package p in library.Packages)
            {
                if (!p.GeneralStatusFailedOrMissing() && !p.ResolutionStatusFailedOrMissing())
                {
                    if (p.ProjectDataSheetLayout != null)
                    {
                        layouts.Add(p.ProjectDataSheetLayout);
                    }
                }
            }

            return ConsolidateLayouts(layouts);
        }

        /// <summary>
        /// Builds the scenario data sheet layout from the packages the scenario's pipeline uses. A
        /// healthy package counts when AnyPkgTransformerMatchesPipeline accepts it, and each
        /// healthy package installed in the library that it is built for counts too; a layout is
        /// then taken when its package counts or it holds an item shown when a built-for package is
        /// in the pipeline.
        /// </summary>
        internal static Layout GetScenarioDataSheetLayout(Scenario scenario, DataStore store)
        {
            // Healthy means neither the general nor the resolution status is failed or missing.
            bool IsOkPkg(Package pkg)
            {
                if (pkg.GeneralStatusFailedOrMissing()) 
                { 
                    return false; 
                }

                if (pkg.ResolutionStatusFailedOrMissing()) 
                { 
                    return false; 
                }

                return true;
            }
            List<Layout> layouts = new List<Layout>();
            // Read once up front; every package is matched against this same list.
            List<TransformerRecord> pipelineTransformerRecords = GetPipelineTransformerRecords(scenario, store);
            // Used as a set of package names; the default comparer makes the names case-sensitive.
            Dictionary<string, bool> PkgRefs = new Dictionary<string, bool>();

            // A name already present is ignored, so a package reached both directly and as a
            // built-for target counts once.
            void AddPkgRef(Package pkg)
            {
                if (!PkgRefs.ContainsKey(pkg.Name))
                {
                    PkgRefs.Add(pkg.Name, true);
                }
            }

            Library lib = scenario.Library;

            // Iterate packages:

            foreach (Package p in lib.Packages)
            {
                if (IsOkPkg(p))
                {
                    // Hey, any of these transformer names match in the pipeline?
                    if (AnyPkgTransformerMatchesPipeline(p, pipelineTransformerRecords))
                    {
                        AddPkgRef(p);
                    }

                    // Iterate built-for:

                    foreach (BuiltForPackage b in p.BuiltForPackages)
                    {
                        // Built-for packages are added whether or not the package itself matched
                        // the pipeline, but only when installed in this library and healthy.
                        if (lib.Packages.Contains(b.Name))
                        {
                            Package childPkg = lib.Packages[b.Name];

                            if (IsOkPkg(childPkg))
                            {
                                AddPkgRef(childPkg);
                            }
                        }
                    }
                }
            }

            // Iterate packages:

            foreach (Package p in lib.Packages)
            {
                // This second pass runs over all packages without the health check, so a layout
                // carrying a VisibleIfBuiltForPackageInPipeline item is taken even when its
                // package was not counted above.
                if (p.ScenarioDataSheetLayout != null)
                {
                    if (PkgRefs.ContainsKey(p.Name) || p.ScenarioDataSheetLayout.Items.HasVisibleIfBuiltForPackageInPipelineItem())
                    {
                        layouts.Add(p.ScenarioDataSheetLayout);
                    }
                }
            }

            // The library's package order decides the order of the branches.
            return ConsolidateLayouts(layouts);
        }

        /// <summary>
        /// Builds the tree for picking exports: a top layout named "Final" with Charts, Maps and
        /// Images items, each present only when some healthy package supplies that kind of layout,
        /// followed by an Export group holding every healthy package's export transformer layout.
        /// Null when none of these apply.
        /// </summary>
        internal static Layout GetExportTransformerLayout(Library library)
        {
            bool hasCharts = false;
            bool hasMaps = false;
            bool hasImages = false;

            List<Layout> layouts = new List<Layout>();

            foreach (Package p in library.Packages)
            {
                if (!p.GeneralStatusFailedOrMissing() && !p.ResolutionStatusFailedOrMissing())
                {
                    if (p.ExportTransformerLayout != null)
                    {
                        layouts.Add(p.ExportTransformerLayout);
                    }

                    if (p.ChartVariableLayout != null)
                    {
                        hasCharts = true;
                    }

                    if (p.MapVariableLayout != null)
                    {
                        hasMaps = true;
                    }

                    if (p.ImageVariableLayout != null)
                    {
                        hasImages = true;
                    }
                }
            }

            Layout topLevel = new Layout("Final", null);

            if (hasCharts)
            {
                // The third argument is isGroup, as in ConsolidateLayouts: Charts, Maps and Images
                // are plain items, while the Export item below is a group.
                LayoutItem charts = new LayoutItem("core_ChartTransformer", "Charts", false);
                topLevel.Items.Add(charts);
            }

            if (hasMaps)
            {
                LayoutItem maps = new LayoutItem("core_MapTransformer", "Maps", false);
                topLevel.Items.Add(maps);
            }

            if (hasImages)
            {
                LayoutItem images = new LayoutItem("core_ImageTransformer", "Images", false);
                topLevel.Items.Add(images);
            }

            // The merged tree has one group per package, with System last; those groups are moved
            // under Export so all export choices sit in one branch.
            Layout result = ConsolidateLayouts(layouts);

            if (result != null)
            {
                LayoutItem exports = new LayoutItem("Export", "Export", true);

                // Only the items are taken; the merged layout's SourceLayouts are not carried into
                // the top layout.
                foreach (LayoutItem item in result.Items)
                {
                    exports.Items.Add(item);
                }

                topLevel.Items.Add(exports);
            }

            if (topLevel.Items.Count == 0)
            {
                return null;
            }

            return topLevel;
        }

        /// <summary>
        /// Merges the chart variable layouts of healthy packages. When a package names a chart
        /// provider class, its layout is cloned and the provider refreshes the clone's criteria for
        /// this project and store; otherwise the package's layout object itself is added.
        /// </summary>
        internal static Layout GetChartVariableLayout(Project project, DataStore store)
        {
            List<Layout> layouts = new List<Layout>();

            foreach (Package p in project.Library.Packages)
            {
                if (!p.GeneralStatusFailedOrMissing() && !p.ResolutionStatusFailedOrMissing())
                {
                    if (p.ChartVariableLayout != null)
                    {
                        Layout layout = p.ChartVariableLayout;
                        ChartProvider provider = CreateChartProvider(p.ChartVariableLayout);

                        if (provider != null)
                        {
                            // Cloning before RefreshCriteria keeps one project's criteria out of
                            // the package's layout, which every later call starts from.
                            layout = layout.Clone();
                            provider.RefreshCriteria(store, layout, project);
                        }

                        layouts.Add(layout);
                    }
                }
            }

            return ConsolidateLayouts(layouts);
        }

        /// <summary>
        /// Same as the chart version, for map variable layouts and map providers.
        /// </summary>
        internal static Layout GetMapVariableLayout(Project project, DataStore store)
        {
            List<Layout> layouts = new List<Layout>();

            foreach (Package p in project.Library.Packages)
            {
                if (!p.GeneralStatusFailedOrMissing() && !p.ResolutionStatusFailedOrMissing())
                {
                    if (p.MapVariableLayout != null)
                    {
                        Layout layout = p.MapVariableLayout;
                        MapProvider provider = CreateMapProvider(p.MapVariableLayout);

                        if (provider != null)
                        {
                            layout = layout.Clone();
                            provider.RefreshCriteria(store, layout, project);
                        }

                        layouts.Add(layout);
                    }
                }
            }

            return ConsolidateLayouts(layouts);
        }

        internal static Layout GetImageVariableLayout(Project project, DataStore store)
        {
            List<Layout> layouts = new List<Layout>();

            foreach (Package p in project.Library.Packages)
            {
                if (!p.GeneralStatusFailedOrMissing() && !p.ResolutionStatusFailedOrMissing())
                {
                    if (p.ImageVariableLayout != null)
                    {
                        Layout layout = p.ImageVariableLayout;
                        // The provider for an image layout is built with CreateMapProvider, so the
                        // class it names must derive from MapProvider.
                        MapProvider provider = CreateMapProvider(p.ImageVariableLayout);

                        if (provider != null)
                        {
                            layout = layout.Clone();
                            provider.RefreshCriteria(store, layout, project);
                        }

                        layouts.Add(layout);
                    }
                }
            }

            return ConsolidateLayouts(layouts);
        }

        /// <summary>
        /// Returns the merged chart layout or throws ArgumentException when no healthy package has
        /// one.
        /// </summary>
        internal static Layout GetChartVariableLayoutCheckExists(Project project, DataStore store)
        {
            Layout rolledUp = GetChartVariableLayout(project, store);

            if (rolledUp == null)
            {
                ThrowArgumentException("A layout for charts was not found in any of the library's packages.");
            }

            return rolledUp;
        }

        /// <summary>
        /// Returns the merged map layout or throws ArgumentException when no healthy package has
        /// one.
        /// </summary>
        internal static Layout GetMapVariableLayoutCheckExists(Project project, DataStore store)
        {
            Layout rolledUp = GetMapVariableLayout(project, store);

            if (rolledUp == null)
            {
                ThrowArgumentException("A layout for maps was not found in any of the library's packages.");
            }

            return rolledUp;
        }

        /// <summary>
        /// Returns the merged image layout or throws ArgumentException when no healthy package has
        /// one.
        /// </summary>
        internal static Layout GetImageVariableLayoutCheckExists(Project project, DataStore store)
        {
            Layout rolledUp = GetImageVariableLayout(project, store);

            if (rolledUp == null)
            {
                ThrowArgumentException("A layout for images was not found in any of the library's packages.");
            }

            return rolledUp;
        }

        // Combines multiple packages' layouts into one by wrapping each nonsystem layout under a separate branch; the system layout is placed in an extra branch labeled "System" at the end of the result

        private static Layout ConsolidateLayouts(List<Layout> layouts)
        {
            // An empty list gives null rather than an empty layout; the CheckExists methods turn
            // that null into an exception.
            if (layouts.Count == 0)
            {
                return null;
            }

            Layout result = new Layout("TopLevel", null);
            Layout rootSystem = null;

            foreach (Layout layout in layouts)
            {
                // Only one system layout is kept; should more than one be marked system, the last
                // one seen is used.
                if (layout.Package.IsSystem)
                {
                    rootSystem = layout;
                }
                else
                {
                    // SourceLayouts keeps the original layouts, non-system ones first, for the
                    // configuration lookups such as GetConfigSheetMinValue that walk them.
                    result.SourceLayouts.Add(layout);

                    // The group is named by the package name and shown by its display name; the
                    // layout's items are added by reference, not copied.
                    LayoutItem item = new LayoutItem(layout.Package.Name, layout.Package.DisplayName, isGroup: true);

                    foreach (LayoutItem layoutItem in layout.Items)
                    {
                        item.Items.Add(layoutItem);
                    }

                    result.Items.Add(item);
                }
            }

            if (rootSystem != null)
            {
                result.SourceLayouts.Add(rootSystem);

                // The system group always comes last, named "Core" and shown as "System".
                LayoutItem item = new LayoutItem("Core", "System", isGroup: true);

                foreach (LayoutItem layoutItem in rootSystem.Items)
                {
                    item.Items.Add(layoutItem);
                }

                result.Items.Add(item);
            }

            return result;
        }

        // Indicates whether the package should be included in the scenario data sheet for the given scenario; a package is eligible when the scenario contains no transformer 
        // records at all (no pipeline has been defined), when the package itself is named by a transformer record, or when it is a system package

        private static bool AnyPkgTransformerMatchesPipeline(Package pkg, List<TransformerRecord> pipelineTransformerRecords)
        {
            if (pipelineTransformerRecords.Count == 0)
            {
                return true;
            }

            if (pkg.IsSystem)
            {
                return true;
            }

            foreach (TransformerRecord rec in pipelineTransformerRecords)
            {
                // Exact, case-sensitive match of the record's package name.
                if (rec.PackageName == pkg.Name)
                {
                    return true;
                }
            }

            return false;
        }

        internal static DataSheetColumn GetVariableColumn(DataSheet ds, LayoutItem item, Layout layout)
        {
            // A missing "column" property or a name the sheet lacks both throw.
            string columnName = GetRequiredProperty(item, "column");
            return GetDataSheetColumn(ds, columnName, layout);
        }

        internal static DataSheetColumn GetVariableSourceColumn(DataSheet ds, LayoutItem item, Layout layout)
        {
            // Same as GetVariableColumn, but the column name comes from the "variableSourceColumn"
            // property.
            string columnName = GetRequiredProperty(item, "variableSourceColumn");
            return GetDataSheetColumn(ds, columnName, layout);
        }

        internal static DataSheetColumn GetDataSheetColumn(DataSheet ds, string name, Layout layout)
        {
            // Returns the named column or throws ArgumentException naming the column and the
            // layout.
            if (ds.Columns.Contains(name))
            {
                return ds.Columns[name];
            }

            ThrowArgumentException(Resources.CORE_ERROR_LAYOUT_COLUMN_NOT_FOUND, name, layout.Name);
            return null; // never executes
        }

        // Instantiates the chart provider class referenced by the layout via its className and classAssembly properties, verifying that the resolved class derives from ChartProvider

        internal static ChartProvider CreateChartProvider(Layout layout)
        {
            // Without both properties no provider is built and null comes back; callers then use
            // the layout as it stands.
            if (!layout.Properties.Contains("className") || !layout.Properties.Contains("classAssembly"))
            {
                return null;
            }

            // CreateInstance takes the assembly name and then the type name and returns a handle
            // that Unwrap turns into the object; a load failure throws here. The cast comes first,
            // so a class unrelated to ChartProvider fails with InvalidCastException before the
            // check below.
            ChartProvider provider = (ChartProvider)Activator.CreateInstance(
                layout.Properties["classAssembly"].Value,
                layout.Properties["className"].Value).Unwrap();

            // IsSubclassOf is false for ChartProvider itself, so the named class must be a strict
            // subclass.
            if (!provider.GetType().IsSubclassOf(typeof(ChartProvider)))
            {
                ThrowInvalidOperationException("The class '{0}' must derive from ChartProvider:", layout.Properties["className"].Value);
            }

            return provider;
        }

        // Instantiates the map provider class referenced by the layout via its className and classAssembly properties, verifying that the resolved class derives from MapProvider

        internal static MapProvider CreateMapProvider(Layout layout)
        {
            if (!layout.Properties.Contains("className") || !layout.Properties.Contains("classAssembly"))
            {
                return null;
            }

            // Same loading as CreateChartProvider; a class unrelated to MapProvider fails at the
            // cast.
            MapProvider provider = (MapProvider)Activator.CreateInstance(
                layout.Properties["classAssembly"].Value,
                layout.Properties["className"].Value).Unwrap();

            // A class that is MapProvider itself, rather than a subclass, throws here.
            if (!provider.GetType().IsSubclassOf(typeof(MapProvider)))
            {
                ThrowInvalidOperationException("The class '{0}' must derive from MapProvider:", layout.Properties["className"].Value);
            }

            return provider;
        }

        // Verifies that a layout item name carries a namespace prefix

        internal static void ValidateNamespace(LayoutItem item)
        {
            // Any underscore anywhere passes, so "pkg_Item" and even "Item_" are accepted while
            // "Item" throws.
            if (!item.Name.Contains("_"))
            {
                ThrowInvalidOperationException("The item must have a namespace prefix: {0}", item.Name);
            }
        }

        // Returns the smallest nonnull value of the named column from the scenario's configuration sheets across the layout's source layouts, or null when no layout rows carry a value

        internal static int? GetConfigSheetMinValue(Scenario scenario, Layout layout, string columnName, DataStore store)
        {
            int? result = null;

            foreach (Layout sourceLayout in layout.SourceLayouts)
            {
                // Each source layout has its own configuration sheet; for example values 5, none
                // and 2 from three layouts give 2.
                int? localResult = GetLocalConfigSheetValue(scenario, sourceLayout, columnName, store);

                if (localResult != null)
                {
                    if (result != null)
                    {
                        if (localResult.Value < result.Value)
                        {
                            result = new int?(localResult.Value);
                        }
                    }
                    else
                    {
                        result = new int?(localResult.Value);
                    }
                }
            }

            return result;
        }

        // Returns the largest nonnull value of the named column from the scenario's configuration sheets across the layout's source layouts, or null when no layout rows carry a value

        internal static int? GetConfigSheetMaxValue(Scenario scenario, Layout layout, string columnName, DataStore store)
        {
            int? result = null;

            foreach (Layout sourceLayout in layout.SourceLayouts)
            {
                // For example values 5, none and 2 from three layouts give 5.
                int? localResult = GetLocalConfigSheetValue(scenario, sourceLayout, columnName, store);

                if (localResult != null)
                {
                    if (result != null)
                    {
                        if (localResult.Value > result.Value)
                        {
                            result = new int?(localResult.Value);
                        }
                    }
                    else
                    {
                        result = new int?(localResult.Value);
                    }
                }
            }

            return result;
        }

        // Returns the earliest date of the named column from the scenario's configuration sheets across the layout's source layouts, or null when no layout rows carry a value

        internal static DateTime? GetConfigSheetMinValueAsDateTime(Scenario scenario, Layout layout, string columnName, DataStore store)
        {
            DateTime? result = null;

            foreach (Layout sourceLayout in layout.SourceLayouts)
            {
                // Dates compare by their tick value; the earliest across all layouts wins.
                DateTime? localResult = GetLocalConfigSheetValueAsDateTime(scenario, sourceLayout, columnName, store);

                if (localResult != null)
                {
                    if (result != null)
                    {
                        if (localResult.Value < result.Value)
                        {
                            result = new DateTime?(localResult.Value);
                        }
                    }
                    else
                    {
                        result = new DateTime?(localResult.Value);
                    }
                }
            }

            return result;
        }

        // Returns the latest date of the named column from the scenario's configuration sheets across the layout's source layouts, or null when no layout rows carry a value

        internal static DateTime? GetConfigSheetMaxValueAsDateTime(Scenario scenario, Layout layout, string columnName, DataStore store)
        {
            DateTime? result = null;

            foreach (Layout sourceLayout in layout.SourceLayouts)
            {
                // The latest date across all layouts wins.
                DateTime? localResult = GetLocalConfigSheetValueAsDateTime(scenario, sourceLayout, columnName, store);

                if (localResult != null)
                {
                    if (result != null)
                    {
                        if (localResult.Value > result.Value)
                        {
                            result = new DateTime?(localResult.Value);
                        }
                    }
                    else
                    {
                        result = new DateTime?(localResult.Value);
                    }
                }
            }

            return result;
        }

        // Returns the value of an Int32 column on the layout's configuration sheet for the scenario, or null when the column is missing or the value is not set

        private static int? GetLocalConfigSheetValue(Scenario scenario, Layout layout, string columnName, DataStore store)
        {
            // A layout with no configuration sheet for this scenario gives null.
            DataSheet configSheet = GetConfigurationSheet(scenario, layout);

            if (configSheet == null)
            {
                return null;
            }

            DataRow row = configSheet.GetDataRow(store);

            if (row == null)
            {
                return null;
            }

            // A configuration sheet without this column gives null rather than throwing, so a
            // layout may leave the setting out.
            if (!row.Table.Columns.Contains(columnName))
            {
                return null;
            }

            if (row[columnName] != DBNull.Value)
            {
                // Convert.ToInt32 is given no culture, so a cell holding text is read in the
                // current culture.
                return Convert.ToInt32(row[columnName]);
            }

            return null;
        }

        // Returns the value of a DateTime column on the layout's configuration sheet for the scenario, or null when the configuration sheet, the row, the column, or the value is absent

        private static DateTime? GetLocalConfigSheetValueAsDateTime(Scenario scenario, Layout layout, string columnName, DataStore store)
        {
            DataSheet configSheet = GetConfigurationSheet(scenario, layout);

            if (configSheet == null)
            {
                return null;
            }

            DataRow row = configSheet.GetDataRow(store);

            if (row == null)
            {
                return null;
            }

            if (!row.Table.Columns.Contains(columnName))
            {
                return null;
            }

            if (row[columnName] != DBNull.Value)
            {
                // Convert.ToDateTime is given no culture, so a cell holding text is read in the
                // current culture.
                return Convert.ToDateTime(row[columnName]);
            }

            return null;
        }
    

        #region Exceptions

        // Formats the message with its arguments; a message without arguments is used as it is, so
        // text that holds braces (for example JSON) is not read as a format string.
        private static string FormatExceptionMessage(string message, object[] args)
        {
            if (args == null || args.Length == 0)
            {
                return message;
            }

            return string.Format(CultureInfo.InvariantCulture, message, args);
        }

        /// <summary>
        /// Each Throw helper is void but always throws; callers that need a value follow the call
        /// with a return that is never reached.
        /// </summary>
        internal static void ThrowArgumentException(string message, params object[] args)
        {
            throw new ArgumentException(FormatExceptionMessage(message, args));
        }

        internal static void ThrowInvalidOperationException(string message, params object[] args)
        {
            throw new InvalidOperationException(FormatExceptionMessage(message, args));
        }

        // Throws System.Data.DataException, the type the data feed views catch when a paste or an
        // import is rejected.
        internal static void ThrowDataException(string message, params object[] args)
        {
            throw new DataException(FormatExceptionMessage(message, args));
        }

        /// <summary>
        /// Only the exception type differs between these helpers; the message always goes through
        /// FormatExceptionMessage.
        /// </summary>
        internal static void ThrowAuthException(string message, params object[] args)
        {
            throw new AuthException(FormatExceptionMessage(message, args));
        }

        internal static void ThrowCondaException(string message, params object[] args)
        {
            throw new CondaException(FormatExceptionMessage(message, args));
        }

        internal static void ThrowLibraryOpenException(string message, params object[] args)
        {
            throw new LibraryOpenException(FormatExceptionMessage(message, args));
        }

        // Package files, package configuration and package update files are the argument here.
        internal static void ThrowPackageException(string message, params object[] args)
        {
            // Package errors are raised as plain ArgumentException, so their type alone does not
            // set them apart from other argument errors.
            throw new ArgumentException(FormatExceptionMessage(message, args));
        }

        internal static void ThrowPipelineException(string message, params object[] args)
        {
            // Pipeline errors are raised as InvalidOperationException.
            throw new InvalidOperationException(FormatExceptionMessage(message, args));
        }

        internal static void ThrowPublishException(string message, params object[] args)
        {
            throw new PublishException(FormatExceptionMessage(message, args));
        }

        internal static void ThrowTransformerFailedException(string message, params object[] args)
        {
            throw new TransformerFailedException(FormatExceptionMessage(message, args));
        }

        internal static void ThrowExternalDataException(string message, params object[] args)
        {
            throw new ExternalDataException(FormatExceptionMessage(message, args));
        }

        #endregion

        #region Layout Properties

        /// <summary>
        /// Returns the value of a layout item property that must be present; a missing property
        /// throws, naming the item.
        /// </summary>
        internal static string GetRequiredProperty(LayoutItem item, string propertyName)
        {
            if (!item.Properties.Contains(propertyName))
            {
                ThrowArgumentException("The layout item '{0}' is missing the required property: {1}", item.Name, propertyName);
            }

            return item.Properties[propertyName].Value;
        }

        internal static string GetOptionalProperty(LayoutItem item, string propertyName, string defaultValue)
        {
            // A missing property gives the default; a present one gives its value even when that
            // value is empty.
            if (!item.Properties.Contains(propertyName))
            {
                return defaultValue;
            }

            return item.Properties[propertyName].Value;
        }

        // A boolean property accepts only "True" and "False", as MetaDataPropertyCollection does.
        internal static bool GetOptionalProperty(LayoutItem item, string propertyName, bool defaultValue)
        {
            if (!item.Properties.Contains(propertyName))
            {
                return defaultValue;
            }

            // Called only when the property is present; the default is used solely for a missing
            // property.
            return item.Properties.GetBooleanProperty(propertyName);
        }

        #endregion

        #region Data Values

        internal static bool GetDataBool(DataRow row, string columnName)
        {
            // The indexer throws when the row has no such column.
            return GetDataBool(row[columnName]);
        }

        /// <summary>
        /// Booleans are stored as integers (-1 or 0, see Booleans.BoolToInt); DBNull and null read
        /// as false.
        /// </summary>
        internal static bool GetDataBool(object value)
        {
            // A real bool, as a column typed bool holds, is returned without conversion.
            if (value is bool)
            {
                return (bool)value;
            }

            return Booleans.BoolFromValue(value);
        }

        internal static string GetDataStr(DataRow row, string columnName)
        {
            return GetDataStr(row[columnName]);
        }

        // DBNull and null read as null.
        internal static string GetDataStr(object value)
        {
            if (value == null || value == DBNull.Value)
            {
                return null;
            }

            // Numbers and dates are written in the invariant culture, so 1.5 gives "1.5" under any
            // locale.
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        internal static int? GetNullableInt(DataRow row, string columnName)
        {
            object value = row[columnName];

            // Null and DBNull give null; text such as "12" gives 12, and text that is not a number
            // throws FormatException.
            if (value == null || value == DBNull.Value)
            {
                return null;
            }

            return Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        internal static double? GetNullableDouble(DataRow row, string columnName)
        {
            object value = row[columnName];

            // Null and DBNull give null; other values convert in the invariant culture, so "2.5"
            // gives 2.5.
            if (value == null || value == DBNull.Value)
            {
                return null;
            }

            return Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        internal static bool TableHasColumn(string tableName, string columnName, DataStore store)
        {
            string query = string.Format(CultureInfo.InvariantCulture, "PRAGMA table_info([{0}])", tableName);

            foreach (DataRow row in store.CreateDataTableFromQuery(query, tableName).Rows)
            {
                if (string.Compare(Convert.ToString(row["name"], CultureInfo.InvariantCulture), columnName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region Database Records

        /// <summary>
        /// Inserts one row with the given column values, passed as parameters, and returns the
        /// identity of the new row.
        /// </summary>
        internal static int CreateDatabaseRecord(DataStore store, string tableName, string[] columnNames, object[] columnValues)
        {
            // A length mismatch throws before any command is built.
            if (columnNames.Length != columnValues.Length)
            {
                ThrowArgumentException("The number of column names and column values must be the same.");
            }

            using (DbCommand cmd = store.CreateCommand())
            {
                StringBuilder values = new StringBuilder();

                for (int i = 0; i < columnNames.Length; i++)
                {
                    DbParameter p = store.CreateParameter();
                    // Names run p0, p1 and so on after the store's parameter prefix; for columns A
                    // and B into table T the text becomes INSERT INTO [T]([A],[B])
                    // VALUES(<prefix>p0,<prefix>p1).
                    p.ParameterName = store.ParameterPrefix + "p" + i.ToString(CultureInfo.InvariantCulture);
                    // A null value becomes DBNull, so the column is stored as NULL.
                    p.Value = columnValues[i] ?? DBNull.Value;
                    cmd.Parameters.Add(p);

                    values.AppendFormat(CultureInfo.InvariantCulture, "{0},", p.ParameterName);
                }

                cmd.CommandType = CommandType.Text;
                cmd.Connection = store.DatabaseConnection;
                // Table and column names go into the text inside brackets; only the values travel
                // as parameters.
                cmd.CommandText = string.Format(CultureInfo.InvariantCulture, "INSERT INTO [{0}]({1}) VALUES({2})",
                    tableName, CreateCommaSeparatedColumnList(columnNames), values.ToString().TrimEnd(','));

                cmd.ExecuteNonQuery();
            }

            // Read from the same store right after the insert, giving the identity of the row just
            // added.
            return store.GetLastIdentity();
        }

        internal static void DeleteDatabaseRecords(DataStore store, string tableName)
        {
            // One statement removes every row of the table.
            store.ExecuteNonQuery(string.Format(CultureInfo.InvariantCulture, "DELETE FROM [{0}]", tableName));
        }

        // Deleting rows one at a time from the end keeps the row indexes valid while the loop runs.
        internal static void DeleteAllTableRows(DataTable table)
        {
            for (int i = table.Rows.Count - 1; i >= 0; i--)
            {
                // DeleteTableRow removes added rows from the collection, which is why the loop
                // counts down.
                DeleteTableRow(table, table.Rows[i]);
            }
        }

        /// <summary>
        /// An added row is removed from the table at once, since there is nothing to delete in the
        /// database; any other row is marked deleted so that the next save removes it.
        /// </summary>
        internal static void DeleteTableRow(DataTable table, DataRow row)
        {
            if (row.RowState == DataRowState.Deleted || row.RowState == DataRowState.Detached)
            {
                return;
            }

            if (row.RowState == DataRowState.Added)
            {
                table.Rows.Remove(row);
            }
            else
            {
                row.Delete();
            }
        }

        internal static string CreateCommaSeparatedColumnList(DataSheet dataSheet)
        {
            return CreateCommaSeparatedColumnList(dataSheet.Columns);
        }

        // Each name is put in square brackets; for example A and B give "[A],[B]".
        internal static string CreateCommaSeparatedColumnList(DataSheetColumnCollection columns)
        {
            StringBuilder sb = new StringBuilder();

            foreach (DataSheetColumn c in columns)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, "[{0}],", c.Name);
            }

            // An empty collection gives an empty string.
            return sb.ToString().TrimEnd(',');
        }

        /// <summary>
        /// Same format for plain names; for example A and B give "[A],[B]".
        /// </summary>
        internal static string CreateCommaSeparatedColumnList(IEnumerable<string> columnNames)
        {
            StringBuilder sb = new StringBuilder();

            foreach (string name in columnNames)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, "[{0}],", name);
            }

            return sb.ToString().TrimEnd(',');
        }

        #endregion

        #region Column Meta Data

        internal static DataSheetColumnMetaData CreateIntColumnMetaData(string name)
        {
            // Meta data for a nullable int column of a system table, named and displayed as given.
            return CreateColumnMetaData(name, typeof(int));
        }

        internal static DataSheetColumnMetaData CreateDoubleColumnMetaData(string name)
        {
            return CreateColumnMetaData(name, typeof(double));
        }

        internal static DataSheetColumnMetaData CreateTextColumnMetaData(string name)
        {
            return CreateColumnMetaData(name, typeof(string));
        }

        internal static DataSheetColumnMetaData CreateDateColumnMetaData(string name)
        {
            return CreateColumnMetaData(name, typeof(DateTime));
        }

        // System table columns belong to no data sheet, so the meta data has no parent sheet.
        private static DataSheetColumnMetaData CreateColumnMetaData(string name, Type dataType)
        {
            DataSheetColumnMetaData m = new DataSheetColumnMetaData(null);

            m.InitProperties();
            m.Name = name;
            m.DisplayName = name;
            m.DataType = dataType;
            // Every column made here allows nulls.
            m.AllowDBNull = true;

            return m;
        }

        #endregion

        #region Formatting

        // A field holding a comma, a quote or a line break is quoted, with each quote doubled; for
        // example a"b,c becomes "a""b,c". A null value gives an empty field.
        internal static string CSVFormatString(string value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            // Only these four characters force quoting; leading or trailing spaces are kept
            // without quotes.
            if (value.IndexOfAny(new char[] { ',', '"', '\r', '\n' }) >= 0)
            {
                return "\"" + value.Replace("\"", "\"\"") + "\"";
            }

            return value;
        }

        internal static string CSVFormatInteger(int value)
        {
            // Invariant culture and no group separators, so 12345 gives "12345".
            return value.ToString(CultureInfo.InvariantCulture);
        }

        // With no format the round-trip form is written, so an export reads back as the same value.
        internal static string CSVFormatDouble(double value, string format)
        {
            if (format == null)
            {
                return value.ToString("R", CultureInfo.InvariantCulture);
            }

            // A given format is applied in the invariant culture; for example "F2" turns 2.5 into
            // "2.50".
            return value.ToString(format, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Joins each line's fields with commas, quoting as CSVFormatString does, and puts a
        /// newline between lines with none after the last; for example lines {a, b,c} and {d} give
        /// a,"b,c" then d.
        /// </summary>
        internal static string CSVFormatLines(List<string[]> lines)
        {
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < lines.Count; i++)
            {
                sb.Append(string.Join(",", lines[i].Select(f => CSVFormatString(f))));

                if (i < lines.Count - 1)
                {
                    sb.AppendLine();
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Splits one line of CSV text into fields. Quoted fields may hold commas and doubled quotes;
        /// the line ends at the first line break outside quotes.
        /// </summary>
        internal static string[] CSVParseFields(string line)
        {
            List<string> fields = new List<string>();
            StringBuilder field = new StringBuilder();
            bool inQuotes = false;
            int i = 0;

            while (i < line.Length)
            {
                char c = line[i];

                if (inQuotes)
                {
                    if (c == '"')
                    {
                        // A doubled quote inside quotes is one literal quote, so "a""b" gives a"b.
                        if (i + 1 < line.Length && line[i + 1] == '"')
                        {
                            field.Append('"');
                            i++;
                        }
                        else
                        {
                            // A single quote ends the quoted part; text after it still joins the
                            // same field.
                            inQuotes = false;
                        }
                    }
                    else
                    {
                        field.Append(c);
                    }
                }
                else if (c == '"')
                {
                    // A quote outside quotes starts quoted text even in the middle of a field, so
                    // ab"c,d" reads as the single field abc,d.
                    inQuotes = true;
                }
                else if (c == ',')
                {
                    // A comma outside quotes ends the field; a trailing comma leaves an empty last
                    // field, so "a," gives a and an empty string.
                    fields.Add(field.ToString());
                    field.Clear();
                }
                else if (c == '\r' || c == '\n')
                {
                    // Outside quotes a line break ends the line and the rest is ignored; inside
                    // quotes it is kept in the field.
                    break;
                }
                else
                {
                    field.Append(c);
                }

                i++;
            }

            // Still in quotes at the end means a quote was never closed; the line is named in the
            // DataException.
            if (inQuotes)
            {
                ThrowDataException("The line has an unterminated quoted field: {0}", line.TrimEnd());
            }

            // The last field is always added, so an empty line gives one empty field rather than
            // none.
            fields.Add(field.ToString());
            return fields.ToArray();
        }

        // Pads every column to its widest value, with two spaces between columns.
        internal static string FormatStringsPadded(List<string[]> lines)
        {
            // Keyed by column index, since rows may differ in length; a column's width is the
            // longest value any row has there, with null counted as empty.
            Dictionary<int, int> widths = new Dictionary<int, int>();

            foreach (string[] line in lines)
            {
                for (int i = 0; i < line.Length; i++)
                {
                    int len = (line[i] ?? string.Empty).Length;

                    if (!widths.ContainsKey(i) || widths[i] < len)
                    {
                        widths[i] = len;
                    }
                }
            }

            StringBuilder sb = new StringBuilder();

            for (int n = 0; n < lines.Count; n++)
            {
                string[] line = lines[n];
                StringBuilder row = new StringBuilder();

                for (int i = 0; i < line.Length; i++)
                {
                    string value = line[i] ?? string.Empty;

                    // Every column but the row's last is padded to its width plus two; for example
                    // rows {id,name} and {10,x} give "id  name" and "10  x".
                    if (i < line.Length - 1)
                    {
                        row.Append(value.PadRight(widths[i] + 2));
                    }
                    else
                    {
                        row.Append(value);
                    }
                }

                // TrimEnd drops padding left behind when the trailing values of a row are empty.
                sb.Append(row.ToString().TrimEnd());

                if (n < lines.Count - 1)
                {
                    sb.AppendLine();
                }
            }

            return sb.ToString();
        }

        // Values are joined with '|', the separator the layout filter strings use.
        internal static string CreatePipelinedString(IEnumerable<string> values)
        {
            // For example a and b give "a|b"; an empty sequence gives an empty string.
            return string.Join("|", values);
        }

        /// <summary>
        /// Escapes the characters that JSON does not allow unescaped inside a string: quotes,
        /// backslashes and control characters. A null value gives null.
        /// </summary>
        internal static string CreateJSONFriendlyString(string value)
        {
            if (value == null)
            {
                return null;
            }

            StringBuilder sb = new StringBuilder();

            foreach (char c in value)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < ' ')
                        {
                            sb.AppendFormat(CultureInfo.InvariantCulture, "\\u{0:x4}", (int)c);
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }

            return sb.ToString();
        }

        // For example 1536 gives "1.5 KB".
        internal static string GetHumanReadableFileSize(long length)
        {
            // TB is the last unit, so any larger size stays in TB.
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            double size = length;
            int unit = 0;

            // Divides by 1024 while the size is at least 1024; for example 500 gives "500 B" and
            // 1048576 gives "1 MB".
            while (size >= 1024 && unit < units.Length - 1)
            {
                size /= 1024;
                unit++;
            }

            // "0.#" keeps at most one decimal and drops a trailing zero, so 1024 gives "1 KB".
            return string.Format(CultureInfo.InvariantCulture, "{0:0.#} {1}", size, units[unit]);
        }

        internal static string FormatTimespan3(TimeSpan span)
        {
            // Hours come from TotalHours, so a span of 26 hours 5 minutes gives "26:05:00.000"
            // instead of wrapping at a day.
            return string.Format(CultureInfo.InvariantCulture, "{0:00}:{1:00}:{2:00}.{3:000}",
                Math.Floor(span.TotalHours), span.Minutes, span.Seconds, span.Milliseconds);
        }

        internal static string FormatTimespan3(string label, TimeSpan span)
        {
            // For example label Run and 62.003 seconds give "Run: 00:01:02.003".
            return string.Format(CultureInfo.InvariantCulture, "{0}: {1}", label, FormatTimespan3(span));
        }

        #endregion

        #region Validation

        // The user value is read as an invariant number; text that is not a number fails the check.
        private static bool TryParseValidationValue(string userValue, out double value)
        {
            // NumberStyles.Any also accepts group separators, exponents and parentheses, so
            // "1,000" reads as 1000 and "(5)" as -5.
            return double.TryParse(userValue, NumberStyles.Any, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// Inclusive at both ends: with 1 and 10, "1" and "10" pass while "10.5" fails. Text that
        /// is not a number fails every check here, the Not checks included.
        /// </summary>
        internal static bool ValidateBetween(string userValue, double low, double high)
        {
            double v;
            return TryParseValidationValue(userValue, out v) && v >= low && v <= high;
        }

        internal static bool ValidateNotBetween(string userValue, double low, double high)
        {
            double v;
            // Only values outside the range pass; the bounds themselves fail.
            return TryParseValidationValue(userValue, out v) && (v < low || v > high);
        }

        internal static bool ValidateEqual(string userValue, double val)
        {
            double v;
            // Compares the parsed double exactly, so "1.0" and "1" both equal 1.
            return TryParseValidationValue(userValue, out v) && v == val;
        }

        internal static bool ValidateNotEqual(string userValue, double val)
        {
            double v;
            return TryParseValidationValue(userValue, out v) && v != val;
        }

        internal static bool ValidateGreater(string userValue, double low)
        {
            double v;
            return TryParseValidationValue(userValue, out v) && v > low;
        }

        internal static bool ValidateGreaterEqual(string userValue, double low)
        {
            double v;
            return TryParseValidationValue(userValue, out v) && v >= low;
        }

        internal static bool ValidateLess(string userValue, double high)
        {
            double v;
            return TryParseValidationValue(userValue, out v) && v < high;
        }

        internal static bool ValidateLessEqual(string userValue, double high)
        {
            double v;
            return TryParseValidationValue(userValue, out v) && v <= high;
        }

        internal static string FormatBetweenError(string columnName, object low, object high)
        {
            // The bounds are formatted in the invariant culture; column Age with 1 and 10 gives:
            // The value for 'Age' must be between 1 and 10.
            return string.Format(CultureInfo.InvariantCulture, "The value for '{0}' must be between {1} and {2}.", columnName, low, high);
        }

        internal static string FormatNotBetweenError(string columnName, object low, object high)
        {
            return string.Format(CultureInfo.InvariantCulture, "The value for '{0}' must not be between {1} and {2}.", columnName, low, high);
        }

        internal static string FormatEqualError(string columnName, object val)
        {
            return string.Format(CultureInfo.InvariantCulture, "The value for '{0}' must be equal to {1}.", columnName, val);
        }

        internal static string FormatNotEqualError(string columnName, object val)
        {
            return string.Format(CultureInfo.InvariantCulture, "The value for '{0}' must not be equal to {1}.", columnName, val);
        }

        internal static string FormatGreaterError(string columnName, object low)
        {
            return string.Format(CultureInfo.InvariantCulture, "The value for '{0}' must be greater than {1}.", columnName, low);
        }

        internal static string FormatGreaterEqualError(string columnName, object low)
        {
            return string.Format(CultureInfo.InvariantCulture, "The value for '{0}' must be greater than or equal to {1}.", columnName, low);
        }

        internal static string FormatLessError(string columnName, object high)
        {
            return string.Format(CultureInfo.InvariantCulture, "The value for '{0}' must be less than {1}.", columnName, high);
        }

        internal static string FormatLessEqualError(string columnName, object high)
        {
            return string.Format(CultureInfo.InvariantCulture, "The value for '{0}' must be less than or equal to {1}.", columnName, high);
        }

        /// <summary>
        /// A column that does not allow nulls must hold a value in every row; the first empty cell
        /// throws, naming the column.
        /// </summary>
        internal static void ValidateForDBNull(DataTable table, DataSheet dataSheet)
        {
            foreach (DataSheetColumn c in dataSheet.Columns)
            {
                // Nullable columns, the primary key and columns missing from the table are not
                // checked.
                if (c.AllowDBNull || c.IsPrimaryKey || !table.Columns.Contains(c.Name))
                {
                    continue;
                }

                foreach (DataRow row in table.Rows)
                {
                    // Deleted rows are skipped; the first empty cell throws, so later gaps are not
                    // reported.
                    if (row.RowState != DataRowState.Deleted && row[c.Name] == DBNull.Value)
                    {
                        ThrowDataException("The column '{0}' of '{1}' requires a value.", c.DisplayName, dataSheet.DisplayName);
                    }
                }
            }
        }

        #endregion
    

        #region System

        // Set by SetCustomSystemDataLocation; null means the standard data folders are used.
        private static string s_CustomSystemDataLocation;

        /// <summary>
        /// Names the environment variable that can point the system data (packages, settings) at
        /// another folder, and the one that points the online package index at a server.
        /// </summary>
        private const string SYSTEM_DATA_ENVIRONMENT_VARIABLE = "PELBEREX_SYSTEM_DATA";
        private const string PACKAGE_INDEX_ENVIRONMENT_VARIABLE = "PELBEREX_PACKAGE_INDEX_URL";
        /// <summary>
        /// Used by GetRemoteLocation when the environment variable is unset or blank.
        /// </summary>
        private const string DEFAULT_PACKAGE_INDEX_URL = "http://127.0.0.1:8765/index.xml";

        internal static bool IsRunningOnMono
        {
            get
            {
                // Mono is recognized by the presence of its runtime type, looked up on each read.
                return Type.GetType("Mono.Runtime") != null;
            }
        }

        /// <summary>
        /// Windows API; SetNoSystemDialogsErrorMode calls it only after its platform check.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern uint SetErrorMode(uint mode);

        /// <summary>
        /// Stops Windows from showing its own error dialogs (missing drive, critical errors) for
        /// this process, so an unattended run fails with an exception instead of waiting. There
        /// are no such dialogs elsewhere, so this does nothing under Mono.
        /// </summary>
        internal static void SetNoSystemDialogsErrorMode()
        {
            if (IsRunningOnMono || !RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return;
            }

            const uint SEM_FAILCRITICALERRORS = 0x0001;
            const uint SEM_NOGPFAULTERRORBOX = 0x0002;
            const uint SEM_NOOPENFILEERRORBOX = 0x8000;

            // The three flags combine to 0x8003 and replace the process's error mode; the previous
            // mode the call returns is not kept.
            SetErrorMode(SEM_FAILCRITICALERRORS | SEM_NOGPFAULTERRORBOX | SEM_NOOPENFILEERRORBOX);
        }

        /// <summary>
        /// Applies the custom system settings that come from the environment: a system data folder
        /// named by --sysdata on the command line, or else by PELBEREX_SYSTEM_DATA, takes the place of the standard one.
        /// </summary>
        internal static void SetCustomSystemEnvironment()
        {
            // The command-line argument wins; the environment variable is read only when the
            // argument lookup gives null.
            string sysData = new CommandLineParser(Environment.GetCommandLineArgs()).GetArgument(CoreConstants.CMDLINE_ARG_SYSDATA) ?? Environment.GetEnvironmentVariable(SYSTEM_DATA_ENVIRONMENT_VARIABLE);

            // A blank value is ignored and the standard folders stay in use.
            if (!string.IsNullOrWhiteSpace(sysData))
            {
                SetCustomSystemDataLocation(sysData);
            }
        }

        internal static void SetCustomSystemDataLocation(string folderName)
        {
            if (string.IsNullOrWhiteSpace(folderName))
            {
                // A blank name throws before anything is changed.
                ThrowArgumentException("The system data location is not valid.");
            }

            // Made absolute at once, so a relative name is resolved against the current folder now
            // and later changes of the current folder do not move it.
            string folder = System.IO.Path.GetFullPath(folderName);
            // The folder is created before it is stored, so a name that cannot be created throws
            // and the earlier setting stays.
            CreateDirectoryIfRequired(folder, true);

            s_CustomSystemDataLocation = folder;
        }

        // The per-user data folder is used unless a custom location is set; the shared folder needs
        // rights that a user normally lacks (under Mono it is /usr/share).
        internal static SystemLocation GetSystemLocation()
        {
            // Returns the per-user location in every case.
            return SystemLocation.User;
        }

        private static string GetSystemDataFolder(SystemLocation location)
        {
            // A custom location replaces both the user and the shared folder; the location
            // argument is then ignored.
            if (s_CustomSystemDataLocation != null)
            {
                return s_CustomSystemDataLocation;
            }

            // The flag is true for the user location and false for any other.
            return PelbeRex.Process.LocalApplicationData.GetFolderName(location == SystemLocation.User);
        }

        private static string GetSystemDataSubFolder(SystemLocation location, string name, bool create)
        {
            string folder = System.IO.Path.Combine(GetSystemDataFolder(location), name);

            // With create true a missing sub-folder is made; with false the path is returned
            // whether or not it exists.
            if (create)
            {
                CreateDirectoryIfRequired(folder, true);
            }

            return folder;
        }

        // Installed packages: <system data>/Packages/<name>/<version>.
        internal static string GetPackageRepositoryFolder(SystemLocation location, bool create)
        {
            return GetSystemDataSubFolder(location, "Packages", create);
        }

        // Downloaded package files wait here until they are installed.
        internal static string GetPackageQueueFolder(SystemLocation location, bool create)
        {
            return GetSystemDataSubFolder(location, "PackageQueue", create);
        }

        internal static string GetSettingsFolder(SystemLocation location, bool create)
        {
            return GetSystemDataSubFolder(location, "Settings", create);
        }

        // A package's update files (update-Major.Minor.xml) are kept in its "updates" folder.
        internal static string GetPackageUpdatesFolder(Package package)
        {
            // The folder is not created here.
            return System.IO.Path.Combine(package.Location, "updates");
        }

        /// <summary>
        /// The online package index is read from the address in PELBEREX_PACKAGE_INDEX_URL; by
        /// default it is the package index server on this machine.
        /// </summary>
        internal static RemoteLocation GetRemoteLocation()
        {
            string url = Environment.GetEnvironmentVariable(PACKAGE_INDEX_ENVIRONMENT_VARIABLE);

            // A blank variable counts as unset.
            if (string.IsNullOrWhiteSpace(url))
            {
                url = DEFAULT_PACKAGE_INDEX_URL;
            }

            return new RemoteLocation(url);
        }

        internal static string GetDocumentsFolder(bool create)
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

            // Some accounts (and Mono without a home folder) report no documents folder.
            if (string.IsNullOrEmpty(folder))
            {
                // Falls back to the user profile when no documents folder is reported.
                folder = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            }

            if (create)
            {
                CreateDirectoryIfRequired(folder, true);
            }

            return folder;
        }

        internal static string GetAbbreviatedSystemVersionString()
        {
            return PelbeRex.Process.VersionUtils.GetAbbreviatedSystemVersionString();
        }

        // The license decides whether several model runs may go on at once; without that right a
        // run may start only while no other model run holds the run lock.
        internal static bool CanDoMultipleModelRuns()
        {
            // A license that allows several runs settles the answer without touching the lock.
            if (PelbeRex.Process.Auth.AuthState.GetLicenseAllowMultipleModelRuns())
            {
                return true;
            }

            try
            {
                // Takes the run lock and releases it at once, only to learn whether it could be
                // taken.
                using (new PelbeRex.Process.ModelRunLocker(false))
                {
                }

                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        /// <summary>
        /// The pipe between a parent and one child process is named from both process ids, so each
        /// child connects to its own pipe.
        /// </summary>
        internal static string GetChildProcessPipeName(int parentProcessId, int childProcessId)
        {
            // For example parent 100 and child 200 give <CHILD_PROCESS_PIPE_NAME>-100-200.
            return string.Format(CultureInfo.InvariantCulture, "{0}-{1}-{2}",
                CoreConstants.CHILD_PROCESS_PIPE_NAME, parentProcessId, childProcessId);
        }

        internal static string EncryptChildProcessPipeContents(string contents)
        {
            // Both ends use the same key constant, so DecryptChildProcessPipeContents reverses
            // this.
            return PelbeRex.Process.Crypto.Encrypt(contents, CoreConstants.CHILD_PROCESS_CRYPTO_KEY);
        }

        internal static string DecryptChildProcessPipeContents(string contents)
        {
            return PelbeRex.Process.Crypto.Decrypt(contents, CoreConstants.CHILD_PROCESS_CRYPTO_KEY);
        }

        // For a line such as "ssim-task-status=Loading" the text after the first '=' is returned.
        internal static string GetSSIMStatus(string line)
        {
            int i = line.IndexOf('=');

            if (i < 0)
            {
                // A line without '=' gives an empty string.
                return string.Empty;
            }

            // Only the first '=' splits, so "a=b=c" gives "b=c", trimmed of spaces.
            return line.Substring(i + 1).Trim();
        }

        internal static int GetSSIMStatusInt(string line)
        {
            // Throws FormatException when the status text is not an integer, including the empty
            // text from a line without '='; "x=42" gives 42.
            return int.Parse(GetSSIMStatus(line), NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Infers the program from the script named first in the arguments: .R runs under
        /// Rscript, .py under python and .jl under julia. Null when the extension is not known.
        /// </summary>
        internal static string GetKnownExecutableNameFromExtension(string programArguments)
        {
            string args = programArguments.Trim();
            string script;

            // A quoted first argument may hold spaces; for "C:\my scripts\run.py" -x the script is
            // C:\my scripts\run.py and the answer is python.
            if (args.StartsWith("\"", StringComparison.Ordinal))
            {
                int end = args.IndexOf('"', 1);
                // With no closing quote the rest of the text is taken as the script name.
                script = (end > 0) ? args.Substring(1, end - 1) : args.Substring(1);
            }
            else
            {
                int end = args.IndexOf(' ');
                // Unquoted, the script ends at the first space, so run.R --vanilla gives run.R.
                script = (end > 0) ? args.Substring(0, end) : args;
            }

            // Upper-casing makes the match ignore case, so .r and .Py are recognized too.
            string ext = System.IO.Path.GetExtension(script).ToUpperInvariant();

            if (ext == ".R")
            {
                return "Rscript";
            }

            if (ext == ".PY")
            {
                return "python";
            }

            if (ext == ".JL")
            {
                return "julia";
            }

            return null;
        }

        /// <summary>
        /// True when long paths are off (or unknown) on Windows and the failure is one that a path
        /// over the old length limit gives. Elsewhere there is no such limit.
        /// </summary>
        internal static bool IsLikelyLongPathFailure(Exception e, Session session)
        {
            // Off Windows, or under Mono, the answer is false.
            if (IsRunningOnMono || !RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return false;
            }

            // Only a definite Yes rules a long path out; any other status goes on to the checks.
            if (session.LongPathsEnabled == LongPathsEnabledStatus.Yes)
            {
                return false;
            }

            // Walks the whole inner-exception chain, so a wrapped path error still counts.
            for (Exception ex = e; ex != null; ex = ex.InnerException)
            {
                if (ex is System.IO.PathTooLongException ||
                    ex is System.IO.DirectoryNotFoundException ||
                    ex is System.IO.FileNotFoundException)
                {
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region Files and Folders

        internal static void CreateDirectoryIfRequired(string folderName, bool create)
        {
            // With create false nothing happens, so callers can pass their own create flag
            // straight through.
            if (create && !System.IO.Directory.Exists(folderName))
            {
                System.IO.Directory.CreateDirectory(folderName);
            }
        }

        internal static void DeleteDirectoryIfExists(string folderName)
        {
            if (System.IO.Directory.Exists(folderName))
            {
                // Recursive, so every file and sub-folder goes too.
                System.IO.Directory.Delete(folderName, true);
            }
        }

        // A folder holding no files and no sub-folders is removed; anything else is left.
        internal static void DeleteDirectoryIfEmpty(string folderName)
        {
            if (System.IO.Directory.Exists(folderName) &&
                !System.IO.Directory.EnumerateFileSystemEntries(folderName).Any())
            {
                // Non-recursive delete; the check above ensures the folder is empty.
                System.IO.Directory.Delete(folderName, false);
            }
        }

        internal static void TryDeleteDirectory(string folderName)
        {
            try
            {
                // Null or empty names are skipped and every error is swallowed.
                if (!string.IsNullOrEmpty(folderName))
                {
                    DeleteDirectoryIfExists(folderName);
                }
            }
            catch { }
        }

        internal static void TryDeleteFile(string fileName)
        {
            try
            {
                // Errors are swallowed, so a file that cannot be deleted simply stays.
                if (System.IO.File.Exists(fileName))
                {
                    System.IO.File.Delete(fileName);
                }
            }
            catch { }
        }

        // Copies every file and sub-folder, replacing files of the same name in the target.
        internal static void CopyDirectory(string sourceFolder, string targetFolder)
        {
            // The target is made when missing; top-level files are copied first, then each
            // sub-folder in turn.
            CreateDirectoryIfRequired(targetFolder, true);

            foreach (string file in System.IO.Directory.GetFiles(sourceFolder))
            {
                System.IO.File.Copy(file, System.IO.Path.Combine(targetFolder, System.IO.Path.GetFileName(file)), true);
            }

            foreach (string folder in System.IO.Directory.GetDirectories(sourceFolder))
            {
                CopyDirectory(folder, System.IO.Path.Combine(targetFolder, System.IO.Path.GetFileName(folder)));
            }
        }

        private static string NormalizePath(string path)
        {
            // Resolves relative parts and trims trailing separators, so C:\a\ and C:\a compare
            // equal.
            return System.IO.Path.GetFullPath(path).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
        }

        // Windows paths compare without regard to case; Linux paths are case sensitive.
        private static StringComparison PathComparison
        {
            get
            {
                return RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            }
        }

        internal static bool PathsIdentical(string path1, string path2)
        {
            return string.Equals(NormalizePath(path1), NormalizePath(path2), PathComparison);
        }

        // True when child lies below parent, at any depth; a folder does not contain itself.
        internal static bool ParentDirectoryContainsChild(string parent, string child)
        {
            // The separator after the parent keeps C:\ab from counting as inside C:\a; a child
            // equal to the parent lacks that separator and gives false.
            string p = NormalizePath(parent) + System.IO.Path.DirectorySeparatorChar;
            string c = NormalizePath(child);

            return c.StartsWith(p, PathComparison);
        }

        internal static bool FileHasExtension(string fileName, string extension)
        {
            // GetExtension includes the dot, so extension must be given as ".csv"; case is
            // ignored.
            return string.Equals(System.IO.Path.GetExtension(fileName), extension, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns the first free name in the folder made from the file's name and a number; for
        /// example "a.ssim" gives "a-1.ssim" when "a.ssim" exists, then "a-2.ssim".
        /// </summary>
        internal static string GetNextFileName(string fileName, string folderName)
        {
            string baseName = System.IO.Path.GetFileNameWithoutExtension(fileName);
            string ext = System.IO.Path.GetExtension(fileName);
            string candidate = System.IO.Path.Combine(folderName, System.IO.Path.GetFileName(fileName));
            int n = 1;

            // Folders count as taken too; the plain name is tried first, then -1, -2 and so on
            // until one is free.
            while (System.IO.File.Exists(candidate) || System.IO.Directory.Exists(candidate))
            {
                candidate = System.IO.Path.Combine(folderName, string.Format(CultureInfo.InvariantCulture, "{0}-{1}{2}", baseName, n, ext));
                n++;
            }

            return candidate;
        }

        internal static string CheckFileNameCollision(string fileName)
        {
            // Uses the file's own folder, so C:\x\a.ssim gives C:\x\a-1.ssim when the first is
            // taken.
            return GetNextFileName(fileName, System.IO.Path.GetDirectoryName(fileName));
        }

        // For example "C:\lib\data\a.tif" relative to "C:\lib" gives "data\a.tif".
        internal static string CreateRelativePath(string fileName, string folderName)
        {
            // The trailing separator makes the Uri treat the folder as a folder; without it the
            // last folder name would be dropped from the base and appear in the result.
            Uri folderUri = new Uri(NormalizePath(folderName) + System.IO.Path.DirectorySeparatorChar);
            Uri fileUri = new Uri(System.IO.Path.GetFullPath(fileName));

            // Uri escapes characters such as spaces as %20; unescaping turns them back.
            string relative = Uri.UnescapeDataString(folderUri.MakeRelativeUri(fileUri).ToString());
            // Uri results use '/', swapped here for the platform separator.
            return relative.Replace('/', System.IO.Path.DirectorySeparatorChar);
        }

        internal static string CreateFileSHA1Hash(string fileName)
        {
            using (System.IO.FileStream fs = System.IO.File.OpenRead(fileName))
            {
                using (System.Security.Cryptography.SHA1 sha = System.Security.Cryptography.SHA1.Create())
                {
                    // BitConverter gives uppercase hex pairs joined by '-'; removing the dashes
                    // leaves 40 hex characters.
                    return BitConverter.ToString(sha.ComputeHash(fs)).Replace("-", string.Empty);
                }
            }
        }

        /// <summary>
        /// A folder may be published to when it does not exist, is empty, or holds an earlier
        /// publish (its index.html, library.json or a publish marker).
        /// </summary>
        internal static bool CanPublishToFolder(string folderName)
        {
            if (!System.IO.Directory.Exists(folderName))
            {
                return true;
            }

            if (!System.IO.Directory.EnumerateFileSystemEntries(folderName).Any())
            {
                return true;
            }

            // Any other non-empty folder counts as an earlier publish only when library.json sits
            // at its top level.
            return System.IO.File.Exists(System.IO.Path.Combine(folderName, "library.json"));
        }

        /// <summary>
        /// A library may only be created or copied to a name that has no library file and no data
        /// folders (.data, .extdata, .temp) left from an earlier library; backup and publish folders
        /// may stay, as Library.Delete leaves them.
        /// </summary>
        internal static void ValidateTargetLibraryClean(string libraryFileName)
        {
            if (System.IO.File.Exists(libraryFileName))
            {
                ThrowArgumentException("The library already exists: {0}", libraryFileName);
            }

            foreach (string ext in new string[] { CoreConstants.DATA_FOLDER_EXTENSION, CoreConstants.EXTDATA_FOLDER_EXTENSION, CoreConstants.TEMP_FOLDER_EXTENSION })
            {
                string folder = libraryFileName + ext;

                // A data folder that exists but is empty is accepted.
                if (System.IO.Directory.Exists(folder) && System.IO.Directory.EnumerateFileSystemEntries(folder).Any())
                {
                    ThrowArgumentException("The library folder already exists and is not empty: {0}", folder);
                }
            }
        }

        #endregion
    

        #region External Data References

        // The reference file of a data sheet lies in the sheet's data folder: <sheet name>.ref
        internal static string CreateExternalDataReferenceFileName(DataSheet dataSheet, bool create)
        {
            // GetFolderName may create the data folder when create is true.
            string folder = dataSheet.Library.GetFolderName(LibraryFolderType.Data, dataSheet, create);
            return System.IO.Path.Combine(folder, dataSheet.Name + CoreConstants.REF_FILE_EXTENSION);
        }

        // The reference that stands in for a file is the file name with ".ref" added.
        internal static string CreateExternalDataReferenceFileName(string fileName)
        {
            return fileName + CoreConstants.REF_FILE_EXTENSION;
        }

        internal static bool DataSheetHasExternalDataReference(DataSheet dataSheet)
        {
            // Library and project sheets have no scenario folder to hold a reference.
            if (dataSheet.DataScope != DataScope.Scenario || dataSheet.Scenario == null)
            {
                return false;
            }

            return System.IO.File.Exists(CreateExternalDataReferenceFileName(dataSheet, false));
        }

        // The externalized data of a sheet: a zip in the scenario's external data folder holding
        // <sheet name>.pq
        private static string GetExtDataZipFileName(DataSheet dataSheet, bool create)
        {
            // The folder belongs to the sheet's scenario, so dataSheet.Scenario must be set.
            string folder = dataSheet.Library.GetFolderName(LibraryFolderType.ExtData, dataSheet.Scenario, create);
            return System.IO.Path.Combine(folder, dataSheet.Name + ".zip");
        }

        internal static string StringFromExtRefType(ExternalReferenceType refType)
        {
            switch (refType)
            {
                case ExternalReferenceType.File: return CoreConstants.EXT_REF_TYPE_FILE;
                case ExternalReferenceType.Folder: return CoreConstants.EXT_REF_TYPE_FOLDER;
                case ExternalReferenceType.Url: return CoreConstants.EXT_REF_TYPE_URL;
                case ExternalReferenceType.ExtData: return CoreConstants.EXT_REF_TYPE_EXTDATA;
                case ExternalReferenceType.Library: return CoreConstants.EXT_REF_TYPE_LIBRARY;
            }

            // Any other value, such as NotSet, throws.
            ThrowArgumentException("The reference type is not valid: {0}", refType);
            return null;
        }

        // Text that names no type gives NotSet; the match ignores case.
        internal static ExternalReferenceType ExtRefTypeFromString(string value)
        {
            foreach (ExternalReferenceType t in new ExternalReferenceType[] {
                ExternalReferenceType.File, ExternalReferenceType.Folder, ExternalReferenceType.Url,
                ExternalReferenceType.ExtData, ExternalReferenceType.Library })
            {
                // Matching goes through StringFromExtRefType, so both directions use the same
                // constants.
                if (string.Equals(StringFromExtRefType(t), value, StringComparison.OrdinalIgnoreCase))
                {
                    return t;
                }
            }

            return ExternalReferenceType.NotSet;
        }

        internal static string GetExternalDataDisplayPath(DataSheet dataSheet)
        {
            ExternalRef r = ExternalRef.Load(CreateExternalDataReferenceFileName(dataSheet, false));

            if (r.RefType == ExternalReferenceType.ExtData)
            {
                // For ExtData the reference path is not shown; the zip's location is shown
                // instead.
                return GetExtDataZipFileName(dataSheet, false);
            }

            if (r.RefType == ExternalReferenceType.Library)
            {
                // For example a reference to other.ssim, scenario 5, shows "other.ssim (Scenario
                // 5)".
                return string.Format(CultureInfo.InvariantCulture, "{0} (Scenario {1})", r.RefPath, r.RefArg);
            }

            return r.RefPath;
        }

        /// <summary>
        /// The file itself when it exists; else, for a file whose reference stands beside it
        /// (file.ext.ref), the referenced path, read relative to the library's data folder; else
        /// null, as the file cannot be found.
        /// </summary>
        internal static string GetFileCheckExternalDataReference(string fileName, Library library)
        {
            if (System.IO.File.Exists(fileName))
            {
                return fileName;
            }

            string refFileName = CreateExternalDataReferenceFileName(fileName);

            if (!System.IO.File.Exists(refFileName))
            {
                return null;
            }

            ExternalRef r = ExternalRef.Load(refFileName);

            if (System.IO.Path.IsPathRooted(r.RefPath))
            {
                // A rooted path is returned without checking that it exists.
                return r.RefPath;
            }

            // A relative path is read against the library's data folder.
            return System.IO.Path.Combine(library.GetFolderName(LibraryFolderType.Data), r.RefPath);
        }

        /// <summary>
        /// A library reference must name a scenario (by id) of another library that holds the
        /// same data sheet.
        /// </summary>
        internal static void ValidateExternalReferenceLibrary(DataSheet dataSheet, string libraryFileName, string scenarioIdArg)
        {
            int scenarioId;

            // A null or non-integer id throws; the return after the call is never reached.
            if (scenarioIdArg == null || !int.TryParse(scenarioIdArg, NumberStyles.Integer, CultureInfo.InvariantCulture, out scenarioId))
            {
                ThrowArgumentException("A library reference needs the scenario id of the referenced library: {0}", scenarioIdArg);
                return;
            }

            // The library's connection string is compared as a path, so a trailing separator, or a
            // case difference on Windows, still counts as the same library.
            if (PathsIdentical(dataSheet.Library.Connection.ConnectionString, libraryFileName))
            {
                ThrowArgumentException("A library reference cannot point to the library itself: {0}", libraryFileName);
            }

            // The other library is opened read-only for the check.
            DataStoreConnection dsc = new DataStoreConnection("SQLite", libraryFileName, "Read Only=True;Default Timeout=30;");

            using (DataStore store = Session.CreateDataStore(dsc))
            {
                // The opened library serves only to look up the scenario and its sheet; the store
                // is disposed at the end of the block.
                Library lib = Library.Open(dsc, store, dataSheet.Session);

                if (!lib.Scenarios.Contains(scenarioId))
                {
                    ThrowArgumentException("The referenced library has no scenario with the Id: {0}", scenarioId);
                }

                if (lib.Scenarios[scenarioId].GetDataSheet(dataSheet.Name) == null)
                {
                    ThrowArgumentException("The referenced scenario has no data sheet named: {0}", dataSheet.Name);
                }
            }
        }

        /// <summary>
        /// Deletes the sheet's reference file and, for an ExtData reference, the data it owns.
        /// </summary>
        internal static void ClearExternalDataReference(DataSheet dataSheet)
        {
            string refFileName = CreateExternalDataReferenceFileName(dataSheet, false);

            if (!System.IO.File.Exists(refFileName))
            {
                return;
            }

            ExternalRef r = ExternalRef.Load(refFileName);

            // Only ExtData references own a zip; a Library reference points at another library,
            // which is left as it is.
            if (r.RefType == ExternalReferenceType.ExtData)
            {
                // The zip is removed quietly, so a failure leaves it, while failing to delete the
                // reference file below throws.
                TryDeleteFile(GetExtDataZipFileName(dataSheet, false));
            }

            System.IO.File.Delete(refFileName);
        }

        /// <summary>
        /// Writes the rows held by the referenced data into the target sheet's table: the CSV or
        /// parquet file of an ExtData reference, or the same sheet of the referenced library's
        /// scenario.
        /// </summary>
        internal static void ImportDataFromExternalRef(DataSheet fromDataSheet, DataSheet toDataSheet)
        {
            ExternalRef r = ExternalRef.Load(CreateExternalDataReferenceFileName(fromDataSheet, false));

            if (r.RefType == ExternalReferenceType.ExtData)
            {
                // The work folder is ExtData inside the target sheet's temporary folder, which
                // GetFolderName is asked to create.
                string pqFolder = System.IO.Path.Combine(
                    toDataSheet.Library.GetFolderName(LibraryFolderType.Temporary, toDataSheet, true), "ExtData");

                CreateDirectoryIfRequired(pqFolder, true);
                // Files present before the import are recorded so the finally block removes only
                // what this import extracted.
                HashSet<string> snapshot = SnapshotFolderFiles(pqFolder);

                try
                {
                    string zipFileName = GetExtDataZipFileName(fromDataSheet, false);
                    bool isCsv = false;

                    // A zip written by ExternalizeDataSheet holds <sheet name>.csv; other ExtData
                    // zips hold parquet files.
                    if (System.IO.File.Exists(zipFileName))
                    {
                        using (System.IO.Compression.ZipArchive arc = System.IO.Compression.ZipFile.OpenRead(zipFileName))
                        {
                            // The format is chosen by whether the zip has an entry named <target
                            // sheet name>.csv; otherwise the zip is read as a parquet package.
                            isCsv = arc.GetEntry(toDataSheet.Name + ".csv") != null;
                        }
                    }

                    if (isCsv)
                    {
                        string csvFileName = System.IO.Path.Combine(pqFolder, toDataSheet.Name + ".csv");

                        using (System.IO.Compression.ZipArchive arc = System.IO.Compression.ZipFile.OpenRead(zipFileName))
                        {
                            // Overwrite is on, so a leftover file of the same name is replaced.
                            System.IO.Compression.ZipFileExtensions.ExtractToFile(arc.GetEntry(toDataSheet.Name + ".csv"), csvFileName, true);
                        }

                        // CSV values arrive as strings or DBNull and go into the insert parameters
                        // as they are.
                        InsertRowsIntoDataSheet(DataSheetReadFromCsvFile(csvFileName), toDataSheet);
                    }
                    else
                    {
                        // The zip's file name is passed as the label for error messages; a missing
                        // zip makes this call throw DataException.
                        UncompressParquetPackage(fromDataSheet, toDataSheet, System.IO.Path.GetFileName(zipFileName), pqFolder);
                    }
                }
                finally
                {
                    // Runs on success and failure; it removes extracted files but leaves any
                    // folders the zip created.
                    DeleteFilesAddedSince(pqFolder, snapshot);
                }
            }
            else if (r.RefType == ExternalReferenceType.Library)
            {
                // The other library is opened read-only from the reference path.
                DataStoreConnection dsc = new DataStoreConnection("SQLite", r.RefPath, "Read Only=True;Default Timeout=30;");

                using (DataStore store = Session.CreateDataStore(dsc))
                {
                    Library lib = Library.Open(dsc, store, fromDataSheet.Session);
                    // RefArg holds the scenario id as invariant text, as
                    // ValidateExternalReferenceLibrary requires.
                    DataSheet source = lib.Scenarios[Convert.ToInt32(r.RefArg, CultureInfo.InvariantCulture)].GetDataSheet(fromDataSheet.Name);

                    // Rows are read through the other library's store and written through a store
                    // of the target library.
                    InsertRowsIntoDataSheet(source.GetData(store), toDataSheet);
                }
            }
            else if (r.RefType == ExternalReferenceType.Url)
            {
                ThrowExtDataResolverTypeNotSupported(fromDataSheet.Name);
            }
            else
            {
                ThrowExternalDataException("The external reference type is not valid for a data sheet: {0}", fromDataSheet.Name);
            }
        }

        // Inserts the rows (all but deleted ones) into the sheet's table; keys are given anew.
        private static void InsertRowsIntoDataSheet(DataTable rows, DataSheet toDataSheet)
        {
            using (PelbeRexTransactionScope scope = Session.CreateTransactionScope())
            {
                using (DataStore store = toDataSheet.Library.CreateDataStore())
                {
                    using (DbCommand cmd = store.CreateInsertCommand(toDataSheet))
                    {
                        cmd.CommandType = CommandType.Text;
                        cmd.Connection = store.DatabaseConnection;
                        // Null when the sheet has no key; then no parameter is treated as the key.
                        string pk = toDataSheet.PrimaryKeyColumn?.Name;

                        foreach (DataRow row in rows.Rows)
                        {
                            if (row.RowState == DataRowState.Deleted)
                            {
                                continue;
                            }

                            foreach (DbParameter p in cmd.Parameters)
                            {
                                // Parameters without a source column keep the value the command
                                // gave them.
                                if (p.SourceColumn == null)
                                {
                                    continue;
                                }

                                // The key gets DBNull so each row is given a new one; a column the
                                // source table lacks also gets DBNull.
                                if (p.SourceColumn == pk || !rows.Columns.Contains(p.SourceColumn))
                                {
                                    p.Value = DBNull.Value;
                                }
                                else
                                {
                                    // Values are copied without conversion.
                                    p.Value = row[p.SourceColumn];
                                }
                            }

                            cmd.ExecuteNonQuery();
                        }
                    }
                }

                // Reached only after every row is inserted.
                scope.Complete();
            }
        }

        /// <summary>
        /// Moves the sheet's rows out of the library: they are written as <sheet name>.csv to a zip
        /// in the scenario's external data folder, an ExtData reference is written, and the rows
        /// are deleted from the library.
        /// </summary>
        internal static void ExternalizeDataSheet(DataSheet dataSheet)
        {
            // Creates the scenario's external data folder when missing.
            string zipFileName = GetExtDataZipFileName(dataSheet, true);
            string tempFolder = System.IO.Path.Combine(
                dataSheet.Library.GetFolderName(LibraryFolderType.Temporary, dataSheet, true), "ExtData");
            string csvFileName = System.IO.Path.Combine(tempFolder, dataSheet.Name + ".csv");

            CreateDirectoryIfRequired(tempFolder, true);

            try
            {
                using (DataStore store = dataSheet.Library.CreateDataStore())
                {
                    // Rows are read fresh from the store, not from the sheet's cached table.
                    DataSheetWriteToCsvFile(dataSheet, store.CreateDataTable(dataSheet), csvFileName);
                }

                // Any earlier zip is removed first, since opening in Create mode fails when the
                // file already exists.
                TryDeleteFile(zipFileName);

                using (System.IO.Compression.ZipArchive arc = System.IO.Compression.ZipFile.Open(zipFileName, System.IO.Compression.ZipArchiveMode.Create))
                {
                    // The entry name <sheet name>.csv is what ImportDataFromExternalRef looks for
                    // to choose the CSV path.
                    System.IO.Compression.ZipFileExtensions.CreateEntryFromFile(arc, csvFileName, dataSheet.Name + ".csv");
                }

                // The reference records the ExtData type with a placeholder path, as the zip's
                // place follows from the sheet itself.
                ExternalRef.Create(CreateExternalDataReferenceFileName(dataSheet, true),
                    ExternalReferenceType.ExtData, CoreConstants.EXTDATA_REFPATH_PLACEHOLDER, null);

                // Rows are purged only after the zip and the reference exist; an error before this
                // point leaves the rows in the library.
                using (PelbeRexTransactionScope scope = Session.CreateTransactionScope())
                {
                    using (DataStore store = dataSheet.Library.CreateDataStore())
                    {
                        store.PurgeData(dataSheet);
                    }

                    scope.Complete();
                }

                // Drops the sheet's cached data so the next read reflects the purge.
                dataSheet.PRIVATE_ResetData();
            }
            finally
            {
                // The temporary CSV is always removed; the zip holds the copy.
                TryDeleteFile(csvFileName);
            }
        }

        /// <summary>
        /// Brings referenced rows back into the library and removes the reference.
        /// </summary>
        internal static void LocalizeDataSheet(DataSheet dataSheet)
        {
            // Rows are purged first so the import does not add to rows already there.
            using (PelbeRexTransactionScope scope = Session.CreateTransactionScope())
            {
                using (DataStore store = dataSheet.Library.CreateDataStore())
                {
                    store.PurgeData(dataSheet);
                }

                scope.Complete();
            }

            // The sheet is both source and target: the reference is read from it and the rows
            // written into it.
            ImportDataFromExternalRef(dataSheet, dataSheet);
            // Cleared only after the import succeeds; a failed import leaves the reference and the
            // zip in place.
            ClearExternalDataReference(dataSheet);
            // Drops the cached data so the next read shows the imported rows.
            dataSheet.PRIVATE_ResetData();
        }

        // Writes the sheet's rows (less the key, which is given anew on import) as CSV with a header
        // of column names; values are written raw, in the invariant culture.
        private static void DataSheetWriteToCsvFile(DataSheet dataSheet, DataTable data, string toCsvFile)
        {
            // Columns are taken in sheet order, without the key and any column the table lacks;
            // the header and every row use this same list.
            List<string> columns = new List<string>();

            foreach (DataSheetColumn c in dataSheet.Columns)
            {
                if (!c.IsPrimaryKey && data.Columns.Contains(c.Name))
                {
                    columns.Add(c.Name);
                }
            }

            // Written by the default StreamWriter, with a newline after every line including the
            // last.
            using (System.IO.StreamWriter writer = new System.IO.StreamWriter(toCsvFile))
            {
                writer.WriteLine(string.Join(",", columns.Select(c => CSVFormatString(c))));

                foreach (DataRow row in data.Rows)
                {
                    if (row.RowState != DataRowState.Deleted)
                    {
                        // DBNull becomes null and then an empty field, so an empty string and a
                        // null both write as empty and both read back as DBNull.
                        writer.WriteLine(string.Join(",", columns.Select(c => CSVFormatString(GetDataStr(row[c])))));
                    }
                }
            }
        }

        // Reads a file written by DataSheetWriteToCsvFile; empty fields read as null.
        private static DataTable DataSheetReadFromCsvFile(string fromCsvFile)
        {
            // Every column is typed string; values are converted when they are inserted.
            DataTable table = new DataTable() { Locale = CultureInfo.InvariantCulture };

            using (TextFieldParser parser = new TextFieldParser(fromCsvFile))
            {
                string[] headers = parser.ReadFields();

                if (headers == null)
                {
                    // An empty file gives a table with no columns and no rows.
                    return table;
                }

                foreach (string h in headers)
                {
                    table.Columns.Add(h, typeof(string));
                }

                string[] values;

                while ((values = parser.ReadFields()) != null)
                {
                    DataRow row = table.NewRow();

                    // Fields beyond the header are dropped; missing trailing fields leave those
                    // cells DBNull.
                    for (int i = 0; i < headers.Length && i < values.Length; i++)
                    {
                        // An empty field reads as DBNull, never as an empty string.
                        row[i] = (values[i].Length == 0) ? (object)DBNull.Value : values[i];
                    }

                    table.Rows.Add(row);
                }
            }

            return table;
        }

        #endregion

        #region Data Sheets

        internal static bool DataSheetIsMonitored(string dataSheetName, DataSheetMonitorCollection monitors)
        {
            foreach (DataSheetMonitor m in monitors)
            {
                // Monitors without a sheet are skipped; names compare without case.
                if (m.DataSheet != null && string.Equals(m.DataSheet.Name, dataSheetName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        // The display name source is looked for among the project's sheets, then the library's.
        internal static DataSheet GetDisplayNameSourceDataSheet(DataSheetColumnMetaData metaData, Project project)
        {
            DataSheet ds = null;

            // With no project the result is null.
            if (project != null)
            {
                ds = project.DataFeeds.GetDataSheet(metaData.DisplayNameSource);

                if (ds == null)
                {
                    ds = project.Library.DataFeeds.GetDataSheet(metaData.DisplayNameSource);
                }
            }

            return ds;
        }

        // User distribution types: those not marked internal.
        internal static string CreateUserDistributionTypeFilter(Project project)
        {
            // Row filter text keeping rows whose IsInternal is null or 0.
            return "(IsInternal IS NULL) OR (IsInternal = 0)";
        }

        // Known distribution types: every type with a name, the internal ones included.
        internal static string CreateKnownDistributionTypeFilter(Project project)
        {
            // Row filter text keeping every row with a non-null Name.
            return "(Name IS NOT NULL)";
        }

        // User stage names: those not made automatically for a transformer.
        internal static string CreateUserStageNameFilter(Project project)
        {
            // Row filter text keeping rows whose IsAuto is null or 0.
            return "(IsAuto IS NULL) OR (IsAuto = 0)";
        }

        /// <summary>
        /// The .NET format string for a chart number style; for example Number with 2 decimals and
        /// thousands separators gives "N2".
        /// </summary>
        internal static string GetDotNetNumberFormat(ChartNumberStyle style, int decimalPlaces, bool thousandsSeparator)
        {
            // Decimals are appended as digits: Currency with 2 gives C2, Scientific with 3 gives
            // E3; currency ignores the separator flag.
            string d = decimalPlaces.ToString(CultureInfo.InvariantCulture);

            switch (style)
            {
                case ChartNumberStyle.Currency: return "C" + d;
                case ChartNumberStyle.Scientific: return "E" + d;
                // The date styles ignore both the decimals and the separator flag.
                case ChartNumberStyle.DateTime_yyyy_MM_dd: return "yyyy-MM-dd";
                case ChartNumberStyle.DateTime_yyyy_MMM: return "yyyy-MMM";
                case ChartNumberStyle.DateTime_MMM_dd: return "MMM-dd";
            }

            // Any other style is a plain number, N with separators and F without, so 0 decimals
            // without separators gives F0.
            return (thousandsSeparator ? "N" : "F") + d;
        }

        // A table with the sheet's columns holding copies of the rows.
        internal static DataTable CreateDataTableFromRowCollection(IEnumerable<DataRow> rows, DataSheet dataSheet)
        {
            // Clone copies the columns and constraints of the sheet's table but no rows.
            DataTable table = dataSheet.GetData().Clone();

            foreach (DataRow row in rows)
            {
                // ImportRow copies each row's values and row state into the new table.
                table.ImportRow(row);
            }

            return table;
        }

        internal static List<DataRow> GetAllRows(DataSheet dataSheet)
        {
            // Live rows of the sheet's table in table order; deleted rows are left out.
            List<DataRow> rows = new List<DataRow>();

            foreach (DataRow row in dataSheet.GetData().Rows)
            {
                if (row.RowState != DataRowState.Deleted)
                {
                    rows.Add(row);
                }
            }

            return rows;
        }

        // The rows whose primary key is one of the ids.
        internal static List<DataRow> GetMatchingRows(DataSheet dataSheet, IEnumerable<int> ids)
        {
            // The ids become a set, so repeats do not matter; rows with a null key never match.
            HashSet<int> idSet = new HashSet<int>(ids);
            string pk = dataSheet.PrimaryKeyColumn.Name;

            return GetAllRows(dataSheet)
                .Where(r => r[pk] != DBNull.Value && idSet.Contains(Convert.ToInt32(r[pk], CultureInfo.InvariantCulture)))
                .ToList();
        }

        /// <summary>
        /// Builds a JSON-ready copy of the sheet: its names, package, project and scenario ids, a
        /// description of each column and one dictionary of invariant-culture strings per live row.
        /// </summary>
        internal static JsonDataSheet CreateJsonDataSheetFromDataSheet(DataSheet dataSheet, DataTable table, int? projectId, int? scenarioId)
        {
            JsonDataSheet json = new JsonDataSheet();

            json.Name = dataSheet.Name;
            json.DisplayName = dataSheet.DisplayName;
            // Null when the feed's meta data has no package.
            json.PackageName = dataSheet.DataFeed.MetaData.Package?.Name;
            json.ProjectId = projectId;
            json.ScenarioId = scenarioId;
            json.IsSingleRow = dataSheet.IsSingleRow;

            foreach (DataSheetColumn c in dataSheet.Columns)
            {
                json.Columns.Add(new JsonDataSheetColumn()
                {
                    Name = c.Name,
                    DisplayName = c.DisplayName,
                    DataType = c.DataType?.Name,
                    IsExternalFile = c.IsExternalFile,
                    IsRaster = c.MetaData.Properties != null && c.MetaData.Properties.GetBooleanProperty("isRaster"),
                    ValidationType = c.ValidationType.ToString(),
                    ValidationCondition = c.ValidationCondition.ToString(),
                    Formula1 = c.Formula1,
                    Formula2 = c.Formula2,
                    IsVisible = c.IsVisible,
                    IsOptional = c.IsOptional,
                    IsPrimaryKey = c.IsPrimaryKey
                });
            }

            foreach (DataRow row in table.Rows)
            {
                // Deleted rows are not exported.
                if (row.RowState == DataRowState.Deleted)
                {
                    continue;
                }

                // A null value is left out of the row, so an import keeps the column default.
                Dictionary<string, string> values = new Dictionary<string, string>();

                foreach (DataSheetColumn c in dataSheet.Columns)
                {
                    if (table.Columns.Contains(c.Name) && row[c.Name] != DBNull.Value)
                    {
                        values.Add(c.Name, Convert.ToString(row[c.Name], CultureInfo.InvariantCulture));
                    }
                }

                json.Data.Add(values);
            }

            return json;
        }

        internal static void WriteIndividualDataSheetJson(JsonDataSheet jsonDataSheet, System.IO.TextWriter writer, bool pretty)
        {
            // The whole sheet is serialized to one string with System.Text.Json, indented when
            // pretty, and written at once.
            System.Text.Json.JsonSerializerOptions options = new System.Text.Json.JsonSerializerOptions() { WriteIndented = pretty };
            writer.Write(System.Text.Json.JsonSerializer.Serialize(jsonDataSheet, options));
        }

        /// <summary>
        /// Imports each CSV or JSON file named after a data sheet of the feeds (library or
        /// scenario scope). With ignoreErrors a file that fails is reported and skipped.
        /// </summary>
        internal static DataSheetCollection BulkImportNonProjectScopedSheets(DataFeedCollection dataFeeds, IEnumerable<string> fileNames,
            DataProvider csvDataProvider, DataProvider jsonDataProvider, DataTransferMethod transferMethod, bool ignoreErrors)
        {
            // Imports library and scenario sheets only; files naming project sheets are skipped.
            return BulkImportSheets(dataFeeds, false, fileNames, csvDataProvider, jsonDataProvider, transferMethod, ignoreErrors);
        }

        internal static DataSheetCollection BulkImportProjectScopedSheets(Project project, IEnumerable<string> fileNames,
            DataProvider csvDataProvider, DataProvider jsonDataProvider, DataTransferMethod transferMethod, bool ignoreErrors)
        {
            // Imports only the project-scoped sheets of the project's feeds.
            return BulkImportSheets(project.DataFeeds, true, fileNames, csvDataProvider, jsonDataProvider, transferMethod, ignoreErrors);
        }

        private static DataSheetCollection BulkImportSheets(DataFeedCollection dataFeeds, bool projectScope, IEnumerable<string> fileNames,
            DataProvider csvDataProvider, DataProvider jsonDataProvider, DataTransferMethod transferMethod, bool ignoreErrors)
        {
            // Each .csv or .json file is matched by its name without extension to a sheet of the
            // feeds, imported with the matching provider and added here; other extensions, unknown
            // names, sheets already imported and sheets of the other scope are skipped.
            DataSheetCollection imported = new DataSheetCollection();

            foreach (string fileName in fileNames)
            {
                DataProvider provider;

                if (FileHasExtension(fileName, ".csv"))
                {
                    provider = csvDataProvider;
                }
                else if (FileHasExtension(fileName, ".json"))
                {
                    provider = jsonDataProvider;
                }
                else
                {
                    continue;
                }

                // For example core_Terminology.csv targets the core_Terminology sheet.
                DataSheet ds = dataFeeds.GetDataSheet(System.IO.Path.GetFileNameWithoutExtension(fileName));

                // With a.csv and a.json both given, only the first listed is imported; a file that
                // failed leaves the sheet free for a later file.
                if (ds == null || imported.Contains(ds.Name) || ((ds.DataScope == DataScope.Project) != projectScope))
                {
                    continue;
                }

                // Single-row and project sheets are always replaced.
                DataTransferMethod method = (ds.IsSingleRow || ds.DataScope == DataScope.Project) ? DataTransferMethod.Overwrite : transferMethod;

                try
                {
                    // The provider receives Overwrite for single-row and project sheets, else the
                    // caller's method.
                    provider.Import(fileName, ds, method);
                    imported.Add(ds);
                }
                catch (Exception ex)
                {
                    if (!ignoreErrors)
                    {
                        // Without ignoreErrors the exception ends the whole import, while sheets
                        // already imported stay imported.
                        throw;
                    }

                    Console.Error.WriteLine("{0}: {1}", System.IO.Path.GetFileName(fileName), ex.Message);
                }
            }

            return imported;
        }

        #endregion
    }
}
