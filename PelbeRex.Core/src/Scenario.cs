using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Text;

namespace PelbeRex.Core
{
    /// <summary>
    /// Represents a PelbeRex scenario.
    /// </summary>
    /// <remarks>
    /// Objects of this type are returned from the Library.Scenarios collection.
    /// They may also be constructed explicitly by creating a block of input
    /// text with scenario definition data, creating a TextReader object over
    /// that data and then invoking one the Library.AddScenario() methods.
    /// </remarks>
    public sealed class Scenario : LibraryObject
    {
        // scenario log messages
        internal const string SCENARIO_LOG_PREFIX_WARNING = "[Warning]";
        internal const string SCENARIO_LOG_PREFIX_INFORMATION = "[Information]";
        internal const string SCENARIO_LOG_PREFIX_FAILURE = "[Failure]";

        private string m_LabelFormat;
        private readonly Project m_Project;
        private readonly DataFeedCollection m_DataFeeds = new DataFeedCollection();
        private ScenarioCollection m_Results;
        private readonly ScenarioDependencyCollection m_Dependencies = new ScenarioDependencyCollection();
        private Scenario m_ParentScenario;
        private RunStatus m_RunStatus;
        private readonly StringBuilder m_RunLog = new StringBuilder();
        private readonly object m_RunLogLock = new object();
        private bool m_IsResult;
        private bool m_IsActive;
        private bool m_IsQueued;
        private bool m_IsRunning;
        private bool m_MergeDependencies;
        private Dictionary<string, bool> m_IgnoreDependencies;
        private int m_VerboseLevel;

        // events
        internal event EventHandler<EventArgs> IgnoreDependenciesChanged;

        /// <summary>
        /// Initializes a new instance of <see cref="Scenario"/>.
        /// </summary>
        internal Scenario(int id, string name, string owner, string description, bool mergeDependencies, 
            string ignoreDependencies, RunStatus runStatus, string runLog, bool isActive, bool isReadOnly, 
            DateTime dateLastModified, Project project)
            : base(id, name, owner, description, isReadOnly, dateLastModified, project.Library, LibraryObjectType.Scenario)
        {
            // The flag is stored before the base call's display name is built, and the project
            // must be set before any member that reads Project runs.
            m_MergeDependencies = mergeDependencies;
            m_Project = project;
            m_RunStatus = runStatus;

            // A null or empty log leaves the builder empty, so RunLog reads back as null rather
            // than an empty string.
            if (!string.IsNullOrEmpty(runLog))
            {
                m_RunLog.Append(runLog);
            }

            m_IsActive = isActive;
            
            // Runs before the dependency event is wired, so the initial load of ignored names
            // records no change.
            DeserializeIgnoreDependencies(ignoreDependencies);

            // The base constructor has already set the id and name, so the "[id] name" label can
            // be built here.
            UpdateDisplayName();
            // Subscribed last so that nothing done while constructing adds a "Dependencies" change
            // record.
            m_Dependencies.CollectionChanged += m_Dependencies_CollectionChanged;
        }

