using System;
using System.IO;
using System.IO.Compression;
using System.Globalization;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Text;

namespace PelbeRex.Core
{
    /// <summary>
    /// A database of scenarios forming a modeling "library".
    /// </summary>
    public sealed partial class Library : IDisposable
    {
        private DataSheet m_publishDataSheet;
        private DataView m_publishDataView;
        private readonly Session m_Session;
        private DataStoreConnection m_Connection;
        private Project m_ActiveProject;
        private DateTime m_LastModified;
        private bool m_IsDisposed;
        private bool m_isDirty;
        private LibraryStatus m_Status;
        private string m_completedOperation;
        private double m_progress;
        private string m_StatusMessage;
        private string m_Name;
        private string m_Description;
        private string m_Owner;
        private bool m_IsReadOnly;
        private bool m_isClosing;
        private ChangeRecordCollection m_Changes;
        private TagCollection m_Tags;

        #region Private Constants

        private static PackageReference m_UpdateProviderPackageReference = null;

        #endregion

        #region Events

        /// <event cref="Library.BeforeLoad">
        /// Occurs before the library is loaded. This event is not available from R or Python.
        /// </event>
        internal event EventHandler<LibraryEventArgs> BeforeLoad;

        /// <event cref="Library.AfterLoad">
        /// Occurs after the library is loaded. This event is raised on all datafeeds
        /// and options are accessible as soon as the datafeed is loaded. This event
        /// is not available from R or Python.
        /// </event>
        internal event EventHandler<LibraryEventArgs> AfterLoad;

        /// <event cref="Library.FolderPropertyChanged">
        /// Occurs when the public settable properties for a folder have changed.
        /// </event>
        internal event EventHandler<FolderEventArgs> FolderPropertyChanged;

        /// <event cref="Library.ProjectPropertyChanged">
        /// Occurs when the public settable properties for a project have changed.
        /// </event>
        public event EventHandler<ProjectEventArgs> ProjectPropertyChanged;

        /// <event cref="Library.ScenarioPropertyChanged">
        /// Occurs when the public settable properties for a scenario have changed.
        /// </event>
        internal event EventHandler<ScenarioEventArgs> ScenarioPropertyChanged;

        /// <event cref="Library.BeforeCompact">
        /// Occurs before the library is compacted.
        /// </event>
        public event EventHandler<EventArgs> BeforeCompact;

        /// <event cref="Library.DataFeedBeforeAdd">
        /// Occurs before a data feed is added from stock data providers. This event is not
        /// available from R or Python.
        /// </event>
        internal event EventHandler<DataSheetEventArgs> DataFeedBeforeAdd;

        /// <event cref="Library.DataFeedBeforeRemove">
        /// Occurs before a data feed is removed from stock data providers. This event is not
        /// available from R or Python.
        /// </event>
        public event EventHandler<EventArgs> DataFeedBeforeRemove;

        /// <event cref="Library.UpdateBeforeRun">
        /// Occurs before PelbeRex updates a library. This event is not available from R.
        /// </event>
        internal event EventHandler<EventArgs> UpdateBeforeRun;

        /// <event cref="Library.UpdateAfterRun">
        /// Occurs after PelbeRex updates a library. This event is not available from R.
        /// </event>
        internal event EventHandler<EventArgs> UpdateAfterRun;

        /// <event cref="ProjectBeforeRuntime">
        /// Occurs after a project is opened.
        /// </event>
        internal event EventHandler<ProjectEventArgs> ProjectBeforeRuntime;

        /// <event cref="Library.FolderBeforeAdd">
        /// Occurs before a folder is added.
        /// </event>
        internal event EventHandler<FolderEventArgs> FolderBeforeAdd;

        /// <event cref="Library.FolderBeforeDelete">
        /// Occurs before a folder is deleted.
        /// </event>
        internal event EventHandler<FolderEventArgs> FolderBeforeDelete;

        /// <event cref="Library.ProjectBeforeAdd">
        /// Occurs before a project is added from .ssim or API.
        /// </event>
        public event EventHandler<ProjectEventArgs> ProjectBeforeAdd;

        /// <event cref="Library.ProjectBeforeDelete">
        /// Occurs before a project is deleted.
        /// </event>
        public event EventHandler<ProjectEventArgs> ProjectBeforeDelete;

        /// <event cref="Library.ScenarioBeforeAdd">
        /// Occurs before a scenario is added from .ssim or API.
        /// </event>
        internal event EventHandler<ScenarioEventArgs> ScenarioBeforeAdd;

        /// <event cref="Library.ScenarioBeforeDelete">
        /// Occurs before a scenario is deleted.
        /// </event>
        internal event EventHandler<ScenarioEventArgs> ScenarioBeforeDelete;

        /// <event cref="Library.AfterSave">
        /// Occurs after the library is saved.
        /// </event>
        internal event EventHandler<LibraryEventArgs> AfterSave;

        /// <event cref="Library.BeforeSave">
        /// Occurs before the library is saved.
        /// </event>
        internal event EventHandler<EventArgs> BeforeSave;

        /// <event cref="Library.Compact">
        /// Occurs after a library is compacted.
        /// </event>
        internal event EventHandler<LibraryEventArgs> Compact;

        #endregion

        #region Backup Utility Functions

        internal string CreateBackup()
        {
            return CreateBackupWork(IsDataFileBackup(), GetFolderName(LibraryFolderType.Data), GetFolderName(LibraryFolderType.ExtData), GetFolderName(LibraryFolderType.Backup), Connection.ConnectionString, null);
        }

        internal string CreateBackup(bool includeData)
        {
            return CreateBackupWork(includeData, GetFolderName(LibraryFolderType.Data), GetFolderName(LibraryFolderType.ExtData), GetFolderName(LibraryFolderType.Backup), Connection.ConnectionString, null);
        }

