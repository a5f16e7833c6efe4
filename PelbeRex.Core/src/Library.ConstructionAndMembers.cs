/*
 * Holds a library's identity properties, its change tracking and the database schema for its core
 * tables. The constructor subscribes one handler to the package, folder, project and scenario
 * collections and to AppDomain.AssemblyResolve, and Dispose removes those same subscriptions.
 * Property setters and collection changes append records to Changes, which HasChanges and saving
 * can read. Sequence ids come from core tables that are cleared and given one fresh row per
 * request. CreateSystemTables and VerifySchema create any missing tables, the Create*Record
 * helpers write rows, and Revert uses RemoveDeletedObjects to drop items flagged as deleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Globalization;

namespace PelbeRex.Core
{
    /// <summary>
    /// A <c>Library</c> is a collection of <c>Projects</c>, <c>Scenarios</c>, and associated data.
    /// </summary>
    public sealed partial class Library : IDisposable
    {
        // Constructors
        //---------------------------------------------------------------------

        /// <summary>
        /// Initializes a new instance of the Library class.
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="session"></param>
        internal Library(DataStoreConnection connection, Session session)
        {
            // The connection is kept so that CreateDataStore can open stores on it and
            // CreateLibraryRecord can fall back to its file name when the library has no name.
            this.Connection = connection;
            m_Session = session;

            // One handler serves all four collections, so any change in them appends a "Collection
            // changed" record to Changes with the changed collection as sender. Dispose
            // unsubscribes these same four, so the two lists must be kept in step.
            this.Packages.CollectionChanged += new System.EventHandler<System.EventArgs>(this.PropertyCollectionChanged);
            this.Folders.CollectionChanged += new System.EventHandler<System.EventArgs>(this.PropertyCollectionChanged);
            this.Projects.CollectionChanged += new System.EventHandler<System.EventArgs>(this.PropertyCollectionChanged);
            this.Scenarios.CollectionChanged += new System.EventHandler<System.EventArgs>(this.PropertyCollectionChanged);

            // AssemblyResolve is a static, process-wide event. The subscription keeps this
            // instance reachable from the AppDomain until Dispose removes the handler.
            AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
        }

        /// <summary>
        /// Disposes this <c>Library</c>.
        /// </summary>
        public void Dispose()
        {
            // This follows the standard dispose pattern. Dispose(true) does the cleanup, and
            // SuppressFinalize tells the runtime no finalization is needed afterwards.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Returns a string that represents this <c>Library</c>.
        /// </summary>
        /// <returns>A string that represents this <c>Library</c>.</returns>
        public override string ToString()
        {
            // Returns the raw name field, which is null until a name is assigned through Name or
            // SetName.
            return this.Name;
        }


        // Declarations
        //---------------------------------------------------------------------

        /// <summary>
        /// Occurs when a PublishDataSheet collection is changed. Subscribe to this event to detect a change.
        /// </summary>
        internal event EventHandler<PublishDataSheetEventArgs> PublishDataSheetsChanged
        {
            // Each event here stores its handlers in a private delegate field. The matching Raise*
            // method or setter in this class invokes that field.
            add { m_PublishDataSheetsChanged += value; }
            remove { m_PublishDataSheetsChanged -= value; }
        }

        /// <summary>
        /// Occurs when a DataSheet is changed by a Transformer to mark it dirty and requiring reload. Subscribe to this event to detect a change.
        /// </summary>
        internal event EventHandler<DataSheetEventArgs> PipelineDataChanged
        {
            add { m_PipelineDataChanged += value; }
            remove { m_PipelineDataChanged -= value; }
        }

        /// <summary>
        /// Occurs when the EnableConda option is changed. Subscribe to this event to detect a change.
        /// </summary>
        internal event EventHandler<EventArgs> EnableCondaChanged
        {
            add { m_EnableCondaChanged += value; }
            remove { m_EnableCondaChanged -= value; }
        }

        /// <summary>
        /// Occurs when the package is externally added (imported) to the library. Subscribe to this event to detect a change.
        /// </summary>
        internal event EventHandler<EventArgs> PackageAdded
        {
            add { m_PackageAdded += value; }
            remove { m_PackageAdded -= value; }
        }

        /// <summary>
        /// Occurs when the package is externally removed from the library. Subscribe to this event to detect a change.
        /// </summary>
        internal event EventHandler<EventArgs> PackageRemoved
        {
            add { m_PackageRemoved += value; }
            remove { m_PackageRemoved -= value; }
        }

        /// <summary>
        /// Occurs when the active project changes. Subscribe to this event to detect a change.
        /// </summary>
        internal event EventHandler<ProjectEventArgs> ActiveProjectSet
        {
            add { m_ActiveProjectSet += value; }
            remove { m_ActiveProjectSet -= value; }
        }

        /// <summary>
        /// Occurs when the library been compacted. Subscribe to this event to detect a change.
        /// </summary>
        internal event EventHandler<LibraryEventArgs> LibraryCompacted
        {
            add { m_LibraryCompacted += value; }
            remove { m_LibraryCompacted -= value; }
        }

        /// <summary>
        /// Setting Name through this property records a change and raises PropertyChanged with
        /// "Name". SetName below writes the field only, with neither side effect.
        /// </summary>
        public string Name
        {
            get
            {
                return m_Name;
            }
            internal set
            {
                m_Name = value;
                this.PublishChildPropertyChange("Name");
            }
        }

        /// <summary>
        /// Writes the name without a change record or event, so the library is not marked as
        /// changed.
        /// </summary>
        internal void SetName(string value)
        {
            m_Name = value;
        }

        /// <summary>
        /// Owner follows the same pattern as Name: the setter records a change and publishes, while
        /// SetOwner writes the field only.
        /// </summary>
        public string Owner
        {
            get
            {
                return m_Owner;
            }
            internal set
            {
                m_Owner = value;
                this.PublishChildPropertyChange("Owner");
            }
        }

        internal void SetOwner(string value)
        {
            m_Owner = value;
        }

        /// <summary>
        /// Description also pairs a publishing setter with the silent SetDescription.
        /// </summary>
        public string Description
        {
            get
            {
                return m_Description;
            }
            internal set
            {
                m_Description = value;
                this.PublishChildPropertyChange("Description");
            }
        }

        internal void SetDescription(string value)
        {
            m_Description = value;
        }

        /// <summary>
        /// The setter raises PropertyChanged with the name "ReadOnly", not "IsReadOnly", so
        /// listeners must match that string. SetIsReadOnly(bool) writes the field without a record
        /// or event.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return m_IsReadOnly;
            }

            internal set
            {
                m_IsReadOnly = value;
                // A ReadOnlyChangeRecord is added on every assignment, even when the value does
                // not change.
                this.Changes.Add(new ReadOnlyChangeRecord(this, "Read Only"));
                m_PropertyChanged?.Invoke(this, new PropertyChangeEventArgs("ReadOnly"));
            }
        }

        /// <summary>
        /// The unsaved changes object associated with the library
        /// </summary>
        public ChangeRecordCollection Changes
        {
            get
            {
                // The collection is created on first access, so Changes never returns null. A
                // library with no changes yet gets an empty collection.
                if (m_Changes == null)
                {
                    m_Changes = new ChangeRecordCollection();
                }

                return m_Changes;
            }
        }

        /// <summary>
        /// The tags object associated with the library
        /// </summary>
        public TagCollection Tags
        {
            get
            {
                // Tags is created lazily on first access in the same way.
                if (m_Tags == null)
                {
                    m_Tags = new TagCollection();
                }

                return m_Tags;
            }
        }

        /// <summary>
        /// Dispose reads this flag to run its cleanup only once and sets it before unsubscribing.
        /// </summary>
        public bool IsDisposed
        {
            get
            {
                return m_IsDisposed;
            }
            set
            {
                m_IsDisposed = value;
            }
        }

        internal void SetIsReadOnly(bool value)
        {
            m_IsReadOnly = value;
        }

        /// <summary>
        /// Cleanup runs only when disposing is true. Dispose() is the only caller shown, and it
        /// always passes true.
        /// </summary>
        private void Dispose(bool disposing)
        {
            // The IsDisposed check makes a second Dispose call do nothing, so the handlers are not
            // removed twice.
            if (!this.IsDisposed && disposing)
            {
                this.IsDisposed = true;

                this.Packages.CollectionChanged -= this.PropertyCollectionChanged;
                this.Folders.CollectionChanged -= this.PropertyCollectionChanged;
                this.Projects.CollectionChanged -= this.PropertyCollectionChanged;
                this.Scenarios.CollectionChanged -= this.PropertyCollectionChanged;

                AppDomain.CurrentDomain.AssemblyResolve -= OnAssemblyResolve;
            }
        }

        /// <summary>
        /// These collections are created together with the instance and, being readonly, are never
        /// replaced.
        /// </summary>
        private readonly FolderCollection m_Folders = new FolderCollection();
        private readonly ProjectCollection m_Projects = new ProjectCollection();
        private readonly ScenarioCollection m_Scenarios = new ScenarioCollection();
        private readonly DataFeedCollection m_DataFeeds = new DataFeedCollection();
        private readonly PackageCollectionKeyed m_Packages = new PackageCollectionKeyed();

        // Methods
        //---------------------------------------------------------------------

        /// <summary>
        /// Creates a datastore using the connection associated with this library.
        /// </summary>
        /// <returns>An open datastore object.</returns>
        public DataStore CreateDataStore()
        {
            // Each call opens a new store on this library's connection and links it back to the
            // library. Callers own the store and dispose it, as the sequence-id wrappers below do
            // with using.
            DataStore store = Session.CreateDataStore(this.Connection);
            store.Library = this;
            return store;
        }

        /// <summary>
        /// The static method hands the request to the static Session, so it needs no Library
        /// instance.
        /// </summary>
        public static PelbeRexTransactionScope CreateTransactionScope()
        {
            return Session.CreateTransactionScope();
        }

        public DataSheet GetDataSheet(string dataSheetName)
        {
            return this.GetDataSheetByName(dataSheetName);
        }

        /// <summary>
        /// Gets (and consumes) the next available sequence id from the library.
        /// </summary>
        /// <returns></returns>
        public int GetNextSequenceId()
        {
            // Opens and disposes a store for this single call. Use the static overload to draw an
            // id inside a store that is already open.
            using (DataStore store = this.CreateDataStore())
            {
                return Library.GetNextSequenceId(store);
            }
        }

        /// <summary>
        /// Gets (and consumes) the next available sequence id from the library.
        /// </summary>
        /// <returns></returns>
        public static int GetNextSequenceId(DataStore store)
        {
            // All rows are deleted and then one row with Value 0 is inserted, so the table holds
            // just the newest row. The id returned is whatever CreateDatabaseRecord gives for that
            // insert. CreateSequenceTable declares the table's Id column as an autonumber primary
            // key.
            CoreShared.DeleteDatabaseRecords(store, "core_Sequence");

            return CoreShared.CreateDatabaseRecord(store, "core_Sequence", new string[] { "Value" }, new object[] { 0 });
        }

        /// <summary>
        /// Same as GetNextSequenceId, but on its own table, so scenario ids advance apart from the
        /// general sequence.
        /// </summary>
        internal int GetNextScenarioSequenceId()
        {
            using (DataStore store = this.CreateDataStore())
            {
                return Library.GetNextScenarioSequenceId(store);
            }
        }

        internal static int GetNextScenarioSequenceId(DataStore store)
        {
            // Uses the same delete-then-insert pattern as core_Sequence, on the scenario counter
            // table.
            CoreShared.DeleteDatabaseRecords(store, "core_ScenarioSequence");

            return CoreShared.CreateDatabaseRecord(store, "core_ScenarioSequence", new string[] { "Value" }, new object[] { 0 });
        }

        /// <summary>
        /// Visualization ids come from a third, separate table through the same wrapper-plus-static
        /// pair.
        /// </summary>
        internal int GetNextVisualizationSequenceId()
        {
            using (DataStore store = this.CreateDataStore())
            {
                return Library.GetNextVisualizationSequenceId(store);
            }
        }

        internal static int GetNextVisualizationSequenceId(DataStore store)
        {
            // Uses the same delete-then-insert pattern on core_VisualizationSequence.
            CoreShared.DeleteDatabaseRecords(store, "core_VisualizationSequence");

            return CoreShared.CreateDatabaseRecord(store, "core_VisualizationSequence", new string[] { "Value" }, new object[] { 0 });
        }

        /// <summary>
        /// Serializes this <c>Library</c> to its data store.
        /// </summary>
        public void Save()
        {
            // Both Save overloads hand off to InternalSave. This one leaves the choice of store to
            // InternalSave, and the other passes in the caller's store.
            this.InternalSave();
        }

        /// <summary>
        /// Serializes this <c>Library</c> to a data store.
        /// </summary>
        public void Save(DataStore store)
        {
            this.InternalSave(store);
        }

        /// <summary>
        /// Whether this library or child scenarios or projects has changes
        /// </summary>
        /// <returns>True, if there are change otherwise false.</returns>
        public bool HasChanges()
        {
            // Delegates to AreChanges, which per the summary also covers child projects and
            // scenarios, not just Changes.
            return this.AreChanges();
        }

        /// <summary>
        /// Create a Transformer on your Library.
        /// </summary>
        /// <param name="name">The name of the transformer.</param>
        /// <param name="scenario">The scenario in association with the transformation.</param>
        /// <param name="resultScenario">A scenario that will receive the results.</param>
        /// <returns>The created Transformer.</returns>
        public Transformer CreateTransformer(string name, Scenario scenario, Scenario resultScenario)
        {
            // The project is taken from scenario.Project, so scenario must not be null or a
            // NullReferenceException is thrown. The internal overload passes null for both
            // scenarios.
            return this.ReflectionCreateTransformer(name, scenario.Project, scenario, resultScenario);
        }

        /// <summary>
        /// Create a Transformer on your Library.
        /// </summary>
        /// <param name="name">The name of the transformer.</param>
        /// <param name="project">The project in association with the transformation.</param>
        /// <returns>The created Transformer.</returns>
        internal Transformer CreateTransformer(string name, Project project)
        {
            return this.ReflectionCreateTransformer(name, project, null, null);
        }

        /// <summary>
        /// Revert a Library (called on restore).
        /// </summary>
        internal void Revert()
        {
            // Deleted objects are removed first, so the later steps (run status,
            // ignore-dependencies, child revert) no longer find them in the collections.
            this.RemoveDeletedObjects();
            this.ClearRunStatus();
            this.InitScenarioIgnoreDependencies();
            this.ChildCollectionRevert();
        }

        /// <summary>
        /// Sets the active project to the first project in a library.
        /// </summary>
        internal void SetFirstProjectActive()
        {
            // The chosen project goes through SetActiveProject. If GetFirstProject yields null,
            // every project ends up inactive and no event is raised.
            Project prj = this.GetFirstProject();
            this.SetActiveProject(prj);
        }

        /// <summary>
        /// Sets the active project.
        /// </summary>
        /// <param name="project">The project to set as active</param>
        internal void SetActiveProject(Project project)
        {
            // Every project's IsActive is cleared before the new one is set, so at most one
            // project is left flagged active.
            foreach (Project p in this.Projects)
            {
                p.IsActive = false;
            }

            // For a null project the ActiveProject property is cleared and the method returns
            // early, so ActiveProjectSet is not raised.
            if (project == null)
            {
                ActiveProject = null;
                return;
            }

            project.IsActive = true;
            ActiveProject = project;

            // This event fires only when a non-null project became active, and the second argument
            // is null.
            m_ActiveProjectSet?.Invoke(this, new ProjectEventArgs(project, null));
        }

        /// <summary>
        /// Each Raise* method uses the null-conditional invoke, so with no subscribers the call
        /// does nothing.
        /// </summary>
        internal void RaiseMPOptionsChanged()
        {
            m_MultiprocessingOptionsChanged?.Invoke(this, new LibraryEventArgs(this, null));
        }

        internal void RaiseRowLimitSettingChanged()
        {
            m_RowLimitSettingChanged?.Invoke(this, new EventArgs());
        }

        internal void RaiseDataLocalizedChanged()
        {
            m_DataLocalizedChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Wraps the changed sheet in DataSheetEventArgs for PipelineDataChanged subscribers.
        /// </summary>
        internal void RaisePipelineDataChanged(DataSheet dataSheet)
        {
            m_PipelineDataChanged?.Invoke(this, new DataSheetEventArgs(dataSheet));
        }

        internal void RaiseEnableCondaChanged()
        {
            m_EnableCondaChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Compresses an externally added GeoTIFF file using the library's compression setting.
        /// </summary>
        /// <param name="fileName">The name of the file.</param>
        internal void OnExternalFileAdded(string fileName)
        {
            // The extension is compared upper-cased with the invariant culture, so "a.tif" and
            // "a.TIF" match, but "a.tiff" does not.
            if (Path.GetExtension(fileName).ToUpper(CultureInfo.InvariantCulture) == ".TIF")
            {
                GeoTiffCompressionType compressionType = Spatial.GetGeoTiffCompressionType(this);

                // With the library's compression setting at None, the file is left as it is.
                if (compressionType != GeoTiffCompressionType.None)
                {
                    Spatial.CompressRaster(fileName, compressionType);
                }
            }
        }

        /// <summary>
        /// Gets the meta data for a specific column of a datasheet
        /// </summary>
        /// <param name="dataSheetName">Name of the datasheet</param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        internal DataSheetColumnMetaData GetColumnMetaData(string dataSheetName, string columnName)
        {
            // GetDataSheetMetaData already throws for an unknown sheet, so the column check below
            // only runs once the sheet has been found.
            DataSheetMetaData dmd = this.GetDataSheetMetaData(dataSheetName);

            if (dmd.DataSheetColumnMetaData.Contains(columnName))
            {
                return dmd.DataSheetColumnMetaData[columnName];
            }
            else
            {
                // The return null after this line is reached only if this helper returns instead
                // of throwing.
                CoreShared.ThrowInvalidOperationException("The column '{0}' does not belong to datasheet '{1}'.", columnName, dataSheetName);
            }

            return null;
        }

        /// <summary>
        /// Returns a lookup table of datasheet metadata keyed by the datasheet name
        /// </summary>
        /// <returns></returns>
        internal Dictionary<string, DataSheetMetaData> GetDataSheetMetaDataLookup()
        {
            // Dictionary.Add throws ArgumentException if two packages or data feeds hold sheets
            // with the same name. The lookup therefore demands unique sheet names across the whole
            // library.
            Dictionary<string, DataSheetMetaData> lookup = new Dictionary<string, DataSheetMetaData>();

            foreach (Package package in this.Packages)
            {
                foreach (DataFeedMetaData dataFeedMetaData in package.DataFeedMetaData)
                {
                    foreach (DataSheetMetaData dataSheetMetaData in dataFeedMetaData.DataSheetMetaData)
                    {
                        lookup.Add(dataSheetMetaData.Name, dataSheetMetaData);
                    }
                }
            }

            return lookup;
        }

        internal DataSheetMetaData GetDataSheetMetaData(string datasheetName)
        {
            // The search is linear through packages, then feeds, and the first match wins. Unlike
            // GetDataSheetMetaDataLookup, duplicate names do not throw here.
            foreach (Package package in this.Packages)
            {
                foreach (DataFeedMetaData dataFeedMetaData in package.DataFeedMetaData)
                {
                    if (dataFeedMetaData.DataSheetMetaData.Contains(datasheetName))
                    {
                        return dataFeedMetaData.DataSheetMetaData[datasheetName];
                    }
                }
            }

            // Unknown names end in an InvalidOperationException carrying the sheet name.
            CoreShared.ThrowInvalidOperationException("The datasheet does not belong to this library: {0}", datasheetName);
            return null;
        }

        internal void SetIsReadOnly(bool value, bool applyToChildren)
        {

            // Going through the IsReadOnly property adds a change record and raises
            // PropertyChanged for the library itself.
            this.IsReadOnly = value;

            // The value is pushed down only when asked. Deleted folders and projects are skipped,
            // and each child gets applyToChildren as well so it can recurse.
            if (applyToChildren)
            {
                foreach (Folder folder in this.Folders)
                {
                    if (!folder.IsDeleted)
                    {
                        folder.SetIsReadOnly(value, applyToChildren);
                    }
                }

                foreach (Project project in this.Projects)
                {
                    if (!project.IsDeleted)
                    {
                        project.SetIsReadOnly(value, applyToChildren);
                    }
                }
            }
        }

        /// <summary>
        /// Creates any new data tables that have been added to the library
        /// </summary>
        private HashSet<string> VerifySchema(DataStore store)
        {
            // Only table names are compared. A table that already exists keeps its columns even if
            // the sheet metadata lists different ones.
            HashSet<string> createdTableNames = new HashSet<string>();
            HashSet<string> storeTableNames = store.GetTables();

            foreach (Package package in this.Packages)
            {
                foreach (DataFeedMetaData dataFeedMetaData in package.DataFeedMetaData)
                {
                    foreach (DataSheetMetaData dataSheetMetaData in dataFeedMetaData.DataSheetMetaData)
                    {
                        // Each missing sheet table is created from its column metadata and its
                        // name recorded. The returned set lets the caller tell new tables from
                        // existing ones, and it is empty when nothing was missing.
                        if (!storeTableNames.Contains(dataSheetMetaData.Name))
                        {
                            store.CreateSchema(dataSheetMetaData.Name, dataSheetMetaData.DataSheetColumnMetaData);
                            createdTableNames.Add(dataSheetMetaData.Name);
                        }
                    }
                }
            }

            return createdTableNames;
        }

        /// <summary>
        /// Creates the database tables that are core to PelbeRex
        /// </summary>        
        internal static void CreateSystemTables(DataStore store)
        {
            // Each core table is created only if its name is missing, so a store that already has
            // them all is left unchanged.
            HashSet<string> tableNames = store.GetTables();

            if (!tableNames.Contains("core_PelbeRex"))
            {
                // Besides the schema, CreatePelbeRexTable inserts the version row. That row is
                // written only when the table is first created.
                CreatePelbeRexTable(store);
            }

            if (!tableNames.Contains("core_Sequence"))
            {
                CreateSequenceTable(store);
            }

            if (!tableNames.Contains("core_ScenarioSequence"))
            {
                CreateScenarioSequenceTable(store);
            }

            if (!tableNames.Contains("core_VisualizationSequence"))
            {
                CreateVisualizationSequenceTable(store);
            }

            if (!tableNames.Contains("core_Package"))
            {
                CreatePackageTable(store);
            }

            if (!tableNames.Contains("core_Library"))
            {
                CreateLibraryTable(store);
            }

            if (!tableNames.Contains("core_Project"))
            {
                CreateProjectTable(store);
            }

            if (!tableNames.Contains("core_Scenario"))
            {
                CreateScenarioTable(store);
            }

            if (!tableNames.Contains("core_ScenarioDependency"))
            {
                CreateScenarioDependencyTable(store);
            }

            if (!tableNames.Contains("core_ScenarioResult"))
            {
                CreateScenarioResultTable(store);
            }

            if (!tableNames.Contains("core_Folder"))
            {
                CreateFolderTable(store);
            }

            if (!tableNames.Contains("core_Structure"))
            {
                CreateStructureTable(store);
            }

            if (!tableNames.Contains("core_UpdateLog"))
            {
                CreateUpdateLogTable(store);
            }
        }

        /// <summary>
        /// The sender is the collection that raised CollectionChanged, so the record points at the
        /// collection rather than the library.
        /// </summary>
        private void PropertyCollectionChanged(object sender, System.EventArgs e)
        {
            this.Changes.Add(new ChangeRecord(sender, "Collection changed"));
        }

        /// <summary>
        /// Shared by the Name, Owner and Description setters: the change record is added before
        /// listeners are told, so a handler already sees it in Changes.
        /// </summary>
        private void PublishChildPropertyChange(string propertyName)
        {
            this.Changes.Add(new ChangeRecord(this, "Property Changed"));

            if (m_PropertyChanged != null)
                m_PropertyChanged(this, new PropertyChangeEventArgs(propertyName));
        }

        private static void CreatePelbeRexTable(DataStore store)
        {
            DataSheetColumnMetaDataCollection dc = new DataSheetColumnMetaDataCollection();
            dc.Add(CoreShared.CreateTextColumnMetaData("Version"));
            store.CreateSchema("core_PelbeRex", dc);
            // Values are paired with columns through CoreConstants.PELBEREX_TABLE_COLUMN_NAMES, so
            // that constant must list the Version column.
            CoreShared.CreateDatabaseRecord(store, "core_PelbeRex", CoreConstants.PELBEREX_TABLE_COLUMN_NAMES, new object[] { "3.0.0" });
        }

        private static void CreateSequenceTable(DataStore store)
        {
            DataSheetColumnMetaDataCollection dc = new DataSheetColumnMetaDataCollection();
            dc.Add(CoreShared.CreateIntColumnMetaData("Id"));
            dc.Add(CoreShared.CreateIntColumnMetaData("Value"));

            // The Id column is an autonumber primary key, and Value only ever receives the 0
            // written by GetNextSequenceId.
            dc["Id"].IsAutoNum = true;
            dc["Id"].IsPrimaryKey = true;

            store.CreateSchema("core_Sequence", dc);
        }

        private static void CreateScenarioSequenceTable(DataStore store)
        {
            DataSheetColumnMetaDataCollection dc = new DataSheetColumnMetaDataCollection();
            dc.Add(CoreShared.CreateIntColumnMetaData("Id"));
            dc.Add(CoreShared.CreateIntColumnMetaData("Value"));

            // Same layout as core_Sequence, used by GetNextScenarioSequenceId.
            dc["Id"].IsAutoNum = true;
            dc["Id"].IsPrimaryKey = true;

            store.CreateSchema("core_ScenarioSequence", dc);
        }

        private static void CreateVisualizationSequenceTable(DataStore store)
        {
            DataSheetColumnMetaDataCollection dc = new DataSheetColumnMetaDataCollection();
            dc.Add(CoreShared.CreateIntColumnMetaData("Id"));
            dc.Add(CoreShared.CreateIntColumnMetaData("Value"));

            // Same layout again, used by GetNextVisualizationSequenceId.
            dc["Id"].IsAutoNum = true;
            dc["Id"].IsPrimaryKey = true;

            store.CreateSchema("core_VisualizationSequence", dc);
        }

        private static void CreatePackageTable(DataStore store)
        {
            DataSheetColumnMetaDataCollection dc = new DataSheetColumnMetaDataCollection();
            dc.Add(CoreShared.CreateTextColumnMetaData("Name"));
            dc.Add(CoreShared.CreateTextColumnMetaData("DisplayName"));
            dc.Add(CoreShared.CreateTextColumnMetaData("Description"));
            dc.Add(CoreShared.CreateTextColumnMetaData("Version"));
            // SchemaVersion is stored as a double. CreatePackageRecord writes package rows in the
            // order of PACKAGE_TABLE_COLUMN_NAMES.
            dc.Add(CoreShared.CreateDoubleColumnMetaData("SchemaVersion"));
            store.CreateSchema("core_Package", dc);
        }

        private static void CreateLibraryTable(DataStore store)
        {
            DataSheetColumnMetaDataCollection dc = new DataSheetColumnMetaDataCollection();
            dc.Add(CoreShared.CreateTextColumnMetaData("Name"));
            dc.Add(CoreShared.CreateTextColumnMetaData("Owner"));
            dc.Add(CoreShared.CreateTextColumnMetaData("Description"));
            // Boolean flags such as IsReadOnly are stored as integers and written through
            // Booleans.BoolToInt.
            dc.Add(CoreShared.CreateIntColumnMetaData("IsReadOnly"));
            dc.Add(CoreShared.CreateDateColumnMetaData("DateLastModified"));
            dc.Add(CoreShared.CreateTextColumnMetaData("Guid"));
            store.CreateSchema("core_Library", dc);
        }

        private static void CreateFolderTable(DataStore store)
        {
            DataSheetColumnMetaDataCollection dc = new DataSheetColumnMetaDataCollection();
            dc.Add(CoreShared.CreateIntColumnMetaData("FolderId"));
            dc.Add(CoreShared.CreateTextColumnMetaData("Name"));
            dc.Add(CoreShared.CreateTextColumnMetaData("Owner"));
            dc.Add(CoreShared.CreateTextColumnMetaData("Description"));
            dc.Add(CoreShared.CreateIntColumnMetaData("IsReadOnly"));
            dc.Add(CoreShared.CreateDateColumnMetaData("DateLastModified"));
            store.CreateSchema("core_Folder", dc);
        }

        private static void CreateProjectTable(DataStore store)
        {
            DataSheetColumnMetaDataCollection dc = new DataSheetColumnMetaDataCollection();
            // ProjectId is a plain int column, not autonumber, so the id comes from the Project
            // object when its row is written.
            dc.Add(CoreShared.CreateIntColumnMetaData("ProjectId"));
            dc.Add(CoreShared.CreateTextColumnMetaData("Name"));
            dc.Add(CoreShared.CreateTextColumnMetaData("Owner"));
            dc.Add(CoreShared.CreateTextColumnMetaData("Description"));
            dc.Add(CoreShared.CreateIntColumnMetaData("IsReadOnly"));
            dc.Add(CoreShared.CreateDateColumnMetaData("DateLastModified"));
            // IsActive comes after DateLastModified here but before LastModified in
            // CreateProjectRecord's value array. Values are matched to columns by name through
            // PROJECT_TABLE_COLUMN_NAMES, so that constant must follow the array's order.
            dc.Add(CoreShared.CreateIntColumnMetaData("IsActive"));
            store.CreateSchema("core_Project", dc);
        }

        private static void CreateScenarioTable(DataStore store)
        {
            DataSheetColumnMetaDataCollection dc = new DataSheetColumnMetaDataCollection();
            dc.Add(CoreShared.CreateIntColumnMetaData("ScenarioId"));
            dc.Add(CoreShared.CreateIntColumnMetaData("ProjectId"));
            dc.Add(CoreShared.CreateTextColumnMetaData("Name"));
            dc.Add(CoreShared.CreateTextColumnMetaData("Owner"));
            dc.Add(CoreShared.CreateTextColumnMetaData("Description"));
            dc.Add(CoreShared.CreateIntColumnMetaData("IsReadOnly"));
            dc.Add(CoreShared.CreateDateColumnMetaData("DateLastModified"));
            // RunStatus holds the scenario's status converted to an int, and RunLog is text that
            // may be DBNull.
            dc.Add(CoreShared.CreateIntColumnMetaData("RunStatus"));
            dc.Add(CoreShared.CreateTextColumnMetaData("RunLog"));
            // MergeDependencies is an int flag, while IgnoreDependencies is text filled from
            // Scenario.SerializeIgnoreDependencies.
            dc.Add(CoreShared.CreateIntColumnMetaData("MergeDependencies"));
            dc.Add(CoreShared.CreateTextColumnMetaData("IgnoreDependencies"));
            dc.Add(CoreShared.CreateIntColumnMetaData("IsActive"));
            store.CreateSchema("core_Scenario", dc);
        }

        private static void CreateScenarioDependencyTable(DataStore store)
        {
            DataSheetColumnMetaDataCollection dc = new DataSheetColumnMetaDataCollection();
            dc.Add(CoreShared.CreateIntColumnMetaData("ScenarioId"));
            dc.Add(CoreShared.CreateIntColumnMetaData("DependencyId"));
            // Each row links a scenario to one dependency, with a Priority value.
            dc.Add(CoreShared.CreateIntColumnMetaData("Priority"));
            store.CreateSchema("core_ScenarioDependency", dc);
        }

        private static void CreateScenarioResultTable(DataStore store)
        {
            DataSheetColumnMetaDataCollection dc = new DataSheetColumnMetaDataCollection();
            // Each row pairs a scenario with one result id.
            dc.Add(CoreShared.CreateIntColumnMetaData("ScenarioId"));
            dc.Add(CoreShared.CreateIntColumnMetaData("ResultId"));
            store.CreateSchema("core_ScenarioResult", dc);
        }
        private static void CreateStructureTable(DataStore store)
        {
            DataSheetColumnMetaDataCollection dc = new DataSheetColumnMetaDataCollection();
            // Stores parent and child object ids with an integer child type.
            dc.Add(CoreShared.CreateIntColumnMetaData("ParentObjectId"));
            dc.Add(CoreShared.CreateIntColumnMetaData("ChildObjectId"));
            dc.Add(CoreShared.CreateIntColumnMetaData("ChildObjectType"));
            store.CreateSchema("core_Structure", dc);
        }

        /// <summary>
        /// Unlike the other table builders this one is internal rather than private, so code
        /// outside this class can create the update-log table too.
        /// </summary>
        internal static void CreateUpdateLogTable(DataStore store)
        {
            DataSheetColumnMetaDataCollection dc = new DataSheetColumnMetaDataCollection();
            dc.Add(CoreShared.CreateTextColumnMetaData("PackageName"));
            dc.Add(CoreShared.CreateTextColumnMetaData("PackageVersion"));
            dc.Add(CoreShared.CreateDoubleColumnMetaData("SchemaVersion"));
            dc.Add(CoreShared.CreateTextColumnMetaData("Comment"));
            store.CreateSchema("core_UpdateLog", dc);
        }

        private void CreatePackageRecord(DataStore store, Package package)
        {
            double schemaVersion = package.SchemaVersion;

            // For the package named "core", the library's CoreSchemaVersion is written instead of
            // the package's own SchemaVersion.
            if (package.Name == "core")
            {
                schemaVersion = this.CoreSchemaVersion;
            }

            object[] columnValues = new object[]
            {
                package.Name,
                package.DisplayName,
                package.Description,
                package.Version,
                schemaVersion
            };

            CoreShared.CreateDatabaseRecord(store, "core_Package", CoreConstants.PACKAGE_TABLE_COLUMN_NAMES, columnValues);
        }

        private void CreateLibraryRecord(DataStore store)
        {
            // A blank name is replaced with the connection string's file name without extension;
            // for example "libs/Forest.db" gives "Forest". Assigning through Name also adds a
            // change record and raises PropertyChanged.
            if (String.IsNullOrWhiteSpace(this.Name))
            {
                this.Name = Path.GetFileNameWithoutExtension(this.Connection.ConnectionString);
            }

            object[] columnValues = new object[]
            {
                 this.Name,
                 this.Owner,
                 this.Description,
                 Booleans.BoolToInt(this.IsReadOnly),
                 this.LastModified,
                 this.Guid,
            };

            CoreShared.CreateDatabaseRecord(store, "core_Library", CoreConstants.LIBRARY_TABLE_COLUMN_NAMES, columnValues);
        }

        private static void CreateFolderRecord(DataStore store, Folder folder)
        {
            // The value order here must line up with FOLDER_TABLE_COLUMN_NAMES, and IsReadOnly is
            // written as an int.
            object[] columnValues = new object[]
            {
                 folder.Id,
                 folder.Name,
                 folder.Owner,
                 folder.Description,
                 Booleans.BoolToInt(folder.IsReadOnly),
                 folder.LastModified,
            };

            CoreShared.CreateDatabaseRecord(store, "core_Folder", CoreConstants.FOLDER_TABLE_COLUMN_NAMES, columnValues);
        }

        private static void CreateProjectRecord(DataStore store, Project project)
        {
            object[] columnValues = new object[]
            {
                 project.Id,
                 project.Name,
                 project.Owner,
                 project.Description,
                 Booleans.BoolToInt(project.IsReadOnly),
                 Booleans.BoolToInt(project.IsActive),
                 project.LastModified,
            };

            CoreShared.CreateDatabaseRecord(store, "core_Project", CoreConstants.PROJECT_TABLE_COLUMN_NAMES, columnValues);
        }

        /// <summary>
        /// Scenario rows also store the owning project's id, so scenario.Project must not be null.
        /// </summary>
        private static void CreateScenarioRecord(DataStore store, Scenario scenario)
        {

            // An empty or null run log is written as DBNull instead of an empty string.
            object runLog = DBNull.Value;

            if (!String.IsNullOrEmpty(scenario.RunLog))
            {
                runLog = scenario.RunLog;
            }

            // RunStatus is converted to its integer value, and the flags go through BoolToInt to
            // match the int columns.
            object[] columnValues = new object[]
            {
                scenario.Id,
                scenario.Project.Id,
                scenario.Name,
                scenario.Owner,
                scenario.Description,
                Convert.ToInt32(scenario.RunStatus, CultureInfo.InvariantCulture),
                runLog,
                Booleans.BoolToInt(scenario.MergeDependencies),
                scenario.SerializeIgnoreDependencies(),
                Booleans.BoolToInt(scenario.IsReadOnly),
                Booleans.BoolToInt(scenario.IsActive),
                scenario.LastModified
            };

            CoreShared.CreateDatabaseRecord(store, "core_Scenario", CoreConstants.SCENARIO_TABLE_COLUMN_NAMES, columnValues);
        }

        private void RemoveDeletedObjects()
        {
            // Nested deleted children are pruned first, while the deleted parents are still
            // present. That way a deleted folder's own children are still visited before the
            // folder is removed at the end.
            foreach (Folder f in this.Folders)
            {
                RemoveDeletedChildren(f.Folders);
                RemoveDeletedChildren(f.Projects);
                RemoveDeletedChildren(f.Scenarios);
            }

            foreach (Project v in this.Projects)
            {

                RemoveDeletedChildren(v.Folders);
                RemoveDeletedChildren(v.Scenarios);

                // For a project marked deleted, its scenarios are disposed through
                // DisposeScenarios before the project leaves the collection.
                if (v.IsDeleted)
                {
                    DisposeScenarios(v);
                }
            }

            foreach (Scenario m in this.Scenarios)
            {
                // Each scenario's dependencies and results are pruned, and a deleted scenario also
                // gets its dependencies disposed.
                RemoveDeletedDependencies(m.Dependencies);
                RemoveDeletedChildren(m.Results);

                if (m.IsDeleted)
                {
                    DisposeDependencies(m);
                }
            }

            DisposeDeletedScenarios();
            RemoveDeletedResultScenarios();

            // The top-level collections are pruned last, after all nested cleanup that still
            // needed to walk them.
            RemoveDeletedChildren(this.Folders);
            RemoveDeletedChildren(this.Projects);
            RemoveDeletedChildren(this.Scenarios);
        }

        private static void RemoveDeletedChildren(FolderCollection folders)
        {
            // An empty collection returns at once; the loop would not run either.
            if (folders.Count == 0)
            {
                return;
            }

            // Iterating from the end keeps unvisited indices stable. With three items where 2 and
            // 1 are deleted, RemoveAt(2) and then RemoveAt(1) leave index 0 untouched.
            for (int i = folders.Count - 1; i >= 0; i--)
            {
                if (folders.ElementAt(i).IsDeleted)
                {
                    // SuspendEvents is set only around the single RemoveAt and cleared right after
                    // it.
                    folders.SuspendEvents = true;
                    folders.RemoveAt(i);
                    folders.SuspendEvents = false;
                }
            }
        }

        private static void RemoveDeletedChildren(ProjectCollection projects)
        {
            if (projects.Count == 0)
            {
                return;
            }

            for (int i = projects.Count - 1; i >= 0; i--)
            {
                Project project = projects.ElementAt(i);

                if (project.IsDeleted)
                {
                    // Unlike folders, a deleted project is disposed before it is removed from the
                    // collection.
                    project.Dispose();
                    projects.SuspendEvents = true;
                    projects.RemoveAt(i);
                    projects.SuspendEvents = false;
                }
            }
        }
    }
}
