/*
 * Implements the console's delete-data, export and import commands for datasheets in a library.
 * Each command opens the library and finds the target datasheet from its metadata scope: straight
 * from the library, through a project (--pid) or through a scenario (--sid). It then deletes rows,
 * hands the sheet to a DataProvider, or builds SQL SELECT text for it. Export has three paths: a
 * single-sheet provider export, a query-only path that writes SQL to a file or standard output,
 * and a bulk export of the library, project and scenario sheets to a folder. The query builder
 * chains column selection, alias assignment, SELECT expressions, LEFT JOINs to validation sheets
 * and a WHERE filter. Confirmed deletions and imports end with lib.Save, while the export methods
 * here never call it.
 */
using System;
using System.IO;
using System.Data;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Linq;
using PelbeRex.Core;
using ColumnExport;

namespace PelbeRexConsoleApp
{
    partial class ConsoleCommands : PelbeRexConsole
    {
        /// <summary>
        /// Deletes either every row of the resolved datasheet or only the rows picked by --ids,
        /// then saves the library. All argument checks run before the confirmation prompt,
        /// including the primary-key check for --ids and the --pid or --sid lookup, so a bad
        /// command fails without asking. If the user declines, the method returns before reading
        /// rows or saving.
        /// </summary>
        private void DeleteData()
        {
            Library lib = OpenLibrary();

            DataSheetMetaData metaData = GetDataSheetMetaDataFromArguments(lib);
            DataScope scope = metaData.DataFeedMetaData.DataScope;

            string idsArg = GetArgument("ids");
            IEnumerable<Int32> databaseIds = null;

            // --ids is optional. When it is absent, databaseIds stays null, and that null later
            // selects the delete-all branch.
            if (idsArg != null)
            {
                databaseIds = GetMultiDatabaseIdArgument("ids");

                // Picking rows by Id needs a primary key column, so on a sheet without one only a
                // full delete is possible.
                if (metaData.PrimaryKeyColumnName == null)
                {
                    CoreShared.ThrowArgumentException("The --ids argument cannot be used because the datasheet has no primary key.");
                }
            }

            DataSheet sheet;

            // The scope decides which container supplies the sheet. Library sheets come from the
            // library, project sheets need --pid, and every other scope falls through to the
            // scenario branch and needs --sid.
            if (scope == DataScope.Library)
            {
                sheet = lib.GetDataSheet(metaData.Name);
            }
            else if (scope == DataScope.Project)
            {
                Int32 pid = GetDatabaseIdArgument("pid");
                sheet = GetProject(pid, lib).GetDataSheet(metaData.Name);
            }
            else
            {
                Int32 sid = GetDatabaseIdArgument("sid");
                sheet = GetScenario(sid, lib).GetDataSheet(metaData.Name);
            }

            bool yes = PromptUserYesNo("Are you sure you want to delete the specified data?");
            if (yes == false) return;

            List<DataRow> rows;

            // A null id set (no --ids) selects every row of the sheet; otherwise the rows are
            // chosen from the parsed ids.
            if (databaseIds == null)
            {
                rows = CoreShared.GetAllRows(sheet);
            }
            else
            {
                rows = CoreShared.GetMatchingRows(sheet, databaseIds);
            }

            // DeleteRows is skipped when nothing was selected, but the library is still saved
            // below.
            if (rows.Count > 0)
            {
                sheet.DeleteRows(rows);
            }

            lib.Save();
        }

        private static void PrintDeleteHelp()
        {
            Console.WriteLine("Deletes an item");
            Console.WriteLine("usage: --delete [arguments]");
            Console.WriteLine();
            Console.WriteLine("  --library   Deletes a library.");
            Console.WriteLine("  --folder    Deletes a folder.");
            Console.WriteLine("  --project   Deletes a project.");
            Console.WriteLine("  --scenario  Deletes a scenario.");
            Console.WriteLine("  --extref    Deletes an external data reference.");
            Console.WriteLine("  --data      Deletes data from a datasheet.");
            Console.WriteLine("  --help      Prints help for an argument.");
        }