        internal static string CreateUpdateBackup(string fileName, string extraMessage)
        {
            bool isBackup = true;
            // The value "legacy" is a marker checked by CreateBackupWork, not a folder path.
            string dataFolderName = "legacy";
            string extDataFolderName = null;
            string backupFolderName = null;

            using (DataStore store = Session.CreateDataStore(fileName))
            {
                DataTable dt = store.CreateDataTable("core_Backup");

                // Only library stores whose core_Backup table has an IncludeData column carry the
                // backup settings and folder table. Older stores keep the "legacy" marker, and
                // CreateBackupWork then resolves their input and output folders separately.
                if (dt.Columns.Contains("IncludeData"))
                {
                    // This reads the first row without checking that one exists. The core_Backup
                    // table is expected to hold at least one row whenever the IncludeData column
                    // is present.
                    isBackup = CoreShared.GetDataBool(dt.Rows[0], "IncludeData");
                    dataFolderName = GetDataFolderName(fileName, store);
                    extDataFolderName = GetExtDataFolderName(fileName, store);
                }

                backupFolderName = GetBackupFolderName(fileName, store);
            }

            // The store is disposed before the archive is written, so the library file is no
            // longer held open by this method while it is copied into the zip.
            return (CreateBackupWork(isBackup, dataFolderName, extDataFolderName, backupFolderName, fileName, extraMessage));
        }

        internal static string GetRelativePath(string relativeTo, string path)
        {
            var uri = new Uri(relativeTo);
            // MakeRelativeUri only yields a path below the folder when relativeTo ends in a
            // separator. Without a trailing separator the result starts with the folder's own last
            // segment. For a folder "C:\lib.data" and a file "C:\lib.data\a\b.txt", the entry
            // becomes "lib.data\a\b.txt", so each data folder's files stay grouped under its own
            // name inside the archive.
            string relativePath = Uri.UnescapeDataString(uri.MakeRelativeUri(new Uri(path)).ToString()).Replace("/", Path.DirectorySeparatorChar.ToString());

            // A result with no separator at all is a file sitting directly beside relativeTo.
            // Prefixing ".\" keeps the entry name in the same folder-relative form as the other
            // entries.
            if (!relativePath.Contains(Path.DirectorySeparatorChar.ToString()))
            {
                // For example, "b.txt" becomes ".\b.txt" on Windows.
                relativePath = string.Format(".{0}{1}", Path.DirectorySeparatorChar, relativePath);
            }

            return relativePath;
        }

        /// <summary>
        /// Creates a backup archive of a library file and, optionally, its data folders.
        /// </summary>
        /// <param name="includeData">Include the data.</param>
        /// <param name="dataFolderName">Data folder name.</param>
        /// <param name="extDataFolderName">External data folder name.</param>
        /// <param name="backupFolderName">Backup folder name.</param>
        /// <param name="libraryFileName">Library file name.</param>
        /// <param name="extraMessage">An extra message to use as a part of the name.</param>
        internal static string CreateBackupWork(bool includeData, string dataFolderName, string extDataFolderName, string backupFolderName, string libraryFileName, string extraMessage)
        {
            // The backup folder is created first so that the FileStream below can create the
            // archive in it.
            CoreShared.CreateDirectoryIfRequired(backupFolderName, true);

            List<string> fileNames = new List<string>();
            fileNames.Add(libraryFileName);

            if (includeData)
            {
                if (dataFolderName != null)
                {
                    // Legacy libraries keep separate input and output folders, recorded inside the
                    // library file itself. The library file is opened again here to read them, and
                    // only folders that actually exist are added.
                    if (dataFolderName == "legacy")
                    {
                        string legacyInputFolderName = null;
                        string legacyOutputFolderName = null;

                        using (DataStore store = Session.CreateDataStore(libraryFileName))
                        {
                            legacyInputFolderName = GetLegacyInputFolderName(libraryFileName, store);
                            legacyOutputFolderName = GetLegacyOutputFolderName(libraryFileName, store);
                        }

                        if (legacyInputFolderName != null)
                        {
                            if (Directory.Exists(legacyInputFolderName))
                            {
                                fileNames.Add(legacyInputFolderName);
                            }
                        }

                        if (legacyOutputFolderName != null)
                        {
                            if (Directory.Exists(legacyOutputFolderName))
                            {
                                fileNames.Add(legacyOutputFolderName);
                            }
                        }
                    }
                    else
                    {
                        // The external data folder name may be null. Null or missing entries are
                        // skipped later by the existence check in the archive loop.
                        fileNames.Add(dataFolderName);
                        fileNames.Add(extDataFolderName);
                    }
                }
            }

            // The name has one-second resolution. Two backups of the same library within the same
            // second and with the same extraMessage produce the same name, and FileMode.Create
            // overwrites the earlier archive.
            string backupFileName = GetBackupFileName(backupFolderName, libraryFileName, extraMessage) + ".ssimbak";

            try
            {
                using (FileStream fs = new FileStream(backupFileName, FileMode.Create))
                {
                    using (ZipArchive za = new ZipArchive(fs, ZipArchiveMode.Create))
                    {
                        foreach (string fileName in fileNames)
                        {
                            // Entries that do not exist on disk are skipped without error. This
                            // covers a data or external data folder that was never created, and an
                            // extDataFolderName of null, which never passes either existence test.
                            if (Directory.Exists(fileName) || File.Exists(fileName))
                            {
                                string entryName = null;
                                // File.GetAttributes works on both files and directories, so one
                                // call decides whether to recurse or to add a single entry.
                                FileAttributes attributes = File.GetAttributes(fileName);

                                if ((attributes & FileAttributes.Directory) == FileAttributes.Directory)
                                {
                                    foreach (string f in Directory.GetFiles(fileName, "*", SearchOption.AllDirectories))
                                    {
                                        entryName = GetRelativePath(fileName, f);
                                        // Archive entries are stored without compression, trading
                                        // archive size for backup speed.
                                        za.CreateEntryFromFile(f, entryName, CompressionLevel.NoCompression);
                                    }
                                }
                                else
                                {
                                    entryName = Path.GetFileName(fileName);
                                    za.CreateEntryFromFile(fileName, entryName, CompressionLevel.NoCompression);
                                }
                            }
                        }
                    }
                }

                return (backupFileName);
            }
            catch (Exception)
            {
                // A failed backup removes the partly written archive so that no truncated .ssimbak
                // is left behind, then rethrows the original exception to the caller.
                CoreShared.TryDeleteFile(backupFileName);
                throw;
            }
        }

