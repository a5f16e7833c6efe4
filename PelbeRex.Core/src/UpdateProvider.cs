using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace PelbeRex.Core
{
    /// <summary>
    /// This class defines a provider for performing package updates.
    /// </summary>
    /// <remarks>
    /// When you use a package that is not up to date in PelbeRex, a prompt
    /// will allow you to update the package.  If your package has implemented
    /// an update provider, PelbeRex can automatically update the package onto the 
    /// database.  Consequently, it is important your package have a proper update
    /// provider.
    /// 
    /// To create an UpdateProvider, create a C# class which inherits from this
    /// UpdateProvider class and override the PerformUpdate method, where you can
    /// make the appropriate schema modifications to the data store.
    /// </remarks>
    public abstract class UpdateProvider
    {

        #region Fields

        private Package m_Package;
        private string m_LegacyPackageName;

        #endregion

        #region Constructors

        /// <summary>
        /// Protects the constructor.
        /// </summary>
        protected UpdateProvider()
        {
            // Protected constructor to restrict instantiation of UpdateProvider
            // directly; implementations must be derived.
        }

        #endregion

        #region Methods
        /// <summary>
        /// Perform schema updates.
        /// </summary>
        /// <remarks>
        /// Set the DataSheetHasData property of any data sheets to true that are populated in a schema update. 
        /// This will prompt users for data when they open the library. 
        /// </remarks>
        /// <param name="store">The data store where the schema updates will be performed.</param>
        /// <param name="currentSchemaVersion">The current schema version of the library.</param>
        public abstract void PerformUpdate(DataStore store, double currentSchemaVersion);



        /// <summary>
        /// Package.
        /// </summary>
        internal Package Package
        {
            // Set by the caller that runs this provider. It stays null until assigned.
            get { return m_Package; }
            set { m_Package = value; }
        }


        /// <summary>
        /// The legacy package name.
        /// </summary>
        protected internal string LegacyPackageName
        {
            // Set by the caller when a library built for an older package name is being updated,
            // so derived steps can recognise old table prefixes.
            get { return m_LegacyPackageName; }
            set { m_LegacyPackageName = value; }
        }

        /// <summary>
        /// When 2.x libraries are updated and there are migrating add-ons
        /// this method returns the update providers of those add-ons.
        /// </summary>
        protected internal virtual IEnumerable<UpdateProvider> GetAdditional2xLegacyUpdateProviders(DataStore store)
        {
            // No additional providers by default; override in subclasses to provide migration steps.
            return new List<UpdateProvider>();
        }


        /// <summary>
        /// Drop a data table.
        /// </summary>
        protected internal static void DropTable(DataStore store, string tableName)
        {
            // Checked first because every later step dereferences the store.
            ValidateDataStore(store);

            // Validate arguments
            if (string.IsNullOrWhiteSpace(tableName))
            {
                CoreShared.ThrowArgumentException("The table name is not valid.");
            }

            // If the table does not exist there is nothing to do
            if (!store.TableExists(tableName))
            {
                // A missing table counts as already dropped, so running the step twice is
                // harmless. The data folder cleanup below is then skipped as well.
                return;
            }

            // Prepare the command text
            string commandText = string.Format(CultureInfo.InvariantCulture,
                "DROP TABLE {0}", tableName);

            // Perform the operation
            store.ExecuteNonQuery(commandText);

            // Delete in data folder
            DropExternalFolder(store, tableName);
        }

        /// <summary>
        /// Drop a data column.
        /// </summary>
        protected internal static void DropColumn(DataStore store, string tableName, string columnName)
        {
            string[] commands = null;
            string cols = null;
            ValidateDataStore(store);

            // Validate arguments
            if (string.IsNullOrWhiteSpace(tableName))
            {
                CoreShared.ThrowArgumentException("The table name is not valid.");
            }
            if (string.IsNullOrWhiteSpace(columnName))
            {
                CoreShared.ThrowArgumentException("The column name is not valid.");
            }

            // If the table does not exist there is nothing to do
            if (!store.TableExists(tableName))
            {
                return;
            }

            // Verify the column exists.  Otherwise SQLite will not throw an error.
            string queryText = string.Format("SELECT * FROM {0} LIMIT 1", tableName);
            // LIMIT 1 keeps the read small. Only the Columns of the result are used, to learn the
            // current schema.
            DataColumnCollection cc = store.CreateDataTableFromQuery(queryText, tableName).Columns;
            if (!cc.Contains(columnName))
            {
                // Without this check a missing column would leave the rebuild below as a plain
                // copy of the table.
                CoreShared.ThrowArgumentException("The column does not exist.");
            }


            // Prepare the command text
            cc.Remove(columnName);
            List<string> names = new List<string>();
            List<string> columns = new List<string>();

            // For each kept column, names gets the bare name for the copy, and columns gets the
            // name followed by a type word. A .NET type that matches none of the tests adds only
            // the name and a comma, so that column is created without a declared type.
            foreach (DataColumn c in cc)
            {
                names.Add(string.Format("{0}", c.ColumnName));
                columns.Add(string.Format("{0}", c.ColumnName));

                // Replace relevant column types in base table
                if (c.DataType.Name.ToLower().Contains("int") || c.DataType.Name.ToLower().Contains("bool"))
                {
                    columns.Add("INTEGER,");
                }
                else if (c.DataType.Name.ToLower().Contains("double"))
                {
                    columns.Add("DOUBLE,");
                }
                else if (c.DataType.Name.ToLower().Contains("str"))
                {
                    columns.Add("TEXT,");
                }
                else
                {
                    columns.Add(",");
                }
            }

            // Example: Id (Int64) and Name (String) give "Id INTEGER, Name TEXT," and TrimEnd
            // removes the final comma.
            cols = string.Join(" ", columns).TrimEnd(',');

            string columnNames = string.Join(", ", names);

            // SQLite table rebuild, in this order: rename to free the name, create the new
            // definition, copy the kept columns, then drop the old copy. The fixed name TEMP_TABLE
            // must not already exist in the library. Only column names and the type words above
            // carry into the new definition.
            commands = new string[]
            {
                string.Format(CultureInfo.InvariantCulture,
                    "ALTER TABLE {0} RENAME TO TEMP_TABLE", tableName),

                string.Format(CultureInfo.InvariantCulture,
                    "CREATE TABLE {0}({1})", tableName, cols),

                string.Format(CultureInfo.InvariantCulture,
                    "INSERT INTO {0}({1}) SELECT {1} FROM TEMP_TABLE", tableName, columnNames),

                string.Format(CultureInfo.InvariantCulture,
                    "DROP TABLE TEMP_TABLE")
            };

            // Perform the operation
            foreach (string commandText in commands)
            {
                // The commands run one at a time. If one fails, the later ones do not run.
                store.ExecuteNonQuery(commandText);
            }
        }

        /// <summary>
        /// Rename a data table.
        /// </summary>
        protected internal static void RenameTable(DataStore store, string currentTableName, string newTableName)
        {
            ValidateDataStore(store);

            // Validate arguments
            if (string.IsNullOrWhiteSpace(currentTableName))
            {
                CoreShared.ThrowArgumentException("The current table name is not valid.");
            }
            if (string.IsNullOrWhiteSpace(newTableName))
            {
                CoreShared.ThrowArgumentException("The new table name is not valid.");
            }

            // If the table does not exist there is nothing to do
            if (!store.TableExists(currentTableName))
            {
                // A missing source table is treated as already renamed, so the step can run again
                // without error.
                return;
            }

            // Throw an error if the new table already exists
            if (store.TableExists(newTableName))
            {
                // Checked before any change so a name collision leaves both tables untouched.
                CoreShared.ThrowArgumentException("The new table already exists: {0}", newTableName);
            }

            // The rename goes through the fixed intermediate name TEMP_TABLE, which therefore must
            // not exist in the library.
            string commandText = string.Format(CultureInfo.InvariantCulture,
                "ALTER TABLE {0} RENAME TO TEMP_TABLE", currentTableName);

            store.ExecuteNonQuery(commandText);

            commandText = string.Format(CultureInfo.InvariantCulture,
                "ALTER TABLE TEMP_TABLE RENAME TO {0}", newTableName);

            store.ExecuteNonQuery(commandText);

            // Rename corresponding data folders
            RenameExternalFolder(store, currentTableName, newTableName);

            // Rename primary key column
            string newPkColumnName = newTableName.Split('_')[1] + "Id";
            // Read from the renamed table. A null result, meaning no key column was found, skips
            // the key rename.
            string pkColumnName = GetPrimaryKeyColumnName(store, newTableName);
            if ((pkColumnName != null) && (pkColumnName != newPkColumnName))
            {
                RenameColumn(store, newTableName, pkColumnName, newPkColumnName);
            }
        }

        /// <summary>
        /// Rename all tables whose name begins with the specified prefix.
        /// </summary>
        protected internal static void RenameTablesWithPrefix(DataStore store, string currentPrefix, string newPrefix)
        {
            ValidateDataStore(store);

            // Validate arguments
            if (string.IsNullOrWhiteSpace(currentPrefix))
            {
                CoreShared.ThrowArgumentException("The 'currentPrefix' argument is not valid.");
            }
            if (string.IsNullOrWhiteSpace(newPrefix))
            {
                CoreShared.ThrowArgumentException("The 'newPrefix' argument is not valid.");
            }

            // The table list is read once up front. Tables renamed inside the loop do not change
            // the rows being iterated.
            string commandText = "SELECT name FROM sqlite_master WHERE type='table'";
            DataTable dt = store.CreateDataTableFromQuery(commandText, "tables");

            foreach (DataRow dr in dt.Rows)
            {
                string tableName = Convert.ToString(dr["name"], CultureInfo.InvariantCulture);

                // skip _Schema tables
                if (tableName.EndsWith("_Schema"))
                    continue;

                if (tableName.StartsWith(currentPrefix, StringComparison.Ordinal))
                {
                    // Example: with prefix "old_" and new prefix "new_", "old_Stock" becomes
                    // "new_Stock". Only the leading prefix is replaced.
                    string newTableName = newPrefix + tableName.Substring(currentPrefix.Length);

                    // Each rename also moves the table's data folders and may rename its key
                    // column.
                    RenameTable(store, tableName, newTableName);
                }
            }
        }

        /// <summary>
        /// Rename a data column.
        /// </summary>
        protected internal static void RenameColumn(DataStore store, string tableName, string currentColumnName, string newColumnName)
        {
            ValidateDataStore(store);

            // Validate arguments
            if (string.IsNullOrWhiteSpace(tableName))
            {
                CoreShared.ThrowArgumentException("The table name is not valid.");
            }
            if (string.IsNullOrWhiteSpace(currentColumnName))
            {
                CoreShared.ThrowArgumentException("The current column name is not valid.");
            }
            if (string.IsNullOrWhiteSpace(newColumnName))
            {
                CoreShared.ThrowArgumentException("The new column name is not valid.");
            }

            // If the table does not exist there is nothing to do
            if (!store.TableExists(tableName))
            {
                return;
            }

            // Verify the current column exists.  Otherwise SQLite will not throw an error.
            if (!CoreShared.TableHasColumn(tableName, currentColumnName, store))
            {
                // The check runs before the ALTER so a wrong column name is reported instead of
                // passing silently.
                CoreShared.ThrowArgumentException("The current column does not exist.");
            }

            // Prepare the command text
            string commandText = string.Format(
                "ALTER TABLE [{0}] RENAME COLUMN [{1}] to [{2}]", tableName, currentColumnName, newColumnName);

            // Perform the operation
            store.ExecuteNonQuery(commandText);
        }

        /// <summary>
        /// Create an index on a data table.
        /// </summary>
        protected internal static void CreateIndex(DataStore store, string tableName, string[] columnNames)
        {
            ValidateDataStore(store);

            // Validate arguments
            if (string.IsNullOrWhiteSpace(tableName))
            {
                CoreShared.ThrowArgumentException("The table name is not valid.");
            }
            if (columnNames == null)
            {
                CoreShared.ThrowArgumentException("The 'columnNames' argument cannot be null.");
            }
            if (columnNames.Length == 0)
            {
                CoreShared.ThrowArgumentException("Expecting at least one column name.");
            }

            // If the table does not exist there is nothing to do
            if (store.TableExists(tableName))
            {
                // Define the index name
                string indexName = tableName + "_Index";

                // Prepare the drop command text (removes an existing index with the same name). If the index does not exist, there is nothing to do.
                string dropCommandText = string.Format(CultureInfo.InvariantCulture,
                    "DROP INDEX IF EXISTS {0}", indexName);

                // Prepare the command text
                string commandText = string.Format(CultureInfo.InvariantCulture,
                    "CREATE INDEX {0} ON {1}({2})", indexName, tableName, CoreShared.CreateCommaSeparatedColumnList(columnNames));

                // Perform the operations
                store.ExecuteNonQuery(dropCommandText);
                // The drop runs first, so an index with the same name but different columns is
                // replaced rather than raising a "already exists" error.
                store.ExecuteNonQuery(commandText);
            }
        }

        /// <summary>
        /// Drop an index on a table. 
        /// </summary>
        protected internal static void DropIndex(DataStore store, string tableName)
        {
            ValidateDataStore(store);
            

            // Get a list of all indexes on the table
            string cmdText = string.Format("SELECT type, name, tbl_name, sql FROM sqlite_master WHERE type = 'index' AND tbl_name = '{0}'", EscapeSqlString(tableName));
            DataTable dt = store.CreateDataTableFromQuery(cmdText, "Indexes");

            // Drop each index
            foreach (DataRow dr in dt.Rows)
            {
                string indexName = Convert.ToString(dr["name"]);

                string commandText = string.Format("DROP INDEX {0}", indexName);

                store.ExecuteNonQuery(commandText);
            }
        }

        /// <summary>
        /// Returns the data folder name.
        /// </summary>
        protected internal static string GetDataFolderName(DataStore store)
        {
            ValidateDataStore(store);

            // The default is the connection string plus ".data", used as a path. It is replaced
            // only when core_SysFolder has exactly one row with a non-null DataFolderName.
            string folderName = store.DataStoreConnection.ConnectionString + ".data";

            
            if (store.TableExists("core_SysFolder"))
            {
                DataTable dt = store.CreateDataTable("core_SysFolder");
                // Zero rows or several rows leave the default folder name in place.
                if (dt.Rows.Count == 1)
                {
                    if (dt.Columns["DataFolderName"] != null)
                    {
                        if (dt.Rows[0]["DataFolderName"] != DBNull.Value)
                        {
                            folderName = Convert.ToString(dt.Rows[0]["DataFolderName"], CultureInfo.InvariantCulture);
                        }
                    }
                }

            }

            return folderName;
        }

        /// <summary>
        /// Renames chart variables in charts.
        /// </summary>
        protected internal static void RenameChartVariable(DataStore store, string currentVariableName, string newVariableName)
        {
            ValidateDataStore(store);

            // Validate arguments
            if (string.IsNullOrWhiteSpace(currentVariableName))
            {
                CoreShared.ThrowArgumentException("The 'curentVariableName' argument is not valid.");
            }
            if (string.IsNullOrWhiteSpace(newVariableName))
            {
                CoreShared.ThrowArgumentException("The 'newVariableName' argument is not valid.");
            }

            // If the table does not exist there is nothing to do
            if (!store.TableExists("core_Chart"))
            {
                return;
            }

            // Chart filter variables are always uppercase
            currentVariableName = currentVariableName.ToUpper();
            newVariableName = newVariableName.ToUpper();

            // REPLACE changes every occurrence of the old text inside Criteria, wherever it
            // appears in the value.
            string commandText = string.Format(CultureInfo.InvariantCulture,
    "UPDATE core_Chart SET Criteria = REPLACE(Criteria, '{0}', '{1}')", EscapeSqlString(currentVariableName), EscapeSqlString(newVariableName));

            store.ExecuteNonQuery(commandText);

            // The X-variable criteria column gets the same substitution, so both filter columns
            // stay consistent.
            commandText = string.Format(CultureInfo.InvariantCulture,
"UPDATE core_Chart SET CriteriaXVariable = REPLACE(CriteriaXVariable, '{0}', '{1}')", EscapeSqlString(currentVariableName), EscapeSqlString(newVariableName));

            store.ExecuteNonQuery(commandText);
        }

        /// <summary>
        /// Renames map variables in maps.
        /// </summary>
        protected internal static void RenameMapVariable(DataStore store, string currentVariableName, string newVariableName)
        {
            ValidateDataStore(store);

            // Validate arguments
            if (string.IsNullOrWhiteSpace(currentVariableName))
            {
                CoreShared.ThrowArgumentException("The 'currentVariableName' argument is not valid.");
            }
            if (string.IsNullOrWhiteSpace(newVariableName))
            {
                CoreShared.ThrowArgumentException("The 'newVariableName' argument is not valid.");
            }

            // If the table does not exist there is nothing to do
            if (!store.TableExists("core_Map"))
            {
                return;
            }

            // Rename string references
            UpdateVariableReferencesInMaps(currentVariableName, newVariableName, "core_Map", store);

            // Project files need to be renamed
            string dataFolderName = GetDataFolderName(store);

            // Files are renamed only when the data folder exists. A library with no data folder
            // has only its database updated.
            if (Directory.Exists(dataFolderName))
            {
                DataTable dt = store.CreateDataTable("core_Project");
                foreach (DataRow dr in dt.Rows)
                {
                    int projectId = Convert.ToInt32(dr["ProjectId"], CultureInfo.InvariantCulture);

                    // Each project's files live in their own "Project-<id>" subfolder, so every
                    // project in core_Project is visited.
                    FileMapFilters(currentVariableName, newVariableName, dataFolderName, projectId);
                }
            }
        }

        /// <summary>
        /// Renames map variables in images.
        /// </summary>
        protected internal static void RenameImageVariable(DataStore store, string currentVariableName, string newVariableName)
        {
            ValidateDataStore(store);

            // Validate arguments
            if (string.IsNullOrWhiteSpace(currentVariableName))
            {
                CoreShared.ThrowArgumentException("The 'currentVariableName' argument is not valid.");
            }
            if (string.IsNullOrWhiteSpace(newVariableName))
            {
                CoreShared.ThrowArgumentException("The 'newVariableName' argument is not valid.");
            }

            // If the table does not exist there is nothing to do
            if (!store.TableExists("core_Image"))
            {
                return;
            }

            // Rename string references
            // Image filters are same format as map filters
            UpdateVariableReferencesInMaps(currentVariableName, newVariableName, "core_Image", store);
        }

        /// <summary>
        /// Renames any project file that contains the specified variable name with the specified variable name.
        /// </summary>
        protected internal static void RenameProjectFilesContainingVariableName(DataStore store, string currentVariableName, string newVariableName)
        {
            ValidateDataStore(store);

            // Project files need to be renamed
            string dataFolderName = GetDataFolderName(store);

            // No data folder means there are no project files to rename.
            if (!Directory.Exists(dataFolderName))
            {
                return;
            }

            foreach (string projectFolderName in Directory.GetDirectories(dataFolderName))
            {
                DirectoryInfo diInfo = new DirectoryInfo(projectFolderName);

                // Only project subfolders are searched, and only their top-level files.
                if (diInfo.Name.StartsWith("Project-"))
                {
                    foreach (string fileName in Directory.GetFiles(projectFolderName))
                    {
                        // This test uses the full path. The replacement below changes only the
                        // file name, so the directory part is never altered.
                        if (fileName.Contains(currentVariableName))
                        {
                            string fileFileName = Path.GetFileName(fileName);
                            string pathFileName = Path.GetDirectoryName(fileName);

                            string newFileFileName = fileFileName.Replace(currentVariableName, newVariableName);
                            string newPathFileName = Path.Combine(pathFileName, newFileFileName);

                            // File.Move throws if a file with the new name already exists.
                            File.Move(fileName, newPathFileName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes specific variables from chart group criteria.
        /// </summary>
        /// <remarks>
        /// Use this procedure when variables change to be non-aggregate.
        /// </remarks>
        protected internal static void RemoveChartGroupCriteria(DataStore store, string[] groupVariableCouplets)
        {
            // A null couplet array throws when the loop below enumerates it.
            ValidateDataStore(store);

            // If the table does not exist there is nothing to do
            if (!store.TableExists("core_Chart"))
            {
                return;
            }

            DataTable dt = store.CreateDataTable("core_Chart");

            // If the table is empty there is nothing to do
            if (dt.Rows.Count == 0)
            {
                return;
            }

            List<string> groupVariableCoupletsList = new List<string>();

            foreach (string groupVariableCouplet in groupVariableCouplets)
            {
                // Couplets are uppercased to match the uppercase variable names stored in chart
                // criteria.
                groupVariableCoupletsList.Add(groupVariableCouplet.ToUpper());
            }

            groupVariableCouplets = groupVariableCoupletsList.ToArray();

            foreach (DataRow dr in dt.Rows)
            {
                // Each row is rewritten with its own UPDATE keyed by ChartID. Both filter columns
                // are handled independently.
                UpdateGroupColumns(store, dr, "Criteria", groupVariableCouplets);
                UpdateGroupColumns(store, dr, "CriteriaXVariable", groupVariableCouplets);
            }
        }

        /// <summary>
        /// Renames a transformer.
        /// </summary>
        protected internal static void RenameTransformer(DataStore store, string currentTransformerName, string newTransformerName, string newDisplayName)
        {
            ValidateDataStore(store);

            // Validate arguments
            if (string.IsNullOrEmpty(currentTransformerName))
            {
                CoreShared.ThrowArgumentException("The currentTransformerName argument is required.");
            }
            if (string.IsNullOrEmpty(newTransformerName))
            {
                CoreShared.ThrowArgumentException("The newTransformerName argument is required.");
            }
            if (string.IsNullOrEmpty(newDisplayName))
            {
                CoreShared.ThrowArgumentException("The newDisplayName argument is required.");
            }

            // The three tables are loaded once as in-memory snapshots. The SQL updates below do
            // not refresh them.
            DataTable projects = store.CreateDataTable("core_Project");
            DataTable transformers = store.CreateDataTable("core_Transformer");
            DataTable stageNames = store.CreateDataTable("core_StageName");

            foreach (DataRow projectRow in projects.Rows)
            {
                int projectId = Convert.ToInt32(projectRow["ProjectId"], CultureInfo.InvariantCulture);

                string filterExpression = string.Format(CultureInfo.InvariantCulture, "{0} = {1} AND Name = '{2}'", 
                    "ProjectId", projectId, EscapeSqlString(currentTransformerName));

                // Transformers are matched per project, so the same name in several projects is
                // renamed in each one.
                DataRow[] transformerRows = transformers.Select(filterExpression);

                if (transformerRows.Length == 0)
                {
                    continue;
                }

                // When the old and new names are equal, only the display name is recalculated.
                if (currentTransformerName != newTransformerName)
                {
                    // If there is already a transformer with the new name in this project skip it.
                    // It will prevent too many name collisions later on.
                    string nameFilterExpression = string.Format(CultureInfo.InvariantCulture, "{0} = {1} AND Name = '{2}'",
                        "ProjectId", projectId, EscapeSqlString(newTransformerName));

                    // A project that already has a transformer with the new name is left
                    // unchanged, avoiding a duplicate Name in that project.
                    if (transformers.Select(nameFilterExpression).Length > 0)
                    {
                        continue;
                    }
                }

                // Get a dictionary of all the transformers
                string filterExpressionAllRows = string.Format(CultureInfo.InvariantCulture, "{0} = {1}", 
                    "ProjectId", projectId);

                DataRow[] transformerRowsAll = transformers.Select(filterExpressionAllRows);

                // Keyed by display name, so when display names repeat, the last row read wins.
                Dictionary<string, TransformerRecord> transformerRecords = new Dictionary<string, TransformerRecord>();

                foreach (DataRow dr in transformerRowsAll)
                {
                    string displayName = (string)(dr["DisplayName"]);

                    transformerRecords[displayName] = new TransformerRecord(dr);
                }

                // Get the transformer record for the transformer we are renaming, then remove it from the dictionary
                TransformerRecord t = new TransformerRecord(transformerRows[0]);
                int transformerId = Convert.ToInt32(transformerRows[0]["TransformerId"], CultureInfo.InvariantCulture);

                string currentDisplayName = (string)(transformerRows[0]["DisplayName"]);
                // The renamed transformer's own display name is removed so it does not count as a
                // collision with itself.
                if (transformerRecords.ContainsKey(currentDisplayName))
                {
                    transformerRecords.Remove(currentDisplayName);
                }

                // Get a unique display name
                string finalDisplayName = CoreShared.GetNextTransformerName(newDisplayName, t.PackageName, transformerRecords);

                // Update the name of the transformer and the auto transformer.  We have to use SQL here because it
                // the columns are part of a composite key that includes RunControlId.
                string selectAutoTransformerFilter = string.Format(CultureInfo.InvariantCulture, "{0} = {1} AND {2} = {3}", "TransformerId", transformerId, "IsAuto", -1);
                // Only a transformer with a matching stage row (its TransformerId with IsAuto -1)
                // is updated. Without one, nothing in this project changes.
                DataRow[] stageRows = stageNames.Select(selectAutoTransformerFilter);

                if (stageRows.Length > 0)
                {
                    int stageNameId = Convert.ToInt32(stageRows[0]["StageNameId"], CultureInfo.InvariantCulture);

                    string commandText1 = string.Format(CultureInfo.InvariantCulture, "UPDATE {0} SET {1} = '{2}' WHERE {3} = {4}", 
                        "core_Transformer", "Name", EscapeSqlString(newTransformerName), "TransformerId", transformerId);

                    // All four updates use direct SQL keyed by id. Transformer and stage rows
                    // receive the same final display name.
                    store.ExecuteNonQuery(commandText1);

                    string commandText2 = string.Format(CultureInfo.InvariantCulture, "UPDATE {0} SET {1} = '{2}' WHERE {3} = {4}", 
                        "core_Transformer", "DisplayName", EscapeSqlString(finalDisplayName), "TransformerId", transformerId);

                    store.ExecuteNonQuery(commandText2);

                    string commandText3 = string.Format(CultureInfo.InvariantCulture, "UPDATE {0} SET {1} = '{2}' WHERE {3} = {4}", 
                        "core_StageName", "Name", EscapeSqlString(finalDisplayName), "StageNameId", stageNameId);

                    store.ExecuteNonQuery(commandText3);

                    string commandText4 = string.Format(CultureInfo.InvariantCulture, "UPDATE {0} SET {1} = '{2}' WHERE {3} = {4}", 
                        "core_StageName", "DisplayName", EscapeSqlString(finalDisplayName), "StageNameId", stageNameId);

                    store.ExecuteNonQuery(commandText4);
                }
            }
        }

        internal static bool TableHasPrimaryKey(DataStore store, string tableName)
        {
            // A null result, meaning no column has pk = 1, is reported as no key.
            string pkColName = GetPrimaryKeyColumnName(store, tableName);

            return (pkColName != null);
        }

        internal static string GetPrimaryKeyColumnName(DataStore store, string tableName)
        {
            string commandText = string.Format("PRAGMA TABLE_INFO('{0}')", EscapeSqlString(tableName));
            DataTable dt = store.CreateDataTableFromQuery(commandText, tableName);

            foreach (DataRow dr in dt.Rows)
            {
                if (Convert.ToInt32(dr["pk"]) == 1)
                {
                    return Convert.ToString(dr["name"]);
                }
            }

            return null;
        }

        /// <summary>
        /// Inserts a record into the update log.
        /// </summary>
        internal static void InsertRecordIntoUpdateLog(DataStore store, string packageName, string packageVersion, double schemaVersion, string comment)
        {
            if (!store.TableExists("core_UpdateLog"))
            {
                // The log table is created on first use, so older libraries without it can still
                // record updates.
                Library.CreateUpdateLogTable(store);
            }

            // Formatted with the invariant culture so schemaVersion is written with a '.' decimal
            // separator, as SQL expects.
            string commmandText = string.Format(CultureInfo.InvariantCulture,
                "INSERT INTO {0}({1},{2},{3},{4}) VALUES('{5}','{6}',{7},'{8}')",
                "core_UpdateLog",
                "PackageName", "PackageVersion", "SchemaVersion", "Comment",
                EscapeSqlString(packageName), EscapeSqlString(packageVersion), schemaVersion, EscapeSqlString(comment));

            store.ExecuteNonQuery(commmandText);
        }

        internal static void RenameExternalFolder(DataStore store, string currentFolderName, string newFolderName)
        {
            if (string.IsNullOrWhiteSpace(currentFolderName))
            {
                CoreShared.ThrowArgumentException("The 'currentFolderName' argument is not valid.");
            }
            if (string.IsNullOrWhiteSpace(newFolderName))
            {
                CoreShared.ThrowArgumentException("The 'newFolderName' argument is not valid.");
            }

            // Current data folder
            string dataFolderName = GetDataFolderName(store);

            // Each location is processed only if it exists. The current data folder and the two
            // legacy folders are handled independently.
            if (Directory.Exists(dataFolderName))
            {
                RenameExternalFolderHelper(dataFolderName, currentFolderName, newFolderName);
            }

            // Old input/output folders
            string inputFolderName = Library.GetLegacyInputFolderName(store.DataStoreConnection.ConnectionString, store);

            if (Directory.Exists(inputFolderName))
            {
                RenameExternalFolderHelper(inputFolderName, currentFolderName, newFolderName);
            }

            string outputFolderName = Library.GetLegacyOutputFolderName(store.DataStoreConnection.ConnectionString, store);

            if (Directory.Exists(outputFolderName))
            {
                RenameExternalFolderHelper(outputFolderName, currentFolderName, newFolderName);
            }
        }

        /// <summary>
        /// Walks the tree and renames every folder whose name equals currentFolderName exactly.
        /// Because the match is exact, the Substring part is always empty.
        /// </summary>
        private static void RenameExternalFolderHelper(string dataFolderName, string currentFolderName, string newFolderName)
        {
            foreach (string parentFolderName in Directory.GetDirectories(dataFolderName))
            {
                DirectoryInfo diInfo = new DirectoryInfo(parentFolderName);

                if (diInfo.Name.Equals(currentFolderName, StringComparison.Ordinal))
                {
                    string newChildFolderName = newFolderName + diInfo.Name.Substring(currentFolderName.Length);

                    newChildFolderName = Path.Combine(diInfo.Parent.FullName, newChildFolderName);

                    string tempFolderName = newChildFolderName + "-TEMP";

                    // The move goes through a "-TEMP" name first. A folder named
                    // newChildFolderName-TEMP must not already exist.
                    Directory.Move(parentFolderName, tempFolderName);
                    Directory.Move(tempFolderName, newChildFolderName);
                }
            }

            // Do children
            foreach (string childFolderName in Directory.GetDirectories(dataFolderName))
            {
                RenameExternalFolderHelper(childFolderName, currentFolderName, newFolderName);
            }
        }

        private static void RenameProjectFolderHelper(string dataFolderName, string currentFolderName, string newFolderName)
        {
            foreach (string parentFolderName in Directory.GetDirectories(dataFolderName))
            {
                DirectoryInfo diInfo = new DirectoryInfo(parentFolderName);

                // Prefix match, unlike the exact match above: "Scn-1" with prefix "Scn" and new
                // prefix "Scenario" becomes "Scenario-1".
                if (diInfo.Name.StartsWith(currentFolderName, StringComparison.Ordinal))
                {
                    string newChildFolderName = newFolderName + diInfo.Name.Substring(currentFolderName.Length);

                    newChildFolderName = Path.Combine(diInfo.Parent.FullName, newChildFolderName);
                    string tempFolderName = newChildFolderName + "-TEMP";

                    Directory.Move(parentFolderName, tempFolderName);
                    Directory.Move(tempFolderName, newChildFolderName);
                }
            }

            // Do children
            foreach (string childFolderName in Directory.GetDirectories(dataFolderName))
            {
                RenameProjectFolderHelper(childFolderName, currentFolderName, newFolderName);
            }
        }

        private static void DropExternalFolder(DataStore store, string currentFolderName)
        {
            string dataFolderName = GetDataFolderName(store);

            if (Directory.Exists(dataFolderName))
            {
                DropExternalFolderHelper(dataFolderName, currentFolderName);
            }
        }

        private static void DropExternalFolderHelper(string dataFolderName, string currentFolderName)
        {
            foreach (string parentFolderName in Directory.GetDirectories(dataFolderName))
            {
                DirectoryInfo diInfo = new DirectoryInfo(parentFolderName);

                // Folders are removed at every depth under the data folder wherever the name
                // matches exactly.
                if (diInfo.Name == currentFolderName)
                {
                    // Directory.Delete with the recursive flag also removes the folder's
                    // contents.
                    Directory.Delete(Path.Combine(diInfo.Parent.FullName, currentFolderName), true);
                }
            }

            // Do children
            foreach (string childFolderName in Directory.GetDirectories(dataFolderName))
            {
                DropExternalFolderHelper(childFolderName, currentFolderName);
            }
        }

        private static void UpdateGroupColumns(DataStore store, DataRow dr, string columnName, string[] groupVariableCouplets)
        {
            // Charts whose table lacks this column are left alone.
            if (!dr.Table.Columns.Contains(columnName))
            {
                return;
            }

            SortedDictionary<string, bool> variables = GetFilterVariables(dr[columnName]);

            // A null criteria value is left as null rather than rewritten as an empty string.
            if (variables == null)
            {
                return;
            }

            // Keep track of groups and aggregate variables to drop
            SortedDictionary<string, bool> aggregateVariables = new SortedDictionary<string, bool>();
            SortedDictionary<string, bool> variablesToDrop = new SortedDictionary<string, bool>();

            // Loop through the group/variable couplets, find the aggregate variables
            // that correspond to the group, then drop the aggregated variables. This
            // includes the variables with IncludeXVariable aspects as well.
            foreach (string couplet in groupVariableCouplets)
            {
                string[] parts = couplet.Split('|');

                // Each couplet must be exactly "GROUP|VARIABLE" with both parts non-empty.
                // Otherwise the method throws before any row is updated.
                if (parts.Length != 2)
                {
                    CoreShared.ThrowArgumentException("At least one group/variable couplet is not in the correct form.");
                }

                if (string.IsNullOrEmpty(parts[0]) || string.IsNullOrEmpty(parts[1]))
                {
                    CoreShared.ThrowArgumentException("Groups and variables in a couplet cannot be null.");
                }

                UpdateGroupsHelper(parts[0], parts[1], variables, aggregateVariables, variablesToDrop);
            }


            // Variables that were neither dropped nor already added are kept, so unrelated filter
            // entries survive the rewrite.
            foreach (string var in variables.Keys)
            {
                if (!variablesToDrop.ContainsKey(var) && !aggregateVariables.ContainsKey(var))
                {
                    aggregateVariables.Add(var, true);
                }
            }

            // Make the updates
            int id = Convert.ToInt32(dr["ChartID"]);
            string joinedVariables = JoinVariables(aggregateVariables);

            // The saved list comes out sorted, because it is joined from a SortedDictionary. Its
            // order may differ from the stored order.
            string commandText = string.Format("UPDATE core_Chart SET [{0}]='{1}' WHERE ChartID={2}", columnName, EscapeSqlString(joinedVariables), id);
            store.ExecuteNonQuery(commandText);
        }

        /// <summary>
        /// Example: with group DAYOFWEEK and variable VAR, the entry "VAR" is dropped and re-added
        /// as an aggregate. "DAYOFWEEK-DISAGG-X" is dropped and "VAR-DISAGG-X" is added.
        /// </summary>
        private static void UpdateGroupsHelper(string group, string variable, SortedDictionary<string, bool> variables, SortedDictionary<string, bool> aggregateVariables, SortedDictionary<string, bool> variablesToDrop)
        {
            // Keep track of groups and aggregate variables to drop
            SortedDictionary<string, bool> localGroups = new SortedDictionary<string, bool>();
            SortedDictionary<string, bool> localVariablesToDrop = new SortedDictionary<string, bool>();

            // First pass, look for exact matches
            foreach (string var in variables.Keys)
            {
                bool varIsInclude = var.Contains("-DISAGG-") || var.Contains("-INCLUDE-");

                // Matching is by prefix, so any entry starting with the variable name and having
                // no -DISAGG- or -INCLUDE- part counts as a match.
                if (var.StartsWith(variable) && !varIsInclude)
                {
                    // This is an aggregated variable exact match (e.g. "VAR")
                    AddIfNotExists(localVariablesToDrop, var);
                    AddIfNotExists(variablesToDrop, var);
                }
                else if (var.StartsWith(group) & varIsInclude)
                {
                    // This is an aggregated variable with a group match (e.g. "VAR-DISAGG-DAYOFWEEK")
                    AddIfNotExists(localGroups, var);

                    if (!variablesToDrop.ContainsKey(var))
                    {
                        variablesToDrop.Add(var, true);
                    }
                }
            }

            // Loop through groups, add aggregate variables
            foreach (string localGroup in localVariablesToDrop.Keys)
            {
                AddIfNotExists(aggregateVariables, localGroup);
            }

            // Loop through local groups and local variables to drop, add additional
            // aggregate variables (e.g VAR-DISAGG-DAYOFWEEK and DAY)
            foreach (string localGroup in localGroups.Keys)
            {
                foreach (string localVariableToDrop in localVariablesToDrop.Keys)
                {
                    // Every occurrence of the group text in the entry is replaced with the matched
                    // variable.
                    string newAggregateVariable = localGroup.Replace(group, localVariableToDrop);
                    AddIfNotExists(aggregateVariables, newAggregateVariable);
                }
            }
        }

        private static string JoinVariables(SortedDictionary<string, bool> variables)
        {
            // Serialize to a string
            StringBuilder sb = new StringBuilder();

            foreach (string variable in variables.Keys)
            {
                sb.Append(variable);
                sb.Append("|");
            }

            // The trailing separator is removed. An empty dictionary yields an empty string.
            return sb.ToString().TrimEnd(new char[] { '|' });
        }

        private static SortedDictionary<string, bool> GetFilterVariables(object columnValue)
        {
            SortedDictionary<string, bool> variables = new SortedDictionary<string, bool>();

            if (columnValue == DBNull.Value)
            {
                // Returning null for a database null tells the caller to skip the column.
                return null;
            }

            // An empty string splits into one empty entry, which is kept as a variable.
            foreach (string variable in Convert.ToString(columnValue, CultureInfo.InvariantCulture).Split(new char[] { '|' }))
            {
                if (!variables.ContainsKey(variable))
                {
                    variables.Add(variable, true);
                }
            }

            return variables;
        }

        private static void UpdateVariableReferencesInMaps(string currentVariableName, string newVariableName, string tableName, DataStore store)
        {
            // Replace variables in criteria
            string commandText;
            // Names are uppercased to match stored criteria, then escaped once for use in the
            // literals below.
            currentVariableName = EscapeSqlString(currentVariableName.ToUpper());
            newVariableName = EscapeSqlString(newVariableName.ToUpper());

            // Replace list members
            commandText = string.Format("UPDATE {0} SET Criteria = REPLACE(Criteria, '{1}|', '{2}|')", tableName, currentVariableName, newVariableName);
            store.ExecuteNonQuery(commandText);

            commandText = string.Format("UPDATE {0} SET Criteria = REPLACE(Criteria, '|{1}', '|{2}')", tableName, currentVariableName, newVariableName);
            store.ExecuteNonQuery(commandText);

            // Replace single variable expressions
            commandText = string.Format("UPDATE {0} SET Criteria = '{1}' WHERE Criteria = '{2}'", tableName, newVariableName, currentVariableName);
            store.ExecuteNonQuery(commandText);

            // Replace IncludeXVariable settings
            commandText = string.Format("UPDATE {0} SET Criteria = REPLACE(Criteria, '{1}-', '{2}-')", tableName, currentVariableName, newVariableName);
            store.ExecuteNonQuery(commandText);
        }

        private static void FileMapFilters(string currentVariableName, string newVariableName, string dataFolderName, int projectId)
        {
            // Project files are stored in this folder format
            string projectFolderName = string.Format(CultureInfo.InvariantCulture, "Project-{0}", projectId);

            // Return if the folder doesn't exist
            string filePath = Path.Combine(dataFolderName, projectFolderName);
            if (!Directory.Exists(filePath))
            {
                return;
            }

            // File names embed the variable after "_", followed by "-" or ".". For example,
            // "map_VAR-1.tif" becomes "map_NEW-1.tif".
            string replaceString = "_" + currentVariableName;
            string preString = "_" + currentVariableName;
            string middleString = "_" + currentVariableName + "-";
            string endString = "_" + currentVariableName + ".";
            string newString = "_" + newVariableName;

            foreach (string fileName in Directory.GetFiles(filePath))
            {
                string currentFileName = Path.GetFileName(fileName);
                // Files whose names already contain the new name are skipped, so running the step
                // again does not rename them twice.
                if (currentFileName.Contains(newVariableName))
                {
                    continue;
                }

                if ((currentFileName.Contains(middleString)) || (currentFileName.Contains(endString)))
                {
                    if (currentFileName.Contains(middleString))
                    {
                        // Both branches replace every "_" + old name in the file name, not only
                        // the matched position.
                        currentFileName = currentFileName.Replace(replaceString, newString);
                    }
                    else   // endString
                    {
                        currentFileName = currentFileName.Replace(preString, newString);
                    }

                    // Make sure the new file name does not exist -- because of possible errors in 2.x apps
                    string newFileName = Path.Combine(filePath, currentFileName);

                    // An existing target file is left in place, and the old file keeps its name.
                    if (!File.Exists(newFileName))
                    {
                        File.Move(fileName, newFileName);
                    }
                }
            }
        }

        internal static void AddIfNotExists(SortedDictionary<string, bool> dictionary, string key)
        {
            if (!dictionary.ContainsKey(key))
            {
                dictionary.Add(key, true);
            }
        }

        private static string EscapeSqlString(string value)
        {
            // Quotes are doubled so the value can sit inside a single-quoted SQL literal. A null
            // value stays null.
            return (value == null) ? null : value.Replace("'", "''");
        }

        private static void ValidateDataStore(DataStore store)
        {
            if (store == null)
            {
                // Every public helper calls this first, so a null store is reported with this
                // message instead of a null reference error.
                CoreShared.ThrowArgumentException("The store argument cannot be null.");
            }
        }
        #endregion
    }
}
