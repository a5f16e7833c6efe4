using System;
using System.Globalization;

namespace PelbeRex.Core
{
    /// <summary>
    /// Provides an abstract base class for a data feed.
    /// </summary>
    public abstract class DataFeed : IDisposable
    {
        private Session mSession;
        private Library mLibrary;
        private Project mProject;
        private Scenario mScenario;
        private DataFeedMetaData mMetaData;
        private string mDisplayName;
        private TagCollection mTags;
        private readonly DataSheetCollection mDataSheets = new();
        private readonly DataSheetMonitorCollection monitors = new();
        private bool mIsDisposed;

        /// <summary>
        /// Initializes the type.
        /// </summary>
        /// <param name="session"></param>
        /// <param name="library"></param>
        /// <param name="project"></param>
        /// <param name="scenario"></param>
        /// <param name="metaData"></param>
        internal void InitType(Session session, Library library, Project project, Scenario scenario, DataFeedMetaData metaData)
        {
            mSession = session;
            mLibrary = library;
            mProject = project;
            mScenario = scenario;
            mMetaData = metaData;
            // Starts as the metadata name; a monitored display-name sheet may overwrite it later.
            mDisplayName = metaData.DisplayName;
        }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return mDisplayName;
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Cleanup runs only on the managed path and only once; monitors are released before sheets
        /// so no callback fires on a disposed sheet.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (!mIsDisposed)
                {
                    // Monitors go first so a sheet change during teardown cannot call
                    // OnDataSheetChanged on a half-disposed feed.
                    ClearSheetMonitors();

                    foreach (DataSheet dataSheet in DataSheets)
                    {
                        dataSheet.Dispose();
                    }

                    mIsDisposed = true;
                }
            }
        }
        #endregion

        /// <summary>
        /// Gets a value indicating whether the object has been disposed.
        /// </summary>
        public bool IsDisposed => mIsDisposed;

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name => mMetaData.Name;

        /// <summary>
        /// Gets the display name.
        /// </summary>
        public string DisplayName
        {
            get => mDisplayName;
            set => mDisplayName = value;
        }

        /// <summary>
        /// Gets the session.
        /// </summary>
        public Session Session => mSession;

        /// <summary>
        /// Gets the library.
        /// </summary>
        public Library Library => mLibrary;

        /// <summary>
        /// Gets the project.
        /// </summary>
        public Project Project => mProject;

        /// <summary>
        /// Gets the scenario.
        /// </summary>
        public Scenario Scenario => mScenario;

        /// <summary>
        /// Gets the meta-data.
        /// </summary>
        internal DataFeedMetaData MetaData => mMetaData;

        /// <summary>
        /// Gets the data-sheet collection.
        /// </summary>
        public DataSheetCollection DataSheets => mDataSheets;

        /// <summary>
        /// Gets data-sheet monitors.
        /// </summary>
        public DataSheetMonitorCollection DataSheetMonitors => monitors;

        /// <summary>
        /// Gets the data scope.
        /// </summary>
        public DataScope DataScope => mMetaData.DataScope;

        /// <summary>
        /// Gets the tag collection.
        /// </summary>
        public TagCollection Tags
        {
            get
            {
                // Created lazily on first read, so feeds that never use tags allocate no
                // collection.
                mTags ??= [];

                return mTags;
            }
        }

        /// <summary>
        /// Gets the specified data-sheet.
        /// </summary>
        /// <param name="dataSheetName"></param>
        /// <returns></returns>
        public DataSheet GetDataSheet(string dataSheetName)
        {
            // Returns null rather than throwing when the sheet is absent, so callers must check
            // for null.
            if (DataSheets.Contains(dataSheetName))
            {
                return DataSheets[dataSheetName];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Implements an event-handler for the DataFeedsRefreshed event.
        /// </summary>
        /// <param name="store"></param>
        protected internal virtual void OnDataFeedsRefreshed(DataStore store)
        {
            // Each refresh throws away all monitors and builds them again, so monitors from an
            // earlier store never pile up.
            RefreshDataFeed();
        }

        /// <summary>
        /// Sets a data-sheet monitor.
        /// </summary>
        /// <param name="dataSheetName"></param>
        /// <param name="handler"></param>
        /// <param name="invokeNow"></param>
        protected internal void MonitorDataSheet(string dataSheetName, DataSheetMonitorCallback handler, bool invokeNow)
        {
            DataSheetMonitor monitor = null;

            // A project sheet wins over a library sheet with the same name; if neither exists, the
            // monitor is still bound to the library.
            if (Project.GetDataSheet(dataSheetName) != null)
            {
                monitor = new DataSheetMonitor(Project, dataSheetName, handler);
            }
            else
            {
                monitor = new DataSheetMonitor(Library, dataSheetName, handler);
            }

            monitors.Add(monitor);

            // With invokeNow false the handler waits for the next change or an explicit invoke.
            if (invokeNow) monitor.Invoke();
        }

        /// <summary>
        /// Processes an event handler for the DataSheetChanged event.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnDataSheetChanged(DataSheetMonitorEventArgs e)
        {
            // Only feeds whose metadata names a display-name source take their display name from
            // sheet data.
            if (mMetaData.DisplayNameSource != null)
            {
                // The current display name is passed as the fallback, so the name stays the same
                // if the sheet has no value.
                DisplayName = Convert.ToString(e.GetValue(mMetaData.DisplayNameColumn, DisplayName, MetaData.DisplayNameFormat), CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Returns a value indicating whether the provider has data.
        /// </summary>
        /// <param name="store"></param>
        /// <returns></returns>
        internal bool HasData(DataStore store)
        {
            // True as soon as one sheet has data; a feed with no sheets returns false.
            foreach (DataSheet sheet in DataSheets)
            {
                if (sheet.HasData(store))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns a value indicating whether the provider has data.
        /// </summary>
        /// <param name="store"></param>
        /// <returns></returns>
        internal bool HasDataCheckExternal(DataStore store)
        {
            foreach (DataSheet sheet in DataSheets)
            {
                if (sheet.HasDataCheckExternal(store))
                {
                    return true;
                }
            }

            return false;
        }

        private void ResetSheetMonitor()
        {
            // Clearing first keeps repeated refreshes from adding a second monitor for the same
            // source sheet.
            ClearSheetMonitors();

            if (mMetaData.DisplayNameSource != null)
            {
                // Guards against duplicates when a subclass has already monitored the display-name
                // source.
                if (!CoreShared.DataSheetIsMonitored(mMetaData.DisplayNameSource, DataSheetMonitors))
                {
                    MonitorDataSheet(mMetaData.DisplayNameSource, OnDataSheetChanged, false);
                }
            }
        }

        private void ClearSheetMonitors()
        {
            foreach (DataSheetMonitor monitor in monitors)
            {
                monitor.Dispose();
            }

            // Clear after disposing each monitor; the collection cannot be cleared during the
            // foreach without breaking enumeration.
            monitors.Clear();
        }

        private void InvokeSheetMonitors()
        {
            foreach (DataSheetMonitor monitor in monitors)
            {
                monitor.Invoke();
            }
        }

        private void RefreshDataFeed()
        {
             // Rebuild first, then invoke, so the display name is read at once from the current
             // data rather than waiting for a change.
             ResetSheetMonitor();
             InvokeSheetMonitors();
        }
    }
}