        /// <summary>
        /// Returns a formatted file in the form &lt;filename&gt;.&lt;today's date&gt;.&lt;the current time&gt;. An extra message can be appended if needed.
        /// </summary>
        /// <param name="backupFolderName">The folder name for the file.</param>
        /// <param name="libraryFileName">The library file name for the base part of the file name.</param>
        /// <param name="extraMessage">An extra message to use as a part of the name.</param>
        private static string GetBackupFileName(string backupFolderName, string libraryFileName, string extraMessage)
        {
            DateTime n = DateTime.Now;
            string filePart = Path.GetFileName(libraryFileName);
            // The invariant culture and dash separators keep the name free of ':' and '/', which
            // are not valid in file names whatever the machine's locale. For example, "lib.ssim"
            // becomes "lib.ssim.2024-05-01.13-45-09".
            string date = n.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            string time = n.ToString("HH-mm-ss", CultureInfo.InvariantCulture);
            string timeStamp = string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}", filePart, date, time);

            filePart = Path.Combine(backupFolderName, timeStamp);

            if (extraMessage != null)
            {
                // The message is joined with "-" after the time, for example
                // "lib.ssim.2024-05-01.13-45-09-update". The caller appends the ".ssimbak"
                // extension afterwards.
                filePart = filePart + "-" + extraMessage;
            }

            return filePart;
        }

        /// <summary>
        /// Gets the data folder name from the library's system folder table, or the default name.
        /// </summary>
        /// <param name="fileName">Library file name.</param>
        /// <param name="store">The open <see cref="DataStore"/>.</param>
        private static string GetDataFolderName(string fileName, DataStore store)
        {
            return (GetSysFolderName(fileName, store, "DataFolderName", ".data"));
        }

        /// <summary>
        /// Gets the external data folder name from the library's system folder table, or the default name.
        /// </summary>
        /// <param name="fileName">Library file name.</param>
        /// <param name="store">The open <see cref="DataStore"/>.</param>
        private static string GetExtDataFolderName(string fileName, DataStore store)
        {
            return (GetSysFolderName(fileName, store, "ExternalDataFolderName", ".extdata"));
        }

        /// <summary>
        /// Gets the backup folder name from the library's system folder table, or the default name.
        /// </summary>
        /// <param name="fileName">Library file name.</param>
        /// <param name="store">The open <see cref="DataStore"/>.</param>
        private static string GetBackupFolderName(string fileName, DataStore store)
        {
            return (GetSysFolderName(fileName, store, "BackupFolderName", ".backup"));
        }

        private static string GetSysFolderName(string fileName, DataStore store, string columnName, string defaultSuffix)
        {
            // The default name is used when the table is missing, when it holds anything other
            // than exactly one row, when the column is absent or null, or when the recorded folder
            // no longer exists on disk.
            if (store.TableExists("core_SysFolder"))
            {
                DataTable dt = store.CreateDataTable("core_SysFolder");

                if (dt.Rows.Count == 1 && dt.Columns[columnName] != null)
                {
                    DataRow row = dt.Rows[0];

                    if (row[columnName] != DBNull.Value)
                    {
                        string folderName = Convert.ToString(row[columnName], CultureInfo.InvariantCulture);

                        if (Directory.Exists(folderName))
                        {
                            return (folderName);
                        }
                    }
                }
            }

            // Default folders are siblings of the library file, named after it plus a suffix. For
            // example, "lib.ssim" gives "lib.ssim.data".
            return (fileName + defaultSuffix);
        }

        #endregion

        #region Namespace Internal

        /// <summary>
        /// Tests if the data sheet for a specified data feed is an internal publish changes data feed (R/API Only).
        /// </summary>
        /// <param name="dataFeed">The datafeed to test.</param>
        /// <param name="store">The open <see cref="DataStore"/>.</param>
        internal bool IsPublishDataFeed(DataFeed dataFeed, DataStore store)
        {
            this.LoadPublishDataSheet(store);

            foreach (DataSheet ds in dataFeed.DataSheets)
            {
                // Find returns -1 when there is no match. The feed counts as published if any one
                // of its data sheets is listed.
                if (m_publishDataView.Find(ds.Name) != -1)
                {
                    return (true);
                }
            }

            return (false);
        }

        /// <summary>
        /// Gets the Order of the published data feed.
        /// </summary>
        /// <param name="dataFeed">The datafeed to test.</param>
        /// <param name="store">The open <see cref="DataStore"/>.</param>
        internal object GetPublishDataFeedOrder(DataFeed dataFeed, DataStore store)
        {
            this.LoadPublishDataSheet(store);

            foreach (DataSheet ds in dataFeed.DataSheets)
            {
                int rowIndex = m_publishDataView.Find(ds.Name);

                if (rowIndex != -1)
                {
                    DataRow r = m_publishDataView[rowIndex].Row;

                    if (r["Order"] != DBNull.Value)
                    {
                        // The order returned is the first non-null Order found among the feed's
                        // sheets, in the feed's sheet order.
                        return (Convert.ToDouble(r["Order"]));
                    }
                }
            }

            // DBNull.Value rather than null is returned, so the caller can store the result
            // straight back into a DataRow column.
            return (DBNull.Value);
        }

        /// <summary>
        /// Adds if a supplied data feed is a new publish data feed, otherwise updates the placement order.
        /// </summary>
        /// <param name="dataFeed">The DataFeed.</param>
        /// <param name="order">The order.</param>
        /// <param name="store">The DataStore</param>
        internal void AddOrUpdatePublishDataFeed(DataFeed dataFeed, object order, DataStore store)
        {
            this.LoadPublishDataSheet(store);

            foreach (DataSheet ds in dataFeed.DataSheets)
            {
                int rowIndex = m_publishDataView.Find(ds.Name);

                DataRow r;

                if (rowIndex != -1)
                {
                    r = m_publishDataView[rowIndex].Row;
                }
                else
                {
                    // The new row is added to the table before its values are set. With the sorted
                    // view, the row is placed by its DatasheetName once that value is assigned.
                    r = m_publishDataView.Table.NewRow();
                    m_publishDataView.Table.Rows.Add(r);
                }

                r["DatasheetName"] = ds.Name;
                // Every sheet of the feed receives the same order value. An order of DBNull.Value
                // clears the placement.
                r["Order"] = order;
            }

            this.HandlePublishDataSheetChanged(store);
        }

