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


namespace PelbeRex.Core
{
    internal static partial class CoreShared
    {
        #region External Data
        private static void UncompressParquetPackage(
            DataSheet outer, DataSheet nested, string extDataHash, string pqFolder)
        {
            string zipFname = GetExtDataZipFileName(outer, false);

            if (!System.IO.File.Exists(zipFname))
            {
                ThrowDataException("The zip file was not found in the external data folder: {0}", zipFname);
            }

            using (System.IO.Compression.ZipArchive arc = System.IO.Compression.ZipFile.OpenRead(zipFname))
            {
                foreach (System.IO.Compression.ZipArchiveEntry entry in arc.Entries)
                {
                    // FullName can hold folder segments, so the destination may lie several levels
                    // below pqFolder.
                    string dest = System.IO.Path.Combine(pqFolder, entry.FullName);
                    // This check runs before anything is written for the entry. A name that
                    // resolves outside pqFolder, such as one with ".." segments, throws before any
                    // file is created.
                    ValidateExtDataEntryPath(dest, pqFolder, entry.FullName, extDataHash);

                    // An entry with an empty Name is a folder entry, for example "sub/", so only
                    // the folder is created.
                    if (string.IsNullOrEmpty(entry.Name))
                    {
                        System.IO.Directory.CreateDirectory(dest);
                    }
                    else
                    {
                        string dir = System.IO.Path.GetDirectoryName(dest);

                        // Files can appear in the archive without a preceding folder entry, so the
                        // parent folder is created on demand.
                        if (!System.IO.Directory.Exists(dir))
                        {
                            System.IO.Directory.CreateDirectory(dir);
                        }

                        // Overwrite is on, so a file left in pqFolder by an earlier extraction is
                        // replaced rather than causing an exception.
                        System.IO.Compression.ZipFileExtensions.ExtractToFile(entry, dest, true);
                    }
                }
            }

            // Only the file named after the nested sheet is read, for example "MySheet.pq". Other
            // files extracted from the same archive are neither read nor deleted here.
            string fname = System.IO.Path.Combine(pqFolder, nested.Name + ".pq");

            if (!System.IO.File.Exists(fname))
            {
                ThrowExternalDataException("No parquet file for '{0}' found in: {1}", nested.Name, extDataHash);
            }

            DataSheetReadFromParquetFile(fname, nested, extDataHash);

            // Only the parquet file that was just loaded is removed. Other extracted files stay in
            // pqFolder.
            System.IO.File.Delete(fname);
        }