        /// <summary>
        /// Releases resources used by this scenario.
        /// </summary>
        /// <param name="disposing">
        /// True if called from Dispose().
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // Feeds are disposed only once and only on an explicit Dispose; the finalizer path
            // touches no managed feeds.
            if (disposing && !IsDisposed)
            {
                foreach (DataFeed feed in DataFeeds)
                {
                    feed.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Raises the IgnoreDependenciesChanged event.
        /// </summary>
        internal void RaiseIgnoreDependenciesChanged()
        {
            IgnoreDependenciesChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Raises the OnPropertyChanged event.
        /// </summary>
        protected internal override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            // Every property change rebuilds the label, so it never lags behind the name or id.
            UpdateDisplayName();
        }

        /// <summary>
        /// Sets the name of this <see cref="LibraryObject"/>.
        /// </summary>
        internal override void SetName(string value)
        {
            // The label is built from the incoming value before the base setter runs, because Name
            // still holds the old value at this point; the base call may then raise
            // OnPropertyChanged, which rebuilds it again from the new Name.
            UpdateDisplayName(value);
            base.SetName(value);
        }

        /// <summary>
        /// Gets the label used to display this scenario.
        /// </summary>
        public string DisplayName
        {
            get { return m_LabelFormat; }
        }

        /// <summary>
        /// Get the Project for this Scenario.
        /// </summary>
        public Project Project
        {
            get { return m_Project; }
        }

        /// <summary>
        /// Gets or sets the parent Scenario.
        /// </summary>
        internal Scenario ParentScenario
        {
            get { return m_ParentScenario; }
            set { m_ParentScenario = value; }
        }

        /// <summary>
        /// Gets or sets the run status.
        /// </summary>
        internal RunStatus RunStatus
        {
            get { return m_RunStatus; }
            set 
            {
                m_RunStatus = value;
                // Each assignment adds a change record, even when the value is unchanged.
                Changes.Add(new ChangeRecord(this, "Run Status"));
            }
        }

        /// <summary>
        /// Gets or sets the run log.
        /// </summary>
        /// <remarks>
        /// Must be thread safe because it is possible that a scenario 
        /// process could update the log and the parent process could read the 
        /// log at the same time. This should be a rare event, but let's be safe.
        /// </remarks>
        internal string RunLog
        {
            get
            {
                lock (m_RunLogLock)
                {
                    // An empty log reads as null, matching how the constructor and setter treat
                    // null and empty input.
                    return m_RunLog.Length == 0 ? null : m_RunLog.ToString();
                }
            }
            set
            {
                lock (m_RunLogLock)
                {
                    // Setting null or empty clears the log, and a later read returns null.
                    m_RunLog.Clear();

                    if (!string.IsNullOrEmpty(value))
                    {
                        m_RunLog.Append(value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets a tail of the run log.
        /// </summary>
        /// <param name="startIndex">The start index to return the tail.</param>
        internal string GetRunLogTail(int startIndex)
        {
            lock (m_RunLogLock)
            {
                // Negative offsets are clamped to the start, so -5 returns the whole log.
                if (startIndex < 0)
                {
                    startIndex = 0;
                }

                // An offset at or past the end returns an empty string, not null; with a
                // 10-character log, offset 10 returns "" and offset 4 returns the last 6
                // characters.
                if (startIndex >= m_RunLog.Length)
                {
                    return string.Empty;
                }

                return m_RunLog.ToString(startIndex, m_RunLog.Length - startIndex);
            }
        }

        /// <summary>
        /// Gets or sets the MergeDependencies property.
        /// </summary>
        internal bool MergeDependencies
        {
            get { return m_MergeDependencies; }
            set 
            { 
                m_MergeDependencies = value;
                OnPropertyChanged("MergeDependencies");
            }
        }

        /// <summary>
        /// Gets whether this scenario is just a result.
        /// </summary>
        /// <remarks>
        /// True if this object was created internally as a result scenario. Implies that 
        /// this scenario won't be saved in the library.
        /// </remarks>
        public bool IsResult
        {
            get { return m_IsResult; }
        }

        /// <summary>
        /// Gets whether the scenario is marked as active.
        /// </summary>
        public bool IsActive
        {
            get 
            { 
                return m_IsActive; 
            }
            set 
            { 
                m_IsActive = value;
                OnPropertyChanged("IsActive");
            }
        }

        /// <summary>
        /// Gets or sets whether the scenario is waiting to run.
        /// </summary>
        internal bool IsQueued
        {
            get { return m_IsQueued; }
            set { m_IsQueued = value; }
        }

        /// <summary>
        /// Gets or sets whether the scenario is running.
        /// </summary>
        internal bool IsRunning
        {
            get { return m_IsRunning; }
            set { m_IsRunning = value; }
        }

        /// <summary>
        /// Gets or sets the verbose level.
        /// </summary>
        internal int VerboseLevel
        {
            get { return m_VerboseLevel; }
            set { m_VerboseLevel = value; }
        }

        /// <summary>
        /// Gets the DataFeeds for this scenario.
        /// </summary>
        public DataFeedCollection DataFeeds
        {
            get { return m_DataFeeds; }
        }

        /// <summary>
        /// Gets the results for this scenario.
        /// </summary>
        public ScenarioCollection Results
        {
            get
            {
                // Created lazily on first read, so reading Results never returns null.
                if (m_Results == null)
                {
                    m_Results = new ScenarioCollection();
                }

                return m_Results;
            }
        }

        /// <summary>
        /// Gets the dependencies for this scenario.
        /// </summary>
        public ScenarioDependencyCollection Dependencies
        {
            get { return m_Dependencies; }
        }

        /// <summary>
        /// Gets a <see cref="DataSheet"/> of the specified name from this scenario.
        /// </summary>
        /// <param name="dataSheetName">
        /// A string that represents the name of the <see cref="DataSheet"/>.
        /// </param>
        /// <remarks>
        /// Searches the datafeeds for the table with the specified name and returns it.
        /// Returns null if a datafeed or table with the specified name is not found.
        /// </remarks>
        public DataSheet GetDataSheet(string dataSheetName)
        {
            return GetDataSheetInternal(dataSheetName);
        }

        /// <summary>
        /// Returns true if verbose logging is enabled.
        /// </summary>
        internal bool EnableVerboseLogging()
        {
            // The sheet is searched across all feeds by name; a missing sheet or missing row means
            // logging is off.
            DataSheet dataSheet = GetDataSheet("core_VerboseLogging");

            if (dataSheet == null)
            {
                return false;
            }

            DataRow dataRow = dataSheet.GetDataRow();
            return dataRow != null && CoreShared.GetDataBool(dataRow, "EnableVerboseLogging");
        }

        /// <summary>
        /// Determines if run performance statistics should be included in console logging 
        /// and if adding overall package statistics should be additionally enabled.
        /// </summary>
        internal bool IncludeRunPerformanceStatistics()
        {
            // Reads the same sheet as EnableVerboseLogging; a missing sheet or row yields false.
            DataSheet dataSheet = GetDataSheet("core_VerboseLogging");

            if (dataSheet == null)
            {
                return false;
            }

            DataRow dataRow = dataSheet.GetDataRow();
            return dataRow != null && CoreShared.GetDataBool(dataRow, "IncludeRunPerformanceStatistics");
        }

        /// <summary>
        /// Record a status message to the scenario log.
        /// </summary>
        public void RecordStatus(StatusType statusType, string statusMessage)
        {
            RecordStatusInternal(statusType, statusMessage);
        }

        /// <summary>
        /// Record a status message to the scenario log.
        /// </summary>
        public void RecordStatus(StatusType statusType, string statusMessage, params object[] args)
        {
            // Formatting uses the invariant culture so log text does not vary with the machine's
            // locale; braces in the message must be escaped as "{{" and "}}" when args are given.
            RecordStatusInternal(statusType, string.Format(CultureInfo.InvariantCulture, statusMessage, args));
        }

        /// <summary>
        /// Delete this scenario.
        /// </summary>
        internal void Delete()
        {
            Library.DeleteScenario(this);
        }

        /// <summary>
        /// Refreshes the DataFeeds defined for this scenario.
        /// </summary>
        /// <remarks>
        /// Ensures the DataFeeds have been created and are up to date with respect to the 
        /// installed packages.
        /// </remarks>
        internal void RefreshDataFeeds(DataStore store)
        {
            // Only scenario-scoped feed metadata from every installed package is collected; other
            // scopes are never feeds on a scenario.
            DataFeedMetaDataCollection globalMetaDataFeeds = new DataFeedMetaDataCollection();

            foreach (Package package in Library.Packages)
            {
                foreach (DataFeedMetaData df in package.DataFeedMetaData)
                {
                    if (df.DataScope == DataScope.Scenario)
                    {
                        globalMetaDataFeeds.Add(df);
                    }
                }
            }

            // Add any new global datafeeds
            foreach (DataFeedMetaData metaDataFeed in globalMetaDataFeeds)
            {
                // A feed is added only when its package has neither a general nor a resolution
                // status that is failed or missing, and only if no feed of that name exists yet.
                if (!DataFeeds.Contains(metaDataFeed.Name) && !metaDataFeed.Package.GeneralStatusFailedOrMissing() && !metaDataFeed.Package.ResolutionStatusFailedOrMissing())
                {
                    DataFeed df = Library.ReflectionCreateDataFeed(metaDataFeed, Project, this, store);
                    DataFeeds.Add(df);
                }
            }

            // Remove any datafeeds that are no longer in the global datafeed collection
            List<DataFeed> dataFeedsToRemove = new List<DataFeed>();

            foreach (DataFeed feed in DataFeeds)
            {
                // The same package status checks as the add step, so a feed whose package later
                // fails is dropped.
                if (!globalMetaDataFeeds.Contains(feed.Name) || feed.MetaData.Package.GeneralStatusFailedOrMissing() || feed.MetaData.Package.ResolutionStatusFailedOrMissing())
                {
                    dataFeedsToRemove.Add(feed);
                }
            }

            foreach (DataFeed feed in dataFeedsToRemove)
            {
                // Each removed feed is disposed before it leaves the collection so that its
                // resources are not orphaned.
                feed.Dispose();
                DataFeeds.Remove(feed);
            }
        }

        /// <summary>
        /// Adds default records to the tables of this scenario.
        /// </summary>
        internal void AddDefaultRecords(DataStore store)
        {
            foreach (DataFeed feed in DataFeeds)
            {
                foreach (DataSheet table in feed.DataSheets)
                {
                    table.AddDefaultRecords(store);
                }
            }
        }

        /// <summary>
        /// Returns true if scenario exists anywhere in the dependency hierarchy.
        /// </summary>
        internal bool DependencyExists(Scenario scenario)
        {
            // Walks the whole dependency graph depth first and skips deleted scenarios and their
            // branches; a cycle in the dependencies would recurse without end.
            foreach (Scenario dependency in Dependencies)
            {
                if (dependency == scenario && !dependency.IsDeleted)
                {
                    return true;
                }

                // Deleted dependencies are not followed, so anything reachable only through a
                // deleted scenario is not found.
                if (!dependency.IsDeleted && dependency.DependencyExists(scenario))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true if the scenario has a result dependency in the dependency hierarchy.
        /// </summary>
        internal bool ResultDependencyExists()
        {
            // True when any live dependency is a result, has a live non-failed result, or leads to
            // one further up.
            foreach (Scenario dependency in Dependencies)
            {
                if (!dependency.IsDeleted)
                {
                    // This is a result scenario
                    if (dependency.IsResult)
                    {
                        return true;
                    }

                    // Loop through the results - results are in a since collection because of the induced run sequence when a transformer is run
                    for (int i = dependency.Results.Count - 1; i >= 0; i--)
                    {
                        // The cast reaches the base Collection indexer, so i is a position in the
                        // list rather than a scenario id key.
                        Scenario result = ((Collection<Scenario>)dependency.Results)[i];

                        // First non failed result is used
                        if (!result.IsDeleted && result.RunStatus != RunStatus.Failure)
                        {
                            return true;
                        }
                    }

                    // Go up the hierarchy
                    if (dependency.ResultDependencyExists())
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true if the scenario has an immediate dependency in the dependency hierarchy.
        /// </summary>
        internal bool ImmediateDependencyExists(Scenario scenario)
        {
            // Checks the direct dependencies only, with no recursion; deleted entries never match.
            foreach (Scenario dependency in Dependencies)
            {
                if (dependency == scenario && !dependency.IsDeleted)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns all of the hierarchical dependencies of a scenario recursively.
        /// </summary>
        private static void GetDependencies(Scenario parent, ScenarioDependencyCollection dependencies)
        {
            // Results are added depth first, each new scenario in the order it is first reached;
            // repeats are not added again but their ancestors are still visited.
            foreach (Scenario dependency in parent.Dependencies)
            {
                if (!dependency.IsDeleted)
                {
                    if (!dependencies.Contains(dependency))
                    {
                        dependencies.Add(dependency);
                    }

                    GetDependencies(dependency, dependencies);
                }
            }
        }

        /// <summary>
        /// Returns the highest priority DataFeed table from a hierarchical list of results and assumes the datafeed data exists in the external data store.
        /// </summary>
        internal static DataFeed GetHighestPriorityInheritedDataFeed(Scenario scenario, string datafeedName)
        {
            // The order of allDependencies sets the priority: the first scenario with data for the
            // feed wins.
            ScenarioDependencyCollection allDependencies = new ScenarioDependencyCollection();
            GetDependencies(scenario, allDependencies);

            using (DataStore store = scenario.Library.CreateDataStore())
            {
                foreach (Scenario hierarchyScenario in allDependencies)
                {
                    // Every dependency must carry a feed with this name, since the result of the
                    // indexer is used without a null check.
                    DataFeed feed = hierarchyScenario.DataFeeds[datafeedName];

                    // Assume that the data already exists locally or in the external data store		
                    if (feed.HasDataCheckExternal(store))
                    {
                        // Unlike PrioritizeDataFeeds, this does not switch to the most recent
                        // result and does not check the ignore list.
                        return feed;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Prioritize datafeeds outside of a transaction
        /// </summary>
        internal static DataFeedCollection PrioritizeDataFeeds(Scenario scenario)
        {
            // Opens a store just for this call and disposes it before the collection is returned.
            using (DataStore store = scenario.Library.CreateDataStore())
            {
                return PrioritizeDataFeeds(scenario, store);
            }
        }

        /// <summary>
        /// Prioritize datafeeds within an existing transaction
        /// </summary>
        internal static DataFeedCollection PrioritizeDataFeeds(Scenario scenario, DataStore store)
        {
            List<string> allDataFeedNames = new List<string>();
            DataFeedCollection prioritizedDatafeeds = new DataFeedCollection();

            ScenarioDependencyCollection hierarchicalScenarios = new ScenarioDependencyCollection();
            GetDependencies(scenario, hierarchicalScenarios);

            // The scenario itself goes at position 0 so that its own data beats any dependency's
            // data.
            hierarchicalScenarios.Insert(0, scenario);

            // Only feed names on the scenario itself are resolved; feeds that exist only on a
            // dependency are ignored.
            foreach (DataFeed df in scenario.DataFeeds)
            {
                allDataFeedNames.Add(df.Name);
            }

            foreach (Scenario hierarchyScenario in hierarchicalScenarios)
            {
                // Walks backwards so that RemoveAt(i) does not shift the names still to be
                // visited.
                for (int i = allDataFeedNames.Count - 1; i >= 0; i--)
                {
                    DataFeed feed = hierarchyScenario.DataFeeds[allDataFeedNames[i]];

                    // For a dependency, its most recent result's feed is used in place of the
                    // dependency's own feed.
                    if (feed.Scenario != scenario)
                    {
                        feed = CoreShared.ChangeDataFeedForMostRecentResult(feed, store);
                    }

                    // A feed named in the ignore list is never taken from the hierarchy, not even
                    // from the scenario itself; it falls through to the fallback loop below.
                    if (feed.HasDataCheckExternal(store) && !scenario.IgnoreDependencies.ContainsKey(feed.Name))
                    {
                        prioritizedDatafeeds.Add(feed);
                        // Once resolved, a name is removed so that lower-priority scenarios cannot
                        // replace it.
                        allDataFeedNames.RemoveAt(i);
                    }
                }
            }

            // If the remaining datafeeds don't yet exist, but have a valid data schema, then show them
            foreach (string datafeedName in allDataFeedNames)
            {
                prioritizedDatafeeds.Add(scenario.DataFeeds[datafeedName]);
            }

            return prioritizedDatafeeds;
        }

        /// <summary>
        /// Event handler for when the depenency collection changes.
        /// </summary>
        private void m_Dependencies_CollectionChanged(object sender, EventArgs e)
        {
            // Any add, remove or reorder of dependencies marks the scenario as changed.
            Changes.Add(new ChangeRecord(this, "Dependencies"));
        }

        /// <summary>
        /// Gets the dictionary of datsheet names that will be ignored when resolving cross scenario dependencies.
        /// </summary>
        internal Dictionary<string, bool> IgnoreDependencies
        {
            get { return m_IgnoreDependencies; }
        }

        /// <summary>
        /// Serializes the collections of datafeed names for the ignore dependencies feature.
        /// </summary>
        internal string SerializeIgnoreDependencies()
        {
            StringBuilder datafeedNames = new StringBuilder();

            // For example, keys "A" and "B" become "A,B,"; the trailing comma is trimmed below to
            // give "A,B".
            foreach (string datafeedName in m_IgnoreDependencies.Keys)
            {
                datafeedNames.AppendFormat("{0}{1}", datafeedName, ',');
            }

            string returnValue = datafeedNames.ToString().TrimEnd(new char[] { ',' });

            // No ignored names gives null, not an empty string, which round-trips through
            // DeserializeIgnoreDependencies.
            if (string.IsNullOrWhiteSpace(returnValue))
            {
                return null;
            }
            else
            {
                return returnValue;
            }
        }

        /// <summary>
        /// Deserializes the collection of datafeed names for the ignore dependencies feature.
        /// </summary>
        internal void DeserializeIgnoreDependencies(string datafeedNames)
        {
            // The old set is always replaced, even when the input is null.
            m_IgnoreDependencies = new Dictionary<string, bool>();

            // Null means no ignored names, but a blank or whitespace-only string is rejected
            // below.
            if (datafeedNames == null)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(datafeedNames))
            {
                CoreShared.ThrowArgumentException("The ignore dependencies data is not valid: (null)");
            }

            // Names are not unescaped, so a name containing a comma cannot round-trip through this
            // format.
            string[] datafeedList = datafeedNames.Split(new char[] { ',' });

            foreach (string datafeedName in datafeedList)
            {
                // Empty entries such as in "A,,B", and any duplicate names, make
                // AddIgnoreDependency throw.
                AddIgnoreDependency(datafeedName);
            }
        }

        /// <summary>
        /// Adds the specified datafeed name to the ignore dependencies collection.
        /// </summary>
        internal void AddIgnoreDependency(string datafeedName)
        {
            if (string.IsNullOrWhiteSpace(datafeedName))
            {
                CoreShared.ThrowArgumentException("The ignore dependencies Datasheet name is not valid: (null)");
            }

            // Names are stored trimmed, so " A" and "A" are treated as the same entry.
            string trimmedDatafeedName = datafeedName.Trim();

            if (m_IgnoreDependencies.ContainsKey(trimmedDatafeedName))
            {
                CoreShared.ThrowArgumentException("The Datasheet is already in the ignored list: {0}", trimmedDatafeedName);
            }

            m_IgnoreDependencies.Add(trimmedDatafeedName, true);
        }

        /// <summary>
        /// Removes the specified datafeed name from the ignore dependencies collection.
        /// </summary>
        internal void RemoveIgnoreDependency(string datafeedName)
        {
            if (string.IsNullOrWhiteSpace(datafeedName))
            {
                CoreShared.ThrowArgumentException("The ignore dependencies Datasheet name is not valid: (null)");
            }

            // Unlike AddIgnoreDependency, the name is not trimmed here, so it must match the
            // stored key exactly.
            if (!m_IgnoreDependencies.ContainsKey(datafeedName))
            {
                CoreShared.ThrowArgumentException("The Datasheet is not in the ignored list: {0}", datafeedName);
            }

            m_IgnoreDependencies.Remove(datafeedName);
        }

        /// <summary>
        /// Removes data feed names from the ignore dependencies collection that no longer exist in the datafeed collection.
        /// </summary>
        internal void RefreshIgnoreDependencies()
        {
            List<string> namesToRemove = new List<string>();

            // Names to remove are gathered first because the dictionary cannot change while its
            // keys are enumerated.
            foreach (string name in m_IgnoreDependencies.Keys)
            {
                if (!m_DataFeeds.Contains(name))
                {
                    namesToRemove.Add(name);
                }
            }

            foreach (string name in namesToRemove)
            {
                m_IgnoreDependencies.Remove(name);
            }
        }

        /// <summary>
        /// Updates the display name of this scenario.
        /// </summary>
        /// <remarks>
        /// The display name is a special format used in both the UI and the console.
        /// </remarks>
        private void UpdateDisplayName()
        {
            UpdateDisplayName(Name);
        }

        /// <summary>
        /// Updates the display name of this scenario.
        /// </summary>
        /// <remarks>
        /// The display name is a special format used in both the UI and the console.
        /// </remarks>
        private void UpdateDisplayName(string name)
        {
            // For example, Id 12 and name "Base" give "[12] Base".
            m_LabelFormat = string.Format(CultureInfo.InvariantCulture, "[{0}] {1}", Id, name);
        }

        /// <summary>
        /// Gets the first data sheet with the specified name.
        /// </summary>
        /// <remarks>
        /// This method is a convenience method for accessing a data sheet by name, but it must loop 
        /// over all data feeds and hence there is some overhead involved.
        /// </remarks>
        private DataSheet GetDataSheetInternal(string dataSheetName)
        {
            // Feeds are checked in collection order, so if two feeds hold a sheet with the same
            // name, the first one wins.
            foreach (DataFeed df in DataFeeds)
            {
                if (df.DataSheets.Contains(dataSheetName))
                {
                    return df.DataSheets[dataSheetName];
                }
            }

            return null;
        }

        /// <summary>
        /// Record a status message to the scenario log.
        /// </summary>
        private void RecordStatusInternal(StatusType statusType, string statusMessage)
        {
            // Uses the same lock as RunLog, so a reader never sees a half-appended message.
            lock (m_RunLogLock)
            {
                string prefix;

                if (statusType == StatusType.Warning)
                {
                    prefix = SCENARIO_LOG_PREFIX_WARNING;

                    // Status only moves up in severity: Information never overrides Warning or
                    // Failure, and Warning never overrides Failure.
                    if (RunStatus != RunStatus.Failure)
                    {
                        RunStatus = RunStatus.Warning;
                    }
                }
                else if(statusType == StatusType.Information)
                {
                    prefix = SCENARIO_LOG_PREFIX_INFORMATION;

                    if (RunStatus != RunStatus.Failure && RunStatus != RunStatus.Warning)
                    {
                        RunStatus = RunStatus.Information;
                    }
                }
                else if (statusType == StatusType.Status)
                {
                    // Plain Status messages add no prefix and leave RunStatus unchanged.
                    prefix = null;
                }
                else
                {
                    // Any other status type is treated as a failure and always sets Failure.
                    prefix = SCENARIO_LOG_PREFIX_FAILURE;
                    RunStatus = RunStatus.Failure;
                }

                if (prefix != null)
                {
                    statusMessage = prefix + " " + statusMessage;
                }

                // Messages are separated by line breaks; a message that is exactly a newline is
                // appended as is, giving one blank line rather than two.
                if (m_RunLog.Length > 0 && statusMessage != Environment.NewLine)
                {
                    statusMessage = Environment.NewLine + statusMessage;
                }
                
                m_RunLog.Append(statusMessage);

                if (VerboseLevel >= 1)
                {
                    try
                    {
                        // TrimStart(null) removes the leading newline and any other leading
                        // whitespace, so console lines start flush.
                        Console.Out.WriteLine(statusMessage.TrimStart(null));
                    }
                    catch
                    {
                        // Do nothing - the parent console process may have been killed and the child process is still executing
                    }
                }
            }
        }

        /// <summary>
        /// Sets whether this scenario is a result scenario.
        /// </summary>
        internal void SetIsResult(bool value)
        {
            m_IsResult = value;
        }
    }
}
