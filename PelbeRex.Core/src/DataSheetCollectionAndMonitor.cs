using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Xml.Serialization;

namespace PelbeRex.Core
{
    /// <summary>
    /// A collection of data sheet objects.
    /// </summary>
    public sealed class DataSheetCollection : KeyedCollection<string, DataSheet>
    {
        /// <summary>
        /// Creates a new collection.
        /// </summary>
        /// <remarks>
        /// The constructor is internal to prevent direct instantiation.
        /// </remarks>
        internal DataSheetCollection() : base(StringComparer.OrdinalIgnoreCase) { }

        /// <summary>
        /// Gets the unique identifier (key) for an data sheet.
        /// </summary>
        /// <param name="item">The data sheet to get the key from.</param>
        /// <returns>
        /// The unique identifier (key) for an data sheet.
        /// </returns>
        protected override string GetKeyForItem(DataSheet item)
        {
            // Keys compare without regard to case, so two sheets whose names differ only in case
            // cannot both be held.
            return item.Name;
        }

        /// <summary>
        /// Inserts a data sheet into the collection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which item should be inserted.</param>
        /// <param name="item">The DataSheet object to insert.</param>
        protected override void InsertItem(int index, DataSheet item)
        {
            // A null sheet is refused here because the key selector reads its name and would
            // otherwise fail less clearly.
            if (item == null)
            {
                CoreShared.ThrowArgumentException(Properties.Resources.CORE_DATA_SHEET_NOT_VALID);
            }

            base.InsertItem(index, item);
        }
    }

    /// <summary>
    /// Monitors the contents of a data sheet for changes (and executes a callback when a change occurs).
    /// </summary>
    public class DataSheetMonitor : IDisposable
    {
        /// <summary>
        /// Creates a new monitor for a project data feed.
        /// </summary>
        /// <param name="project">The Project object to monitor.</param>
        /// <param name="dataSheetName">The name or display name of the data sheet to monitor.</param>
        /// <param name="handler">The delegate to call when a change occurs.</param>
        public DataSheetMonitor(Project project, string dataSheetName, DataSheetMonitorCallback handler)
        {
            // The sheet is looked up once at construction; a sheet added to the feed later is not
            // picked up by this monitor.
            this.Initialize(dataSheetName, project.DataFeeds, handler);
        }

        /// <summary>
        /// Creates a new monitor for a library data feed.
        /// </summary>
        /// <param name="library">The Library object to monitor.</param>
        /// <param name="dataSheetName">The name or display name of the data sheet to monitor.</param>
        /// <param name="handler">The delegate to call when a change occurs.</param>
        public DataSheetMonitor(Library library, string dataSheetName, DataSheetMonitorCallback handler)
        {
            this.Initialize(dataSheetName, library.DataFeeds, handler);
        }

        /// <summary>
        /// Called when the monitor is being obtained or disposed.
        /// </summary>
        /// <param name="disposing">If <c>true</c>, we are disposing (and not finalizing).</param>
        protected virtual void Dispose(bool disposing)
        {
            // Unsubscribing is what lets the monitor be collected; without it the sheet's events
            // keep the monitor and its callback alive.
            if (disposing && !m_IsDisposed)
            {
                if (m_Sheet != null)
                {
                    // The handler is detached from the same three events that were attached in
                    // Initialize, so the two lists must be kept in step.
                    m_Sheet.RowsAdded -= this.ChangeHandler;
                    m_Sheet.RowsModified -= this.ChangeHandler;
                    m_Sheet.RowsDeleted -= this.ChangeHandler;
                }

                m_IsDisposed = true;
            }
        }

        /// <summary>
        /// Gets the monitored data sheet.
        /// </summary>
        public DataSheet DataSheet
        {
            get
            {
                return m_Sheet;
            }
        }

        /// <summary>
        /// Disposes the monitor.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Invokes the user-supplied callback with the contents of the monitored data sheet.
        /// </summary>
        public void Invoke()
        {
            this.InvokeHandler();
        }

        private void ChangeHandler(object sender, DataSheetRowEventArgs e)
        {
            this.InvokeHandler();
        }

        private void InvokeHandler()
        {
            // Only the single row is read, which is why Initialize refuses sheets that are not
            // single row.
            DataRow r = m_Sheet.GetDataRow();
            DataSheetMonitorEventArgs args = new DataSheetMonitorEventArgs(m_Sheet);

            // Primary key columns are skipped, so the callback sees only the values a user can
            // set.
            foreach (DataSheetColumn c in m_Sheet.Columns)
            {
                if (!c.IsPrimaryKey)
                {
                    // A missing row and a database null both reach the callback as null, so an
                    // empty sheet gives every column a null value.
                    if (r == null || r[c.Name] == DBNull.Value)
                    {
                        args.AddValue(c.Name, null);
                    }
                    else
                    {
                        args.AddValue(c.Name, r[c.Name]);
                    }
                }
            }

            // Any exception from the callback is swallowed, so a failing handler cannot break the
            // row change that raised the event.
            try
            {
                m_Handler(args);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Checks run before any event is attached, so a failed construction leaves no handler on
        /// the sheet.
        /// </summary>
        private void Initialize(string dataSheetName, DataFeedCollection dataFeeds, DataSheetMonitorCallback handler)
        {
            if (String.IsNullOrWhiteSpace(dataSheetName))
            {
                CoreShared.ThrowArgumentException("The data sheet name is not valid.");
            }

            if (handler == null)
            {
                CoreShared.ThrowArgumentException("The handler is not valid.");
            }

            m_Handler = handler;
            // The name given may be either the name or the display name, as the constructor
            // documentation states.
            m_Sheet = dataFeeds.GetDataSheet(dataSheetName);

            if (m_Sheet == null)
            {
                CoreShared.ThrowArgumentException("The data sheet was not found.");
            }

            if (!m_Sheet.IsSingleRow)
            {
                CoreShared.ThrowArgumentException("A 'single row' data sheet is required.");
            }

            //Setup event handlers
            m_Sheet.RowsAdded += this.ChangeHandler;
            // Adds, edits and deletes all lead to the same full re-read of the row.
            m_Sheet.RowsModified += this.ChangeHandler;
            m_Sheet.RowsDeleted += this.ChangeHandler;
        }

        private DataSheet m_Sheet;
        private DataSheetMonitorCallback m_Handler;
        private bool m_IsDisposed;
    }

    /// <summary>
    /// A collection of data sheet monitors.
    /// </summary>
    public class DataSheetMonitorCollection : Collection<DataSheetMonitor>
    {
        /// <summary>
        /// Creates a new collection.
        /// </summary>
        /// <remarks>
        /// The constructor is internal to prevent direct instantiation.
        /// </remarks>
        internal DataSheetMonitorCollection() { }
    }
}