        private static void DataSheetReadFromParquetFile(string fromParquetFile, DataSheet toDataSheet, string extDataHash)
        {
            // All inserts share one transaction scope, so the sheet is loaded as a whole or the
            // scope ends without completion.
            using (PelbeRexTransactionScope scope = Session.CreateTransactionScope())
            {
                using (DataStore store = toDataSheet.Library.CreateDataStore())
                {
                    using (IDbCommand oCmd = store.CreateInsertCommand(toDataSheet))
                    {
                        oCmd.CommandType = CommandType.Text;
                        oCmd.Connection = (IDbConnection)store.DatabaseConnection;

                        string skipColumnName = toDataSheet.PrimaryKeyColumn?.Name;

                        // Parquet field names are matched to parameters without regard to case.
                        // Two parameters whose source columns differ only by case would make Add
                        // throw.
                        var paramByColumn = new Dictionary<string, DbParameter>(StringComparer.OrdinalIgnoreCase);

                        foreach (DbParameter param in oCmd.Parameters)
                        {
                            // Parameters with no SourceColumn cannot be matched to a file column,
                            // so they are left out of the lookup.
                            if (param.SourceColumn != null)
                            {
                                paramByColumn.Add(param.SourceColumn, param);
                            }
                        }

                        // Every row group is read fully into memory before any insert runs. Memory
                        // use grows with the whole file, not with one row group.
                        Parquet.Schema.DataField[] dataFields = null;
                        var rowGroups = new List<Parquet.Data.DataColumn[]>();

                        // Task.Run moves the async read onto a thread-pool thread with no
                        // synchronization context. Blocking on GetResult there cannot deadlock
                        // against a caller's UI context. Exceptions from the reader are rethrown
                        // here unwrapped rather than as AggregateException.
                        System.Threading.Tasks.Task.Run(() => ReadAllAsync()).GetAwaiter().GetResult();

                        async System.Threading.Tasks.Task ReadAllAsync()
                        {
                            using (Parquet.ParquetReader reader = await Parquet.ParquetReader.CreateAsync(fromParquetFile))
                            {
                                dataFields = reader.Schema.GetDataFields();

                                for (int i = 0; i < reader.RowGroupCount; ++i)
                                {
                                    using (Parquet.ParquetRowGroupReader groupReader = reader.OpenRowGroupReader(i))
                                    {
                                        var columns = new Parquet.Data.DataColumn[dataFields.Length];

                                        for (int j = 0; j < dataFields.Length; j++)
                                        {
                                            columns[j] = await groupReader.ReadColumnAsync(dataFields[j]);
                                        }

                                        rowGroups.Add(columns);
                                    }
                                }
                            }
                        }

                        foreach (Parquet.Data.DataColumn[] rowGroup in rowGroups)
                        {
                            // The row count is taken from the first column only, and every column
                            // in a group is assumed to have the same length. A group with no
                            // fields yields zero rows.
                            int rows = rowGroup.Length == 0 ? 0 : rowGroup[0].Data.Length;

                            for (int r = 0; r < rows; r++)
                            {
                                for (int c = 0; c < dataFields.Length; c++)
                                {
                                    string columnName = dataFields[c].Name;

                                    // The primary key column in the file is never bound. Its value
                                    // in the parquet data is ignored, whatever it holds.
                                    if (string.Equals(columnName, skipColumnName, StringComparison.OrdinalIgnoreCase))
                                    {
                                        continue;
                                    }

                                    // A file column with no matching insert parameter aborts the
                                    // import. Because the throw happens before scope.Complete, the
                                    // rows already inserted belong to an uncompleted scope.
                                    if (!paramByColumn.ContainsKey(columnName))
                                    {
                                        ThrowExternalDataException("The parquet file '{0}' contains an unexpected column name: {1}",
                                            extDataHash, columnName);
                                    }

                                    object value = rowGroup[c].Data.GetValue(r);
                                    // A null cell is sent as DBNull, because ADO.NET does not
                                    // treat a null parameter value as a database NULL.
                                    paramByColumn[columnName].Value = value ?? DBNull.Value;
                                }

                                oCmd.ExecuteNonQuery();
                            }
                        }
                    }
                }

                // Complete is reached only after every row of every group was inserted without an
                // exception.
                scope.Complete();
            }
        }

        // Captures the current contents of a folder as the absolute file paths found beneath it, including files in nested 
        // sub-folders; a folder that does not exist yields an empty set
        private static HashSet<string> SnapshotFolderFiles(string folder)
        {
            // Paths are compared without regard to case. DeleteFilesAddedSince relies on this when
            // it matches enumerated paths against the snapshot.
            var files = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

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
            try
            {
                if (!System.IO.Directory.Exists(folder))
                {
                    return;
                }

                // Paths here are produced the same way as in SnapshotFolderFiles, which lets the
                // set lookup match preexisting files exactly.
                foreach (string file in System.IO.Directory.GetFiles(folder, "*", System.IO.SearchOption.AllDirectories))
                {
                    if (!snapshot.Contains(file))
                    {
                        try
                        {
                            System.IO.File.Delete(file);
                        }
                        catch { }
                    }
                }
            }
            catch { }
        }

