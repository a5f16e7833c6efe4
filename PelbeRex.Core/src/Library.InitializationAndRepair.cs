using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace PelbeRex.Core
{
    /// <summary>
    /// The members the other parts of the Library call: the backing fields of its events and
    /// properties, the steps of creating, opening and saving, and the registration of packages.
    /// </summary>
    public sealed partial class Library : IDisposable
    {
        #region Backing Fields

        // The change messages of added transformers, stage names and stage values.
        private static readonly string EsxfBu0FPo = "EsxfBu0FPo";
        private static readonly string UpcfIXHXru = "UpcfIXHXru";
        private static readonly string aM2f6AblrL = "aM2f6AblrL";

        private EventHandler<LibraryEventArgs> m_Saving;
        private EventHandler<LibraryEventArgs> m_Saved;
        private EventHandler<FolderEventArgs> m_FolderCreated;
        private EventHandler<FolderEventArgs> m_DeletingFolder;
        private EventHandler<FolderEventArgs> m_FolderDeleted;
        private EventHandler<ProjectEventArgs> m_ProjectCreated;
        private EventHandler<ProjectEventArgs> m_DeletingProject;
        private EventHandler<ProjectEventArgs> m_ProjectDeleted;
        private EventHandler<ScenarioEventArgs> m_ScenarioCreated;
        private EventHandler<ScenarioEventArgs> m_DeletingScenario;
        private EventHandler<ScenarioEventArgs> m_ScenarioDeleted;
        private EventHandler<LibraryEventArgs> m_MultiprocessingOptionsChanged;
        private EventHandler<PropertyChangeEventArgs> m_PropertyChanged;
        private EventHandler<EventArgs> m_RowLimitSettingChanged;
        private EventHandler<EventArgs> m_DataLocalizedChanged;
        private EventHandler<PublishDataSheetEventArgs> m_PublishDataSheetsChanged;
        private EventHandler<DataSheetEventArgs> m_PipelineDataChanged;
        private EventHandler<EventArgs> m_EnableCondaChanged;
        private EventHandler<EventArgs> m_PackageAdded;
        private EventHandler<EventArgs> m_PackageRemoved;
        private EventHandler<ProjectEventArgs> m_ActiveProjectSet;
        private EventHandler<LibraryEventArgs> m_LibraryCompacted;

        private bool m_IsSimpleMode;
        private bool m_IsPartialLibrary;
        private double m_CoreSchemaVersion;
        private string m_Guid;

        #endregion

        #region Create and Register Packages

        /// <summary>
        /// Finds the packages whose data sheet tables are not in the store yet, writes an update log
        /// record for each of them and returns their names: the set of packages to initialize.
        /// </summary>
        /// <param name="store">The open <see cref="DataStore"/>.</param>
        private HashSet<string> ApplyInitializationSet(DataStore store)
        {
            HashSet<string> packageNames = new HashSet<string>();
            HashSet<string> tableNames = store.GetTables();

            foreach (Package package in this.Packages)
            {
                if (package.GeneralStatusFailedOrMissing())
                {
                    continue;
                }

                bool isNew = false;

                foreach (DataFeedMetaData dataFeedMetaData in package.DataFeedMetaData)
                {
                    foreach (DataSheetMetaData dataSheetMetaData in dataFeedMetaData.DataSheetMetaData)
                    {
                        if (!tableNames.Contains(dataSheetMetaData.Name))
                        {
                            isNew = true;
                        }
                    }
                }

                if (isNew)
                {
                    // The core package records the library's core schema version, as in its
                    // core_Package row.
                    double schemaVersion = (package.Name == "core") ? this.CoreSchemaVersion : package.SchemaVersion;

                    UpdateProvider.InsertRecordIntoUpdateLog(store, package.Name, package.Version, schemaVersion, "Initialized");
                    packageNames.Add(package.Name);
                }
            }

            return packageNames;
        }

        /// <summary>
        /// Adds the default records of every data sheet of the named packages, in the library, its
        /// projects and its scenarios.
        /// </summary>
        /// <param name="packageNames">The names returned by ApplyInitializationSet.</param>
        /// <param name="store">The open <see cref="DataStore"/>.</param>
        private void InitializeNewPackages(HashSet<string> packageNames, DataStore store)
        {
            HashSet<string> dataSheetNames = new HashSet<string>();

            foreach (Package package in this.Packages)
            {
                if (packageNames.Contains(package.Name))
                {
                    foreach (DataFeedMetaData dataFeedMetaData in package.DataFeedMetaData)
                    {
                        foreach (DataSheetMetaData dataSheetMetaData in dataFeedMetaData.DataSheetMetaData)
                        {
                            dataSheetNames.Add(dataSheetMetaData.Name);
                        }
                    }
                }
            }

            this.AddDefaultRecordsToChangedDataSheets(dataSheetNames, store);
        }

        /// <summary>
        /// Creates the tables of the packages' data sheets that are not in the store yet, and the
        /// indexes of the packages that got new tables.
        /// </summary>
        /// <param name="store">The open <see cref="DataStore"/>.</param>
        private void CreateDataSheetTables(DataStore store)
        {
            HashSet<string> createdTableNames = this.VerifySchema(store);

            foreach (Package package in this.Packages)
            {
                bool hasNewTable = false;

                foreach (DataFeedMetaData dataFeedMetaData in package.DataFeedMetaData)
                {
                    foreach (DataSheetMetaData dataSheetMetaData in dataFeedMetaData.DataSheetMetaData)
                    {
                        if (createdTableNames.Contains(dataSheetMetaData.Name))
                        {
                            hasNewTable = true;
                        }
                    }
                }

                if (hasNewTable)
                {
                    CreateNewPackageIndexes(package, store);
                }
            }
        }

        /// <summary>
        /// Creates the library's own data feeds, fills their tables with their default records and
        /// lets the new feeds set up their monitors.
        /// </summary>
        /// <param name="store">The open <see cref="DataStore"/>.</param>
        private void CreateCoreTables(DataStore store)
        {
            this.InitDataFeeds(store);
            this.AddDefaultRecords(store);
            this.RefreshDataFeeds(store);
        }

        /// <summary>
        /// Brings the store and the data feeds in line with the packages collection: creates the
        /// tables of added packages and adds or removes the data feeds of the library, its projects
        /// and its scenarios.
        /// </summary>
        /// <param name="store">The open <see cref="DataStore"/>.</param>
        private void RegisterPackages(DataStore store)
        {
            this.CreateDataSheetTables(store);
            this.InitDataFeeds(store);
        }

        /// <summary>
        /// Records a warning on each scenario whose ignore dependencies list names a data feed it no
        /// longer has, as after a package change.
        /// </summary>
        /// <param name="store">The open <see cref="DataStore"/>.</param>
        private void CreateIgnoreDependenciesLog(DataStore store)
        {
            foreach (Scenario scenario in this.Scenarios)
            {
                if (!scenario.IsDeleted && !scenario.IsResult)
                {
                    CreateIgnoreDependenciesLog(scenario);
                }
            }
        }

        /// <summary>
        /// Creates the table that lists the packages of an upgraded library that are not installed.
        /// </summary>
        /// <param name="store">The open <see cref="DataStore"/>.</param>
        private static void CreateOrphanedPackageTable(DataStore store)
        {
            DataSheetColumnMetaDataCollection dc = new DataSheetColumnMetaDataCollection();
            dc.Add(CoreShared.CreateTextColumnMetaData("Name"));
            dc.Add(CoreShared.CreateTextColumnMetaData("DisplayName"));
            dc.Add(CoreShared.CreateTextColumnMetaData("Description"));
            dc.Add(CoreShared.CreateTextColumnMetaData("Version"));
            store.CreateSchema("core_OrphanedPackage", dc);
        }

        /// <summary>
        /// Gives each package a display name of its own: a blank name becomes the package name, and
        /// a name already taken by a package earlier in the collection gets the package name added.
        /// </summary>
        private void RestorePackageFriendlyNamesByLoadOrder()
        {
            HashSet<string> displayNames = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);

            foreach (Package package in this.Packages)
            {
                if (string.IsNullOrWhiteSpace(package.DisplayName))
                {
                    package.DisplayName = package.Name;
                }

                if (displayNames.Contains(package.DisplayName))
                {
                    package.DisplayName = string.Format("{0} ({1})", package.DisplayName, package.Name);
                }

                displayNames.Add(package.DisplayName);
            }
        }

        #endregion

        #region Open

        /// <summary>
        /// Makes the first project the active one when no project is marked active.
        /// </summary>
        /// <param name="store">The open <see cref="DataStore"/>.</param>
        private void SetDefaultProjects(DataStore store)
        {
            if (this.ActiveProject == null || this.ActiveProject.IsDeleted)
            {
                this.ActiveProject = this.GetFirstProject();
            }
        }

        /// <summary>
        /// Places each scenario that no folder or project lists (it has no structure record) under
        /// its own project, so that it is shown and saved with it.
        /// </summary>
        /// <param name="store">The open <see cref="DataStore"/>.</param>
        private void LoadAuditToScenarioRecords(DataStore store)
        {
            HashSet<int> placed = new HashSet<int>();

            foreach (Folder folder in this.Folders)
            {
                foreach (Scenario scenario in folder.Scenarios)
                {
                    placed.Add(scenario.Id);
                }
            }

            foreach (Project project in this.Projects)
            {
                foreach (Scenario scenario in project.Scenarios)
                {
                    placed.Add(scenario.Id);
                }
            }

            foreach (Scenario scenario in this.Scenarios)
            {
                if (!scenario.IsResult && !placed.Contains(scenario.Id))
                {
                    scenario.Project.Scenarios.SuspendEvents = true;
                    scenario.Project.Scenarios.Add(scenario);
                    scenario.Project.Scenarios.SuspendEvents = false;
                }
            }
        }

        /// <summary>
        /// Finds and deletes the records that refer to a project, scenario or folder that is not in
        /// the library (the loaders would throw on them), and returns their ids.
        /// </summary>
        /// <param name="store">The open <see cref="DataStore"/>.</param>
        private HashSet<string> GetBrokenIds(DataStore store)
        {
            HashSet<string> brokenIds = new HashSet<string>();

            RemoveBrokenRecords(store, brokenIds, "core_Scenario", "ScenarioId",
                "ProjectId NOT IN (SELECT ProjectId FROM core_Project)");

            RemoveBrokenRecords(store, brokenIds, "core_ScenarioDependency", "ScenarioId",
                "ScenarioId NOT IN (SELECT ScenarioId FROM core_Scenario) OR DependencyId NOT IN (SELECT ScenarioId FROM core_Scenario)");

            RemoveBrokenRecords(store, brokenIds, "core_ScenarioResult", "ScenarioId",
                "ScenarioId NOT IN (SELECT ScenarioId FROM core_Scenario) OR ResultId NOT IN (SELECT ScenarioId FROM core_Scenario)");

            RemoveBrokenRecords(store, brokenIds, "core_Structure", "ChildObjectId",
                "(ChildObjectType = @folder AND ChildObjectId NOT IN (SELECT FolderId FROM core_Folder)) OR " +
                "(ChildObjectType = @project AND ChildObjectId NOT IN (SELECT ProjectId FROM core_Project)) OR " +
                "(ChildObjectType = @scenario AND ChildObjectId NOT IN (SELECT ScenarioId FROM core_Scenario))");

            return brokenIds;
        }

        /// <summary>
        /// Collects the ids of the records of a table that meet the condition, then deletes them.
        /// </summary>
        private static void RemoveBrokenRecords(DataStore store, HashSet<string> brokenIds, string tableName, string idColumnName, string condition)
        {
            bool found = false;

            using (DbCommand command = CreateBrokenRecordsCommand(store, string.Format("SELECT {0} FROM {1} WHERE {2}", idColumnName, tableName, condition)))
            {
                using (DbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        brokenIds.Add(string.Format("{0}:{1}", tableName, reader.GetValue(0)));
                        found = true;
                    }
                }
            }

            if (found)
            {
                using (DbCommand command = CreateBrokenRecordsCommand(store, string.Format("DELETE FROM {0} WHERE {1}", tableName, condition)))
                {
                    command.ExecuteNonQuery();
                }
            }
        }

        private static DbCommand CreateBrokenRecordsCommand(DataStore store, string sql)
        {
            DbCommand command = store.CreateCommand();
            command.Connection = store.DatabaseConnection;
            command.CommandType = CommandType.Text;
            command.CommandText = sql;

            if (sql.Contains("@folder"))
            {
                AddBrokenRecordsParameter(store, command, "@folder", (int)LibraryObjectType.Folder);
                AddBrokenRecordsParameter(store, command, "@project", (int)LibraryObjectType.Project);
                AddBrokenRecordsParameter(store, command, "@scenario", (int)LibraryObjectType.Scenario);
            }

            return command;
        }

        private static void AddBrokenRecordsParameter(DataStore store, DbCommand command, string name, object value)
        {
            DbParameter p = store.CreateParameter();
            p.ParameterName = name;
            p.Value = value;
            command.Parameters.Add(p);
        }

        /// <summary>
        /// After broken records were deleted, deletes the data of the scenarios that went with them
        /// and marks the library changed so that it is saved again from what was loaded.
        /// </summary>
        /// <param name="brokenIds">The ids returned by GetBrokenIds.</param>
        /// <param name="store">The open <see cref="DataStore"/>.</param>
        private void RepairBrokenIds(HashSet<string> brokenIds, DataStore store)
        {
            if (brokenIds.Count == 0)
            {
                return;
            }

            Library.DeleteOrphanedScenarioData(store, this);
            this.Changes.Add(new ChangeRecord(this, "Repaired broken ids"));
        }

        #endregion

        #region Save and Revert

        /// <summary>
        /// Updates the last modified times of the objects with changes before they are written.
        /// </summary>
        private void PrepareForSave()
        {
            this.RefreshLastModified();
        }

        /// <summary>
        /// Takes deleted children out of the folders and projects, so that the structure table is
        /// written for the remaining children only.
        /// </summary>
        private void SaveStructureFolders()
        {
            foreach (Folder folder in this.Folders)
            {
                RemoveDeletedChildren(folder.Folders);
                RemoveDeletedChildren(folder.Projects);
                RemoveDeletedChildren(folder.Scenarios);
            }

            foreach (Project project in this.Projects)
            {
                RemoveDeletedChildren(project.Folders);
                RemoveDeletedChildren(project.Scenarios);
            }
        }

        /// <summary>
        /// Once the records are written, the projects and scenarios deleted before this save leave
        /// the library: their data folders are deleted and they are taken out of its collections.
        /// </summary>
        private void SaveAudit()
        {
            foreach (Project project in this.Projects)
            {
                if (project.IsDeleted)
                {
                    this.DeleteProjectData(project);
                }
            }

            foreach (Scenario scenario in this.Scenarios)
            {
                if (scenario.IsDeleted)
                {
                    this.DeleteScenarioData(scenario);
                }
            }

            this.RemoveDeletedObjects();
        }

        private void RemoveDeletedResultScenarios()
        {
            foreach (Project project in this.Projects)
            {
                for (int i = project.Results.Count - 1; i >= 0; i--)
                {
                    if (project.Results[i].IsDeleted)
                    {
                        project.Results.SuspendEvents = true;
                        project.Results.RemoveAt(i);
                        project.Results.SuspendEvents = false;
                    }
                }
            }
        }

        private static void DisposeScenarios(Project project)
        {
            foreach (Scenario scenario in project.Scenarios)
            {
                scenario.Dispose();
            }
        }

        private static void DisposeDependencies(Scenario scenario)
        {
            scenario.Dependencies.SuspendEvents = true;
            scenario.Dependencies.Clear();
            scenario.Dependencies.SuspendEvents = false;
        }

        /// <summary>
        /// Clears the queued and running flags of every scenario.
        /// </summary>
        private void ClearRunStatus()
        {
            foreach (Scenario scenario in this.Scenarios)
            {
                scenario.IsQueued = false;
                scenario.IsRunning = false;
            }
        }

        /// <summary>
        /// Reverts the pending changes of the library's data sheets, projects and scenarios.
        /// </summary>
        private void ChildCollectionRevert()
        {
            this.RevertDataSheets();
            this.RevertProjects();
            this.RevertScenarios();
        }

        #endregion

        #region Copy

        /// <summary>
        /// Gets the project that receives a copy. When overwriteExistingWhenNameMatches is false, a
        /// project with the name is reused, or one is created and added to the library. When it is
        /// true, a new project is always created and the caller adds it to the library.
        /// </summary>
        private Project HandleProjectCopy(string name, string owner, string description, bool readOnly, bool overwriteExistingWhenNameMatches, DataStore store)
        {
            if (!overwriteExistingWhenNameMatches)
            {
                foreach (Project existing in this.Projects)
                {
                    if (!existing.IsDeleted && existing.Name == name)
                    {
                        return existing;
                    }
                }
            }

            Project project = this.NewProjectInternal(name, owner, description, readOnly, true, store);
            this.UpdateTransformerTables(project, store);

            if (!overwriteExistingWhenNameMatches)
            {
                this.Projects.Add(project);
            }

            return project;
        }

        #endregion
    }
}
