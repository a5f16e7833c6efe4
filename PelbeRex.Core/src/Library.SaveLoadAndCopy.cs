/*
 * Persists the in-memory library model to a data store, rebuilds it from a store, and copies
 * folders, projects and scenarios within one library or from another library. Saving runs in a
 * fixed order: packages, the library row and data sheets first, then, unless the library is in
 * GeneralFailure status, the folder, project and scenario tables, their dependency, result and
 * structure links, and the audit. Loading runs roughly the reverse. Packages and data feeds load
 * first, then objects by id, then the links that look those objects up by id, and finally broken
 * ids are repaired and the library is resaved if that left changes. Copies open a target store,
 * plus a separate source store when the source belongs to another library, then create new objects
 * and clear their auto-populated rows before copying records; a NewItemTracker maps sources to
 * copies so dependencies can be relinked afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;

namespace PelbeRex.Core
{
    /// <summary>
    /// Represents a PelbeRex Library.
    /// </summary>
    public sealed partial class Library: IDisposable
    {
        /// <summary>
        /// Saves the library to disk.
        /// </summary>
        /// <param name="store">Specifies the Data Store.</param>
        internal void InternalSave(DataStore store)
        {
            // The event fires before anything is written and carries the store, so handlers see
            // the library as it is just before the save.
            m_Saving?.Invoke(this, new LibraryEventArgs(this, store));

            // Runs before any table is touched, so whatever it prepares is in place for every
            // write below.
            PrepareForSave();
            // The sheet saves for library, project and scenario feeds come before the status
            // check, so sheet changes are still written when the library is in GeneralFailure
            // status.
            SavePackages(store);
            SaveLibrary(store);
            SaveDataFeeds(store);
            SaveDataSheets(store);
            SaveScenarioDataSheets(store);

            // Each step below deletes its whole table and rebuilds it from the in-memory
            // collections. Skipping them after a general failure keeps a partially loaded library
            // from replacing the stored folder, project and scenario rows with an incomplete set.
            if (Status != LibraryStatus.GeneralFailure)
            {
                SaveFolders(store);
                SaveProjects(store);
                SaveScenarios(store);
                SaveScenarioDependencies(store);
                SaveScenarioResults(store);
                // The structure table is rebuilt after the folder, project and scenario tables,
                // which its rows reference by id.
                SaveStructure(store);
                SaveAudit();
                DeleteEmptyFolders();
            }

            // Changes are cleared only after every step has run. An exception anywhere above
            // leaves them in place and the Saved event is not raised.
            Changes.Clear();
            m_Saved?.Invoke(this, new LibraryEventArgs(this, store));
        }
        
        /// <summary>
        /// Saves the library to disk using the target library name. The folder
        /// and all underlying objects, including the session, are copied and updated.
        /// </summary>
        /// <param name="targetLibraryName">Target library name.</param>
        internal void SaveAs(string targetLibraryName)
        {
            // The connection string serves as the path of the source file. After the copy,
            // Connection is replaced so that the Save at the end writes to the new file and leaves
            // the source file unchanged.
            string sourceLibraryName = Connection.ConnectionString;

            // Path comparison goes through PathsIdentical rather than plain string equality, so
            // two spellings of the same file are also rejected.
            if (CoreShared.PathsIdentical(sourceLibraryName, targetLibraryName))
            {
                CoreShared.ThrowArgumentException(
                    "The target Library name cannot be the same as the source Library name.");
            }
            
            // This check runs before the try block, so if it fails there is no partial copy for
            // the catch block to delete.
            CoreShared.ValidateTargetLibraryClean(targetLibraryName);

            string sourceLibraryDataFolder = GetFolderName(LibraryFolderType.Data);
            // The data folder sits beside the library file with ".data" appended to the full name,
            // e.g. "x.db" gives "x.db.data".
            string targetLibraryDataFolder = targetLibraryName + ".data";

            try
            {
                // A library without a data folder is allowed; only the library file itself is then
                // copied.
                if (Directory.Exists(sourceLibraryDataFolder))
                {
                    CoreShared.CopyDirectory(sourceLibraryDataFolder, targetLibraryDataFolder);
                }

                // File.Copy without the overwrite flag throws if the target file already exists.
                // That exception lands in the catch block below.
                File.Copy(sourceLibraryName, targetLibraryName);

                // From here on every read and write goes to the copied file.
                Connection = new DataStoreConnection("SQLite", targetLibraryName);

                // The stored data and temp folder names are cleared so the copy does not keep the
                // names held by the source. When the sheet has no row, GetDataRow returns null and
                // nothing is cleared.
                DataRow coreSysFolder = GetDataSheet("core_SysFolder").GetDataRow();

                if (coreSysFolder != null)
                {
                    coreSysFolder["DataFolderName"] = DBNull.Value;
                    coreSysFolder["TempFolderName"] = DBNull.Value;
                }

                // The new library name is the target file name without its extension, e.g.
                // "D:\libs\Forest.db" gives "Forest".
                Name = Path.GetFileNameWithoutExtension(targetLibraryName);
                // The change record is added before the save so the operation appears among the
                // library's changes.
                Changes.Add(new ChangeRecord(this, "Save As"));

                // A fresh GUID gives the copy an identity separate from the source library.
                Guid = System.Guid.NewGuid().ToString();

                // Save runs through the new connection, so the cleared folder names, new name and
                // new GUID are written into the copy.
                Save();
            }
            catch (Exception)
            {
                // On any failure the partially written target file and data folder are removed.
                // The original exception is then rethrown unchanged.
                if (File.Exists(targetLibraryName))
                {
                    File.Delete(targetLibraryName);
                }

                CoreShared.DeleteDirectoryIfExists(targetLibraryDataFolder);

                throw;
            }
        }

        /// <summary>
        /// core_Package is rewritten from scratch: all existing rows are deleted, then one row is
        /// written per entry in Packages, in collection order.
        /// </summary>
        private void SavePackages(DataStore store)
        {
            CoreShared.DeleteDatabaseRecords(store, "core_Package");

            // Write all packages

            foreach (Package pkg in Packages)
            {
                CreatePackageRecord(store, pkg);
            }
        }

        /// <summary>
        /// core_Library is replaced with the single row built from the current library properties.
        /// LoadLibrary also calls this to repair a broken row.
        /// </summary>
        private void SaveLibrary(DataStore store)
        {
            CoreShared.DeleteDatabaseRecords(store, "core_Library");
            CreateLibraryRecord(store);
        }

        /// <summary>
        /// Covers only the library-level feeds; project and scenario feeds are handled by the next
        /// two methods.
        /// </summary>
        private void SaveDataFeeds(DataStore store)
        {
            SaveDataFeedSheets(DataFeeds, store);
        }

        /// <summary>
        /// Saves the sheets of the feeds of every project in Projects; per sheet,
        /// SaveDataFeedSheets decides whether to save, purge or skip.
        /// </summary>
        private void SaveDataSheets(DataStore store)
        {
            foreach (Project p in Projects)
            {
                SaveDataFeedSheets(p.DataFeeds, store);
            }
        }

        /// <summary>
        /// Same pass as above, over the feeds of every scenario in Scenarios.
        /// </summary>
        private void SaveScenarioDataSheets(DataStore store)
        {
            foreach (Scenario s in Scenarios)
            {
                SaveDataFeedSheets(s.DataFeeds, store);
            }
        }

        /// <summary>
        /// Deleted folders are dropped simply by not being re-inserted after the table is cleared.
        /// Every folder, deleted or not, is then marked as not new and has its change list cleared.
        /// </summary>
        private void SaveFolders(DataStore store)
        {

            CoreShared.DeleteDatabaseRecords(store, "core_Folder");

            foreach (Folder f in Folders)
            {
                // Folder deletion is handled by the structure table save

                if (!f.IsDeleted)
                {
                    CreateFolderRecord(store, f);
                }

                // This reset runs for deleted folders too, so after the save none of them reports
                // pending changes.
                f.SetIsNew(false);
                f.Changes.Clear();
            }
        }

        /// <summary>
        /// Same delete-then-reinsert pattern as SaveFolders, applied to core_Project.
        /// </summary>
        private void SaveProjects(DataStore store)
        {
            CoreShared.DeleteDatabaseRecords(store, "core_Project");

            foreach (Project p in Projects)
            {
                // Project deletion is handled by the structure table save

                if (!p.IsDeleted)
                {
                    CreateProjectRecord(store, p);
                }

                p.SetIsNew(false);
                p.Changes.Clear();
            }
        }

        /// <summary>
        /// Same delete-then-reinsert pattern as SaveFolders, applied to core_Scenario.
        /// </summary>
        private void SaveScenarios(DataStore store)
        {
            CoreShared.DeleteDatabaseRecords(store, "core_Scenario");

            foreach (Scenario s in Scenarios)
            {
                // Scenario deletion is handled by the structure table save

                if (!s.IsDeleted)
                {
                    CreateScenarioRecord(store, s);
                }

                s.SetIsNew(false);
                s.Changes.Clear();
            }
        }

        /// <summary>
        /// Priority is a dependency's position among its scenario's non-deleted dependencies. For
        /// example, dependencies [A, B (deleted), C] are written as A=0 and C=1.
        /// LoadScenarioDependencies sorts on Priority to rebuild this order.
        /// </summary>
        private void SaveScenarioDependencies(DataStore store)
        {
            CoreShared.DeleteDatabaseRecords(store, "core_ScenarioDependency");

            foreach (Scenario s in Scenarios)
            {
                if (!s.IsDeleted)
                {
                    // The counter restarts at zero for each scenario, so priorities are only
                    // comparable within one scenario.
                    int priorityCounter = 0;

                    foreach (Scenario dependency in s.Dependencies)
                    {
                        if (!dependency.IsDeleted)
                        {
                            object[] columnValues = new object[] { s.Id, dependency.Id, priorityCounter };

                            CoreShared.CreateDatabaseRecord(
                                store,
                                "core_ScenarioDependency",
                                CoreConstants.SCENARIO_DEPENDENCY_TABLE_COLUMN_NAMES,
                                columnValues);

                            // The counter advances only after a row is written, so deleted
                            // dependencies leave no gaps in the numbering.
                            priorityCounter++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// One row is written per (scenario, result scenario) pair, and only when both sides are
        /// not deleted. LoadScenarioResults reads these rows to restore Results, IsResult and
        /// ParentScenario.
        /// </summary>
        private void SaveScenarioResults(DataStore store)
        {
            CoreShared.DeleteDatabaseRecords(store, "core_ScenarioResult");

            foreach (Scenario s in Scenarios)
            {
                if (!s.IsDeleted)
                {
                    foreach (Scenario r in s.Results)
                    {
                        if (!r.IsDeleted)
                        {
                            object[] columnValues = new object[] { s.Id, r.Id };

                            CoreShared.CreateDatabaseRecord(
                                store,
                                "core_ScenarioResult",
                                CoreConstants.SCENARIO_RESULT_TABLE_COLUMN_NAMES,
                                columnValues);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every folder and every project writes one row per child link after SaveStructureFolders
        /// has run. The table is cleared first, so links that are no longer in the collections are
        /// dropped.
        /// </summary>
        private void SaveStructure(DataStore store)
        {
            CoreShared.DeleteDatabaseRecords(store, "core_Structure");

            // Write folder / project structure

            SaveStructureFolders();

            foreach (Folder f in Folders)
            {
                CreateStructureRecords(store, f);
            }

            foreach (Project p in Projects)
            {
                CreateStructureRecords(store, p);
            }
        }

        /// <summary>
        /// Each row holds (parent id, child id, child type). A Folder writes links to its child
        /// folders, projects and scenarios; a Project writes links only to its child folders and
        /// scenarios. Any other object writes nothing. Children are written as they appear in the
        /// collections.
        /// </summary>
        private static void CreateStructureRecords(DataStore store, object o)
        {
            Folder f = o as Folder;

            if (f != null)
            {
                foreach (Folder folder in f.Folders)
                {
                    // The LibraryObjectType stored here is what SetFolderStructure reads back to
                    // decide which collection the child id belongs to.
                    object[] columnValues = new object[] { f.Id, folder.Id, LibraryObjectType.Folder };

                    CoreShared.CreateDatabaseRecord(
                        store,
                        "core_Structure",
                        CoreConstants.STRUCTURE_TABLE_COLUMN_NAMES,
                        columnValues);
                }

                foreach (Project project in f.Projects)
                {
                    object[] columnValues = new object[] { f.Id, project.Id, LibraryObjectType.Project };

                    CoreShared.CreateDatabaseRecord(
                        store,
                        "core_Structure",
                        CoreConstants.STRUCTURE_TABLE_COLUMN_NAMES,
                        columnValues);
                }

                foreach (Scenario scenario in f.Scenarios)
                {
                    object[] columnValues = new object[] { f.Id, scenario.Id, LibraryObjectType.Scenario };

                    CoreShared.CreateDatabaseRecord(
                        store,
                        "core_Structure",
                        CoreConstants.STRUCTURE_TABLE_COLUMN_NAMES,
                        columnValues);
                }
            }
            else
            {
                // Reached only when the object is not a Folder. A null from this cast means the
                // object was neither a folder nor a project, and it is ignored.
                Project p = o as Project;

                if (p != null)
                {
                    foreach (Folder folder in p.Folders)
                    {
                        object[] columnValues = new object[] { p.Id, folder.Id, LibraryObjectType.Folder };

                        CoreShared.CreateDatabaseRecord(
                            store,
                            "core_Structure",
                            CoreConstants.STRUCTURE_TABLE_COLUMN_NAMES,
                            columnValues);
                    }

                    foreach (Scenario scenario in p.Scenarios)
                    {
                        object[] columnValues = new object[] { p.Id, scenario.Id, LibraryObjectType.Scenario };

                        CoreShared.CreateDatabaseRecord(
                            store,
                            "core_Structure",
                            CoreConstants.STRUCTURE_TABLE_COLUMN_NAMES,
                            columnValues);
                    }
                }
            }
        }

        /// <summary>
        /// A sheet is touched only when its Changes list is non-empty. Deleted sheets are purged
        /// from the store and the rest are saved, so a deleted sheet with no recorded changes is
        /// left alone.
        /// </summary>
        private static void SaveDataFeedSheets(DataFeedCollection feeds, DataStore store)
        {
            foreach (DataFeed feed in feeds)
            {
                foreach (DataSheet dataSheet in feed.DataSheets)
                {
                    if (dataSheet.Changes.Count != 0)
                    {
                        if (dataSheet.IsDeleted)
                        {
                            dataSheet.Purge(store);
                        }
                        else
                        {
                            dataSheet.Save(store);
                        }
                    }
                }
            }
        }

        /* ---------------------------------------------------------------*/
        /* ---------------------------------------------------------------*/
        /* ---------------------------------------------------------------*/

        // OPEN AND LOAD METHODS

        /* ---------------------------------------------------------------*/
        /* ---------------------------------------------------------------*/
        /* ---------------------------------------------------------------*/
        
        /// <summary>
        /// Opens the library from a connection.
        /// </summary>
        /// <param name="connection">Connection containing library information.</param>
        /// <param name="session">Session to open the library in.</param>
        /// <returns>Instance of the Library class.</returns>
        internal static Library Open(DataStoreConnection connection, Session session)
        {
            // Wraps the whole load in one transaction scope so that writes made while opening,
            // such as table creation and repairs, commit together or not at all.
            Library lib = null;

            using (PelbeRexTransactionScope scope = Core.Session.CreateTransactionScope())
            {
                // The store is disposed at the end of this using block, before the scope decides
                // whether to complete.
                using (DataStore store = Core.Session.CreateDataStore(connection))
                {
                    lib = Library.Open(connection, store, session);
                }

                // It is possible for a partial load to occur
                // We indicate whether or not any exceptions occurred
                // during the load with the LibraryStatus attribute of
                // the Library object. Only commit to the database
                // if no general library load failure exceptions occurred.

                if (lib.Status != LibraryStatus.GeneralFailure)
                {
                    scope.Complete();
                }
            }

            // The library is returned even after a general failure. Callers must check Status and
            // StatusMessage to find out whether it loaded.
            return lib;
        }

        /// <summary>
        /// Opens the library from a connection using an already instantiated datastore.
        /// </summary>
        /// <param name="connection">Connection containing library information.</param>
        /// <param name="store">Datastore with connection to library.</param>
        /// <param name="session">Session the library will be opened in.</param>
        /// <returns>Instance of the Library class.</returns>
        internal static Library Open(DataStoreConnection connection, DataStore store, Session session)
        {
            // The library is created outside the try block, so the catch can record the failure on
            // it and a Library object is always returned.
            Library lib = new Library(connection, session);

            try
            {
                // Create missing system tables (for old lib files)
                CreateSystemTables(store);

                // Use methods below to fetch core tables
                lib.LoadPackages(store);
                // Order matters here. LoadScenarios looks up Projects by id, so projects must load
                // first. Dependency and result loading look up Scenarios by id. LoadStructure
                // relies on the IsResult flags set by LoadScenarioResults to keep result scenarios
                // out of folders and projects.
                lib.UpdateStatusFields();
                lib.InitDataFeeds(store);
                // Broken ids are collected before the library objects load, and RepairBrokenIds
                // handles them only after everything is loaded.
                HashSet<string> brokenIds = lib.GetBrokenIds(store);
                lib.LoadLibrary(store);
                lib.LoadFolders(store);
                lib.LoadProjects(store);
                lib.LoadScenarios(store);
                lib.LoadScenarioDependencies(store);
                lib.LoadScenarioResults(store);
                lib.LoadStructure(store);
                // Runs after structure loading, once every scenario has its project and active
                // flag.
                lib.PopulateResultingScenarios();
                lib.SetDefaultProjects(store);
                lib.LoadAuditToScenarioRecords(store);
                lib.RepairBrokenIds(brokenIds, store);
                lib.RefreshDataFeeds(store);
                lib.InitSimpleMode();
                lib.InitIsPartialLibrary();

                // The open only writes back when repairs were needed and actually left changes.
                // For example, with no broken ids the store is never written here, apart from
                // anything done by CreateSystemTables or LoadLibrary.
                if (brokenIds.Count > 0 && lib.HasChanges())
                {
                    lib.Save(store);
                }

                // Open successful library
                return lib;
            }
            catch (Exception e)
            {
                // Unsuccessful library
                lib.Status = LibraryStatus.GeneralFailure;
                // The exception is not rethrown. Its full text, including the stack trace, goes
                // into StatusMessage and the library is returned with GeneralFailure.
                lib.StatusMessage = e.ToString();
            }

            // Unsuccessful library
            return lib;
        }

        /* ---------------------------------------------------------------*/

        /// <summary>
        /// Loads the packages, using the given datastore.
        /// </summary>
        /// <param name="store">IDataStore.</param>
        private void LoadPackages(DataStore store)
        {
            // Events are suspended while rows are added and restored in the finally block, even if
            // a row fails to convert partway through.
            try
            {
                this.Packages.SuspendEvents = true;
                PackageManager pkgManager = new PackageManager();
                DataTable pkgTable = store.CreateDataTable("core_Package");

                foreach (DataRow row in pkgTable.Rows)
                {
                    string name = Convert.ToString(row["Name"]);
                    string displayName = Convert.ToString(row["DisplayName"]);
                    string description = Convert.ToString(row["Description"]);
                    string version = Convert.ToString(row["Version"]);
                    double schemaVersion = Convert.ToDouble(row["SchemaVersion"]);

                    // The core row does not go through installed-package lookup. It records the
                    // stored schema version and adds the system package.
                    if (name == "core")
                    {
                        this.CoreSchemaVersion = schemaVersion;
                        // The next two branches add a MissingPackage placeholder when the stored
                        // name and version are not installed, so the library still lists the
                        // package, and otherwise add the installed package.
                        this.Packages.Add(pkgManager.GetSystemPackage());
                    }
                    else if (!pkgManager.IsPackageInstalled(name, version))
                    {
                        // Create missing package

                        this.Packages.Add(new MissingPackage(name, displayName, 
                            description, version, schemaVersion));
                    }
                    else
                    {
                        // Get installed package

                        Package pkg = pkgManager.GetInstalledPackage(name, version);
                        this.Packages.Add(pkg);
                    }
                }

                // Runs once, after every row has been added and while events are still suspended.
                RestorePackageFriendlyNamesByLoadOrder();
            }
            finally
            {
                this.Packages.SuspendEvents = false;
            }
        }

        /* ---------------------------------------------------------------*/

        /// <summary>
        /// Loads the library, using the given datastore.
        /// </summary>
        /// <param name="store">IDataStore.</param>
        private void LoadLibrary(DataStore store)
        {
            // hadInvalidFields is set whenever a value had to be defaulted. hadValidFields records
            // only whether a stored DateLastModified was found.
            bool hadInvalidFields = false;
            bool hadValidFields = false;

            // Read library attributes

            DataTable library = store.CreateDataTable("core_Library");

            // Only a table with exactly one row is read. Zero or several rows leave the properties
            // unset, so both defaults below apply and the row is rewritten.
            if (library.Rows.Count == 1)
            {
                DataRow row = library.Rows[0];

                this.SetName(CoreShared.GetDataStr(row["Name"]));
                this.SetOwner(CoreShared.GetDataStr(row["Owner"]));
                this.SetDescription(CoreShared.GetDataStr(row["Description"]));
                this.SetIsReadOnly(CoreShared.GetDataBool(row, "IsReadOnly"));
                this.Guid = CoreShared.GetDataStr(row, "Guid");


                // A DBNull timestamp is left unconverted, and the date is defaulted below instead.
                if (row["DateLastModified"] != DBNull.Value)
                {
                    this.LastModified = Convert.ToDateTime(row["DateLastModified"], CultureInfo.InvariantCulture);
                    hadValidFields = true;
                }
            }

            // Validate library attributes

            if (string.IsNullOrWhiteSpace(this.Name))
            {
                // The name falls back to the library file name, e.g. a connection string
                // "libs/Base.db" gives "Base".
                this.Name = Path.GetFileNameWithoutExtension(this.Connection.ConnectionString);
                hadInvalidFields = true;
            }

            if (!hadValidFields)
            {
                // This also applies when no single row was read, because hadValidFields is then
                // still false.
                this.LastModified = DateTime.Now;
                hadInvalidFields = true;
            }

            // SaveLibrary deletes core_Library and writes one fresh row, so the defaults are
            // stored and the next open reads them back.
            if (hadInvalidFields)
            {
                // Resave if broken for some reason

                this.SaveLibrary(store);
            }
        }

        /* ---------------------------------------------------------------*/

        /// <summary>
        /// Loads the folders, using the given data store.
        /// </summary>
        /// <param name="store">IDataStore.</param>
        private void LoadFolders(DataStore store)
        {
            // Events stay suspended for the whole read and are restored in the finally block, even
            // if conversion fails.
            try
            {
                this.Folders.SuspendEvents = true;

                // Read folder attributes

                DataTable table = store.CreateDataTable("core_Folder");

                foreach (DataRow row in table.Rows)
                {
                    int    id = Convert.ToInt32(row["FolderId"], CultureInfo.InvariantCulture);
                    string name = CoreShared.GetDataStr(row, "Name");
                    string owner = CoreShared.GetDataStr(row, "Owner");
                    string description = CoreShared.GetDataStr(row, "Description");
                    bool readOnly = CoreShared.GetDataBool(row, "IsReadOnly");
                    // There is no DBNull check on this timestamp. Convert.ToDateTime throws on
                    // DBNull, and Open turns that into GeneralFailure.
                    DateTime lastModified = Convert.ToDateTime(row["DateLastModified"], CultureInfo.InvariantCulture);

                    // Folders are created here without their children; LoadStructure links the
                    // children later by id.
                    Folder folder = new Folder(id, name, owner, description, readOnly, lastModified, this);
                    this.Folders.Add(folder);
                }
            }
            finally
            {
                this.Folders.SuspendEvents = false;
            }
        }

        /* ---------------------------------------------------------------*/

        /// <summary>
        /// Loads the projects, using the given data store.
        /// </summary>
        /// <param name="store">IDataStore.</param>
        private void LoadProjects(DataStore store)
        {
            try
            {
                // Same suspend-and-restore pattern as LoadFolders.
                this.Projects.SuspendEvents = true;

                // Read project attributes

                DataTable table = store.CreateDataTable("core_Project");

                foreach (DataRow row in table.Rows)
                {
                    int id = Convert.ToInt32(row["ProjectId"], CultureInfo.InvariantCulture);
                    string name = CoreShared.GetDataStr(row, "Name");
                    string owner = CoreShared.GetDataStr(row["Owner"]);
                    string description = CoreShared.GetDataStr(row["Description"]);
                    bool readOnly = CoreShared.GetDataBool(row, "IsReadOnly");
                    bool active = CoreShared.GetDataBool(row, "IsActive");
                    // Defaults to now and is overwritten only when the row holds a timestamp.
                    DateTime dateLastModified = DateTime.Now;

                    /* DataRow might not have timestamp data */

                    if (row["DateLastModified"] != DBNull.Value)
                    {
                        dateLastModified = Convert.ToDateTime(row["DateLastModified"], CultureInfo.InvariantCulture);
                    }

                    /* Create and add the project object */

                    Project project = new Project(
                        id, name, owner, description, active, readOnly, dateLastModified, this);

                    // Each project's feeds are refreshed as it is created, before it is added to
                    // Projects.
                    project.RefreshDataFeeds(store);

                    // When several rows are marked active, the last active project read becomes
                    // ActiveProject.
                    if (project.IsActive)
                    {
                        this.ActiveProject = project;
                    }

                    this.Projects.Add(project);
                }
            }
            finally
            {
                this.Projects.SuspendEvents = false;
            }
        }

        /* ---------------------------------------------------------------*/

        /// <summary>
        /// Loads the scenarios, using the given data store.
        /// </summary>
        /// <param name="store">IDataStore.</param>
        private void LoadScenarios(DataStore store)
        {
            try
            {
                this.Scenarios.SuspendEvents = true;

                /* Read scenario attributes */

                DataTable table = store.CreateDataTable("core_Scenario");

                foreach (DataRow row in table.Rows)
                {
                    // The stored project id is resolved through Projects, which is why
                    // LoadProjects must run before this method.
                    int projectId = Convert.ToInt32(row["ProjectId"], CultureInfo.InvariantCulture);
                    int scenarioId = Convert.ToInt32(row["ScenarioId"], CultureInfo.InvariantCulture);
                    string name = CoreShared.GetDataStr(row, "Name");
                    string owner = CoreShared.GetDataStr(row["Owner"]);
                    string description = CoreShared.GetDataStr(row["Description"]);
                    // The stored integer is cast straight to RunStatus without a range check.
                    RunStatus runStatus = (RunStatus)Convert.ToInt32(row["RunStatus"], CultureInfo.InvariantCulture);
                    string runLog = CoreShared.GetDataStr(row["RunLog"]);
                    bool mergeDependencies = CoreShared.GetDataBool(row, "MergeDependencies");
                    string ignoreDependencies = CoreShared.GetDataStr(row["IgnoreDependencies"]);
                    bool active = CoreShared.GetDataBool(row, "IsActive");
                    bool readOnly = CoreShared.GetDataBool(row, "IsReadOnly");
                    DateTime dateLastModified = Convert.ToDateTime(row["DateLastModified"], CultureInfo.InvariantCulture);

                    // The scenario is attached to its project at construction, while dependencies,
                    // results and structure links are added by the later load steps.
                    Scenario scenario = new Scenario(scenarioId, name, owner, description,
                        mergeDependencies, ignoreDependencies, runStatus, runLog, active, readOnly, dateLastModified, this.Projects[projectId]);

                    scenario.RefreshDataFeeds(store);
                    this.Scenarios.Add(scenario);
                }
            }
            finally
            {
                this.Scenarios.SuspendEvents = false;
            }
        }

        /* ---------------------------------------------------------------*/

        /// <summary>
        /// Loads the scenario dependencies, using the given data store.
        /// </summary>
        /// <param name="store">IDataStore.</param>
        private void LoadScenarioDependencies(DataStore store)
        {
            // The table is read once and then filtered in memory for each scenario.
            DataTable dependencies = store.CreateDataTable("core_ScenarioDependency");

            foreach (Scenario s in this.Scenarios)
            {
                try
                {
                    s.Dependencies.SuspendEvents = true;
                    // The filter looks like "ScenarioId=12". Selecting with sort "Priority"
                    // returns the rows in ascending priority, which restores the order
                    // SaveScenarioDependencies wrote.
                    string filter = string.Format(CultureInfo.InvariantCulture, "{0}={1}", "ScenarioId", s.Id);
                    DataRow[] rows = dependencies.Select(filter, "Priority");

                    foreach (DataRow row in rows)
                    {
                        int dependencyId = Convert.ToInt32(row["DependencyId"], CultureInfo.InvariantCulture);
                        // Dependencies are resolved by id through Scenarios, so every scenario
                        // must already be loaded, including ones that appear later in the table.
                        s.Dependencies.Add(this.Scenarios[dependencyId]);
                    }
                }
                finally
                {
                    s.Dependencies.SuspendEvents = false;
                }
            }
        }

        /* ---------------------------------------------------------------*/

        /// <summary>
        /// Loads the scenario results, using the given data store.
        /// </summary>
        /// <param name="store">IDataStore.</param>
        private void LoadScenarioResults(DataStore store)
        {
            DataTable results = store.CreateDataTable("core_ScenarioResult");

            foreach (Scenario s in this.Scenarios)
            {
                // Builds the same "ScenarioId=n" filter as for dependencies, with no sort, so
                // results keep table order.
                string filter = string.Format(CultureInfo.InvariantCulture, "{0}={1}", "ScenarioId", s.Id);
                DataRow[] rows = results.Select(filter);

                foreach (DataRow row in rows)
                {
                    int resultId = Convert.ToInt32(row["ResultId"], CultureInfo.InvariantCulture);
                    Scenario r = this.Scenarios[resultId];
                    s.Results.Add(this.Scenarios[resultId]);
                    // Marking the scenario as a result is what makes SetFolderStructure keep it
                    // out of folder and project collections. Setting ParentScenario links it back
                    // to the scenario whose Results hold it.
                    r.SetIsResult(true);
                    r.ParentScenario = s;
                }
            }
        }

        /* ---------------------------------------------------------------*/

        private void PopulateResultingScenarios()
        {
            // Adds to each project's Results every active scenario that belongs to it. This
            // compares every project with every scenario, e.g. 3 projects and 40 scenarios make
            // 120 checks.
            foreach (Project p in this.Projects)
            {
                try
                {
                    p.Results.SuspendEvents = true;

                    foreach (Scenario s in this.Scenarios)
                    {
                        if (s.Project == p && s.IsActive)
                        {
                            p.Results.Add(s);
                            // The scenario's change list is cleared after it is added, so it does
                            // not show pending changes right after loading.
                            s.Changes.Clear();
                        }
                    }
                }
                finally
                {
                    p.Results.SuspendEvents = false;
                }
            }
        }

        /* ---------------------------------------------------------------*/

        /// <summary>
        /// Loads the structure (i.e. folders, projects, scenarios) for the library.
        /// </summary>
        /// <param name="store">IDataStore.</param>
        private void LoadStructure(DataStore store)
        {
            // Folders are linked first and projects second. Each parent's child collections have
            // events suspended only while its own links are set.
            DataTable structure = store.CreateDataTable("core_Structure");

            foreach (Folder f in this.Folders)
            {
                f.Folders.SuspendEvents = true;
                f.Projects.SuspendEvents = true;
                f.Scenarios.SuspendEvents = true;
                SetFolderStructure(f, structure);
                f.Folders.SuspendEvents = false;
                f.Projects.SuspendEvents = false;
                f.Scenarios.SuspendEvents = false;
            }

            foreach (Project p in this.Projects)
            {
                p.Folders.SuspendEvents = true;
                p.Scenarios.SuspendEvents = true;
                SetFolderStructure(p, structure);
                p.Folders.SuspendEvents = false;
                p.Scenarios.SuspendEvents = false;
            }
        }

        /* ---------------------------------------------------------------*/

        private void SetFolderStructure(object parent, DataTable structure)
        {
            // Any parent that is not a Folder is cast to Project. Any other type would throw
            // InvalidCastException here.
            Folder f = parent as Folder;
            int parentId;

            if (f != null)
            {
                parentId = f.Id;
            }
            else
            {
                Project p = (Project)parent;
                parentId = p.Id;
            }

            // The filter looks like "(ParentObjectId=7)" and matches on the id alone, without a
            // parent type.
            string filter = string.Format(CultureInfo.InvariantCulture, "({0}={1})", "ParentObjectId", parentId);
            DataRow[] rows = structure.Select(filter);

            for (int i = 0; i < rows.Length; i++)
            {
                int childId = Convert.ToInt32(rows[i]["ChildObjectId"], CultureInfo.InvariantCulture);
                LibraryObjectType childType = (LibraryObjectType)Convert.ToInt32(rows[i]["ChildObjectType"], CultureInfo.InvariantCulture);

                if (childType == LibraryObjectType.Folder)
                {
                    Folder childFolder = this.Folders[childId];
                    // IsChild marks a folder as nested under another object.
                    childFolder.IsChild = true;

                    Folder pf = parent as Folder;

                    if (pf != null)
                    {
                        pf.Folders.Add(childFolder);
                    }
                    else
                    {
                        Project childParent = parent as Project;

                        if (childParent != null)
                        {
                            childParent.Folders.Add(childFolder);
                        }
                    }
                    
                }
                else if (childType == LibraryObjectType.Project)
                {
                    // Project children are expected only under folders, and the cast to Folder
                    // below relies on that.
                    Project childProject = this.Projects[childId];
                    childProject.IsChild = true;
                    ((Folder)parent).Projects.Add(childProject);
                }
                else if (childType == LibraryObjectType.Scenario)
                {
                    // Result scenarios are skipped here and reach the tree only through their
                    // parent scenario's Results. This relies on LoadScenarioResults having set
                    // IsResult first.
                    Scenario childScenario = this.Scenarios[childId];

                    // Results scenarios are not added to the parent

                    if (!childScenario.IsResult)
                    {
                        Folder pf = parent as Folder;

                        if (pf != null)
                        {
                            pf.Scenarios.Add(childScenario);
                        }
                        else
                        {
                            Project childParent = parent as Project;

                            if (childParent != null)
                            {
                                childParent.Scenarios.Add(childScenario);
                            }
                        }
                    }
                }
            }
        }

        /* ---------------------------------------------------------------*/
        /* ---------------------------------------------------------------*/
        /* ---------------------------------------------------------------*/

        // COPY METHODS

        /* ---------------------------------------------------------------*/
        /* ---------------------------------------------------------------*/
        /* ---------------------------------------------------------------*/

        /// <summary>
        /// Copy children from one library object to another (e.g. the copy children
        /// for a folder object)
        /// </summary>
        /// <param name="sourceObject">Object (Folder or Project).</param>
        /// <param name="targetObject">Object.</param>
        /// <param name="sourceStore">DataStore.</param>
        /// <param name="targetStore">DataStore.</param>
        /// <param name="options">Copy options.</param>
        /// <param name="parentProject">Parent project.</param>
        internal void CopyObjectChildren(
            object sourceObject, object targetObject, DataStore sourceStore, DataStore targetStore, 
            CopyOption options, Project parentProject, NewItemTracker tracker)
        {
            // A Folder source means the target is also a Folder; any other source is treated as a
            // Project. Each child kind is copied only when its CopyOption flag is set. Each copy
            // is added both to the library's collection and to the new parent. Folder copies
            // recurse back into this method through CopyFolderInternal when CopyChildren is set.
            Folder sourceFolder = sourceObject as Folder;

            // Copy children of source folder to target folder

            if (sourceFolder != null)
            {
                Folder newFolder = (Folder)targetObject;

                if (options.HasFlag(CopyOption.CopyFolders))
                {
                    foreach(Folder f in sourceFolder.Folders)
                    {
                        if (!f.IsDeleted)
                        {
                            // parentProject is passed through unchanged, so scenarios in nested
                            // folders are created in the same project as their enclosing copy.
                            Folder childFolder = this.CopyFolderInternal(f, f.Name, options, parentProject, sourceStore, targetStore, tracker);
                            childFolder.IsChild = true;
                            this.Folders.Add(childFolder);
                            newFolder.Folders.Add(childFolder);
                        }
                    }
                }

                if (options.HasFlag(CopyOption.CopyProjects))
                {
                    foreach (Project p in sourceFolder.Projects)
                    {
                        if (!p.IsDeleted)
                        {
                            // The project copy is given its own project as the parent for its
                            // scenarios; see the six-argument CopyProjectInternal.
                            Project childProject = this.CopyProjectInternal(p, p.Name, sourceStore, targetStore, options, tracker);
                            childProject.IsChild = true;
                            this.Projects.Add(childProject);
                            newFolder.Projects.Add(childProject);
                            // Copying a project into a folder turns simple mode off.
                            SetSimpleMode(false);
                        }
                    }
                }

                if (options.HasFlag(CopyOption.CopyScenarios))
                {
                    foreach (Scenario s in sourceFolder.Scenarios)
                    {
                        if (!s.IsDeleted)
                        {
                            // The flag is the same for every scenario in the loop and only selects
                            // how each scenario's data is gathered.
                            bool flattenDependencies = options.HasFlag(CopyOption.FlattenDependencies);

                            Scenario childScenario = this.CopyScenarioInternal(s, s.Name, parentProject, flattenDependencies, sourceStore, targetStore, tracker);
                            childScenario.IsChild = true;
                            this.Scenarios.Add(childScenario);
                            newFolder.Scenarios.Add(childScenario);
                        }
                    }
                }
            }
                
            // Copy children of source project to target project

            else
            {
                // The project branch copies only folders and scenarios, matching the child kinds
                // CreateStructureRecords writes for projects.
                Project sourceProject = (Project)sourceObject;
                Project newProject = (Project)targetObject;

                if (options.HasFlag(CopyOption.CopyFolders))
                {
                    foreach (Folder f in sourceProject.Folders)
                    {
                        if (!f.IsDeleted)
                        {
                            Folder childFolder = this.CopyFolderInternal(f, f.Name, options, parentProject, sourceStore, targetStore, tracker);
                            childFolder.IsChild = true;
                            this.Folders.Add(childFolder);
                            newProject.Folders.Add(childFolder);
                        }
                    }
                }

                if (options.HasFlag(CopyOption.CopyScenarios))
                {
                    foreach (Scenario s in sourceProject.Scenarios)
                    {
                        if (!s.IsDeleted)
                        {
                            bool flattenDependencies = options.HasFlag(CopyOption.FlattenDependencies);

                            Scenario childScenario = this.CopyScenarioInternal(s, s.Name, parentProject, flattenDependencies, sourceStore, targetStore, tracker);
                            childScenario.IsChild = true;
                            this.Scenarios.Add(childScenario);
                            newProject.Scenarios.Add(childScenario);
                        }
                    }
                }
            }
        }
        
        /* ---------------------------------------------------------------*/

        /// <summary>
        /// Copy the specified folder (and optionally its contents) to the new folder name.
        /// </summary>
        /// <param name="sourceFolder">Source folder.</param>
        /// <param name="newFolderName">New folder name.</param>
        /// <param name="options">Copy options.</param>
        internal Folder CopyFolderInternal(Folder sourceFolder, string newFolderName, CopyOption options, NewItemTracker tracker)
        {
            // This is the entry point for a folder copy. It opens one transaction scope, a target
            // store on this library and a source store from the shared helper, then hands off to
            // the seven-argument overload.
            Folder folder = null;

            using (PelbeRexTransactionScope scope = Session.CreateTransactionScope())
            {
                DataStore targetStore = null;
                DataStore sourceStore = null;
                Project parentProject = null;
                Library sourceLibrary = sourceFolder.Library;

                try
                {
                    targetStore = this.CreateDataStore();
                    sourceStore = CoreShared.GetOrCreateSourceStore(sourceLibrary, this, targetStore);

                    // When the folder holds a scenario with no project, a project is created in
                    // the target, using the name, owner and description of the source folder's
                    // parent project. The copied scenarios are then created in that project. It is
                    // made writable and passes false for the second flag.
                    if (CoreShared.FolderContainsScenarioWithNoProject(sourceFolder))
                    {
                        Project sourceParentProject = CoreShared.GetParentProjectForFolder(sourceFolder);
                        parentProject = this.HandleProjectCopy(
                            sourceParentProject.Name,
                            sourceParentProject.Owner,
                            sourceParentProject.Description,
                            readOnly: false, false, targetStore);
                    }

                    folder = this.CopyFolderInternal(sourceFolder, newFolderName, options, parentProject, sourceStore, targetStore, tracker);
                }
                finally
                {
                    // Both stores go to the helper, which handles the case where they are the same
                    // object.
                    CoreShared.DisposeSourceStore(sourceStore, targetStore);
                }

                // Reached only when the copy did not throw, so a failed copy leaves the scope
                // uncompleted.
                scope.Complete();
            }

            return folder;
        }

        /* ---------------------------------------------------------------*/

        /// <summary>
        /// Copy the specified folder to the new folder name (optionally copying the contents of the folder).
        /// </summary>
        /// <param name="sourceFolder">Source folder.</param>
        /// <param name="newFolderName">New folder name.</param>
        /// <param name="options">Copy options.</param>
        /// <param name="parentProject">Parent project.</param>
        /// <param name="sourceStore">DataStore.</param>
        /// <param name="targetStore">DataStore.</param>
        internal Folder CopyFolderInternal(Folder sourceFolder, string newFolderName, CopyOption options, Project parentProject, DataStore sourceStore, DataStore targetStore, NewItemTracker tracker)
        {
            // The new folder is created empty in the target store, and its children are added only
            // when CopyChildren is set.
            Folder folder = this.NewFolderInternal(newFolderName, targetStore);

            if (options.HasFlag(CopyOption.CopyChildren))
            {
                this.CopyObjectChildren(sourceFolder, folder, sourceStore, targetStore, options, parentProject, tracker);
            }

            return folder;
        }

        /* ---------------------------------------------------------------*/

        /// <summary>
        /// Copy the specified project to the new name (optionally copying the contents of the project).
        /// </summary>
        /// <param name="sourceProject">Project.</param>
        /// <param name="newProjectName">New project name.</param>
        /// <param name="options">Copy options.</param>
        internal Project CopyProjectInternal(Project sourceProject, string newProjectName, CopyOption options, NewItemTracker tracker)
        {
            // Same pattern as the folder entry point. The source store is the target store when
            // both projects share this library, and a separate store from the source library
            // otherwise.
            Project project = null;

            using (PelbeRexTransactionScope scope = Session.CreateTransactionScope())
            {
                DataStore targetStore = null;
                DataStore sourceStore = null;

                try
                {
                    targetStore = this.CreateDataStore();
                    sourceStore = targetStore;

                    // If the source and target libraries are not the same, save
                    // sourcestore to a separate store while we copy

                    if (sourceProject.Library != this)
                    {
                        sourceStore = sourceProject.Library.CreateDataStore();
                    }

                    project = this.CopyProjectInternal(sourceProject, newProjectName, sourceStore, targetStore, options, tracker);
                }
                finally
                {
                    // The target store is always disposed. The source store is disposed only when
                    // it is a separate object, so a shared store is never disposed twice.
                    if (targetStore != null)
                    {
                        targetStore.Dispose();
                    }

                    if (sourceStore != null && sourceStore != targetStore)
                    {
                        sourceStore.Dispose();
                    }
                }

                scope.Complete();
            }

            return project;
        }

        /* ---------------------------------------------------------------*/

        /// <summary>
        /// Copy the specified project to the new name (optionally copying the contents of the project).
        /// </summary>
        /// <param name="sourceProject">Project.</param>
        /// <param name="newName">New name.</param>
        /// <param name="sourceStore">DataStore.</param>
        /// <param name="targetStore">DataStore.</param>
        internal Project CopyProjectInternal(Project sourceProject, string newName, DataStore sourceStore, DataStore targetStore, CopyOption options, NewItemTracker tracker)
        {
            // With UseSourcePrimaryKeys set, CopyRecords keeps the source key values instead of
            // drawing new ones from GetNextSequenceId.
            bool useSourcePrimaryKeys = options.HasFlag(CopyOption.UseSourcePrimaryKeys);

            // Passing overwriteExistingWhenNameMatches true means HandleProjectCopy is allowed to
            // overwrite an existing project with the same name rather than always creating a new
            // one.
            Project targetProject = this.HandleProjectCopy(
                newName,
                sourceProject.Owner,
                sourceProject.Description,
                sourceProject.IsReadOnly,
                overwriteExistingWhenNameMatches: true,
                targetStore);

            foreach (DataFeed feed in targetProject.DataFeeds)
            {
                foreach (DataSheet sheet in feed.DataSheets)
                {
                    // Every target sheet is emptied first. This matters because CopyRecords
                    // returns without copying when its target already has visible rows, such as
                    // auto-populated defaults.
                    CoreShared.DeleteAllTableRows(sheet.GetData(targetStore));
                }
            }

            foreach (DataFeed feed in sourceProject.DataFeeds)
            {
                // Feeds the target project does not have are skipped, so their sheets are not
                // copied.
                if (targetProject.DataFeeds.Contains(feed.Name))
                {
                    foreach (DataSheet ds in feed.DataSheets)
                    {
                        DataSheet targetDataSheet = targetProject.GetDataSheet(ds.Name);
                        this.CopyRecords(ds, sourceStore, targetDataSheet, targetStore, useSourcePrimaryKeys);
                    }
                }
            }

            if (options.HasFlag(CopyOption.CopyChildren))
            {
                // Children are copied after the project's own data, with targetProject as
                // parentProject so copied scenarios are created in the new project.
                this.CopyObjectChildren(sourceProject, targetProject, sourceStore, targetStore, options, targetProject, tracker);
            }

            if (tracker != null)
            {
                // The source-to-copy pair is recorded so scenario dependencies can later be
                // pointed at the copied scenarios.
                tracker.NewProjects.Add(sourceProject, targetProject);
            }

            return targetProject;
        }

        /* ---------------------------------------------------------------*/

        /// <summary>
        /// Copy the source scenario (input data only) to the specified project.
        /// </summary>
        /// <param name="sourceScenario">Scenario.</param>
        /// <param name="targetScenarioName">Target scenario name.</param>
        /// <param name="targetProject">Project.</param>
        /// <param name="flattenDependencies">Controls the flattening of scenario dependencies.</param>
        internal Scenario CopyScenario(Scenario sourceScenario, string targetScenarioName, Project targetProject, bool flattenDependencies)
        {
            // Unlike the folder and project entry points, this opens no transaction scope. It also
            // passes no tracker, so cross-project dependencies are not relinked afterwards.
            Scenario scenario = null;
            DataStore targetStore = null;
            DataStore sourceStore = null;

            try
            {
                targetStore = this.CreateDataStore();
                sourceStore = targetStore;

                // If the source and target libraries are not the same, save
                // sourcestore to a separate store while we copy

                if (sourceScenario.Library != this)
                {
                    sourceStore = sourceScenario.Library.CreateDataStore();
                }

                scenario = this.CopyScenarioInternal(sourceScenario, targetScenarioName, targetProject, flattenDependencies, sourceStore, targetStore, null);
            }
            finally
            {
                // Same disposal rule as CopyProjectInternal: a store shared by source and target
                // is disposed once.
                if (targetStore != null)
                {
                    targetStore.Dispose();
                }

                if (sourceStore != null && sourceStore != targetStore)
                {
                    sourceStore.Dispose();
                }
            }

            return scenario;
        }

        /* ---------------------------------------------------------------*/

        /// <summary>
        /// DataSheets to copy.
        /// </summary>
        /// <param name="sourceScenario">Source Scenario.</param>
        /// <param name="targetScenarioName">Target Scenario Name.</param>
        /// <param name="targetProject">Target Project.</param>
        /// <param name="flattenDependencies">Indicates whether to flatten dependencies.</param>
        /// <param name="sourceStore">Source Store.</param>
        /// <param name="targetStore">Target Store.</param>
        internal Scenario CopyScenarioInternal(Scenario sourceScenario, string targetScenarioName, Project targetProject, bool flattenDependencies, DataStore sourceStore, DataStore targetStore, NewItemTracker tracker)
        {
            // The scenario is built in steps. An empty scenario is created and its auto-populated
            // rows are cleared; the target project may be seeded; the source feeds are chosen;
            // then the sheets that have data are copied.
            DataFeedCollection dataFeeds = null;

            // Create empty new scenario
            Scenario targetScenario = this.NewScenarioInternal(targetScenarioName, sourceScenario.Owner, sourceScenario.Description, 
                sourceScenario.MergeDependencies, sourceScenario.SerializeIgnoreDependencies(), targetProject, isResult: false, targetStore);

            // Preemptively delete auto-populated rows (sourceScenario may have incomplete information because some data defaults only to projects and not to scenarios)

            foreach (DataFeed feed in targetScenario.DataFeeds)
            {
                foreach (DataSheet sheet in feed.DataSheets)
                {
                    // Clearing every target sheet first means that CopyFrom below writes into
                    // empty sheets rather than appending to default rows.
                    CoreShared.DeleteAllTableRows(sheet.GetData(targetStore));
                }
            }

            // Test whether Project appears unedited
            if (targetProject != sourceScenario.Project && ProjectAppearsUnedited(targetProject, targetStore))
            {
                // This runs only when copying into a different project that still holds nothing
                // but auto-populated rows. Project sheets without default record metadata are then
                // copied from the source scenario's project with fresh keys, and sheets with
                // defaults keep their defaults.
                foreach (DataFeed feed in sourceScenario.Project.DataFeeds)
                {
                    if (targetProject.DataFeeds.Contains(feed.Name))
                    {
                        foreach (DataSheet ds in feed.DataSheets)
                        {
                            DataSheet targetDataSheet = targetProject.GetDataSheet(ds.Name);

                            if (ds.MetaData.DefaultRecordMetaData.Count == 0)
                            {
                                this.CopyRecords(ds, sourceStore, targetDataSheet, targetStore, false);
                            }
                        }
                    }
                }
            }

            // Copy datasheet data from source scenario to new scenario
            if (flattenDependencies)
            {
                // When flattening, the feeds come from Scenario.PrioritizeDataFeeds over the
                // source scenario and store rather than from the scenario's own feeds.
                dataFeeds = Scenario.PrioritizeDataFeeds(sourceScenario, sourceStore);
            }
            else
            {
                // Without flattening, the scenario's own feeds are copied. Dependencies are shared
                // by reference only when the copy stays in the same project; cross-project copies
                // are relinked by ResolveDependenciesAfterCopy.
                dataFeeds = sourceScenario.DataFeeds;

                // If in place copy, add dependencies
                if (sourceScenario.Project == targetScenario.Project)
                {
                    foreach (Scenario s in sourceScenario.Dependencies)
                    {
                        targetScenario.Dependencies.Add(s);
                    }
                }
            }

            foreach (DataFeed feed in dataFeeds)
            {
                // Feeds missing from the target scenario are skipped, along with all their sheets.
                if (targetScenario.DataFeeds.Contains(feed.Name))
                {
                    DataFeed targetFeed = targetScenario.DataFeeds[feed.Name];

                    foreach (DataSheet ds in feed.DataSheets)
                    {
                        // Only sheets that hold data in the source store are copied, and empty
                        // sheets stay empty after the clear above.
                        if (ds.HasDataCheckExternal(sourceStore))
                        {
                            DataSheet targetDataSheet = targetFeed.DataSheets[ds.Name];

                            // When flattening a sheet that supports record duplication, each sheet
                            // returned by GetMergeDependencyDatasheets is copied into the one
                            // target sheet in list order. Every other case copies the single
                            // source sheet.
                            if (flattenDependencies && CoreShared.DatasheetSupportsRecordDuplication(ds))
                            {
                                List<DataSheet> childSheets = CoreShared.GetMergeDependencyDatasheets(sourceScenario, ds, sourceStore);

                                foreach (DataSheet childDs in childSheets)
                                {
                                    targetDataSheet.CopyFrom(childDs, sourceStore, targetStore);
                                }
                            }
                            else
                            {
                                targetDataSheet.CopyFrom(ds, sourceStore, targetStore);
                            }
                        }
                    }
                }
            }

            if (tracker != null)
            {
                // The tracker takes the copy first and the source second, the reverse of the
                // NewProjects.Add call in CopyProjectInternal.
                tracker.Add(targetScenario, sourceScenario);
            }

            return targetScenario;
        }

        /* ---------------------------------------------------------------*/

        internal static bool ProjectAppearsUnedited(Project p, DataStore store)
        {
            // Returns true only when every sheet's visible row count equals its default record
            // count, or is zero for sheets without defaults. For example, a sheet with 2 default
            // records and 3 rows returns false. DefaultView excludes deleted rows from the count,
            // and a project with no feeds returns true.
            foreach (DataFeed feed in p.DataFeeds)
            {
                foreach (DataSheet ds in feed.DataSheets)
                {
                    DataTable table = ds.GetData(store);

                    if (ds.MetaData.DefaultRecordMetaData.Count > 0)
                    {
                        if (ds.MetaData.DefaultRecordMetaData.Count == table.DefaultView.Count)
                        {
                            // All autopopulated records, fine
                            continue;
                        }
                        else
                        {
                            // Not all autopopulated records, something else was edited too
                            return false;
                        }
                    }
                    else
                    {
                        if (table.DefaultView.Count != 0)
                        {
                            // No autopopulated datasheet, there are records, project was edited
                            return false;
                        }
                    }
                }
            }

            // If we reach here, all datasheets were checked and their contents appear autopopulated
            return true;
        }

        /* ---------------------------------------------------------------*/

        internal static void ResolveDependenciesAfterCopy(CopyOption options, NewItemTracker tracker)
        {
            // All scenarios will have the same dependencies as the source.
            // We need to re-link to the new scenarios in the case that the source
            // scenario belongs to a project that was copied rather than just
            // the scenario.  First check flatten.

            if (options.HasFlag(CopyOption.FlattenDependencies))
            {
                // Flattened copies carry no dependencies, so there is nothing to relink.
                return;
            }

            // The tracker must be non-null here. Each copy gets the copies of its source's
            // non-deleted dependencies, but only when it sits in a different project from its
            // source. Same-project copies already received the original dependencies in
            // CopyScenarioInternal, so this condition avoids adding them twice.
            foreach (Scenario target in tracker.NewScenarios)
            {
                Scenario source = tracker.SourceFromNew(target);

                foreach (Scenario srcDependency in source.Dependencies)
                {
                    if (!srcDependency.IsDeleted && target.Project != source.Project)
                    {
                        target.Dependencies.Add(tracker.NewFromSource(srcDependency));
                    }
                }
            }
        }

        /* ---------------------------------------------------------------*/
        
        /// <summary>
        /// Copies records between two sheets.
        /// </summary>
        /// <param name="ds">DataSheet to copy from.</param>
        /// <param name="sstore">Source store.</param>
        /// <param name="targetDataSheet">DataSheet to copy to.</param>
        /// <param name="tstore">Target store.</param>
        /// <param name="useSourcePrimaryKeys">Whether to keep the source primary keys.</param>
        private void CopyRecords(DataSheet ds, DataStore sstore, DataSheet targetDataSheet, DataStore tstore, bool useSourcePrimaryKeys)
        {
            // Both tables are read through their sheets for the given store, so source and target
            // may live in different libraries.
            DataTable sourceDataTable = ds.GetData(sstore);
            DataTable targetDataTable = targetDataSheet.GetData(tstore);

            // A target with any visible rows is left untouched. This is why callers clear target
            // sheets first, and why a child sheet referenced by several columns is copied only
            // once.
            if (targetDataTable.DefaultView.Count != 0)
            {
                return;
            }

            // Sheets referenced by lookup columns, whose Formula1 names the sheet, are copied
            // first. That way the target lookups can resolve display names when the rows below are
            // copied.
            foreach (DataSheetColumn attr in ds.Columns)
            {
                if (attr.ValidationType == ColumnValidationType.IsDataSheet)
                {
                    DataSheet child = ds.Project.GetDataSheet(attr.Formula1);
                    DataSheet targetChild = targetDataSheet.Project.GetDataSheet(attr.Formula1);
                    this.CopyRecords(child, sstore, targetChild, tstore, useSourcePrimaryKeys);
                }
            }

            foreach (DataRow row in sourceDataTable.Rows)
            {
                // Deleted source rows are skipped, since reading their values would throw.
                if (row.RowState != DataRowState.Deleted)
                {
                    DataRow targetRow = targetDataTable.NewRow();

                    // A key is assigned only when the target sheet can validate. It is either the
                    // source key or the next sequence id from the target store.
                    if (targetDataSheet.CanValidate)
                    {
                        int id;

                        if (useSourcePrimaryKeys)
                        {
                            id = Convert.ToInt32(row[ds.PrimaryKeyColumn.Name], CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            // Provide a new primary key to the target sheet
                            id = GetNextSequenceId(tstore);
                        }
                            
                        targetRow[targetDataSheet.PrimaryKeyColumn.Name] = id;
                    }

                    foreach (DataSheetColumn attr in ds.Columns)
                    {
                        // The source primary key column is never copied by name; the key is
                        // handled above.
                        if (attr != ds.PrimaryKeyColumn)
                        {
                            string fieldName = attr.Name;

                            // Look up any values from other sheets and copy names to projects

                            if (attr.ValidationType == ColumnValidationType.IsDataSheet)
                            {
                                if (row[fieldName] != DBNull.Value)
                                {
                                    DataSheet childDs = ds.Project.GetDataSheet(attr.Formula1);
                                    DataSheet targetChildDs = targetDataSheet.Project.GetDataSheet(attr.Formula1);
                                    // Lookup values are translated by display name rather than by
                                    // id. For example, source id 14 is turned into its display
                                    // name, and the target stores the id that its own lookup sheet
                                    // holds for that same name.
                                    string displayName = childDs.ValidationTable.GetDisplayName(Convert.ToInt32(row[fieldName], CultureInfo.InvariantCulture));
                                    targetRow[attr.Name] = targetChildDs.ValidationTable.GetValue(displayName);
                                }
                                else
                                {
                                    targetRow[fieldName] = DBNull.Value;
                                }
                            }
                            else
                            {
                                // Every other column is copied by name, so the target sheet must
                                // have a column for each source column.
                                targetRow[fieldName] = row[fieldName];
                            }
                        }
                    }

                    targetDataTable.Rows.Add(targetRow);
                }
            }

            // The change record makes the target sheet's Changes non-empty, which
            // SaveDataFeedSheets requires before it will write the sheet.
            targetDataSheet.Changes.Add(new ChangeRecord(this, "Copied records"));
        }

    }
}