        /// <summary>
        /// Removes a data feed from the publish data connection feed list.
        /// </summary>
        /// <param name="dataFeed">The DataFeed.</param>
        /// <param name="store">The DataStore</param>
        internal void RemovePublishDataFeed(DataFeed dataFeed, DataStore store)
        {
            this.LoadPublishDataSheet(store);

            foreach (DataSheet ds in dataFeed.DataSheets)
            {
                int rowIndex = m_publishDataView.Find(ds.Name);

                if (rowIndex != -1)
                {
                    DataRow r = m_publishDataView[rowIndex].Row;
                    CoreShared.DeleteTableRow(m_publishDataView.Table, r);
                }
            }

            this.HandlePublishDataSheetChanged(store);
        }

        /// <summary>
        /// Removes data sheet from the publish data connection feed list if they are not in the library.
        /// </summary>
        /// <param name="store">The DataStore</param>
        internal void PrunePublishDataSheets(DataStore store)
        {
            this.LoadPublishDataSheet(store);
            List<DataRow> delete = new List<DataRow>();
            Dictionary<string, DataSheetMetaData> dict = this.GetDataSheetMetaDataLookup();

            // Rows are collected first and deleted only after the loop. Deleting while enumerating
            // the view would change the view underneath the enumerator.
            foreach (DataRowView rowView in m_publishDataView)
            {
                string name = Convert.ToString(rowView.Row["DatasheetName"]);

                if (!dict.ContainsKey(name))
                {
                    delete.Add(rowView.Row);
                }
            }

            // The change record and the event are raised only when something was actually removed.
            if (delete.Count > 0)
            {
                foreach (DataRow r in delete)
                {
                    CoreShared.DeleteTableRow(m_publishDataView.Table, r);
                }

                this.HandlePublishDataSheetChanged(store);
            }
        }

        /// <summary>
        /// Returns the publish data feed DataView sorted by Order, DatasheetName.
        /// </summary>
        internal DataView GetPublishDataSheetOrderedView()
        {
            using (DataStore store = this.CreateDataStore())
            {
                this.LoadPublishDataSheet(store);
                string sort = string.Format("{0},{1}", "Order", "DatasheetName");
                // The view is built over the cached table, which was loaded on the first call from
                // whatever store was in use then. The store opened here only matters if nothing
                // has been loaded yet. The sort is by Order first, then by name.
                return new DataView(m_publishDataSheet.GetData(), null, sort, DataViewRowState.CurrentRows);
            }
        }

        /// <summary>
        /// Load user settings for publish data sheet.
        /// </summary>
        /// <param name="store">The DataStore</param>
        private void LoadPublishDataSheet(DataStore store)
        {
            // The publish sheet and its view are loaded once and cached for the lifetime of this
            // library. Every later call reuses the cached table and ignores the store argument it
            // is given.
            if (m_publishDataView == null)
            {
                m_publishDataSheet = this.GetDataSheet("core_PublishDatasheet");
                // The view is sorted on DatasheetName because DataView.Find searches on the sort
                // key. Find calls elsewhere in this class depend on that sort, so changing it
                // would break their lookups.
                m_publishDataView = new DataView(m_publishDataSheet.GetData(store), null, "DatasheetName", DataViewRowState.CurrentRows);
            }
        }

        /// <summary>
        /// Handles property changed event of the publish data sheet.
        /// </summary>
        /// <param name="store">The DataStore</param>
        private void HandlePublishDataSheetChanged(DataStore store)
        {
            // Only one change record is added while the sheet already has pending changes, so
            // repeated edits before a save do not pile up records.
            if (m_publishDataSheet.Changes.Count == 0)
            {
                m_publishDataSheet.Changes.Add(new ChangeRecord(this, "Edited Publish Datasheets"));
            }

            if (this.m_PublishDataSheetsChanged != null)
            {
                this.m_PublishDataSheetsChanged(this, new PublishDataSheetEventArgs(store));
            }
        }

        /// <summary>
        /// Configures package tables if they have not been configured.
        /// </summary>
        /// <param name="pkgRefs">The PackageReferenceCollection.</param>
        internal void ConfigureTablesPostUpdate(PackageReferenceCollection pkgRefs)
        {
            // All three updates and the save share one transaction. A failure in any of them
            // leaves the library unchanged.
            using (PelbeRexTransactionScope transaction = Session.CreateTransactionScope())
            {
                using (DataStore store = this.CreateDataStore()) 
                { 
                    // Update Package related Transformers to match the library setups
                    this.UpdateTransformerTables(store);

                    // Prune publish feed
                    this.PrunePublishDataSheets(store);

                    // Configures typical pipeline user defaults if the extension was installed before 1.0 
                    this.ConfigureUserDefaultPipelines(pkgRefs, store);

                    // Save the library
                    this.InternalSave(store);
                }

                transaction.Complete();
            }
        }

        /// <summary>
        /// Updates the transformer tables of this library.
        /// </summary>
        /// <param name="store">Data Store.</param>
        internal void UpdateTransformerTables(DataStore store)
        {
            foreach (Project child in this.Projects)
            {
                this.UpdateTransformerTables(child, store);
            }
        }

        /// <summary>
        /// Updates the transformer tables of the supplied library and project.
        /// </summary>
        /// <param name="p">Project.</param>
        /// <param name="store">Data Store.</param>
        internal void UpdateTransformerTables(Project p, DataStore store)
        {
            // Pruning runs before inserting, so a transformer that is removed and later becomes
            // available again is reinserted with fresh rows.
            this.PruneTransformerTables(p, store);
            this.InsertTransformerTables(p, store);
        }

