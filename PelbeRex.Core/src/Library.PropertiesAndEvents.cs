/*
 * Fixes up visualization data after projects are copied into another data store, and exposes the
 * library's state and events. For each source and new project pair in the tracker, chart rows and
 * file visualization rows (maps and images) in the new project get fresh ids from the target
 * store's sequence. Their selection criteria are then rebuilt so that include-data and item
 * references use the target's validation values, matched by display name. In the source project,
 * each criteria object is first written to its row and then reloaded from it before its choices
 * are read. The rest of the class is simple property accessors and events whose add and remove
 * handlers update backing delegates without locks.
 */
namespace PelbeRex.Core
{
    using Apex;

    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SQLite;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO.Compression;
    using System.Linq;
    using System.Text.Json;
    using System.Threading;
    using System.Windows.Forms;

    /// <summary>
    /// Represents a PelbeRex library
    /// </summary>
    public sealed partial class Library : IDisposable
    {
        #region Internal Methods

        /// <summary>
        /// Called after a copy. The tracker maps each source project to its new project, so the key
        /// is passed as the source and the value as the target. Charts use their own routine
        /// because they hold separate Y and X criteria. Maps and images share CopyFileVizCriteria
        /// and differ only in the data sheet, facet sheet and foreign-key column passed. All three
        /// calls draw new ids from the same sequence in targetDataStore.
        /// </summary>
        internal void OnProjectCopied(NewItemTracker tracker, DataStore targetDataStore)
        {
            foreach (Project project in tracker.NewProjects.Keys)
            {
                CopyChartCriteria(project, tracker.NewProjects[project], targetDataStore);
                CopyFileVizCriteria(project, tracker.NewProjects[project], targetDataStore, "core_Map", "core_MapFacet", "MapId");
                CopyFileVizCriteria(project, tracker.NewProjects[project], targetDataStore, "core_Image", "core_ImageFacet", "ImageId");
            }
        }

