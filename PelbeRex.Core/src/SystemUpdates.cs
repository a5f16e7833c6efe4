using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace PelbeRex.Core
{
    /// <summary>
    /// Allows application updaters to update the system schemas
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
    internal class SystemUpdates : DotNetUpdateProvider
    {
        // All updates to a system schema must be defined here as a static
        // method with the Update(ver, description) attribute

        /// <summary>
        /// Consolidates the data folders and recreates the sys folder table
        /// </summary>
        /// <param name="store"></param>
        private static void UpdateSysFolderTable(DataStore store)
        {
            // Move the input and output files into the data folder
            ConsolidateDataFolders(store);

            // Update the sys folder table
            if (store.TableExists("core_SysFolder"))
            {
                // This must stay after ConsolidateDataFolders, because the folder-name getters
                // read InputFolderName and OutputFolderName from this table, and the rebuild below
                // drops those columns.
                store.ExecuteNonQuery("ALTER TABLE core_SysFolder RENAME TO TEMP_TABLE");
                store.ExecuteNonQuery("CREATE TABLE core_SysFolder(SysFolderId INTEGER PRIMARY KEY AUTOINCREMENT, DataFolderName TEXT, TempFolderName TEXT, BackupFolderName TEXT, PublishFolderName TEXT)");
                // Only the temp, backup and publish folder names carry over. DataFolderName stays
                // NULL and SysFolderId is regenerated. PublishFolderName must already exist, which
                // Update_0_109 provides.
                store.ExecuteNonQuery("INSERT INTO core_SysFolder(TempFolderName, BackupFolderName, PublishFolderName) SELECT TempFolderName, BackupFolderName, PublishFolderName FROM TEMP_TABLE");
                store.ExecuteNonQuery("DROP TABLE TEMP_TABLE");
            }
        }

        /// <summary>
        /// modifies the core_Backup table to use booleans instead of enums
        /// </summary>
        private static void UpdateBackupTable(DataStore store)
        {
            if (store.TableExists("core_Backup"))
            {
                bool includeData = false;

                DataTable results = store.CreateDataTable("core_Backup");

                // Only a single-row table is read. With zero or several rows, includeData stays
                // false.
                if (results.Rows.Count == 1)
                {
                    DataRow result = results.Rows[0];
                    includeData = CoreShared.GetDataBool(result, "IncludeInput") || CoreShared.GetDataBool(result, "IncludeOutput");
                }

                store.ExecuteNonQuery("ALTER TABLE core_Backup RENAME TO TEMP_TABLE");
                store.ExecuteNonQuery("CREATE TABLE core_Backup(BackupId INTEGER PRIMARY KEY AUTOINCREMENT, IncludeData INTEGER, BeforeUpdate INTEGER)");
                // IncludeInput and IncludeOutput are dropped. IncludeData is NULL unless set
                // below, and BackupId is regenerated.
                store.ExecuteNonQuery("INSERT INTO core_Backup(BeforeUpdate) SELECT BeforeUpdate FROM TEMP_TABLE");

                if (includeData == true)
                {
                    // -1 is the value written for true. This can only run when exactly one row was
                    // copied, so it touches just that row.
                    store.ExecuteNonQuery("UPDATE core_Backup SET IncludeData=-1");
                }

                store.ExecuteNonQuery("DROP TABLE TEMP_TABLE");
            }
        }

        /// <summary>
        /// Consolidates the input and output folders to the new data folder name
        /// </summary>
        private static void ConsolidateDataFolders(DataStore store)
        {
            string sourceInputFolder = GetSourceInputFolderName(store);
            string sourceOutputFolder = GetSourceOutputFolderName(store);
            string targetDataFolder = GetTargetDataFolderName(store);

            // Input is moved before output, and files already at the target are never overwritten.
            // So when both folders hold the same relative file, the input copy is the one kept.
            MoveScenarioFiles(sourceInputFolder, targetDataFolder);
            MoveScenarioFiles(sourceOutputFolder, targetDataFolder);
        }

        /// <summary>
        /// Finds all scenario files in the source folder and moves them to the target folder
        /// </summary>
        private static void MoveScenarioFiles(string sourceFolder, string targetFolder)
        {
            // A missing source folder is not an error. Nothing is moved and no target folder is
            // created.
            if (Directory.Exists(sourceFolder))
            {
                // The target is created as soon as the source exists, even if it holds nothing to
                // move.
                CoreShared.CreateDirectoryIfRequired(targetFolder, true);

                foreach (string path in Directory.GetDirectories(sourceFolder))
                {
                    DirectoryInfo pathInfo = new DirectoryInfo(path);
                    // Only "Scenario-" and "Project-" subfolders are moved. Scenario files are
                    // taken from one level of iteration subfolders only, so files lying directly
                    // in a scenario folder, or nested deeper, are not moved.
                    if (pathInfo.Name.StartsWith("Scenario-"))
                    {
                        foreach (string iteration in Directory.GetDirectories(path))
                        {
                            DirectoryInfo iterationInfo = new DirectoryInfo(iteration);

                            string iterationTargetPath = Path.Combine(targetFolder, pathInfo.Name, iterationInfo.Name);
                            CoreShared.CreateDirectoryIfRequired(iterationTargetPath, true);

                            foreach (string file in Directory.GetFiles(iteration))
                            {
                                FileInfo fileInfo = new FileInfo(file);
                                string fileTargetPath = Path.Combine(iterationTargetPath, fileInfo.Name);

                                // A file whose name already exists at the target is left in the
                                // source folder rather than replacing the target.
                                if (!File.Exists(fileTargetPath))
                                {
                                    File.Move(file, fileTargetPath);
                                }
                            }
                        }
                    }

                    if (pathInfo.Name.StartsWith("Project-"))
                    {
                        string projectTargetPath = Path.Combine(targetFolder, pathInfo.Name);
                        CoreShared.CreateDirectoryIfRequired(projectTargetPath, true);

                        // Only files directly inside the project folder are moved; its subfolders
                        // are not.
                        foreach (string file in Directory.GetFiles(path))
                        {
                            FileInfo fileInfo = new FileInfo(file);
                            string fileTargetPath = Path.Combine(projectTargetPath, fileInfo.Name);

                            if (!File.Exists(fileTargetPath))
                            {
                                File.Move(file, fileTargetPath);
                            }
                        }
                    }
                }

                // Failure to delete the old folder is ignored so the schema upgrade can continue.
                try
                {
                    CoreShared.DeleteDirectoryIfExists(sourceFolder);
                }
                catch (Exception)
                {
                    // Intentionally swallow error - wasn't caught on validation 
                    // and that's more important than an empty input folder
                }
            }
        }

        /// <summary>
        /// Derives the target data folder name from the database file name
        /// </summary>
        private static string GetTargetDataFolderName(DataStore store)
        {
            // The connection string is used as is, so this is a path only when the connection
            // string holds just the file path. For example, "C:\lib.ssim" gives
            // "C:\lib.ssim.data".
            string dataFolder = store.DataStoreConnection.ConnectionString + ".data";

            return dataFolder;
        }

        /// <summary>
        /// Derives the source input folder name or reads it from the database
        /// </summary>
        private static string GetSourceInputFolderName(DataStore store)
        {
            string inputFolder = store.DataStoreConnection.ConnectionString + ".input";

            DataTable results = store.CreateDataTable("core_SysFolder");

            // The derived default is kept when the table has no rows, has more than one row, or
            // holds NULL here.
            if (results.Rows.Count == 1 && results.Rows[0]["InputFolderName"] != DBNull.Value)
            {
                inputFolder = Convert.ToString(results.Rows[0]["InputFolderName"]);
            }

            return inputFolder;
        }

        /// <summary>
        /// Derives the source output folder name or reads it from the database
        /// </summary>
        private static string GetSourceOutputFolderName(DataStore store)
        {
            string outputFolder = store.DataStoreConnection.ConnectionString + ".output";

            DataTable results = store.CreateDataTable("core_SysFolder");

            if (results.Rows.Count == 1 && results.Rows[0]["OutputFolderName"] != DBNull.Value)
            {
                outputFolder = Convert.ToString(results.Rows[0]["OutputFolderName"]);
            }

            return outputFolder;
        }

        /// <summary>
        /// STimeUpdates is supplied as an additional legacy 2.x provider alongside these system
        /// updates.
        /// </summary>
        protected internal override IEnumerable<UpdateProvider> GetAdditional2xLegacyUpdateProviders(DataStore store)
        {
            return new List<UpdateProvider>() { new STimeUpdates() };
        }

        /// <summary>
        /// Add scenario merge dependencies column
        /// </summary>
        [Update(0.101, "This update adds a MergeDependencies column to the Scenario table")]
        public static void Update_0_101(DataStore store)
        {
            // This update still uses the SSim_ prefix, because the switch to core_ happens in
            // Update_0_102. All later updates use core_ names.
            store.ExecuteNonQuery("ALTER TABLE SSim_Scenario ADD COLUMN MergeDependencies INTEGER");
        }

        /// <summary>
        /// Rename system tables to correspond with new namespaces
        /// </summary>
        [Update(0.102, "This update renames the system tables for the new namespace rules")]
        public static void Update_0_102(DataStore store)
        {
            // These specific renames must run before the prefix rename, so that, for example,
            // SSim_AddOn ends up as core_AddOnPackage.
            UpdateProvider.RenameTable(store, "SSim_AddOn", "SSim_AddOnPackage");
            UpdateProvider.RenameTable(store, "SSim_Transformer", "SSim_BasePackage");
            UpdateProvider.RenameTable(store, "SSim_Option", "SSim_Options");
            UpdateProvider.RenameTable(store, "SSim_Setting", "SSim_Settings");
            UpdateProvider.RenameTablesWithPrefix(store, "SSim_", "core_");
        }

        /// <summary>
        /// Add folder table common fields
        /// </summary>
        [Update(0.103, "This update adds missing common fields to the folder table")]
        public static void Update_0_103(DataStore store)
        {
            store.ExecuteNonQuery("ALTER TABLE core_Folder RENAME TO TEMP_TABLE");
            store.ExecuteNonQuery("CREATE TABLE core_Folder(FolderID INTEGER, Name TEXT, Owner TEXT, Description TEXT, IsReadOnly INTEGER, DateLastModified DATE, IsLite INTEGER)");
            // Owner and Description start as NULL, and any other old columns are dropped.
            store.ExecuteNonQuery("INSERT INTO core_Folder(FolderID, Name, IsReadOnly, IsLite) SELECT FolderID, Name, IsReadOnly, IsLite FROM TEMP_TABLE");
            store.ExecuteNonQuery("DROP TABLE TEMP_TABLE");
            // Every row, old or new, gets the upgrade time as its last-modified date.
            store.ExecuteNonQuery("UPDATE core_Folder SET DateLastModified=datetime('now')");
        }

        /// <summary>
        /// Add the tags column to the scenario table
        /// </summary>
        /// <param name="store"></param>
        [Update(0.104, "This update adds a Tags column to the core_Scenario table")]
        public static void Update_0_104(DataStore store)
        {
            store.ExecuteNonQuery("ALTER TABLE core_Scenario ADD COLUMN AutoGenTags TEXT");
        }

        /// <summary>
        /// Add the ignore dependencies column to the scenario table
        /// </summary>
        /// <param name="store"></param>
        [Update(0.105, "This update adds an IgnoreDependencies column to the core_Scenario table")]
        public static void Update_0_105(DataStore store)
        {
            store.ExecuteNonQuery("ALTER TABLE core_Scenario ADD COLUMN IgnoreDependencies TEXT");
        }

        /// <summary>
        /// Add ExePathRStudio and UseRStudio and clear existing values for RConfig table
        /// </summary>
        /// <param name="store"></param>
        [Update(0.106, "This update enhances the R configuration support in pelberex")]
        public static void Update_0_106(DataStore store)
        {
            if (store.TableExists("core_RConfig"))
            {
                store.ExecuteNonQuery("ALTER TABLE core_RConfig ADD COLUMN ExePathRStudio TEXT");
                store.ExecuteNonQuery("ALTER TABLE core_RConfig ADD COLUMN UseRStudio INTEGER");
                // Existing RunInWindow and ExePath values are cleared for every row and are not
                // migrated to the new columns.
                store.ExecuteNonQuery("UPDATE core_RConfig SET RunInWindow=NULL");
                store.ExecuteNonQuery("UPDATE core_RConfig SET ExePath=NULL");
            }
        }

        /// <summary>
        /// Add EnableCopyExternalFiles column to Multiprocessing table
        /// </summary>
        [Update(0.107, "This update adds the column EnableCopyExternalFiles to the core_Multiprocessing table")]
        public static void Update_0_107(DataStore store)
        {
            if (store.TableExists("core_Multiprocessing"))
            {
                store.ExecuteNonQuery("ALTER TABLE core_Multiprocessing ADD COLUMN EnableCopyExternalFiles INTEGER");
            }
        }

        /// <summary>
        /// Add UseConda column to Options table
        /// </summary>
        [Update(0.108, "This update adds the column UseConda to the core_Options table")]
        public static void Update_0_108(DataStore store)
        {
            if (store.TableExists("core_Options"))
            {
                store.ExecuteNonQuery("ALTER TABLE core_Options ADD COLUMN UseConda INTEGER");
            }
        }

        /// <summary>
        /// Add PublishFolderName column to SysFolder table
        /// </summary>
        [Update(0.109, "This update adds the column PublishFolderName to the core_SysFolder table")]
        public static void Update_0_109(DataStore store)
        {
            if (store.TableExists("core_SysFolder"))
            {
                // Update_3_0 later copies this column when it rebuilds core_SysFolder.
                store.ExecuteNonQuery("ALTER TABLE core_SysFolder ADD COLUMN PublishFolderName TEXT");
            }
        }

        /// <summary>
        /// Add IsActive column to Scenario table and remove IsLite from the Folder table.
        /// </summary>
        /// <param name="store"></param>
        [Update(0.110, "This update adds isActive to core_Scenario and removes isLite from core_Folder")]
        public static void Update_0_110(DataStore store)
        {
            if (store.TableExists("core_Scenario"))
            {
                store.ExecuteNonQuery("ALTER TABLE core_Scenario ADD COLUMN IsActive INTEGER");
            }

            if (store.TableExists("core_Folder"))
            {
                store.ExecuteNonQuery("ALTER TABLE core_Folder RENAME TO TEMP_TABLE");
                // This rebuild drops IsLite and keeps all other columns added by Update_0_103.
                store.ExecuteNonQuery("CREATE TABLE core_Folder(FolderID INTEGER, Name TEXT, Owner TEXT, Description TEXT, IsReadOnly INTEGER, DateLastModified DATE)");
                store.ExecuteNonQuery("INSERT INTO core_Folder(FolderID, Name, Owner, Description, IsReadOnly, DateLastModified) SELECT FolderID, Name, Owner, Description, IsReadOnly, DateLastModified FROM TEMP_TABLE");
                store.ExecuteNonQuery("DROP TABLE TEMP_TABLE");
            }
        }

        /// <summary>
        /// Version 3 updates
        /// </summary>
        [Update(3, "This update adjusts the system tables for v2 to v3")]
        public static void Update_3_0(DataStore store)
        {
            // This must run before the drops and renames below, since it reads core_SysFolder and
            // core_Backup in their pre-3 shape.
            UpdateSysFolderTable(store);
            UpdateBackupTable(store);

            UpdateProvider.DropTable(store, "core_BasePackage");
            UpdateProvider.DropTable(store, "core_AddOnPackage");
            UpdateProvider.DropTable(store, "core_AutoGenTag");
            UpdateProvider.DropTable(store, "core_AutoGenTagValue");
            UpdateProvider.DropTable(store, "core_RunSchedulerOption");
            UpdateProvider.DropTable(store, "core_RunSchedulerScenario");
            UpdateProvider.DropTable(store, "core_LNGPackage");
            UpdateProvider.DropTable(store, "core_Files");
            // This is core_Folders (plural); core_Folder is kept.
            UpdateProvider.DropTable(store, "core_Folders");
            // The old core_Setting is dropped first so that core_Settings can take its name at the
            // next step.
            UpdateProvider.DropTable(store, "core_Setting");

            // core_Options becomes core_Option
            // core_Settings becomes core_Setting
            UpdateProvider.RenameTable(store, "core_Options", "core_Option");
            UpdateProvider.RenameTable(store, "core_Settings", "core_Setting");

            store.ExecuteNonQuery("ALTER TABLE core_Project ADD COLUMN IsActive INTEGER");

            // The columns are renamed before the existence check below, so an existing table ends
            // up with the same column names as a freshly created one.
            UpdateProvider.RenameColumn(store, "core_Transformer", "TransformerName", "Name");
            UpdateProvider.RenameColumn(store, "core_Transformer", "TransformerDisplayName", "DisplayName");
            UpdateProvider.RenameColumn(store, "core_StageName", "Description", "DisplayName");

            // This creates the table only when it is absent, directly in the new column layout.
            if (!store.TableExists("core_Transformer"))
            {
                store.ExecuteNonQuery(@"CREATE TABLE core_Transformer(
                    TransformerId INTEGER PRIMARY KEY, 
                    ProjectId INTEGER, 
                    Name TEXT, 
                    DisplayName TEXT, 
                    PackageName TEXT, 
                    PackageDisplayName TEXT)");
            }
        }

        /// <summary>
        /// Create ChartPublishFilter table
        /// </summary>
        [Update(3.00000003, "This update adds the ChartPublishFilter table to the core schema")]
        public static void Update_3_00000003(DataStore store)
        {
            // No action needed
        }

        /// <summary>
        /// Fix core_Multiprocessing external folder swap corestime_Multiprocessing -> corestime_SpatialMultiprocessing
        /// </summary>
        [Update(3.00000008, "This update fixes corestime external folder names missed by initial v2 to v3 update")]
        public static void Update_3_00000008(DataStore store)
        {
            // This moves external files from the old folder name to the new one.
            UpdateProvider.RenameExternalFolder(store, "corestime_Multiprocessing", "corestime_SpatialMultiprocessing");
        }

        /// <summary>
        /// Create SpatialMultiprocessingOption table
        /// </summary>
        [Update(3.00000009, "This update adds the SpatialMultiprocessingOption table to the core schema")]
        public static void Update_3_00000009(DataStore store)
        {
            // No action needed
        }

        /// <summary>
        /// Create terminology table
        /// </summary>
        [Update(3.0000001, "This update adds the terminology table to the core schema")]
        public static void Update_3_00000010(DataStore store)
        {
            // No action needed
        }

        /// <summary>
        /// Update to 3.1.0
        /// </summary>
        [Update(3.1, "Placeholder update for change from version 3.0.N to 3.1.0")]
        public static void Update_3_10000000(DataStore store)
        {
            // No action needed
        }

        /// <summary>
        /// Add ResultScenarioExcludeExternalFiles column to Options table
        /// </summary>
        [Update(3.10000011, "This update adds the ResultScenarioExcludeExternalFiles column to the core_Option table")]
        public static void Update_3_10000011(DataStore store)
        {
            // core_Option is the name given by the rename in Update_3_0; earlier updates use
            // core_Options.
            if (store.TableExists("core_Option"))
            {
                store.ExecuteNonQuery("ALTER TABLE core_Option ADD COLUMN ResultScenarioExcludeExternalFiles INTEGER");
            }
        }

        /// <summary>
        /// Create PublishDatasheet table
        /// </summary>
        [Update(3.10000012, "This update adds the PublishDatasheet table to the core schema")]
        public static void Update_3_10000012(DataStore store)
        {
            // No action needed
        }

        /// <summary>
        /// Add docker file support to Options table
        /// </summary>
        [Update(3.10000013, "This update adds docker file support to the core_Option table")]
        public static void Update_3_10000013(DataStore store)
        {
            if (store.TableExists("core_Option"))
            {
                store.ExecuteNonQuery("ALTER TABLE core_Option ADD COLUMN UseDocker INTEGER");
                store.ExecuteNonQuery("ALTER TABLE core_Option ADD COLUMN DockerFileName TEXT");
            }
        }

        /// <summary>
        /// Add the external data folder name to the SysFolder table and a Guid to the Library table
        /// </summary>
        [Update(3.10000014, "This update adds the external data folder to the core_SysFolderTable.")]
        public static void Update_3_10000014(DataStore store)
        {
            if (store.TableExists("core_SysFolder"))
            {
                store.ExecuteNonQuery("ALTER TABLE core_SysFolder ADD COLUMN ExternalDataFolderName TEXT");
            }

            if (store.TableExists("core_Library"))
            {
                store.ExecuteNonQuery("ALTER TABLE core_Library ADD COLUMN Guid TEXT");
                // One Guid is written to every row of core_Library. It is generated fresh on each
                // run, so separate upgrades of copies of the same library get different values. A
                // Guid string holds only hex digits and hyphens, so it fits inside the quoted
                // literal.
                string sql = String.Format("UPDATE core_Library SET Guid='{0}'", Guid.NewGuid().ToString());
                store.ExecuteNonQuery(sql);
            }
        }

        /// <summary>
        /// Create VerboseLogging table
        /// </summary>
        [Update(3.10000031, "This update adds the scenario-scoped core_VerboseLogging table")]
        public static void Update_3_10000031(DataStore store)
        {
            // No action needed
        }

        /// <summary>
        /// Add IncludeRunPerformanceStatistics column to VerboseLogging table
        /// </summary>
        [Update(3.10000032, "This update adds the IncludeRunPerformanceStatistics column to the core_VerboseLogging table")]
        public static void Update_3_10000032(DataStore store)
        {
            if (store.TableExists("core_VerboseLogging"))
            {
                store.ExecuteNonQuery("ALTER TABLE core_VerboseLogging ADD COLUMN IncludeRunPerformanceStatistics INTEGER");
            }
        }

        /// <summary>
        /// Update to 3.2.0
        /// </summary>
        [Update(3.2, "Placeholder update for change from version 3.1.N to 3.2.0")]
        public static void Update_3_20000000(DataStore store)
        {
            // No action needed
        }

    }
}
