/*
 * Manages a library's contents and packages: it builds result scenarios from a parent scenario's
 * data, adds, removes and replaces packages, creates the library and its folders, projects and
 * scenarios, marks them deleted, deletes library files, and loads package assemblies on request.
 * Most methods that change the library open a transaction scope, then a data store, make their
 * changes, save through that store, and then call Complete. The three package methods then raise
 * their events and call InternalSave again outside the transaction, and they discard any exception
 * from that step. After any change to the package set, UpdateStatusFields recomputes package and
 * library status in a fixed order, and RegisterPackages, RefreshDataFeeds and related steps run on
 * that result. Assembly resolution looks through package folders, and it handles satellite
 * resource assemblies apart from normal ones.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Globalization;
using System.Collections.Generic;

namespace PelbeRex.Core
{    
    public sealed partial class Library
    {
        #region Private/Internal Members

        /// <summary>
        /// Builds a result child of parentScenario in two phases. Phase one runs in one
        /// transaction: it creates the scenario, copies each selected datasheet into it, links it
        /// to the parent and the library, and saves. Phase two runs after the commit: each copied
        /// sheet that came out empty and has an external data reference is filled from that
        /// reference. A failure in phase two marks the scenario failed and rethrows, but the
        /// scenario saved in phase one remains.
        /// </summary>
        internal Scenario CreateResultScenario(Scenario parentScenario)
        {
            Scenario resultScenario = null;
            // Declared outside the scope so that phase two works on the same list of sheets that
            // phase one copied.
            List<DataSheet> toCopy;

            using (PelbeRexTransactionScope scope = Session.CreateTransactionScope())
            {
                using (DataStore store = this.CreateDataStore())
                {
                    // The scenario is created through the parent's library with isResult true, so
                    // it gets no default records and raises no ScenarioCreated event (see
                    // NewScenarioInternal). It also receives the parent's serialized
                    // ignore-dependencies list.
                    resultScenario = parentScenario.Library.NewScenarioInternal(
                        this.GetResultScenarioName(parentScenario),
                        parentScenario.Owner, 
                        parentScenario.Description,
                        false,
                        parentScenario.SerializeIgnoreDependencies(), 
                        parentScenario.Project,
                        true,
                        store
                    );

                    // Sheet selection runs after the result scenario exists because it also calls
                    // GetDataSheet on the result for each candidate.
                    toCopy = this.GetDataSheetsToCopy(parentScenario, resultScenario, store);

                    foreach (DataSheet ds in toCopy)
                    {
                        // Copies the parent's data into the result. The following GetData on the
                        // result's sheet of the same name reads it through the same store, so the
                        // empty-sheet check in phase two sees what was copied.
                        ds.CopyDataForResultScenario(resultScenario, store);
                        resultScenario.GetDataSheet(ds.Name).GetData(store);
                    }

                    // Records a warning on the result scenario when its ignore-dependencies list
                    // names feeds that the scenario does not have.
                    CreateIgnoreDependenciesLog(resultScenario);

                    // The scenario is added to both collections and flagged as a result before the
                    // save below, so that the save includes it and its parent link.
                    parentScenario.Results.Add(resultScenario);
                    parentScenario.Library.Scenarios.Add(resultScenario);

                    resultScenario.SetIsResult(true);

                    resultScenario.ParentScenario = parentScenario;

                    // Saves through the parent's library using the same store, so the new scenario
                    // and its copied data commit or roll back together.
                    parentScenario.Library.Save(store);
                }

                // From here the result scenario is committed. An exception in the import phase
                // below does not remove it.
                scope.Complete();
            }

            try
            {
                // Keyed by sheet name. toCopy removes duplicates by sheet object and by name
                // separately, so one name can appear twice, and the ContainsKey guard keeps Add
                // from throwing on a repeated name.
                Dictionary<String, DataSheet> emptyDataSheets = new Dictionary<String, DataSheet>();

                foreach (DataSheet toCopyDs in toCopy)
                {
                    DataSheet resultDs = resultScenario.GetDataSheet(toCopyDs.Name);
                    
                    // DefaultView.Count is the number of rows visible through the table's default
                    // view. A count of 0 means the copy produced nothing for this sheet.
                    if ((resultDs.RawData.DefaultView.Count == 0) && !emptyDataSheets.ContainsKey(toCopyDs.Name))
                    {
                        emptyDataSheets.Add(toCopyDs.Name, resultDs);
                    }
                }

                foreach (DataSheet toCopyDs in toCopy)
                {
                    // Only sheets that came out empty and have an external reference are imported.
                    // A sheet that received rows keeps them even if it also has a reference.
                    if (emptyDataSheets.ContainsKey(toCopyDs.Name) && CoreShared.DataSheetHasExternalDataReference(toCopyDs))
                    {
                        DataSheet resultDs = resultScenario.GetDataSheet(toCopyDs.Name);
                        bool isSingleRow = toCopyDs.IsSingleRow;

                        // Fills the result sheet from the external reference that toCopyDs points
                        // to.
                        CoreShared.ImportDataFromExternalRef(toCopyDs, resultDs);
                    }
                }

                // A new store outside the transaction. The loop uses the same condition as the
                // import loop, so GetData runs only for the sheets that were just imported.
                using (DataStore store = this.CreateDataStore())
                {
                    foreach (DataSheet toCopyDs in toCopy)
                    {
                        if (emptyDataSheets.ContainsKey(toCopyDs.Name) && CoreShared.DataSheetHasExternalDataReference(toCopyDs))
                        {
                            resultScenario.GetDataSheet(toCopyDs.Name).GetData(store);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The run status is set before the status record, and throw; keeps the original
                // stack trace, so the caller still sees the import exception.
                resultScenario.RunStatus = RunStatus.Failure;
                resultScenario.RecordStatus(StatusType.Failure, "Error importing data from an external reference: {0}", ex.Message);
                throw;
            }

            return resultScenario;
        }

        /// <summary>
        /// Gets the name for a new result scenario, optionally decorated with the parent id and the current date and time.
        /// </summary>
        /// <param name="parentScenario"></param>
        /// <returns></returns>
        private String GetResultScenarioName(Scenario parentScenario)
        {
            // Without AppendDateTime the result keeps the parent's name unchanged.
            String name = parentScenario.Name;

            if (this.AppendDateTime())
            {
                // The time uses the current culture's short time format, while the date uses the
                // invariant culture. For a parent named "Base" with Id 7, the result is "Base ([7]
                // @ <dd-MMM-yyyy date> <short time>)".
                String time = DateTime.Now.ToShortTimeString();
                String date = DateTime.Now.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture);

                name = String.Format(CultureInfo.InvariantCulture, "{0} ([{1}] @ {2} {3})", 
                    name, parentScenario.Id, date, time);
            }

            return name;
        }

        /// <summary>
        /// Picks the parent's datasheets to copy into the result, in candidate order. A sheet with
        /// no data is skipped. A sheet that supports record duplication adds its merge-dependency
        /// sheets in its place. Any other sheet is added once per name.
        /// </summary>
        private List<DataSheet> GetDataSheetsToCopy(Scenario parentScenario, Scenario resultScenario, DataStore store)
        {
            List<DataSheet> toCopy = new List<DataSheet>();
            // Two separate duplicate checks: dependency sheets are tracked by sheet object and
            // plain sheets by name. The list can therefore hold a dependency sheet and a plain
            // sheet that share a name.
            Dictionary<DataSheet, Boolean> addedDependencies = new Dictionary<DataSheet, Boolean>();
            Dictionary<String, Boolean> addedNames = new Dictionary<String, Boolean>();
            // The pipeline metadata comes from whichever scenario supplies the core_Pipeline feed
            // after prioritizing. It decides which sheets count as inside the pipeline.
            DataFeedCollection dataFeeds = Scenario.PrioritizeDataFeeds(parentScenario, store);

            DataSheetMetaDataCollection pipelineMetaData = CoreShared.GetPipelineDataSheetMetaDataForResultScenario(
                dataFeeds["core_Pipeline"].Scenario, store);

            foreach (DataSheet ds in GetResultScenarioCandidates(parentScenario, dataFeeds, pipelineMetaData))
            {
                // Calls GetDataSheet on the result for every candidate, including sheets the data
                // check below then skips.
                resultScenario.GetDataSheet(ds.Name);
                Boolean supportsDuplication = CoreShared.DatasheetSupportsRecordDuplication(ds);

                // HasDataCheckExternal is given the store. A candidate for which it returns false
                // is neither copied nor used for its dependencies.
                if (!ds.HasDataCheckExternal(store))
                {
                    continue;
                }

                if (supportsDuplication)
                {
                    // For a sheet that supports duplication, the sheet itself is added only when
                    // it appears among its own merge dependencies.
                    foreach (DataSheet dependency in CoreShared.GetMergeDependencyDatasheets(parentScenario, ds, store))
                    {
                        if (!addedDependencies.ContainsKey(dependency))
                        {
                            toCopy.Add(dependency);
                            addedDependencies.Add(dependency, true);
                        }
                    }
                }
                else if (!addedNames.ContainsKey(ds.Name))
                {
                    toCopy.Add(ds);
                    addedNames.Add(ds.Name, true);
                }
            }

            return toCopy;
        }

        /// <summary>
        /// Walks every sheet of every prioritized feed and keeps those that IsOutsidePipeline does
        /// not exclude. With null pipeline metadata every sheet is kept. The scenario argument
        /// plays no part in the result.
        /// </summary>
        private static List<DataSheet> GetResultScenarioCandidates(Scenario scenario, DataFeedCollection dataFeeds, 
            DataSheetMetaDataCollection pipelineMetaData)
        {
            List<DataSheet> candidates = new List<DataSheet>();

            foreach (DataFeed df in dataFeeds)
            {
                foreach (DataSheet ds in df.DataSheets)
                {
                    if (!IsOutsidePipeline(ds.Name, pipelineMetaData))
                    {
                        candidates.Add(ds);
                    }
                }
            }

            return candidates;
        }

        /// <summary>
        /// Returns true only when pipeline metadata exists, the name is neither core_Pipeline nor
        /// core_VerboseLogging, and the metadata does not contain the name.
        /// </summary>
        private static Boolean IsOutsidePipeline(String dataSheetName, DataSheetMetaDataCollection pipelineMetaData)
        {
            if (pipelineMetaData == null)
            {
                return false;
            }

            if (dataSheetName == "core_Pipeline")
            {
                return false;
            }

            if (dataSheetName == "core_VerboseLogging")
            {
                return false;
            }

            // For example, if the metadata contains only "a_Out", then "a_Out" gives false (kept),
            // "a_Other" gives true (dropped), and "core_Pipeline" gives false through the check
            // above.
            return (!pipelineMetaData.Contains(dataSheetName));
        }

        /// <summary>
        /// True as soon as one ignore-dependency key is missing from the scenario's DataFeeds. An
        /// empty list gives false.
        /// </summary>
        private static Boolean HasInvalidIgnoreDependencies(Scenario scenario)
        {
            foreach (String name in scenario.IgnoreDependencies.Keys)
            {
                if (!scenario.DataFeeds.Contains(name))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds and records a warning that lists every ignore-dependency name the scenario has no
        /// feed for. It returns early when there are none, so the recorded list is never empty.
        /// </summary>
        private static void CreateIgnoreDependenciesLog(Scenario scenario)
        {
            if (!HasInvalidIgnoreDependencies(scenario))
            {
                return;
            }

            StringBuilder sb = new StringBuilder();

            sb.AppendLine("Ignore dependencies:");
            sb.AppendLine();
            sb.AppendLine("The following invalid datasheets appear in the ignore dependencies list:");
            sb.AppendLine();

            // Same test as HasInvalidIgnoreDependencies. With keys "x" and "y" and only "x" among
            // the feeds, the message lists only "y".
            foreach (String name in scenario.IgnoreDependencies.Keys)
            {
                if (!scenario.DataFeeds.Contains(name))
                {
                    sb.AppendLine(name);
                }
            }

            sb.AppendLine();
            sb.AppendLine("You can remove this warning by opening the \"Ignore Dependencies\" dialog");
            sb.AppendLine("in the parent Scenario's Properties and clicking the \"Clear Invalid\" button.");

            scenario.RecordStatus(StatusType.Warning, sb.ToString());
        }

        /// <summary>
        /// Returns true if the library already has the specified package.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        internal bool ContainsPackage(String name, String version)
        {
            // Matches by name first, then requires the version string to be equal. String == is an
            // exact ordinal comparison, so "1.0" and "1.0.0" do not match.
            if (!this.Packages.Contains(name))
            {
                return (false);
            }

            return (this.Packages[name].Version == version);
        }

        /// <summary>
        /// Returns true if any package has a severe schema warning.
        /// </summary>
        /// <returns></returns>
        internal bool HasImportantPackageWarnings()
        {
            // Checks only ResolutionStatus. A SchemaWarningSevere in GeneralStatus is not counted
            // here.
            foreach (Package p in this.Packages)
            {
                if (p.ResolutionStatus.Code == PackageStatusCode.SchemaWarningSevere)
                {
                    return (true);
                }
            }

            return (false);
        }

        /// <summary>
        /// Adds a package and rebuilds everything that depends on the package set, all in one
        /// transaction. The checks reject the core package, a name that is already present and a
        /// package whose general status is PackageFailed, and they run before any transaction or
        /// store is opened.
        /// </summary>
        internal void AddPackage(Package packageToAdd)
        {
            if (packageToAdd.Name == "core")
            {
                CoreShared.ThrowArgumentException(Properties.Resources.CORE_CANNOT_ADD_CORE_PACKAGE);
            }

            if (Packages.Contains(packageToAdd.Name))
            {
                CoreShared.ThrowArgumentException(Properties.Resources.CORE_PACKAGE_ALREADY_ADDED, packageToAdd.Name);
            }

            if (packageToAdd.GeneralStatus.Code == PackageStatusCode.PackageFailed)
            {
                CoreShared.ThrowArgumentException(Properties.Resources.CORE_PACKAGE_CANNOT_ADD_FAILED);
            }

            using (PelbeRexTransactionScope scope = Session.CreateTransactionScope())
            {
                using (DataStore store = this.CreateDataStore())
                {
                    // The package must be in Packages before UpdateStatusFields, because the
                    // status passes read the current package set.
                    this.Packages.Add(packageToAdd);

                    this.UpdateStatusFields();

                    // The update log record returned here is passed to InitializeNewPackages, so
                    // the initialization set must be applied before the new packages are
                    // initialized.
                    var updateLogRecord = this.ApplyInitializationSet(store);

                    this.RegisterPackages(store);
                    this.InitializeNewPackages(updateLogRecord, store);
                    // Feeds, transformer tables and publish datasheets are rebuilt after
                    // RegisterPackages so that they reflect the new package. The save comes last
                    // and includes all of these changes.
                    this.RefreshDataFeeds(store);
                    this.UpdateTransformerTables(store);
                    this.PrunePublishDataSheets(store);

                    this.CreateIgnoreDependenciesLog(store);
                    this.InternalSave(store);
                }

                scope.Complete();
            }

            // Important: never let an exception escape because at this point the database change is committed

            try
            {
                // Handlers run after the commit. The following InternalSave opens its own
                // transaction, so anything the handlers change is saved separately from the
                // package change.
                if (this.m_PackageAdded != null)
                {
                    this.m_PackageAdded(this, new EventArgs());
                }

                this.InternalSave();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Drops the store tables for the package's datasheets, then removes the package and
        /// rebuilds the dependent state, all in one transaction. The core package and a name the
        /// library does not contain are rejected before anything is opened.
        /// </summary>
        internal void RemovePackage(Package packageToRemove)
        {
            if (packageToRemove.Name == "core")
            {
                CoreShared.ThrowArgumentException(Properties.Resources.CORE_CANNOT_REMOVE_CORE_PACKAGE);
            }

            if (!this.Packages.Contains(packageToRemove.Name))
            {
                CoreShared.ThrowArgumentException(Properties.Resources.CORE_PACKAGE_NOT_ADDED_TO_LIBRARY, 
                    packageToRemove.Name);
            }

            using (PelbeRexTransactionScope scope = Session.CreateTransactionScope())
            {
                using (DataStore store = this.CreateDataStore())
                {
                    // Tables are dropped while packageToRemove still holds its feed metadata.
                    // TableExists skips datasheets whose table was never created.
                    foreach (DataFeedMetaData dfmd in packageToRemove.DataFeedMetaData)
                    {
                        foreach (DataSheetMetaData dsmd in dfmd.DataSheetMetaData)
                        {
                            if ((store.TableExists(dsmd.Name)))
                            {
                                store.DeleteSchema(dsmd.Name);
                            }
                        }
                    }

                    // Contains checks the name, but Remove is given the package object.
                    this.Packages.Remove(packageToRemove);

                    this.UpdateStatusFields();

                    this.RegisterPackages(store);
                    this.RefreshDataFeeds(store);
                    this.UpdateTransformerTables(store);
                    this.PrunePublishDataSheets(store);
                   
                    this.InternalSave(store);
                    
                    // Runs after InternalSave but inside the same scope, so the update log cleanup
                    // and the save commit together.
                    DeletePackageEntriesFromUpdateLog(store, packageToRemove.Name);
                }

                scope.Complete();
            }

            // Important: never let an exception escape because at this point the package is gone

            try
            {
                if (this.m_PackageRemoved != null)
                {
                    this.m_PackageRemoved(this, new EventArgs());
                }

                this.InternalSave();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Replaces an installed package with another package of the same name. A lower
        /// SchemaVersion is rejected, and an equal one is allowed. Unlike RemovePackage, no store
        /// tables are dropped. Unlike AddPackage, no initialization set is applied.
        /// </summary>
        internal void ChangePackage(Package newPackage)
        {
            if (newPackage.Name == "core")
            {
                CoreShared.ThrowArgumentException(Properties.Resources.CORE_CANNOT_CHANGE_CORE_PACKAGE);
            }

            if (!this.Packages.Contains(newPackage.Name))
            {
                CoreShared.ThrowArgumentException(Properties.Resources.CORE_PACKAGE_NOT_ADDED_TO_LIBRARY,
                    newPackage.Name);
            }

            if (newPackage.SchemaVersion < this.Packages[newPackage.Name].SchemaVersion)
            {
                CoreShared.ThrowArgumentException(Properties.Resources.CORE_CHANGE_PACKAGE_TOO_OLD,
                    newPackage.Name);
            }

            using (PelbeRexTransactionScope scope = Session.CreateTransactionScope())
            {
                using (DataStore store = this.CreateDataStore())
                {
                    // Disposes and detaches the old package's data feeds in the library, every
                    // project and every scenario, so that RefreshDataFeeds rebuilds them from the
                    // new package's metadata.
                    this.RemovePackageDataFeeds(newPackage.Name);

                    // Removes by name and then adds the new object, so the collection holds only
                    // the new package under that name.
                    this.Packages.Remove(newPackage.Name);
                    this.Packages.Add(newPackage);

                    this.UpdateStatusFields();

                    this.RegisterPackages(store);
                    this.RefreshDataFeeds(store);
                    this.UpdateTransformerTables(store);
                    this.PrunePublishDataSheets(store);

                    this.CreateIgnoreDependenciesLog(store);
                    this.InternalSave(store);
                }

                scope.Complete();
            }

            // Important: never let an exception escape because at this point the database change is committed

            try
            {
                // Raises PackageRemoved and then PackageAdded, so handlers see the replacement as
                // a removal followed by an addition.
                if (this.m_PackageRemoved != null)
                {
                    this.m_PackageRemoved(this, new EventArgs());
                }

                if (this.m_PackageAdded != null)
                {
                    this.m_PackageAdded(this, new EventArgs());
                }

                this.InternalSave();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Gets the packages that were built for the specified package.
        /// </summary>
        /// <param name="pkg"></param>
        /// <returns></returns>
        internal PackageCollection GetDependentPackages(Package pkg)
        {
            // Returns each package whose built-for list names pkg. A package is added once for
            // every matching entry. For "core" the result is always empty.
            PackageCollection dependents = new PackageCollection();

            foreach (Package p in this.Packages)
            {
                foreach (BuiltForPackage builtFor in p.BuiltForPackages)
                {
                    if (pkg.Name == builtFor.Name && pkg.Name != "core")
                    {
                        dependents.Add(p);
                    }
                }
            }

            return dependents;
        }

        internal static Library CreateLibrary(DataStoreConnection connection, Session session, PackageCollectionKeyed packages)
        {
            // The target is checked before any transaction is opened.
            CoreShared.ValidateTargetLibraryClean(connection.ConnectionString);

            using (PelbeRexTransactionScope scope = Session.CreateTransactionScope())
            {
                // The whole creation happens in one transaction. If anything throws before
                // Complete, the scope is disposed without committing.
                Library library = new Library(connection, session);

                using (DataStore store = library.CreateDataStore())
                {
                    // System tables are created before packages are added and before the datasheet
                    // and core tables that depend on them.
                    CreateSystemTables(store);

                    if (packages != null)
                    {
                        foreach (Package p in packages)
                        {
                            library.Packages.Add(p);
                        }
                    }

                    // Makes sure the system package is present even when the caller passed no
                    // packages or did not include core.
                    if (!library.Packages.Contains("core"))
                    {
                        PackageManager m = new PackageManager();
                        library.Packages.Add(m.GetSystemPackage());
                    }

                    // The core schema version is set before UpdateStatusFields and the table
                    // creation steps that follow.
                    library.CoreSchemaVersion = 3.2;
                    library.UpdateStatusFields();

                    library.ApplyInitializationSet(store);
                    library.CreateDataSheetTables(store);
                    library.CreateCoreTables(store);

                    // The connection string is treated as a file path: one ending in "forest.lib"
                    // gives the name "forest".
                    library.Name = Path.GetFileNameWithoutExtension(connection.ConnectionString);
                    library.Owner = null;
                    library.Description = null;
                    library.LastModified = DateTime.Now;
                    library.Guid = System.Guid.NewGuid().ToString();

                    library.CreateIgnoreDependenciesLog(store);
                    library.InternalSave(store);
                }

                // The library is returned from inside the using block after Complete, so the scope
                // is disposed on the way out.
                scope.Complete();

                return (library);
            }
        }

        /// <summary>
        /// Create a new folder in this library.
        /// </summary>
        /// <param name="folderName">The name of the folder.</param>
        /// <returns>A new Folder object.</returns>
        internal Folder CreateFolder(String folderName)
        {
            Folder folder = null;

            // Null and empty names are rejected. Whitespace-only names pass this check.
            if (String.IsNullOrEmpty(folderName))
            {
                CoreShared.ThrowArgumentException(Properties.Resources.CORE_FOLDER_NAME_NOT_VALID);
            }

            using (PelbeRexTransactionScope scope = Session.CreateTransactionScope())
            {
                using (DataStore store = this.CreateDataStore())
                {
                    // The folder is not saved here. It is marked new and carries a Create change
                    // record, and only the sequence id is drawn from the store inside this
                    // transaction.
                    folder = this.NewFolderInternal(folderName, store);
                }

                scope.Complete();
            }

            return folder;
        }

        internal Folder NewFolderInternal(String folderName, DataStore store)
        {
            // The id comes from GetNextSequenceId, the same sequence NewProjectInternal uses.
            Folder folder = new Folder(GetNextSequenceId(store), folderName, null, null, false, DateTime.Now, this);
            folder.SetIsNew(true);
            folder.Changes.Add(new ChangeRecord(this, "Create"));

            // FolderCreated is raised before the folder is returned to the caller.
            if (m_FolderCreated != null)
            {
                this.m_FolderCreated(this, new FolderEventArgs(folder));
            }

            return folder;
        }

        /// <summary>
        /// Create a new project in this library.
        /// </summary>
        /// <param name="name">The name of the project.</param>
        /// <param name="owner">The owner of the project.</param>
        /// <param name="description">The project description.</param>
        /// <param name="isReadOnly">The project read-only property.</param>
        /// <returns>A new Project object.</returns>
        internal Project CreateProject(String name, String owner, String description, Boolean isReadOnly)
        {
            Project project = null;

            if (String.IsNullOrEmpty(name))
            {
                CoreShared.ThrowArgumentException(Properties.Resources.CORE_PROJECT_NAME_NOT_VALID);
            }

            using (PelbeRexTransactionScope scope = Session.CreateTransactionScope())
            {
                using (DataStore store = this.CreateDataStore())
                {
                    project = this.NewProjectInternal(name, owner, description, isReadOnly, true, store);
                    // After creating the project, transformer tables are updated for this project
                    // only, using the same store and transaction.
                    this.UpdateTransformerTables(project, store);
                }

                scope.Complete();
            }

            return project;
        }

        private Project NewProjectInternal(String name, String owner, String description, Boolean isReadOnly, 
            Boolean addDefaultRecords, DataStore store)
        {
            // Feeds are refreshed before default records are added, because the default records
            // are written into those feeds.
            Project project = new Project(GetNextSequenceId(store), name, owner, description, false, isReadOnly, DateTime.Now, this);
            project.SetIsNew(true);
            project.RefreshDataFeeds(store);

            if (addDefaultRecords)
            {
                project.AddDefaultRecords(store);
            }

            // Collection feed setup runs after the default records on every path.
            InitCollectionDataFeed(project.DataFeeds, store);

            project.Changes.Add(new ChangeRecord(this, "Create"));

            if (this.m_ProjectCreated != null)
            {
                // The event carries the store, so handlers can work inside the caller's open
                // transaction.
                this.m_ProjectCreated(this, new ProjectEventArgs(project,  store));
            }

            return project;
        }

        /// <summary>
        /// Create a new scenario in this library.
        /// </summary>
        /// <param name="name">The name of the scenario.</param>
        /// <param name="owner">The owner of the scenario.</param>
        /// <param name="description">The scenario description.</param>
        /// <param name="project">The project that will have this scenario.</param>
        /// <returns>A new Scenario object.</returns>
        internal Scenario CreateScenario(String name, String owner, String description, Project project)
        {
            Scenario scenario = null;

            if (String.IsNullOrEmpty(name))
            {
                CoreShared.ThrowArgumentException(Properties.Resources.CORE_SCENARIO_NAME_NOT_VALID);
            }

            // A null project is rejected here because the scenario is created under it.
            if (project == null)
            {
                CoreShared.ThrowArgumentException(Properties.Resources.CORE_PROJECT_NOT_VALID);
            }

            using (PelbeRexTransactionScope scope = Session.CreateTransactionScope())
            {
                using (DataStore store = this.CreateDataStore())
                {
                    // User-created scenarios start with mergeDependencies false, no
                    // ignore-dependencies list and isResult false, so they get default records and
                    // raise ScenarioCreated.
                    scenario = this.NewScenarioInternal(name, owner, description, false, null, project, false, store);
                }

                scope.Complete();
            }

            return scenario;
        }

        internal Scenario NewScenarioInternal(String name, String owner, String description,
            Boolean mergeDependencies, String ignoreDependencies, Project project, Boolean isResult, DataStore store)
        {
            // Scenario ids come from GetNextScenarioSequenceId, not the folder and project
            // sequence. New scenarios start with RunStatus.None.
            Scenario scenario = new Scenario(GetNextScenarioSequenceId(store), name, owner, description, mergeDependencies, 
                ignoreDependencies, RunStatus.None, null, false, false, DateTime.Now, project);
            scenario.SetIsNew(true);
            scenario.RefreshDataFeeds(store);

            // isResult controls two things: result scenarios skip default records and raise no
            // ScenarioCreated event.
            if (!isResult)
            {
                scenario.AddDefaultRecords(store);
            }

            InitCollectionDataFeed(scenario.DataFeeds, store);

            scenario.Changes.Add(new ChangeRecord(this, "Create"));

            if (!isResult && this.m_ScenarioCreated != null)
            {
                this.m_ScenarioCreated(this, new ScenarioEventArgs(scenario, store));
            }

            return scenario;
        }

        private void RevertDataSheets()
        {
            foreach (DataFeed df in this.DataFeeds)
            {
                foreach (DataSheet ds in df.DataSheets)
                {
                    // Only sheets with pending changes are reverted.
                    if (ds.Changes.Count > 0)
                    {
                        ds.Revert();
                    }
                }
            }
        }

        private void RevertProjects()
        {
            foreach (Project p in this.Projects)
            {
                foreach (DataFeed df in p.DataFeeds)
                {
                    foreach (DataSheet ds in df.DataSheets)
                    {
                        if (ds.Changes.Count > 0)
                        {
                            ds.Revert();
                        }
                    }
                }

                // A project created since the last save is marked deleted after its sheets are
                // reverted. DeleteProject only marks objects, so the loop over Projects carries
                // on.
                if (p.IsNew)
                {
                    this.DeleteProject(p);
                }
            }
        }

        private void RevertScenarios()
        {
            foreach (Scenario s in this.Scenarios)
            {
                foreach (DataFeed df in s.DataFeeds)
                {
                    foreach (DataSheet ds in df.DataSheets)
                    {
                        if (ds.Changes.Count > 0)
                        {
                            ds.Revert();
                        }
                    }
                }

                // As for projects: a scenario that was never saved is marked deleted.
                if (s.IsNew)
                {
                    this.DeleteScenario(s);
                }
            }
        }

        /// <summary>
        /// Delete a library file, its data folder, custom data folders, and custom temporary
        /// folders. Deleting custom folders is optional. You should ensure that this library is not
        /// connected or being accessed before deleting it.
        /// </summary>
        /// <param name="fileName">The name of the library file.</param>
        /// <param name="deleteCustomDataFolder">Whether or not to delete the custom data folder.</param>
        /// <param name="deleteCustomExtDataFolder">Whether or not to delete the custom external data folder.</param>
        /// <param name="deleteCustomTempFolder">Whether or not to delete the custom temporary folder.</param>
        /// <param name="deleteCustomBackupFolder">Whether or not to delete the custom backup folder.</param>
        /// <param name="deleteCustomPublishFolder">Whether or not to delete the custom publish folder.</param>
        /// <param name="deleteRelativeBackupFolder">Whether or not to delete the relative backup folder.</param>
        /// <param name="deleteRelativePublishFolder">Whether or not to delete the relative publish folder.</param>
        internal static void Delete(
            String fileName, 
            Boolean deleteCustomDataFolder, 
            Boolean deleteCustomExtDataFolder, 
            Boolean deleteCustomTempFolder,
            Boolean deleteRelativeBackupFolder,
            Boolean deleteCustomBackupFolder,
            Boolean deleteRelativePublishFolder,
            Boolean deleteCustomPublishFolder)
        {
            // The five sibling folders are named by appending a suffix to the full file name
            // ("model.lib" gives "model.lib.data" and so on) and are always deleted.
            CoreShared.DeleteDirectoryIfExists(fileName + ".data");
            CoreShared.DeleteDirectoryIfExists(fileName + ".extdata");
            CoreShared.DeleteDirectoryIfExists(fileName + ".input");
            CoreShared.DeleteDirectoryIfExists(fileName + ".output");
            CoreShared.DeleteDirectoryIfExists(fileName + ".temp");

            // The parameters put the relative backup flag before the custom backup flag, and the
            // same for publish. Positional callers must follow this order.
            if (deleteRelativeBackupFolder)
            {
                CoreShared.DeleteDirectoryIfExists(fileName + ".backup");
            }

            if (deleteRelativePublishFolder)
            {
                CoreShared.DeleteDirectoryIfExists(fileName + ".publish");
            }

            // Custom folder paths are read from the library file itself, so they can only be found
            // and deleted while the file exists. The file is deleted last for that reason.
            if (File.Exists(fileName))
            {
                RawLibraryPathData rawPathData = CoreShared.GetLibraryFolderDataRaw(fileName);

                // If no raw path data can be read, every custom folder is left in place but the
                // file is still deleted.
                if (rawPathData != null)
                {
                    if (deleteCustomDataFolder)
                    {
                        CoreShared.DeleteDirectoryIfExists(rawPathData.CustomDataFolder);
                    }

                    if (deleteCustomExtDataFolder)
                    {
                        CoreShared.DeleteDirectoryIfExists(rawPathData.CustomExtDataFolder);
                    }

                    if (deleteCustomTempFolder)
                    {
                        CoreShared.DeleteDirectoryIfExists(rawPathData.CustomTempFolder);
                    }

                    if (deleteCustomBackupFolder)
                    {
                        CoreShared.DeleteDirectoryIfExists(rawPathData.CustomBackupFolder);
                    }

                    if (deleteCustomPublishFolder)
                    {
                        CoreShared.DeleteDirectoryIfExists(rawPathData.CustomPublishFolder);
                    }
                }

                File.Delete(fileName);
            }
        }

        /// <summary>
        /// Deletes an existing folder.
        /// </summary>
        /// <param name="folder">The folder to delete.</param>
        internal void DeleteFolder(Folder folder)
        {
            // An already deleted folder returns at once, so repeated or overlapping recursive
            // calls do nothing more.
            if (folder.IsDeleted)
            {
                return;
            }

            // DeletingFolder is raised before any child is touched, and FolderDeleted after the
            // folder is marked.
            if (this.m_DeletingFolder != null)
            {
                this.m_DeletingFolder(this, new FolderEventArgs(folder));
            }

            // Subfolders, projects and scenarios are deleted depth first. Each of these calls only
            // marks objects.
            foreach (Folder fd in folder.Folders)
            {
                this.DeleteFolder(fd);
            }

            foreach (Project ch in folder.Projects)
            {
                this.DeleteProject(ch);
            }

            foreach (Scenario sr in folder.Scenarios)
            {
                this.DeleteScenario(sr);
            }

            folder.SetIsDeleted(true);
            folder.Changes.Add(new ChangeRecord(this, "Delete"));

            if (this.m_FolderDeleted != null)
            {
                this.m_FolderDeleted(this, new FolderEventArgs(folder));
            }
        }

        /// <summary>
        /// Deletes an existing project.
        /// </summary>
        /// <param name="project">The project to delete.</param>
        internal void DeleteProject(Project project)
        {
            // Returns early for a project that is already deleted, as DeleteFolder does.
            if (project.IsDeleted)
            {
                return;
            }

            if (this.m_DeletingProject != null)
            {
                this.m_DeletingProject(this, new ProjectEventArgs(project, null));
            }

            // Sheets are marked deleted before the project's folders and scenarios, and those
            // recursive calls mark their own sheets.
            DeleteDataSheets(project.DataFeeds);

            foreach (Folder fd in project.Folders)
            {
                this.DeleteFolder(fd);
            }

            foreach (Scenario sn in project.Scenarios)
            {
                this.DeleteScenario(sn);
            }

            project.SetIsDeleted(true);
            project.Changes.Add(new ChangeRecord(this, "Delete"));

            // Casting to object forces a reference comparison even if Project overloads ==. The
            // flag is captured before ProjectDeleted is raised, and it is acted on after handlers
            // run.
            Boolean isActiveProject = (object)this.ActiveProject == (object)project;

            if (this.m_ProjectDeleted != null)
            {
                this.m_ProjectDeleted(this, new ProjectEventArgs(project, null));
            }

            // If we are deleting the active project, we need to set a new active project 

            if (isActiveProject)
            {
                SetFirstProjectActive();
            }
        }

        /// <summary>
        /// Deletes an existing scenario.
        /// </summary>
        /// <param name="scenario">The scenario to delete.</param>
        internal void DeleteScenario(Scenario scenario)
        {
            if (scenario.IsDeleted)
            {
                return;
            }

            if (m_DeletingScenario != null)
            {
                m_DeletingScenario(this, new ScenarioEventArgs(scenario, null));
            }

            // Removes the scenario from its project's Results if it is there, before anything is
            // marked deleted.
            if (scenario.Project.Results.Contains(scenario))
            {
                scenario.Project.Results.Remove(scenario);
            }

            DeleteDataSheets(scenario.DataFeeds);

            // Result scenarios of this scenario are deleted recursively, each guarded by its own
            // IsDeleted check.
            foreach (Scenario result in scenario.Results)
            {
                this.DeleteScenario(result);
            }

            scenario.SetIsDeleted(true);
            // This Delete change record goes on the library's Changes collection, not on the
            // scenario.
            this.Changes.Add(new ChangeRecord(this, "Delete"));

            if (this.m_ScenarioDeleted != null)
            {
                this.m_ScenarioDeleted(this, new ScenarioEventArgs(scenario, null));
            }
        }

        /// <summary>
        /// Marks every sheet in every feed deleted and adds a Delete change record on each sheet.
        /// </summary>
        private static void DeleteDataSheets(DataFeedCollection dataFeeds)
        {
            foreach (DataFeed df in dataFeeds)
            {
                foreach (DataSheet ds in df.DataSheets)
                {
                    ds.IsDeleted = true;
                    ds.Changes.Add(new ChangeRecord(ds, "Delete"));
                }
            }
        }

        /// <summary>
        /// A complete save in its own transaction. The package methods call it after their own
        /// commit, so it is not part of their change.
        /// </summary>
        internal void InternalSave()
        {
            using (PelbeRexTransactionScope scope = Session.CreateTransactionScope())
            {
                using (DataStore store = this.CreateDataStore())
                {
                    this.Save(store);
                }

                scope.Complete();
            }
        }

        #endregion

        #region Event Handlers

        private Assembly OnAssemblyResolve(Object sender, ResolveEventArgs args)
        {
            String assemblyName = args.Name;
            
            if (args.Name.Contains(","))
            {
                assemblyName = args.Name.Split(',').First();
            }

            if (assemblyName.EndsWith(".resources", StringComparison.OrdinalIgnoreCase))
            {
                return (this.HandleAssemblyResolveSatelliteDomain(assemblyName, args.Name));
            }
            else
            {
                return (this.HandleAssemblyResolveNormalDomain(assemblyName));
            }
        }

        /// <summary>
        /// Searches healthy packages whose folder holds the base assembly, first in a folder named
        /// after the full culture and then in one named after the part before the dash. The first
        /// file found is loaded and its package is flagged HasLoadedDLL. Null means no package can
        /// supply the assembly.
        /// </summary>
        private Assembly HandleAssemblyResolveSatelliteDomain(String shortAssemblyName, String longAssemblyName)
        {
            String satelliteBaseAssemblyName = StripOffSatelliteResourceAssemblyNameDecoration(shortAssemblyName);
            // With the example above, the base name is "Foo.Plugin" and the culture is "fr-FR".
            // Without a Culture entry the culture is null and the method returns null.
            String culture = GetSatelliteAssemblyNameCulture(longAssemblyName);

            if (satelliteBaseAssemblyName == null || culture == null)
            {
                return (null);
            }
 
            String satelliteAssemblyName = null;

            // For "fr-FR" this gives "fr", used as a fallback folder. A culture with no dash, such
            // as "fr", gets no fallback.
            if (culture.Contains("-"))
            {
                satelliteAssemblyName = culture.Split('-').First();
            }

            foreach (Package p in this.Packages)
            {
                // Only packages whose own folder contains Foo.Plugin or Foo.Plugin.dll are
                // searched for that assembly's satellites.
                if (p.GeneralStatusFailedOrMissing() || CheckPackageName(satelliteBaseAssemblyName, p.Location) == null)
                {
                    continue;
                }

                // For example, looks for <Location>/fr-FR/Foo.Plugin.resources and then for
                // Foo.Plugin.resources.dll in the same folder.
                String pathName = Path.Combine(p.Location, culture);
                String dllName = CheckPackageName(shortAssemblyName, pathName);

                if (dllName != null)
                {
                    Assembly a = Assembly.LoadFrom(dllName);
                    p.HasLoadedDLL = true;

                    return (a);
                }
                else if (satelliteAssemblyName != null)
                {
                    pathName = Path.Combine(p.Location, satelliteAssemblyName);
                    dllName = CheckPackageName(shortAssemblyName, pathName);

                    if (dllName != null)
                    {
                        Assembly a = Assembly.LoadFrom(dllName);
                        p.HasLoadedDLL = true;

                        return (a);
                    }
                }
            }

            return (null);
        }

        private Assembly HandleAssemblyResolveNormalDomain(String shortAssemblyName)
        {
            // Packages are tried in collection order, and the first one whose folder holds the
            // name or name.dll wins. Failed or missing packages are skipped.
            foreach (Package p in this.Packages)
            {
                if (p.GeneralStatusFailedOrMissing())
                {
                    continue;
                }

                String dllName = CheckPackageName(shortAssemblyName, p.Location);

                if (dllName != null)
                {
                    Assembly a = Assembly.LoadFrom(dllName);
                    p.HasLoadedDLL = true;
                    return (a);
                }
            }

            return (null);
        }

        /// <summary>
        /// Tries the name as given and then with ".dll" appended. For "Foo" it checks
        /// &lt;folder&gt;/Foo, then &lt;folder&gt;/Foo.dll, and returns the first path that exists
        /// or null.
        /// </summary>
        private static String CheckPackageName(String name, String folderPath)
        {
            String testName = Path.Combine(folderPath, name);

            if (File.Exists(testName))
            {
                return (testName);
            }

            testName = Path.Combine(folderPath, name + ".dll");

            if (File.Exists(testName))
            {
                return (testName);
            }

            return (null);
        }

        /// <summary>
        /// The only caller passes names already known to end in ".resources" (checked
        /// case-insensitively), so the first branch removes those ten characters:
        /// "Foo.Plugin.resources" becomes "Foo.Plugin".
        /// </summary>
        private static String StripOffSatelliteResourceAssemblyNameDecoration(String name)
        {
            if (name.EndsWith(".resources", StringComparison.OrdinalIgnoreCase))
            {
                return (name.Substring(0, name.Length - ".resources".Length));
            }
            else
            {
                // This branch assumes the name ends in ".resources.dll" and removes that many
                // characters.
                return (name.Substring(0, name.Length - ".resources.dll".Length));
            }
        }

        private static String GetSatelliteAssemblyNameCulture(String assemblyName)
        {
            // Returns null when there is no "Culture=" anywhere in the name.
            if (!assemblyName.Contains("Culture="))
            {
                return (null);
            }
            
            String[] asmParts = assemblyName.Split(',');

            if (asmParts.Length < 3)
            {
                return (null);
            }

            String[] culParts = asmParts[2].Split('=');

            // A part without exactly one '=' gives null.
            if (culParts.Length != 2)
            {
                return (null);
            }

            return (culParts[1]);
        }
        #endregion

        #region Private Members

        /// <summary>
        /// Updates the library status fields
        /// </summary>
        private void UpdateStatusFields()
        {
            // The order matters. Resolution status is reset first, so the built-for pass starts
            // from OK. The core schema and pipeline passes then add to that.
            // UpdateLibraryGeneralStatus runs last because it reads the package statuses set by
            // the earlier passes.
            this.UpdatePackageResolutionStatus();
            this.UpdateBuiltForDependencyStatus();
            this.UpdateCoreSchemaBasedGeneralStatus();
            this.UpdatePipelineReferentialIntegrity();
            this.UpdateLibraryGeneralStatus();
        }

        /// <summary>
        /// Resets the resolution status of each non-system package that has not failed 
        /// and is not missing
        /// </summary>
        private void UpdatePackageResolutionStatus()
        {
            foreach (Package p in this.Packages)
            {
                if (p.IsSystem)
                {
                    continue;
                }

                // A package that has failed or is missing keeps its previous resolution status.
                // Every other non-system package goes back to OK with no message.
                if (!p.GeneralStatusFailedOrMissing())
                {
                    p.ResolutionStatus.Code = PackageStatusCode.OK;
                    p.ResolutionStatus.Message = null;
                }
            }
        }

        /// <summary>
        /// Sets the Package.ResolutionStatus property with information based on the BuiltFor property
        /// of each of the various packages
        /// </summary>
        private void UpdateBuiltForDependencyStatus()
        {
            foreach (Package p in this.Packages)
            {
                // For each non-system healthy package, checks each built-for entry other than core
                // in turn.
                if (p.IsSystem || p.GeneralStatusFailedOrMissing())
                {
                    continue;
                }

                foreach (BuiltForPackage builtFor in p.BuiltForPackages)
                {
                    if (builtFor.Name == "core")
                    {
                        continue;
                    }

                    // An entry whose package is not installed sets PackageMissing. The three
                    // failure checks here and below overwrite any status an earlier entry set, so
                    // the last failing entry decides. For example, A missing and then B failed
                    // ends as PackageFailed from B.
                    if (!this.Packages.Contains(builtFor.Name))
                    {
                        String status = string.Format(Properties.Resources.CORE_BUILTFOR_PACKAGE_MUST_BE_INSTALLED,
                            p.Name, builtFor.Version, builtFor.Name);
                        p.SetResolutionStatus(PackageStatusCode.PackageMissing, status);
                        continue;
                    }

                    Package builtForPackage = this.Packages[builtFor.Name];

                    if (builtForPackage.GeneralStatus.Code == PackageStatusCode.PackageMissing)
                    {
                        String status = string.Format(Properties.Resources.CORE_BUILTFOR_PACKAGE_MISSING,
                            p.Name, builtFor.Name);
                        p.SetResolutionStatus(PackageStatusCode.PackageFailed, status);
                        continue;
                    }

                    if (builtForPackage.GeneralStatus.Code == PackageStatusCode.PackageFailed)
                    {
                        String status = string.Format(Properties.Resources.CORE_BUILTFOR_PACKAGE_FAILED,
                            p.Name, builtFor.Name);
                        p.SetResolutionStatus(PackageStatusCode.PackageFailed, status);
                        continue;
                    }

                    // Once the status is no longer OK, the version checks are skipped, so a
                    // warning never replaces an earlier failure or warning.
                    if (p.ResolutionStatus.Code != PackageStatusCode.OK)
                    {
                        continue;
                    }

                    // A schema version mismatch gives a severe warning. Only when the schema
                    // versions match is the build compared, and a build mismatch gives a benign
                    // warning.
                    if (builtForPackage.SchemaVersion != builtFor.SchemaVersion)
                    {
                        String status = string.Format(Properties.Resources.CORE_BUILTFOR_PACKAGE_VERSON_MISMATCH_SEVERE,
                            p.Name, builtFor.Version, builtFor.Name, builtForPackage.Version);
                        p.SetResolutionStatus(PackageStatusCode.SchemaWarningSevere, status);
                        continue;
                    }

                    if (builtForPackage.VersionBuild != builtFor.Build)
                    {
                        String status = string.Format(Properties.Resources.CORE_BUILTFOR_PACKAGE_VERSON_MISMATCH_BENIGN,
                            p.Name, builtFor.Version, builtFor.Name);
                        p.SetResolutionStatus(PackageStatusCode.SchemaWarningBenign, status);
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Updates the Package.GeneralStatus property based on the PelbeRex core schema version 
        /// </summary>
        private void UpdateCoreSchemaBasedGeneralStatus()
        {
            // Reads the core package by name. The library always holds core because CreateLibrary
            // adds it and AddPackage and RemovePackage refuse to add or remove it.
            Package corePackage = this.Packages["core"];

            foreach (Package p in this.Packages)
            {
                if (p.IsSystem)
                {
                    continue;
                }

                // Only packages whose general status is OK or a benign warning are checked, so an
                // existing failure or metadata error is kept.
                if (p.GeneralStatus.Code != PackageStatusCode.OK && p.GeneralStatus.Code != PackageStatusCode.SchemaWarningBenign)
                {
                    continue;
                }

                if (p.ExternalMetaData == null)
                {
                    String status = string.Format(Properties.Resources.CORE_PACKAGE_METADATA_MISSING, p.Name);
                    p.SetGeneralStatus(PackageStatusCode.MetaDataMissing, status);
                    continue;
                }

                // A package built for a version lower than core's original schema version gets a
                // version mismatch as its general status.
                if (p.ExternalMetaData.BuiltForVersion < corePackage.SchemaVersionOriginal)
                {
                    String status = string.Format(Properties.Resources.CORE_PACKAGE_BUILT_FOR_PELBEREX_WARNING, 
                        p.Name, p.ExternalMetaData.BuiltForVersionRaw);
                    p.SetGeneralStatus(PackageStatusCode.MetaDataPelbeRexVersionMismatch, status);
                    continue;
                }
            }
        }

        /// <summary>
        /// Updates Package.ResolutionStatus based on referential integrity of transformer/datasheet mappings
        /// </summary>
        private void UpdatePipelineReferentialIntegrity()
        {
            // The lookup covers every package, including failed ones, because
            // GetAllDataSheetMetaData does not filter.
            DataSheetMetaDataCollection dataSheetMetaDataCollection = this.GetAllDataSheetMetaData();

            foreach (Package p in this.Packages)
            {
                if (p.GeneralStatusFailedOrMissing())
                {
                    continue;
                }

                foreach (TransformerMetaData t in p.TransformerMetaData)
                {
                    foreach (PipelineDataSheetMetaData d in t.PipelineDataSheetMetaData)
                    {
                        if (!dataSheetMetaDataCollection.Contains(d.DataSheetName))
                        {
                            // A missing pipeline datasheet sets a severe warning only if the
                            // status is not already severe, so the first missing-sheet message
                            // stays.
                            if (p.ResolutionStatus.Code != PackageStatusCode.SchemaWarningSevere)
                            {
                                String status = string.Format(Properties.Resources.CORE_PIPELINE_DATASHEET_MISSING, d.DataSheetName, t.Name);
                                p.SetResolutionStatus(PackageStatusCode.SchemaWarningSevere, status);
                            }
                        }
                        else
                        {
                            // When the datasheet exists, its metadata is attached to the pipeline
                            // entry. A scope other than Scenario then sets PackageFailed, whatever
                            // the status was before.
                            d.DataSheetMetaData = dataSheetMetaDataCollection[d.DataSheetName];

                            if (d.DataSheetMetaData.DataScope != DataScope.Scenario)
                            {
                                String status = string.Format(Properties.Resources.CORE_PIPELINE_DATASHEET_SCOPE_ERROR, d.DataSheetName);
                                p.SetResolutionStatus(PackageStatusCode.PackageFailed, status);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Update the Library.GeneralStatus property based on overall status of package schema/resolution/etc
        /// </summary>
        private void UpdateLibraryGeneralStatus()
        {
            // Starts at OK and drops to PackageFailed if any non-system package has failed or is
            // missing in its general or resolution status. Warnings of any severity leave the
            // library OK.
            this.Status = LibraryStatus.OK;

            foreach (Package p in this.Packages)
            {
                if (p.IsSystem)
                {
                    continue;
                }

                if (p.GeneralStatusFailedOrMissing())
                {
                    this.Status = LibraryStatus.PackageFailed;
                    continue;
                }

                if (p.ResolutionStatus.Code == PackageStatusCode.PackageFailed || p.ResolutionStatus.Code == PackageStatusCode.PackageMissing)
                {
                    this.Status = LibraryStatus.PackageFailed;
                    continue;
                }
            }
        }

        /// <summary>
        /// Gather all datasheets for for the effective library
        /// </summary>
        /// <returns></returns>
        private DataSheetMetaDataCollection GetAllDataSheetMetaData()
        {
            // Flattens the datasheet metadata of every feed of every package into one collection.
            DataSheetMetaDataCollection dataSheetMD = new DataSheetMetaDataCollection();

            foreach (Package p in this.Packages)
            {
                foreach (DataFeedMetaData dfmd in p.DataFeedMetaData)
                {
                    foreach (DataSheetMetaData dsmd in dfmd.DataSheetMetaData)
                    {
                        dataSheetMD.Add(dsmd);
                    }
                }
            }

            return dataSheetMD;
        }

        private void RemovePackageDataFeeds(String packageName)
        {
            // Covers the library's own feeds and those of every project and every scenario.
            RemovePackageDataFeedCollection(this.DataFeeds, packageName);

            foreach (Project p in this.Projects)
            {
                RemovePackageDataFeedCollection(p.DataFeeds, packageName);
            }

            foreach (Scenario s in this.Scenarios)
            {
                RemovePackageDataFeedCollection(s.DataFeeds, packageName);
            }
        }

        private static void RemovePackageDataFeedCollection(DataFeedCollection col, String packageName)
        {
            // Iterating backwards keeps RemoveAt from shifting entries not yet visited. With three
            // feeds, removing index 1 leaves index 0 still to be checked.
            for (Int32 i = col.Count - 1; i >= 0; i--)
            {
                DataFeed df = col[i];

                if (df.MetaData.Package.Name == packageName)
                {
                    // Each feed is disposed before it is detached from the collection.
                    df.Dispose();
                    col.RemoveAt(i);
                }
            }
        }

        private static void DeletePackageEntriesFromUpdateLog(DataStore store, String packageName)
        {
            // Single quotes in the name are doubled before it is placed in the literal, so "a'b"
            // becomes 'a''b'.
            String sql = String.Format("DELETE FROM {0} WHERE {1}='{2}'",
                "core_UpdateLog", "PackageName", packageName?.Replace("'", "''"));

            store.ExecuteNonQuery(sql);
        }

        #endregion
    }
}