        /// <summary>
        /// Gives every chart row in targetProject a new ChartId and rebuilds its Y and X criteria
        /// from the source chart with the same Name. Include-data keys are translated through the
        /// item sheet's validation table. Other keys are copied unchanged.
        /// </summary>
        private static void CopyChartCriteria(Project sourceProject, Project targetProject, DataStore targetDataStore)
        {
            DataSheet sourceSheet = sourceProject.GetDataSheet("core_Chart");
            DataSheet targetSheet = targetProject.GetDataSheet("core_Chart");

            // If either project lacks a core_Chart sheet, the method returns silently and the
            // charts of that project pair are left untouched.
            if (sourceSheet == null)
            {
                return;
            }

            if (targetSheet == null)
            {
                return;
            }

            // Maps a chart's Name to its source ChartId. It is filled only from non-deleted rows,
            // and Add throws ArgumentException if two such rows share a name.
            Dictionary<string, int> chartIds = new Dictionary<string, int>();
            foreach (DataRow row in sourceSheet.GetData().Rows)
            {
                // Reading a field of a deleted DataRow throws DeletedRowInaccessibleException, so
                // deleted rows are skipped before ChartId or Name is read.
                if (row.RowState != DataRowState.Deleted)
                {
                    int chartId = Convert.ToInt32(row["ChartId"], CultureInfo.InvariantCulture);
                    string name = Convert.ToString(row["Name"], CultureInfo.InvariantCulture);

                    // Selections that are pending in memory are serialized into the row first.
                    // Without this step, the keys read later in this method would come from stale
                    // stored criteria.
                    ChartCriteria yCriteria = ChartCriteriaCollectionY.GetChoices(chartId, sourceProject);
                    if (yCriteria.HasChanges)
                    {
                        row["Criteria"] = yCriteria.Serialize();
                    }

                    ChartCriteria xCriteria = ChartCriteriaCollectionX.GetChoices(chartId, sourceProject);
                    if (xCriteria.HasChanges)
                    {
                        row["CriteriaXVariable"] = xCriteria.Serialize();
                    }

                    // Reloading both criteria objects from the row text makes the in-memory state
                    // match what is stored, whether or not the two lines above just wrote it.
                    yCriteria.Deserialize(row["Criteria"]);
                    xCriteria.Deserialize(row["CriteriaXVariable"]);

                    chartIds.Add(name, chartId);
                }
            }

            // The Name column links a target row to its source row, because the id column is
            // overwritten on the next line.
            foreach (DataRow targetRow in targetSheet.GetData().Rows)
            {
                // A new id is written before ChartId is read back two lines down. The target
                // criteria are therefore looked up under the new id.
                targetRow["ChartId"] = GetNextVisualizationSequenceId(targetDataStore);

                string targetName = Convert.ToString(targetRow["Name"], CultureInfo.InvariantCulture);

                // Throws KeyNotFoundException if no non-deleted source chart has this name.
                int sourceChartId = chartIds[targetName];
                int targetChartId = Convert.ToInt32(targetRow["ChartId"], CultureInfo.InvariantCulture);

                ChartCriteria targetY = ChartCriteriaCollectionY.GetChoices(targetChartId, targetProject);
                ChartCriteria targetX = ChartCriteriaCollectionX.GetChoices(targetChartId, targetProject);

                // Both sides are fetched under their own ids: the source criteria by the recorded
                // source ChartId, and the target criteria by the id just assigned.
                ChartCriteria sourceY = ChartCriteriaCollectionY.GetChoices(sourceChartId, sourceProject);
                ChartCriteria sourceX = ChartCriteriaCollectionX.GetChoices(sourceChartId, sourceProject);

                // This is a work-around related to a problem where slicing on a variable that shares the
                // same name with an include-based dataitem has no effect.  I'm not sure that this is the
                // correct approach but it appears to work and will treat the symptom...

                string separator = "-";
                // Keys that end in a separator followed by this constant are copied through as-is.
                // Keys with any other include value are translated below.
                int noneValue = CoreConstants.CHART_INCLUDE_DATA_NULL_ID;

                string noneSuffix;
                noneSuffix = separator + noneValue.ToString(CultureInfo.InvariantCulture);

                // Clearing first leaves the target holding only the selections rebuilt in the
                // loops below.
                targetY.Clear();
                targetX.Clear();

                // Example key "P-INCLUDE-C-x-7-y-S". Here includeIndex is 2 and the prefix is "P",
                // without the dash before INCLUDE. Splitting gives [INCLUDE, C, x, 7, y, S], so
                // the column is C, the source value is 7 and the item sheet is S.
                foreach (string key in sourceY.Choices)
                {
                    if (key.Contains("INCLUDE-") && !key.Contains(noneSuffix))
                    {
                        int includeIndex = key.IndexOf("INCLUDE-", StringComparison.Ordinal);
                        string includePart = key.Substring(includeIndex);
                        // Taking includeIndex - 1 characters drops the separator before INCLUDE-.
                        // The key therefore needs at least one character and a dash ahead of that
                        // marker.
                        string prefix = key.Substring(0, includeIndex - 1);

                        string[] parts = includePart.Split('-');
                        // The positions are fixed: index 1 is the include column, index 3 is the
                        // numeric value and index 5 is the item sheet name. A key with fewer than
                        // six dash-separated segments from INCLUDE onward raises
                        // IndexOutOfRangeException.
                        string itemSheetName = parts[5];

                        DataSheet sourceItemSheet = sourceProject.GetDataSheet(itemSheetName);
                        DataSheet targetItemSheet = targetProject.GetDataSheet(itemSheetName);

                        // The value is translated only when both projects have the item sheet.
                        // Otherwise the original key is selected unchanged in the else branch.
                        if (sourceItemSheet != null && targetItemSheet != null)
                        {
                            int sourceValue = int.Parse(parts[3], CultureInfo.InvariantCulture);
                            // If the source validation table has no display name for the value,
                            // neither branch runs and that selection is not carried into the
                            // target.
                            if (sourceItemSheet.ValidationTable.ContainsDisplayName(sourceValue))
                            {
                                string includeColumn = parts[1];
                                string displayName = sourceItemSheet.ValidationTable.GetDisplayName(sourceValue);
                                // The value is mapped by display name. For example, source value 7
                                // shown as "Forest" becomes whatever id "Forest" has in the target
                                // table, say 12.
                                int targetValue = targetItemSheet.ValidationTable.GetValue(displayName);

                                // The source sheet's Name is passed. It matches the target sheet,
                                // since both were fetched with the same itemSheetName.
                                targetY.SelectIncludeDataItem(prefix, includeColumn, targetValue, sourceItemSheet.Name, true);
                            }
                        }
                        else
                        {
                            targetY.SetKeySelected(key, true);
                        }
                    }
                    else
                    {
                        targetY.SetKeySelected(key, true);
                    }
                }

                // The same translation as the Y loop, applied to the X-variable criteria. Any
                // change to the key format must be made in both loops.
                foreach (string key in sourceX.Choices)
                {
                    if (key.Contains("INCLUDE-") && !key.Contains(noneSuffix))
                    {
                        int includeIndex = key.IndexOf("INCLUDE-", StringComparison.Ordinal);
                        string includePart = key.Substring(includeIndex);
                        string prefix = key.Substring(0, includeIndex - 1);

                        string[] parts = includePart.Split('-');
                        string itemSheetName = parts[5];

                        DataSheet sourceItemSheet = sourceProject.GetDataSheet(itemSheetName);
                        DataSheet targetItemSheet = targetProject.GetDataSheet(itemSheetName);

                        if (sourceItemSheet != null && targetItemSheet != null)
                        {
                            int sourceValue = int.Parse(parts[3], CultureInfo.InvariantCulture);
                            if (sourceItemSheet.ValidationTable.ContainsDisplayName(sourceValue))
                            {
                                string includeColumn = parts[1];
                                string displayName = sourceItemSheet.ValidationTable.GetDisplayName(sourceValue);
                                int targetValue = targetItemSheet.ValidationTable.GetValue(displayName);

                                targetX.SelectIncludeDataItem(prefix, includeColumn, targetValue, sourceItemSheet.Name, true);
                            }
                        }
                        else
                        {
                            targetX.SetKeySelected(key, true);
                        }
                    }
                    else
                    {
                        targetX.SetKeySelected(key, true);
                    }
                }
            }
        }

