/*
 * Shared helpers for map and image visualizations, transformer pipelines, scenario dependencies
 * and folders, and chart value ranges and publish filters, all working on the data sheets of a
 * library's projects and scenarios. A visualization row is found by scanning sheets for its
 * primary key. Its facet rows, keyed by a caller-supplied id column, are created, copied, cleared
 * and read back as FacetRecords sorted by order. To render, GetFileVizRecords walks every
 * scenario, descriptor and timestep, picks a query shape from the sheet's Iteration and Timestep
 * columns, reads the first matching row and resolves the file path, extracting single bands of
 * result files into a temporary folder. Each sheet edit here is followed by a ChangeRecord added
 * to that sheet's Changes. Pipeline helpers order stages, then transformers, by run order, with
 * missing orders placed last.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;

namespace PelbeRex.Core
{
    internal static partial class CoreShared
    {
        //Methods used by both Map and Image

        internal static Project GetFileVizProject(int fileVizId, Library library, string datasheetName)
        {
            // Every project of the library is scanned, and the first one whose sheet holds a live
            // row with this key is returned, so the caller does not need to know which project
            // owns the visualization.
            foreach (Project p in library.Projects)
            {
                var ds = p.GetDataSheet(datasheetName);
                var data = ds.GetData();

                foreach (DataRow r in data.Rows)
                {
                    // Deleted rows are skipped because reading a column of a deleted DataRow
                    // throws; the key is converted with the invariant culture so a stored value of
                    // any numeric type compares as an int.
                    if (r.RowState != DataRowState.Deleted && Convert.ToInt32(r[ds.PrimaryKeyColumn.Name], CultureInfo.InvariantCulture) == fileVizId)
                    {
                        return p;
                    }
                }
            }

            // Reached only when no project holds the id; ThrowArgumentException reports it as
            // invalid, and the null that follows only satisfies the return type.
            ThrowArgumentException("The map or image Id is not valid: {0}", fileVizId);
            return null;
        }

        internal static DataRow GetFileVizRow(int fileVizId, Library library, string datasheetName)
        {
            // The owning project is found first and its sheet is then scanned again for the same
            // live row, so the DataRow returned belongs to the table of the project that actually
            // holds the id.
            var p = GetFileVizProject(fileVizId, library, datasheetName);
            DataSheet ds = p.GetDataSheet(datasheetName);
            var data = ds.GetData();

            foreach (DataRow r in data.Rows)
            {
                if (r.RowState != DataRowState.Deleted && Convert.ToInt32(r[ds.PrimaryKeyColumn.Name], CultureInfo.InvariantCulture) == fileVizId)
                {
                    return r;
                }
            }

            return null;
        }

        internal static void DeleteFileVizRecord(int fileVizId, Project project, string datasheetName)
        {
            DataSheet ds = project.GetDataSheet(datasheetName);
            // The row is looked up across the whole library rather than only this project, so it
            // is found even when another project's sheet holds it.
            DataRow r = GetFileVizRow(fileVizId, project.Library, datasheetName);

            // The row is removed from its own table, and the 'Delete' change is then recorded on
            // the sheet of the project that was passed in.
            CoreShared.DeleteTableRow(r.Table, r);
            ds.Changes.Add(new ChangeRecord(ds, "Delete"));
        }

        internal static void CreateFileVizRecord(Project project, string name, int fileVizId, string datasheetName)
        {
            DataSheet ds = project.GetDataSheet(datasheetName);
            DataTable dt = ds.GetData();

            // The caller supplies the id. The new row gets panel size 100, every label flag on,
            // nesting on, and publish and read-only off.
            DataRow r = dt.NewRow();
            r[ds.PrimaryKeyColumn.Name] = fileVizId;
            r["Name"] = name;
            r["PanelSize"] = 100;

            // Flags are stored as integers through Booleans.BoolToInt.
            // IsFileVizFacetNestingEnabled reads NestLabels back through GetDataBool.
            r["ShowScenarioName"] = Booleans.BoolToInt(true);
            r["ShowScenarioId"] = Booleans.BoolToInt(true);
            r["ShowIndicatorLabel"] = Booleans.BoolToInt(true);
            r["ShowTimestepLabel"] = Booleans.BoolToInt(true);
            r["ShowTimestepPrefix"] = Booleans.BoolToInt(true);
            // Nesting is on by default, so CanImportFacetRecordsForFileViz will require imported
            // facet rows to use both rows and columns.
            r["NestLabels"] = Booleans.BoolToInt(true);

            r["IsPublish"] = Booleans.BoolToInt(false);
            r["IsReadOnly"] = Booleans.BoolToInt(false);

            dt.Rows.Add(r);
            ds.Changes.Add(new ChangeRecord(ds, "New"));
        }

        internal static string GetInitialFileVizName(Project project, string prefix, string datasheetName)
        {
            // Counts up from 1 until a name is free. For prefix 'Map' with 'Map1' and 'map2'
            // present, the loop tries Map1, then Map2 (which matches ignoring case), and returns
            // Map3.
            int id = 1;
            string name = prefix + "1";

            while (FileVizNameExists(project, name, datasheetName))
            {
                id += 1;
                name = String.Format("{0}{1}", prefix, id);
            }

            return name;
        }

        internal static bool FileVizNameExists(Project project, string name, string datasheetName)
        {
            DataSheet ds = project.GetDataSheet(datasheetName);
            var data = ds.GetData();

            foreach (DataRow r in data.Rows)
            {
                // Deleted rows do not block a name. The comparison is ordinal and ignores case, so
                // 'Map1' and 'MAP1' count as the same name.
                if (r.RowState != DataRowState.Deleted)
                {
                    string fileVizName = Convert.ToString(r["Name"], CultureInfo.InvariantCulture);

                    if (String.Compare(fileVizName, name, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        // Custom Filtered Variable Utilities (Map Only)

        internal static void ValidateCustomFilteredFileVizVariable(LayoutItem item)
        {
            // A missing attribute reads as null. The checks run in a fixed order and the first
            // failing one raises the error, so a variable with several problems reports only the
            // earliest.
            string filter = GetOptionalProperty(item, "filter", null);
            string itemId = GetOptionalProperty(item, "itemId", null);
            string itemSource = GetOptionalProperty(item, "itemSource", null);

            if (!item.Name.Contains("_"))
            {
                ThrowArgumentException("A filtered variable must be prefixed by its package namespace: {0}", item.Name);
            }

            if (filter == null)
            {
                ThrowArgumentException("The 'filter' attribute must be specified for a filtered variable: {0}", item.Name);
            }

            if (itemId == null)
            {
                ThrowArgumentException("The 'itemId' attribute must be specified for a filtered variable: {0}", item.Name);
            }

            int id;

            // id keeps the parsed itemId so the last check can compare it with the number at the
            // end of the name. For itemId '1' and name 'pkg_var-1', every check passes.
            if (!Int32.TryParse(itemId, out id))
            {
                ThrowArgumentException("The 'itemId' attribute must specify an integer: {0}", item.Name);
            }

            if (itemSource == null)
            {
                ThrowArgumentException("The 'itemSource' attribute must be specified for a filtered variable: {0}", item.Name);
            }

            if (!IsValidFileVizFilteredVariableName(item.Name, id))
            {
                ThrowArgumentException("The variable name must be in the form 'namespace_name-id' where 'id' == 'itemId'. Example: pkg_var-1: {0}", item.Name);
            }
        }

        internal static bool IsValidFileVizFilteredVariableName(string name, int id)
        {
            // Name must be in the form of namespace_name-12 (where id == 12)

            if (!name.Contains("_"))
            {
                return false;
            }

            // Exactly one underscore, and exactly one hyphen after it, are allowed. 'pkg_var-12'
            // with id 12 passes. 'pkg_my_var-12' fails on the underscore count and 'pkg_var-a-12'
            // on the hyphen count. 'pkg_var-012' passes because TryParse reads 012 as 12.
            var partsUS = name.Split('_');

            if (partsUS.Length != 2)
            {
                return false;
            }

            var partsH = partsUS[1].Split('-');

            if (partsH.Length != 2)
            {
                return false;
            }

            int itemId;

            // TryParse with default settings also accepts surrounding whitespace and a leading
            // sign, so the part after the hyphen only needs to parse to the same integer.
            if (!Int32.TryParse(partsH[1], out itemId))
            {
                return false;
            }

            return itemId == id;
        }

        // Facet Utilities (Map or Image)

        internal static bool CanImportFacetRecordsForFileViz(int fileVizId, Project project, DataRow[] rows, string dataSheetName)
        {
            // File Viz data records can always be imported if either:
            //
            //  (a) Faceting and nesting is not enabled for the visualization, or
            //  (b) The new import data has faceting across both rows and columns; or
            //  (c) There is no data for the visualizations (i.e. no facet records)

            bool AtLeastOne(FacetArrangeIn arrangeIn)
            {
                // Looks at the ArrangeIn column of the rows about to be imported, not at what is
                // already stored for the visualization.
                foreach (DataRow r in rows)
                {
                    if (Convert.ToInt32(r["ArrangeIn"]) == (int)arrangeIn)
                    {
                        return true;
                    }
                }

                return false;
            }

            // When nesting is off, any arrangement can be imported, including an empty set of
            // rows.
            if (!IsFileVizFacetNestingEnabled(fileVizId, project, dataSheetName))
            {
                //return true for (a)

                return true;
            }

            // Faceting and nesting is enabled so check for (b) and (c)

            bool hRows = AtLeastOne(FacetArrangeIn.Rows);
            bool hCols = AtLeastOne(FacetArrangeIn.Columns);

            // With nesting on, each of the two arrangements must appear at least once among the
            // new rows. An empty rows array therefore returns false here, because neither
            // arrangement is found.
            if (!hRows || !hCols)
            {
                return false;
            }

            // Return true for (b) or (c), which are the same thing because (c) indicates
            // no import records so it passes as long as we pass (b)

            return true;
        }
        internal static bool CanEnableFacetLabelNestingForFileViz(int fileVizId, Project project, string dataSheetName, string idColumnName)
        {
            bool AtLeastOne(List<FacetRecord> recs, FacetArrangeIn arrangeIn)
            {
                foreach (FacetRecord r in recs)
                {
                    if (r.ArrangeIn == arrangeIn)
                    {
                        return true;
                    }
                }

                return false;
            }

            // Unlike the import check, this reads the facet records already stored through
            // GetFileVizFacetRecords. A visualization whose sheet does not hold exactly three rows
            // is therefore judged on the default layout, which has rows and columns and so allows
            // nesting.
            var recs = GetFileVizFacetRecords(fileVizId, project, dataSheetName, idColumnName);
            bool hRows = AtLeastOne(recs, FacetArrangeIn.Rows);
            bool hCols = AtLeastOne(recs, FacetArrangeIn.Columns);

            if (!hRows || !hCols)
            {
                return false;
            }

            return true;
        }

        internal static DataRow[] GetFileVizFacetRecordRows(int fileVizId, Project project, string dataSheetName, string idColumnName)
        {
            DataSheet ds = project.GetDataSheet(dataSheetName);
            DataTable dt = ds.GetData();

            // DataTable.Select returns only current, non-deleted rows by default, as an array
            // sorted by the Order column. Because it is an array, callers can delete rows while
            // looping over it. The id is written into the filter text.
            return dt.Select($"{idColumnName}={fileVizId}", "Order ASC");
        }

        internal static List<FacetRecord> GetFileVizFacetRecords(int fileVizId, Project project, string dataSheetName, string idColumnName)
        {
            var frs = new List<FacetRecord>();

            DataRow[] rows = GetFileVizFacetRecordRows(fileVizId, project, dataSheetName, idColumnName);

            // Stored rows are used only when there are exactly three. Any other count, including
            // zero, yields the default arrangement instead.
            if (rows.Length != 3)
            {
                // Rows Scenario
                // Rows Indicator
                // Columns Timestep

                frs.Add(new FacetRecord(FacetVariable.Scenario, FacetArrangeIn.Rows, 1));
                frs.Add(new FacetRecord(FacetVariable.Indicator, FacetArrangeIn.Rows, 2));
                frs.Add(new FacetRecord(FacetVariable.Timestep, FacetArrangeIn.Columns, 3));

                return frs;
            }

            foreach (DataRow r in rows)
            {
                FacetVariable variable = (FacetVariable)Convert.ToInt32(r["Variable"]);
                FacetArrangeIn arrangeIn = (FacetArrangeIn)Convert.ToInt32(r["ArrangeIn"]);
                double order = Convert.ToDouble(r["Order"]);

                // Ensures the visualization can never be stuck in an endless loop
                //
                // If user enters objective functions on Columns, and Indicator on Rows
                // the nested layout is never reached

                if (variable == FacetVariable.Timestep)
                {
                    order += 0.3;
                }
                else if (variable == FacetVariable.Indicator)
                {
                    order += 0.2;
                }
                else if (variable == FacetVariable.Spatial)
                {
                    order += 0.1;
                }

                // The fractional offsets stay below 1, so they only break ties between equal
                // whole-number orders, ranking Scenario before Spatial, Indicator and Timestep.
                // Example: Timestep 2, Indicator 2 and Scenario 1 become 2.3, 2.2 and 1.0, which
                // sort to Scenario, Indicator, Timestep.
                frs.Add(new FacetRecord(variable, arrangeIn, order));
            }

            // Sort the fixed up order correctly before returning

            frs.Sort((FacetRecord fr1, FacetRecord fr2) => { return fr1.Order.CompareTo(fr2.Order); });

            return frs;
        }

        // Facet Utilities (Map or Image)

        internal static void EnsureNoFileVizFacetRecords(int fileVizId, Project project, string dataSheetName, string idColumnName)
        {
            // Clears only when rows exist, so no 'Delete' change record is added for a
            // visualization that has none.
            DataRow[] rows = GetFileVizFacetRecordRows(fileVizId, project, dataSheetName, idColumnName);

            if (rows.Length != 0)
            {
                ClearFileVizFacetRecords(fileVizId, project, dataSheetName, idColumnName);
            }
        }

        internal static void ClearFileVizFacetRecords(int fileVizId, Project project, string dataSheetName, string idColumnName)
        {
            DataSheet ds = project.GetDataSheet(dataSheetName);
            DataTable dt = ds.GetData();
            DataRow[] rows = GetFileVizFacetRecordRows(fileVizId, project, dataSheetName, idColumnName);

            // The rows array is a snapshot taken by Select, so deleting through DeleteTableRow
            // does not disturb the loop.
            foreach (DataRow r in rows)
            {
                CoreShared.DeleteTableRow(dt, r);
            }

            // One 'Delete' change is recorded for the whole batch, even when the array was empty.
            ds.Changes.Add(new ChangeRecord(ds, "Delete"));
        }

        internal static void CreateNewFileVizFacetRecords(int fileVizId, Project project, string dataSheetName, string idColumnName)
        {
            // Clearing first leaves exactly three rows for this id after the adds below. That is
            // the count GetFileVizFacetRecords needs before it uses stored rows rather than its
            // defaults.
            EnsureNoFileVizFacetRecords(fileVizId, project, dataSheetName, idColumnName);

            DataSheet ds = project.GetDataSheet(dataSheetName);
            DataTable dt = ds.GetData();
            DataRow r;

            // The two layouts differ only in where Scenario goes. It is placed on rows when a map
            // or image layout item's sheet has a Timestep column, and on columns otherwise.
            // Indicator stays on rows and Timestep on columns in both.
            if (FileVizLayoutHasTimesteps(project))
            {
                // Rows Scenario
                // Rows Indicator
                // Columns Timestep

                r = dt.NewRow();
                r[idColumnName] = fileVizId;
                r["Variable"] = FacetVariable.Scenario;
                r["ArrangeIn"] = FacetArrangeIn.Rows;
                r["Order"] = 1;
                dt.Rows.Add(r);

                r = dt.NewRow();
                r[idColumnName] = fileVizId;
                r["Variable"] = FacetVariable.Indicator;
                r["ArrangeIn"] = FacetArrangeIn.Rows;
                r["Order"] = 2;
                dt.Rows.Add(r);

                r = dt.NewRow();
                r[idColumnName] = fileVizId;
                r["Variable"] = FacetVariable.Timestep;
                r["ArrangeIn"] = FacetArrangeIn.Columns;
                r["Order"] = 3;
                dt.Rows.Add(r);
            }
            else
            {
                // Columns Scenario
                // Rows Indicator
                // Columns Timestep

                r = dt.NewRow();
                r[idColumnName] = fileVizId;
                r["Variable"] = FacetVariable.Scenario;
                r["ArrangeIn"] = FacetArrangeIn.Columns;
                r["Order"] = 1;
                dt.Rows.Add(r);

                r = dt.NewRow();
                r[idColumnName] = fileVizId;
                r["Variable"] = FacetVariable.Indicator;
                r["ArrangeIn"] = FacetArrangeIn.Rows;
                r["Order"] = 2;
                dt.Rows.Add(r);

                r = dt.NewRow();
                r[idColumnName] = fileVizId;
                r["Variable"] = FacetVariable.Timestep;
                r["ArrangeIn"] = FacetArrangeIn.Columns;
                r["Order"] = 3;
                dt.Rows.Add(r);
            }

            ds.Changes.Add(new ChangeRecord(ds, "New"));
        }

        internal static void CopyFileVizFacetRecords(int sourceFileVizId, int copyFileVizId, Project project, string datasheetName, string idColumnName)
        {
            // The target's existing facet rows are cleared first so old and new rows do not mix.
            // Source rows come back sorted by Order and keep their Order values.
            EnsureNoFileVizFacetRecords(copyFileVizId, project, datasheetName, idColumnName);

            DataSheet ds = project.GetDataSheet(datasheetName);
            DataTable dt = ds.GetData();
            DataRow[] rows = GetFileVizFacetRecordRows(sourceFileVizId, project, datasheetName, idColumnName);

            foreach (DataRow f in rows)
            {
                DataRow n = dt.NewRow();
                n[idColumnName] = copyFileVizId;
                n["Variable"] = f["Variable"];
                n["ArrangeIn"] = f["ArrangeIn"];
                n["Order"] = f["Order"];
                dt.Rows.Add(n);
            }

            // A 'Copy' change is recorded even when the source had no rows; the target then has
            // none, and GetFileVizFacetRecords returns the default layout for it.
            ds.Changes.Add(new ChangeRecord(ds, "Copy"));
        }

        internal static bool IsFileVizFacetNestingEnabled(int fileVizId, Project project, string datasheetName)
        {
            // Only the given project's sheet is searched, by primary key, and the NestLabels flag
            // of the matching live row is returned. If no row matches, an invalid-operation error
            // is raised.
            DataSheet ds = project.GetDataSheet(datasheetName);

            foreach (DataRow r in ds.GetData().Rows)
            {
                if (r.RowState != DataRowState.Deleted && Convert.ToInt32(r[ds.PrimaryKeyColumn.Name]) == fileVizId)
                {
                    return GetDataBool(r["NestLabels"]);
                }
            }

            ThrowInvalidOperationException("Cannot find file visualization row!");
            return false;
        }

        internal static Dictionary<int, bool> CreateFileVizIdLookupForFacetData(DataTable dt, string pkColumnName)
        {
            var lookup = new Dictionary<int, bool>();

            foreach (DataRow r in dt.Rows)
            {
                // The dictionary serves as a set of ids: each live row's key is added once with
                // the value true, and repeated ids are skipped rather than making Add throw.
                if (r.RowState != DataRowState.Deleted)
                {
                    int id = Convert.ToInt32(r[pkColumnName]);

                    if (!lookup.ContainsKey(id))
                    {
                        lookup.Add(id, true);
                    }
                }
            }

            return lookup;
        }

        internal static Dictionary<int, bool> CreateFileVizIdLookupForExistingVisualizations(Project project, string dataSheetName)
        {
            // Returns a dictionary with a key for every file viz. This lookup can be tested
            // to check if a file viz is valid

            DataSheet ds = project.GetDataSheet(dataSheetName);
            DataTable dt = ds.GetData();

            // Using the sheet's own primary key column makes the lookup hold every live
            // visualization id of the project.
            return CreateFileVizIdLookupForFacetData(dt, ds.PrimaryKeyColumn.Name);
        }

        internal static bool FileVizLayoutHasTimesteps(Project project)
        {
            // One data store serves both layout lookups and is disposed before returning. The map
            // layout is checked first, and the image layout only when no map layout sheet has a
            // Timestep column.
            using (DataStore store = project.Library.CreateDataStore())
            {
                Layout layout;

                layout = GetMapVariableLayout(project, store);

                if (layout != null)
                {
                    if (FileVizDataSheetHasTimestepColumn(layout.Items, project.Library))
                    {
                        return true;
                    }
                }

                layout = GetImageVariableLayout(project, store);

                if (layout != null)
                {
                    if (FileVizDataSheetHasTimestepColumn(layout.Items, project.Library))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        internal static bool FileVizDataSheetHasTimestepColumn(LayoutItemCollection items, Library library)
        {
            foreach (LayoutItem item in items)
            {
                // Groups are searched depth first. An item without a dataSheet property is
                // skipped, and the first sheet whose metadata has a Timestep column ends the
                // search.
                if (item.IsGroup)
                {
                    if (FileVizDataSheetHasTimestepColumn(item.Items, library))
                    {
                        return true;
                    }
                }
                else
                {
                    string datasheetName = GetOptionalProperty(item, "dataSheet", null);

                    if (datasheetName != null)
                    {
                        var meta = library.GetDataSheetMetaData(datasheetName);

                        if (meta.DataSheetColumnMetaData.Contains("Timestep"))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        internal static string GetFileVizSearchResultErrorMessage(DataSearchResult searchResult)
        {
            // Each failing search result maps to a bracketed label. IterationAndTimestepRequired,
            // and any value not tested above, falls to the final label.
            if (searchResult == DataSearchResult.NoData)
            {
                return "[No Data]";
            }
            else if (searchResult == DataSearchResult.FileMissing)
            {
                return "[File Missing]";
            }
            else if (searchResult == DataSearchResult.NoDataPossible)
            {
                return "[No Data Possible]";
            }
            else if (searchResult == DataSearchResult.IterationRequired)
            {
                return "[No Data Possible (Iteration Required)]";
            }
            else if (searchResult == DataSearchResult.TimestepRequired)
            {
                return "[No Data Possible (Timestep Required)]";
            }
            else
            {
                return "[No Data Possible (Iteration and Timestep Required)]";
            }
        }

        internal static string CreateFileVizKey(int scenarioId, int descriptorIndex, int? timestep)
        {
            // Builds the key that GetFileVizRecords stores and readers look up. Scenario 5,
            // descriptor 0 and timestep 3 give 'S5-D0-T3'; with no timestep, the T part is the
            // text NULL, giving 'S5-D0-TNULL'.
            string ts = "NULL";

            if (timestep.HasValue)
            {
                ts = Convert.ToString(timestep.Value);
            }

            return String.Format(CultureInfo.InvariantCulture, "S{0}-D{1}-T{2}", scenarioId, descriptorIndex, ts);
        }

        internal static int GetFileVizDescriptorIndex(FileVizDescriptorCollection descriptors, FileVizDescriptor toFind)
        {
            for (int i = 0; i < descriptors.Count; i++)
            {
                // Matches by object identity, not by value, so a descriptor that is equal to but
                // distinct from those in the collection is not found. The index matches the D part
                // of CreateFileVizKey.
                if (object.ReferenceEquals(descriptors[i], toFind))
                {
                    return i;
                }
            }

            return 0;
        }

        internal static Dictionary<string, FileVizRecord> GetFileVizRecords(int fileVizId, int? iteration, List<int?> timestepList, FileVizDescriptorCollection descriptors, ScenarioResultCollection scenarios, Library library, DataStore store)
        {
            var records = new Dictionary<string, FileVizRecord>();

            // Adds one record for each scenario, descriptor and timestep, whatever the search
            // outcome, so every cell of the grid can be looked up and failures can show their
            // label. A timestep repeated in timestepList would make records.Add throw on the
            // duplicate key.
            foreach (Scenario scenario in scenarios)
            {
                for (int desc = 0; desc < descriptors.Count; desc++)
                {
                    var descriptor = descriptors[desc];
                    DataSheet ds = scenario.GetDataSheet(descriptor.DatasheetName);
                    // The file type depends only on the descriptor's column, so it is fetched
                    // once, before the timestep loop.
                    ExternalFileType fileType = CoreShared.GetColumnFileType(ds, descriptor.ColumnName);

                    foreach (int? timestep in timestepList)
                    {
                        string outFileName = null;
                        DataSearchResult result;
                        string fileName;
                        int? band;

                        // A descriptor with an item source goes through the raster query, which
                        // also matches its ItemId; any other descriptor uses the plain query.
                        result = GetFileNameAndBand(store, ds, iteration, timestep, descriptor, out fileName, out band);

                        if (result == DataSearchResult.NoData)
                        {
                            // Try again with iteration 0 for PelbeRex version compatibility (support visualization results without iteration records in the database)

                            result = GetFileNameAndBand(store, ds, 0, timestep, descriptor, out fileName, out band);
                        }

                        // Only a found row gets a path. The stored file name is relative to the
                        // sheet's spatial data folder.
                        if (result == DataSearchResult.OK)
                        {
                            string spatialFolder = Spatial.GetSpatialDataFolderName(ds, false);

                            outFileName = Path.Combine(spatialFolder, fileName);

                            if ((band != null) && (scenario.IsResult))
                            {
                                // Asking for a specific band from a multiband results file; cache in a
                                // temporary folder

                                string extractFolder = GetMultibandExtractFolder(scenario.GetDataSheet(descriptor.DatasheetName), fileVizId, true);
                                string uncachedFileName = Path.Combine(spatialFolder, fileName);

                                // The cached name is derived from the original file and the band
                                // number. Extraction runs only when that file is not already in
                                // the extract folder, so later calls reuse it. For a scenario that
                                // is not a result, the band is not applied and the whole file path
                                // stays.
                                outFileName = Spatial.GetExtractBandFileName(uncachedFileName, Convert.ToInt32(band));
                                outFileName = Path.Combine(extractFolder, outFileName);

                                if (!File.Exists(outFileName))
                                {
                                    Spatial.ExtractBand(library, extractFolder, uncachedFileName, Convert.ToInt32(band));
                                }
                            }
                        }

                        if (result == DataSearchResult.OK)
                        {
                            // The path goes through GetFileCheckExternalDataReference before the
                            // existence check. A path that is then absent turns OK into
                            // FileMissing, and the path is kept on the record.
                            outFileName = GetFileCheckExternalDataReference(outFileName, library);

                            if (!File.Exists(outFileName))
                            {
                                result = DataSearchResult.FileMissing;
                            }
                        }

                        // desc is the descriptor's position in the collection, the same index that
                        // GetFileVizDescriptorIndex returns for it.
                        string key = CreateFileVizKey(scenario.Id, desc, timestep);

                        records.Add(key, new FileVizRecord(outFileName, fileType, desc, result));
                    }
                }
            }

            return records;
        }

        internal static DataSearchResult GetFileNameAndBand(DataStore store, DataSheet dataSheet, int? iteration, int? timestep, FileVizDescriptor descriptor, out string outFileName, out int? outBand)
        {
            // The item source decides the query. When it is present, ItemId must narrow the query
            // to one item's row; otherwise the unfiltered query is used.
            if (descriptor.ItemSource != null)
            {
                return GetRasterFileNameAndBand(store, dataSheet, iteration, timestep, descriptor.ColumnName, descriptor.ItemId, descriptor.SubsetFilter, out outFileName, out outBand);
            }

            return GetFileNameAndBandNoGroup(store, dataSheet, iteration, timestep, descriptor.ColumnName, descriptor.SubsetFilter, out outFileName, out outBand);
        }

        internal static DataSearchResult GetFileNameAndBandNoGroup(DataStore store, DataSheet dataSheet, int? iteration, int? timestep, string varColName, string subsetFilter, out string outFileName, out int? outBand)
        {
            outFileName = null;
            outBand = null;

            // The band column comes from the file column's bandColumn property. It is selected
            // only when the sheet has both Iteration and Timestep columns.
            var bandColName = GetFileVizColumnAttributeString(dataSheet, varColName, "bandColumn");
            bool hasIterations = dataSheet.Columns.Contains("Iteration");
            bool hasTimesteps = dataSheet.Columns.Contains("Timestep");

            string sql;

            // The four branches follow which of Iteration and Timestep the sheet has. Example: a
            // sheet with Iteration only, asked for iteration 1 and no timestep, is queried by
            // scenario and iteration; asked with timestep 5, it returns NoDataPossible, since the
            // sheet holds no per-timestep rows.
            if (hasIterations && hasTimesteps)
            {
                // Both iteration and timestep are present

                if (iteration != null && timestep != null)
                {
                    if (bandColName != null)
                    {
                        sql = String.Format(CultureInfo.InvariantCulture, "select {0},{1} from {2} where ScenarioId={3} and iteration={4} and timestep={5}", varColName, bandColName, dataSheet.Name, dataSheet.Scenario.Id, iteration, timestep);
                    }
                    else
                    {
                        sql = String.Format(CultureInfo.InvariantCulture, "select {0} from {1} where ScenarioId={2} and iteration={3} and timestep={4}", varColName, dataSheet.Name, dataSheet.Scenario.Id, iteration, timestep);
                    }
                }
                else
                {
                    return DataSearchResult.IterationAndTimestepRequired;
                }
            }
            else if (hasIterations && !hasTimesteps)
            {
                // Only iteration is present

                if (iteration != null)
                {
                    if (timestep == null)
                    {
                        sql = String.Format(CultureInfo.InvariantCulture, "select {0} from {1} where ScenarioId={2} and iteration={3}", varColName, dataSheet.Name, dataSheet.Scenario.Id, iteration);
                    }
                    else
                    {
                        return DataSearchResult.NoDataPossible;
                    }
                }
                else
                {
                    return DataSearchResult.IterationRequired;
                }
            }
            else if (!hasIterations && hasTimesteps)
            {
                // Only timestep is present

                if (timestep != null)
                {
                    // Any iteration passed in is ignored, because the sheet has no Iteration
                    // column to filter on.
                    sql = String.Format(CultureInfo.InvariantCulture, "select {0} from {1} where ScenarioId={2} and timestep={3}", varColName, dataSheet.Name, dataSheet.Scenario.Id, timestep);
                }
                else
                {
                    return DataSearchResult.TimestepRequired;
                }
            }
            else
            {
                // Neither iteration nor timestep is present

                if (timestep == null)
                {
                    // With neither column, a requested iteration is ignored, but a requested
                    // timestep makes the search NoDataPossible.
                    sql = String.Format(CultureInfo.InvariantCulture, "select {0} from {1} where ScenarioId={2}", varColName, dataSheet.Name, dataSheet.Scenario.Id);
                }
                else
                {
                    return DataSearchResult.NoDataPossible;
                }
            }

            // A missing row or a null file name leaves outFileName null. That is reported as
            // NoData, which GetFileVizRecords answers by retrying with iteration 0.
            GetFileNameAndBand(store, sql, subsetFilter, out outFileName, out outBand);

            if (outFileName == null)
            {
                return DataSearchResult.NoData;
            }

            return DataSearchResult.OK;
        }

        internal static DataSearchResult GetRasterFileNameAndBand(DataStore store, DataSheet dataSheet, int? iteration, int? timestep, string varColName, int itemId, string subsetFilter, out string outFileName, out int? outBand)
        {
            outFileName = null;
            outBand = null;

            DataSheetColumn column = dataSheet.Columns[varColName];
            var bandColName = GetFileVizColumnAttributeString(dataSheet, varColName, "bandColumn");
            var bandFilterColName = GetFileVizColumnAttributeString(dataSheet, varColName, "bandFilterColumn");
            var multibandFilterColName = FindMultibandFilterColumnName(dataSheet);
            bool hasIterations = dataSheet.Columns.Contains("Iteration");
            bool hasTimesteps = dataSheet.Columns.Contains("Timestep");

            // A band column without a band filter column gives no way to tie a band to an item, so
            // this pairing is rejected before any query is built.
            if (bandColName != null && bandFilterColName == null)
            {
                ThrowInvalidOperationException("The 'bandFilterColumn' attribute must be configured for column: {0}", column.Name);
            }

            string sql;

            if (hasIterations && hasTimesteps)
            {
                // Both iteration and timestep are present

                if (iteration != null && timestep != null)
                {
                    if (bandColName != null)
                    {
                        // When a band column is selected, the item is matched on the configured
                        // band filter column. In every other query below, it is matched on the
                        // first sheet-validated column found by FindMultibandFilterColumnName.
                        sql = String.Format(CultureInfo.InvariantCulture, "select {0},{1} from {2} where ScenarioId={3} and iteration={4} and timestep={5} and {6}={7}", varColName, bandColName, dataSheet.Name, dataSheet.Scenario.Id, iteration, timestep, bandFilterColName, itemId);
                    }
                    else
                    {
                        // Without a band column, the row is matched on the first
                        // datasheet-validated column instead. The item is then the whole file, not
                        // a band within it.
                        sql = String.Format(CultureInfo.InvariantCulture, "select {0} from {1} where ScenarioId={2} and iteration={3} and timestep={4} and {5}={6}", varColName, dataSheet.Name, dataSheet.Scenario.Id, iteration, timestep, multibandFilterColName, itemId);
                    }
                }
                else
                {
                    return DataSearchResult.IterationAndTimestepRequired;
                }
            }
            else if (hasIterations && !hasTimesteps)
            {
                // Only iteration is present

                if (iteration != null)
                {
                    if (timestep == null)
                    {
                        sql = String.Format(CultureInfo.InvariantCulture, "select {0} from {1} where ScenarioId={2} and iteration={3} and {4}={5}", varColName, dataSheet.Name, dataSheet.Scenario.Id, iteration, multibandFilterColName, itemId);
                    }
                    else
                    {
                        return DataSearchResult.NoDataPossible;
                    }
                }
                else
                {
                    return DataSearchResult.IterationRequired;
                }
            }
            else if (!hasIterations && hasTimesteps)
            {
                // Only timestep is present

                if (timestep != null)
                {
                    sql = String.Format(CultureInfo.InvariantCulture, "select {0} from {1} where ScenarioId={2} and timestep={3} and {4}={5}", varColName, dataSheet.Name, dataSheet.Scenario.Id, timestep, multibandFilterColName, itemId);
                }
                else
                {
                    return DataSearchResult.TimestepRequired;
                }
            }
            else
            {
                // Neither iteration nor timestep is present

                if (timestep == null)
                {
                    sql = String.Format(CultureInfo.InvariantCulture, "select {0} from {1} where ScenarioId={2} and {3}={4}", varColName, dataSheet.Name, dataSheet.Scenario.Id, multibandFilterColName, itemId);
                }
                else
                {
                    return DataSearchResult.NoDataPossible;
                }
            }

            GetFileNameAndBand(store, sql, subsetFilter, out outFileName, out outBand);

            if (outFileName == null)
            {
                return DataSearchResult.NoData;
            }

            return DataSearchResult.OK;
        }

        internal static void GetFileNameAndBand(DataStore store, string sql, string subsetFilter, out string outFileName, out int? outBand)
        {
            outFileName = null;
            outBand = null;

            // The subset filter is appended as an extra AND condition. Every caller here builds a
            // query that already has a WHERE clause, so the filter must be a valid condition on
            // the same table.
            if (subsetFilter != null)
            {
                sql += " AND " + subsetFilter;
            }

            using (DbCommand cm = store.CreateCommand())
            {
                cm.CommandText = sql;
                cm.CommandType = CommandType.Text;
                cm.Connection = store.DatabaseConnection;

                using (DbDataReader dr = cm.ExecuteReader())
                {
                    // Only the first row is read, because every path inside the loop returns after
                    // it. A null file name leaves outFileName null, and a null band sets outBand
                    // null; otherwise the band is converted to an int with the invariant culture.
                    while (dr.Read())
                    {
                        if (dr[0] != System.DBNull.Value)
                        {
                            outFileName = (string)dr[0];
                        }

                        if (dr.FieldCount > 1)
                        {
                            if (DBNull.Value.Equals(dr[1]))
                            {
                                outBand = null;
                                return;
                            }
                            else
                            {
                                outBand = Convert.ToInt32(dr[1], CultureInfo.InvariantCulture);
                            }
                        }

                        return;
                    }
                }
            }
        }

        internal static string FindMultibandFilterColumnName(DataSheet ds)
        {
            // Finds the first datasheet column validated against another datasheet; such a
            // column filters a potentially multiband raster file

            foreach (DataSheetColumn c in ds.Columns)
            {
                // Columns are checked in the sheet's column order, so when several are validated
                // against other sheets, the first one is used.
                if (c.ValidationType == ColumnValidationType.IsDataSheet)
                {
                    return c.Name;
                }
            }

            return null;
        }

        internal static string GetMultibandExtractFolder(DataSheet dataSheet, int? mapId, bool create)
        {
            Scenario scenario = dataSheet.Scenario;
            string tempFolder = scenario.Library.GetFolderName(LibraryFolderType.Temporary, scenario, create);

            // Builds the temporary folder, then multiband.extract, then the sheet name, then
            // 'Map-7' for map id 7; a null id stops at the sheet folder. create is passed both to
            // the library folder lookup and to CreateDirectoryIfRequired.
            tempFolder = Path.Combine(tempFolder, "multiband.extract");
            tempFolder = Path.Combine(tempFolder, dataSheet.Name);

            if (mapId != null)
            {
                tempFolder = Path.Combine(tempFolder, String.Format("Map-{0}", mapId));
            }

            CreateDirectoryIfRequired(tempFolder, create);
            return tempFolder;
        }

        internal static string GetFileVizCacheFolder(DataSheet dataSheet, int? fileVizId, bool create)
        {
            Scenario scenario = dataSheet.Scenario;
            string cacheFolder = scenario.Library.GetFolderName(LibraryFolderType.Temporary, scenario, true);

            // Builds the temporary folder, then fileviz.cache, then the sheet name, then
            // 'FileViz-7' for id 7; a null id gives the sheet-level folder.
            cacheFolder = Path.Combine(Path.Combine(cacheFolder, "fileviz.cache"), dataSheet.Name);

            if (fileVizId != null)
            {
                cacheFolder = Path.Combine(cacheFolder, String.Format("FileViz-{0}", fileVizId));
            }

            CreateDirectoryIfRequired(cacheFolder, create);
            return cacheFolder;
        }

        internal static string GetFileVizColumnAttributeString(DataSheet ds, string columnName, string attributeName)
        {
            DataSheetColumn c = ds.Columns[columnName];

            // Returns null when the column has no property set or lacks the attribute. The column
            // itself is expected to exist in the sheet.
            if (c.MetaData.Properties != null && c.MetaData.Properties.Contains(attributeName))
            {
                return c.MetaData.Properties[attributeName].Value;
            }

            return null;
        }

        internal static string ExternalFileTypeToString(ExternalFileType fileType)
        {
            if (fileType == ExternalFileType.Raster)
            {
                return "Raster";
            }
            else if (fileType == ExternalFileType.Image)
            {
                return "Image";
            }

            return "Other";
        }

        internal static void ChangePackageAtomic(Library library, Package toPackage)
        {
             /* ----- NOTE TO DEVELOPERS -----
             * This is the one place in the entire code base where DataStore operations
             * must be aware of and depend upon an "external" transaction being present.
             * This is very unusual and should not be repeated elsewhere. 
             * 
             * Once the application has completed the package change process, apply changes
             * in the manner below in a transaction scope and call COMPLETE only after 
             * the operation is complete. 
             */

            using (PelbeRexTransactionScope s = Session.CreateTransactionScope())
            {
                using (DataStore store = library.CreateDataStore())
                {
                    // Removing by name and then adding replaces any package of the same name. The
                    // three store steps run after the swap, so transformer tables, published
                    // sheets and the saved library all reflect the new package.
                    library.Packages.Remove(toPackage.Name);
                    library.Packages.Add(toPackage);

                    library.UpdateTransformerTables(store);
                    library.PrunePublishDataSheets(store);
                    library.InternalSave(store);
                }

                // The store is disposed before Complete is called. If any step throws, Complete is
                // skipped and the scope ends without being completed.
                s.Complete();
            }
        }

        internal static void ChangePackageAtomicSetUpdate(Library library, Package toPackage)
        {
            using (PelbeRexTransactionScope s = Session.CreateTransactionScope())
            {
                using (DataStore store = library.CreateDataStore())
                {
                    // The old package is captured before removal so that its schema version, not
                    // the new package's, can be written for the new package after the save.
                    Package toRemove = library.Packages[toPackage.Name];
                    library.Packages.Remove(toPackage.Name);
                    library.Packages.Add(toPackage);
                    library.InternalSave(store);
                    Library.SetPackageSchemaVersion(toPackage.Name, toRemove.SchemaVersion, store);
                }
                s.Complete();
            }
        }

        internal static string GetBuiltForPackageFolderPath(Package currentPackage, string builtForPkgName)
        {
            var packageManager = new PackageManager();

            foreach (BuiltForPackage p in currentPackage.BuiltForPackages)
            {
                if (builtForPkgName == p.Name)
                {
                    // Only a package listed among the current package's built-for packages is
                    // resolved, by exact name match. The listed version selects which installed
                    // copy's location is returned; an unlisted name raises a package error.
                    return packageManager.GetInstalledPackage(builtForPkgName, p.Version).Location;
                }
            }

            ThrowPackageException("Package {0} is not a required package of {1}", builtForPkgName, currentPackage.Name);
            return null;
        }

        // Support facilitation of timestep as integer AND date 

        internal static int DateTimeToOADateTimestep(DateTime value)
        {
            // The OLE Automation date is a day count with the time of day as a fraction.
            // Truncating keeps only the day, so 36526.75 becomes 36526 and every time on one day
            // maps to the same timestep.
            return Convert.ToInt32(Math.Truncate(value.ToOADate()));
        }

        internal static string FormatIntegerRange(int min, int max)
        {
            // Example: 1 and 10 give '1 - 10'.
            return String.Format(CultureInfo.InvariantCulture, "{0} - {1}", min, max);
        }

        internal static string FormatDateTimeRange(DateTime minDateTime, DateTime maxDateTime)
        {
            // We want only the date so we output an ISO date

            return String.Format(CultureInfo.InvariantCulture, "{0} - {1}", minDateTime.ToString("yyyy-MM-dd"), maxDateTime.ToString("yyyy-MM-dd"));
        }

        internal static int? GetMinTimestepAsInteger(Scenario scenario, Layout layout, IEnumerable<DescriptorBase> yDescriptors, DescriptorBase xDescriptor, DataStore store)
        {
            // With no y descriptors there is no data to range over, so the result is null.
            // Otherwise a MinimumTimestep value from the layout's configuration sheet wins over
            // the lowest Timestep found in the descriptors' data.
            if (yDescriptors == null || yDescriptors.Count() == 0)
            {
                return null;
            }

            int? configMin = GetConfigSheetMinValue(scenario, layout, "MinimumTimestep", store);

            if (configMin != null)
            {
                return Convert.ToInt32(configMin);
            }

            return GetRawDataMinValue(scenario, yDescriptors, xDescriptor, "Timestep", null, store);
        }

        internal static int? GetMaxTimestepAsInteger(Scenario scenario, Layout layout, IEnumerable<DescriptorBase> yDescriptors, DescriptorBase xDescriptor, DataStore store)
        {
            // Mirrors GetMinTimestepAsInteger, using MaximumTimestep and the highest Timestep
            // found.
            if (yDescriptors == null || yDescriptors.Count() == 0)
            {
                return null;
            }

            int? configMax = GetConfigSheetMaxValue(scenario, layout, "MaximumTimestep", store);

            if (configMax != null)
            {
                return Convert.ToInt32(configMax);
            }

            return GetRawDataMaxValue(scenario, yDescriptors, xDescriptor, "Timestep", null, store);
        }
    

        #region Pipeline

        private static List<TransformerRecord> GetTransformerRecordsById(Project project, DataStore store, out Dictionary<int, TransformerRecord> byId)
        {
            List<TransformerRecord> records = new List<TransformerRecord>();
            byId = new Dictionary<int, TransformerRecord>();

            // Reads the project's core_Transformer sheet. Each live row becomes a
            // TransformerRecord in stored order, and byId maps ids to records; a later row with
            // the same id replaces the earlier one in the map only.
            foreach (DataRow row in project.GetDataSheet("core_Transformer").GetData(store).Rows)
            {
                if (row.RowState != DataRowState.Deleted)
                {
                    TransformerRecord r = new TransformerRecord(row);
                    records.Add(r);
                    byId[r.Id] = r;
                }
            }

            return records;
        }

        /// <summary>
        /// Returns the stage name ids of the scenario's pipeline (core_Pipeline) in run order. Rows
        /// without a run order come last, in the order they are stored.
        /// </summary>
        internal static List<int> GetPipelineStageIds(Scenario scenario, DataStore store)
        {
            List<KeyValuePair<int, int?>> stages = new List<KeyValuePair<int, int?>>();

            foreach (DataRow row in scenario.GetDataSheet("core_Pipeline").GetData(store).Rows)
            {
                // Rows without a stage name are skipped entirely, and a missing RunOrder is kept
                // as null.
                if (row.RowState != DataRowState.Deleted && row["StageNameId"] != DBNull.Value)
                {
                    stages.Add(new KeyValuePair<int, int?>(
                        Convert.ToInt32(row["StageNameId"], CultureInfo.InvariantCulture), GetNullableInt(row, "RunOrder")));
                }
            }

            // Missing run orders become int.MaxValue and the stored position breaks ties. Example:
            // rows (A,3), (B,none), (C,1) and (D,none) give C, A, B, D.
            return stages
                .Select((kvp, i) => new { kvp.Key, Order = kvp.Value ?? int.MaxValue, Index = i })
                .OrderBy(s => s.Order).ThenBy(s => s.Index)
                .Select(s => s.Key)
                .ToList();
        }

        /// <summary>
        /// The transformers of one stage (core_StageValue rows of that stage name), in run order.
        /// </summary>
        internal static List<TransformerRecord> GetPipelineTransformersForStage(Scenario scenario, int stageId, DataStore store)
        {
            Project project = scenario.Project;
            // Builds the id lookup of all the project's transformers, then keeps the
            // core_StageValue rows of this stage only.
            GetTransformerRecordsById(project, store, out Dictionary<int, TransformerRecord> byId);
            List<StageValueRecord> values = new List<StageValueRecord>();

            foreach (DataRow row in project.GetDataSheet("core_StageValue").GetData(store).Rows)
            {
                if (row.RowState != DataRowState.Deleted)
                {
                    StageValueRecord r = new StageValueRecord(row);

                    if (r.StageNameId == stageId)
                    {
                        values.Add(r);
                    }
                }
            }

            List<TransformerRecord> result = new List<TransformerRecord>();

            // Missing run orders sort last, and because OrderBy is stable, ties keep their stored
            // order. A stage value naming an id absent from core_Transformer raises a pipeline
            // error.
            foreach (StageValueRecord r in values.OrderBy(v => v.RunOrder ?? int.MaxValue))
            {
                if (!byId.ContainsKey(r.TransformerId))
                {
                    ThrowPipelineException("The pipeline stage '{0}' refers to a transformer that does not exist: {1}", stageId, r.TransformerId);
                }

                result.Add(byId[r.TransformerId]);
            }

            return result;
        }

        // Every transformer of every stage of the scenario's pipeline, in run order.
        private static List<TransformerRecord> GetPipelineTransformerRecords(Scenario scenario, DataStore store)
        {
            List<TransformerRecord> result = new List<TransformerRecord>();

            // Stages come in pipeline order, and each stage's transformers in their own run order.
            // A transformer used by two stages appears in the list twice.
            foreach (int stageId in GetPipelineStageIds(scenario, store))
            {
                result.AddRange(GetPipelineTransformersForStage(scenario, stageId, store));
            }

            return result;
        }

        internal static TransformerRecord GetPipelineTransformerById(int transformerId, Project project, DataStore store)
        {
            GetTransformerRecordsById(project, store, out Dictionary<int, TransformerRecord> byId);

            // An unknown id raises an argument error, unlike GetPipelineTransformerByName, which
            // returns null.
            if (!byId.ContainsKey(transformerId))
            {
                ThrowArgumentException("The transformer Id is not valid: {0}", transformerId);
            }

            return byId[transformerId];
        }

        // Null when the project has no transformer of that name.
        internal static TransformerRecord GetPipelineTransformerByName(string transformerName, Project project, DataStore store)
        {
            // The full name map is rebuilt on each call.
            Dictionary<string, TransformerRecord> d = GetPipelineTransformersByName(project, store);
            return d.ContainsKey(transformerName) ? d[transformerName] : null;
        }

        internal static Dictionary<string, TransformerRecord> GetPipelineTransformersByName(Project project, DataStore store)
        {
            Dictionary<string, TransformerRecord> d = new Dictionary<string, TransformerRecord>();

            // Keyed by Name; when two records share a name, the later one in stored order is kept.
            foreach (TransformerRecord r in GetTransformerRecordsById(project, store, out Dictionary<int, TransformerRecord> byId))
            {
                d[r.Name] = r;
            }

            return d;
        }

        internal static Dictionary<string, TransformerRecord> GetPipelineTransformersByDisplayName(Project project, DataStore store)
        {
            Dictionary<string, TransformerRecord> d = new Dictionary<string, TransformerRecord>();

            // Keyed by DisplayName, with a later record replacing an earlier one of the same
            // display name. GetNextTransformerName checks for a free name against a map of this
            // kind.
            foreach (TransformerRecord r in GetTransformerRecordsById(project, store, out Dictionary<int, TransformerRecord> byId))
            {
                d[r.DisplayName] = r;
            }

            return d;
        }

        /// <summary>
        /// The pipeline transformers of the library's packages, leaving out packages whose general
        /// status failed or is missing.
        /// </summary>
        internal static TransformerMetaDataCollection GetPossiblePipelineTransformers(Library library)
        {
            TransformerMetaDataCollection result = new TransformerMetaDataCollection();

            foreach (Package p in library.Packages)
            {
                if (p.GeneralStatusFailedOrMissing())
                {
                    continue;
                }

                foreach (TransformerMetaData meta in p.TransformerMetaData)
                {
                    // Packages are visited in library order and each transformer name is added
                    // once, so the first package that declares a pipeline transformer of that name
                    // supplies its metadata.
                    if (meta.IsPipeline && !result.Contains(meta.Name))
                    {
                        result.Add(meta);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the display name itself when no transformer uses it, else the name followed by
        /// the package name, numbered if that is taken too: "Run", "Run (pkg)", "Run (pkg) 2".
        /// </summary>
        internal static string GetNextTransformerName(string displayName, string packageName, Dictionary<string, TransformerRecord> byDisplayName)
        {
            if (!byDisplayName.ContainsKey(displayName))
            {
                return displayName;
            }

            string name = string.Format(CultureInfo.InvariantCulture, "{0} ({1})", displayName, packageName);
            string candidate = name;
            int n = 2;

            // n starts at 2, so the first numbered candidate ends in ' 2' and no ' 1' suffix is
            // produced. The loop runs until a candidate is not in the map.
            while (byDisplayName.ContainsKey(candidate))
            {
                candidate = string.Format(CultureInfo.InvariantCulture, "{0} {1}", name, n);
                n++;
            }

            return candidate;
        }

        // The sheets of the given pipeline type; sheets declared for both input and output count
        // for either.
        internal static DataSheetMetaDataCollection GetDataSheetMetaDataForTransformer(TransformerMetaData meta, PipelineDataSheetType dataSheetType)
        {
            DataSheetMetaDataCollection result = new DataSheetMetaDataCollection();

            foreach (PipelineDataSheetMetaData d in meta.PipelineDataSheetMetaData)
            {
                // A sheet of type Both matches either requested type. Sheets without metadata are
                // skipped, and each sheet name is added once.
                if ((d.DataSheetType == dataSheetType || d.DataSheetType == PipelineDataSheetType.Both) &&
                    d.DataSheetMetaData != null && !result.Contains(d.DataSheetMetaData.Name))
                {
                    result.Add(d.DataSheetMetaData);
                }
            }

            return result;
        }

        /// <summary>
        /// The data sheets named by the transformers of the scenario's pipeline, or null when the
        /// pipeline is empty (then nothing is left out of a result scenario).
        /// </summary>
        internal static DataSheetMetaDataCollection GetPipelineDataSheetMetaDataForResultScenario(Scenario scenario, DataStore store)
        {
            List<TransformerRecord> records = GetPipelineTransformerRecords(scenario, store);

            if (records.Count == 0)
            {
                return null;
            }

            DataSheetMetaDataCollection result = new DataSheetMetaDataCollection();

            foreach (TransformerRecord r in records)
            {
                // Transformers whose metadata the library does not have are skipped. Every
                // pipeline sheet is collected, input and output alike, each name once.
                TransformerMetaData meta = scenario.Library.GetTransformerMetaData(r.Name);

                if (meta == null)
                {
                    continue;
                }

                foreach (PipelineDataSheetMetaData d in meta.PipelineDataSheetMetaData)
                {
                    if (d.DataSheetMetaData != null && !result.Contains(d.DataSheetMetaData.Name))
                    {
                        result.Add(d.DataSheetMetaData);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The data feeds that hold the data sheets of the scenario's pipeline transformers. Null
        /// when there is no scenario or its pipeline is empty, meaning no feed is filtered out.
        /// </summary>
        internal static DataFeedMetaDataCollection GetPipelineDataFeedMetaData(Scenario scenario)
        {
            if (scenario == null)
            {
                return null;
            }

            DataSheetMetaDataCollection sheets;

            // A store is opened only to read the pipeline and is disposed before the feeds are
            // collected from the sheet metadata.
            using (DataStore store = scenario.Library.CreateDataStore())
            {
                sheets = GetPipelineDataSheetMetaDataForResultScenario(scenario, store);
            }

            if (sheets == null)
            {
                return null;
            }

            DataFeedMetaDataCollection result = new DataFeedMetaDataCollection();

            foreach (DataSheetMetaData m in sheets)
            {
                // Each feed is added once, in the order in which its first sheet appears.
                if (m.DataFeedMetaData != null && !result.Contains(m.DataFeedMetaData.Name))
                {
                    result.Add(m.DataFeedMetaData);
                }
            }

            return result;
        }

        #endregion

        #region Scenarios and Folders

        /// <summary>
        /// For a dependency, the feed of its most recent successful result is used when that
        /// result has data for the feed; otherwise the feed itself is returned.
        /// </summary>
        internal static DataFeed ChangeDataFeedForMostRecentResult(DataFeed feed, DataStore store)
        {
            Scenario scenario = feed.Scenario;

            // A feed with no scenario, or one that already belongs to a result, is returned
            // unchanged.
            if (scenario == null || scenario.IsResult)
            {
                return feed;
            }

            Scenario mostRecent = null;

            foreach (Scenario r in scenario.Results)
            {
                if (!r.IsDeleted && r.RunStatus == RunStatus.Success)
                {
                    // The successful, non-deleted result with the highest Id is taken as the most
                    // recent.
                    if (mostRecent == null || r.Id > mostRecent.Id)
                    {
                        mostRecent = r;
                    }
                }
            }

            if (mostRecent == null || !mostRecent.DataFeeds.Contains(feed.Name))
            {
                return feed;
            }

            DataFeed resultFeed = mostRecent.DataFeeds[feed.Name];
            // The result's feed is used only when HasDataCheckExternal finds data in it; an empty
            // result feed falls back to the dependency's own feed.
            return resultFeed.HasDataCheckExternal(store) ? resultFeed : feed;
        }

        // Multi-row scenario sheets can take records from several scenarios; the pipeline is never
        // merged.
        internal static bool DatasheetSupportsRecordDuplication(DataSheet ds)
        {
            return !ds.IsSingleRow && ds.DataScope == DataScope.Scenario && ds.Name != "core_Pipeline";
        }

        /// <summary>
        /// With merge dependencies on, the sheet of the scenario and of each of its dependencies
        /// (most recent result first where there is one) that holds data, in priority order; else
        /// just the sheet.
        /// </summary>
        internal static List<DataSheet> GetMergeDependencyDatasheets(Scenario scenario, DataSheet ds, DataStore store)
        {
            List<DataSheet> result = new List<DataSheet>();

            // When merging is off, or this feed is set to ignore dependencies, the scenario's own
            // sheet is the only source, whether or not it has data.
            if (!scenario.MergeDependencies || scenario.IgnoreDependencies.ContainsKey(ds.DataFeed.Name))
            {
                result.Add(ds);
                return result;
            }

            // The order is the scenario first, then its dependencies depth first, so earlier
            // entries take priority in the result.
            List<Scenario> hierarchy = new List<Scenario>();
            hierarchy.Add(scenario);
            AddDependencies(scenario, hierarchy);

            foreach (Scenario s in hierarchy)
            {
                if (!s.DataFeeds.Contains(ds.DataFeed.Name))
                {
                    continue;
                }

                DataFeed feed = s.DataFeeds[ds.DataFeed.Name];

                // The scenario's own feed is used as it is; only dependencies are swapped for
                // their latest successful result.
                if (s != scenario)
                {
                    feed = ChangeDataFeedForMostRecentResult(feed, store);
                }

                DataSheet sheet = feed.GetDataSheet(ds.Name);

                // Sheets without data are left out, so the result is empty when neither the
                // scenario nor any dependency holds data.
                if (sheet != null && sheet.HasDataCheckExternal(store) && !result.Contains(sheet))
                {
                    result.Add(sheet);
                }
            }

            return result;
        }

        // Depth first, each dependency once, deleted ones left out (as Scenario.PrioritizeDataFeeds).
        private static void AddDependencies(Scenario parent, List<Scenario> dependencies)
        {
            foreach (Scenario dependency in parent.Dependencies)
            {
                if (!dependency.IsDeleted)
                {
                    if (!dependencies.Contains(dependency))
                    {
                        dependencies.Add(dependency);
                    }

                    // Recursion continues into a dependency even when it is already listed, so a
                    // dependency reached twice is walked twice but added once.
                    AddDependencies(dependency, dependencies);
                }
            }
        }

        // The results selected (active) in the project, less the deleted ones.
        internal static ScenarioResultCollection GetActiveResultScenarios(Project project)
        {
            ScenarioResultCollection result = new ScenarioResultCollection();

            foreach (Scenario s in project.Results)
            {
                if (!s.IsDeleted && s.IsActive)
                {
                    result.Add(s);
                }
            }

            return result;
        }

        internal static ScenarioResultCollection GetPublishResultScenarios(Project project)
        {
            ScenarioResultCollection result = new ScenarioResultCollection();

            // Starts from the active, non-deleted results and keeps those whose parent scenario
            // exists and is not deleted.
            foreach (Scenario s in GetActiveResultScenarios(project))
            {
                if (IsParentPublishScenario(s))
                {
                    result.Add(s);
                }
            }

            return result;
        }

        // The parents of the results that are published, each once.
        internal static ScenarioCollection GetPublishParentScenarios(Project project)
        {
            ScenarioCollection result = new ScenarioCollection();

            foreach (Scenario s in GetPublishResultScenarios(project))
            {
                // Two published results of the same parent add that parent once, checked by parent
                // Id.
                if (!result.Contains(s.ParentScenario.Id))
                {
                    result.Add(s.ParentScenario);
                }
            }

            return result;
        }

        // A result can be published with its parent while that parent scenario still exists.
        internal static bool IsParentPublishScenario(Scenario scenario)
        {
            return scenario.IsResult && scenario.ParentScenario != null && !scenario.ParentScenario.IsDeleted;
        }

        internal static bool FolderCollectionContainsFolder(FolderCollection folders, Folder folder)
        {
            foreach (Folder f in folders)
            {
                // Searches the collection and all nested sub-folders depth first, stopping at the
                // first match.
                if (f == folder || FolderCollectionContainsFolder(f.Folders, folder))
                {
                    return true;
                }
            }

            return false;
        }

        // The project that holds the folder, at any depth, or null for a folder outside projects.
        internal static Project GetParentProjectForFolder(Folder folder)
        {
            foreach (Project p in folder.Library.Projects)
            {
                // Deleted projects are skipped; the first live project whose folder tree holds the
                // folder is returned.
                if (!p.IsDeleted && FolderCollectionContainsFolder(p.Folders, folder))
                {
                    return p;
                }
            }

            return null;
        }

        // True when the folder lies in a project and holds scenarios (in it or its sub-folders).
        internal static bool FolderContainsScenarioWithNoProject(Folder folder)
        {
            return GetParentProjectForFolder(folder) != null && FolderHasScenarios(folder);
        }

        private static bool FolderHasScenarios(Folder folder)
        {
            // The folder's own live scenarios are checked first, then its non-deleted sub-folders
            // recursively; deleted scenarios and folders do not count.
            if (folder.Scenarios.Any(s => !s.IsDeleted))
            {
                return true;
            }

            foreach (Folder f in folder.Folders)
            {
                if (!f.IsDeleted && FolderHasScenarios(f))
                {
                    return true;
                }
            }

            return false;
        }

        // A copy within one library reads from the target store itself.
        internal static DataStore GetOrCreateSourceStore(Library sourceLibrary, Library targetLibrary, DataStore targetStore)
        {
            if (sourceLibrary == targetLibrary)
            {
                // When the target store is returned, the caller must not dispose the source
                // separately; DisposeSourceStore handles that case.
                return targetStore;
            }

            return sourceLibrary.CreateDataStore();
        }

        internal static void DisposeSourceStore(DataStore sourceStore, DataStore targetStore)
        {
            // The source is disposed only when it is a separate store, and then the target, so a
            // shared store is disposed once. Either argument may be null.
            if (sourceStore != null && sourceStore != targetStore)
            {
                sourceStore.Dispose();
            }

            if (targetStore != null)
            {
                targetStore.Dispose();
            }
        }

        #endregion

        #region Visualizations

        private static DataSheet GetConfigurationSheet(Scenario scenario, Layout layout)
        {
            // Null when there is no layout or the layout has no configurationSheet property;
            // otherwise the scenario's sheet named by that property.
            if (layout == null || !layout.Properties.Contains("configurationSheet"))
            {
                return null;
            }

            return scenario.GetDataSheet(layout.Properties["configurationSheet"].Value);
        }

        private static int? GetRawDataValue(string aggregate, Scenario scenario, IEnumerable<DescriptorBase> yDescriptors, DescriptorBase xDescriptor,
            string columnName, int? transformerId, DataStore store, bool takeMin)
        {
            // Runs the aggregate over each descriptor sheet, the y descriptors and then the x
            // descriptor, keeping the smallest or largest non-null answer. Example: MIN gives 5 on
            // one sheet, null on another and 3 on a third, so the result is 3. If no sheet gives
            // an answer, the result is null.
            List<DescriptorBase> descriptors = new List<DescriptorBase>(yDescriptors);

            if (xDescriptor != null)
            {
                descriptors.Add(xDescriptor);
            }

            int? result = null;

            foreach (DescriptorBase d in descriptors)
            {
                DataSheet ds = scenario.GetDataSheet(d.DatasheetName);

                // A sheet that is missing, lacks the column or has no table in the store is
                // skipped rather than queried.
                if (ds == null || !ds.Columns.Contains(columnName) || !store.TableExists(ds.Name))
                {
                    continue;
                }

                // The column and table names are bracketed into the text, while the scenario and
                // transformer ids go in as parameters through ExecuteScenarioScalar, which adds
                // the WHERE clause.
                object value = ExecuteScenarioScalar(store, string.Format(CultureInfo.InvariantCulture,
                    "SELECT {0}([{1}]) FROM [{2}]", aggregate, columnName, ds.Name), scenario.Id,
                    ds.Columns.Contains(CoreConstants.TRANSFORMER_ID_COLUMN_NAME), transformerId);

                if (value != null && value != DBNull.Value)
                {
                    int v = Convert.ToInt32(value, CultureInfo.InvariantCulture);

                    if (result == null || (takeMin ? v < result.Value : v > result.Value))
                    {
                        result = v;
                    }
                }
            }

            return result;
        }

        // The lowest value of the column in the data of the descriptors' sheets for the scenario.
        private static int? GetRawDataMinValue(Scenario scenario, IEnumerable<DescriptorBase> yDescriptors, DescriptorBase xDescriptor,
            string columnName, int? transformerId, DataStore store)
        {
            return GetRawDataValue("MIN", scenario, yDescriptors, xDescriptor, columnName, transformerId, store, true);
        }

        private static int? GetRawDataMaxValue(Scenario scenario, IEnumerable<DescriptorBase> yDescriptors, DescriptorBase xDescriptor,
            string columnName, int? transformerId, DataStore store)
        {
            return GetRawDataValue("MAX", scenario, yDescriptors, xDescriptor, columnName, transformerId, store, false);
        }

        // Date timesteps are stored as OLE Automation day numbers (see DateTimeToOADateTimestep).
        private static DateTime? GetMinTimestepAsDateTime_PrivateDatasheet(Scenario scenario, IEnumerable<DescriptorBase> yDescriptors,
            DescriptorBase xDescriptor, string columnName, DataStore store)
        {
            // Null stays null; otherwise the stored day number comes back as a DateTime at
            // midnight of that day.
            int? value = GetRawDataMinValue(scenario, yDescriptors, xDescriptor, columnName, null, store);
            return value.HasValue ? (DateTime?)DateTime.FromOADate(value.Value) : null;
        }

        private static DateTime? GetMaxTimestepAsDateTime_PrivateDatasheet(Scenario scenario, IEnumerable<DescriptorBase> yDescriptors,
            DescriptorBase xDescriptor, string columnName, DataStore store)
        {
            int? value = GetRawDataMaxValue(scenario, yDescriptors, xDescriptor, columnName, null, store);
            return value.HasValue ? (DateTime?)DateTime.FromOADate(value.Value) : null;
        }

        // Without chosen transformers the only entry is null, meaning the rows with no transformer.
        internal static List<int?> GetYVariableTransformerList(Scenario scenario, List<int?> yTransformers, DataStore store)
        {
            if (yTransformers == null || yTransformers.Count == 0)
            {
                return new List<int?>() { null };
            }

            return yTransformers;
        }

        // True when the descriptor's sheet has rows for the scenario and the descriptor's transformer.
        internal static bool TransformerDataExists(ChartDescriptor descriptor, Scenario scenario, DataStore store)
        {
            DataSheet ds = scenario.GetDataSheet(descriptor.DatasheetName);

            // A missing sheet or table means no data. Otherwise rows are counted for the scenario,
            // and also for the descriptor's transformer when the sheet has a transformer id
            // column.
            if (ds == null || !store.TableExists(ds.Name))
            {
                return false;
            }

            object value = ExecuteScenarioScalar(store, string.Format(CultureInfo.InvariantCulture,
                "SELECT COUNT(*) FROM [{0}]", ds.Name), scenario.Id,
                ds.Columns.Contains(CoreConstants.TRANSFORMER_ID_COLUMN_NAME), descriptor.TransformerId);

            return Convert.ToInt32(value, CultureInfo.InvariantCulture) > 0;
        }

        // Runs a query over one scenario's rows (and one transformer's, where the sheet records it),
        // with the ids as parameters.
        private static object ExecuteScenarioScalar(DataStore store, string select, int scenarioId, bool byTransformer, int? transformerId)
        {
            using (DbCommand command = store.CreateCommand())
            {
                command.Connection = store.DatabaseConnection;
                // The select text must not already have a WHERE clause, since one is appended
                // here. With byTransformer, a null transformer id is matched with IS NULL, because
                // '= NULL' matches no row in SQL; @tid is still added, set to DBNull.
                command.CommandText = select + " WHERE [ScenarioId]=@sid";
                DbParameter sid = store.CreateParameter();
                sid.ParameterName = "@sid";
                sid.Value = scenarioId;
                command.Parameters.Add(sid);

                if (byTransformer)
                {
                    command.CommandText += (transformerId == null) ? " AND ([TransformerId] IS NULL)" : " AND ([TransformerId]=@tid)";
                    DbParameter tid = store.CreateParameter();
                    tid.ParameterName = "@tid";
                    tid.Value = (object)transformerId ?? DBNull.Value;
                    command.Parameters.Add(tid);
                }

                return command.ExecuteScalar();
            }
        }

        // True when the transformer writes an output sheet that records the transformer id.
        internal static bool TransformerSpecificOutputExists(string transformerName, Library library)
        {
            TransformerMetaData meta = library.GetTransformerMetaData(transformerName);

            if (meta == null)
            {
                return false;
            }

            foreach (PipelineDataSheetMetaData d in meta.PipelineDataSheetMetaData)
            {
                // Any sheet that is not input-only, so output and Both sheets alike, counts when
                // its metadata has a transformer id column. An unknown transformer gives false.
                if (d.DataSheetType != PipelineDataSheetType.Input && d.DataSheetMetaData != null && d.DataSheetMetaData.HasTransformerId)
                {
                    return true;
                }
            }

            return false;
        }

        internal static bool DataSheetHasTimeDimension(Project project, string dataSheetName)
        {
            // Read from the metadata: a scenario sheet is not found through the project.
            DataSheetMetaData ds = project.Library.GetDataSheetMetaData(dataSheetName);
            return ds != null && ds.DataSheetColumnMetaData.Contains("Timestep");
        }

        // Libraries whose timesteps are dates say so with the setting PelbeRex_DateTimeTimesteps=Yes.
        internal static bool IsDateTimeBasedLibrary(Library library)
        {
            // The comparison is exact and case-sensitive, so 'yes' or 'YES' does not turn the
            // setting on.
            return library.GetSettingValue("PelbeRex_DateTimeTimesteps") == "Yes";
        }

        internal static bool ColumnAttributeExists(DataSheetColumnMetaData m, string attributeName)
        {
            // An attribute counts as present only when GetBooleanProperty returns true for it, not
            // merely when the property set exists.
            return m.Properties != null && m.Properties.GetBooleanProperty(attributeName);
        }

        internal static ExternalFileType GetColumnFileType(DataSheet ds, string columnName)
        {
            DataSheetColumnMetaData m = ds.Columns[columnName].MetaData;

            // isRaster is checked first, so a column marked as both raster and image counts as
            // raster.
            if (ColumnAttributeExists(m, "isRaster"))
            {
                return ExternalFileType.Raster;
            }

            if (ColumnAttributeExists(m, "isImage"))
            {
                return ExternalFileType.Image;
            }

            return ExternalFileType.Other;
        }

        // The column named by the file column's bandFilterColumn property, or null.
        internal static string GetBandFilterColumn(DataSheet ds, string fileColName)
        {
            DataSheetColumn c = ds.Columns[fileColName];

            if (c.MetaData.Properties != null && c.MetaData.Properties.Contains("bandFilterColumn"))
            {
                string name = c.MetaData.Properties["bandFilterColumn"].Value;

                // A bandFilterColumn that names a column not in the sheet is treated as not set.
                if (ds.Columns.Contains(name))
                {
                    return name;
                }
            }

            return null;
        }

        // The data sheet that validates the band filter column (its Formula1), or null.
        internal static string GetBandFilterDatasheetName(DataSheet ds, string fileColName)
        {
            string filterColumn = GetBandFilterColumn(ds, fileColName);

            if (filterColumn == null)
            {
                return null;
            }

            DataSheetColumn c = ds.Columns[filterColumn];
            // A filter column validated any other way gives null, since only a sheet-validated
            // column names a sheet in Formula1.
            return (c.ValidationType == ColumnValidationType.IsDataSheet) ? c.Formula1 : null;
        }

        // The library's multiband grouping option (core_SpatialOption); None when not set.
        internal static MultiBandGrouping GetMultibandGrouping(Library library, string columnName)
        {
            DataSheet ds = library.GetDataSheet("core_SpatialOption");

            if (ds == null)
            {
                return MultiBandGrouping.None;
            }

            // The spatial option sheet is read through its single row. A missing sheet, row,
            // column or value each gives None.
            DataRow dr = ds.GetDataRow();

            if (dr == null || !dr.Table.Columns.Contains(columnName) || dr[columnName] == DBNull.Value)
            {
                return MultiBandGrouping.None;
            }

            return (MultiBandGrouping)Convert.ToInt32(dr[columnName], CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The grouping of a raster column's files: None while they are single-band (the band
        /// column holds no values), Undefined when the column has no band column or its files
        /// already carry bands.
        /// </summary>
        internal static MultiBandGrouping GetMultibandGrouping(DataSheet ds, string fileColName, DataStore store)
        {
            DataSheetColumn c = ds.Columns[fileColName];

            if (c.MetaData.Properties == null || !c.MetaData.Properties.Contains("bandColumn"))
            {
                return MultiBandGrouping.Undefined;
            }

            string bandColumn = c.MetaData.Properties["bandColumn"].Value;

            if (!ds.Columns.Contains(bandColumn))
            {
                return MultiBandGrouping.Undefined;
            }

            // ColumnHasData decides the result: any value in the band column gives Undefined, and
            // an empty band column gives None.
            return store.ColumnHasData(ds, bandColumn) ? MultiBandGrouping.Undefined : MultiBandGrouping.None;
        }

        // The sheet named in the project's chart publish filter (core_ChartPublishFilter), or null.
        internal static string GetPublishFilterSource(Project project)
        {
            DataSheet ds = project.GetDataSheet("core_ChartPublishFilter");

            if (ds == null)
            {
                return null;
            }

            DataRow dr = ds.GetDataRow();

            if (dr == null)
            {
                return null;
            }

            // An empty FilterSource is treated as unset and returns null, like a missing sheet or
            // row.
            string source = GetDataStr(dr, "FilterSource");
            return string.IsNullOrEmpty(source) ? null : source;
        }

        // The descriptor sheet's columns that are validated by the filter source sheet.
        internal static List<DataSheetColumn> GetColumnsWithFilterSourceReference(ChartDescriptor descriptor, string filterSource, Project project)
        {
            List<DataSheetColumn> result = new List<DataSheetColumn>();
            // The descriptor's sheet is taken from the library, not from a scenario, and Formula1
            // is compared ignoring case.
            DataSheet ds = project.Library.GetDataSheet(descriptor.DatasheetName);

            if (ds == null)
            {
                return result;
            }

            foreach (DataSheetColumn c in ds.Columns)
            {
                if (c.ValidationType == ColumnValidationType.IsDataSheet &&
                    string.Equals(c.Formula1, filterSource, StringComparison.OrdinalIgnoreCase))
                {
                    result.Add(c);
                }
            }

            return result;
        }

        // The descriptors, by id, whose sheet has a column validated by the filter source.
        internal static Dictionary<int, ChartDescriptor> GetDescriptorsForPublishFilter(ChartDescriptorCollection descriptors, string filterSource, Project project)
        {
            Dictionary<int, ChartDescriptor> result = new Dictionary<int, ChartDescriptor>();

            foreach (ChartDescriptor d in descriptors)
            {
                // Of the descriptors that share an Id, only the first is kept;
                // GetColumnsWithFilterSourceReference decides whether a descriptor qualifies.
                if (!result.ContainsKey(d.Id) && GetColumnsWithFilterSourceReference(d, filterSource, project).Count > 0)
                {
                    result.Add(d.Id, d);
                }
            }

            return result;
        }

        /// <summary>
        /// Removes the choices that name a variable no package layout holds any more, or a
        /// transformer no package has; for example after a package is removed.
        /// </summary>
        internal static void PurgeUnreferencedCriteria(Library library, CriteriaBase criteria)
        {
            HashSet<string> variables = new HashSet<string>();
            HashSet<string> transformers = new HashSet<string>();

            // Names go into the sets upper-cased, taken from every package's chart, map and image
            // layouts, nested items included.
            foreach (Package p in library.Packages)
            {
                foreach (Layout layout in new Layout[] { p.ChartVariableLayout, p.MapVariableLayout, p.ImageVariableLayout })
                {
                    if (layout != null)
                    {
                        AddLayoutItemNames(layout.Items, variables);
                    }
                }

                foreach (TransformerMetaData t in p.TransformerMetaData)
                {
                    transformers.Add(t.Name.ToUpper());
                }
            }

            // ToList copies the choices, so removing from criteria inside the loop does not
            // disturb the iteration.
            foreach (string choice in criteria.Choices.ToList())
            {
                bool referenced;

                // A transformer choice compares the text after 'TRANSFORMER-', and any other
                // choice the text before its first hyphen. Example: 'PKG_VAR-3' checks PKG_VAR,
                // and 'TRANSFORMER-PKG_RUN' checks PKG_RUN. The sets hold upper-case names and
                // compare case-sensitively, so only upper-case choices can match.
                if (choice.StartsWith("TRANSFORMER-", StringComparison.Ordinal))
                {
                    referenced = transformers.Contains(choice.Substring("TRANSFORMER-".Length));
                }
                else
                {
                    int i = choice.IndexOf('-');
                    referenced = variables.Contains(i < 0 ? choice : choice.Substring(0, i));
                }

                if (!referenced)
                {
                    criteria.Remove(choice);
                }
            }
        }

        private static void AddLayoutItemNames(LayoutItemCollection items, HashSet<string> names)
        {
            foreach (LayoutItem item in items)
            {
                // Every item, group or not, adds its name before its children are walked.
                names.Add(item.Name.ToUpper());
                AddLayoutItemNames(item.Items, names);
            }
        }

        #endregion
    }
}