        private static void ValidateExtDataEntryPath(string destPath, string extractFolder, string entryName, string extDataHash)
        {
            string fullExtractFolder = System.IO.Path.GetFullPath(extractFolder);

            // The trailing separator makes the prefix test match whole folder names. Without it,
            // "C:\data" would be accepted as a prefix of "C:\data2\x.pq".
            if (!fullExtractFolder.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
            {
                fullExtractFolder += System.IO.Path.DirectorySeparatorChar;
            }

            // GetFullPath collapses ".." and "." segments, so the comparison is made on the
            // resolved location and not on the raw entry text.
            string fullDest = System.IO.Path.GetFullPath(destPath);

            // The comparison ignores case, in line with Windows file-system paths.
            if (!fullDest.StartsWith(fullExtractFolder, StringComparison.OrdinalIgnoreCase))
            {
                ThrowExternalDataException("The external data reference '{0}' contains a zip entry with a path that would " +
                    "extract outside the data folder: '{1}'", extDataHash, entryName);
            }
        }

        /// <summary>
        /// Returns true when any data feed of any package lists this hash in its data-sheet
        /// metadata. Only the first match is needed, so the search stops there.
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

        private static void ThrowExtDataResolverTypeNotSupported(string typeName)
        {
            ThrowExternalDataException("External references of type 'Url' are not supported yet: {0}", typeName);
        }
        #endregion

        /// <summary>
        /// Reads the label from the library's core_Terminology sheet. "Timestep" is used when no
        /// label is set.
        /// </summary>
        public static string GetTimestepLabel(Library library)
        {
            DataRow row = library.GetDataSheet("core_Terminology").GetDataRow();
            return ResolveTimestepLabel("TimestepLabel", row);
        }

        public static string GetTimestepLabel(Library library, DataStore store)
        {
            DataRow row = library.GetDataSheet("core_Terminology").GetDataRow(store);
            return ResolveTimestepLabel("TimestepLabel", row);
        }

        // Resolves the display label for the timestep from a core_Terminology row, falling back to a default value when 
        // the row or value is not set
        private static string ResolveTimestepLabel(string columnName, DataRow row)
        {
            // A missing row, a DBNull value and an empty string all fall back to the same default
            // label.
            if (row == null || row[columnName] == DBNull.Value)
            {
                return "Timestep";
            }

            string label = Convert.ToString(row[columnName]);

            if (string.IsNullOrEmpty(label))
            {
                return "Timestep";
            }

            return label;
        }

        /// <summary>
        /// Searches every project in the library for a live core_Chart row with this id. Rows
        /// marked deleted are ignored.
        /// </summary>
        internal static Project GetChartProject(int chartId, Library lib)
        {
            foreach (Project p in lib.Projects)
            {
                foreach (DataRow row in p.GetDataSheet("core_Chart").GetData().Rows)
                {
                    if (row.RowState != DataRowState.Deleted)
                    {
                        if (Convert.ToInt32(row["ChartId"], CultureInfo.InvariantCulture) == chartId)
                        {
                            return p;
                        }
                    }
                }
            }

            // An id that matches no live chart row in any project throws.
            ThrowArgumentException("The chart Id is not valid: {0}", chartId);
            // This return only satisfies the compiler after the throw helper.
            return null;
        }

        /// <summary>
        /// Finds the owning project first and then the row within it, so an unknown id throws
        /// rather than returning null.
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
        /// Picks the first free name in the sequence _Chart1, _Chart2 and so on. If _Chart1 and
        /// _Chart2 exist, the result is _Chart3.
        /// </summary>
        internal static string GetInitialChartName(Project p)
        {
            int increment = 1;
            string chartName = "_Chart1";

            while (ChartNameExists(chartName, p))
            {
                increment++;
                chartName = string.Format(CultureInfo.InvariantCulture, "_Chart{0}", increment);
            }

            return chartName;
        }

        internal static bool ChartNameExists(string chartName, Project p)
        {
            foreach (DataRow row in p.GetDataSheet("core_Chart").GetData().Rows)
            {
                if (row.RowState != DataRowState.Deleted)
                {
                    // Names are compared without regard to case, so "_chart1" counts as taken by
                    // "_Chart1".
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
        /// Packages are asked in library order, and the first non-null table wins. Unlike the
        /// layout builders, package status is not checked here.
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
        /// The x value is an int when isDateTime is set and a double or a computed value otherwise.
        /// Callers must handle both boxed types.
        /// </summary>
        internal static object GetLineChartXAxisValue(int? iteration, int timestep, ComputationTable computationTableXVariable, IterationType iterationType, bool isDateTime)
        {
            if (isDateTime)
            {
                return timestep;
            }

            if (computationTableXVariable != null)
            {
                // A single iteration uses that iteration's value. Any other iteration type uses
                // the mean across iterations at the timestep.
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
        /// Returns the sheet of the first result scenario that is not deleted, or null when there
        /// is none. The same sheet name is assumed to exist on every result.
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
        /// A column used as a filter or reference must carry a validation table, otherwise the
        /// layout is rejected.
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

        internal static void ValidateFilterColumns(string variableName, string filterColumns, DataSheet ds, Layout layout)
        {
            // Filter columns are written as one string separated by '|', for example
            // "StratumId|StateClassId".
            string[] columns = filterColumns.Split('|');

            if (columns.Count() == 0)
            {
                ThrowInvalidOperationException(Resources.CORE_ERROR_LAYOUT_FILTER_COLUMN_FORMAT_INVALID, variableName);
            }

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
        /// Returns true as soon as one filter column's validation table has visible rows. Every
        /// column up to that point must resolve, or the call throws.
        /// </summary>
        internal static bool AtLeastOneFilterWithData(string filterColumns, DataSheet ds, Layout layout)
        {
            foreach (string columnName in filterColumns.Split('|'))
            {
                DataSheetColumn c = GetDataSheetColumn(ds, columnName, layout);
                ValidationTable t = GetReferenceValidationTable(c, layout);
                // DefaultView counts only the rows visible under the view's current filter, not
                // every row in the table.
                if (t.DataSource.DefaultView.Count > 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The extreme finite values are rejected along with NaN and the infinities, so none of
        /// them reaches a chart series.
        /// </summary>
        internal static void ValidateChartSeriesValue(double value, Scenario scenario)
        {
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

        internal static int? GetMinIteration(Scenario scenario, Layout layout, IEnumerable<DescriptorBase> yDescriptors, DescriptorBase xDescriptor, int? transformerId, DataStore store)
        {
            // With no y descriptors there is no data to take a range from, so the result is null.
            if (yDescriptors == null || yDescriptors.Count() == 0)
            {
                return null;
            }

            // The configuration sheet applies only when there is no transformer. When it is set,
            // its value overrides the raw data. With a transformer, the range always comes from
            // the raw data.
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

        internal static int? GetMaxIteration(Scenario scenario, Layout layout, IEnumerable<DescriptorBase> yDescriptors, DescriptorBase xDescriptor, int? transformerId, DataStore store)
        {
            if (yDescriptors == null || yDescriptors.Count() == 0)
            {
                return null;
            }

            if (transformerId == null)
            {
                // The configured maximum takes precedence over the raw data, as with the minimum.
                int? minIteration = GetConfigSheetMaxValue(scenario, layout, "MaximumIteration", store);
                if (minIteration != null)
                {
                    return minIteration;
                }
            }

            return GetRawDataMaxValue(scenario, yDescriptors, xDescriptor, "Iteration", transformerId, store);
        }

        /// <summary>
        /// Returns the lowest minimum iteration over every active scenario and each of its
        /// y-variable transformers, or null when none of them has one.
        /// </summary>
        internal static int? GetMinIteration(ScenarioResultCollection activeResults, Layout layout, IEnumerable<DescriptorBase> yDescriptors, List<int?> yTransformers, DescriptorBase xDescriptor, DataStore store)
        {
            if (yDescriptors == null || yDescriptors.Count() == 0 || activeResults.Count == 0)
            {
                return null;
            }

            bool foundValue = false;
            // int.MaxValue is only a starting point for the comparison. foundValue decides whether
            // a real result was seen, so it is never returned.
            int result = int.MaxValue;

            foreach (Scenario s in activeResults)
            {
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
        /// Returns the highest maximum iteration over every active scenario and transformer, or
        /// null when none has one.
        /// </summary>
        internal static int? GetMaxIteration(ScenarioResultCollection activeResults, Layout layout, IEnumerable<DescriptorBase> yDescriptors, List<int?> yTransformers, DescriptorBase xDescriptor, DataStore store)
        {
            if (yDescriptors == null || yDescriptors.Count() == 0 || activeResults.Count == 0)
            {
                return null;
            }

            bool foundValue = false;
            // int.MinValue is only a starting point. The result is used only when foundValue was
            // set by a real value.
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
        /// Among all scenario and transformer pairs, returns the smallest maximum iteration,
        /// ignoring pairs whose minimum equals their maximum. For example, ranges 1..10, 1..5 and
        /// 3..3 give 5, because 3..3 is skipped.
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

                        // A pair with a single iteration is skipped so that it does not pull the
                        // common upper bound down.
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

        internal static Layout GetLibraryDataSheetLayout(Library library)
        {
            List<Layout> layouts = new List<Layout>();

            foreach (Package p in library.Packages)
            {
                // Packages whose general or resolution status failed or is missing are left out of
                // the consolidated layout.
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

        internal static Layout GetScenarioDataSheetLayout(Scenario scenario, DataStore store)
        {
            // A package whose general or resolution status failed or is missing never contributes
            // a pipeline reference.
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
            // Transformer records of the scenario's pipeline. An empty list means every eligible
            // package counts as referenced.
            List<TransformerRecord> pipelineTransformerRecords = GetPipelineTransformerRecords(scenario, store);
            // Used as a set of package names. The bool values carry no meaning.
            Dictionary<string, bool> PkgRefs = new Dictionary<string, bool>();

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
                        // A built-for package is added only when it is installed in this library
                        // and passes the same status checks.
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
                // The second pass includes a package's layout when the first pass referenced it,
                // or when the layout has an item made visible by a built-for package in the
                // pipeline. In the latter case the package itself need not be referenced.
                if (p.ScenarioDataSheetLayout != null)
                {
                    if (PkgRefs.ContainsKey(p.Name) || p.ScenarioDataSheetLayout.Items.HasVisibleIfBuiltForPackageInPipelineItem())
                    {
                        layouts.Add(p.ScenarioDataSheetLayout);
                    }
                }
            }

            return ConsolidateLayouts(layouts);
        }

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

            // The top-level branches always come in the order Charts, Maps, Images, then Export.
            // Each appears only when some eligible package provides it.
            Layout topLevel = new Layout("Final", null);

            if (hasCharts)
            {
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

            // The Export branch holds the package-level groups made by ConsolidateLayouts, not the
            // raw items of each package's export layout.
            Layout result = ConsolidateLayouts(layouts);

            if (result != null)
            {
                LayoutItem exports = new LayoutItem("Export", "Export", true);

                foreach (LayoutItem item in result.Items)
                {
                    exports.Items.Add(item);
                }

                topLevel.Items.Add(exports);
            }

            // Returns null rather than an empty layout when no package contributes anything.
            if (topLevel.Items.Count == 0)
            {
                return null;
            }

            return topLevel;
        }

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
                            // The package's layout is cloned before RefreshCriteria changes it, so
                            // the layout held by the package is left as it was. A layout with no
                            // provider is added without cloning.
                            layout = layout.Clone();
                            provider.RefreshCriteria(store, layout, project);
                        }

                        layouts.Add(layout);
                    }
                }
            }

            return ConsolidateLayouts(layouts);
        }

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
                        // Image layouts are refreshed through a MapProvider built from the image
                        // layout's own properties.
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

        internal static Layout GetChartVariableLayoutCheckExists(Project project, DataStore store)
        {
            Layout rolledUp = GetChartVariableLayout(project, store);

            if (rolledUp == null)
            {
                ThrowArgumentException("A layout for charts was not found in any of the library's packages.");
            }

            return rolledUp;
        }

        internal static Layout GetMapVariableLayoutCheckExists(Project project, DataStore store)
        {
            Layout rolledUp = GetMapVariableLayout(project, store);

            if (rolledUp == null)
            {
                ThrowArgumentException("A layout for maps was not found in any of the library's packages.");
            }

            return rolledUp;
        }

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
            if (layouts.Count == 0)
            {
                return null;
            }

            Layout result = new Layout("TopLevel", null);
            Layout rootSystem = null;

            foreach (Layout layout in layouts)
            {
                // Only one system layout is kept. If several system layouts are passed, the last
                // one wins and the others are dropped.
                if (layout.Package.IsSystem)
                {
                    rootSystem = layout;
                }
                else
                {
                    // SourceLayouts keeps the input order of nonsystem layouts, with the system
                    // layout appended last. The configuration-sheet lookups walk this list.
                    result.SourceLayouts.Add(layout);

                    // Each package's items are reparented under a group named after the package,
                    // so two packages can use the same item names without clashing.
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
                if (rec.PackageName == pkg.Name)
                {
                    return true;
                }
            }

            return false;
        }

        internal static DataSheetColumn GetVariableColumn(DataSheet ds, LayoutItem item, Layout layout)
        {
            string columnName = GetRequiredProperty(item, "column");
            return GetDataSheetColumn(ds, columnName, layout);
        }

        internal static DataSheetColumn GetVariableSourceColumn(DataSheet ds, LayoutItem item, Layout layout)
        {
            string columnName = GetRequiredProperty(item, "variableSourceColumn");
            return GetDataSheetColumn(ds, columnName, layout);
        }

        internal static DataSheetColumn GetDataSheetColumn(DataSheet ds, string name, Layout layout)
        {
            // The lookup uses the data sheet's own column collection, so the name must match a
            // column defined there.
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
            // If either property is missing, no provider is made and callers use the layout
            // unchanged.
            if (!layout.Properties.Contains("className") || !layout.Properties.Contains("classAssembly"))
            {
                return null;
            }

            ChartProvider provider = (ChartProvider)Activator.CreateInstance(
                layout.Properties["classAssembly"].Value,
                layout.Properties["className"].Value).Unwrap();

            // IsSubclassOf is false for ChartProvider itself, so an instance of exactly
            // ChartProvider is rejected and only derived classes pass.
            if (!provider.GetType().IsSubclassOf(typeof(ChartProvider)))
            {
                ThrowInvalidOperationException("The class '{0}' must derive from ChartProvider:", layout.Properties["className"].Value);
            }

            return provider;
        }

        // Instantiates the map provider class referenced by the layout via its className and classAssembly properties, verifying that the resolved class derives from MapProvider

        internal static MapProvider CreateMapProvider(Layout layout)
        {
            // If either property is missing, there is no provider and the layout is used as it
            // stands.
            if (!layout.Properties.Contains("className") || !layout.Properties.Contains("classAssembly"))
            {
                return null;
            }

            MapProvider provider = (MapProvider)Activator.CreateInstance(
                layout.Properties["classAssembly"].Value,
                layout.Properties["className"].Value).Unwrap();

            // An instance of exactly MapProvider is rejected, because IsSubclassOf accepts only
            // derived types.
            if (!provider.GetType().IsSubclassOf(typeof(MapProvider)))
            {
                ThrowInvalidOperationException("The class '{0}' must derive from MapProvider:", layout.Properties["className"].Value);
            }

            return provider;
        }

        // Verifies that a layout item name carries a namespace prefix

        internal static void ValidateNamespace(LayoutItem item)
        {
            // Any underscore anywhere in the name satisfies the check. "a_b" and "_x" both pass.
            if (!item.Name.Contains("_"))
            {
                ThrowInvalidOperationException("The item must have a namespace prefix: {0}", item.Name);
            }
        }

        // Returns the smallest nonnull value of the named column from the scenario's configuration sheets across the layout's source layouts, or null when no layout rows carry a value

        internal static int? GetConfigSheetMinValue(Scenario scenario, Layout layout, string columnName, DataStore store)
        {
            // For example, source layouts giving 5, null and 3 return 3. When all of them give
            // null, the result is null.
            int? result = null;

            foreach (Layout sourceLayout in layout.SourceLayouts)
            {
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
            // For example, source layouts giving 5, null and 3 return 5.
            int? result = null;

            foreach (Layout sourceLayout in layout.SourceLayouts)
            {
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
                // Convert uses the current culture when the stored value is a string.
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
                // Convert uses the current culture if the stored value is a string.
                return Convert.ToDateTime(row[columnName]);
            }

            return null;
        }
    }
}
