using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Linq.Expressions;

using PelbeRex.Process;
using PelbeRex.Process.Auth;

namespace PelbeRex.Core
{
    /// <summary>
    /// A PelbeRex library.
    /// </summary>
    public sealed partial class Library : IDisposable
    {
        private static void RemoveDeletedChildren(ScenarioCollection scenarios)
        {
            if (scenarios.Count == 0)
            {
                return;
            }

            // Walks backwards so RemoveAt(i) does not shift the indices of scenarios still to be
            // visited. Events are suspended only around the removal, so listeners are not told
            // about scenarios that were already deleted.
            for (int i = scenarios.Count - 1; i >= 0; i--)
            {
                Scenario scenario = scenarios.ElementAt(i);

                if (scenario.IsDeleted)
                {
                    // The scenario is disposed before it leaves the collection, while it can still
                    // be reached through it.
                    scenario.Dispose();
                    scenarios.SuspendEvents = true;
                    scenarios.RemoveAt(i);
                    scenarios.SuspendEvents = false;
                }
            }
        }

        private static void RemoveDeletedDependencies(ScenarioDependencyCollection dependencies)
        {
            if (dependencies.Count == 0)
            {
                return;
            }

            // Walks backwards so RemoveAt(i) leaves the indices still to be visited unchanged.
            // Unlike scenarios, dependencies are removed without being disposed.
            for (int i = dependencies.Count - 1; i >= 0; i--)
            {
                Scenario dependency = dependencies[i];

                if (dependency.IsDeleted)
                {
                    dependencies.SuspendEvents = true;
                    dependencies.RemoveAt(i);
                    dependencies.SuspendEvents = false;
                }
            }
        }

        private void DisposeDeletedProjects()
        {
            foreach (Project project in this.Projects)
            {
                if (project.IsDeleted)
                {
                    project.Dispose();
                }
            }
        }

        private void DisposeDeletedScenarios()
        {
            foreach (Scenario scenario in this.Scenarios)
            {
                if (scenario.IsDeleted)
                {
                    scenario.Dispose();
                }
            }
        }

        private void InitScenarioIgnoreDependencies()
        {
            foreach (Scenario scenario in this.Scenarios)
            {
                if (!scenario.IsDeleted)
                {
                    scenario.RefreshIgnoreDependencies();
                }
            }
        }

        private void InitDataFeeds(DataStore store)
        {
            // Library feeds must be brought in line with the packages first, because project and
            // scenario refreshes below can depend on the library level feeds.
            AddLibraryDataFeeds(store);

            // After the library data feed collection is updated, update 
            // the child collections.

            foreach (Project project in this.Projects)
            {
                if (!project.IsDeleted)
                {
                    project.RefreshDataFeeds(store);
                }
            }

            foreach (Scenario scenario in this.Scenarios)
            {
                if (!scenario.IsDeleted)
                {
                    scenario.RefreshDataFeeds(store);
                }
            }
        }

        private void AddLibraryDataFeeds(DataStore store)
        {
            // Gathers every library scoped feed from all packages, including packages whose status
            // has failed. The removal pass below uses this list together with the package status
            // checks.
            DataFeedMetaDataCollection allLibraryDataFeedMetaData = new DataFeedMetaDataCollection();

            // Collect all meta data that is defined to have library data scope 

            foreach (Package package in this.Packages)
            {
                foreach (DataFeedMetaData dataFeedMetaData in package.DataFeedMetaData)
                {
                    if (dataFeedMetaData.DataScope == DataScope.Library)
                    {
                        allLibraryDataFeedMetaData.Add(dataFeedMetaData);
                    }
                }
            }

            // Add any missing data feeds

            foreach (DataFeedMetaData dataFeedMetaData in allLibraryDataFeedMetaData)
            {
                // A feed is added only when it is absent and its package passed both the general
                // and the resolution checks. A feed whose package failed is never created here.
                if (!this.DataFeeds.Contains(dataFeedMetaData.Name)
                    && !dataFeedMetaData.Package.GeneralStatusFailedOrMissing()
                    && !dataFeedMetaData.Package.ResolutionStatusFailedOrMissing())
                {
                    // A library feed has no project or scenario, so both of those arguments are
                    // null. Each sheet loads its data from the store before the feed joins the
                    // collection.
                    DataFeed dataFeed = ReflectionCreateDataFeed(dataFeedMetaData, null, null, store);

                    foreach (DataSheet dataSheet in dataFeed.DataSheets)
                    {
                        dataSheet.GetData(store);
                    }

                    this.DataFeeds.Add(dataFeed);
                }
            }

            // Iterate over library DataFeeds and remove any that are not in our list

            List<DataFeed> dataFeedsToRemove = new List<DataFeed>();

            foreach (var dataFeed in this.DataFeeds)
            {
                // A feed is dropped when no installed package defines it any more, or when its
                // package now fails either status check. This keeps the collection matching the
                // add rule above.
                if (!allLibraryDataFeedMetaData.Contains(dataFeed.Name)
                    || dataFeed.MetaData.Package.GeneralStatusFailedOrMissing()
                    || dataFeed.MetaData.Package.ResolutionStatusFailedOrMissing())
                {
                    dataFeedsToRemove.Add(dataFeed);
                }
            }

            foreach (var dataFeed in dataFeedsToRemove)
            {
                // The feed is disposed before it is removed, so it is released even though the
                // collection no longer refers to it.
                dataFeed.Dispose();
                this.DataFeeds.Remove(dataFeed);
            }
        }

        private void RefreshDataFeeds(DataStore store)
        {
            // Library feeds are notified before project and scenario feeds, in the same order used
            // by InitDataFeeds.
            InitCollectionDataFeed(this.DataFeeds, store);

            foreach (Project project in this.Projects)
            {
                if (!project.IsDeleted)
                {
                    InitCollectionDataFeed(project.DataFeeds, store);
                }
            }

            foreach (Scenario scenario in this.Scenarios)
            {
                if (!scenario.IsDeleted)
                {
                    InitCollectionDataFeed(scenario.DataFeeds, store);
                }
            }
        }