        private static void PrintDeleteLibraryHelp()
        {
            Console.WriteLine("Deletes a library");
            Console.WriteLine("usage: --delete --library [arguments]");
            Console.WriteLine();
            Console.WriteLine("  --lib=name        The library file name.");
            Console.WriteLine("  --delcustdata     Deletes existing custom data folder.           [Default=N]");
            Console.WriteLine("  --delcustextdata  Deletes existing custom external data folder.  [Default=N]");
            Console.WriteLine("  --delcusttemp     Deletes existing custom temporary folder.      [Default=N]");
            Console.WriteLine("  --delrelback      Deletes existing relative backup folder.       [Default=N]");
            Console.WriteLine("  --delcustback     Deletes existing custom backup folder.         [Default=N]");
            Console.WriteLine("  --delrelpub       Deletes existing relative publish folder.      [Default=N]");
            Console.WriteLine("  --delcustpub      Deletes existing custom publish folder.        [Default=N]");
            Console.WriteLine("  --force           Deletes without prompting.");
            Console.WriteLine();
            Console.WriteLine("Examples:");
            Console.WriteLine("  --delete --library --lib=test.ssim");
            Console.WriteLine("  --delete --library --lib=test.ssim --force");
            Console.WriteLine("  --delete --library --lib=test.ssim --delcustdata --delcustpub --force");
        }

        private static void PrintDeleteFolderHelp()
        {
            Console.WriteLine("Deletes a folder");
            Console.WriteLine("usage: --delete --folder [arguments]");
            Console.WriteLine();
            Console.WriteLine("  --lib=name  The library file name.");
            Console.WriteLine("  --fid=id    The Id of the folder.");
            Console.WriteLine("  --force     Deletes without prompting.");
            Console.WriteLine();
            Console.WriteLine("Examples:");
            Console.WriteLine("  --delete --folder --lib=test.ssim --fid=123");
            Console.WriteLine("  --delete --folder --lib=test.ssim --fid=123 --force");
        }

        private static void PrintDeleteProjectHelp()
        {
            Console.WriteLine("Deletes a project");
            Console.WriteLine("usage: --delete --project [arguments]");
            Console.WriteLine();
            Console.WriteLine("  --lib=name  The library file name.");
            Console.WriteLine("  --pid=id    The Id of the project.");
            Console.WriteLine("  --force     Deletes without prompting.");
            Console.WriteLine();
            Console.WriteLine("Examples:");
            Console.WriteLine("  --delete --project --lib=test.ssim --pid=123");
            Console.WriteLine("  --delete --project --lib=test.ssim --pid=123 --force");
        }

        private static void PrintDeleteScenarioHelp()
        {
            Console.WriteLine("Deletes a scenario");
            Console.WriteLine("usage: --delete --scenario [arguments]");
            Console.WriteLine();
            Console.WriteLine("  --lib=name  The library file name.");
            Console.WriteLine("  --sid=id    The Id of the scenario.");
            Console.WriteLine("  --force     Deletes without prompting.");
            Console.WriteLine();
            Console.WriteLine("Examples:");
            Console.WriteLine("  --delete --scenario --lib=test.ssim --sid=123");
            Console.WriteLine("  --delete --scenario --lib=test.ssim --sid=123 --force");
        }

        /// <summary>
        /// Help for DeleteData. --ids takes a comma-separated list that must be quoted when it
        /// holds more than one id, as the second example shows.
        /// </summary>
        private static void PrintDeleteDataHelp()
        {
            Console.WriteLine("Deletes data from a data sheet");
            Console.WriteLine("usage: --delete --data [arguments]");
            Console.WriteLine();
            Console.WriteLine("  --lib=name    The library file name.");
            Console.WriteLine("  --sheet=name  The data sheet name.");
            Console.WriteLine("  --pid/sid=id  The project or scenario Id.                  [Required if not library sheet]");
            Console.WriteLine("  --ids=ids     The primary key Ids for the rows to delete.  [Optional. Multiple Ids must be enclosed in quotes.]");
            Console.WriteLine("  --force       Deletes without prompting.");
            Console.WriteLine();
            Console.WriteLine("Examples:");
            Console.WriteLine("  --delete --data --lib=test.ssim --sheet=name --sid=123");
            Console.WriteLine("  --delete --data --lib=test.ssim --sheet=name --pid=123 --ids=\"1,2,3\"");
        }

        private void Export()
        {
            // --help returns before any library is opened.
            if (Help == true)
            {
                PrintExportHelp();
                return;
            }

            ExportSingleOrBulk();
        }

        /// <summary>
        /// --bulk is tested before --bulkforce, so when both are given the bulk export stops at the
        /// first failing sheet instead of skipping errors.
        /// </summary>
        private void ExportSingleOrBulk()
        {
            if (IsSwitchArgument("bulk") == true)
            {
                ExportBulk(false);
            }
            else if (IsSwitchArgument("bulkforce") == true)
            {
                ExportBulk(true);
            }
            else
            {
                ExportSheet();
            }
        }