        /// <summary>
        /// Creates default pipelines for a package if there are no pipelines in its scenarios.
        /// </summary>
        /// <param name="pkg">Package.</param>
        internal void CreateDefaultPipelines(Package pkg)
        {
            using (DataStore store = this.CreateDataStore())
            {
                TransformerMetaData meta = this.GetPackagePipelineTransformer(pkg);

                // If the package has no single pipeline transformer, nothing is created and
                // nothing is saved.
                if (meta != null)
                {
                    this.CreateDefaultPipelines(meta, store);
                    this.Save(store);
                }
            }
        }

        #endregion

        #region Namespace Private

        /// <summary>
        /// Adds any possible transformers to the library not already in it.
        /// </summary>
        /// <param name="project">Project.</param>
        /// <param name="store">DataStore.</param>
        private void InsertTransformerTables(Project project, DataStore store)
        {
            bool hasChanged = false;
            DataSheet transformerSheet = project.GetDataSheet("core_Transformer");
            DataTable tt = transformerSheet.GetData(store);
            DataSheet stageNameSheet = project.GetDataSheet("core_StageName");
            DataTable tsn = stageNameSheet.GetData(store);
            DataSheet stageValueSheet = project.GetDataSheet("core_StageValue");
            DataTable tsv = stageValueSheet.GetData(store);
            
            Dictionary<string, TransformerRecord> lt = CoreShared.GetPipelineTransformersByName(project, store);
            Dictionary<string, TransformerRecord> dt = CoreShared.GetPipelineTransformersByDisplayName(project, store);

            foreach (TransformerMetaData meta in CoreShared.GetPossiblePipelineTransformers(this))
            {
                // Matching is by transformer name. A transformer already present in the project is
                // never inserted again or updated.
                if (!lt.ContainsKey(meta.Name))
                {
                    hasChanged = true;

                    // Get unique name
                    string name = CoreShared.GetNextTransformerName(meta.DisplayName, meta.Package.Name, dt);

                    // Insert row into main transformer sheet
                    int nextid = GetNextSequenceId(store);
                    var row = tt.NewRow();
                    row[transformerSheet.PrimaryKeyColumn.Name] = nextid;
                    row["Name"] = meta.Name;
                    row["DisplayName"] = name;
                    row["PackageName"] = meta.Package.Name;
                    row["PackageDisplayName"] = meta.Package.Description;
                    tt.Rows.Add(row);

                    // Refresh lookup cache
                    dt.Add(name, new TransformerRecord(row));

                    // Insert stage name row
                    int s1id = GetNextSequenceId(store);
                    row = tsn.NewRow();
                    row[stageNameSheet.PrimaryKeyColumn.Name] = s1id;
                    row["Name"] = name;
                    row["DisplayName"] = name;
                    // The stage name and stage value rows point to the transformer through the id
                    // reserved above. That id is therefore taken from the sequence before any of
                    // the three rows is added.
                    row["TransformerId"] = nextid;
                    row["IsAuto"] = Booleans.BoolToInt(true);
                    tsn.Rows.Add(row);

                    // Insert stage value row
                    row = tsv.NewRow();
                    row[stageValueSheet.PrimaryKeyColumn.Name] = GetNextSequenceId(store);
                    row["StageNameId"] = s1id;
                    row["TransformerId"] = nextid;
                    // int.MinValue is used as the run order for automatically created stage
                    // values.
                    row["RunOrder"] = int.MinValue;
                    row["IsAuto"] = Booleans.BoolToInt(true);
                    tsv.Rows.Add(row);
                }
            }

            // Change records are added only when at least one transformer was inserted, so an
            // unchanged project is not marked as edited.
            if (hasChanged)
            {
                transformerSheet.Changes.Add(new ChangeRecord(this, EsxfBu0FPo));
                stageNameSheet.Changes.Add(new ChangeRecord(this, UpcfIXHXru));
                stageValueSheet.Changes.Add(new ChangeRecord(this, aM2f6AblrL));
            }
        }

        /// <summary>
        /// Deletes transformers from libraries if their packages are not present.
        /// </summary>
        /// <param name="p">Project</param>
        /// <param name="store">DataStore.</param>
        private void PruneTransformerTables(Project p, DataStore store)
        {
            DataSheet transformerSheet = p.GetDataSheet("core_Transformer");
            Dictionary<string, TransformerRecord> dt = CoreShared.GetPipelineTransformersByName(p, store);
            TransformerMetaDataCollection ttm = CoreShared.GetPossiblePipelineTransformers(this);
            List<DataRow> drs = new List<DataRow>();

            foreach (var kvp in dt)
            {
                // A transformer is kept while its package is installed but failed or missing, so
                // that a package which is only temporarily broken does not lose its rows. A
                // transformer is removed only when its package is absent or healthy and the
                // transformer no longer appears among the possible transformers.
                if (!this.Packages.Contains(kvp.Value.PackageName) || !this.Packages[kvp.Value.PackageName].GeneralStatusFailedOrMissing())
                {
                    if (!ttm.Contains(kvp.Key))
                    {
                        drs.Add(kvp.Value.Row);
                    }
                }
            }

            if (drs.Count > 0)
            {
                transformerSheet.DeleteRows(drs, store);
            }
        }