        private static void InitCollectionDataFeed(DataFeedCollection dataFeeds, DataStore store)
        {
            foreach (DataFeed dataFeed in dataFeeds)
            {
                // Every sheet in a feed is notified before the feed itself, so the feed's handler
                // sees sheets that are already refreshed.
                foreach (DataSheet dataSheet in dataFeed.DataSheets)
                {
                    dataSheet.OnDataFeedsRefreshed(store);
                }

                dataFeed.OnDataFeedsRefreshed(store);
            }
        }

        private void AddDefaultRecords(DataStore store)
        {
            foreach (var dataFeed in this.DataFeeds)
            {
                foreach (var dataSheet in dataFeed.DataSheets)
                {
                    dataSheet.AddDefaultRecords(store);
                }
            }
        }

        private void AddDefaultRecordsToChangedDataSheets(HashSet<string> changedDataSheetNames, DataStore store)
        {
            // An empty set skips the whole traversal. Only sheets whose names appear in the set
            // receive default records, at every scope that is not deleted.
            if (changedDataSheetNames.Count > 0)
            {
                // Traverse all data feeds that are in scope for current library

                AddChangedDataSheetsToDefaultRecords(changedDataSheetNames, this.DataFeeds, store);

                foreach (Project project in this.Projects)
                {
                    if (!project.IsDeleted)
                    {
                        AddChangedDataSheetsToDefaultRecords(changedDataSheetNames, project.DataFeeds, store);
                    }
                }

                foreach (Scenario scenario in this.Scenarios)
                {
                    if (!scenario.IsDeleted)
                    {
                        AddChangedDataSheetsToDefaultRecords(changedDataSheetNames, scenario.DataFeeds, store);
                    }
                }
            }
        }

        private static void AddChangedDataSheetsToDefaultRecords(HashSet<string> changedDataSheetNames, DataFeedCollection dataFeeds, DataStore store)
        {
            foreach (var dataFeed in dataFeeds)
            {
                foreach (var dataSheet in dataFeed.DataSheets)
                {
                    if (changedDataSheetNames.Contains(dataSheet.Name))
                    {
                        dataSheet.AddDefaultRecords(store);
                    }
                }
            }
        }

        private void RefreshLastModified()
        {
            // One timestamp is taken for the whole pass, so a library, project and scenario
            // touched in the same save get identical LastModified values.
            DateTime dateTime = DateTime.Now;

            // Update any collection specific last modified times

            if (GetChangesAnyActual(this.Changes, this.DataFeeds))
            {
                this.LastModified = dateTime;
            }

            foreach(Folder folder in this.Folders)
            {
                if (!folder.IsDeleted && GetChangesAnyActual(folder.Changes))
                {
                    folder.LastModified = dateTime;
                }
            }

            foreach (Project project in this.Projects)
            {
                if (!project.IsDeleted && GetChangesAnyActual(project.Changes, project.DataFeeds))
                {
                    project.LastModified = dateTime;
                    // A real project change also marks its library as modified.
                    project.Library.LastModified = dateTime;
                }
            }

            foreach (Scenario scenario in this.Scenarios)
            {
                if (!scenario.IsDeleted && GetChangesAnyActual(scenario.Changes, scenario.DataFeeds))
                {
                    scenario.LastModified = dateTime;
                    // A scenario change propagates upward to both its project and its library.
                    scenario.Project.LastModified = dateTime;
                    scenario.Library.LastModified = dateTime;
                }
            }
        }