        /// <summary>
        /// Does the same job as CopyChartCriteria for one kind of file visualization. The caller
        /// supplies the data sheet, its facet sheet and the facet column that holds the
        /// visualization id. Rows are renumbered, criteria are rebuilt with ITEMID keys translated,
        /// and target facet rows that still point at the source id are repointed.
        /// </summary>
        private static void CopyFileVizCriteria(Project sourceProject, Project targetProject, DataStore targetDataStore, string dataSheetName, string facetSheetName, string idColumnName)
        {
            DataSheet sourceSheet = sourceProject.GetDataSheet(dataSheetName);
            DataSheet targetSheet = targetProject.GetDataSheet(dataSheetName);

            // Either sheet missing ends the method with nothing changed for this visualization
            // type.
            if (sourceSheet == null)
            {
                return;
            }

            if (targetSheet == null)
            {
                return;
            }

            // Maps each visualization Name to its source id. As with charts, duplicate names among
            // non-deleted rows make Add throw.
            Dictionary<string, int> ids = new Dictionary<string, int>();
            foreach (DataRow row in sourceSheet.GetData().Rows)
            {
                if (row.RowState != DataRowState.Deleted)
                {
                    // The primary key column is read from the sheet rather than named directly, so
                    // one routine serves both map and image sheets.
                    int id = Convert.ToInt32(row[sourceSheet.PrimaryKeyColumn.Name], CultureInfo.InvariantCulture);
                    string name = Convert.ToString(row["Name"], CultureInfo.InvariantCulture);

                    // In-memory changes are written to the row and then reloaded, as in the chart
                    // path, so the source choices read below reflect current selections.
                    FileVizCriteria criteria = FileVizCriteriaCollection.GetChoices(id, sourceProject);
                    if (criteria.HasChanges)
                    {
                        row["Criteria"] = criteria.Serialize();
                    }

                    criteria.Deserialize(row["Criteria"]);

                    ids.Add(name, id);
                }
            }

            foreach (DataRow targetRow in targetSheet.GetData().Rows)
            {
                // A new id from the target store's sequence replaces the copied id before it is
                // read back as targetId.
                targetRow[targetSheet.PrimaryKeyColumn.Name] = GetNextVisualizationSequenceId(targetDataStore);

                string targetName = Convert.ToString(targetRow["Name"], CultureInfo.InvariantCulture);
                int targetId = Convert.ToInt32(targetRow[targetSheet.PrimaryKeyColumn.Name], CultureInfo.InvariantCulture);

                FileVizCriteria targetCriteria = FileVizCriteriaCollection.GetChoices(targetId, targetProject);
                // Throws KeyNotFoundException when no non-deleted source row has this Name. The
                // source id is kept for the facet remapping at the end of this iteration.
                int sourceId = ids[targetName];
                FileVizCriteria sourceCriteria = FileVizCriteriaCollection.GetChoices(sourceId, sourceProject);

                // This causes a slice to be applied to a file visualiation whose geometry is a variable

                targetCriteria.Clear();

                // Example key "A-7-ITEMID-7-x-S". Here itemIndex is 4 and the prefix is "A-7".
                // Splitting the item part gives [ITEMID, 7, x, S], so the source value is 7 and
                // the item sheet is S.
                foreach (string key in sourceCriteria.Choices)
                {
                    if (key.Contains("ITEMID-"))
                    {
                        int itemIndex = key.IndexOf("ITEMID-", StringComparison.Ordinal);
                        string itemPart = key.Substring(itemIndex);
                        // As with INCLUDE keys, the dash before ITEMID- is dropped, so the marker
                        // must not start the key.
                        string prefix = key.Substring(0, itemIndex - 1);

                        string[] parts = itemPart.Split('-');
                        // Index 1 holds the numeric item value and index 3 the sheet name. These
                        // positions differ from the INCLUDE layout used for charts.
                        string itemSheetName = parts[3];

                        DataSheet sourceItemSheet = sourceProject.GetDataSheet(itemSheetName);
                        DataSheet targetItemSheet = targetProject.GetDataSheet(itemSheetName);

                        if (sourceItemSheet != null && targetItemSheet != null)
                        {
                            int sourceValue = int.Parse(parts[1], CultureInfo.InvariantCulture);
                            // When the source table lacks a display name for the value, the key is
                            // skipped and no selection is made in the target.
                            if (sourceItemSheet.ValidationTable.ContainsDisplayName(sourceValue))
                            {
                                string displayName = sourceItemSheet.ValidationTable.GetDisplayName(sourceValue);
                                int targetValue = targetItemSheet.ValidationTable.GetValue(displayName);

                                // A prefix of exactly two dash-separated parts has its second part
                                // replaced by the target value. With a target value of 12, "A-7"
                                // becomes "A-12". A prefix with any other number of parts is
                                // passed to SelectVariable unchanged.
                                string[] prefixParts = prefix.Split('-');
                                if (prefixParts.Length == 2)
                                {
                                    prefix = string.Format(CultureInfo.InvariantCulture, "{0}-{1}", prefixParts[0], targetValue);
                                }

                                targetCriteria.SelectVariable(prefix, targetValue, sourceItemSheet.Name, true);
                            }
                        }
                        else
                        {
                            // If either project lacks the item sheet, the original key is selected
                            // unchanged.
                            targetCriteria.SetKeySelected(key, true);
                        }
                    }
                    else
                    {
                        targetCriteria.SetKeySelected(key, true);
                    }
                }

                // Facet rows in the target that still carry the source id are pointed at the new
                // id. They are matched by the id captured for this row, so each pass of the outer
                // loop remaps only its own visualization's facets.
                foreach (DataRow facetRow in targetProject.GetDataSheet(facetSheetName).GetData().Rows)
                {
                    if (facetRow.RowState != DataRowState.Deleted)
                    {
                        // Deleted facet rows are skipped because their fields cannot be read.
                        if (Convert.ToInt32(facetRow[idColumnName]) == sourceId)
                        {
                            facetRow[idColumnName] = targetId;
                        }
                    }
                }
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the Session
        /// </summary>
        public Session Session
        {
            // There is no setter, so callers cannot swap the session through this property.
            get { return this.m_Session; }
        }

        /// <summary>
        /// Gets the connection
        /// </summary>
        public DataStoreConnection Connection
        {
            // Publicly readable but assignable only inside Library, which keeps control of which
            // connection the library uses.
            get 
            {
                return this.m_Connection;
            }
            private set
            {
                this.m_Connection = value;
            }
        }

        /// <summary>
        /// Gets the folders collection
        /// </summary>
        public FolderCollection Folders
        {
            // Returns the collection instance held by the library. Callers change folders through
            // it rather than by replacing it.
            get { return this.m_Folders; }
        }

        /// <summary>
        /// Gets the projects collection
        /// </summary>
        public ProjectCollection Projects
        {
            get { return this.m_Projects; }
        }

        /// <summary>
        /// Gets the scenario collection
        /// </summary>
        public ScenarioCollection Scenarios
        {
            get { return this.m_Scenarios; }
        }

        /// <summary>
        /// Gets can set the active project
        /// </summary>
        public Project ActiveProject
        {
            // Reads and writes the field directly, with no check that the project belongs to this
            // library and no change event raised.
            get { return this.m_ActiveProject; }
            set { this.m_ActiveProject = value; }
        }

        /// <summary>
        /// Gets the data feeds collection
        /// </summary>
        public DataFeedCollection DataFeeds
        {
            get { return this.m_DataFeeds; }
        }

        #endregion

        #region Internal Properties

        /// <summary>
        /// Gets the packages
        /// </summary>
        internal PackageCollectionKeyed Packages
        {
            // Internal only, and with no setter, so the package collection is fixed from the
            // outside.
            get { return this.m_Packages; }
        }

        /// <summary>
        /// Gets or sets the date time the library was last modified
        /// </summary>
        internal DateTime LastModified
        {
            // A plain field accessor. Nothing here updates it automatically when data changes.
            get { return this.m_LastModified; }
            set { this.m_LastModified = value; }
        }

        /// <summary>
        /// Gets if the library is hosting a simple mode project
        /// </summary>
        internal bool IsSimpleMode
        {
            // The private setter means only Library code can switch simple mode on or off.
            get { return this.m_IsSimpleMode; }
            private set { this.m_IsSimpleMode = value; }
        }

        /// <summary>
        /// Gets if a library is 'partially' through the loading process
        /// </summary>
        internal bool IsPartialLibrary
        {
            // Set only within Library, so outside code can observe a partial load but cannot end
            // one.
            get { return this.m_IsPartialLibrary; }
            private set { this.m_IsPartialLibrary = value; }
        }

        /// <summary>
        /// Gets the status of the Library
        /// </summary>
        internal LibraryStatus Status
        {
            // Unlike IsSimpleMode, this can be written by any code in the assembly.
            get { return this.m_Status; }
            set { this.m_Status = value; }
        }

        /// <summary>
        /// Holds text that accompanies Status. It is stored separately, so setting either property
        /// leaves the other as it was.
        /// </summary>
        internal string StatusMessage
        {
            get { return this.m_StatusMessage; }
            set { this.m_StatusMessage = value; }
        }
        
        /// <summary>
        /// Gets the version of the PelbeRex Core schema that this libary is built on
        /// </summary>
        internal double CoreSchemaVersion
        {
            // Stored as a double. Comparisons against specific schema versions depend on the exact
            // value written here.
            get { return this.m_CoreSchemaVersion; }
            set { this.m_CoreSchemaVersion = value; }
        }

        /// <summary>
        /// Gets the GUID (for a Library Server library only)
        /// </summary>
        internal string Guid
        {
            // Kept as a string and not as System.Guid. Nothing here validates its format.
            get { return this.m_Guid; }
            set { this.m_Guid = value; }
        }

        #endregion

        #region Internal Events

        /// <summary>
        /// Occurs when a library is saving
        /// </summary>
        internal event EventHandler<LibraryEventArgs> Saving
        {
            // Adds a handler without locking. The current delegate is read and combined with
            // value, and CompareExchange stores the result only if the field still holds that
            // original. If another thread changed the field in between, CompareExchange returns
            // the new value and the loop retries with it, so no concurrent subscription is lost.
            // The object casts force a reference comparison, because delegate equality compares
            // invocation lists.
            add 
            {
                EventHandler<LibraryEventArgs> current = this.m_Saving;
                EventHandler<LibraryEventArgs> original;

                do
                {
                    original = current;
                    EventHandler<LibraryEventArgs> updated = (EventHandler<LibraryEventArgs>)Delegate.Combine(original, value);
                    current = Interlocked.CompareExchange(ref this.m_Saving, updated, original);
                }
                while ((object)current != (object)original);
            }
            // Removal uses the same retry loop with Delegate.Remove. If value is not subscribed,
            // the delegate comes back unchanged and the swap succeeds on the first pass. Removing
            // the last handler leaves the field null.
            remove
            { 
                EventHandler<LibraryEventArgs> current = this.m_Saving;
                EventHandler<LibraryEventArgs> original;

                do
                {
                    original = current;
                    EventHandler<LibraryEventArgs> updated = (EventHandler<LibraryEventArgs>)Delegate.Remove(original, value);
                    current = Interlocked.CompareExchange(ref this.m_Saving, updated, original);
                }
                while ((object)current != (object)original);
            }
        }

        /// <summary>
        /// Occurs after a library is saved
        /// </summary>
        internal event EventHandler<LibraryEventArgs> Saved
        {
            // The same lock-free combine-and-retry as Saving, applied to m_Saved. Subscribing to
            // one of the two events never affects the other.
            add
            {
                EventHandler<LibraryEventArgs> current = this.m_Saved;
                EventHandler<LibraryEventArgs> original;

                do
                {
                    original = current;
                    EventHandler<LibraryEventArgs> updated = (EventHandler<LibraryEventArgs>)Delegate.Combine(original, value);
                    current = Interlocked.CompareExchange(ref this.m_Saved, updated, original);
                }
                while ((object)current != (object)original);
            }
            // Removing a handler that was added more than once takes out only its last occurrence.
            // The retry loop still guards against concurrent changes.
            remove
            {
                EventHandler<LibraryEventArgs> current = this.m_Saved;
                EventHandler<LibraryEventArgs> original;

                do
                {
                    original = current;
                    EventHandler<LibraryEventArgs> updated = (EventHandler<LibraryEventArgs>)Delegate.Remove(original, value);
                    current = Interlocked.CompareExchange(ref this.m_Saved, updated, original);
                }
                while ((object)current != (object)original);
            }
        }
                
        /// <summary>
        /// Occurs when a folder is created
        /// </summary>
        internal event EventHandler<FolderEventArgs> FolderCreated
        {
            // Updates m_FolderCreated with the same compare-and-swap loop. A null field is
            // allowed, since Delegate.Combine with null returns value itself.
            add
            {
                EventHandler<FolderEventArgs> current = this.m_FolderCreated;
                EventHandler<FolderEventArgs> original;

                do
                {
                    original = current;
                    EventHandler<FolderEventArgs> updated = (EventHandler<FolderEventArgs>)Delegate.Combine(original, value);
                    current = Interlocked.CompareExchange(ref this.m_FolderCreated, updated, original);
                }
                while ((object)current != (object)original);
            }
            // Follows the removal pattern above for m_FolderCreated.
            remove 
            {
                EventHandler<FolderEventArgs> current = this.m_FolderCreated;
                EventHandler<FolderEventArgs> original;

                do
                {
                    original = current;
                    EventHandler<FolderEventArgs> updated = (EventHandler<FolderEventArgs>)Delegate.Remove(original, value);
                    current = Interlocked.CompareExchange(ref this.m_FolderCreated, updated, original);
                }
                while ((object)current != (object)original);
            }
        }

        /// <summary>
        /// Occurs when a folder is being deleted
        /// </summary>
        internal event EventHandler<FolderEventArgs> DeletingFolder
        {
            // Subscribes to m_DeletingFolder with the same lock-free loop. This field is kept
            // apart from FolderDeleted, so handlers for the two phases are stored separately.
            add
            {
                EventHandler<FolderEventArgs> current = this.m_DeletingFolder;
                EventHandler<FolderEventArgs> original;

                do
                {
                    original = current;
                    EventHandler<FolderEventArgs> updated = (EventHandler<FolderEventArgs>)Delegate.Combine(original, value);
                    current = Interlocked.CompareExchange(ref this.m_DeletingFolder, updated, original);
                }
                while ((object)current != (object)original);
            }
            // Removal for m_DeletingFolder uses the same compare-and-swap retry as the other
            // events.
            remove 
            {
                EventHandler<FolderEventArgs> current = this.m_DeletingFolder;
                EventHandler<FolderEventArgs> original;

                do
                {
                    original = current;
                    EventHandler<FolderEventArgs> updated = (EventHandler<FolderEventArgs>)Delegate.Remove(original, value);
                    current = Interlocked.CompareExchange(ref this.m_DeletingFolder, updated, original);
                }
                while ((object)current != (object)original);
            }
        }

        /// <summary>
        /// Occurs when a folder is deleted
        /// </summary>
        internal event EventHandler<FolderEventArgs> FolderDeleted
        {
            // Adds to m_FolderDeleted using the shared combine-and-retry loop.
            add
            {
                EventHandler<FolderEventArgs> current = this.m_FolderDeleted;
                EventHandler<FolderEventArgs> original;

                do
                {
                    original = current;
                    EventHandler<FolderEventArgs> updated = (EventHandler<FolderEventArgs>)Delegate.Combine(original, value);
                    current = Interlocked.CompareExchange(ref this.m_FolderDeleted, updated, original);
                }
                while ((object)current != (object)original);
            }
            // Takes handlers off m_FolderDeleted. A handler that is not subscribed leaves the
            // field unchanged.
            remove
            {
                EventHandler<FolderEventArgs> current = this.m_FolderDeleted;
                EventHandler<FolderEventArgs> original;

                do
                {
                    original = current;
                    EventHandler<FolderEventArgs> updated = (EventHandler<FolderEventArgs>)Delegate.Remove(original, value);
                    current = Interlocked.CompareExchange(ref this.m_FolderDeleted, updated, original);
                }
                while ((object)current != (object)original);
            }
        }

        /// <summary>
        /// Occurs when a project is created
        /// </summary>
        internal event EventHandler<ProjectEventArgs> ProjectCreated
        {
            // The lock-free add for m_ProjectCreated, identical in shape to the folder events but
            // typed for ProjectEventArgs.
            add 
            {
                EventHandler<ProjectEventArgs> current = this.m_ProjectCreated;
                EventHandler<ProjectEventArgs> original;

                do
                {
                    original = current;
                    EventHandler<ProjectEventArgs> updated = (EventHandler<ProjectEventArgs>)Delegate.Combine(original, value);
                    current = Interlocked.CompareExchange(ref this.m_ProjectCreated, updated, original);
                }
                while ((object)current != (object)original);
            }
            // Removal for m_ProjectCreated. When the field already holds what was read, the first
            // CompareExchange succeeds and the loop exits.
            remove
            {
                EventHandler<ProjectEventArgs> current = this.m_ProjectCreated;
                EventHandler<ProjectEventArgs> original;

                do
                {
                    original = current;
                    EventHandler<ProjectEventArgs> updated = (EventHandler<ProjectEventArgs>)Delegate.Remove(original, value);
                    current = Interlocked.CompareExchange(ref this.m_ProjectCreated, updated, original);
                }
                while ((object)current != (object)original);
            }
        }

        /// <summary>
        /// Occurs when a project is being deleted
        /// </summary>
        internal event EventHandler<ProjectEventArgs> DeletingProject
        {
            // Adds to m_DeletingProject with the same retry loop. Its handlers are separate from
            // those of ProjectDeleted.
            add {
                EventHandler<ProjectEventArgs> current = this.m_DeletingProject;
                EventHandler<ProjectEventArgs> original;

                do
                {
                    original = current;
                    EventHandler<ProjectEventArgs> updated = (EventHandler<ProjectEventArgs>)Delegate.Combine(original, value);
                    current = Interlocked.CompareExchange(ref this.m_DeletingProject, updated, original);
                }
                while ((object)current != (object)original);
            }
            // Removal for m_DeletingProject, following the same pattern.
            remove {
                EventHandler<ProjectEventArgs> current = this.m_DeletingProject;
                EventHandler<ProjectEventArgs> original;

                do
                {
                    original = current;
                    EventHandler<ProjectEventArgs> updated = (EventHandler<ProjectEventArgs>)Delegate.Remove(original, value);
                    current = Interlocked.CompareExchange(ref this.m_DeletingProject, updated, original);
                }
                while ((object)current != (object)original);
            }
        }

        /// <summary>
        /// Occurs when a project is deleted
        /// </summary>
        internal event EventHandler<ProjectEventArgs> ProjectDeleted
        {
            // The combine-and-retry add for m_ProjectDeleted.
            add {
                EventHandler<ProjectEventArgs> current = this.m_ProjectDeleted;
                EventHandler<ProjectEventArgs> original;

                do
                {
                    original = current;
                    EventHandler<ProjectEventArgs> updated = (EventHandler<ProjectEventArgs>)Delegate.Combine(original, value);
                    current = Interlocked.CompareExchange(ref this.m_ProjectDeleted, updated, original);
                }
                while ((object)current != (object)original);
            }
            // Removal for m_ProjectDeleted. The reference comparison ends the loop as soon as no
            // other thread has replaced the field.
            remove {
                EventHandler<ProjectEventArgs> current = this.m_ProjectDeleted;
                EventHandler<ProjectEventArgs> original;

                do
                {
                    original = current;
                    EventHandler<ProjectEventArgs> updated = (EventHandler<ProjectEventArgs>)Delegate.Remove(original, value);
                    current = Interlocked.CompareExchange(ref this.m_ProjectDeleted, updated, original);
                }
                while ((object)current != (object)original);
            }
        }

        /// <summary>
        /// Occurs when a scenario is created
        /// </summary>
        internal event EventHandler<ScenarioEventArgs> ScenarioCreated
        {
            // Adds to m_ScenarioCreated using the lock-free loop, typed for ScenarioEventArgs.
            add 
            {
                EventHandler<ScenarioEventArgs> current = this.m_ScenarioCreated;
                EventHandler<ScenarioEventArgs> original;

                do
                {
                    original = current;
                    EventHandler<ScenarioEventArgs> updated = (EventHandler<ScenarioEventArgs>)Delegate.Combine(original, value);
                    current = Interlocked.CompareExchange(ref this.m_ScenarioCreated, updated, original);
                }
                while ((object)current != (object)original);
            }
            // Removal for m_ScenarioCreated.
            remove
            {
                EventHandler<ScenarioEventArgs> current = this.m_ScenarioCreated;
                EventHandler<ScenarioEventArgs> original;

                do
                {
                    original = current;
                    EventHandler<ScenarioEventArgs> updated = (EventHandler<ScenarioEventArgs>)Delegate.Remove(original, value);
                    current = Interlocked.CompareExchange(ref this.m_ScenarioCreated, updated, original);
                }
                while ((object)current != (object)original);
            }
        }

        /// <summary>
        /// Occurs when a scenario is being deleted
        /// </summary>
        internal event EventHandler<ScenarioEventArgs> DeletingScenario
        {
            // Adds to m_DeletingScenario. It is stored apart from ScenarioDeleted, so each phase
            // keeps its own handler list.
            add {
                EventHandler<ScenarioEventArgs> current = this.m_DeletingScenario;
                EventHandler<ScenarioEventArgs> original;

                do
                {
                    original = current;
                    EventHandler<ScenarioEventArgs> updated = (EventHandler<ScenarioEventArgs>)Delegate.Combine(original, value);
                    current = Interlocked.CompareExchange(ref this.m_DeletingScenario, updated, original);
                }
                while ((object)current != (object)original);
            }
            // Removal for m_DeletingScenario.
            remove {
                EventHandler<ScenarioEventArgs> current = this.m_DeletingScenario;
                EventHandler<ScenarioEventArgs> original;

                do
                {
                    original = current;
                    EventHandler<ScenarioEventArgs> updated = (EventHandler<ScenarioEventArgs>)Delegate.Remove(original, value);
                    current = Interlocked.CompareExchange(ref this.m_DeletingScenario, updated, original);
                }
                while ((object)current != (object)original);
            }
        }

        /// <summary>
        /// Occurs when a scenario is deleted
        /// </summary>
        internal event EventHandler<ScenarioEventArgs> ScenarioDeleted
        {
            // The combine-and-retry add for m_ScenarioDeleted.
            add {
                EventHandler<ScenarioEventArgs> current = this.m_ScenarioDeleted;
                EventHandler<ScenarioEventArgs> original;

                do
                {
                    original = current;
                    EventHandler<ScenarioEventArgs> updated = (EventHandler<ScenarioEventArgs>)Delegate.Combine(original, value);
                    current = Interlocked.CompareExchange(ref this.m_ScenarioDeleted, updated, original);
                }
                while ((object)current != (object)original);
            }
            // Removal for m_ScenarioDeleted.
            remove {
                EventHandler<ScenarioEventArgs> current = this.m_ScenarioDeleted;
                EventHandler<ScenarioEventArgs> original;

                do
                {
                    original = current;
                    EventHandler<ScenarioEventArgs> updated = (EventHandler<ScenarioEventArgs>)Delegate.Remove(original, value);
                    current = Interlocked.CompareExchange(ref this.m_ScenarioDeleted, updated, original);
                }
                while ((object)current != (object)original);
            }
        }

        /// <summary>
        /// Occurs when the multiprocessing options has changed
        /// </summary>
        internal event EventHandler<LibraryEventArgs> MultiprocessingOptionsChanged
        {
            // Updates m_MultiprocessingOptionsChanged with the same compare-and-swap subscription
            // loop. It carries LibraryEventArgs, like Saving and Saved.
            add
            {
                EventHandler<LibraryEventArgs> current = this.m_MultiprocessingOptionsChanged;
                EventHandler<LibraryEventArgs> original;

                do
                {
                    original = current;
                    EventHandler<LibraryEventArgs> updated = (EventHandler<LibraryEventArgs>)Delegate.Combine(original, value);
                    current = Interlocked.CompareExchange(ref this.m_MultiprocessingOptionsChanged, updated, original);
                }
                while ((object)current != (object)original);
            }
            // Removal for m_MultiprocessingOptionsChanged.
            remove
            {
                EventHandler<LibraryEventArgs> current = this.m_MultiprocessingOptionsChanged;
                EventHandler<LibraryEventArgs> original;

                do
                {
                    original = current;
                    EventHandler<LibraryEventArgs> updated = (EventHandler<LibraryEventArgs>)Delegate.Remove(original, value);
                    current = Interlocked.CompareExchange(ref this.m_MultiprocessingOptionsChanged, updated, original);
                }
                while ((object)current != (object)original);
            }
        }

        /// <summary>
        /// Property change notifications for the library, carried in PropertyChangeEventArgs.
        /// Subscription uses the same lock-free accessors as the events above.
        /// </summary>
        internal event EventHandler<PropertyChangeEventArgs> PropertyChanged
        {
            // Adds to m_PropertyChanged. The loop retries until no concurrent subscriber has
            // replaced the delegate between the read and the swap.
            add
            {
                EventHandler<PropertyChangeEventArgs> current = this.m_PropertyChanged;
                EventHandler<PropertyChangeEventArgs> original;

                do
                {
                    original = current;
                    EventHandler<PropertyChangeEventArgs> updated = (EventHandler<PropertyChangeEventArgs>)Delegate.Combine(original, value);
                    current = Interlocked.CompareExchange(ref this.m_PropertyChanged, updated, original);
                }
                while ((object)current != (object)original);
            }
            // Removal for m_PropertyChanged.
            remove
            {
                EventHandler<PropertyChangeEventArgs> current = this.m_PropertyChanged;
                EventHandler<PropertyChangeEventArgs> original;

                do
                {
                    original = current;
                    EventHandler<PropertyChangeEventArgs> updated = (EventHandler<PropertyChangeEventArgs>)Delegate.Remove(original, value);
                    current = Interlocked.CompareExchange(ref this.m_PropertyChanged, updated, original);
                }
                while ((object)current != (object)original);
            }
        }

        /// <summary>
        /// Occurs when the database row limit setting is changed
        /// </summary>
        internal event EventHandler<EventArgs> RowLimitSettingChanged
        {
            // Uses the plain EventArgs type, so handlers receive no details and must read the
            // current row limit setting themselves.
            add
            {
                EventHandler<EventArgs> current = this.m_RowLimitSettingChanged;
                EventHandler<EventArgs> original;

                do
                {
                    original = current;
                    EventHandler<EventArgs> updated = (EventHandler<EventArgs>)Delegate.Combine(original, value);
                    current = Interlocked.CompareExchange(ref this.m_RowLimitSettingChanged, updated, original);
                }
                while ((object)current != (object)original);
            }
            // Removal for m_RowLimitSettingChanged.
            remove
            {
                EventHandler<EventArgs> current = this.m_RowLimitSettingChanged;
                EventHandler<EventArgs> original;

                do
                {
                    original = current;
                    EventHandler<EventArgs> updated = (EventHandler<EventArgs>)Delegate.Remove(original, value);
                    current = Interlocked.CompareExchange(ref this.m_RowLimitSettingChanged, updated, original);
                }
                while ((object)current != (object)original);
            }
        }

        /// <summary>
        /// Occurs when the data localized setting is changed
        /// </summary>
        internal event EventHandler<EventArgs> DataLocalizedChanged
        {
            // Also typed with plain EventArgs. Handlers get no value with the notification and
            // query the library for the current setting.
            add 
            {
                EventHandler<EventArgs> current = this.m_DataLocalizedChanged;
                EventHandler<EventArgs> original;

                do
                {
                    original = current;
                    EventHandler<EventArgs> updated = (EventHandler<EventArgs>)Delegate.Combine(original, value);
                    current = Interlocked.CompareExchange(ref this.m_DataLocalizedChanged, updated, original);
                }
                while ((object)current != (object)original);
            }
            // Removal for m_DataLocalizedChanged, the last of the lock-free accessors, all of
            // which share this loop.
            remove 
            {
                EventHandler<EventArgs> current = this.m_DataLocalizedChanged;
                EventHandler<EventArgs> original;

                do
                {
                    original = current;
                    EventHandler<EventArgs> updated = (EventHandler<EventArgs>)Delegate.Remove(original, value);
                    current = Interlocked.CompareExchange(ref this.m_DataLocalizedChanged, updated, original);
                }
                while ((object)current != (object)original);
            }
        }
        #endregion
    }
}