        /// <summary>
        /// If package is before 1.0 it creates and configures user defaults (library level) if
        /// there are no pipelines configured in its scenarios.
        /// </summary>
        /// <param name="pkgRefs">PackageReferences</param>
        /// <param name="store">DataStore.</param>
        private void ConfigureUserDefaultPipelines(PackageReferenceCollection pkgRefs, DataStore store)
        {
            foreach (PackageReference pkgRef in pkgRefs)
            {
                // This applies only to packages at schema version 0, and never to core.
                if (pkgRef.Name != "core" && pkgRef.CurrentSchemaVersion == 0)
                {
                    TransformerMetaData meta = this.GetLegacyPackagePipelineTransformer(pkgRef);

                    if (meta != null)
                    {
                        this.CreateDefaultPipelines(meta, store);
                        // At most one package's pipeline is configured. The first match ends the
                        // loop, because scenarios that already have a pipeline row are skipped in
                        // any case.
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the pipeline transformer for a legacy package.
        /// </summary>
        /// <param name="pkgRef">PackageReference</param>
        private TransformerMetaData GetLegacyPackagePipelineTransformer(PackageReference pkgRef)
        {
            // Get the Package
            Package pkg = this.Packages[pkgRef.Name];
            return this.GetPackagePipelineTransformer(pkg);
        }

        /// <summary>
        /// Returns the pipeline transformer for a package.
        /// </summary>
        /// <param name="pkg">Package</param>
        private TransformerMetaData GetPackagePipelineTransformer(Package pkg)
        {
            // Can't do this for conflicting packages
            if (pkg.BuiltForPackages.Count > 1)
            {
                return null;
            }

            // Get the pipeline transformer for the package
            foreach (TransformerMetaData meta in pkg.TransformerMetaData)
            {
                if (meta.IsPipeline)
                {
                    return meta;
                }
            }

            return null;
        }

        /// <summary>
        /// Creates the default pipelines for scenarios if they do not have a pipeline.
        /// </summary>
        /// <param name="meta">Transformer meta data</param>
        /// <param name="store">DataStore</param>
        private void CreateDefaultPipelines(TransformerMetaData meta, DataStore store)
        {
            // For each scenario, create or configure the pipeline
            foreach (Scenario scenario in this.Scenarios)
            {
                DataSheet pipelineSheet = scenario.GetDataSheet("core_Pipeline");
                DataTable t = pipelineSheet.GetData(store);

                // Only a scenario with an empty pipeline receives the default. An existing
                // pipeline, even a partial one, is never changed.
                if (t.Rows.Count == 0)
                {
                    // Get the pipeline stage name id for the pipeline stage name
                    int? stagenameid = this.GetPipelineTransformerStageNameId(meta.Name, scenario.Project, store);

                    if (stagenameid.HasValue)
                    {
                        // Insert
                        DataRow row = t.NewRow();
                        row["StageNameId"] = stagenameid;
                        // The default pipeline holds a single stage with a run order of 1.
                        row["RunOrder"] = 1;
                        t.Rows.Add(row);

                        // Eset changes
                        pipelineSheet.Changes.Add(new ChangeRecord(this, "Added Pipeline Transformer"));
                    }
                }
            }
        }

        /// <summary>
        /// Gets the stage name id matching the supplied package and transformer names.
        /// </summary>
        /// <param name="transformerName">Transformer</param>
        /// <param name="project">Project</param>
        /// <param name="store">DataStore</param>
        private int? GetPipelineTransformerStageNameId(string transformerName, Project project, DataStore store)
        {
            int? transformerId = GetPipelineTransformerId(transformerName, project, store);

            if (transformerId == null)
            {
                return null;
            }

            DataSheet stageNameSheet = project.GetDataSheet("core_StageName");
            DataTable stageNameTable = stageNameSheet.GetData(store);

            foreach (DataRow row in stageNameTable.Rows)
            {
                // Row may exist in project but not complete insert until project save
                if (row.RowState != DataRowState.Deleted)
                {
                    int id = Convert.ToInt32(row["TransformerId"]);

                    // Only the stage name created automatically for the transformer counts here,
                    // not stage names users added that point to the same transformer.
                    if ((CoreShared.GetDataBool(row, "IsAuto")) && (id == transformerId))
                    {
                        return (Convert.ToInt32(row[stageNameSheet.PrimaryKeyColumn.Name]));
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the pipeline transformer id that matches the supplied package and transformer names.
        /// </summary>
        /// <param name="transformerName">Transformer</param>
        /// <param name="project">Project</param>
        /// <param name="store">DataStore</param>
        private int? GetPipelineTransformerId(string transformerName, Project project, DataStore store)
        {
            // Get the transformer sheet and data table
            DataSheet transformerSheet = project.GetDataSheet("core_Transformer");
            DataTable transformerTable = transformerSheet.GetData(store);

            foreach (DataRow row in transformerTable.Rows)
            {
                // Row may exist in project but not complete insert until project save
                if (row.RowState != DataRowState.Deleted)
                {
                    if (Convert.ToString(row["Name"]) == transformerName) // Pipelines will be auto
                    {
                        return (Convert.ToInt32(row[transformerSheet.PrimaryKeyColumn.Name]));
                    }
                }
            }

            return null;
        }

        #endregion

        #region Initialize Types for Datafeeds and Transformers

        /// <summary>
        /// Initializes transformer by creating its class from reflection.
        /// </summary>
        /// <param name="name">Transformer meta data name.</param>
        /// <param name="project">Project for transformer</param>
        /// <param name="scenario">Scenario for transformer</param>
        /// <param name="resultScenario">Results scenario for transformer</param>
        /// <remarks>
        /// Called when needed by a scenario when a transformer is accessed via Run or RunCurrentTransformer
        /// </remarks>
        internal Transformer ReflectionCreateTransformer(string name, Project project, Scenario scenario, Scenario resultScenario)
        {
            TransformerMetaData meta = this.GetTransformerMetaData(name);

            if (meta == null)
            {
                CoreShared.ThrowArgumentException("The meta data for the transformer '{0}' was not found.", name);
            }

            Transformer tobj;

            // Metadata with no class name falls back to the built-in system type, so packages only
            // need a class for custom behavior.
            if (meta.ClassName == null)
            {
                tobj = (Transformer)Activator.CreateInstance(typeof(SystemTransformer));
            }
            else
            {
                tobj = (Transformer)Activator.CreateInstance(meta.ClassAssembly, meta.ClassName).Unwrap();
            }

            tobj.InitType(this.Session, this, project, scenario, resultScenario, meta);

            return tobj;
        }

        /// <summary>
        /// Initializes datafeed by creating its class from reflection.
        /// </summary>
        /// <param name="meta">Datafeed meta data</param>
        /// <param name="project">Project for transformer</param>
        /// <param name="scenario">Scenario for transformer</param>
        /// <param name="store">The open <see cref="DataStore"/>.</param>
        /// <remarks>
        /// Called when needed by project when a datafeed is accessed.
        /// </remarks>
        internal DataFeed ReflectionCreateDataFeed(DataFeedMetaData meta, Project project, Scenario scenario, DataStore store)
        {
            DataFeed df;

            if (meta.ClassName == null)
            {
                df = (DataFeed)Activator.CreateInstance(typeof(SystemDataFeed));
            }
            else
            {
                df = (DataFeed)Activator.CreateInstance(meta.ClassAssembly, meta.ClassName).Unwrap();
            }

            df.InitType(this.Session, this, project, scenario, meta);

            // All data sheets are created and added before any of them is initialized, so a
            // sheet's Initialize can see its sibling sheets in the feed.
            foreach (DataSheetMetaData dsmd in meta.DataSheetMetaData)
            {
                df.DataSheets.Add(Library.ReflectionCreateDataSheet(df, dsmd));
            }

            foreach (DataSheet ds in df.DataSheets)
            {
                ds.Initialize(store);
            }

            return df;
        }

        /// <summary>
        /// Initializes datasheet by creating its class from reflection.
        /// </summary>
        /// <param name="df">Parent data feed instance.</param>
        /// <param name="meta">Data sheet meta-data instance.</param>
        /// <remarks>
        /// Called when needed by scenario or datafeed when accessing a datasheet. System should
        /// be datafeed with a system datasheet.
        /// </remarks>
        internal static DataSheet ReflectionCreateDataSheet(DataFeed df, DataSheetMetaData meta)
        {
            DataSheet dfmd;

            if (meta.ClassName == null)
            {
                dfmd = (DataSheet)Activator.CreateInstance(typeof(SystemDataSheet));
            }
            else
            {
                dfmd = (DataSheet)Activator.CreateInstance(meta.ClassAssembly, meta.ClassName).Unwrap();
            }

            dfmd.InitType(df, meta);

            Library.AttachDataSheetColumnDataSheetType(dfmd, meta);

            return dfmd;
        }

        /// <summary>
        /// Initializes DataProvider by creating its class from reflection.
        /// </summary>
        /// <param name="name">Data provider name.</param>
        /// <remarks>
        /// Called when .DataProvider is accessed by a datafeed.
        /// </remarks>
        internal DataProvider ReflectionCreateDataProvider(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                CoreShared.ThrowArgumentException("The data provider name is not valid.");
            }

            // A name with no matching provider throws here, whereas CreateDataProvider(string)
            // passes null metadata on to its own argument check.
            DataProviderMetaData dpm = this.GetDataProviderMetaData(name);

            if (dpm == null)
            {
                CoreShared.ThrowArgumentException("A data provider with the specified name was not found.");
            }

            return (Library.InstantiateDataProvider(dpm));
        }

        private static DataProvider InstantiateDataProvider(DataProviderMetaData dpm)
        {
            DataProvider dp = (DataProvider)Activator.CreateInstance(dpm.ClassAssembly, dpm.ClassName).Unwrap();
            dp.Initialize(dpm);

            return (dp);
        }

        #endregion

        #region Recover Transformer, Datafeed, Datasheet, and Data Provider MetaData

        /// <summary>
        /// Gets the transformer meta data given a transformer name.
        /// </summary>
        /// <param name="name">Transformer name.</param>
        internal TransformerMetaData GetTransformerMetaData(string name)
        {
            foreach (Package pkg in this.Packages)
            {
                // Packages that failed or are missing are skipped. The first healthy package that
                // defines the name wins, so package order decides any duplicates.
                if (!pkg.GeneralStatusFailedOrMissing())
                {
                    if (pkg.TransformerMetaData.Contains(name))
                    {
                        return (pkg.TransformerMetaData[name]);
                    }
                }
            }

            return (null);
        }

        /// <summary>
        /// Gets the data provider meta data given a data provider name.
        /// </summary>
        /// <param name="name">Data provider name.</param>
        /// <remarks>
        /// Called after Session.Library uses package dependency chain to create list of packages.
        /// </remarks>
        internal DataProviderMetaData GetDataProviderMetaData(string name)
        {
            foreach (Package p in this.Packages)
            {
                if (!p.GeneralStatusFailedOrMissing())
                {
                    if (p.DataProviderMetaData.Contains(name))
                    {
                        return (p.DataProviderMetaData[name]);
                    }
                }
            }

            return (null);
        }

        /// <summary>
        /// Gets all the available data provider meta data.
        /// </summary>
        /// <remarks>
        /// Called after Session.Library uses package dependency chain to create list of packages.
        /// </remarks>
        internal DataProviderMetaDataCollection GetDataProviderMetaData()
        {
            DataProviderMetaDataCollection dpmc = new DataProviderMetaDataCollection();

            foreach (Package p in this.Packages)
            {
                if (!p.GeneralStatusFailedOrMissing())
                {
                    foreach(DataProviderMetaData dpm in p.DataProviderMetaData)
                    {
                        dpmc.Add(dpm);
                    }
                }
            }

            return (dpmc);
        }

        #endregion

        #region Data Providers, Compact and Clone

        /// <summary>
        /// Creates a data provider from the supplied meta data.
        /// </summary>
        /// <param name="meta">Data provider meta data.</param>
        internal DataProvider CreateDataProvider(DataProviderMetaData meta)
        {
            if (meta == null)
            {
                CoreShared.ThrowArgumentException("The data provider meta data is not valid.");
            }

            // The Excel provider is refused before it is created when Excel is not available, so
            // the failure comes with a clear message instead of happening inside the provider.
            if (meta.Name == "core_excel" && !this.Session.ExcelInstalled)
            {
                throw new Exception("Excel is not installed on this machine. Please install it and then try again.");
            }

            return (Library.InstantiateDataProvider(meta));
        }

        /// <summary>
        /// Creates a data provider given its name.
        /// </summary>
        /// <param name="name">Data provider name.</param>
        internal DataProvider CreateDataProvider(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                CoreShared.ThrowArgumentException("The data provider name is not valid.");
            }

            DataProviderMetaData dpm = this.GetDataProviderMetaData(name);
            return (this.CreateDataProvider(dpm));
        }

        /// <summary>
        /// Adds the columns described by the meta data to the data sheet, skipping the project and scenario id columns.
        /// </summary>
        /// <param name="ds">The data sheet.</param>
        /// <param name="meta">The data sheet meta data.</param>
        private static void AttachDataSheetColumnDataSheetType(DataSheet ds, DataSheetMetaData meta)
        {
            foreach (DataSheetColumnMetaData cmd in meta.DataSheetColumnMetaData)
            {
                // The project and scenario id columns are left out of the column list. Ownership
                // is kept by the data sheet rather than exposed as columns.
                if (cmd.Name != "ProjectId" && cmd.Name != "ScenarioId")
                {
                    DataSheetColumn col = new DataSheetColumn();
                    col.InternalInitialize(ds, cmd);
                    col.SetIsVisible(cmd.IsVisible);
                    ds.Columns.Add(col);

                    // If more than one column is flagged as a primary key, the last one in the
                    // metadata wins.
                    if (col.IsPrimaryKey)
                    {
                        ds.SetPrimaryKeyColumn(col.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes scenario data that has no scenario and compacts the supplied library.
        /// </summary>
        /// <param name="library">The library to compact.</param>
        internal void CompactLibrary(Library library)
        {
            // Orphaned rows are deleted and committed before compacting. Compacting runs on a
            // separate store outside the transaction, because SQLite's VACUUM cannot run inside
            // one.
            using (PelbeRexTransactionScope transaction = Session.CreateTransactionScope())
            {
                using (DataStore store = library.CreateDataStore())
                {
                    // Note that the packages used come from the library passed in, not from this
                    // instance.
                    Library.DeleteOrphanedScenarioData(store, library);
                }

                transaction.Complete();
            }

            using (DataStore store = library.CreateDataStore())
            {
                store.Compact();
            }

            if (this.m_LibraryCompacted != null)
            {
                this.m_LibraryCompacted(this, new LibraryEventArgs(library, null));
            }
        }

        /// <summary>
        /// Deletes rows from scenario scoped data sheets whose scenario no longer exists.
        /// </summary>
        /// <param name="store">The open <see cref="DataStore"/>.</param>
        /// <param name="library">The library.</param>
        private static void DeleteOrphanedScenarioData(DataStore store, Library library)
        {
            string scenarioIds = Library.GetScenarioIdList(store);

            // With no scenarios, nothing is deleted. An empty list would make the query "NOT IN
            // ()", so the early return avoids deleting every scenario row.
            if (string.IsNullOrWhiteSpace(scenarioIds))
            {
                return;
            }

            foreach (Package pkg in library.Packages)
            {
                foreach (DataFeedMetaData dfmd in pkg.DataFeedMetaData)
                {
                    if (dfmd.DataScope == DataScope.Scenario)
                    {
                        foreach (DataSheetMetaData dsmd in dfmd.DataSheetMetaData)
                        {
                            // This builds, for example, "DELETE FROM [x] WHERE [x].ScenarioId NOT
                            // IN (1,5,9)". The ids are written as 64-bit integers in the invariant
                            // culture, so the list holds only digits and commas.
                            string query = string.Format(CultureInfo.InvariantCulture, "DELETE FROM [{0}] WHERE [{1}].{2} NOT IN ({3})", dsmd.Name, dsmd.Name, "ScenarioId", scenarioIds);
                            store.ExecuteNonQuery(query);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a comma separated list of all the scenario ids in the library.
        /// </summary>
        /// <param name="store">The open <see cref="DataStore"/>.</param>
        private static string GetScenarioIdList(DataStore store)
        {
            StringBuilder sb = new StringBuilder();
            string query = string.Format(CultureInfo.InvariantCulture, "SELECT ScenarioId FROM [{0}]", "core_Scenario");

            foreach (DataRow row in store.CreateDataTableFromQuery(query, "Scenarios").Rows)
            {
                if (row["ScenarioId"] != DBNull.Value)
                {
                    sb.AppendFormat(CultureInfo.InvariantCulture, "{0},", Convert.ToInt64(row["ScenarioId"], CultureInfo.InvariantCulture));
                }
            }

            // Each id is written with a trailing comma, and only the final comma is trimmed. For
            // example, "1,5,9," becomes "1,5,9".
            return (sb.ToString().TrimEnd(','));
        }

        /// <summary>
        /// Creates a new library with the same packages and copies the data of this library into it.
        /// </summary>
        /// <param name="newLibraryName">The name of the new library.</param>
        internal Library Clone(string newLibraryName)
        {
            // The clone is created outside the copy transaction, so a failed copy leaves an empty
            // new library behind.
            Library clone = this.Session.CreateLibrary(newLibraryName, this.Packages);

            using (PelbeRexTransactionScope transaction = Session.CreateTransactionScope())
            {
                using (DataStore sourceStore = this.CreateDataStore())
                {
                    using (DataStore targetStore = clone.CreateDataStore())
                    {
                        foreach (DataFeed df in this.DataFeeds)
                        {
                            foreach (DataSheet sourceSheet in df.DataSheets)
                            {
                                DataSheet targetSheet = clone.GetDataSheet(sourceSheet.Name);
                                DataTable sourceTable = sourceSheet.GetData(sourceStore);
                                DataTable targetTable = targetSheet.GetData(targetStore);

                                // The clone's default rows are cleared first, so the target holds
                                // only the copied rows.
                                CoreShared.DeleteAllTableRows(targetTable);

                                foreach (DataRow sourceRow in sourceTable.Rows)
                                {
                                    if (sourceRow.RowState != DataRowState.Deleted)
                                    {
                                        DataRow targetRow = targetTable.NewRow();

                                        foreach (DataSheetColumn col in sourceSheet.Columns)
                                        {
                                            // Auto-number columns are not copied, so the target
                                            // assigns its own ids. Other columns, including
                                            // foreign-key ids, keep their source values.
                                            if (!col.IsAutoNum)
                                            {
                                                targetRow[col.Name] = sourceRow[col.Name];
                                            }
                                        }

                                        targetTable.Rows.Add(targetRow);
                                    }
                                }

                                targetSheet.Changes.Add(new ChangeRecord(this, "Clone"));
                            }
                        }

                        clone.Save(targetStore);
                    }
                }

                transaction.Complete();
            }

            return (clone);
        }

        #endregion
    }
}