        /// <summary>
        /// Exports one datasheet. It goes either through a DataProvider chosen for the output file
        /// or, with --queryonly, as SQL text built by BuildExportQuery. The validation-sheet file
        /// check runs before the sheet is resolved, so that error comes before any --pid or --sid
        /// lookup.
        /// </summary>
        private void ExportSheet()
        {
            string outputFile = GetArgument("file");
            string filterCol = GetArgument("filtercol");

            Library lib = OpenLibrary();

            DataSheetMetaData metaData = GetDataSheetMetaDataFromArguments(lib);
            DataScope scope = metaData.DataFeedMetaData.DataScope;

            bool colsWithData = IsSwitchArgument("colswithdata");
            bool includePk = IsSwitchArgument("includepk");
            bool schemaOnly = IsSwitchArgument("schemaonly");
            bool queryOnly = IsSwitchArgument("queryonly");
            bool exportValSheets = IsSwitchArgument("valsheets");
            bool exportValSheetsOnly = IsSwitchArgument("valsheetsonly");
            bool exportExtFilePaths = IsSwitchArgument("extfilepaths");
            bool rawValues = IsSwitchArgument("rawvalues");
            bool pretty = IsSwitchArgument("pretty");

            // Only when --file was given is the name replaced by GetOutputFileName's result. A
            // null name means standard output on the query-only path.
            if (outputFile != null)
            {
                outputFile = GetOutputFileName();
            }

            // --valsheetsonly implies --valsheets, so the file-name requirement below covers both
            // switches.
            if (exportValSheetsOnly == true)
            {
                exportValSheets = true;
            }

            if (exportValSheets == true && outputFile == null)
            {
                CoreShared.ThrowArgumentException("A file name is required when exporting validation sheets.");
            }

            DataSheet sheet;

            if (scope == DataScope.Library)
            {
                sheet = lib.GetDataSheet(metaData.Name);
            }
            else if (scope == DataScope.Project)
            {
                Int32 pid = GetDatabaseIdArgument("pid");
                sheet = GetProject(pid, lib).GetDataSheet(metaData.Name);
            }
            else
            {
                Int32 sid = GetDatabaseIdArgument("sid");
                sheet = GetScenario(sid, lib).GetDataSheet(metaData.Name);
            }

            // The query-only path returns before any DataProvider is created, so --schemaonly,
            // --valsheets, --valsheetsonly and --extfilepaths have no effect there. Only the file,
            // filter, key, column and formatting options reach the query builder.
            if (queryOnly == true)
            {
                WriteExportOutput(sheet, outputFile, filterCol, includePk, colsWithData, rawValues, pretty);
                return;
            }

            DataProvider provider = GetDataProvider(outputFile, lib);

            // Force follows the command's --force state here, unlike the bulk path, which always
            // sets it to true.
            provider.Force = Force;
            provider.ExportPrimaryKeys = includePk;
            provider.ExportColumnsWithData = colsWithData;
            provider.ExportSchemaOnly = schemaOnly;
            provider.ExportValidationSheets = exportValSheets;
            provider.ExportValidationSheetsOnly = exportValSheetsOnly;
            provider.ExportExternalFilePaths = exportExtFilePaths;
            provider.ExportRawValues = rawValues;
            // The provider gets the filter without the sheet-name prefix: --filtercol=StratumId=3
            // becomes StratumId=3, whereas the SQL path writes SheetName.StratumId=3.
            provider.ColumnFilter = BuildColumnFilter(sheet, filterCol, false);
            provider.Pretty = pretty;

            provider.Export(outputFile, sheet);
        }

