using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace PelbeRex.Core
{
    /// <summary>
    /// Represents a table of data stored in memory with fast lookups.
    /// </summary>
    /// <remarks>
    /// <para>
    /// ADO.NET performance suffers when looking up values in an in-memory
    /// DataTable.  The ValidationTable class enhances the performance of
    /// frequent lookups by caching the foreign key values (keys) and their
    /// associated names in memory.  Although ValidationTable can hold any
    /// arbitrary data, it is commonly used to cache foreign key values from the
    /// database.  In these cases, ValidationTable's ValueMember property
    /// corresponds to the foreign key value (key), and the DisplayMember
    /// property corresponds to the foreign name.
    /// </para>
    /// <para>
    /// ValidationTable expects a DataTable that contains an Int32 column for the
    /// value member (e.g. <see cref="ValueMember" />), and a String column for
    /// the display member (e.g. <see cref="DisplayMember" />).  Furthermore, the
    /// value member must be Unique.  ValidationTable does not enforce these
    /// constraints, so it is up to the client to ensure that they are met.
    /// </para>
    /// <para>
    /// ValidationTable optionally sorts its rows according to the <see
    /// cref="DisplayMember" />.  Note that it is the client's responsibility to guarantee
    /// that the <see cref="DisplayMember" /> column conforms to the underlying
    /// database schema because ValidationTable cannot validate the contents of a
    /// DataTable against its schema.
    /// </para>
    /// <para>
    /// Call Dispose as soon as the ValidationTable is no longer needed so that
    /// it is unhooked from the events of its data source.
    /// </para>
    /// </remarks>
    /// <seealso cref="DataSheet"/>
    public sealed class ValidationTable : IDisposable
    {
        /// <summary>
        /// The source table is shared with its owner and is never copied; the caches below mirror
        /// its non-deleted rows and are rebuilt lazily when the dirty flags are set.
        /// </summary>
        private readonly DataTable m_dataSource;
        private readonly string m_valueMember;
        private readonly string m_displayMember;
        /// <summary>
        /// Key to name cache, rebuilt by RefreshDisplayNames. A duplicate key in the source makes
        /// Dictionary.Add throw during the rebuild.
        /// </summary>
        private readonly Dictionary<int, string> m_displayNames = new Dictionary<int, string>();
        /// <summary>
        /// Name to key cache, rebuilt by RefreshValues. Names are compared case-sensitively, and a
        /// duplicate name throws during the rebuild.
        /// </summary>
        private readonly Dictionary<string, int> m_values = new Dictionary<string, int>();
        /// <summary>
        /// The two caches are flagged separately so a lookup in one direction never pays for
        /// rebuilding the other.
        /// </summary>
        private bool m_refreshDisplayNames;
        private bool m_refreshValues;
        private bool m_disposed;
        /// <summary>
        /// Created on first use of SortedView and owned by this object; it is disposed in
        /// DisposeImpl.
        /// </summary>
        private DataView m_sortedView;
        private readonly SortOrder m_sortOrder = SortOrder.Ascending;

        /// <summary>
        /// Initializes a new instance of ValidationTable.
        /// </summary>
        /// <param name="dataSource">A data source with at least two columns.</param>
        /// <param name="valueMember">The name of the value member column (e.g. the key column).</param>
        /// <param name="displayMember">The name of the value display column.</param>
        public ValidationTable(DataTable dataSource, string valueMember, string displayMember)
            : this(dataSource, valueMember, displayMember, SortOrder.Ascending)
        {
        }
		
        /// <summary>
        /// Initializes a new instance of ValidationTable.
        /// </summary>
        /// <param name="dataSource">A data source with at least two columns.</param>
        /// <param name="valueMember">The name of the value member column (e.g. the key column).</param>
        /// <param name="displayMember">The name of the value display column.</param>
		/// <param name="sortMode">The table sorting mode.</param>
        public ValidationTable(DataTable dataSource, string valueMember, string displayMember, SortOrder sortMode)
        {
            // Validate arguments.

            if (dataSource == null)
                CoreShared.ThrowArgumentException(Properties.Resources.CORE_DATA_SOURCE_NOT_VALID);

            // Only null is rejected here; an empty table name passes.
            if (dataSource.TableName == null)
                CoreShared.ThrowArgumentException(Properties.Resources.CORE_DATA_TABLE_NAME_NOT_VALID);

            if (string.IsNullOrEmpty(valueMember))
                CoreShared.ThrowArgumentException(Properties.Resources.CORE_VALUE_MEMBER_NOT_VALID);

            if (string.IsNullOrEmpty(displayMember))
                CoreShared.ThrowArgumentException(Properties.Resources.CORE_DISPLAY_MEMBER_NOT_VALID);

            // Set properties.

            m_dataSource = dataSource;
            m_valueMember = valueMember;
            m_displayMember = displayMember;
            // This overwrites the field initializer, so the Ascending default only applies through
            // the three-argument constructor.
            m_sortOrder = sortMode;

            // Hook into data source events.

            m_dataSource.RowChanged += DataSourceRowChangedHandler;
            m_dataSource.RowDeleted += DataSourceRowDeletedHandler;
            m_dataSource.ColumnChanged += DataSourceColumnChangedHandler;
            m_dataSource.TableCleared += DataSourceTableClearedHandler;

            // The caches are empty initially.

            m_refreshDisplayNames = true;
            m_refreshValues = true;
        }

        /// <summary>
        /// Gets the data source of the validation table.
        /// </summary>
        public DataTable DataSource
        {
            get
            {
                return m_dataSource;
            }
        }

        /// <summary>
        /// Gets the name of the value member column.
        /// </summary>
        public string ValueMember
        {
            get
            {
                return m_valueMember;
            }
        }

        /// <summary>
        /// Gets the name of the display column.
        /// </summary>
        public string DisplayMember
        {
            get
            {
                return m_displayMember;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the ValidationTable is sorted.
        /// </summary>
        /// <value>
        /// <para>
        /// The SortOrder property returns SortOrder.Ascending if the ValidationTable
        /// sorts DisplayMember in ascending order (A-Z), SortOrder.Descending if the
        /// ValidationTable sorts DisplayMember member in descending order (Z-A), or
        /// SortOrder.None if it is not currently sorted.
        /// </para>
        /// <para>
        /// Use the <see cref="SortedView" /> property to obtain a DataView that
        /// maintains the table's sort order.
        /// </para>
        /// </value>
        public SortOrder SortOrder
        {
            get
            {
                return m_sortOrder;
            }
        }

        /// <summary>
        /// Gets a DataView based upon the underlying DataTable, with the DataView
        /// sorted according to the current SortOrder.
        /// </summary>
        /// <value>
        /// Returns an unsorted DataView if the table is not sorted; returns a DataView
        /// sorted by DisplayMember otherwise.
        /// </value>
        public DataView SortedView
        {
            get
            {
                // The sort order is read only once, when the view is created. Because m_sortOrder
                // is readonly, the view never has to be rebuilt.
                if (m_sortedView == null)
                {
                    m_sortedView = new DataView(m_dataSource, null, GetSortOption(), DataViewRowState.CurrentRows);
                }

                return m_sortedView;
            }
        }

        /// <summary>
        /// Releases resources associated with this validation table.
        /// </summary>
        public void Dispose()
        {
            DisposeImpl(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Determines whether the DisplayMember contains the specified name.
        /// </summary>
        /// <param name="name">The name being tested.</param>
        /// <returns>
        /// true if the DisplayMember contains the specified name; otherwise, false.
        /// </returns>
        /// <remarks>
        /// This method refreshes the cache of DisplayMember names, at most, once
        /// after changes to DataSource are detected.
        /// </remarks>
        public bool ContainsValue(string name)
        {
            if (m_refreshValues)
            {
                RefreshValues();
            }

            // A null name makes Dictionary.ContainsKey throw ArgumentNullException.
            return m_values.ContainsKey(name);
        }

        /// <summary>
        /// Gets the value corresponding to the given DisplayMember name.
        /// </summary>
        /// <param name="name">The name being looked up.</param>
        /// <returns>
        /// The value with the given DisplayMember name.
        /// </returns>
        /// <exception cref="ArgumentException">
        /// The name could not be found.
        /// </exception>
        /// <remarks>
        /// This method refreshes the cache of DisplayMember names, at most, once
        /// after changes to DataSource are detected.
        /// </remarks>
        public int GetValue(string name)
        {
            if (m_refreshValues)
            {
                RefreshValues();
            }

            if (m_values.ContainsKey(name))
            {
                return m_values[name];
            }
            else
            {
                // ThrowArgumentException always throws; the return below only satisfies the
                // compiler.
                CoreShared.ThrowArgumentException(Properties.Resources.CORE_VALIDATION_TABLE_MISSING_NAME);

                return -1;
            }
        }

        /// <summary>
        /// Determines whether the ValueMember contains the specified key.
        /// </summary>
        /// <param name="value">The integer key being tested.</param>
        /// <returns>
        /// true if the ValueMember contains the specified key; otherwise, false.
        /// </returns>
        /// <remarks>
        /// This method refreshes the cache of ValueMember names, at most, once
        /// after changes to DataSource are detected.
        /// </remarks>
        public bool ContainsDisplayName(int value)
        {
            if (m_refreshDisplayNames)
            {
                RefreshDisplayNames();
            }

            return m_displayNames.ContainsKey(value);
        }

        /// <summary>
        /// Gets the name corresponding to the given key (ValueMember).
        /// </summary>
        /// <param name="value">The key being looked up.</param>
        /// <returns>
        /// The name corresponding to the given key.
        /// </returns>
        /// <exception cref="ArgumentException">
        /// The key could not be found.
        /// </exception>
        /// <remarks>
        /// This method refreshes the cache of ValueMember names, at most, once
        /// after changes to DataSource are detected.
        /// </remarks>
        public string GetDisplayName(int value)
        {
            if (m_refreshDisplayNames)
            {
                RefreshDisplayNames();
            }

            if (m_displayNames.ContainsKey(value))
            {
                return m_displayNames[value];
            }
            else
            {
                CoreShared.ThrowArgumentException(Properties.Resources.CORE_VALIDATION_TABLE_MISSING_VALUE);

                return null;
            }
        }

        // Refreshes the internal cache of ValueMember names.

        private void RefreshDisplayNames()
        {
            m_displayNames.Clear();

            foreach (DataRow row in m_dataSource.Rows)
            {
                // Deleted rows stay in Rows until AcceptChanges, and reading their fields throws,
                // so they are skipped. Detached rows are never in Rows.
                if (row.RowState != DataRowState.Deleted)
                {
                    // A DBNull key makes Convert.ToInt32 throw, while a DBNull name becomes an
                    // empty string.
                    m_displayNames.Add(Convert.ToInt32(row[ValueMember], CultureInfo.InvariantCulture),
                        Convert.ToString(row[DisplayMember], CultureInfo.InvariantCulture));
                }
            }

            // The flag is cleared only after a full pass. If Add throws on a duplicate, the flag
            // stays set and the next lookup retries the rebuild.
            m_refreshDisplayNames = false;
        }

        // Refreshes the internal cache of DisplayMember names.

        private void RefreshValues()
        {
            m_values.Clear();

            foreach (DataRow row in m_dataSource.Rows)
            {
                if (row.RowState != DataRowState.Deleted)
                {
                    // Two rows sharing a display name make Add throw here, even though the value
                    // member is the only column required to be unique.
                    m_values.Add(Convert.ToString(row[DisplayMember], CultureInfo.InvariantCulture),
                        Convert.ToInt32(row[ValueMember], CultureInfo.InvariantCulture));
                }
            }

            m_refreshValues = false;
        }

        private string GetSortOption()
        {
            // A null sort string gives an unsorted DataView.
            if (this.SortOrder == SortOrder.None)
            {
                return null;
            }
            else if (this.SortOrder == SortOrder.Ascending)
            {
                // Example: a display member named Name gives the sort string "Name ASC". A column
                // name containing spaces would need brackets for DataView to parse it.
                return DisplayMember + " ASC";
            }
            else
            {
                return DisplayMember + " DESC";
            }
        }

        // Disposes of this object's resources.

        private void DisposeImpl(bool disposing)
        {
            if (disposing)
            {
                // The m_disposed guard makes repeated Dispose calls harmless and keeps the
                // handlers from being removed twice.
                if (!m_disposed)
                {
                    if (m_sortedView != null)
                    {
                        m_sortedView.Dispose();
                        m_sortedView = null;
                    }

                    // Unhook event handlers.

                    m_dataSource.RowChanged -= DataSourceRowChangedHandler;
                    m_dataSource.RowDeleted -= DataSourceRowDeletedHandler;
                    m_dataSource.ColumnChanged -= DataSourceColumnChangedHandler;
                    m_dataSource.TableCleared -= DataSourceTableClearedHandler;

                    m_disposed = true;
                }
            }
        }

        // Row changed event.

        private void DataSourceRowChangedHandler(object sender, DataRowChangeEventArgs args)
        {
            // If rows were added or rolled back, refresh local caches.

            if (args.Action == DataRowAction.Add || args.Action == DataRowAction.Rollback)
            {
                m_refreshDisplayNames = true;
                m_refreshValues = true;
            }
        }

        // Row deleted event.

        private void DataSourceRowDeletedHandler(object sender, DataRowChangeEventArgs args)
        {
            // If rows were deleted, refresh local caches.

            m_refreshDisplayNames = true;
            m_refreshValues = true;
        }

        // Column changed event.

        private void DataSourceColumnChangedHandler(object sender, DataColumnChangeEventArgs args)
        {
            // Detect changes to DisplayMember or ValueMember.

            if ((args.Column.ColumnName == DisplayMember || args.Column.ColumnName == ValueMember) && args.Row.RowState != DataRowState.Detached)
            {
                m_refreshDisplayNames = true;
                m_refreshValues = true;
            }
        }

        // TableCleared event.

        private void DataSourceTableClearedHandler(object sender, DataTableClearEventArgs args)
        {
            // If the table was cleared, refresh local caches.

            m_refreshDisplayNames = true;
            m_refreshValues = true;
        }
    }
}