        /// <summary>
        /// Returns true on the first change record that is not read only. An empty collection
        /// returns false.
        /// </summary>
        private static bool GetChangesAnyActual(ChangeRecordCollection changes)
        {
            // Checks for actual changes (not read only) in a ChangeRecordCollection object.

            foreach (ChangeRecord changeRecord in changes)
            {
                if (!(changeRecord is ReadOnlyChangeRecord))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True when the owner has a real change record, or when any of its data sheets has a
        /// pending change. Sheet changes are counted whether or not they are read only.
        /// </summary>
        private static bool GetChangesAnyActual(ChangeRecordCollection lChanges, DataFeedCollection lDataFeeds)
        {
            // Checks for actual changes (not read only) in a ChangeRecordCollection object
            // and for any changes in its child DataFeed/DataSheet collection.

            if (GetChangesAnyActual(lChanges))
            {
                return true;
            }

            if (AreDataSheetChanges(lDataFeeds))
            {
                return true;
            }

            return false;
        }

        private DataSheet GetDataSheetByName(string dataSheetName)
        {
            // Returns the sheet from the first library feed that contains the name, or null when
            // no library feed has it. Project and scenario feeds are not searched.
            foreach (DataFeed dataFeed in this.DataFeeds)
            {
                if (dataFeed.DataSheets.Contains(dataSheetName))
                {
                    return dataFeed.DataSheets[dataSheetName];
                }
            }

            return null;
        }

        /// <summary>
        /// Unlike RefreshLastModified, every change record counts here, including read only ones
        /// and those on deleted items. A true result therefore means something is pending, not
        /// necessarily that something was edited.
        /// </summary>
        private bool AreChanges()
        {
            // Checks library, data feeds, folders, projects, and scenarios
            // for any changes pending commit

            // Check library specific changes

            if (Changes.Count > 0)
            {
                return true;
            }

            if (AreDataSheetChanges(DataFeeds))
            {
                return true;
            }

            // Check folder specific changes

            foreach (Folder folder in Folders)
            {
                if (folder.Changes.Count > 0)
                {
                    return true;
                }
            }

            // Check project specific changes

            foreach (Project project in Projects)
            {
                if (project.Changes.Count > 0)
                {
                    return true;
                }

                if (AreDataSheetChanges(project.DataFeeds))
                {
                    return true;
                }
            }

            // Check scenario specific changes

            foreach (Scenario scenario in Scenarios)
            {
                if (scenario.Changes.Count > 0)
                {
                    return true;
                }

                if (AreDataSheetChanges(scenario.DataFeeds))
                {
                    return true;
                }
            }

            // If here then no changes
            return false;
        }

        private static bool AreDataSheetChanges(DataFeedCollection dataFeeds)
        {   
            foreach (DataFeed dataFeed in dataFeeds)
            {
                foreach (DataSheet dataSheet in dataFeed.DataSheets)
                {
                    if (dataSheet.Changes.Count > 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private void DeleteProjectData(Project project)
        {
            // Passing false means no folder is created just to compute the path that is about to
            // be deleted.
            CoreShared.DeleteDirectoryIfExists(GetFolderName(LibraryFolderType.Data, project, false));
        }

        private void DeleteScenarioData(Scenario scenario)
        {
            // A scenario owns data, external data and temporary folders. A project only owns a
            // data folder.
            CoreShared.DeleteDirectoryIfExists(GetFolderName(LibraryFolderType.Data, scenario, false));
            CoreShared.DeleteDirectoryIfExists(GetFolderName(LibraryFolderType.ExtData, scenario, false));
            CoreShared.DeleteDirectoryIfExists(GetFolderName(LibraryFolderType.Temporary, scenario, false));
        }

        private void DeleteEmptyProjectFolder(Project project)
        {
            // Sheet folders are removed before the owner's folder. The owner folder can only
            // become empty after its subfolders are gone.
            DeleteEmptyDataSheetFolder(project.DataFeeds);
            CoreShared.DeleteDirectoryIfEmpty(GetFolderName(LibraryFolderType.Data, project, false));
        }

        private void DeleteEmptyScenarioFolder(Scenario scenario)
        {
            DeleteEmptyDataSheetFolder(scenario.DataFeeds);
            CoreShared.DeleteDirectoryIfEmpty(GetFolderName(LibraryFolderType.Data, scenario, false));
            CoreShared.DeleteDirectoryIfEmpty(GetFolderName(LibraryFolderType.ExtData, scenario, false));
        }

        private void DeleteEmptyDataSheetFolder(DataFeedCollection dataFeeds)
        {
            foreach (DataFeed dataFeed in dataFeeds)
            {
                foreach (DataSheet dataSheet in dataFeed.DataSheets)
                {
                    CoreShared.DeleteDirectoryIfEmpty(GetFolderName(LibraryFolderType.Data, dataSheet, false));

                    // External data folders exist only for scenario scoped sheets, so other scopes
                    // are not checked.
                    if (dataSheet.DataScope == DataScope.Scenario)
                    {
                        CoreShared.DeleteDirectoryIfEmpty(GetFolderName(LibraryFolderType.ExtData, dataSheet, false));
                    }
                }
            }
        }

        private void DeleteEmptyFolders()
        {
            // Clean-up is skipped while a pipeline is active or when running as a child process,
            // so that folders other runs may still be writing to are not removed.
            if (this.Session.IsPipelineActive)
            {
                return;
            }

            if (this.Session.IsChildProcess)
            {
                return;
            }

            // Deepest folders are removed first: sheet folders, then project and scenario folders,
            // then the library level roots. Each root can only be empty once its children have
            // been removed.
            DeleteEmptyDataSheetFolder(DataFeeds);

            foreach (Project project in this.Projects)
            {
                DeleteEmptyProjectFolder(project);
            }

            foreach (Scenario scenario in this.Scenarios)
            {
                DeleteEmptyScenarioFolder(scenario);
            }

            CoreShared.DeleteDirectoryIfEmpty(GetFolderName(LibraryFolderType.Data));
            CoreShared.DeleteDirectoryIfEmpty(GetFolderName(LibraryFolderType.ExtData));
            CoreShared.DeleteDirectoryIfEmpty(GetFolderName(LibraryFolderType.Backup));
            CoreShared.DeleteDirectoryIfEmpty(GetFolderName(LibraryFolderType.Temporary));
            CoreShared.DeleteDirectoryIfEmpty(GetFolderName(LibraryFolderType.Publish));
        }

        private void DeleteOrphanedDataFolders(LibraryFolderType libraryFolderType)
        {
            // Removes orphaned project and scenario data folders

            string foldername = GetFolderName(libraryFolderType);

            if (!Directory.Exists(foldername))
            {
                return;
            }

            // Only folders named "Project-<id>" or "Scenario-<id>" are examined. The id is the
            // text after the first '-'. A folder is deleted only when that id parses and no
            // project or scenario with the id exists. For example, "Scenario-12" is deleted when
            // scenario 12 is not in the library, and "Scenario-x" is left alone.
            foreach (string folder in Directory.GetDirectories(foldername))
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(folder);

                if (directoryInfo.Name.StartsWith("Project"))
                {
                    // A folder named just "Project", with no '-', is skipped.
                    if (directoryInfo.Name.Contains("-"))
                    {
                        int id;
                        if (int.TryParse(directoryInfo.Name.Split('-')[1], out id) && !this.Projects.Contains(id))
                        {
                            CoreShared.DeleteDirectoryIfExists(folder);
                        }
                    }
                }
                else if (directoryInfo.Name.StartsWith("Scenario") && directoryInfo.Name.Contains("-"))
                {
                    int id;
                    if (int.TryParse(directoryInfo.Name.Split('-')[1], out id) && !this.Scenarios.Contains(id))
                    {
                        CoreShared.DeleteDirectoryIfExists(folder);
                    }
                }
            }
        }

        /// <summary>
        /// Get a library folder name.
        /// </summary>
        /// <param name="folderType">See enum PelbeRex.Core.LibraryFolderType.</param>
        /// <returns>String object with composite path.</returns>
        public string GetFolderName(LibraryFolderType folderType)
        {
            return GetFolderNameInternal(folderType, false);
        }

        /// <summary>
        /// Get a library folder name for a project.
        /// </summary>
        /// <param name="folderType">See enum PelbeRex.Core.LibraryFolderType.</param>
        /// <param name="project">PelbeRex.Core.Project.</param>
        /// <param name="create">Creates the folder is it does not exist.</param>
        /// <returns>String object with composite path.</returns>
        public string GetFolderName(LibraryFolderType folderType, Project project, bool create)
        {
            return GetFolderNameInternal(folderType, project, create, false);
        }

        /// <summary>
        /// Get a library folder name for a scenario.
        /// </summary>
        /// <param name="folderType">See enum PelbeRex.Core.LibraryFolderType.</param>
        /// <param name="scenario">PelbeRex.Core.Scenario.</param>
        /// <param name="create">Creates the folder is it does not exist.</param>
        /// <returns>String object with composite path.</returns>
        public string GetFolderName(LibraryFolderType folderType, Scenario scenario, bool create)
        {
            return GetFolderNameInternal(folderType, scenario, create, false);
        }

        /// <summary>
        /// Get a library folder name for a DataSheet.
        /// </summary>
        /// <param name="dataSheet">PelbeRex.Core.DataSheet.</param>
        /// <param name="create">Creates the folder is it does not exist.</param>
        /// <returns>String object with composite path.</returns>
        public string GetFolderName(DataSheet dataSheet, bool create)
        {
            return GetFolderNameInternal(LibraryFolderType.Data, dataSheet, create, false);
        }

        /// <summary>
        /// Get a library folder name for a DataSheet.
        /// </summary>
        /// <param name="folderType">See enum PelbeRex.Core.LibraryFolderType.</param>
        /// <param name="dataSheet">PelbeRex.Core.DataSheet.</param>
        /// <param name="create">Creates the folder is it does not exist.</param>
        /// <returns>String object with composite path.</returns>
        public string GetFolderName(LibraryFolderType folderType, DataSheet dataSheet, bool create)
        {
            return GetFolderNameInternal(folderType, dataSheet, create, false);
        }

        /// <summary>
        /// Get an absolute library folder name for a DataSheet on a job execution machine.
        /// </summary>
        /// <param name="folderType">See enum PelbeRex.Core.LibraryFolderType.</param>
        /// <param name="dataSheet">PelbeRex.Core.DataSheet.</param>
        /// <param name="create">Creates the folder is it does not exist.</param>
        /// <param name="writeToJobFolder">If True, will return the job folder where results need to be saved.</param>
        /// <returns>String object with composite path.</returns>
        public string GetFolderName(LibraryFolderType folderType, DataSheet dataSheet, bool create, bool writeToJobFolder = false)
        {
            return GetFolderNameInternal(folderType, dataSheet, create, writeToJobFolder);
        }

        /// <summary>
        /// Create a temporary folder that will be deleted at the same time as Scenario temp data.
        /// </summary>
        /// <param name="subfolderName">Name of temporary folder.</param>
        /// <param name="deleteExisting">Delete existing folder before re-creating.</param>
        /// <returns>The full path to the newly created folder.</returns>
        public string CreateTempFolder(string subfolderName, bool deleteExisting)
        {
            // Null, empty or whitespace names are rejected. Otherwise Path.Combine would simply
            // return the temporary root itself, which could then be deleted.
            if (string.IsNullOrWhiteSpace(subfolderName))
            {
                CoreShared.ThrowArgumentException("The sub folder name is not valid.");
            }

            // The folder sits under the library's temporary folder, so it is removed whenever that
            // temporary data is cleaned up.
            string folderName = System.IO.Path.Combine(GetFolderName(LibraryFolderType.Temporary), subfolderName);

            if (deleteExisting)
            {
                CoreShared.DeleteDirectoryIfExists(folderName);
            }

            // With deleteExisting set to true, the folder comes back empty. Otherwise existing
            // contents are kept.
            CoreShared.CreateDirectoryIfRequired(folderName, true);

            return folderName;
        }

        /// <summary>
        /// Get a library setting value by key name.
        /// </summary>
        /// <param name="key">String object with key name.</param>
        /// <returns>String object with setting value.</returns>
        public string GetSettingValue(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                CoreShared.ThrowArgumentException("The key parameter is not valid.");
            }

            // A null table means the library has no core_Setting sheet. Reads then report the
            // setting as absent rather than failing.
            DataTable table = GetSettingsTable();

            if (table == null)
            {
                return null;
            }

            DataRow row = table.Rows.Find(key);

            if (row == null)
            {
                return null;
            }

            // The value is read with the invariant culture, so stored settings do not depend on
            // the machine's locale.
            return Convert.ToString(row["Value"], CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Set a library setting.
        /// </summary>
        /// <param name="key">String object with key name.</param>
        /// <param name="value">String object with value.</param>
        /// <remarks>Settings are only saved to the library upon a call to Library.Save.</remarks>
        public void SetSettingValue(string key, string value)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                CoreShared.ThrowArgumentException("The key parameter is not valid.");
            }

            // Empty values are refused. To remove a key, use ClearSettingValue, because
            // InitSimpleMode treats any stored value as present.
            if (string.IsNullOrWhiteSpace(value))
            {
                CoreShared.ThrowArgumentException("The value parameter is not valid.");
            }

            bool add = false;

            DataTable table = GetSettingsTable();

            if (table == null)
            {
                return;
            }

            // Find relies on the primary key on "Key" that GetSettingsTable sets, so each key has
            // at most one row.
            DataRow row = table.Rows.Find(key); 

            if (row == null)
            {
                row = table.NewRow();
                add = true;
            }

            // An existing row is overwritten in place. A new row is added only after both fields
            // are set.
            row["Key"] = key;
            row["Value"] = value;

            if (add)
            {
                table.Rows.Add(row);
            }

            // This only marks the sheet as changed. The value reaches the database only on
            // Library.Save.
            SetSettingsChanged();
        }

        /// <summary>
        /// Clear a library setting.
        /// </summary>
        /// <param name="key">Setting key name.</param>
        /// <remarks>Settings are only saved to the library upon a call to Library.Save.</remarks>
        public void ClearSettingValue(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                CoreShared.ThrowArgumentException("The key parameter is not valid.");
            }

            DataTable table = GetSettingsTable();

            if (table == null)
            {
                return;
            }

            DataRow row = table.Rows.Find(key);

            if (row != null)
            {
                // The sheet is marked changed only when a row was actually removed. Clearing a
                // missing key is a no-op.
                CoreShared.DeleteTableRow(table, row);
                SetSettingsChanged();
            }
        }

        internal bool IsMultiProcessingEnabled()
        {
            DataSheet data = DataFeeds.GetDataSheet("core_Multiprocessing");

            if (data == null)
            {
                return false;
            }

            return IsMultiProcessingEnabled(data.GetDataRow());
        }

        private static bool IsMultiProcessingEnabled(DataRow row)
        {
            // A missing row means disabled, not an error.
            return row != null && CoreShared.GetDataBool(row, "EnableMultiprocessing");
        }

        internal void SetMultiProcessingEnabled(bool enabled)
        {
            DataSheet data = DataFeeds.GetDataSheet("core_Multiprocessing");

            if (data == null)
            {
                return;
            }

            data.SetSingleRowData("EnableMultiprocessing", enabled);
            // Listeners are notified only when the sheet exists and the value was written.
            RaiseMPOptionsChanged();
        }

        internal int GetConfiguredParallelJobs()
        {
            DataSheet data = DataFeeds.GetDataSheet("core_Multiprocessing");

            if (data == null)
            {
                return Session.MaxParallelJobsDefault;
            }

            DataRow row = data.GetDataRow();

            // A missing sheet, row or null MaximumJobs falls back to the session default.
            if (row != null && row["MaximumJobs"] != DBNull.Value)
            {
                return Convert.ToInt32(row["MaximumJobs"], CultureInfo.InvariantCulture);
            }

            return Session.MaxParallelJobsDefault;
        }

        internal void SetConfiguredParallelJobs(int value)
        {
            DataSheet data = DataFeeds.GetDataSheet("core_Multiprocessing");

            if (data == null)
            {
                return;
            }

            data.SetSingleRowData("MaximumJobs", value);
            RaiseMPOptionsChanged();
        }

        /// <summary>
        /// The result is always at least one job slot when disabled. Otherwise it is the smaller of
        /// the configured and licensed limits. For example, 8 configured with 4 licensed gives 4.
        /// </summary>
        internal int GetMaxParallelJobs()
        {
            // Check if MultiProcessing is enabled and if not return 1.
            DataSheet data = DataFeeds.GetDataSheet("core_Multiprocessing");

            if (data == null)
            {
                return 1;
            }

            DataRow row = data.GetDataRow();
            bool enabled = IsMultiProcessingEnabled(row);

            if (!enabled)
            {
                return 1;
            }

            //MultiProcessing was enabled. Get configured and authorized values

            int configuredValue = GetConfiguredParallelJobs();
            int authorizedValue = AuthState.GetLicenseMaxAuthorizedParallelJobs();

            return Math.Min(configuredValue, authorizedValue);
        }

        internal int GetConfiguredMaxSpatialMultiprocessingThreads()
        {
            DataSheet data = DataFeeds.GetDataSheet("core_SpatialMultiprocessingOption");

            if (data == null)
            {
                // Two merge threads is the default when the sheet, row or value is missing.
                return 2;
            }

            DataRow row = data.GetDataRow();

            if (row != null && row["MaxThreadsForMerge"] != DBNull.Value)
            {
                return Convert.ToInt32(row["MaxThreadsForMerge"], CultureInfo.InvariantCulture);
            }

            return 2;
        }

        internal bool IsMultiScenarioEnabled()
        {
            DataSheet data = DataFeeds.GetDataSheet("core_Multiprocessing");

            if (data == null)
            {
                return false;
            }

            DataRow row = data.GetDataRow();
            return row != null && CoreShared.GetDataBool(row, "EnableMultiScenario"); 
        }

        /// <summary>
        /// When there is no core_Option sheet at all, this returns true. When the sheet exists but
        /// has no row, it returns false. The same split between a missing sheet and a missing row
        /// applies to the option readers below.
        /// </summary>
        internal bool AutoDeleteRunData()
        {
            DataSheet data = DataFeeds.GetDataSheet("core_Option");

            if (data == null)
            {
                return true;
            }

            DataRow row = data.GetDataRow();

            return row != null && CoreShared.GetDataBool(row, "AutoDeleteTempFiles");
        }

        internal bool AppendDateTime()
        {
            DataSheet data = DataFeeds.GetDataSheet("core_Option");

            if (data == null)
            {
                return true;
            }

            DataRow row = data.GetDataRow();

            return row != null && CoreShared.GetDataBool(row, "AppendDateTime");
        }

        internal bool ExcludeExternalFilesForResultScenario()
        {
            DataSheet data = DataFeeds.GetDataSheet("core_Option");

            if (data == null)
            {
                return true;
            }

            DataRow row = data.GetDataRow();

            return row != null && CoreShared.GetDataBool(row, "ResultScenarioExcludeExternalFiles");
        }

        internal bool UseDocker()
        {
            DataSheet data = DataFeeds.GetDataSheet("core_Option");

            if (data == null)
            {
                return true;
            }

            DataRow row = data.GetDataRow();

            return row != null && CoreShared.GetDataBool(row, "UseDocker");
        }

        internal string GetDockerFileName()
        {
            DataSheet data = DataFeeds.GetDataSheet("core_Option");

            if (data == null)
            {
                return null;
            }

            DataRow row = data.GetDataRow();

            if (row == null)
            {
                return null;
            }

            // The Docker file is resolved relative to the core_Option sheet's own data folder. A
            // path is returned only when that file exists, and null otherwise.
            string dockerFileName = CoreShared.GetDataStr(row, "DockerFileName");
            string folderName = GetFolderNameInternal(LibraryFolderType.Data, data, false, false);
            string dockerFilePath = Path.Combine(folderName, dockerFileName);

            if (!File.Exists(dockerFilePath))
            {
                return null;
            }

            return dockerFilePath;
        }

        /// <summary>
        /// Unlike the other core_Option flags, a missing sheet means conda is off.
        /// </summary>
        internal bool UseConda()
        {
            DataSheet data = DataFeeds.GetDataSheet("core_Option");

            if (data == null)
            {
                return false;
            }

            DataRow row = data.GetDataRow();

            return row != null && CoreShared.GetDataBool(row, "UseConda");
        }

        /// <summary>
        /// Conda can be used only if it is enabled, installed, and every transformer of every
        /// package has its environment. A single missing environment disables conda for the whole
        /// library.
        /// </summary>
        internal bool CanUseCondaAtRuntime()
        {
            if (!UseConda())
            {
                return false;
            }

            if (!CoreShared.IsCondaInstalled(null))
            {
                return false;
            }

            foreach (var package in Packages)
            {
                foreach (var tfm in package.TransformerMetaData)
                {
                    if (CoreShared.IsCondaEnvironmentMissing(tfm))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Same test as above, but limited to the environment of one transformer.
        /// </summary>
        internal bool CanUseCondaAtRuntime(TransformerMetaData tfm)
        {
            if (!UseConda())
            {
                return false;
            }

            if (!CoreShared.IsCondaInstalled(null))
            {
                return false;
            }

            if (CoreShared.IsCondaEnvironmentMissing(tfm))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A missing sheet, row or null value gives 200 rows.
        /// </summary>
        internal int GetRowLimit()
        {
            // Default. Used in the event the user has no 'core_Option' records.

            const int RowLimitDefault = 200;

            DataSheet data = DataFeeds.GetDataSheet("core_Option");

            if (data == null)
            {
                return RowLimitDefault;
            }

            DataRow row = data.GetDataRow();

            if (row != null && row["ScenarioRowLimit"] != DBNull.Value)
            {
                return Convert.ToInt32(row["ScenarioRowLimit"], CultureInfo.InvariantCulture);
            }

            return RowLimitDefault;
        }

        internal bool IsDataFileBackup()
        {
            DataSheet data = DataFeeds.GetDataSheet("core_Backup");

            if (data == null)
            {
                return true;
            }

            DataRow row = data.GetDataRow();

            // Without a backup sheet, data files are included by default. With a sheet but no row,
            // they are excluded.
            return (row != null && CoreShared.GetDataBool(row, "IncludeData"));
        }

        internal string GetBaseDataTransferDirectoryName()
        {
            string folder = GetFolderName(LibraryFolderType.Temporary);
            const string subFolder = "DataTransfer";

            return Path.Combine(folder, subFolder);
        }

        internal string GetDataTransferDirectoryName(Scenario resultScenario)
        {
            string baseFolder = GetBaseDataTransferDirectoryName();
            // For example, scenario 7 maps to "<temp>\DataTransfer\Scenario-7".
            string subFolder = string.Format("Scenario-{0}", resultScenario.Id);

            return Path.Combine(baseFolder, subFolder);
        }

        internal string GetBaseMPDirectoryName()
        {
            string folder = GetFolderName(LibraryFolderType.Temporary);
            const string subFolder = "MultiProc";

            return Path.Combine(folder, subFolder);
        }

        internal string GetMPDirectoryName(Scenario resultScenario)
        {
            string baseFolder = GetBaseMPDirectoryName();
            // For example, scenario 7 maps to "<temp>\MultiProc\Scenario-7".
            string subFolder = string.Format("Scenario-{0}", resultScenario.Id);

            return Path.Combine(baseFolder, subFolder);
        }

        internal string GetFolderNameInternal(LibraryFolderType folderType, bool forceRelative)
        {
            DataSheet data = DataFeeds.GetDataSheet("core_SysFolder");

            DataRow row = null;

            if (data != null)
            {
                row = data.GetDataRow();
            }

            string extension = null;
            string field = null;

            if (folderType == LibraryFolderType.Data)
            {
                field = "DataFolderName";
                extension = ".data";
            }
            else if (folderType == LibraryFolderType.Temporary)
            {
                field = "TempFolderName";
                extension = ".temp";
            }
            else if (folderType == LibraryFolderType.Backup)
            {
                field = "BackupFolderName";
                extension = ".backup";
            }
            else if (folderType == LibraryFolderType.Publish)
            {
                field = "PublishFolderName";
                extension = ".publish";
            }
            else if (folderType == LibraryFolderType.ExtData)
            {
                field = "ExternalDataFolderName";
                extension = ".extdata";
            }  

            string folderName;

            // A non-blank path stored in core_SysFolder takes precedence. With forceRelative, or
            // when the value is missing or blank, the path becomes the connection string plus a
            // suffix. For example, a library whose connection string is "x.ssim" gets
            // "x.ssim.data" for data.
            if (!forceRelative && row != null && row[field] != DBNull.Value && !String.IsNullOrWhiteSpace(Convert.ToString(row[field], CultureInfo.InvariantCulture)))
            {
                folderName = Convert.ToString(row[field], CultureInfo.InvariantCulture);
            }
            else
            {
                folderName = Connection.ConnectionString + extension;
            }

            return folderName;
        }

        internal string GetFolderNameInternal(LibraryFolderType folderType, Project project, bool create, bool forceRelative)
        {
            string path1 = GetFolderNameInternal(folderType, forceRelative);
            string path2 = string.Format(CultureInfo.InvariantCulture, "Project-{0}", project.Id);
            string folderName = Path.Combine(path1, path2);
             
            // The folder is created only when create is true. Otherwise the path is just computed.
            CoreShared.CreateDirectoryIfRequired(folderName, create);

            return folderName;
        }

        internal string GetFolderNameInternal(LibraryFolderType folderType, Scenario scenario, bool create, bool forceRelative)
        {
            string path1 = GetFolderNameInternal(folderType, forceRelative);
            string path2 = string.Format(CultureInfo.InvariantCulture, "Scenario-{0}", scenario.Id);
            string folderName = Path.Combine(path1, path2);

            CoreShared.CreateDirectoryIfRequired(folderName, create);

            return folderName;
        }

        internal string GetFolderNameInternal(LibraryFolderType folderType, DataSheet dataSheet, bool create, bool forceRelative)
        {
            string path1 = null;

            // A sheet's folder is nested under the folder of its scope: library, then
            // "Project-<id>", then "Scenario-<id>". Any scope other than library or project is
            // treated as scenario.
            if (dataSheet.DataScope == DataScope.Library)
            {
                path1 = GetFolderNameInternal(folderType, forceRelative);
            }
            else if (dataSheet.DataScope == DataScope.Project)
            {
                // The parent folders are not created here. Only the sheet's own folder honours
                // create, which is expected to create any missing parents.
                path1 = GetFolderNameInternal(folderType, dataSheet.Project, false, forceRelative);
            }
            else
            {
                path1 = GetFolderNameInternal(folderType, dataSheet.Scenario, false, forceRelative);
            }

            string folderName = Path.Combine(path1, dataSheet.Name);

            CoreShared.CreateDirectoryIfRequired(folderName, create);

            return folderName;
        }

        internal static string GetLegacyInputFolderName(string fileName, DataStore store)
        {
            if (store.TableExists("core_SysFolder"))
            {
                DataTable dataTable = store.CreateDataTable("core_SysFolder");

                if (dataTable.Rows.Count == 1 && dataTable.Columns["InputFolderName"] != null)
                {
                    DataRow row = dataTable.Rows[0];

                    if (row["InputFolderName"] != DBNull.Value)
                    {
                        string folderName = Convert.ToString(row["InputFolderName"], CultureInfo.InvariantCulture);

                        if (Directory.Exists(folderName))
                        {
                            return folderName;
                        }
                    }
                }
            }

            return fileName + ".input";
        }

        internal static string GetLegacyOutputFolderName(string fileName, DataStore store)
        {
            if (store.TableExists("core_SysFolder"))
            {
                DataTable dataTable = store.CreateDataTable("core_SysFolder");

                if (dataTable.Rows.Count == 1 && dataTable.Columns["OutputFolderName"] != null)
                {
                    DataRow row = dataTable.Rows[0];

                    if (row["OutputFolderName"] != DBNull.Value)
                    {
                        string folderName = Convert.ToString(row["OutputFolderName"], CultureInfo.InvariantCulture);

                        if (Directory.Exists(folderName))
                        {
                            return folderName;
                        }
                    }
                }
            }

            return fileName + ".output";
        }

        internal void SetSimpleMode(bool isSimpleMode)
        {
            // Mode is stored as a library setting

            if (GetSettingsTable() == null)
            {
                return;
            }

            if (isSimpleMode)
            {
                IsSimpleMode = true;
                SetSettingValue("PelbeRex_LibrarySimpleMode", Boolean.TrueString);
            }
            else
            {
                IsSimpleMode = false;
                // The setting is removed rather than written as false, because InitSimpleMode
                // treats any stored value, even "False", as simple mode.
                ClearSettingValue("PelbeRex_LibrarySimpleMode");
            }
        }

        internal void InitSimpleMode()
        {
            // Called when library connection is opened. We read the setting value,
            // if it is there the library is in simple mode.

            string setting = GetSettingValue("PelbeRex_LibrarySimpleMode");
            IsSimpleMode = (setting != null);
        }

        internal void InitIsPartialLibrary()
        {
            // Only the exact value "Yes" marks the library as partial. A missing setting, or any
            // other text, means not partial.
            IsPartialLibrary = GetSettingValue("PelbeRex_IsPartialLibrary") == "Yes";
        }

        internal DataTable GetSettingsTable()
        {
            DataSheet data = GetDataSheet("core_Setting");

            if (data == null)
            {
                return null;
            }

            DataTable table = data.GetData();

            // The primary key is set only once. Rows.Find in the setting methods requires it.
            if (table.PrimaryKey.Length == 0)
            {
                table.PrimaryKey = new DataColumn[] { table.Columns["Key"] };
            }

            return table;
        }

        internal void SetSettingsChanged()
        {
            // This is a bit hard-wired, 'library changed' changes are only added if
            // there are no prior changes on the setting datasheet.
            // If setting data sheet doesn't exist do nothing.

            DataSheet dataSheet = GetDataSheet("core_Setting");

            if (dataSheet == null)
            {
                return;
            }

            // The first settings change adds one change record. Later changes add nothing more,
            // because a single record is enough to flag the sheet for saving.
            if (dataSheet.Changes.Count == 0)
            {
                dataSheet.Changes.Add(new ChangeRecord(this, "Settings Changed"));
            }
        }

        internal static LibraryInfo GetLibraryInfo(string fileName)
        {
            // The store is disposed when the method returns, so the info must not hold on to it.
            using (DataStore store = Session.CreateDataStore(fileName))
            {
                return GetLibraryInfo(store);
            }
        }

        internal static LibraryInfo GetLibraryInfo(DataStore store)
        {
            LibraryInfo info = new LibraryInfo();

            try
            {
                // A database with no objects at all is reported as invalid without throwing.
                if (Convert.ToInt32(store.ExecuteScalar("SELECT count(*) FROM sqlite_master")) == 0)
                {
                    // Empty sqlite database, not necessarily an error, so we set IsValid to 
                    // false so the caller can check, but we do not throw an exception.

                    info.IsValid = false;
                    return info;
                }

                // The format is identified by marker tables, checked newest first. When neither
                // core_PelbeRex nor core_BasePackage exists, the file is treated as a 1.x
                // library.
                if (store.TableExists("core_PelbeRex"))
                {
                    // Pelberex 3.x library

                    var versionInfo = GetCorePackageVersion(store);
                    info.MajorVersion = versionInfo.Major;
                    info.MinorVersion = versionInfo.Minor;
                }
                else if (store.TableExists("core_BasePackage"))
                {
                    // Pelberex 2.x library

                    info.MajorVersion = 2;

                    if (HasLegacy2xSchemaTable(store, "core"))
                    {
                        info.LegacySchemaVersion = GetLegacy2xSchemaVersion(store, "core");
                        info.HasValidLegacySchemaVersion = true;
                    }
                }
                else
                {
                    // Pelberex 1.x library.

                    info.MajorVersion = 1;
                }

                info.IsValid = true;
            }
            catch (Exception)
            {
                info.IsValid = false;
            }

            return info;
        }

        internal static Version GetCorePackageVersion(DataStore store)
        {
            foreach (PackageReference reference in GetPackageReferences(store))
            {
                if (reference.Name == "core")
                {
                    return PelbeRex.Process.VersionUtils.GetAbbreviatedVersionFromString(reference.Version);
                }
            }

            // A library with no "core" reference reports version 0.0.0.
            return new Version(0, 0, 0);
        }

        internal static string GetLegacy2xSchemaTableName(string packageName)
        {
            return packageName + "_Schema";
        }

        internal static bool HasLegacy2xSchemaTable(DataStore store, string packageName)
        {
            string tableName = GetLegacy2xSchemaTableName(packageName);
            return store.TableExists(tableName);
        }

        internal static int GetLegacy2xSchemaVersion(DataStore store, string packageName)
        {
            string tableName = GetLegacy2xSchemaTableName(packageName);
            DataTable table = store.CreateDataTable(tableName);

            if (table.Columns.Contains("SchemaVersion"))
            {
                // Only the first row of the schema table is read.
                return Convert.ToInt32(table.Rows[0]["SchemaVersion"]);
            }

            // The package has a schema but no schema version.

            const int schemaVersion200alpha11 = 100;
            return schemaVersion200alpha11;
        }

        internal static double GetLegacy2xSchemaVersionAdjusted(DataStore store, string packageName)
        {
            int schemaVersion = GetLegacy2xSchemaVersion(store, packageName);
            // The integer is turned into a fraction so it can be compared as a decimal. For
            // example, 100 becomes 0.100, and 12 becomes 0.12.
            string schemaVersionAdjusted = string.Format("0.{0}", schemaVersion);
            return Convert.ToDouble(schemaVersionAdjusted, CultureInfo.InvariantCulture);
        }

        internal static void InsertPackageTableRecordFor2xUpdate(DataStore store, string name, string displayName, string packageVersion)
        {
            // Only fixed table and column names are formatted into the SQL. All values are passed
            // as parameters.
            string sql = string.Format("INSERT INTO {0}" +
                "({1},{2},{3},{4},{5}) VALUES(@p1,@p2,@p3,@p4,@p5)",
                "core_Package",
                "Name",
                "DisplayName",
                "Description",
                "Version",
                "SchemaVersion");

            using (DbCommand command = store.CreateCommand())
            {
                command.Connection = store.DatabaseConnection;
                command.CommandType = CommandType.Text;
                command.CommandText = sql;

                AddParameter("@p1", name, command);
                AddParameter("@p2", displayName, command);
                // The display name is also used as the description. The schema version is stored
                // as 0.0.
                AddParameter("@p3", displayName, command);
                AddParameter("@p4", packageVersion, command);
                AddParameter("@p5", 0.0, command);

                command.ExecuteNonQuery();
            }

            void AddParameter(string paramName, object paramValue, DbCommand command)
            {
                DbParameter p = store.CreateParameter();
                p.ParameterName = paramName;
                p.Value = paramValue;
                command.Parameters.Add(p);
            }
        }

        internal static void CreatePackageTableFrom2xLegacyTables(DataStore store)
        {
            // Create the package table, then insert a record for the system package.

            CreatePackageTable(store);
            // The system package row is written first, followed by a row for each 2.x base package
            // and add-on.
            PackageManager packageManager = new PackageManager();
            Package systemPackage = packageManager.GetSystemPackage();
            InsertPackageTableRecordFor2xUpdate(store, systemPackage.Name, systemPackage.Description, systemPackage.Version);

            // From the Pelberex 2.x BasePackage table, insert a record for each installed DataProvider
            // (they do not have a version).

            DataTable dataTable = store.CreateDataTable("core_BasePackage");

            foreach (DataRow row in dataTable.Rows)
            {
                string name = Convert.ToString(row["Name"]);
                string displayName = Convert.ToString(row["DisplayName"]);

                // 2.x packages store no version, so "0.0.0" is recorded for each one.
                InsertPackageTableRecordFor2xUpdate(store, name, displayName, "0.0.0");
            }

            // From the Pelberex 2.x AddOnPackage table, insert a record for each
            // installed AddOn. Exclude the stsimsf add-on.

            dataTable = store.CreateDataTable("core_AddOnPackage");

            foreach (DataRow row in dataTable.Rows)
            {
                string name = Convert.ToString(row["Name"]);
                string displayName = Convert.ToString(row["DisplayName"]);

                // The stsimsf add-on is left out of the package table.
                if (name == "stsimsf")
                {
                    continue;
                }

                InsertPackageTableRecordFor2xUpdate(store, name, displayName, "0.0.0");
            }

            // Create the OrphanedPackage table.

            CreateOrphanedPackageTable(store);
        }

        internal static bool IsUpdateRequired(string fileName)
        {
            using (DataStore store = Session.CreateDataStore(fileName))
            {
                return IsUpdateRequired(store);
            }
        }

        internal static bool IsUpdateRequired(DataStore store)
        {
            // An update is needed whenever at least one package reference needs an update.
            return (GetPackageReferencesRequiringUpdates(store).Count > 0);
        }
    }
}