        /// <summary>
        /// Writes every datasheet gathered from the library, from the project of the --sid scenario
        /// and from that scenario, one file per sheet in the output folder. ignoreError is true
        /// only for --bulkforce; then a sheet whose export throws is skipped and the loop goes on.
        /// Otherwise the first exception propagates and later sheets are not written, while files
        /// already written stay in the folder.
        /// </summary>
        private void ExportBulk(bool ignoreError)
        {
            Library lib = OpenLibrary();

            string folderPath = GetOutputFolderName();

            Scenario scenario = GetScenario(GetDatabaseIdArgument("sid"), lib);

            bool colsWithData = IsSwitchArgument("colswithdata");
            bool includePk = IsSwitchArgument("includepk");
            bool exportValSheets = IsSwitchArgument("valsheets");
            bool exportValSheetsOnly = IsSwitchArgument("valsheetsonly");
            bool exportExtFilePaths = IsSwitchArgument("extfilepaths");
            bool rawValues = IsSwitchArgument("rawvalues");
            bool pretty = IsSwitchArgument("pretty");

            string providerArg = GetArgument("provider");

            // Bulk export accepts only the two core providers and defaults to CSV. The chosen name
            // also fixes the file extension below.
            string provider = "core_csv";

            if (providerArg != null)
            {
                if (providerArg != "core_csv" && providerArg != "core_json")
                {
                    CoreShared.ThrowArgumentException("The provider must be '{0}' or '{1}' when doing a bulk export.", "core_csv", "core_json");
                }

                provider = providerArg;
            }

            DataProvider p = lib.CreateDataProvider(provider);

            // Force is set unconditionally, whatever --force says. ExportSchemaOnly and
            // ColumnFilter are never set in bulk mode, so --schemaonly and --filtercol are not
            // applied here.
            p.Force = true;
            p.ExportPrimaryKeys = includePk;
            p.ExportColumnsWithData = colsWithData;
            p.ExportValidationSheets = exportValSheets;
            p.ExportValidationSheetsOnly = exportValSheetsOnly;
            p.ExportExternalFilePaths = exportExtFilePaths;
            p.ExportRawValues = rawValues;
            p.Pretty = pretty;
            p.IsBulk = true;

            // The holder is passed by ref to each CollectExportSheets call so all sheets build up
            // in one list, in library, project, scenario order.
            ExportSheetsHolder bulkExportData = new ExportSheetsHolder();

            bulkExportData.ExportSheets = new List<DataSheet>();

            // The store is disposed once collection finishes, before any file is written.
            using (DataStore store = lib.CreateDataStore())
            {
                CollectExportSheets(lib.DataFeeds, store, ref bulkExportData);
                CollectExportSheets(scenario.Project.DataFeeds, store, ref bulkExportData);
                CollectExportSheets(scenario.DataFeeds, store, ref bulkExportData);
            }

            // Any provider other than core_csv can only be core_json here, because of the check
            // above.
            string fileExt = provider == "core_csv" ? ".csv" : ".json";

            foreach (DataSheet sheet in bulkExportData.ExportSheets)
            {
                // Each file name is the sheet name plus the extension: a sheet named Stratum
                // exported as JSON goes to Stratum.json inside the folder.
                string tempFilePath = Path.Combine(folderPath, sheet.Name + fileExt);

                try
                {
                    p.Export(tempFilePath, sheet);
                }
                catch (Exception)
                {
                    // The bare throw rethrows the caught exception with its original stack trace.
                    if (ignoreError == false)
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Turns a --filtercol value of the form Column=Value into a Column=Id condition, or
        /// returns null when no filter was given. The column must exist and hold Int32 values. A
        /// value that parses as an integer is used as is. Otherwise, for a column validated by
        /// another datasheet, the text must be in the column's validation table and is replaced by
        /// what GetValue returns for it. With addPrefix, sheet Transitions and StratumId=4 give
        /// Transitions.StratumId=4.
        /// </summary>
        private static string BuildColumnFilter(DataSheet sheet, string filterCol, bool addPrefix)
        {
            if (filterCol == null)
            {
                return null;
            }

            // Splitting on every '=' gives more than two parts for a value containing '=', and one
            // part when '=' is missing; both are rejected.
            string[] v = filterCol.Split(new string[] { "=" }, StringSplitOptions.None);

            if (v.Length != 2)
            {
                CoreShared.ThrowArgumentException("--filtercol argument is not valid.");
            }

            string colName = v[0];
            string colValue = v[1];

            if (sheet.Columns.Contains(colName) == false)
            {
                CoreShared.ThrowArgumentException("--filtercol not found: {0}", colName);
            }

            DataSheetColumn col = sheet.Columns[colName];

            if (col.DataType != typeof(Int32))
            {
                CoreShared.ThrowArgumentException("--filtercol must be of type integer: {0}.", col.Name);
            }

            string retv = null;
            Int32 val;

            // Numeric text is tried first even for validated columns, so a display name that looks
            // like a number is treated as an Id.
            if (Int32.TryParse(colValue.ToString(), out val) == true)
            {
                retv = String.Format("{0}={1}", col.Name, val);
            }
            else if (col.ValidationType == ColumnValidationType.IsDataSheet && col.ValidationTable.ContainsValue(colValue) == true)
            {
                retv = String.Format("{0}={1}", col.Name, col.ValidationTable.GetValue(colValue));
            }
            else
            {
                CoreShared.ThrowArgumentException("Cannot find a value for: {0}", colValue);
            }

            // The prefix qualifies the column in SQL, where joined validation sheets share the
            // query.
            if (addPrefix == true)
            {
                retv = String.Format(CultureInfo.InvariantCulture, "{0}.{1}", sheet.Name, retv);
            }

            return retv;

        }

        /// <summary>
        /// Writes the SELECT text from BuildExportQuery to standard output when the file name is
        /// null, or to the given file otherwise. The output file is checked, and deleted with
        /// --force, before the query is built, so an existing file without --force fails early.
        /// </summary>
        private void WriteExportOutput(DataSheet sheet, string fileName, string filterCol, bool includePk, bool colsWithData, bool rawValues, bool pretty)
        {
            // File.Exists(null) returns false, so the standard-output case passes this check.
            ValidateOutputFile(fileName);

            string query = BuildExportQuery(sheet, filterCol, includePk, colsWithData, rawValues, pretty);

            if (fileName == null)
            {
                using (StreamWriter consoleWriter = new StreamWriter(System.Console.OpenStandardOutput()))
                {
                    consoleWriter.Write(query);
                }
            }
            else
            {
                using (StreamWriter file = new StreamWriter(fileName))
                {
                    file.Write(query);
                }
            }
        }

        /// <summary>
        /// Builds one SQL SELECT for the sheet. It holds an expression per exported column, FROM
        /// the sheet, a LEFT JOIN per datasheet-validated column unless raw values are asked for,
        /// and a WHERE from the scope and column filters. Example for scenario 12, sheet S with
        /// plain column A and column B validated by sheet V, without --pretty: SELECT [S].A AS A,
        /// V.&lt;display member&gt; AS B FROM [S] LEFT JOIN [V] AS V ON [S].B = V.&lt;value
        /// member&gt; WHERE [S].ScenarioId=12.
        /// </summary>
        private static string BuildExportQuery(DataSheet sheet, string filterCol, bool includePk, bool colsWithData, bool rawValues, bool pretty)
        {
            StringBuilder sb = new StringBuilder();

            string scopeClause = GetScopeFilter(sheet);
            string filterClause = BuildColumnFilter(sheet, filterCol, true);

            // When both are present, scenario 12 with filter S.StratumId=4 gives
            // ([S].ScenarioId=12 AND S.StratumId=4). A library sheet has no scope clause, so the
            // filter alone becomes the WHERE condition.
            if (scopeClause != null && filterCol != null)
            {
                scopeClause = string.Format("({0} AND {1})", scopeClause, filterClause);
            }
            else if (filterClause != null)
            {
                scopeClause = filterClause;
            }

            List<ColumnSheetPair> columns = GetColumnBindings(sheet, includePk, colsWithData);

            // An empty column list would make an empty SELECT list. With --colswithdata, columns
            // without data were dropped, hence the hint to retry without column filters.
            if (columns.Count == 0)
            {
                if (colsWithData == true)
                {
                    CoreShared.ThrowArgumentException("No columns found for datasheet.  Try again with no column filters.");
                }
                else
                {
                    CoreShared.ThrowArgumentException("No columns found for datasheet.");
                }
            }

            AppendQueryPart(sb, "SELECT", pretty);

            for (int i = 0; i < columns.Count; i++)
            {
                // Every column but the last gets a trailing comma.
                string comma = i < columns.Count - 1 ? "," : null;

                string colText = BuildSelectExpression(columns[i], rawValues);

                AppendQueryPart(sb, colText + comma, pretty);
            }

            string fromClause = String.Format(CultureInfo.InvariantCulture, "FROM [{0}]", sheet.Name);

            AppendQueryPart(sb, fromClause, pretty);

            // Joins are needed only for translated display values; raw mode selects the stored
            // values directly and adds no joins.
            if (rawValues == false)
            {
                for (int i = 0; i < columns.Count; i++)
                {
                    string joinText = BuildJoinClause(columns[i]);

                    if (joinText != null)
                    {
                        AppendQueryPart(sb, joinText, pretty);
                    }
                }
            }

            if (scopeClause != null)
            {
                string scopeFilterClause = String.Format(CultureInfo.InvariantCulture, "WHERE {0}", scopeClause);

                AppendQueryPart(sb, scopeFilterClause, pretty);
            }

            // Each part ends with a space, plus a newline when pretty. Trimming newline characters
            // first and then spaces removes that tail from the last part.
            string retv = sb.ToString().TrimEnd(Environment.NewLine.ToCharArray());
            retv = retv.TrimEnd();

            return retv;
        }
        
        /// <summary>
        /// Picks the columns to export in the sheet's own column order. Primary-key columns are
        /// included only with includePk. Every other column goes through ShouldIncludeColumn, which
        /// consults the store only when colsWithData is set. The store is opened from the sheet's
        /// library and disposed when the loop ends.
        /// </summary>
        private static DataSheetColumnCollection GetExportColumns(DataSheet sheet, bool includePk, bool colsWithData)
        {
            DataSheetColumnCollection retv = new DataSheetColumnCollection();

            using (DataStore store = sheet.Library.CreateDataStore())
            {
                foreach (DataSheetColumn col in sheet.Columns)
                {
                    if (col.IsPrimaryKey == true)
                    {
                        if (includePk == true)
                        {
                            retv.Add(col);
                        }
                    }
                    else if (ShouldIncludeColumn(col, store, colsWithData) == true)
                    {
                        retv.Add(col);
                    }
                }
            }

            return retv;
        }

        /// <summary>
        /// Pairs each exported column with the name the query uses for it. A column validated by
        /// another datasheet gets an alias based on that sheet's name (Formula1), unique across the
        /// query. Two columns validated by the same sheet therefore join it twice, as Stratum and
        /// Stratum2. Other columns are bound under their own name. The alias serves both as the
        /// JOIN alias and as the qualifier of the SELECT expression.
        /// </summary>
        private static List<ColumnSheetPair> GetColumnBindings(DataSheet sheet, bool includePk, bool colsWithData)
        {
            List<ColumnSheetPair> retv = new List<ColumnSheetPair>();
            Dictionary<string, bool> aliases = new Dictionary<string, bool>();

            DataSheetColumnCollection cols = GetExportColumns(sheet, includePk, colsWithData);

            for (int i = 0; i < cols.Count; i++)
            {
                DataSheetColumn col = cols[i];

                if (col.ValidationType == ColumnValidationType.IsDataSheet)
                {
                    string alias = MakeUniqueAlias(col.Formula1, aliases);

                    ColumnSheetPair item = new ColumnSheetPair(alias, col);

                    if (aliases.ContainsKey(alias) == false)
                    {
                        aliases.Add(alias, true);
                    }

                    retv.Add(item);
                }
                else
                {
                    retv.Add(new ColumnSheetPair(col.Name, col));
                }
            }

            return retv;
        }

        /// <summary>
        /// Returns primary when it is unused; otherwise it appends the first free number, starting
        /// at 2. With Stratum and Stratum2 taken, the result is Stratum3. The caller records the
        /// result in aliases.
        /// </summary>
        private static string MakeUniqueAlias(string primary, Dictionary<string, bool> aliases)
        {
            Int32 n = 1;
            string retstr = primary;

            while (aliases.ContainsKey(retstr) == true)
            {
                n++;
                retstr = String.Format(CultureInfo.InvariantCulture, "{0}{1}", primary, n);
            }

            return retstr;
        }

        /// <summary>
        /// Returns null for columns not validated by a datasheet. Otherwise it joins the validation
        /// sheet, found by Formula1 in the column's project, under the pair's alias, and matches
        /// the column's stored value to that sheet's ValueMember. A LEFT JOIN keeps rows whose
        /// value is null or has no match, and their display value comes out NULL.
        /// </summary>
        private static string BuildJoinClause(ColumnSheetPair column)
        {
            DataSheetColumn col = column.Column;

            if (col.ValidationType != ColumnValidationType.IsDataSheet)
            {
                return null;
            }

            DataSheet valSheet = col.DataSheet.Project.GetDataSheet(col.Formula1);

            string retv = String.Format(CultureInfo.InvariantCulture, "LEFT JOIN [{0}] AS {1} ON [{2}].{3} = {4}.{5}",
                valSheet.Name, column.Name, col.DataSheet.Name, col.Name, column.Name,
                valSheet.ValueMember);

            return retv;
        }

        /// <summary>
        /// Chooses how one column appears in the SELECT list, always renamed to the column's own
        /// name with AS. Four cases are tried in order: datasheet-validated (display member read
        /// through the join alias), list-validated (a CASE mapping stored values to display text),
        /// boolean (Yes or No) and everything else (the column qualified by its sheet). With
        /// rawValues the first two cases are skipped, but booleans are still translated.
        /// </summary>
        private static string BuildSelectExpression(ColumnSheetPair column, bool rawValues)
        {
            DataSheetColumn col = column.Column;

            if (col.ValidationType == ColumnValidationType.IsDataSheet && rawValues == false)
            {
                DataSheet valSheet = col.DataSheet.Project.GetDataSheet(col.Formula1);

                string retv = String.Format(CultureInfo.InvariantCulture, "{0}.{1} AS {2}",
                    column.Name, valSheet.DisplayMember, col.Name);

                return retv;
            }
            else if (col.ValidationType == ColumnValidationType.IsList && rawValues == false)
            {
                StringBuilder sb = new StringBuilder();

                DataTable valTable = col.ValidationTable.DataSource;
                string valTableValueMember = col.ValidationTable.ValueMember;
                string valTableDisplayMember = col.ValidationTable.DisplayMember;

                // A value missing from the validation table also yields NULL, since the CASE has
                // no ELSE.
                sb.AppendFormat("CASE WHEN {0} IS NULL THEN NULL ", col.Name);

                foreach (DataRow r in valTable.Rows)
                {
                    // Value members are written unquoted, while display texts are single-quoted
                    // with inner quotes doubled: value 3 shown as Type A's gives WHEN Col = 3 THEN
                    // 'Type A''s'.
                    sb.AppendFormat("WHEN {0} = {1} THEN '{2}' ", col.Name, r[valTableValueMember], r[valTableDisplayMember].ToString().Replace("'", "''"));
                }

                sb.AppendFormat("END AS {0}", col.Name);

                string retv = sb.ToString();

                return retv;
            }
            else if (col.DataType == typeof(bool))
            {
                StringBuilder sb = new StringBuilder();

                sb.AppendFormat("CASE WHEN {0} IS NULL THEN NULL ", col.Name);
                // Only 0 maps to No; any other non-null value falls to the ELSE and reads Yes.
                sb.AppendFormat("WHEN {0} = 0 THEN '{1}' ", col.Name, "No");
                sb.AppendFormat("ELSE '{0}' ", "Yes");
                sb.AppendFormat("END AS {0}", col.Name);

                return sb.ToString();
            }
            else
            {
                string retval = String.Format(CultureInfo.InvariantCulture, "[{0}].{1} AS {2}", col.DataSheet.Name, col.Name, col.Name);
                return retval;
            }
        }

        /// <summary>
        /// Produces, for example, [Transitions].ProjectId=5 for a sheet whose data feed belongs to
        /// project 5.
        /// </summary>
        private static string BuildProjectFilter(DataSheet sheet)
        {
            string retv = String.Format(CultureInfo.InvariantCulture, "[{0}].{1}={2}", sheet.Name,
                "ProjectId", sheet.DataFeed.Project.Id);

            return retv;
        }

        /// <summary>
        /// Produces, for example, [Transitions].ScenarioId=12 for a sheet whose data feed belongs
        /// to scenario 12.
        /// </summary>
        private static string BuildScenarioFilter(DataSheet sheet)
        {
            string retv = String.Format(CultureInfo.InvariantCulture, "[{0}].{1}={2}", sheet.Name,
                "ScenarioId", sheet.DataFeed.Scenario.Id);

            return retv;
        }

        /// <summary>
        /// Sheets of any other scope, such as library sheets, get null, so their query has no scope
        /// condition and BuildExportQuery uses only the column filter, if any.
        /// </summary>
        protected static string GetScopeFilter(DataSheet sheet)
        {
            if (sheet.DataScope == DataScope.Project)
            {
                return BuildProjectFilter(sheet);
            }
            else if (sheet.DataScope == DataScope.Scenario)
            {
                return BuildScenarioFilter(sheet);
            }

            return null;
        }

        /// <summary>
        /// Callers pass the --colswithdata switch as this flag. When it is false, every column
        /// passes without touching the store. When it is true, a column passes only if
        /// store.ColumnHasData reports data for it in its sheet.
        /// </summary>
        private static bool ShouldIncludeColumn(DataSheetColumn col, DataStore store, bool exportSchemaOnly)
        {
            if (exportSchemaOnly == false)
            {
                return true;
            }

            bool retv = store.ColumnHasData(col.DataSheet, col.Name);

            return retv;
        }

        /// <summary>
        /// An existing file is deleted with --force and otherwise rejected; a missing file or a
        /// null name passes.
        /// </summary>
        private void ValidateOutputFile(string fileName)
        {
            if (File.Exists(fileName) == true)
            {
                if (Force == true)
                {
                    File.Delete(fileName);
                }
                else
                {
                    CoreShared.ThrowArgumentException("The file exists: {0}", fileName);
                }
            }
        }

        /// <summary>
        /// The trailing space keeps the parts apart, so a non-pretty query reads as one
        /// space-separated line, while pretty puts each part on its own line.
        /// </summary>
        private static void AppendQueryPart(StringBuilder sb, string text, bool pretty)
        {
            sb.Append(text);

            sb.Append(" ");

            if (pretty == true)
            {
                sb.AppendLine();
            }
        }

        private static void PrintExportHelp()
        {
            Console.WriteLine("Exports data from a data sheet");
            Console.WriteLine("usage: --export [arguments]");
            Console.WriteLine();
            Console.WriteLine("  --lib=name       The library file name.");
            Console.WriteLine("  --sheet=name     The data sheet name.");
            Console.WriteLine("  --file=name      The output file name.                          [Default is STDOUT]");
            Console.WriteLine("  --pid/sid=id     The project or scenario Id.                    [Required if not library sheet]");
            Console.WriteLine("  --provider=name  The data provider name.                        [Optional if extension recognized]");
            Console.WriteLine("  --colswithdata   Exports only columns with data.");
            Console.WriteLine("  --includepk      Exports the primary key Id with each row.");
            Console.WriteLine("  --schemaonly     Exports an empty datasheet.");
            Console.WriteLine("  --queryonly      Exports a SQLite query for the data sheet.");
            Console.WriteLine("  --valsheets      Exports supporting validation sheets.          [Only supported by some providers (e.g. CSV)]");
            Console.WriteLine("  --valsheetsonly  Exports supporting validation sheets only.     [Only supported by some providers (e.g. CSV)]");
            Console.WriteLine("  --extfilepaths   Exports full paths for external file columns.  [Only supported by some providers (e.g. CSV)]");
            Console.WriteLine("  --filtercol      Exports only specified column.                 [Only supported by some providers (e.g. CSV)]");
            Console.WriteLine("  --rawvalues      Exports values with no Id/String translation.  [Only supported by some providers (e.g. CSV)]");
            Console.WriteLine("  --bulk           Exports all datasheets to a folder.            [Only supported by some providers (e.g. CSV)]");
            Console.WriteLine("  --bulkforce      Bulk export ignoring errors.                   [Only supported by some providers (e.g. CSV)]");
            Console.WriteLine("  --folder=name    The export folder name.                        [Required with the --bulk option]");
            Console.WriteLine("  --pretty         Exports data in pretty format.                 [Only supported for --queryonly and JSON]");
            Console.WriteLine("  --force          Deletes existing output files.");
            Console.WriteLine();
            Console.WriteLine("Examples:");
            Console.WriteLine("  --export --lib=test.ssim --sheet=name --file=data.csv --sid=123");
            Console.WriteLine("  --export --lib=test.ssim --sheet=name --file=data.csv --pid=345 --includepk");
            Console.WriteLine("  --export --lib=test.ssim --sheet=name --file=data.csv --sid=123 --provider=csv");
            Console.WriteLine("  --export --lib=test.ssim --sheet=name --file=data.csv --sid=123 --valsheets --force");
        }

        /// <summary>
        /// Dispatches like Export: --bulk wins over --bulkforce, ImportBulk gets true only for
        /// --bulkforce, and otherwise a single sheet is imported.
        /// </summary>
        private void Import()
        {
            if (Help == true)
            {
                PrintImportUsage();
                return;
            }

            if (IsSwitchArgument("bulk") == true)
            {
                ImportBulk(false);
            }
            else if (IsSwitchArgument("bulkforce") == true)
            {
                ImportBulk(true);
            }
            else
            {
                ImportSingle();
            }
        }

        /// <summary>
        /// Imports one input file into one datasheet and saves the library. The provider is chosen
        /// from the input file name before the sheet is resolved. Existing rows are overwritten by
        /// default; --append switches the transfer method to Append.
        /// </summary>
        private void ImportSingle()
        {
            string inputFile = GetInputFileName();

            Library lib = OpenLibrary();

            DataProvider provider = GetDataProvider(inputFile, lib);

            DataSheetMetaData metaData = GetDataSheetMetaDataFromArguments(lib);
            DataScope scope = metaData.DataFeedMetaData.DataScope;
            DataTransferMethod transferMethod = DataTransferMethod.Overwrite;

            DataSheet sheet;

            if (scope == DataScope.Library)
            {
                sheet = lib.GetDataSheet(metaData.Name);
            }
            else if (scope == DataScope.Project)
            {
                Int32 pid = GetDatabaseIdArgument("pid");
                sheet = GetProject(pid, lib).GetDataSheet(metaData.Name);
            }
            else
            {
                Int32 sid = GetDatabaseIdArgument("sid");

                Scenario scenario = GetScenario(sid, lib);

                // A result scenario is refused as an import target, so only non-result scenarios
                // receive imported rows.
                if (scenario.IsResult == true)
                {
                    CoreShared.ThrowArgumentException("The target scenario cannot be a result scenario: {0}", sid);
                }

                sheet = scenario.GetDataSheet(metaData.Name);
            }

            if (IsSwitchArgument("append") == true)
            {
                transferMethod = DataTransferMethod.Append;
            }

            sheet.GetData();

            provider.Import(inputFile, sheet, transferMethod);
            // An exception from provider.Import propagates before this call, so a failed import is
            // never saved.
            lib.Save();
        }
    }
}
