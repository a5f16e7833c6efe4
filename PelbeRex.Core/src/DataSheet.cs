namespace PelbeRex.Core
{
    using System;
    using System.IO;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Represents the base functionality for a PelbeRex datasheet.
    /// </summary>
    public abstract class DataSheet : IDisposable
    {
        #region Fields

        private DataSheetMetaData _metaData;
        private DataFeed _datafeed;
        private DataSheetColumnCollection _columns = new DataSheetColumnCollection();
        private DataTable _data;
        private string _displayName;
        private DataSheetColumn _primaryKeyColumn = null;
        private ValidationTable _validationTable;
        private ChangeRecordCollection _changes = null;
        /// <summary>
        /// Holds the visible row count taken in BeginAddRows or BeginDeleteRows. EndAddRows and
        /// EndDeleteRows compare against it to tell whether the sheet went from empty to non-empty,
        /// or back to empty. BeginAddRows and BeginDeleteRows both overwrite it, so a Begin/End
        /// pair must not be interleaved with the other kind.
        /// </summary>
        private int _rowCount; // Used for add rows
        /// <summary>
        /// True only while _data holds a table loaded with the library row limit. A sheet in this
        /// state refuses to save, and the next full load drops it.
        /// </summary>
        private bool _isRowLimitApplied;
        private bool _isDeleted;
        private bool _isDisposed;
        /// <summary>
        /// Makes CheckAndRefreshDataSheets do its monitor and event wiring once per instance, even
        /// when data feeds are refreshed many times.
        /// </summary>
        private bool _datafeedRefreshed;
        private TagCollection _tags = null;
        private DataSheetMonitorCollection _monitors = new DataSheetMonitorCollection();
        #endregion Fields

        #region Events

        /// <summary>
        /// Occurs just before rows are added.
        /// </summary>
        public event System.EventHandler<DataSheetRowEventArgs> AddingRows;

        /// <summary>
        /// Occurs after rows are added.
        /// </summary>
        public event EventHandler<DataSheetRowEventArgs> RowsAdded;

        /// <summary>
        /// Occurs just before rows are deleted.
        /// </summary>
        public event EventHandler<DataSheetRowEventArgs> DeletingRows;

        /// <summary>
        /// Occurs after rows are deleted.
        /// </summary>
        public event EventHandler<DataSheetRowEventArgs> RowsDeleted;

        /// <summary>
        /// Occurs just before rows are modified.
        /// </summary>
        public event System.EventHandler<DataSheetRowEventArgs> ModifyingRows;

        /// <summary>
        /// Occurs after rows are modified.
        /// </summary>
        public event EventHandler<DataSheetRowEventArgs> RowsModified;

        /// <summary>
        /// Occurs when the data on a data sheet changes.
        /// </summary>
        internal event System.EventHandler<DataSheetEventArgs> HasDataChanged;

        /// <summary>
        /// Occurs just after a row limit is applied to a data sheet.
        /// </summary>
        internal event System.EventHandler<EventArgs> RowLimitAdded;

        /// <summary>
        /// Occurs just before a row limit is removed from a data sheet.
        /// </summary>
        internal event System.EventHandler<EventArgs> RowLimitRemoved;

        #endregion Events

        #region Constructors

        /// <summary>
        /// Must run before any member that reads _metaData or _datafeed. Almost every property
        /// depends on them, and the parameterless constructor sets neither.
        /// </summary>
        internal void InitType(DataFeed dataFeed, DataSheetMetaData metaData)
        {
            // The feed supplies the session, library, project, scenario and data scope that every
            // other member reads.
            _datafeed = dataFeed;
            _metaData = metaData;
            // Copied rather than read through, so OnDataSheetChangedWork and the DisplayName
            // setter can rename this sheet without touching the shared metadata.
            _displayName = metaData.DisplayName;
        }

        protected DataSheet()
        {
            // Empty constructor
        }

        #endregion Constructors

        /// <summary>
        /// Returns the datasheet display name.
        /// </summary>
        public override string ToString()
        {
            return _displayName;
        }

        #region Properties

        /// <summary>
        /// Gets a value indicating whether or not the datasheet has been disposed.
        /// </summary>
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        /// <summary>
        /// Gets the datasheet name.
        /// </summary>
        public string Name
        {
            get { return _metaData.Name; }
        }

        /// <summary>
        /// Gets or sets the datasheet display name.
        /// </summary>
        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; }
        }

        /// <summary>
        /// Gets the session that contains this datasheet.
        /// </summary>
        public Session Session
        {
            get { return _datafeed.Session; }
        }

        /// <summary>
        /// Gets the library that contains this datasheet.
        /// </summary>
        public Library Library
        {
            get { return _datafeed.Library; }
        }

        /// <summary>
        /// Gets the project that contains this datasheet.
        /// </summary>
        public Project Project
        {
            get { return _datafeed.Project; }
        }

        /// <summary>
        /// Gets the scenario that contains this datasheet.
        /// </summary>
        public Scenario Scenario
        {
            get { return _datafeed.Scenario; }
        }

        /// <summary>
        /// Gets the changes that have occured to this datasheet since it was last saved.
        /// </summary>
        public ChangeRecordCollection Changes
        {
            get
            {
                // Created on first use, so a sheet that is never edited carries no change list. A
                // count of zero is what lets PRIVATE_ResetData and ApplyRowLimit proceed.
                if (_changes == null)
                {
                    _changes = new ChangeRecordCollection();
                }

                return _changes;
            }
        }

        /// <summary>
        /// Gets tags associated with this datasheet.
        /// </summary>
        public TagCollection Tags
        {
            get
            {
                if (_tags == null)
                {
                    _tags = new TagCollection();
                }

                return _tags;
            }
        }

        /// <summary>
        /// Gets the datasheet metadata.
        /// </summary>
        internal DataSheetMetaData MetaData
        {
            get { return _metaData; }
        }

        /// <summary>
        /// Gets the datafeed.
        /// </summary>
        public DataFeed DataFeed
        {
            get { return _datafeed; }
        }

        /// <summary>
        /// Gets the collection of columns in the datasheet.
        /// </summary>
        public DataSheetColumnCollection Columns
        {
            get { return _columns; }
        }

        /// <summary>
        /// Gets the collection of DataSheetMonitor objects currently monitoring this datasheet.
        /// </summary>
        public DataSheetMonitorCollection DataSheetMonitors
        {
            get { return _monitors; }
        }

        /// <summary>
        /// Gets a value indicating whether a row limit has been applied to the datasheet.
        /// </summary>
        internal bool IsRowLimitApplied
        {
            get { return _isRowLimitApplied; }
        }

        /// <summary>
        /// Gets the primary key column for the datasheet.
        /// </summary>
        public DataSheetColumn PrimaryKeyColumn
        {
            get { return _primaryKeyColumn; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not the datasheet has been deleted.
        /// </summary>
        internal bool IsDeleted
        {
            get { return _isDeleted; }
            set { _isDeleted = value; }
        }

        /// <summary>
        /// The datasheet's scope.
        /// </summary>
        public DataScope DataScope
        {
            get { return this.DataFeed.DataScope; }
        }

        /// <summary>
        /// Gets a value indicating whether the datasheet is a single row datasheet.
        /// </summary>
        public bool IsSingleRow
        {
            get { return _metaData.IsSingleRow; }
        }

        /// <summary>
        /// Gets a value indicating whether the datasheet can validate.
        /// </summary>
        public bool CanValidate
        {
            get { return _metaData.CanValidate; }
        }

        /// <summary>
        /// Gets the column used to store the value member.
        /// </summary>
        public string ValueMember
        {
            get { return _metaData.ValueMember; }
        }

        /// <summary>
        /// Gets the column used to store the display member.
        /// </summary>
        public string DisplayMember
        {
            get { return _metaData.DisplayMember; }
        }

        /// <summary>
        /// Gets the validation table for the datasheet.
        /// </summary>
        public ValidationTable ValidationTable
        {
            get
            {
                // Built lazily over the current _data, and only for sheets that can validate. On
                // other sheets this stays null.
                LoadValidationTable();
                return _validationTable;
            }
        }

        /// <summary>
        /// Gets the data in the datasheet.
        /// </summary>
        internal DataTable RawData
        {
            get { return _data; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Releases the resources used by the datasheet.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the datasheet resources.
        /// </summary>
        /// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Managed cleanup runs at most once. Repeated Dispose calls only set the flag again.
            if (disposing && _isDisposed == false)
            {
                if (_validationTable != null)
                {
                    _validationTable.Dispose();
                    _validationTable = null;
                }

                // Monitors are disposed before the row limit handler is detached, so neither can
                // call back into a half-disposed sheet.
                this.DisposeDataSheetMonitors();
                // Unhooks the library event that CheckAndMonitorRowLimitSettingChangedEvent
                // attached for scenario sheets. Without it the library would keep this sheet
                // reachable and keep calling RowLimitChange.
                this.CloseRowLimitSettingChangedEvent();
            }

            _isDisposed = true;
        }

        /// <summary>
        /// Checks the data store to determine if the datasheet has data in the data store.
        /// </summary>
        /// <returns>True if the datasheet has data in the data store; false otherwise</returns>
        public bool HasData()
        {
            return HasData(null);
        }

        /// <summary>
        /// Checks the data store to determine if the datasheet has data in the data store.
        /// </summary>
        /// <param name="store">The datastore to use when accessing the data store.</param>
        /// <returns>True if the datasheet has data in the data store; false otherwise.</returns>
        public bool HasData(DataStore store)
        {
            return HasDataWork(store);
        }

        /// <summary>
        /// Checks the data store to determine if the datasheet has data in the data store,
        /// and if it has any external data references.
        /// </summary>
        internal bool HasDataCheckExternal()
        {
            // A sheet with no stored rows still counts as having data when an external data
            // reference file exists for it.
            if (this.HasDataWork(null)) { return true; }

            return CoreShared.DataSheetHasExternalDataReference(this);
        }

        /// <summary>
        /// Checks the data store to determine if the datasheet has data in the data store,
        /// and if it has any external data references.
        /// </summary>
        /// <param name="store">The datastore to use when accessing the data store.</param>
        internal bool HasDataCheckExternal(DataStore store)
        {
            // Same rule as the overload without a store: stored rows first, then the external
            // reference file.
            if (this.HasDataWork(store)) { return true; }

            return CoreShared.DataSheetHasExternalDataReference(this);
        }

        /// <summary>
        /// Obtains all data for the datasheet.
        /// </summary>
        /// <returns>A data table containing all data for the datasheet.</returns>
        /// <remarks>
        /// <para>
        /// This method returns raw tabular data in a DataTable. Any data that you can
        /// see in a datasheet grid is accessible when you use this method.
        /// </para>
        /// <para>
        /// You can edit data contained in the DataTable that GetData returns. Changes that you make to the
        /// DataTable are reflected in the underlying data store when you save the library.
        /// If you want to add new data in the DataTable, then you'll need to use the session's default
        /// DataStore to create a new DataRow from the DataTable. You can then add the new DataRow to the DataTable.
        /// After you call Save on the library, the new DataRow is saved in the data store.
        /// </para>
        /// </remarks>
        /// <example>
        /// <code language="c#" title="The following C# code demonstrates how you can edit data in a datasheet's data table.">
        /// <![CDATA[
        ///  private void EditDataSheetData(PelbeRex.Core.DataSheet ds)
        ///  {
        ///      DataTable dt = ds.GetData();
        ///      foreach (DataRow dr in dt.Rows)
        ///      {
        ///          double value;
        ///          if (double.TryParse(Convert.ToString(dr["MyColumn"]), out value))
        ///          {
        ///              dr["MyColumn"] = value + 1;
        ///          }
        ///      }
        ///  }
        /// ]]>
        /// </code>
        /// <code language="vb.net" title="The following VB.NET code demonstrates how you can edit data in a datasheet's data table.">
        /// <![CDATA[
        ///  Private Sub EditDataSheetData(ds As PelbeRex.Core.DataSheet)
        ///      Dim dt As DataTable = ds.GetData()
        ///      For Each dr As DataRow In dt.Rows
        ///          Dim value As Double
        ///          If Double.TryParse(StrConv(dr("MyColumn")), value)
        ///              dr("MyColumn") = value + 1
        ///          End If
        ///      Next
        ///  End Sub
        /// ]]>
        /// </code>
        /// </example>
        public DataTable GetData()
        {
            // Any row limited table is dropped first. If the dropped table has unsaved changes
            // this throws instead of losing them.
            this.LoadDataAndClearRowLimit(null);

            // #3143 - Since we are now garbage collecting scenarios, we
            // should load the row from the data store, if it exists. We
            // will load for scenario sheets only since basically this
            // was only an issue for partial result scenarios.
            if (_data.DefaultView.Count == 0)
            {
                if (this.DataScope == DataScope.Scenario)
                {
                    this.LoadFromSourceLibraryIfRequired();
                }
            }

            return _data;
        }

        /// <summary>
        /// Obtains all data for the datasheet.
        /// </summary>
        /// <param name="store">A datastore object to use when getting the data.</param>
        /// <returns>A data table containing all data for the datasheet.</returns>
        /// <remarks>
        /// <para>
        /// This method returns raw tabular data in a DataTable. Any data that you can
        /// see in a datasheet grid is accessible when you use this method.
        /// </para>
        /// <para>
        /// You can edit data contained in the DataTable that GetData returns. Changes that you make to the
        /// DataTable are reflected in the underlying data store when you save the library.
        /// If you want to add new data in the DataTable, then you'll need to use the session's default
        /// DataStore to create a new DataRow from the DataTable. You can then add the new DataRow to the DataTable.
        /// After you call Save on the library, the new DataRow is saved in the data store.
        /// </para>
        /// </remarks>
        /// <example>
        /// <code language="c#" title="The following C# code demonstrates how you can edit data in a datasheet's data table.">
        /// <![CDATA[
        ///  private void EditDataSheetData(PelbeRex.Core.DataSheet ds)
        ///  {
        ///      DataTable dt = ds.GetData();
        ///      foreach (DataRow dr in dt.Rows)
        ///      {
        ///          double value;
        ///          if (double.TryParse(Convert.ToString(dr["MyColumn"]), out value))
        ///          {
        ///              dr["MyColumn"] = value + 1;
        ///          }
        ///      }
        ///  }
        /// ]]>
        /// </code>
        /// <code language="vb.net" title="The following VB.NET code demonstrates how you can edit data in a datasheet's data table.">
        /// <![CDATA[
        ///  Private Sub EditDataSheetData(ds As PelbeRex.Core.DataSheet)
        ///      Dim dt As DataTable = ds.GetData()
        ///      For Each dr As DataRow In dt.Rows
        ///          Dim value As Double
        ///          If Double.TryParse(StrConv(dr("MyColumn")), value)
        ///              dr("MyColumn") = value + 1
        ///          End If
        ///      Next
        ///  End Sub
        /// ]]>
        /// </code>
        /// </example>
        public DataTable GetData(DataStore store)
        {
            // Same loading rule as GetData(), but any load from the store uses the caller's store.
            this.LoadDataAndClearRowLimit(store);

            // #3143 - Since we are now garbage collecting scenarios, we
            // should load the row from the data store, if it exists. We
            // will load for scenario sheets only since basically this
            // was only an issue for partial result scenarios.
            if (_data.DefaultView.Count == 0)
            {
                if (this.DataScope == DataScope.Scenario)
                {
                    this.LoadFromSourceLibraryIfRequired();
                }
            }

            return _data; 
        }

        /// <summary>
        /// Returns a row limited version of the datasheet contents.
        /// </summary>
        /// <param name="store">
        /// The datastore object to use when getting the data.
        /// </param>
        /// <param name="raiseRowLimitEvent">
        /// True to raise the row limit event; false otherwise.
        /// </param>
        internal DataTable GetDataWithRowLimit(
            DataStore store,
            bool raiseRowLimitEvent)
        {
            // Throws unless the sheet is unloaded, unchanged, scenario scoped and allows row
            // limits. See ApplyRowLimit.
            return this.ApplyRowLimit(store, raiseRowLimitEvent);
        }

        /// <summary>
        /// Obtains the current datarow on a single row datasheet.
        /// </summary>
        /// <returns>The current data row on a single row datasheet.</returns>
        /// <remarks>
        /// <para>
        /// When you call this method you can edit data for a single row datasheet
        /// using the returned datarow. This method returns a data row. 
        ///  If the datasheet is not a single row datasheet, then this method throws an exception.
        /// </para> 
        /// <para>
        /// You can edit data contained in the DataRow that GetDataRow returns.
        /// Changes that you make to the DataRow are reflected in the underlying 
        /// data store when you save the library.
        /// </para>
        /// </remarks>
        /// <example>
        /// <code language="c#" title="The following C# code demonstrates how you can edit data in a single row datasheet's data row.">
        /// <![CDATA[
        ///  private void EditDataSheetData(PelbeRex.Core.DataSheet ds)
        ///  {
        ///      DataRow dr = ds.GetDataRow();
        ///      dr["MyColumn"] = 42;
        ///  }
        /// ]]>
        /// </code>
        /// <code language="vb.net" title="The following VB.NET code demonstrates how you can edit data in a single row datasheet's data row.">
        /// <![CDATA[
        ///  Private Sub EditDataSheetData(ds As PelbeRex.Core.DataSheet)
        ///      Dim dr As DataRow = ds.GetDataRow()
        ///      dr["MyColumn"] = 42
        ///  End Sub
        /// ]]>
        /// </code>
        /// </example>
        public DataRow GetDataRow()
        {
            // Clears any row limit before the lookup, so the row comes from the full table.
            this.LoadDataAndClearRowLimit(null);
            return this.GetDataRowWork();
        }

        /// <summary>
        /// Obtains the current datarow on a single row datasheet.
        /// </summary>
        /// <param name="store">The datastore object to use when getting the data.</param>
        /// <returns>The current data row on a single row datasheet.</returns>
        /// <remarks>
        /// <para>
        /// When you call this method you can edit data for a single row datasheet
        /// using the returned datarow. This method returns a data row. 
        ///  If the datasheet is not a single row datasheet, then this method throws an exception.
        /// </para> 
        /// <para>
        /// You can edit data contained in the DataRow that GetDataRow returns.
        /// Changes that you make to the DataRow are reflected in the underlying 
        /// data store when you save the library.
        /// </para>
        /// </remarks>
        /// <example>
        /// <code language="c#" title="The following C# code demonstrates how you can edit data in a single row datasheet's data row.">
        /// <![CDATA[
        ///  private void EditDataSheetData(PelbeRex.Core.DataSheet ds)
        ///  {
        ///      DataRow dr = ds.GetDataRow();
        ///      dr["MyColumn"] = 42;
        ///  }
        /// ]]>
        /// </code>
        /// <code language="vb.net" title="The following VB.NET code demonstrates how you can edit data in a single row datasheet's data row.">
        /// <![CDATA[
        ///  Private Sub EditDataSheetData(ds As PelbeRex.Core.DataSheet)
        ///      Dim dr As DataRow = ds.GetDataRow()
        ///      dr["MyColumn"] = 42
        ///  End Sub
        /// ]]>
        /// </code>
        /// </example>
        public DataRow GetDataRow(DataStore store)
        {
            // Unlike the overload without a store, this loads only when nothing is loaded. A row
            // limited table already in memory is used as it is.
            this.LoadData(store);
            return this.GetDataRowWork();
        }

        /// <summary>
        /// Logically deletes all data for the datasheet.
        /// </summary>
        public virtual void ClearData()
        {
            this.ClearDataWork();
        }

        /// <summary>
        /// Resets the datasheet data from the library or primary project level database.
        /// </summary>
        public virtual void ResetData()
        {
            this.PRIVATE_ResetData();
        }

        /// <summary>
        /// Save changes to the datasheet to the data store.
        /// </summary>
        protected internal virtual void Save(DataStore store)
        {
            this.SaveWork(store);
        }

        /// <summary>
        /// Purges the datasheet from the database without purging other objects 
        /// that are cascade purged through the normal process.
        /// </summary>
        /// <param name="store">
        /// The datastore object to use.
        /// </param>
        protected internal virtual void Purge(DataStore store)
        {
            this.PurgeWork(store);
        }

        /// <summary>
        /// Reverts the datasheet in place to the database without having to reload the
        /// datafeed and all its datasheets.
        /// </summary>
        protected internal virtual void Revert()
        {
            this.RevertWork();
        }

        /// <summary>
        /// Copies all the data from the source datasheet to the target datasheet.
        /// </summary>
        /// <param name="sourceDataSheet">The source datasheet.</param>
        internal virtual void CopyFrom(DataSheet sourceDataSheet)
        {
            // Both stores are declared outside the try block so the finally block can dispose them
            // if creation or copying throws.
            DataStore store = null;
            DataStore sourceStore = null;

            try
            {
                // BeginAddRows records the current row count, so EndAddRows can raise
                // HasDataChanged if the copy turns an empty sheet into a non-empty one.
                this.BeginAddRows();
                store = this.Library.CreateDataStore();

                sourceStore = store;
                // The target store is reused for the source when both sheets share a library. A
                // second store is opened only for a different library.
                if (sourceDataSheet.Library != this.Library)
                {
                    sourceStore = sourceDataSheet.Library.CreateDataStore();
                }

                this.CopyFrom(sourceDataSheet, sourceStore, store);
            }
            finally
            {
                if (store != null) { store.Dispose(); }
                // When the source store is the target store it was already disposed on the line
                // above, so it is skipped here.
                if (null != sourceStore && sourceStore != store) { sourceStore.Dispose(); }
                // Runs even if the copy fails, so the AddingRows/RowsAdded pair always completes
                // and a change record is always added.
                this.EndAddRows();
            }
        }

        /// <summary>
        /// Copies all the data from the source datasheet to the target datasheet.
        /// </summary>
        /// <param name="sourceDataSheet">The source datasheet.</param>
        /// <param name="sourceStore">The source datastore.</param>
        /// <param name="targetStore">The target datastore.</param>
        internal virtual void CopyFrom(
            DataSheet sourceDataSheet,
            DataStore sourceStore,
            DataStore targetStore)
        {
            this.CopyWork(sourceDataSheet, sourceStore, targetStore);
        }

        /// <summary>
        /// Copies all data from the current datasheet to the target datasheet.
        /// </summary>
        /// <param name="targetScenario">The target scenario.</param>
        /// <param name="store">The datastore to use.</param>
        internal virtual void CopyDataForResultScenario(Scenario targetScenario, DataStore store)
        {
            this.CopyResultWork(targetScenario, store);
        }

        /// <summary>
        /// Merges data in a datatable into the datasheet.
        /// </summary>
        /// <param name="data">The data to merge into the datasheet.</param>
        /// <param name="sourceItemid">The ID of the source library or project from where the data came.</param>
        /// <param name="sourceLibraryName">If merging from a library, the name of the source library.</param>
        internal void Merge(DataTable data, int? sourceItemid, string sourceLibraryName)
        {
            this.MergeWork(data, sourceItemid, sourceLibraryName);
        }

        /// <summary>
        /// Sets the value of a column on a single row datasheet.
        /// </summary>
        /// <param name="columnName">The name of the column you want to set the value of.</param>
        /// <param name="value">The value to set on the single row datasheet.</param>
        /// <example>
        /// <code language="c#" title="The following C# code demonstrates how you can set the value of a single row datasheet column.">
        /// <![CDATA[
        ///  private void SetSingleRowDataSheet(PelbeRex.Core.DataSheet ds)
        ///  {
        ///     DataSheetColumn dsc = ds.Columns["MyIntVal"];
        /// 
        ///     ds.SetSingleRowData("MyIntVal", 42);
        /// 
        ///     if (double.IsNaN(dsc.FunctionalValue))
        ///     {
        ///        ds.SetSingleRowData("MyIntVal", 42);
        ///     }
        ///  }
        /// ]]>
        /// </code>
        /// <code language="vb.net" title="The following VB.NET code demonstrates how you can set the value of a single row datasheet column.">
        /// <![CDATA[
        ///  Private Sub SetSingleRowDataSheet(ds As PelbeRex.Core.DataSheet)
        ///     Dim dsc As DataSheetColumn = ds.Columns("MyIntVal")
        /// 
        ///     ds.SetSingleRowData("MyIntVal", 42)
        /// 
        ///     If Double.IsNaN(dsc.FunctionalValue) Then
        ///        ds.SetSingleRowData("MyIntVal", 42)
        ///     End If
        ///  End Sub
        /// ]]>
        /// </code>
        /// </example>
        public void SetSingleRowData(string columnName, object value)
        {
            this.SetSingleRowDataWork(columnName, value, null);
        }

        /// <summary>
        /// Sets the value of a column on a single row datasheet.
        /// </summary>
        /// <param name="columnName">The name of the column you want to set the value of.</param>
        /// <param name="value">The value to set on the single row datasheet.</param>
        /// <param name="store">The datastore object to use when getting the data.</param>
        /// <example>
        /// <code language="c#" title="The following C# code demonstrates how you can set the value of a single row datasheet column.">
        /// <![CDATA[
        ///  private void SetSingleRowDataSheet(PelbeRex.Core.DataSheet ds)
        ///  {
        ///     DataSheetColumn dsc = ds.Columns["MyIntVal"];
        /// 
        ///     using (DataStore store = session.CreateDataStore())
        ///     {
        ///        ds.SetSingleRowData("MyIntVal", 42, store);
        /// 
        ///        if (double.IsNaN(dsc.FunctionalValue))
        ///        {
        ///           ds.SetSingleRowData("MyIntVal", 42, store);
        ///        }
        ///     }
        ///  }
        /// ]]>
        /// </code>
        /// <code language="vb.net" title="The following VB.NET code demonstrates how you can set the value of a single row datasheet column.">
        /// <![CDATA[
        ///  Private Sub SetSingleRowDataSheet(ds As PelbeRex.Core.DataSheet)
        ///     Dim dsc As DataSheetColumn = ds.Columns("MyIntVal")
        ///     Using store As DataStore = session.CreateDataStore()
        ///        ds.SetSingleRowData("MyIntVal", 42, store)
        /// 
        ///        If Double.IsNaN(dsc.FunctionalValue) Then
        ///           ds.SetSingleRowData("MyIntVal", 42, store)
        ///        End If
        ///     End Using
        ///  End Sub
        /// ]]>
        /// </code>
        /// </example>
        public void SetSingleRowData(string columnName, object value, DataStore store)
        {
            this.SetSingleRowDataWork(columnName, value, store);
        }

        /// <summary>
        /// Gets a string containing the confirmation message to use when deleting datarows
        /// programmatically from this datasheet (using DeleteRow or DeleteRows).
        /// </summary>
        /// <remarks>
        /// <para>
        /// This function always returns null for datasheet sheets that do not support validation (see CanValidate).
        /// For datasheets that can validate, this function returns a message indicating that the delete operation will
        /// cause records to be deleted from other data sheets that currently reference the data sheet.
        /// </para>
        /// <para>
        /// You can use this function with methods like DeleteRow and DeleteRows to generate a confirmation
        /// before deleting rows. For performance reasons, data sheets do not display a confirm dialog box
        /// by default when data sheet records are deleted.
        /// </para>
        /// </remarks>
        /// <example>
        /// <code language="c#" title="The following C# code demonstrates how to generate a confirmation message before deleting a row in a datasheet.">
        /// <![CDATA[
        /// PelbeRex.Core.Session session = PelbeRex.Core.Session.Open(args[0]);
        /// PelbeRex.Core.Scenario scenario = session.GetScenario(Convert.ToInt32(args[1]));
        /// PelbeRex.Core.DataSheet dataSheet = scenario.GetDataSheet("MY_DATASHEET");
        /// 
        /// // Estimate an identity for a new row
        /// int seq = dataSheet.GetNextRowIdentity();
        /// 
        /// // Add a row
        /// Scenario scenario = session.CreateScenario("MY_SCENARIO");
        /// DataTable dataTable = dataSheet.GetData();
        /// DataRow dataRow = dataTable.NewRow();
        /// dataRow["MyId"] = seq;
        /// dataRow["MyName"] = "MyName";
        /// dataRow["MyDatasheet"] = "MyRecord";
        /// dataRow["MyColumn"] = 0.40;
        /// dataTable.Rows.Add(dataRow);
        /// 
        /// // Delete the row if its name equals MyRecord
        /// if (Convert.ToString(row["MyName"]) = "MyRecord")
        /// {
        ///    // Generate a confirmation message and confirm before deleting
        ///    string confirmMsg = dataSheet.GetDeleteRowsConfirmation();
        ///    if (!string.IsNullOrEmpty(confirmMsg))
        ///    {
        ///        // Ask the user to confirm
        ///        DialogResult result = MessageBox.Show(
        ///            confirmMsg,
        ///            dataSheet.Name,
        ///            MessageBoxButtons.YesNo,
        ///            MessageBoxIcon.Warning);
        ///
        ///        // Delete the row
        ///        if (result == DialogResult.Yes)
        ///        {
        ///            dataSheet.DeleteRow(row);
        ///        }
        ///    }
        /// }
        /// ]]>
        /// </code>
        /// <code language="vb.net" title="The following VB.NET code demonstrates how to generate a confirmation message before deleting a row in a datasheet.">
        /// <![CDATA[
        /// Dim session As PelbeRex.Core.Session = PelbeRex.Core.Session.Open(args(0))
        /// Dim scenario As PelbeRex.Core.Scenario = session.GetScenario(Convert.ToInt32(args(1)))
        /// Dim dataSheet As PelbeRex.Core.DataSheet = scenario.GetDataSheet("MY_DATASHEET")
        /// 
        /// ' Estimate an identity for a new row
        /// Dim seq As Integer = dataSheet.GetNextRowIdentity()
        /// 
        /// ' Add a row
        /// Dim scenario As PelbeRex.Core.Scenario = session.CreateScenario("MY_SCENARIO")
        /// Dim dataTable As DataTable = dataSheet.GetData()
        /// Dim dataRow As DataRow = dataTable.NewRow()
        /// dataRow("MyId") = seq
        /// dataRow("MyName") = "MyName"
        /// dataRow("MyDatasheet") = "MyRecord"
        /// dataRow("MyColumn") = 0.4
        /// dataTable.Rows.Add(dataRow)
        /// 
        /// ' Delete the row if its name equals MyRecord
        /// If Convert.ToString(dataRow("MyName")) = "MyRecord" Then
        ///
        ///     ' Generate a confirmation message and confirm before deleting
        ///     Dim confirmMsg As String = dataSheet.GetDeleteRowsConfirmation()
        ///     If Not String.IsNullOrEmpty(confirmMsg) Then
        ///
        ///        ' Ask the user to confirm
        ///        Dim result As DialogResult = MessageBox.Show(
        ///            confirmMsg, 
        ///            dataSheet.Name, 
        ///            MessageBoxButtons.YesNo, 
        ///            MessageBoxIcon.Warning)
        ///
        ///        ' Delete the row
        ///        If result = DialogResult.Yes Then
        ///           dataSheet.DeleteRow(row)
        ///        End If
        ///     End If
        ///  End If
        /// ]]>
        /// </code>
        /// </example>
        public virtual string GetDeleteRowsConfirmation()
        {
            return this.GetDeleteRowsConfirmationWork();
        }

        /// <summary>
        /// Validates the proposed value for a specified column in the datasheet.
        /// </summary>
        /// <param name="proposedValue">The proposed value.</param>
        /// <param name="columnName">The name of the column.</param>
        public virtual void Validate(object proposedValue, string columnName)
        {
            this.ValidateDataValue(proposedValue, columnName);
        }

        /// <summary>
        /// Validates the proposed data row against validations specifed on the datasheet.
        /// </summary>
        /// <param name="proposedRow">
        /// The proposed row. 
        /// </param>
        /// <param name="transferMethod">
        /// The transfer method that is being applied to the data row.
        /// </param>
        public virtual void Validate(
            DataRow proposedRow,
            DataTransferMethod transferMethod)
        {
            this.ValidateDataRow(proposedRow);
        }

        /// <summary>
        /// Validates the proposed data table against validations specifed on the datasheet.
        /// </summary>
        /// <param name="proposedData">
        /// The proposed data table.
        /// </param>
        /// <param name="transferMethod">
        /// The transfer method that is being applied to the proposed data table.
        /// </param>
        public virtual void Validate(
            DataTable proposedData,
            DataTransferMethod transferMethod)
        {
            this.ValidateDataTable(proposedData, transferMethod);
        }

        /// <summary>
        /// Updates system columns (currently well known columns) to keep them in sync with
        /// user-provided values.
        /// </summary>
        internal void UpdateSystemColumns()
        {
            this.UpdateSystemColumnsWork(_data);
        }

        /// <summary>
        /// Updates system columns (currently well known columns) to keep them in sync with
        /// user-provided values on the given data table.
        /// </summary>
        /// <param name="dt"></param>
        internal void UpdateSystemColumns(DataTable dt)
        {
            this.UpdateSystemColumnsWork(dt);
        }

        /// <summary>
        /// This function is called just before data imported into the datasheet.
        /// </summary>
        /// <param name="proposedData">
        /// The data that is about to be imported into the datasheet.
        /// </param>
        /// <param name="importFileName">
        /// The full path and file name for the file being imported.
        /// </param>
        protected internal virtual void BeforeImportData(DataTable proposedData, string importFileName)
        {
            // Validate the data to ensure legal values only

            DataTable currentData = proposedData;
            // Every cell of the proposed data is checked against its column's rules before any
            // external file is copied. A bad value therefore fails the import before files land in
            // the data folder.
            foreach (DataColumn dc in currentData.Columns)
            {
                foreach (DataRow dr in currentData.Rows)
                {
                    // Column names not defined on this sheet are ignored by ValidateDataValue.
                    Validate(dr[dc], dc.ColumnName);
                }
            }

            // Find datasheets that have external file columns

            foreach (DataSheetColumn dsc in this.GetExternalFileDataSheetColumns())
            {
                // Only relative paths are copied into the library. Columns marked absolute keep
                // the path as imported.
                if (!dsc.IsExternalFileAbsolute)
                {
                    // If relative, copy the file to the output directory
                    // and update the file name in the import data

                    this.ImportExternalFile(proposedData, dsc.Name, importFileName);
                }
            }
        }

        /// <summary>
        /// This function is called after data is imported into a datasheet.
        /// </summary>
        /// <param name="proposedData">
        /// The data that was imported into the datasheet.
        /// </param>
        /// <param name="importFileName">
        /// The full path and file name for the file being imported.
        /// </param>
        protected internal virtual void AfterImportData(DataTable proposedData, string importFileName)
        {
            // Empty method
        }

        /// <summary>
        /// This function is called just before data is pasted into a datasheet.
        /// </summary>
        /// <param name="proposedData">
        /// The data that is about to be pasted into the datasheet.
        /// </param>
        protected internal virtual void BeforePasteData(DataTable proposedData)
        {
            // Empty method
        } 

        /// <summary>
        /// This function is called after data is pasted into a datasheet.
        /// </summary>
        /// <param name="proposedData">
        /// The data that was pasted into the datasheet.
        /// </param>
        protected internal virtual void AfterPasteData(DataTable proposedData)
        {
            // Empty method
        }

        /// <summary>
        /// Adds an external file input to the PelbeRex default input directory.
        /// </summary>
        /// <param name="fileName">The fully qualified and rooted file path for the external file input.</param>
        /// <remarks>
        /// <para>
        /// Adding an external file input copies the file to the PelbeRex library file directory.
        /// This directory has the same name as the library, but the string ".input.ssim" replaces the ".ssim" extension.
        /// PelbeRex creates this "ssim.input" directory automatically when you open a library.
        /// </para>
        /// <para>
        /// Adding input files enables them to be copied to PelbeRex multiprocessing directories when needed.
        /// </para>
        /// <para>
        /// This function also copies files with tokenized extensions. See datasheet.xml schema for the format string syntax.
        /// </para> 
        /// </remarks>
        public virtual void AddExternalInputFile(string fileName)
        {
            this.AddExternalInputFileWork(fileName, null);
        }

        /// <summary>
        /// Adds an external file input to the PelbeRex default input directory.
        /// </summary>
        /// <param name="fileName">The fully qualified and rooted file path for the external file input.</param>
        /// <param name="includeExtensions">The string of extensions to include as companions
        /// for the input file. Each extension should NOT include the leading ".", and extensions
        /// should be separated with the "|" character. For example "idx|fgd|lyr" specifies
        /// that three additional files that match the input file name with the extensions ".idx",
        /// ".fgd", and ".lyr" should also be copied to the input directory.</param>
        /// <remarks>
        /// <para>
        /// Adding an external file input copies the file to the PelbeRex library file directory.
        /// This directory has the same name as the library, but the string ".input.ssim" replaces the ".ssim" extension.
        /// PelbeRex creates this "ssim.input" directory automatically when you open a library.
        /// </para>
        /// <para>
        /// Adding input files enables them to be copied to PelbeRex multiprocessing directories when needed.
        /// </para>
        /// </remarks>
        public virtual void AddExternalInputFile(string fileName, string includeExtensions)
        {
            this.AddExternalInputFileWork(fileName, includeExtensions);
        }

        /// <summary>
        /// Obtains the next row identifier for the datasheet.
        /// </summary>
        public int GetNextRowIdentity()
        {
            // Opens a short-lived store just for the identity lookup. Callers that already hold a
            // store should use the overload that takes it.
            using (DataStore store = this.Library.CreateDataStore())
            {
                return this.GetNextRowIdentity(store);
            }
        }

        /// <summary>
        /// Obtains the next row identifier for the datasheet.
        /// </summary>
        /// <param name="store">The datastore object to use when getting the ID.</param>
        public int GetNextRowIdentity(DataStore store)
        {
            // Identities come from the library-wide sequence, not from this table. Values are
            // unique across all sheets in the library, not just within this one.
            return Library.GetNextSequenceId(store);
        }

        /// <summary>
        /// Gets a specified datasheet.
        /// </summary>
        /// <param name="dataSheetName">
        /// The name of the datasheet you want to get.
        /// </param>
        /// <returns>
        /// A DataSheet object for the datasheet name you specified.
        /// </returns>
        public DataSheet GetDataSheet(string dataSheetName)
        {
            return _datafeed.GetDataSheet(dataSheetName);
        }

        /// <summary> 
        /// Generates a filter specification.
        /// </summary> 
        /// <returns> 
        /// The value of the filter attribute on the sheet element of the datasheet.xml file.
        /// </returns> 
        public virtual string CreateFilterSpec()
        {
            return _metaData.Filter;
        }

        /// <summary> 
        /// Generates a sort specification.
        /// </summary> 
        /// <returns> 
        /// Based on the value of the sortOrder attibute on the sheet element of the datasheet.xml file
        /// either creates a sort specification for ascending, descending, or with
        /// no sort applied. For ascending and descending, the sort specification
        /// will have the columns in alphabetical order.
        /// </returns> 
        public virtual string CreateSortSpec()
        {
            return this.CreateSortSpecWork();
        }

        /// <summary>
        /// Deletes the specified datarow from the datasheet.
        /// </summary>
        /// <param name="dr">
        /// The datarow to delete.
        /// </param>
        /// <remarks>
        /// <para>
        /// Use this method to delete a datarow from the datasheet.
        /// If the datasheet is a project scoped datasheet that validates, then
        /// deleting a row from the datasheet causes PelbeRex to also delete references
        /// to the datarow in other datasheets. If your program calls this method,
        /// you may want to determine whether the user should be asked to confirm the delete operation.
        /// Use the GetDeleteRowsConfirmation function to determine if you should prompt
        /// for such a confirmation.
        /// </para>
        /// </remarks>
        /// <example>
        /// <code language="c#" title="The following C# code demonstrates how you can delete a row from a datasheet.">
        /// <![CDATA[
        ///  private void DeleteRowFromDataSheet(System.Data.DataRow dr, PelbeRex.Core.DataSheet ds)
        ///  {
        ///      ds.DeleteRow(dr);
        ///  }
        /// ]]>
        /// </code>
        /// <code language="vb.net" title="The following VB.NET code demonstrates how you can delete a row from a datasheet.">
        /// <![CDATA[
        ///  Private Sub DeleteRowFromDataSheet(dr As DataRow, ds As DataSheet)
        ///      ds.DeleteRow(dr)
        ///  End Sub
        /// ]]>
        /// </code>
        /// </example>
        public virtual void DeleteRow(DataRow dr)
        {
            // A single row goes through the same path as DeleteRows, including the cascade to
            // dependent sheets.
            List<DataRow> rows = new List<DataRow>() { dr };
            this.DeleteRows(rows);
        }

        /// <summary>
        /// Deletes the specified datarows from the datasheet.
        /// </summary>
        /// <param name="rows">
        /// An IEnumerable collection of datarows to delete.
        /// </param>
        /// <remarks>
        /// <para>
        /// If the datasheet is a project scoped datasheet that validates, then
        /// deleting a row from the datasheet causes PelbeRex to also delete references
        /// to the datarow in other datasheets. If your program calls this method,
        /// you may want to determine whether the user should be asked to confirm
        /// the delete operation. Use the GetDeleteRowsConfirmation function to determine 
        /// if you should prompt for such a confirmation.
        /// </para>
        /// </remarks>
        /// <example>
        /// <code language="c#" title="The following C# code demonstrates how you can delete rows from a datasheet.">
        /// <![CDATA[
        ///  private void DeleteRowsFromDataSheet(PelbeRex.Core.DataSheet ds)
        ///  {
        ///     string colName = "myAge";
        ///     double myAge = 50;
        ///     string filter = string.Format("{0}={1}", colName, myAge);
        /// 
        ///     DataTable dt = ds.Data();
        ///     DataRow[] rows = dt.Select(filter);
        /// 
        ///     ds.DeleteRows(rows);
        ///  }
        /// ]]>
        /// </code>
        /// <code language="vb.net" title="The following VB.NET code demonstrates how you can delete rows from a datasheet.">
        /// <![CDATA[
        ///  Private Sub DeleteRowFromDataSheet(ds As PelbeRex.Core.DataSheet)
        ///     Dim colName As String = "myAge"
        ///     Dim myAge As Double = 50
        ///     Dim filter As String = String.Format("{0}={1}", colName, myAge)
        ///
        ///     Dim dt As DataTable = ds.Data()
        ///     Dim rows = dt.Select(filter)
        ///
        ///     ds.DeleteRows(rows)
        ///  End SubPrivate
        /// ]]>
        /// </code>
        /// </example>
        public virtual void DeleteRows(IEnumerable<DataRow> rows)
        {
            // The store is only used for the lifetime of the delete and its cascade.
            using (DataStore ds = this.Library.CreateDataStore())
            {
                this.Remove(rows, ds);
            }
        }

        /// <summary>
        /// Deletes the specified datarows from the datasheet.
        /// </summary>
        /// <param name="rows">
        /// An IEnumerable collection of datarows to delete.
        /// </param>
        /// <param name="store">
        /// A datastore object to use when deleting the rows.
        /// </param>
        /// <remarks>
        /// <para>
        /// If the datasheet is a project scoped datasheet that validates, then
        /// deleting a row from the datasheet causes PelbeRex to also delete references
        /// to the datarow in other datasheets. If your program calls this method,
        /// you may want to determine whether the user should be asked to confirm
        /// the delete operation. Use the GetDeleteRowsConfirmation function to determine 
        /// if you should prompt for such a confirmation.
        /// </para>
        /// </remarks>
        /// <example>
        /// <code language="c#" title="The following C# code demonstrates how you can delete rows from a datasheet.">
        /// <![CDATA[
        ///  private void DeleteRowsFromDataSheet(PelbeRex.Core.DataSheet ds)
        ///  {
        ///     string colName = "myAge";
        ///     double myAge = 50;
        ///     string filter = string.Format("{0}={1}", colName, myAge);
        /// 
        ///     DataTable dt = ds.Data();
        ///     DataRow[] rows = dt.Select(filter);
        ///
        ///     using (DataStore store = session.CreateDataStore())
        ///     {
        ///        ds.DeleteRows(rows, store);
        ///     }
        ///  }
        /// ]]>
        /// </code>
        /// <code language="vb.net" title="The following VB.NET code demonstrates how you can delete rows from a datasheet.">
        /// <![CDATA[
        ///  Private Sub DeleteRowFromDataSheet(ds As PelbeRex.Core.DataSheet)
        ///     Dim colName As String = "myAge"
        ///     Dim myAge As Double = 50
        ///     Dim filter As String = String.Format("{0}={1}", colName, myAge)
        ///
        ///     Dim dt As DataTable = ds.Data()
        ///     Dim rows = dt.Select(filter)
        ///     
        ///     Using store As DataStore = session.CreateDataStore()
        ///        ds.DeleteRows(rows, store)
        ///     End Using
        ///  End Sub
        /// ]]>
        /// </code>
        /// </example>
        public virtual void DeleteRows(IEnumerable<DataRow> rows, DataStore store)
        {
            this.Remove(rows, store);
        }


        /// <summary>
        /// Performs setup before rows are added to a datasheet.
        /// </summary>
        public void BeginAddRows()
        {
            // Zero is used when nothing is loaded yet, so rows added to a fresh table count as an
            // empty to non-empty change.
            _rowCount = 0;

            if (_data != null)
            {
                _rowCount = _data.DefaultView.Count;
            }
            
            this.OnAddingRows(this, new DataSheetRowEventArgs());
        }

        /// <summary>
        /// Handles tasks that should occur after rows are added to a datasheet.
        /// </summary>
        public void EndAddRows()
        {
            this.Changes.Add(new ChangeRecord(this, "Added Rows"));
            this.OnRowsAdded(this, new DataSheetRowEventArgs());

            // HasDataChanged fires only on the transition from no visible rows to some visible
            // rows. Adding to a sheet that already had rows does not raise it.
            if ((_rowCount == 0) && (_data.DefaultView.Count > 0))
            {
                if (HasDataChanged != null)
                {
                    HasDataChanged(this, new DataSheetEventArgs(this));
                }
            }
        }

        /// <summary>
        /// Performs setup before rows are deleted from a datasheet.
        /// </summary>
        public void BeginDeleteRows()
        {
            // Assumes _data is loaded. Every caller in this class loads or checks it first.
            _rowCount = _data.DefaultView.Count;
            this.OnDeletingRows(this, new DataSheetRowEventArgs());
        }

        /// <summary>
        /// Handles tasks that should occur after rows are deleted from a datasheet.
        /// </summary>
        public void EndDeleteRows()
        {
            this.Changes.Add(new ChangeRecord(this, "Deleted Rows"));
            this.OnRowsDeleted(this, new DataSheetRowEventArgs());

            // Fires only when the deletes empty a sheet that had visible rows before
            // BeginDeleteRows.
            if ((_rowCount > 0) && (_data.DefaultView.Count == 0))
            {
                if (HasDataChanged != null)
                {
                    HasDataChanged(this, new DataSheetEventArgs(this));
                }
            }
        }

        /// <summary>
        /// Performs setup before rows are modified in a datasheet.
        /// </summary>
        public void BeginModifyRows()
        {
            this.OnModifyingRows(this, new DataSheetRowEventArgs());
        }

        /// <summary>
        /// Handles tasks that should occur after rows are modified in a datasheet.
        /// </summary>
        public void EndModifyRows()
        {
            this.Changes.Add(new ChangeRecord(this, "Modified Rows"));
            this.OnRowsModified(this, new DataSheetRowEventArgs());
        }

        /// <summary>
        /// Called immediately before a row limit is applied to the data sheet.
        /// This method can be used to perform any necessary response when an 
        /// input data sheet is filtered to a scenario's row limit.
        /// </summary>
        /// <param name="store">
        /// The data store that will be used to apply the row limit.
        /// </param>
        /// <remarks>
        /// This method is called after the row limit setting has been changed
        /// but before the data is actually filtered to the specified limit.
        /// </remarks>
        protected internal virtual void Initialize(DataStore store)
        {
            // Empty function
        }

        /// <summary>
        /// Adds any default records to the datasheet.
        /// </summary>
        /// <param name="store">A datastore object to use when getting the data.</param>
        protected internal virtual void AddDefaultRecords(DataStore store)
        {
            this.AddDefaultRecordsWork(store);
        }

        /// <summary>
        /// Called after data feed records are refreshed.
        /// </summary>
        /// <param name="store">The datastore.</param>
        protected internal virtual void OnDataFeedsRefreshed(DataStore store)
        {
            this.CheckAndRefreshDataSheets();
        }

        /// <summary>
        /// Sets up a DataSheetMonitor object to monitor a datasheet. 
        /// </summary>
        /// <param name="dataSheetName">The name of the datasheet to monitor.</param>
        /// <param name="handler">The event handler to be called when the linked datasheet changes.</param>
        protected internal void MonitorDataSheet(string dataSheetName, DataSheetMonitorCallback handler)
        {
            this.MonitorDataSheetToEventHandler(dataSheetName, handler);
        }

        /// <summary>
        /// Invokes the event handler when a linked datasheet changes.
        /// </summary>
        /// <param name="e">The event arguments to be passed to the event handler.</param>
        protected virtual void OnDataSheetChanged(DataSheetMonitorEventArgs e)
        {
            this.OnDataSheetChangedWork(e);
        }

        /// <summary>
        /// Fires the AddingRows event.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">The DataSheetRowsEventArgs event parameters.</param>
        protected virtual void OnAddingRows(object sender, DataSheetRowEventArgs e)
        {
            if (this.AddingRows != null)
            {
                this.AddingRows(sender, e);
            }
        }

        /// <summary>
        /// Fires the RowsAdded event.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">The DataSheetRowsEventArgs event parameters.</param>
        protected virtual void OnRowsAdded(object sender, DataSheetRowEventArgs e)
        {
            if (this.RowsAdded != null)
            {
                this.RowsAdded(sender, e);
            }
        }

        /// <summary>
        /// Fires the DeletingRows event.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">The DataSheetRowsEventArgs event parameters.</param>
        protected virtual void OnDeletingRows(object sender, DataSheetRowEventArgs e)
        {
            if (this.DeletingRows != null)
            {
                this.DeletingRows(sender, e);
            }
        }

        /// <summary>
        /// Fires the RowsDeleted event.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">The DataSheetRowsEventArgs event parameters.</param>
        protected virtual void OnRowsDeleted(object sender, DataSheetRowEventArgs e)
        {
            if (this.RowsDeleted != null)
            {
                this.RowsDeleted(sender, e);
            }
        }

        /// <summary>
        /// Fires the ModifyingRows event.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">The DataSheetRowsEventArgs event parameters.</param>
        protected virtual void OnModifyingRows(object sender, DataSheetRowEventArgs e)
        {
            if (this.ModifyingRows != null)
            {
                this.ModifyingRows(sender, e);
            }
        }

        /// <summary>
        /// Fires the RowsModified event.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">The DataSheetRowsEventArgs event parameters.</param>
        protected virtual void OnRowsModified(object sender, DataSheetRowEventArgs e)
        {
            if (this.RowsModified != null)
            {
                this.RowsModified(sender, e);
            }
        }

        /// <summary>
        /// Loads all data for the data sheet from the given DataStore.
        /// </summary>
        /// <param name="store">DataStore from which to load the data.</param>
        /// <returns>A DataTable that contains all data for the data sheet.</returns>
        protected virtual DataTable CreateDataTable(DataStore store)
        {
            // The only place a full table is read from the store. Overrides must return a table
            // whose columns match this sheet's columns, because SetDefaultValues indexes
            // _data.Columns by column name.
            return store.CreateDataTable(this);
        }

        /// <summary>
        /// Override this method if you want to override default row deletion behavior.
        /// This method is called when a single row is being deleted from a referenced
        /// datasheet.
        /// </summary>
        protected virtual void DeleteReferencedRow(DataRow dr, DataSheetColumn dsc)
        {
            // Default behaviour removes the dependent row outright. Overrides may, for example,
            // clear the referencing column instead.
            CoreShared.DeleteTableRow(_data, dr);
        }

        #endregion Methods

        #region Private Methods

        private void SetDefaultValues()
        {
            foreach (DataSheetColumn dsc in this.Columns)
            {
                // Assumes every sheet column exists in the loaded table. A missing one yields null
                // and the default value assignment throws.
                DataColumn dc = _data.Columns[dsc.Name];

                if (dsc.HasDefaultValue)
                {
                    // Sets the ADO.NET column default, so rows made with NewRow already carry it
                    // before any caller assigns values.
                    dc.DefaultValue = dsc.DefaultValue;
                }
            }
        }

        private void LoadValidationTable()
        {
            // Load validation table

            if ((_validationTable == null) && (this.MetaData.CanValidate))
            {
                _validationTable = new ValidationTable(_data, this.MetaData.ValueMember, this.MetaData.DisplayMember);
            }
        }

        private void CreateRequiredSystemColumns(DataTable dt)
        {
            // PelbeRex_Sort is added only if missing, so calling this on every sort or system
            // column update is harmless.
            if (dt.Columns["PelbeRex_Sort"] == null)
            {
                DataColumn dcs = new DataColumn("PelbeRex_Sort", typeof(int));
                dcs.DefaultValue = DBNull.Value;
                dt.Columns.Add(dcs);
            }

            foreach (DataSheetColumn dsc in this.Columns)
            {
                if (dsc.ValidationTable != null)
                {
                    string comboSortColumn = dsc.MetaData.ComboSortColumnName;

                    // A combo column gets a shadow string column holding its display name. The
                    // sort spec orders combo columns by that text instead of by the numeric
                    // identity.
                    if ((comboSortColumn != null) && (dt.Columns[comboSortColumn] == null))
                    {
                        DataColumn dcc = new DataColumn(comboSortColumn, typeof(string));
                        dcc.DefaultValue = DBNull.Value;
                        dt.Columns.Add(dcc);
                    }
                }
            }
        }

        private void DisposeDataSheetMonitors()
        {
            // Each monitor is disposed before the collection is cleared, so none keeps a
            // subscription alive after the sheet is gone.
            foreach (DataSheetMonitor monitor in _monitors)
            {
                monitor.Dispose();
            }

            _monitors.Clear();
        }

        private void CheckDataSheetMonitors()
        {
            foreach (DataSheetMonitor monitor in _monitors)
            {
                // Invokes every monitor once, so display names taken from other sheets are current
                // right after a feed refresh.
                monitor.Invoke();
            }
        }

        private void CheckDisplayNameSourceColumns()
        {
            foreach (DataSheetColumn dsc in this.Columns)
            {
                if (dsc.MetaData.DisplayNameSource != null)
                {
                    // Display names for this column come from another sheet in the project or
                    // library. The source must be found before it can be monitored.
                    DataSheet sourceDs = CoreShared.GetDisplayNameSourceDataSheet(dsc.MetaData, this.Project);

                    if (sourceDs != null)
                    {
                        // A misconfigured displayNameColumn fails loudly here, rather than leaving
                        // the column silently unnamed.
                        if (!sourceDs.Columns.Contains(dsc.MetaData.DisplayNameColumn))
                        {
                            CoreShared.ThrowArgumentException("The 'displayNameColumn' was not found: '{0}'", dsc.MetaData.DisplayNameColumn);
                        }

                        // The check stops a repeated refresh from attaching a second monitor, and
                        // therefore a second callback, to the same source sheet.
                        if (!CoreShared.DataSheetIsMonitored(sourceDs.Name, this.DataSheetMonitors))
                        {
                            this.MonitorDataSheet(sourceDs.Name, this.OnDataSheetChanged);
                        }
                    }
                }
            }

            if (this.MetaData.DisplayNameSource != null)
            {
                // Same guard for the sheet level display name source.
                if (!CoreShared.DataSheetIsMonitored(this.MetaData.DisplayNameSource, this.DataSheetMonitors))
                {
                    this.MonitorDataSheet(this.MetaData.DisplayNameSource, this.OnDataSheetChanged);
                }
            }
        }

        private void CheckAndMonitorRowLimitSettingChangedEvent()
        {
            // Only scenario sheets take row limits, so only they subscribe.
            // CloseRowLimitSettingChangedEvent uses the same condition, which keeps subscribe and
            // unsubscribe symmetric.
            if (this.DataScope == DataScope.Scenario)
            {
                this.Library.RowLimitSettingChanged += this.RowLimitChange;
            }
        }

        private void CloseRowLimitSettingChangedEvent()
        {
            if (this.DataScope == DataScope.Scenario)
            {
                this.Library.RowLimitSettingChanged -= this.RowLimitChange;
            }
        }

        private void RowLimitChange (object sender, EventArgs e)
        {   
            // Only a sheet currently showing limited rows is reloaded. Sheets holding a full table
            // ignore the new setting.
            if (_isRowLimitApplied)
            {
                using (DataStore store = this.Library.CreateDataStore())
                {
                    // Drops the current table first. Throws if the sheet has unsaved changes, so a
                    // limit change never discards edits.
                    this.PRIVATE_ResetData();

                    // Ask the data store to load the data with the row limit
                    _data = store.CreateDataTable(this, this.Library.GetRowLimit());
                }
            }
        }

        private bool HasDataWork(DataStore store)
        {
            // Once loaded, the answer comes from the in-memory visible rows, including unsaved
            // adds and deletes, not from the store.
            if (_data != null)
            {
                return (_data.DefaultView.Count > 0);
            }
            else
            {
                if (store == null)
                {
                    // A temporary store is opened only when the caller gave none. It is disposed
                    // before returning.
                    using (DataStore localStore = this.Library.CreateDataStore())
                    {
                        return localStore.TableHasData(this);
                    }
                }
                else
                {
                    return store.TableHasData(this);
                }
            }
        }

        private void LoadData(DataStore store)
        {
            // Loading is a no-op when a table is already present. Callers that need a fresh load
            // must set _data to null first, as PRIVATE_ResetData does.
            if (_data == null)
            {
                DataStore localStore = store;
                bool localStoreCreated = false;
                if (localStore == null)
                {
                    localStore = this.Library.CreateDataStore();
                    // The flag records ownership. Only a store created here is disposed here; a
                    // caller's store is left open.
                    localStoreCreated = true;
                }

                _data = this.CreateDataTable(localStore);
                // Defaults are applied after every fresh load, because a new DataTable does not
                // carry them.
                this.SetDefaultValues();

                if (localStoreCreated)
                {
                    // Release any resources
                    localStore.Dispose();
                }

                // A table loaded through this path is always the full table, never a limited one.
                _isRowLimitApplied = false;
            }
        }

        private DataRow GetDataRowWork()
        {
            if (!_metaData.IsSingleRow)
            {
                // Only single row sheets may be read as one row.
                CoreShared.ThrowInvalidOperationException(Properties.Resources.CORE_SINGLE_ROW_REQUIRED);
            }

            // Null is returned both when there are no rows and when there is more than one visible
            // row, so callers treat both the same.
            if (_data.DefaultView.Count == 1)
            {
                return _data.DefaultView[0].Row;
            }

            return null;
        }

        // Builds and returns a comma-delimited list of column names from
        // the datasheet. This function surrounds each column name with
        // brackets.
        private string CreateColumnListFromDataSheet(bool includeScenarioId)
        {
            StringBuilder sb = new StringBuilder();

            // ScenarioId is placed first so the column list lines up with the SELECT built in
            // CopyResultWork, whose first item is the target scenario id.
            if (includeScenarioId)
            {
                // Add the Scenario ID column first
                sb.AppendFormat(
                    CultureInfo.InvariantCulture,
                    "[{0}],",
                    "ScenarioId");
            }

            foreach (DataSheetColumn col in this.Columns)
            {
                // The primary key is left out so inserted copies do not reuse the source rows' key
                // values.
                if (!col.IsPrimaryKey)
                {
                    sb.AppendFormat(
                        CultureInfo.InvariantCulture,
                        "[{0}],",
                        col.Name);
                }
            }

            // Example: columns Id (key), A and B with the scenario id included give
            // "[ScenarioId],[A],[B]".
            return sb.ToString().TrimEnd(new char[] { ',' });
        }

        private void SetSingleRowValue(string columnName, object value)
        {
            // NewRow picks up the column defaults set by SetDefaultValues, so only the named
            // column differs from defaults.
            DataRow newRow = _data.NewRow();
            newRow[columnName] = value;
            if (this.CanValidate)
            {
                // Validating sheets need an explicit identity from the library sequence. Other
                // sheets leave the key to the store.
                newRow[this.PrimaryKeyColumn.Name] = this.Library.GetNextSequenceId();
            }

            // The add is wrapped in Begin/End so the empty to non-empty HasDataChanged event fires
            // when the first value creates the row.
            this.BeginAddRows();
            
            _data.Rows.Add(newRow);
            
            this.EndAddRows();
        }

        private bool RowHasValidData(DataRow dr, string columnName)
        {
            // Decides whether a single row still holds anything besides the column being cleared.
            // If not, the caller deletes the row instead of keeping an all-null row.
            foreach (DataSheetColumn dsc in this.Columns)
            {
                // Skip the primary key column only in the sense that we are only interested
                // in columns other than the primary key column in deciding whether the data column
                // has data. Since the primary key column will never be NULL, that's why we
                // skip this column.

                if (dsc != this.PrimaryKeyColumn && dsc.Name != columnName)
                {
                    // We also do not want to compare our singly userValue to columns where the
                    // data is null.  Example of a niggle with a multi-column validation datasheet where 
                    // one column has been edited and the others are left null.

                    if (dr[dsc.Name] != DBNull.Value)
                    {
                        // One non-null value in any other non-key column is enough to keep the
                        // row.
                        return true;
                    }
                }
            }

            return false;
        }

        private static object FormatValueForDataSheet(object val)
        {
            // Booleans are stored as integers: true becomes -1 and false becomes 0.
            if (val is bool)
            {
                // If the incoming value is a check box value (bool),
                // then convert this to an integer.
                bool checkVal = (bool)val;
                if (checkVal)
                {
                    // True
                    return -1;
                }
                else
                {
                    // False
                    return 0;
                }
            }
            else if (val is string)
            {
                // Trim strings
                string stringVal = Convert.ToString(val, CultureInfo.InvariantCulture).Trim();
                // Whitespace-only strings become DBNull after trimming. For example, "  " is
                // stored as empty, while " 7 " becomes "7".
                if (string.IsNullOrEmpty(stringVal))
                {
                    return DBNull.Value;
                }
                else
                {
                    return stringVal;
                }
            }
            else if (val == null)
            {
                // Null is mapped to DBNull because DataRow cells cannot hold a CLR null.
                return DBNull.Value;
            }

            // Return the value without changing anything
            return val;
        }

        private static Dictionary<int, DataRow> GetPrimaryKeyLookup(DataTable dt, string primaryKeyColumn)
        {
            Dictionary<int, DataRow> lookup = new Dictionary<int, DataRow>();

            // A table without the key column yields an empty lookup, so every incoming row falls
            // back to the display member match.
            if (dt.Columns.Contains(primaryKeyColumn))
            {
                foreach (DataRow dr in dt.Rows)
                {
                    // Deleted rows and rows with no key are skipped. Two live rows with the same
                    // key make Dictionary.Add throw.
                    if (dr.RowState != DataRowState.Deleted && dr[primaryKeyColumn] != DBNull.Value)
                    {
                        // Keys are read as Int32, so a key value outside the Int32 range throws
                        // here.
                        lookup.Add(Convert.ToInt32(dr[primaryKeyColumn], CultureInfo.InvariantCulture), dr);
                    }
                }
            }

            return lookup;
        }

        private static Dictionary<string, DataRow> GetDisplayMemberLookup(DataTable dt, string displayMemberColumn)
        {
            Dictionary<string, DataRow> lookup = new Dictionary<string, DataRow>();

            foreach (DataRow dr in dt.Rows)
            {
                if (dr.RowState != DataRowState.Deleted)
                {
                    // Keys are upper-cased, so display names that differ only in case match. Two
                    // live rows whose names differ only in case make Add throw. A DBNull name
                    // becomes the empty string key.
                    lookup.Add(Convert.ToString(dr[displayMemberColumn]).ToUpper(), dr);
                }
            }

            return lookup;
        }

        // Transform numeric values to display values
        internal void TransformToDisplayValues(DataTable data)
        {
            foreach (DataSheetColumn col in this.Columns)
            {
                // Key columns keep their numbers. Only lookup columns are turned into display
                // text.
                if (!col.IsPrimaryKey)
                {
                    if (col.ValidationTable != null)
                    {
                        foreach (DataRow row in data.Rows)
                        {
                            if (row[col.Name] != DBNull.Value)
                            {
                                // Replaces each stored identity with its display name in place.
                                // The column must therefore accept strings, as an untyped export
                                // table does.
                                int indexVal = Convert.ToInt32(row[col.Name], CultureInfo.InvariantCulture);
                                row[col.Name] = col.ValidationTable.GetDisplayName(indexVal);
                            }
                        }
                    }
                }
            }
        }

        // Transform display values to numbers
        internal void TransformFromDisplayValues(DataTable data)
        {
            foreach (DataSheetColumn col in this.Columns)
            {
                if (!col.IsPrimaryKey)
                {
                    if (col.ValidationTable != null)
                    {
                        foreach (DataRow row in data.Rows)
                        {
                            // Checked inside the row loop, so an incoming table with no rows never
                            // reports a missing column.
                            if (data.Columns[col.Name] == null)
                            {
                                // Every lookup column must be present in incoming data, even if
                                // every value would be empty.
                                CoreShared.ThrowDataException(string.Format(CultureInfo.InvariantCulture, Properties.Resources.CORE_INCOMING_DATA_MISSING, col.DisplayName));
                            }

                            // Empty cells stay DBNull and are not translated.
                            if (row[col.Name] != DBNull.Value)
                            {
                                // Source string
                                string strIn = Convert.ToString(row[col.Name], CultureInfo.InvariantCulture);

                                // Transalated string value in integer format
                                int indexVal = this.TransformDisplayValue(strIn, col);
                                row[col.Name] = indexVal;
                            }
                        }
                    }
                }
            }
        }

        private int TransformDisplayValue ( string strIn, DataSheetColumn col)
        {
            // An unknown display name fails the whole translation. Nothing is guessed or created.
            if (!col.ValidationTable.ContainsValue(strIn))
            {
                string dataSheetName = col.ValidationTable.DataSource.TableName;

                // For sheet-backed columns the message names the source sheet by its display name.
                // The project is tried before the library, matching where such sheets are looked
                // up elsewhere.
                if (col.Formula1 != null)
                {
                    DataSheet sheet = null;

                    if (this.Project != null)
                    {
                        sheet = this.Project.GetDataSheet(col.Formula1);
                    }

                    if (sheet == null)
                    {
                        if (this.Library != null)
                        {
                            sheet = this.Library.GetDataSheet(col.Formula1);
                        }
                    }

                    if (sheet != null)
                    {
                        dataSheetName = sheet.DisplayName;
                    }
                }

                throw new DataTranslateException(
                        string.Format(CultureInfo.InvariantCulture, 
                        Properties.Resources.CORE_DATA_TRANSLATE_ERROR,
                        strIn,
                        dataSheetName));
            }

            // Display name matching follows ValidationTable.ContainsValue and GetValue. This
            // method adds no case folding of its own.
            return col.ValidationTable.GetValue(strIn);
        }

        // Returns a data table with pasted data and data already in the datasheet
        // Each row has its identity and matching display value from the database
        // to ensure no double keys are present, to be used with project scoped datasheets.
        private DataTable MakeComboPasteTable(DataTable incomingData)
        {
            // Without a key column in the incoming data, rows can only be matched by display name,
            // and existing keys are kept.
            bool hasPK = incomingData.Columns.Contains(this.PrimaryKeyColumn.Name);

            // Start with an empty data table
            DataTable dt = this.GetData().Clone();

            // Add the datasheet data
            foreach (DataRow row in this.GetData().Rows)
            {
                // Deleted rows are skipped, so a name freed by an unsaved delete may be reused by
                // the paste.
                if (row.RowState != DataRowState.Deleted)
                {
                    DataRow newRow = dt.NewRow();

                    foreach (DataSheetColumn col in this.Columns)
                    {
                        // Copies only sheet columns. System columns such as PelbeRex_Sort keep
                        // their defaults in the combined table.
                        newRow[col.Name] = row[col.Name];
                    }

                    dt.Rows.Add(newRow);
                }
            }

            Dictionary<int, DataRow> lookupPK = GetPrimaryKeyLookup(dt, this.PrimaryKeyColumn.Name);
            Dictionary<string, DataRow> lookupDM = GetDisplayMemberLookup(dt, this.MetaData.DisplayMember);

            foreach (DataRow incomingRow in incomingData.Rows)
            {
                bool isNewRow = false;
                DataRow masterRow = null;

                //Check key match
                if (hasPK)
                {
                    int? pkValue = CoreShared.GetNullableInt(incomingRow, this.PrimaryKeyColumn.Name);
                    // The key is matched first. A key match wins even if the display name also
                    // matches a different row.
                    if (pkValue.HasValue && lookupPK.ContainsKey(pkValue.Value))
                    {
                        masterRow = lookupPK[pkValue.Value];
                    }

                }

                // Check display member match
                if (masterRow == null)
                {
                    // Case-insensitive fallback: pasting "north" updates an existing "North" row
                    // instead of adding a duplicate.
                    string dmValue = Convert.ToString(incomingRow[this.MetaData.DisplayMember]).ToUpper();

                    if (lookupDM.ContainsKey(dmValue))
                    {
                        masterRow = lookupDM[dmValue];
                    }
                }

                if (masterRow == null)
                {
                    masterRow = dt.NewRow();
                    isNewRow = true;
                }

                // The identity is only copied when the incoming data has it

                foreach (DataSheetColumn col in this.Columns)
                {
                    // Key values overwrite the matched row's key only when the paste carries keys.
                    if (!col.IsPrimaryKey || hasPK)
                    {
                        masterRow[col.Name] = incomingRow[col.Name];
                    }
                }

                if (isNewRow)
                {
                    // Matched rows are updated in place. Only unmatched rows add new entries, so
                    // the result has one row per distinct key or name.
                    dt.Rows.Add(masterRow);
                }
            }

            return dt;
        }

        // Returns a data table with pasted data and data already in the datasheet,
        // without the identity column values.
        private DataTable MakeLessPasteTable(DataTable incomingData)
        {
            // Start with an empty data table
            DataTable dt = this.GetData().Clone();

            // Add the datasheet data
            foreach (DataRow delRow in this.GetData().Rows)
            {
                // Existing rows are copied without keys. Uniqueness is checked on values only,
                // since identities here are store assigned.
                if (delRow.RowState != DataRowState.Deleted)
                {
                    DataRow newRow = dt.NewRow();
                    foreach (DataSheetColumn col in this.Columns)
                    {
                        if (!col.IsPrimaryKey)
                        {
                            newRow[col.Name] = delRow[col.Name];
                        }
                    }

                    dt.Rows.Add(newRow);
                }
            }

            // Add the incoming data
            foreach (DataRow incomingRow in incomingData.Rows)
            {
                // Incoming deleted rows are ignored. Every other incoming row is appended, even if
                // it duplicates an existing one, so the later uniqueness check can see the
                // duplicate.
                if (incomingRow.RowState != DataRowState.Deleted)
                {
                    DataRow newRow = dt.NewRow();
                    foreach (DataSheetColumn col in this.Columns)
                    {
                        if (!col.IsPrimaryKey)
                        {
                            newRow[col.Name] = incomingRow[col.Name];
                        }
                    }

                    dt.Rows.Add(newRow);
                }
            }

            return dt;
        }

        /// <summary>
        /// Validates a paste into a data sheet where the data sheet is scoped to the project and
        /// the data sheet can use validation tables.  The paste input can use any legal transfer method (append, merge, overwrite).       
        /// </summary>
        /// <param name="data">
        /// Incoming data table to validate. 
        /// </param>
        /// <param name="store">
        /// Data store to use for accessing the database.
        /// </param>
        internal virtual void PasteValidateProjectScopedData(DataTable data, DataStore store)
        {
            // Same matching as MakeComboPasteTable, but applied to the live _data so matched rows
            // are edited in place.
            bool hasPrimaryKey = data.Columns.Contains(this.PrimaryKeyColumn.Name);

            Dictionary<int, DataRow> lookupKey = GetPrimaryKeyLookup(_data, this.PrimaryKeyColumn.Name);
            Dictionary<string, DataRow> lookupMember = GetDisplayMemberLookup(_data, this.MetaData.DisplayMember);

            foreach (DataRow proposedRow in data.Rows)
            {
                bool isNewRow = false;
                DataRow existingRow = null;

                // Check key match

                if (hasPrimaryKey)
                {
                    int? pkValue = CoreShared.GetNullableInt(proposedRow, this.PrimaryKeyColumn.Name);
                    // Rows are matched against the live table by key first, then by
                    // case-insensitive display name.
                    if (pkValue.HasValue && lookupKey.ContainsKey(pkValue.Value))
                    {
                        existingRow = lookupKey[pkValue.Value];
                    }
                }

                // Check display member match
                if (existingRow == null)
                {
                    string displayValue = Convert.ToString(proposedRow[this.MetaData.DisplayMember]).ToUpper();

                    if (lookupMember.ContainsKey(displayValue))
                    {
                        existingRow = lookupMember[displayValue];
                    }
                }

                // Add a new row if we did not find a row to modify
                if (existingRow == null)
                {
                    // There is no existing row
                    existingRow = _data.NewRow();

                    // Assign the row identity
                    existingRow[this.MetaData.ValueMember] = this.GetNextRowIdentity(store);

                    // This is a new row
                    isNewRow = true;
                }

                // Copy the data over...

                foreach (DataSheetColumn col in this.Columns)
                {
                    // Keys are never copied from the paste onto live rows, so an existing row
                    // keeps its identity.
                    if (!col.IsPrimaryKey)
                    {
                        existingRow[col.Name] = proposedRow[col.Name];
                    }
                }

                // Do the add last

                if (isNewRow)
                {
                    // Added after every column is filled, so each row enters the table complete.
                    _data.Rows.Add(existingRow);
                }
            }
        }

        /// <summary>
        /// Validates a paste into a data sheet where the data sheet is scoped to the project and the data 
        /// sheet CANNOT use validation tables.  Any transfer method other than overwrite appends the rows.
        /// </summary>
        /// <param name="data">
        /// Incoming data table for validation. 
        /// </param>
        /// <param name="transferMethod">
        /// Transfer method (append, merge or overwrite) to use for the validation.
        /// </param>
        internal virtual void PasteNoValidateProjectScopeData(DataTable data, DataTransferMethod transferMethod)
        {
            // #1780
            if (this.IsSingleRow)
            {
                // Single row sheets accept only Overwrite here, since any other method could leave
                // more than one row.
                if (transferMethod != DataTransferMethod.Overwrite)
                {
                    CoreShared.ThrowArgumentException(
                        "The transfer method must be 'overwrite' for single row datasheets.");
                }
            }

            // The primary key column must be AUTONUM for data sheets that cannot validate
            if (this.PrimaryKeyColumn != null)
            {
                // Pasted rows get no key from this method, so the store must be able to number
                // them.
                if (!this.PrimaryKeyColumn.IsAutoNum)
                { 
                    CoreShared.ThrowInvalidOperationException(
                        "The primary key column must be AUTONUM for data sheets that cannot validate.");
                }    
            }

            // Overwrite removes every existing row before the paste. Append and merge both just
            // add rows.
            if (transferMethod == DataTransferMethod.Overwrite)
            {
                // Delete existing rows
                CoreShared.DeleteAllTableRows(_data);
            }

            foreach (DataRow proposedRow in data.Rows)
            {
                // Every incoming row becomes a new row. There is no matching on sheets that cannot
                // validate.
                DataRow newRow = _data.NewRow();
                foreach (DataSheetColumn col in this.Columns)
                {
                    if (!col.IsPrimaryKey)
                    {
                        newRow[col.Name] = proposedRow[col.Name];
                    }
                }

                _data.Rows.Add(newRow);
            }
        }

        /// <summary>
        /// Validates and pastes data into a datasheet scoped to the project.
        /// </summary>
        /// <param name="incomingData">
        /// Data table being pasted into the datasheet.
        /// </param>
        /// <param name="transferMethod">
        /// Transfer method (append, merge, or overwrite) to apply to the paste operation.
        /// </param>
        internal virtual void PasteProjectScopedData(DataTable incomingData, DataTransferMethod transferMethod) 
        {
            // Single row sheets are always overwritten, whatever method the caller asked for.
            if (this.IsSingleRow)
            {
                // Failsafe, overwrite a single row datasheet
                transferMethod = DataTransferMethod.Overwrite;
            }

            // Translate display names in command to integer values
            this.TransformFromDisplayValues(incomingData);

            DataTable sqDt = incomingData;

            // Merge incoming paste data and existing datasheet data into
            // single data table, if the datasheet can validate
            // (it could be a non-validating datasheet)
            if (this.CanValidate)
            {
                // This will use merge logic and only consider cases where
                // values are unique among the display and key columns
                sqDt = this.MakeComboPasteTable(incomingData);
            }
            else
            {
                // When appending, validate the existing datasheet rows
                // together with the pasted rows
                if (transferMethod == DataTransferMethod.Append)
                {
                    // Non-validating Append must check existing and incoming rows together.
                    // Overwrite and Merge validate only the incoming rows.
                    sqDt = this.MakeLessPasteTable(incomingData);
                }
            }

            // Validate as appropriate with the validation methods
            // available based on the type of datasheet
            this.ValidateSingleRow(sqDt, DataTransferMethod.Overwrite);
            // Validation runs before BeginAddRows, so a failure raises no row events and leaves
            // the table untouched.
            this.Validate(sqDt, DataTransferMethod.Overwrite);

            try
            {
                // Pasting should loosely mimick the UI and trigger
                // the same events. Pasting is always an add and a modify op.
                this.BeginAddRows();
                this.BeginModifyRows();

                // Identity reads and row changes share one transaction. Without Complete it is
                // abandoned.
                using (PelbeRexTransactionScope transaction = Session.CreateTransactionScope())
                {
                    using (DataStore store = this.Library.CreateDataStore())
                    {
                        if (this.CanValidate)
                        {
                            // The original incoming data is applied, not sqDt. sqDt existed only
                            // for validation.
                            this.PasteValidateProjectScopedData(incomingData, store);
                        }
                        else
                        {
                            this.PasteNoValidateProjectScopeData(incomingData, transferMethod);
                        }
                    }


                    transaction.Complete();
                }
            }
            finally
            {
                // End events run even when the paste throws, so listeners never see an unmatched
                // Begin.
                this.EndAddRows();
                this.EndModifyRows();
            }
        }

        /// <summary>
        /// Validates a paste into a data sheet where the data sheet is scoped to the library or scenario.
        /// </summary>
        /// <param name="incomingData">
        /// Incoming data table to validate.
        /// </param>
        /// <param name="transferMethod">
        /// Transfer method (append, merge or overwrite) to use for the validation.
        /// </param>
        internal virtual void PasteNonProjectScopedData(DataTable incomingData, int? sourceItemid, string sourceLibraryName, DataTransferMethod transferMethod)
        {
            // Library and scenario pastes translate and validate incoming rows with the caller's
            // transfer method, so Append also counts existing rows toward uniqueness.
            this.TransformFromDisplayValues(incomingData);

            this.ValidateSingleRow(incomingData, transferMethod);
            this.Validate(incomingData, transferMethod);

            // The delete is wrapped in its own Begin/End pair, so listeners see a separate delete
            // before the merge adds rows.
            if (transferMethod == DataTransferMethod.Overwrite)
            {
                DataTable existing = this.GetData();

                try
                {
                    this.BeginDeleteRows();
                    CoreShared.DeleteAllTableRows(existing);
                }
                finally
                {
                    this.EndDeleteRows();
                }
            }

            // Merge always appends, so an Overwrite works as delete-all followed by append.
            this.Merge(incomingData, sourceItemid, sourceLibraryName);
        }


        private void ValidateSourceExternalFile(DataRow row, string columnName, int? sourceItemId, string sourceLibraryName)
        {
            // Empty cells carry no file and need no check.
            if (row[columnName] == DBNull.Value)
            {
                return;
            }

            // Without a source item id there is no known source folder, so the file is taken as
            // already present.
            if (!sourceItemId.HasValue)
            {
                return;
            }

            string fileName = Convert.ToString(row[columnName], CultureInfo.InvariantCulture);

            // The file can only be found through the open library. Pasting from a library that is
            // not open, or from an unknown one, fails here.
            if (sourceLibraryName == null || !CoreShared.PathsIdentical(this.Library.Connection.ConnectionString, sourceLibraryName))
            {
                CoreShared.ThrowDataException("The external file '{0}' could not be pasted because the source library is no longer open:\n\n{1}", fileName, sourceLibraryName);
            }

            // We only throw these exceptions for project and scenario-scoped datasheets

            if (this.DataScope == DataScope.Project)
            {
                // Files are read from the source project's data folder, so a missing or deleted
                // source project is an error.
                if (!this.Library.Projects.Contains(sourceItemId.Value) || this.Library.Projects[sourceItemId.Value].IsDeleted)
                {
                    CoreShared.ThrowDataException("The external file '{0}' could not be pasted because its source project no longer exists:\n\nProject ID: {1}\n\n{2}", fileName, sourceItemId.Value, sourceLibraryName);
                }
            }
            else if (this.DataScope == DataScope.Scenario)
            {
                // Same rule for scenario scope: a missing or deleted source scenario has no folder
                // to read.
                if (!this.Library.Scenarios.Contains(sourceItemId.Value) || this.Library.Scenarios[sourceItemId.Value].IsDeleted)
                {
                    CoreShared.ThrowDataException("The external file '{0}' could not be pasted because its source scenario no longer exists:\n\nScenario ID: {1}\n\n{2}", fileName, sourceItemId.Value, sourceLibraryName);
                }
            }

            string sourceDataFolderName;
            string targetDataFolderName;

            if (this.DataScope == DataScope.Project)
            {
                DataSheet sourceDataSheet = this.Library.Projects[sourceItemId.Value].GetDataSheet(this.Name);
                sourceDataFolderName = this.Library.GetFolderName(LibraryFolderType.Data, sourceDataSheet, false);
                targetDataFolderName = this.Library.GetFolderName(LibraryFolderType.Data, this, false);
            }
            else if (this.DataScope == DataScope.Scenario)
            {
                DataSheet sourceDataSheet = this.Library.Scenarios[sourceItemId.Value].GetDataSheet(this.Name);
                sourceDataFolderName = this.Library.GetFolderName(LibraryFolderType.Data, sourceDataSheet, false);
                targetDataFolderName = this.Library.GetFolderName(LibraryFolderType.Data, this, false);
            }
            else
            {
                // Library scoped sheets read and write the same library folder, since there is one
                // library sheet of each name.
                DataSheet sourceDs = this.Library.GetDataSheet(this.Name);
                sourceDataFolderName = this.Library.GetFolderName(LibraryFolderType.Data, sourceDs, false);
                targetDataFolderName = this.Library.GetFolderName(LibraryFolderType.Data, this, false);
            }

            if (!Directory.Exists(sourceDataFolderName))
            {
                CoreShared.ThrowDataException("The external file '{0}' could not be pasted not be pasted because its source folder no longer exists:\n\n{1}", fileName, sourceDataFolderName);
            }

            string sourcePath = Path.Combine(sourceDataFolderName, fileName);
            string targetPath = Path.Combine(targetDataFolderName, fileName);

            // The referenced file itself must still exist, not just its folder.
            if (!File.Exists(sourcePath))
            {
                CoreShared.ThrowDataException("The external file '{0}' could not be pasted because its source file no longer exists:\n\n{1}", fileName, sourcePath);
            }

            // Copy the source file over, if the target does not exist

            if (!File.Exists(targetPath))
            {
                // The target folder may not exist yet for a sheet that never had files.
                CoreShared.CreateDirectoryIfRequired(targetDataFolderName, true);
                File.Copy(sourcePath, targetPath);
            }
        }

        private static bool IsDependent(DataSheet ds1, DataSheet ds2)
        {
            foreach (DataSheetColumn dsc in ds1.Columns)
            {
                // Dependence means a column of ds1 names ds2 in Formula1, that is, it draws its
                // values from ds2's keys.
                if (dsc.Formula1 == ds2.Name)
                {
                    return true;
                }
            }

            return false;
        }

        private void ReCascadeDeleteRows(IEnumerable<DataRow> keyRows, DataStore store)
        {
            this.ReCascadeDeleteWork(keyRows, this, store);
        }

        private void ReCascadeDeleteWork(IEnumerable<DataRow> keyRows, DataSheet target, DataStore store)
        {
            // Library deletes look at library feeds and project deletes at the owning project's
            // feeds. Every scenario in the library is checked in both cases.
            if (this.DataScope == DataScope.Library)
            {
                this.ReCascadeDeleteTable(this.DataFeed.Library.DataFeeds, keyRows, target, store);
            }
            else if (this.DataScope == DataScope.Project)
            {
                this.ReCascadeDeleteTable(this.DataFeed.Project.DataFeeds, keyRows, target, store);
            }

            // Now run for all scenarios
            foreach (Scenario s in this.Library.Scenarios)
            {
                this.ReCascadeDeleteTable(s.DataFeeds, keyRows, target, store);
            }
        }

        private void ReCascadeDeleteTable(
            DataFeedCollection dataFeeds, 
            IEnumerable<DataRow> keyRows,
            DataSheet target, 
            DataStore store)
        {
            foreach (DataFeed df in dataFeeds)
            {
                // Every sheet in every feed is scanned. Only dependent sheets do further work.
                foreach (DataSheet lessDataSheet in df.DataSheets)
                {
                    // Check to see if any of the lessDataSheet's columns
                    // rely on data from the target datasheet.
                    // If so, we have to update the data appropriately.
                    if (IsDependent(lessDataSheet, target))
                    {
                        this.ReCascadeDeleteConnectedSheets(
                            lessDataSheet,
                            keyRows, 
                            target, 
                            store);
                    }
                }
            }
        }

        private void ReCascadeDeleteConnectedSheets(
            DataSheet connectedTable,
            IEnumerable<DataRow> keyRows, 
            DataSheet target, 
            DataStore store)
        {
            // Checked again inside the key loop, because deleting a result scenario below can mark
            // this sheet deleted part way through.
            if (connectedTable.IsDeleted == true)
            {
                // Datasheet was deleted, no need to process
                return;
            }

            // Loop through each row the datasheet records (based on primary key)
            // that are being deleted.
            foreach (DataRow key in keyRows)
            {
                if (connectedTable.IsDeleted == true)
                {
                    // Datasheet was deleted, no need to process
                    return;
                }

                // Keys are read from the rows being deleted. Those rows must still be live, or the
                // read of a deleted row would throw, which is why the cascade runs before the rows
                // are removed.
                int recordid = Convert.ToInt32(key[target.PrimaryKeyColumn.Name], CultureInfo.InvariantCulture);

                foreach (DataSheetColumn dsc in connectedTable.Columns)
                {
                    // dsc.Formula1 will be the source datasheet
                    if (dsc.Formula1 == target.Name) 
                    {
                        // Example: column StratumId and key 12 give the filter "[StratumId]=12".
                        string filterStr = string.Format(
                            CultureInfo.InvariantCulture,
                            "[{0}]={1}",
                            dsc.Name,
                            recordid);

                        // Result scenarios are not edited row by row. Any reference to a deleted
                        // key removes the whole result scenario.
                        if (connectedTable.Scenario != null && connectedTable.Scenario.IsResult)
                        {
                            // Partial results will not contain all the data the result
                            // scenario actually depends upon - so until the result
                            // scenario has all its data, we cannot do the operation - 
                            // instead we just delete the result scenario entirely

                            if (store.TableHasData(connectedTable, filterStr))
                            {
                                connectedTable.Scenario.Delete();
                                // Leaves the column loop for this key, since the scenario is
                                // already gone.
                                break;
                            }
                        }
                        else
                        {
                            // Only current rows are selected, so rows already deleted earlier in
                            // the cascade are not found again.
                            DataRow[] connectedRows = connectedTable
                                .GetData(store)
                                .Select(filterStr, null, DataViewRowState.CurrentRows);

                            if (connectedRows.Length > 0)
                            {
                                // Library and project dependents cascade further first, while
                                // their rows are still live. Scenario sheets have no dependents to
                                // follow.
                                if (connectedTable.DataScope == DataScope.Library)
                                {
                                    connectedTable.ReCascadeDeleteWork(connectedRows, connectedTable, store);
                                }
                                else if (connectedTable.DataScope == DataScope.Project)
                                {
                                    connectedTable.ReCascadeDeleteWork(connectedRows, connectedTable, store);
                                }

                                connectedTable.BeginDeleteRows();

                                foreach (DataRow dr in connectedRows)
                                {
                                    // #1661 - Datasheet has already been deleted
                                    if (dr.RowState != DataRowState.Deleted)
                                    {
                                        // Goes through the virtual hook, so a dependent sheet can
                                        // choose how a reference to a deleted key is handled.
                                        connectedTable.DeleteReferencedRow(dr, dsc);
                                    }
                                }

                                connectedTable.EndDeleteRows();
                            }
                        }
                    }
                }
            }
        }

        private DataSheetColumnCollection GetExternalFileDataSheetColumns()
        {
            DataSheetColumnCollection cols = new DataSheetColumnCollection();

            foreach (DataSheetColumn dsc in this.Columns)
            {
                if (dsc.IsExternalFile == true)
                {
                    cols.Add(dsc);
                }
            }

            return cols;
        }

        private void CleanupExternalFiles(bool forResultScenario)
        {
            // Child processes skip cleanup entirely and leave their data folder as it is.
            if (this.Session.IsChildProcess)
            {
                // Child processes run in a canned run directory
                // and there's no need to remove extraneous files.
                // By skipping this step, we have another hook to
                // assist with incremental runs workflows where
                // packages are updated on the master library.
                return;
            }

            DataSheetColumnCollection externalFileDataSheetColumns = this.GetExternalFileDataSheetColumns();

            if (externalFileDataSheetColumns.Count == 0)
            {
                return;
            }

            // With nothing loaded there is nothing to compare the folder against, so no file is
            // deleted.
            if (this._data == null)
            {
                return;
            }

            string folderName = this.Library.GetFolderName(LibraryFolderType.Data, this, false);
            if (!Directory.Exists(folderName))
            {
                return;
            }

            // Get the file names that are still referenced by the PelbeRex database

            DataView dv;
            Dictionary<string, bool> referencedFiles = new Dictionary<string, bool>();

            if (forResultScenario)
            {
                // For a revert the files that must survive are those referenced by the original
                // row versions, including rows deleted in memory. Files added by unsaved rows are
                // removed.
                dv = new DataView(this._data, null, null, DataViewRowState.OriginalRows);
            }
            else
            {
                // After a save only current rows count, so a cleared or deleted entry loses its
                // file.
                dv = new DataView(this._data, null, null, DataViewRowState.CurrentRows);
            }

            // Don't clean up an external data ref file (.ref)

            string refFile = CoreShared.CreateExternalDataReferenceFileName(this, false);
            if (File.Exists(refFile))
            {
                ExternalRef file = ExternalRef.Load(refFile);
                // The sheet's own reference file is kept only for URL, ExtData and Library
                // reference types.
                if (file.RefType == ExternalReferenceType.Url || file.RefType == ExternalReferenceType.ExtData || file.RefType == ExternalReferenceType.Library)
                {
                    string refFileName = Path.GetFileName(refFile).ToUpperInvariant();
                    referencedFiles.Add(refFileName, true);
                }
            }

            foreach (DataRowView drv in dv)
            {
                // We need to iterate only through the external
                // file columns, since these can reference a filename

                foreach (DataSheetColumn dsc in externalFileDataSheetColumns)
                {
                    // Names are compared upper-case, so "map.tif" in a row protects "MAP.TIF" on
                    // disk regardless of case.
                    if (drv[dsc.Name] != DBNull.Value)
                    {
                        // Get the file name and its reference file name

                        string refFileName = 
                            Convert.ToString(drv[dsc.Name], CultureInfo.InvariantCulture)
                            .ToUpperInvariant();

                        if (!referencedFiles.ContainsKey(refFileName))
                        {
                            referencedFiles.Add(refFileName, true);
                            // A referenced file also protects its reference file. For example,
                            // "MAP.TIF" keeps "MAP.TIF.REF".
                            referencedFiles.Add(refFileName + ".REF", true);
                        }

                        // If the external file column has the includeExtensions
                        // attribute, we want to add the file with the specified
                        // extension

                        if (dsc.MetaData.Properties != null)
                        {
                            // Companions are protected too. "MAP.SHP" with includeExtensions
                            // "shx|dbf" keeps "MAP.SHX", "MAP.DBF" and their ".REF" files.
                            if (dsc.MetaData.Properties.Contains("includeExtensions"))
                            {
                                string[] ext = dsc.MetaData.Properties["includeExtensions"].Value.Split(new char[] { '|' });

                                foreach (string e in ext)
                                {
                                    string sibling = Path.ChangeExtension(refFileName, e.ToUpperInvariant());
                                    if (!referencedFiles.ContainsKey(sibling))
                                    {
                                        referencedFiles.Add(sibling, true);
                                        referencedFiles.Add(sibling + ".REF", true);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Scan the source directory and delete any file names that are not
            // referenced in the database.

            string[] fileNames = Directory.GetFiles(folderName);

            // Every unlisted file in the folder is deleted, including files copied there by hand.
            foreach (string fileName in fileNames)
            {
                string check = Path.GetFileName(fileName).ToUpperInvariant();

                if (!referencedFiles.ContainsKey(check))
                {
                    // Ensure there's no read-only flag or anything stopping us
                    File.SetAttributes(fileName, FileAttributes.Normal);
                    File.Delete(fileName);
                }
            }

            // Finally, remove any .ref file that sits beside a real file
            // in the datasheet directory.

            string[] allFileNames = Directory.GetFiles(folderName);

            // Second pass: a reference file beside the real file is redundant and is removed. The
            // EndsWith test is case-sensitive, so only names ending in lower-case ".ref" are
            // skipped as reference files here.
            foreach (string allFileName in allFileNames)
            {
                if (!allFileName.EndsWith(".ref"))
                {
                    string refName = CoreShared.CreateExternalDataReferenceFileName(allFileName);
                    if (File.Exists(refName))
                    {
                        File.SetAttributes(refName, FileAttributes.Normal);
                        File.Delete(refName);
                    }
                }
            }
        }

        private void ImportExternalFile(DataTable data, string columnName, string importFileName)
        {
            bool isSessionChild = this.IsChildRun(importFileName);

            // Child runs resolve the data folder differently, based on the last argument passed to
            // GetFolderNameInternal.
            string destPath = this.Library.GetFolderNameInternal(LibraryFolderType.Data, this, true, !isSessionChild);

            // Copy each source file only once within this function. If the same file is encountered again,
            // we merely use the already-generated file name.
            
            Dictionary<string, string> done = new Dictionary<string,string>();

            foreach (DataRow dr in data.Rows)
            {
                // Null means there is nothing to copy: an empty cell, or a file already in the
                // destination, whose cell has been reduced to the bare name.
                string sourcePath = GetDataFilePath(dr, columnName, destPath, importFileName);

                // sourcePath will be NULL for empty rows and rows that have already been updated
                if (sourcePath != null)
                {
                    // Get the file name from the source path

                    string sourceName = Path.GetFileName(sourcePath);
                    
                    // Generate a potential name for the file, and then create a filename that doesn't
                    // already exist, given the files already contained in this datasheet folder

                    string destName = Path.Combine(destPath, sourceName);

                    // A name clash in the destination either reuses the copy made earlier in this
                    // import or gets a new name, so an existing file is never overwritten.
                    if (File.Exists(destName))
                    {
                        // The same source path seen again maps to the name given on its first
                        // copy, so it is copied once.
                        if (done.ContainsKey(sourcePath))
                        {
                            dr[columnName] = done[sourcePath];
                        }
                        else
                        {
                            // GetNextFileName chooses a name not yet used in destPath, and the
                            // cell is updated to that name.
                            destName = CoreShared.GetNextFileName(destName, destPath);
                            string destFileName = Path.GetFileName(destName);
                            File.Copy(sourcePath, destName);
                            dr[columnName] = destFileName;
                            done.Add(sourcePath, destFileName);
                        }
                    }
                    else
                    {
                        // Copy the file into the datasheet folder
                        File.Copy(sourcePath, destName);

                        // Update the filename in the import data
                        dr[columnName] = sourceName;
                        // Records the copy so later rows with the same source reuse sourceName.
                        done.Add(sourcePath, sourceName);
                    }

                    // Finally, we need to update potential companion files
                    // if the 'includeExtensions' are set (i.e, shapefiles
                    // require a minumum of 4 companion files).
                    DataSheetColumn dsc = this.Columns[columnName];

                    if (dsc.MetaData.Properties != null)
                    {
                        if (dsc.MetaData.Properties.Contains("includeExtensions"))
                        {
                            string[] ext = dsc.MetaData.Properties["includeExtensions"].Value.Split(new char[] { '|' });

                            foreach (string e in ext)
                            {
                                // Companions follow the source path's directory, and the
                                // destination name keeps any rename. Existing companions at the
                                // destination are kept.
                                string source = Path.ChangeExtension(sourcePath, e);
                                if (File.Exists(source))
                                {
                                    string dest = Path.ChangeExtension(destName, e);
                                    if (!File.Exists(dest))
                                    {
                                        File.Copy(source, dest);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        private static string GetDataFilePath(DataRow dr, string columnName, string destPath, string importFileName)
        {
            // A DBNull cell has no file.
            if (dr[columnName] == DBNull.Value)
            {
                return null;
            }

            string sourcePath = CoreShared.GetDataStr(dr, columnName);

            if (string.IsNullOrEmpty(sourcePath))
            {
                return null;
            }

            string sourceName = Path.GetFileName(sourcePath);
            string destName = Path.Combine(destPath, sourceName);

            // Rooted paths are used only if the file exists. A rooted path already inside the
            // destination is reduced to its bare name, with no copy.
            if (Path.IsPathRooted(sourcePath))
            {
                // We have an absolute path

                if (!File.Exists(sourcePath))
                {
                    CoreShared.ThrowDataException("The import file was not found: {0}", sourcePath);
                }
                else
                {
                    if (string.Compare(sourcePath, destName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        // The file in question is already in the datasheet folder.
                        // Clean up the source before returning.

                        dr[columnName] = sourceName;
                        return null;
                    }
                    else
                    {
                        return sourcePath;
                    }
                }
            }

            // Not absolute, so start by modifying to be relative to the import file name
            sourcePath = Path.Combine(Path.GetDirectoryName(importFileName),sourceName);

            if (File.Exists(sourcePath))
            {
                return sourcePath;
            }

            // Try the input directory next
            sourcePath = Path.Combine(importFileName + ".external", sourceName);

            if (File.Exists(sourcePath))
            {
                return sourcePath;
            }

            // Then, check to see if the filename, without a path, is already
            // in the correct library folder

            sourcePath = Path.Combine(destPath, sourceName);

            // Already in the destination folder. The cell keeps its bare name and no copy is made.
            if (File.Exists(sourcePath))
            {
                return null;
            }

            // The return after this line is only reached if ThrowDataException returns without
            // throwing.
            CoreShared.ThrowDataException("The import file was not found: {0}", sourceName);
            return null;
        }

        private void ValidateCompoundUnique(DataTable data, DataTransferMethod transferMethod, DataSheetValidationMetaData compoundUnique)
        {
            // Build a dictionary of current values
            Dictionary<string, bool> valueLookup = new Dictionary<string, bool>();
            // One counter runs across both tables, so nulls from existing and incoming rows never
            // share a key.
            int id = 0;

            // Append checks incoming rows against existing rows as well as against each other.
            // Overwrite and Merge check only the incoming rows.
            if (transferMethod == DataTransferMethod.Append)
            {
                // Add existing datasheet rows
                this.BuildCompoundUniqueLookup(_data, compoundUnique, valueLookup, ref id);
            }

            // Walk through incoming data and add rows
            this.BuildCompoundUniqueLookup(data, compoundUnique, valueLookup, ref id);
        }

        // For uniqueness checks, we need to build up unique "strings" from the values, 
        // and in the case of NullOrUnique, we add a counter so nulls act as unique.
        private void BuildCompoundUniqueLookup(DataTable data, DataSheetValidationMetaData unique, Dictionary<string, bool> lookup, ref int id)
        {
            foreach (DataRow dr in data.Rows)
            {
                // Deleted rows never take part in uniqueness.
                if (dr.RowState != DataRowState.Deleted)
                {
                    string strValue = null;

                    // Append each value in this row to build up the item string
                    foreach (DataSheetColumnMetaData dscmd in unique.Columns)
                    {
                        object value = dr[dscmd.Name];

                        // Whitespace-only values count as null.
                        if (value == DBNull.Value || string.IsNullOrWhiteSpace(Convert.ToString(value, CultureInfo.InvariantCulture)))
                        {
                            if (unique.ValidationType == DataSheetValidationType.Unique)
                            {
                                // Under Unique, nulls compare equal, so two rows both null in a
                                // column clash.
                                strValue += ":PELBEREX_NULL";
                            }
                            else if (unique.ValidationType == DataSheetValidationType.UniqueOrNull)
                            {
                                // Unique or null must consider all nulls unique
                                // hence we use the counter and not null
                                strValue += ":PELBEREX_NULL-" + id;
                                id++;
                            }

                            continue;
                        }

                        // Values are joined with ":" in column order. ("a", 1) gives ":a:1".
                        strValue += ":" + Convert.ToString(value, CultureInfo.InvariantCulture);
                    }

                    // Upper-casing makes the check case-insensitive, so "North" and "NORTH" are
                    // duplicates.
                    strValue = strValue.ToUpper(CultureInfo.InvariantCulture);

                    // The first repeated key throws. Rows before it are left in the lookup, which
                    // is discarded.
                    if (lookup.ContainsKey(strValue))
                    {
                        CoreShared.ThrowDataException(this.CreateCompoundUniqueExceptionText(unique));
                    }

                    lookup.Add(strValue, true);
                }
            }
        }
        
        private void ValidateLessEqual(DataTable data, DataSheetValidationMetaData lessEqual)
        {
            foreach (DataRow dr in data.Rows)
            {
                this.ValidateLessEqualForRow(dr, lessEqual);
            }
        }

        private void ValidateLessEqualForRow(DataRow dr, DataSheetValidationMetaData lessEqual)
        {
            // Deleted rows should not be included
            if (dr.RowState == DataRowState.Deleted)
            {
                return;
            }

            object leftValue = dr[lessEqual.Columns[0].Name];
            object rightValue = dr[lessEqual.Columns[1].Name];

            // A row with either side empty passes. The rule only applies when both values are
            // present.
            if (leftValue == DBNull.Value || string.IsNullOrEmpty(Convert.ToString(leftValue, CultureInfo.InvariantCulture))) { return; }
            if (rightValue == DBNull.Value || string.IsNullOrEmpty(Convert.ToString(rightValue, CultureInfo.InvariantCulture))) { return; }

            // Both sides are parsed as invariant numbers. Example: left 5 and right 3 fails, while
            // 3 and 3 passes.
            double leftDouble = double.Parse(Convert.ToString(leftValue, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture);
            double rightDouble = double.Parse(Convert.ToString(rightValue, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture);

            if (leftDouble > rightDouble)
            {
                CoreShared.ThrowDataException(string.Format(CultureInfo.InvariantCulture, Properties.Resources.CORE_VALIDATION_LESSEQUAL_FAILURE,
                    this.Columns[lessEqual.Columns[0].Name].DisplayName,
                    this.Columns[lessEqual.Columns[1].Name].DisplayName));
            }
        }

        private static void ValidateWholeNumber(string userValue, DataSheetColumn col)
        {
            // Bounds come from the column's Formula1 and Formula2 text, read as invariant
            // integers. Between and NotBetween use both; the other conditions use Formula1 only.
            if (col.ValidationCondition == ColumnValidationCondition.Between)
            {
                int low = Convert.ToInt32(col.Formula1, CultureInfo.InvariantCulture);
                int high = Convert.ToInt32(col.Formula2, CultureInfo.InvariantCulture);
                bool shape = CoreShared.ValidateBetween(userValue, low, high);

                if (!shape)
                {
                    CoreShared.ThrowDataException(CoreShared.FormatBetweenError(col.DisplayName, low, high));
                }
            }
            else if (col.ValidationCondition == ColumnValidationCondition.Equal)
            {
                int val = Convert.ToInt32(col.Formula1, CultureInfo.InvariantCulture);
                bool shape = CoreShared.ValidateEqual(userValue, val);

                if (!shape)
                {
                    CoreShared.ThrowDataException(CoreShared.FormatEqualError(col.DisplayName, val));
                }
            }
            else if (col.ValidationCondition == ColumnValidationCondition.Greater)
            {
                int low = Convert.ToInt32(col.Formula1, CultureInfo.InvariantCulture);
                bool shape = CoreShared.ValidateGreater(userValue, low);

                if (!shape)
                {
                    CoreShared.ThrowDataException(CoreShared.FormatGreaterError(col.DisplayName, low));
                }
            }
            else if (col.ValidationCondition == ColumnValidationCondition.GreaterEqual)
            {
                int low = Convert.ToInt32(col.Formula1, CultureInfo.InvariantCulture);
                bool shape = CoreShared.ValidateGreaterEqual(userValue, low);

                if (!shape)
                {
                    CoreShared.ThrowDataException(CoreShared.FormatGreaterEqualError(col.DisplayName, low));
                }
            }
            else if (col.ValidationCondition == ColumnValidationCondition.Less)
            {
                int high = Convert.ToInt32(col.Formula1, CultureInfo.InvariantCulture);
                bool shape = CoreShared.ValidateLess(userValue, high);

                if (!shape)
                {
                    CoreShared.ThrowDataException(CoreShared.FormatLessError(col.DisplayName, high));
                }
            }
            else if (col.ValidationCondition == ColumnValidationCondition.LessEqual)
            {
                int high = Convert.ToInt32(col.Formula1, CultureInfo.InvariantCulture);
                bool shape = CoreShared.ValidateLessEqual(userValue, high);

                if (!shape)
                {
                    CoreShared.ThrowDataException(CoreShared.FormatLessEqualError(col.DisplayName, high));
                }
            }
            else if (col.ValidationCondition == ColumnValidationCondition.NotBetween)
            {
                int low = Convert.ToInt32(col.Formula1, CultureInfo.InvariantCulture);
                int high = Convert.ToInt32(col.Formula2, CultureInfo.InvariantCulture);
                bool shape = CoreShared.ValidateNotBetween(userValue, low, high);

                if (!shape)
                {
                    CoreShared.ThrowDataException(CoreShared.FormatNotBetweenError(col.DisplayName, low, high));
                }
            }
            else if (col.ValidationCondition == ColumnValidationCondition.NotEqual)
            {
                int val = Convert.ToInt32(col.Formula1, CultureInfo.InvariantCulture);
                bool shape = CoreShared.ValidateNotEqual(userValue, val);

                if (!shape)
                {
                    CoreShared.ThrowDataException(CoreShared.FormatNotEqualError(col.DisplayName, val));
                }
            }
            else if (col.ValidationCondition == ColumnValidationCondition.None)
            {
                int dummy;
                // With no condition the value only has to parse as an integer. This parse uses the
                // current culture, matching how ValidateDataValue turns the value into text.
                bool shape = int.TryParse(userValue, NumberStyles.Any, CultureInfo.CurrentCulture, out dummy);

                if (!shape)
                {
                    CoreShared.ThrowDataException(string.Format(
                        CultureInfo.InvariantCulture, 
                        Properties.Resources.CORE_ERROR_INTEGER, 
                        col.DisplayName));
                }
            }
        }

        private static void ValidateDecimalNumber(string userValue, DataSheetColumn col)
        {
            if (col.ValidationCondition == ColumnValidationCondition.Between)
            {
                // Same conditions as the whole number check, but bounds and value are doubles.
                double low = Convert.ToDouble(col.Formula1, CultureInfo.InvariantCulture);
                double high = Convert.ToDouble(col.Formula2, CultureInfo.InvariantCulture);
                bool shape = CoreShared.ValidateBetween(userValue, low, high);

                if (!shape)
                {
                    CoreShared.ThrowDataException(CoreShared.FormatBetweenError(col.DisplayName, low, high));
                }
            }
            else if (col.ValidationCondition == ColumnValidationCondition.Equal)
            {
                double val = Convert.ToDouble(col.Formula1, CultureInfo.InvariantCulture);
                bool shape = CoreShared.ValidateEqual(userValue, val);

                if (!shape)
                {
                    CoreShared.ThrowDataException(CoreShared.FormatEqualError(col.DisplayName, val));
                }
            }
            else if (col.ValidationCondition == ColumnValidationCondition.Greater)
            {
                double low = Convert.ToDouble(col.Formula1, CultureInfo.InvariantCulture);
                bool shape = CoreShared.ValidateGreater(userValue, low);

                if (!shape)
                {
                    CoreShared.ThrowDataException(CoreShared.FormatGreaterError(col.DisplayName, low));
                }
            }
            else if (col.ValidationCondition == ColumnValidationCondition.GreaterEqual)
            {
                double low = Convert.ToDouble(col.Formula1, CultureInfo.InvariantCulture);
                bool shape = CoreShared.ValidateGreaterEqual(userValue, low);

                if (!shape)
                {
                    CoreShared.ThrowDataException(CoreShared.FormatGreaterEqualError(col.DisplayName, low));
                }
            }
            else if (col.ValidationCondition == ColumnValidationCondition.Less)
            {
                double high = Convert.ToDouble(col.Formula1, CultureInfo.InvariantCulture);
                bool shape = CoreShared.ValidateLess(userValue, high);

                if (!shape)
                {
                    CoreShared.ThrowDataException(CoreShared.FormatLessError(col.DisplayName, high));
                }
            }
            else if (col.ValidationCondition == ColumnValidationCondition.LessEqual)
            {
                double high = Convert.ToDouble(col.Formula1, CultureInfo.InvariantCulture);
                bool shape = CoreShared.ValidateLessEqual(userValue, high);

                if (!shape)
                {
                    CoreShared.ThrowDataException(CoreShared.FormatLessEqualError(col.DisplayName, high));
                }
            }
            else if (col.ValidationCondition == ColumnValidationCondition.NotBetween)
            {
                double low = Convert.ToDouble(col.Formula1, CultureInfo.InvariantCulture);
                double high = Convert.ToDouble(col.Formula2, CultureInfo.InvariantCulture);
                bool shape = CoreShared.ValidateNotBetween(userValue, low, high);

                if (!shape)
                {
                    CoreShared.ThrowDataException(
                        CoreShared.FormatNotBetweenError(col.DisplayName, low, high));
                }
            }
            else if (col.ValidationCondition == ColumnValidationCondition.NotEqual)
            {
                double val = Convert.ToDouble(col.Formula1, CultureInfo.InvariantCulture);
                bool shape = CoreShared.ValidateNotEqual(userValue, val);

                if (!shape)
                {
                    CoreShared.ThrowDataException(
                        CoreShared.FormatNotEqualError(col.DisplayName, val));
                }
            }
            else if (col.ValidationCondition == ColumnValidationCondition.None)
            {
                double dummy;
                // With no condition any current-culture number passes, including forms
                // NumberStyles.Any allows such as currency symbols and exponents.
                bool shape = double.TryParse(userValue, NumberStyles.Any, CultureInfo.CurrentCulture, out dummy);
                if (!shape)
                {
                    CoreShared.ThrowDataException(
                        string.Format(CultureInfo.InvariantCulture, Properties.Resources.CORE_ERROR_NUMBER, 
                        col.DisplayName));
                }
            }
        }

        private static void ValidateString(string userValue, DataSheetColumn col)
        {
            // Only columns with a declared size are checked. The length is the character count of
            // the text.
            if (col.DataSize.HasValue)
            {
                if (userValue.Length > col.DataSize.Value)
                {
                    CoreShared.ThrowDataException(
                        string.Format(
                        CultureInfo.CurrentCulture, 
                        "There are too many characters for '{0}'.", col.DisplayName));
                }
            }
        }

        private static void ValidateDate(string userValue, DataSheetColumn col)
        {
            DateTime dt1;
            // Parsing is exact against the system date formats in the invariant culture, so a
            // value outside those formats fails even if it is a valid date elsewhere.
            if (!DateTime.TryParseExact(userValue, CoreConstants.SYSTEM_ALL_DATE_FORMATS, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt1))
            {
                CoreShared.ThrowDataException(string.Format(
                    CultureInfo.CurrentCulture, 
                    "The DateTime value for '{0}' must be in the format 'YYYY-MM-DD'.", col.DisplayName));
            }
        }

        internal void ValidateSingleRow(DataTable data, DataTransferMethod transferMethod)
        {
            // Multi-row sheets pass through unchecked.
            if (!this.IsSingleRow)
            {
                return;
            }
            
            if (transferMethod != DataTransferMethod.Overwrite)
            {
                CoreShared.ThrowDataException("The transfer method is not valid for a single row data sheet.");    
            }

            // At most one row is allowed. An empty table passes, and an Overwrite with it clears
            // the sheet.
            if (data.Rows.Count > 1) 
            { 
                CoreShared.ThrowDataException("The data is not valid for a single row data sheet."); 
            }
        }

        /// <summary>
        /// Creates an error message for a compound unique validator.
        /// </summary>
        private string CreateCompoundUniqueExceptionText(DataSheetValidationMetaData dvmd)
        {
            // formatted column names
            if (dvmd.Columns.Count == 1)
            {
                return string.Format(CultureInfo.InvariantCulture, Properties.Resources.CORE_VALIDATION_VALUES_NOT_UNIQUE, dvmd.Columns.First().DisplayName);
            }
            else
            {
                StringBuilder sb = new StringBuilder();

                sb.Append(Properties.Resources.CORE_VALIDATION_COMBINED_VALUES_NOT_UNIQUE);

                sb.Append(Environment.NewLine);
                sb.Append(Environment.NewLine);

                foreach (DataSheetColumnMetaData dscmd in dvmd.Columns)
                {
                    sb.AppendFormat(CultureInfo.InvariantCulture, "[{0}]", this.Columns[dscmd.Name].DisplayName);
                    sb.Append(Environment.NewLine);
                }

                return sb.ToString();
            }
        }

        private static bool IsEmptyValue(object value)
        {
            // Empty means DBNull, null, or a string made only of whitespace. Zero and false are
            // not empty.
            if (value == DBNull.Value || value == null)
            {
                return true;
            }

            if (value is string && string.IsNullOrWhiteSpace(Convert.ToString(value, CultureInfo.InvariantCulture)))
            {
                return true;
            }
            return false;
        }

        // Loads the data, first dropping any row limited data that is loaded
        private void LoadDataAndClearRowLimit(DataStore store)
        {
            bool filterReset = false;

            // A limited table is dropped before the full load. PRIVATE_ResetData throws if it
            // holds unsaved changes.
            if (this.IsRowLimitApplied)
            {
                this.PRIVATE_ResetData();
                filterReset = true;
            }
 
            if (_data != null)
            {
                // Reached with a table present only when no limit was applied. A table already
                // present is returned unchanged.
                return;
            }

            this.LoadData(store);

            if (filterReset)
            {
                // Now call the row limit repopulate event
                if (this.RowLimitRemoved != null)
                {
                    // Raised after the full table is in place, so listeners that repopulate see
                    // all rows.
                    this.RowLimitRemoved(this, new EventArgs());
                }
            }
        }

        // Force the refresh of data for a scenario from the library if the scoping is scenario and
        // the scenario is a partial scenario - result scenarios are always partial scenarios -
        // and the in-memory datatable has no data.
        private void LoadFromSourceLibraryIfRequired()
        {
            if (this.DataScope != DataScope.Scenario)
            {
                return;
            }

            if (_data.DefaultView.Count > 0)
            {
                return;
            }

            // Only partial libraries fall back to another library for scenario rows.
            if (!this.Library.IsPartialLibrary)
            {
                return;
            }

            if (false == CoreShared.DataSheetHasExternalDataReference(this))
            {
                return;
            }

            ExternalRef file = ExternalRef.Load(
                CoreShared.CreateExternalDataReferenceFileName(this, false));

            // Only library references name another library. Other reference types are left alone.
            if (file.RefType != ExternalReferenceType.Library)
            {
                return;
            }

            DataStoreConnection dsc = new DataStoreConnection(
                "SQLite",
                file.RefPath,
                "Read Only=True;Default Timeout=30;");

            using (DataStore store = Session.CreateDataStore(dsc))
            {
                Library lib = Library.Open(dsc, store, this.Session);

                // Get the data table for the sheet
                Scenario scen = lib.Scenarios[Convert.ToInt32(file.RefArg)];
                DataSheet sheet = scen.GetDataSheet(this.Name);
                DataTable dt = sheet.GetData(store);

                // We can't use a merge style in here, because we might be appending
                // to result scenarios with existing data

                foreach (DataRow row in dt.Rows)
                {
                    // Rows are appended, not merged, copying only this sheet's columns by name.
                    // Keys are copied too.
                    DataRow newRow = _data.NewRow();

                    foreach (DataSheetColumn col in this.Columns)
                    {
                        newRow[col.Name] = row[col.Name];
                    }

                    _data.Rows.Add(newRow);
                }
            }
        }

        private void ClearDataWork()
        {
            // Validating project sheets must delete through DeleteRows so dependents are cascaded.
            // A bulk clear would skip that.
            if (this.CanValidate && this.DataScope == DataScope.Project)
            {
                CoreShared.ThrowInvalidOperationException("You must call DeleteRows if CanValidate is set to TRUE.");                
            }

            // An unloaded sheet has nothing to clear, and no row events are raised.
            if (_data != null)
            {
                this.BeginDeleteRows();
                CoreShared.DeleteAllTableRows(_data);
                this.EndDeleteRows();
            }
        }

        internal void PRIVATE_ResetData()
        {
            // Dropping the table would discard edits, so a sheet with pending changes cannot be
            // reset.
            if (this.Changes.Count > 0)
            {
                CoreShared.ThrowInvalidOperationException("The data sheet cannot be reset because it has unsaved changes.");
            }

            // The next access reloads from the store.
            _data = null;
        }

        private void SaveWork(DataStore store)
        {
            // A write happens only when a table is loaded and changes are recorded. A limited
            // table refuses to save, since it does not hold every row.
            if ((_data != null) && (this.Changes.Count > 0))
            {
                if (_isRowLimitApplied)
                {
                    CoreShared.ThrowInvalidOperationException("Cannot save a data sheet when a row limit has been applied.");
                }

                // Save only modified rows
                store.Update(this);
            }

            // Sync the data sheet external file folder with the database
            // contents after each save operation. In other words, if you set
            // an entry to blank, its file is removed from the data folder.
            this.CleanupExternalFiles(false);

            // Clearing changes marks the sheet saved and re-enables reset and row limits.
            this.Changes.Clear();
        }

        private void PurgeWork(DataStore store)
        {
            // Only this sheet's data is purged. Pending change records are dropped with it.
            store.PurgeData(this);
            this.Changes.Clear();
        }

        private void RevertWork()
        {
            // Revert keeps files referenced by original row versions and deletes the rest, undoing
            // unsaved file additions.
            this.CleanupExternalFiles(true);
            this.Changes.Clear();
        }

        private void CopyWork(DataSheet sourceDataSheet, DataStore sourceStore, DataStore targetStore)
        {
            // Copying is defined only between two scenario sheets, and never from a sheet to
            // itself.
            if (this.DataScope != DataScope.Scenario)
            {
                // Only supported for scenarios
                CoreShared.ThrowInvalidOperationException(Properties.Resources.CORE_DATA_SCOPE_NOT_VALID);
            }

            if (sourceDataSheet.DataScope != DataScope.Scenario)
            {
                // Only supported for scenarios
                CoreShared.ThrowArgumentException("The source data sheet must be a scenario.");
            }

            if (sourceDataSheet == this)
            {
                CoreShared.ThrowArgumentException("The source data sheet cannot be the same as the target data sheet.");
            }

            DataTable targetDt = this.GetData(targetStore);
            DataTable sourceDt = sourceDataSheet.GetData(sourceStore);

            // In this case, we're copying between scenarios in the same project.
            // This is treated special, in that the user input values are already lined
            // up in the correct way, and we just need to get the display member values
            // so that they can be correctly translated when going back into the datatable.

            bool sameProject = (ReferenceEquals(this.DataFeed.Project, sourceDataSheet.DataFeed.Project));

            foreach (DataRow sourceRow in sourceDt.Rows)
            {
                if (sourceRow.RowState != DataRowState.Deleted)
                {
                    DataRow targetRow = targetDt.NewRow();

                    foreach (DataSheetColumn col in sourceDataSheet.Columns)
                    {
                        string name = col.Name;

                        if (!col.IsPrimaryKey)
                        {
                            if (sourceRow[name] != DBNull.Value)
                            {
                                // Plain columns and same-project copies move the raw value. Lookup
                                // columns from another project are translated.
                                if (sameProject || col.ValidationTable == null)
                                {
                                    targetRow[name] = sourceRow[name];
                                }
                                else
                                {
                                    int id = Convert.ToInt32(sourceRow[name], CultureInfo.InvariantCulture);
                                    string display = col.ValidationTable.GetDisplayName(id);
                                    // Throws DataTranslateException if the target project has no
                                    // entry with that display name. Rows added earlier in this
                                    // copy stay in the target table.
                                    targetRow[name] = this.TransformDisplayValue(display, this.Columns[name]);
                                }
                            }
                        }
                    }

                    // Every live source row becomes a new target row. Keys are not copied, and
                    // existing target rows are kept.
                    targetDt.Rows.Add(targetRow);
                }
            }

            #region External Files

            string sourceDir = sourceDataSheet.Library.GetFolderName(
                LibraryFolderType.Data,
                sourceDataSheet,
                false);

            // Data folder files are copied with overwrite. A file of the same name in the target
            // is deleted first, since File.Copy will not overwrite.
            if (Directory.Exists(sourceDir))
            {
                string targetDir = this.Library.GetFolderName(
                    LibraryFolderType.Data,
                    this,
                    true);

                foreach (string sourceFile in Directory.GetFiles(sourceDir))
                {
                    // Copy each file over...
                    string targetFile = Path.Combine(targetDir, Path.GetFileName(sourceFile));

                    if (File.Exists(targetFile))
                    {
                        File.Delete(targetFile);
                    }

                    File.Copy(
                        sourceFile,
                        targetFile);
                }
            }

            sourceDir = sourceDataSheet.Library.GetFolderName(
                LibraryFolderType.ExtData,
                sourceDataSheet.Scenario,
                false);

            // Scenario ExtData files are copied the same way, once per sheet copy.
            if (Directory.Exists(sourceDir))
            {
                string targetDir = this.Library.GetFolderName(
                    LibraryFolderType.ExtData,
                    this.Scenario,
                    true);

                foreach (string sourceFile in Directory.GetFiles(sourceDir))
                {
                    // Copy each file over...
                    string targetFile = Path.Combine(targetDir, Path.GetFileName(sourceFile));

                    if (File.Exists(targetFile))
                    {
                        File.Delete(targetFile);
                    }

                    File.Copy(
                        sourceFile,
                        targetFile);
                }
            }
            #endregion External Files

            // Recorded so the next save writes the copied rows.
            this.Changes.Add(new ChangeRecord(this, "Copied records"));
        }

        private void CopyResultWork(Scenario targetScenario, DataStore store)
        {
            if (this.DataScope != DataScope.Scenario)
            {
                // Only supported for scenarios
                CoreShared.ThrowInvalidOperationException(Properties.Resources.CORE_DATA_SCOPE_NOT_VALID);
            }

            // The copy is done by one INSERT...SELECT inside a single database. The store must
            // point at this sheet's library.
            if (string.Compare(
                this.Library.Connection.ConnectionString,
                store.DataStoreConnection.ConnectionString,
                StringComparison.OrdinalIgnoreCase) != 0)
            {
                // Only supported for copying in the same database
                // on purpose - this helps #1088
                CoreShared.ThrowInvalidOperationException("This function cannot be used to copy between databases.");
            }

            // Create a comma delimited string of column names
            string columnList = this.CreateColumnListFromDataSheet(true);
            string columnListWithoutPrefix = this.CreateColumnListFromDataSheet(false);

            // Build the sql string
            string sql = string.Format(
                CultureInfo.InvariantCulture,
                "INSERT INTO [{0}]({1}) SELECT {2} AS [{3}], {4} FROM [{5}] WHERE [{6}]={7}",
                this.Name,
                columnList,
                targetScenario.Id,
                "ScenarioId",
                columnListWithoutPrefix,
                this.Name,
                "ScenarioId",
                this.Scenario.Id);

            // Execute the sql with the store
            store.ExecuteNonQuery(sql);

            // Copy external file references (but not external files themselves)
            this.CopyExternalFilesForResultScenario(LibraryFolderType.Data, targetScenario);
        }

        /// <summary>
        /// Typically used for results, this function copies external file references (".ref" files) from one 
        /// scenario to another - or, if specified by application settings, the underlying files themselves can be copied.
        /// </summary>
        /// <param name="folderType">The type of folder to examine for external files (.ref and all other file types).</param>
        /// <param name="targetScenario">The scenario, typically a result scenario, into which the files should be copied.</param>
        private void CopyExternalFilesForResultScenario(LibraryFolderType folderType, Scenario targetScenario)
        {
            string sourceFolder = this.Library.GetFolderName(folderType, this, false);

            bool allowCopy = this.Library.ExcludeExternalFilesForResultScenario();

            if (Directory.Exists(sourceFolder))
            {
                // The target folder is resolved through the same-named sheet of the target
                // scenario.
                DataSheet targetSheet = targetScenario.GetDataSheet(this.Name);
                
                string targetFolder = this.Library.GetFolderName(folderType, targetSheet, true);

                string libraryFolder = this.Library.GetFolderName(LibraryFolderType.Data);

                // Copy all the files
                foreach (string file in Directory.GetFiles(sourceFolder))
                {
                    bool isRef = Path.GetExtension(file) == ".ref";

                    if (isRef)
                    {
                        ExternalRef externalFile = ExternalRef.Load(file);
                        // Reference files of these types do not point at a file and are not
                        // carried over.
                        if (externalFile.RefType == ExternalReferenceType.Url || externalFile.RefType == ExternalReferenceType.ExtData || externalFile.RefType == ExternalReferenceType.Library)
                        {
                            // Skip references that do not point to files
                            continue;
                        }
                    }

                    if (allowCopy)
                    {
                        if (isRef)
                        {
                            // The true reference should never have a ".ref", so we remove it to 
                            // get our true reference
                            string referenceName = ExternalRef.LoadRelative(file, libraryFolder).RefPath;

                            // Create a reference standin for the input file
                            string input = CoreShared.CreateExternalDataReferenceFileName(
                                Path.Combine(
                                    targetFolder,
                                    Path.GetFileName(referenceName)));

                            if (!File.Exists(input))
                            {
                                string ex = CoreShared.CreateRelativePath(referenceName, libraryFolder);
                                ExternalRef.Create(input, ExternalReferenceType.File, ex, null);
                            }
                        }
                        else
                        {
                            // Create a reference standin for an output file
                            string output = CoreShared.CreateExternalDataReferenceFileName(
                                Path.Combine(targetFolder, Path.GetFileName(file)));

                            if (!File.Exists(output))
                            {
                                string rel = CoreShared.CreateRelativePath(file, libraryFolder);
                                ExternalRef.Create(output, ExternalReferenceType.File, rel, null);
                            }
                        }
                    }
                    else
                    {
                        if (isRef)
                        {
                            string referenceName = ExternalRef.LoadRelative(file, libraryFolder).RefPath;

                            // Copy the actual file (that the reference links to) to the target data feed
                            string input = Path.Combine(
                                targetFolder,
                                Path.GetFileName(referenceName));

                            if (!File.Exists(input))
                            {
                                // The file the reference points at is copied, not the reference
                                // itself.
                                File.Copy(referenceName, input);
                            }
                        }
                        else
                        {
                            string output = Path.Combine(targetFolder, Path.GetFileName(file));

                            if (!File.Exists(output))
                            {
                                File.Copy(file, output);
                            }
                        }
                    }
                }
            }
        }

        private void MergeWork(DataTable data, int? sourceItemid, string sourceLibraryName)
        {
            // The whole merge is one add operation, so HasDataChanged fires once at most.
            this.BeginAddRows();

            // GetData clears any row limit first, so merged rows join the full table.
            DataTable dt = this.GetData();

            // Project scope will result in
            // no unique constraints, append
            // will append all rows, and merge will
            // work like append. Any non-unique data
            // ids will end up being re-assigned.

            foreach (DataRow sourceRow in data.Rows)
            {
                // Add columns
                DataRow importRow = dt.NewRow();
                // Incoming columns unknown to the sheet are ignored. Sheet columns missing from
                // the incoming data keep their NewRow defaults.
                foreach (DataSheetColumn col in this.Columns)
                {
                    if (!col.IsPrimaryKey)
                    {
                        if (data.Columns.Contains(col.Name))
                        {
                            object val = sourceRow[col.Name];
                            // An explicit DBNull in a column with a default is replaced by the
                            // default, so the row matches what a new row would get.
                            if (col.HasDefaultValue && sourceRow[col.Name] == DBNull.Value)
                            {
                                val = col.DefaultValue;
                            }

                            importRow[col.Name] = val;

                            if (col.IsExternalFile && !col.IsExternalFileAbsolute)
                            {
                                // Runs after the value is set. A missing source file throws part
                                // way through, with earlier rows already added to the table.
                                this.ValidateSourceExternalFile(
                                    sourceRow, 
                                    col.Name, 
                                    sourceItemid,
                                    sourceLibraryName);
                            }
                        }
                    }
                }

                // Every incoming row is appended. There is no matching to existing rows.
                dt.Rows.Add(importRow);
            }

            this.EndAddRows();
        }

        private void SetSingleRowDataWork(string columnName, object value, DataStore store)
        {
            // Require single row datasheet
            if (!_metaData.IsSingleRow)
            {
                CoreShared.ThrowInvalidOperationException(Properties.Resources.CORE_SINGLE_ROW_REQUIRED);
            }

            // Get the row
            DataRow dr = this.GetDataRow(store);

            // Format the value
            
            object v = FormatValueForDataSheet(value);

            // Clearing a value when there is no row is a no-op. No empty row is created.
            if ((dr == null) && (v == DBNull.Value))
            {
                return;
            }


            // Validate the data
            this.Validate(v, columnName);

            // Translate parameters
            if (v != DBNull.Value)
            {
                // Convert to the correct data type for the column
                Type t = _data.Columns[columnName].DataType;

                // String input is parsed from the original value, not from v. NumberStyles.Any
                // ignores the surrounding spaces, so " 42 " becomes 42.
                if (t == typeof(int) || t == typeof(Int64))
                {
                    // Convert to an int if required
                    if (v.GetType() == typeof(string))
                    {
                        v = int.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture);
                    }
                }
                else if (_data.Columns[columnName].DataType == typeof(double))
                {
                    // Convert to a double if required
                    if (v.GetType() == typeof(string))
                    {
                        // Convert to a double if required
                        v = double.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture);
                    }
                }
            }

            // If no row, create one and add it
            if (dr == null)
            {
                // With no row yet, the first value creates it.
                this.SetSingleRowValue(columnName, v);
                return;
            }
            else
            {
                // Set the value
                if (v != DBNull.Value)
                {
                    this.BeginModifyRows();
                    dr[columnName] = v;
                    this.EndModifyRows();
                }
                else
                {
                    // Clearing the last remaining value deletes the row instead of leaving it all
                    // null.
                    if (this.RowHasValidData(dr, columnName))
                    {
                        // Set the value
                        this.BeginModifyRows();
                        dr[columnName] = v;
                        this.EndModifyRows();
                    }
                    else
                    {
                        // Delete the row
                        this.DeleteRow(dr);
                    }
                }
            }
        }

        private void UpdateSystemColumnsWork(DataTable dt)
        {
            // The shadow sort columns must exist before they can be filled.
            this.CreateRequiredSystemColumns(dt);

            // make a list of those columns that need the synthetic/translated combobox columns
            List<DataSheetColumn> dscList = new List<DataSheetColumn>();

            foreach (DataSheetColumn dsc in this.Columns)
            {
                if (dsc.ValidationTable != null && dsc.MetaData.ComboSortColumnName != null)
                {
                    dscList.Add(dsc);
                }
            }

            foreach (DataSheetColumn dsc in dscList)
            {
                string comboColName = dsc.Name;
                string displayColName = dsc.MetaData.ComboSortColumnName;
                ValidationTable vt = dsc.ValidationTable;

                foreach (DataRow dr in dt.Rows)
                {
                    // Ignore deleted rows
                    if (dr.RowState != DataRowState.Deleted)
                    {
                        // Track changes
                        bool unchanged = (dr.RowState == DataRowState.Unchanged);

                        if (dr[comboColName] != DBNull.Value)
                        {
                            int lookupNumericValue = Convert.ToInt32(dr[comboColName], CultureInfo.InvariantCulture);
                            // Example: identity 4 whose display name is "North" writes "North"
                            // into the shadow column.
                            dr[displayColName] = vt.GetDisplayName(lookupNumericValue);
                        }

                        // Reset the row to unchanged
                        if (unchanged)
                        {
                            // Restores the Unchanged state, so the shadow column alone does not
                            // count as an edit to save.
                            dr.AcceptChanges();
                        }
                    }
                }
            }
        }

        private string GetDeleteRowsConfirmationWork()
        {
            // Only validating project sheets cascade deletes to other sheets, so only they return
            // a confirmation. All other sheets get null.
            if (this.DataScope == DataScope.Project && this.CanValidate)
            {
                return Properties.Resources.CORE_CONFIRM_DELETE_PROJECT_RECORDS +
                    Environment.NewLine + Environment.NewLine + "Continue?";
            }
            else
            {
                return null;
            }
        }

        private void ValidateDataValue(object proposedValue, string columnName)
        {
            // Unknown columns pass, so incoming data can carry extra columns.
            if (!this.Columns.Contains(columnName))
            {
                return;
            }

            // Booleans come from check boxes and need no range check.
            if (proposedValue is bool)
            {
                // We now support checkboxes, no more validation required
                // at this time.
                return;
            }

            // Required-value checks for empty cells are done per row in ValidateDataRow.
            if (IsEmptyValue(proposedValue))
            {
                // Handled at a row level
                return;
            }

            DataSheetColumn column = this.Columns[columnName];

            // Lookup columns are checked by display name translation instead.
            if (column.ValidationTable != null)
            {
                // Validation not required (combos have data validation in validation table)
                return;
            }

            // Converted with the current culture, so the number checks below parse it the same
            // way.
            string userValue = Convert.ToString(proposedValue, CultureInfo.CurrentCulture);

            if (column.ValidationType == ColumnValidationType.IsWholeNumber)
            {
                ValidateWholeNumber(userValue, column);
            }
            else if (column.ValidationType == ColumnValidationType.IsDecimal)
            {
                ValidateDecimalNumber(userValue, column);
            }
            else if (column.ValidationType == ColumnValidationType.IsString)
            {
                ValidateString(userValue, column);
            }
            else if (column.ValidationType == ColumnValidationType.IsDate)
            {
                ValidateDate(userValue, column);
            }
        }

        private void ValidateDataRow(DataRow proposedRow)
        {
            foreach (DataSheetColumn dsc in this.Columns)
            {
                // Every non-key column that disallows nulls must have a value. Whitespace counts
                // as empty.
                if (!dsc.IsPrimaryKey && IsEmptyValue(proposedRow[dsc.Name]) && !dsc.AllowDBNull)
                {
                    CoreShared.ThrowDataException(
                        string.Format(
                        CultureInfo.InvariantCulture, 
                        "You must specify a value for '{0}'.", dsc.DisplayName));
                }
            }

            foreach (DataSheetValidationMetaData dsvmd in _metaData.ValidationMetaData)
            {
                // A validation rule with no columns is a metadata error, reported before any data
                // check.
                if (dsvmd.Columns.Count == 0) 
                { 
                    CoreShared.ThrowInvalidOperationException(Properties.Resources.CORE_VALIDATION_REQUIRES_ONE_COLUMN); 
                }

                if (dsvmd.ValidationType == DataSheetValidationType.Unique || 
                    dsvmd.ValidationType == DataSheetValidationType.UniqueOrNull)
                {
                    // A detached row is not yet in the table. It is copied into a one-row clone
                    // and checked with Append, so existing rows count against it.
                    if (proposedRow.RowState == DataRowState.Detached)
                    {
                        // Create a single data table out of the cloned row,
                        // with just the columns referenced in the validation schema
                        // for the datasheet

                        DataTable clonedRowTable = this.GetData().Clone();
                        DataRow newDataRow = clonedRowTable.NewRow();
                        
                        foreach (DataColumn dc in this.GetData().Columns)
                        {
                            newDataRow[dc.ColumnName] = proposedRow[dc.ColumnName];
                        }

                        // Add to the data table...
                        clonedRowTable.Rows.Add(newDataRow);

                        // Validate it...
                        this.ValidateCompoundUnique(
                            clonedRowTable,
                            DataTransferMethod.Append,
                            dsvmd);
                    }
                    else
                    {
                        // An attached row is already in the table, so the whole table is checked
                        // once.
                        this.ValidateCompoundUnique(
                            this.GetData(), 
                            DataTransferMethod.Overwrite,
                            dsvmd);
                    }

                }
                else if (dsvmd.ValidationType == DataSheetValidationType.LessEqual)
                {
                    // LessEqual compares exactly two columns, the first against the second.
                    if (dsvmd.Columns.Count != 2) 
                    { 
                        CoreShared.ThrowInvalidOperationException(Properties.Resources.CORE_VALIDATION_LESSEQUAL_REQUIRES_TWO_COLUMNS); 
                    }

                    this.ValidateLessEqualForRow(proposedRow, dsvmd);
                }
            }
        }

        private void ValidateDataTable(DataTable proposedData, DataTransferMethod transferMethod)
        {
            // Not validated for this object
            if (proposedData.Rows.Count == 0) 
            { 
                return; 
            }

            foreach (DataSheetValidationMetaData dsvmd in _metaData.ValidationMetaData)
            {
                if (dsvmd.Columns.Count == 0)
                {
                    CoreShared.ThrowInvalidOperationException(Properties.Resources.CORE_VALIDATION_REQUIRES_ONE_COLUMN); 
                }

                if (dsvmd.ValidationType == DataSheetValidationType.Unique ||
                    dsvmd.ValidationType == DataSheetValidationType.UniqueOrNull)
                {
                    this.ValidateCompoundUnique(proposedData, transferMethod, dsvmd);
                }
                else if (dsvmd.ValidationType == DataSheetValidationType.LessEqual)
                {
                    if (dsvmd.Columns.Count != 2) 
                    { 
                        CoreShared.ThrowInvalidOperationException(Properties.Resources.CORE_VALIDATION_LESSEQUAL_REQUIRES_TWO_COLUMNS); 
                    }

                    this.ValidateLessEqual(proposedData, dsvmd);
                }
            }
        }

        private void CheckAndRefreshDataSheets()
        {
            // Monitors and the row limit subscription are attached only on the first refresh. A
            // second subscription would call RowLimitChange twice.
            if (!_datafeedRefreshed)
            {
                this.CheckDisplayNameSourceColumns();
                this.CheckAndMonitorRowLimitSettingChangedEvent();
                this.CheckDataSheetMonitors();
            }

            _datafeedRefreshed = true;
        }

        private void MonitorDataSheetToEventHandler(string dataSheetName, DataSheetMonitorCallback handler)
        {
            // Determine if the datasheet is in a project or library
            if (this.Project.GetDataSheet(dataSheetName) != null)
            {
                // Project
                DataSheetMonitor monitor = new DataSheetMonitor(
                    this.Project,
                    dataSheetName,
                    handler);

                _monitors.Add(monitor);
            }
            else
            {
                // Library
                DataSheetMonitor monitor = new DataSheetMonitor(
                    this.Library,
                    dataSheetName,
                    handler);

                _monitors.Add(monitor);
            }
        }

        private void OnDataSheetChangedWork(DataSheetMonitorEventArgs e)
        {
            foreach (DataSheetColumn dsc in this.Columns)
            {
                if (dsc.MetaData.DisplayNameSource != null)
                {
                    // Each column with a display name source takes its name from the changed
                    // sheet. The current name is passed in as the fallback.
                    dsc.DisplayName = e.GetValue(dsc.MetaData.DisplayNameColumn, dsc.DisplayName, dsc.MetaData.DisplayNameFormat);
                }
            }

            if (this.MetaData.DisplayNameSource != null)
            {
                this.DisplayName = e.GetValue(this.MetaData.DisplayNameColumn, this.DisplayName, this.MetaData.DisplayNameFormat);
            }
        }

        private void AddExternalInputFileWork(string fileName, string includeExtensions)
        {
            // The file must exist and its path must be rooted.
            if (!File.Exists(fileName))
            {
                CoreShared.ThrowInvalidOperationException(Properties.Resources.CORE_ERROR_FILE_DOES_NOT_EXIST, fileName);
            }

            if (!Path.IsPathRooted(fileName))
            {
                // We require fully qualified paths for AddExternalInputFile
                CoreShared.ThrowArgumentException(Properties.Resources.CORE_PATH_NOT_FULLY_QUALIFIED_ERROR);    
            }

            // Sheets without external file columns have no data folder for input files.
            if (this.GetExternalFileDataSheetColumns().Count == 0)
            {
                // This is an invalid operation
                CoreShared.ThrowInvalidOperationException(Properties.Resources.CORE_NO_EXTERNAL_FILE_COLUMNS_ERROR);
            }

            string destName = Path.Combine(
                this.Library.GetFolderName(LibraryFolderType.Data, this, true), 
                Path.GetFileName(fileName));

            // Only copy the file if we are not already working directly against the
            // datasheet folder

            if (string.Compare(fileName, destName, StringComparison.OrdinalIgnoreCase) != 0)
            {
                // Overwrite the file if it exists.
                if (File.Exists(destName))
                {
                    File.Delete(destName);
                }

                File.Copy(fileName, destName);
            }

            if (includeExtensions != null)
            {
                string[] ext = includeExtensions.Split(new char[] { '|' });

                foreach (string e in ext)
                {
                    // Companions share the base name. For example, "C:\in\roads.shp" with
                    // "shx|dbf" looks for "roads.shx" and "roads.dbf".
                    string check = Path.ChangeExtension(fileName, e);
                    
                    // Only copy the file if it exists on disk, otherwise we assume
                    // that we have been passed a PREFIX instead of an extension
                    // that happens to also be a valid extension (i.e., "ext" is not considered
                    // a valid tokenization since it is actually an extension used in shapefiles!)

                    if (File.Exists(check))
                    {
                        string checkDest = Path.ChangeExtension(destName, e);

                        // A companion already in the data folder is not copied onto itself.
                        if (string.Compare(check, checkDest, StringComparison.OrdinalIgnoreCase) != 0)
                        {
                            // Overwrite the file if it exists.
                            if (File.Exists(checkDest))
                            {
                                File.Delete(checkDest);
                            }

                            File.Copy(check, checkDest);
                        }
                    }
                }
            }

            // Raised for the main file only, after all copies are done.
            this.Library.OnExternalFileAdded(destName);
        }

        private string CreateSortSpecWork()
        {
            // With no sort order a null spec is returned, meaning unsorted.
            if (_metaData.SortOrder == SortOrder.None)
            {
                return null;
            }

            // Ensure the synthetic columns are present
            this.CreateRequiredSystemColumns(_data);

            StringBuilder sb = new StringBuilder();
            List<DataSheetColumn> ordering = new List<DataSheetColumn>();

            if (_metaData.SortColumns != null)
            {
                // Listed columns are used in the given order, trimmed and without duplicates. A
                // name not in the sheet gives a null entry.
                string[] sortByCols = MetaData.SortColumns.Split(new char[] { '|' });

                foreach (string sortByCol in sortByCols)
                {
                    DataSheetColumn dsc = _columns[sortByCol.Trim()];

                    if (!ordering.Contains(dsc))
                    {
                        ordering.Add(dsc);
                    }
                }
 
            }
            else
            {
                foreach (DataSheetColumn dsc in this.Columns)
                {
                    ordering.Add(dsc);
                }
            }

            foreach (DataSheetColumn dsc in ordering)
            {
                if (!dsc.IsPrimaryKey)
                {
                    string col = dsc.Name;

                    // Lookup columns sort by their display text shadow column, not by numeric
                    // identity.
                    if (dsc.ValidationTable != null && dsc.MetaData.ComboSortColumnName != null)
                    {
                        col = dsc.MetaData.ComboSortColumnName;
                    }

                    sb.Append(col);

                    if (_metaData.SortOrder == SortOrder.Ascending)
                    {
                        sb.Append(" ASC");
                    }
                    else
                    {
                        sb.Append(" DESC");
                    }

                    sb.Append(",");
                }
            }

            // Example: SortColumns "B|A" with ascending order gives "B ASC,A ASC". The primary key
            // is always left out.
            return sb.ToString().TrimEnd(new char[] { ',' });
        }

        private void Remove(IEnumerable<DataRow> rows, DataStore store)
        {
            // Library and project deletes cascade to dependent sheets first, while the rows' keys
            // can still be read.
            if (this.DataScope == DataScope.Library || 
                this.DataScope == DataScope.Project)
            {
                this.ReCascadeDeleteRows(rows, store);
            }

            this.BeginDeleteRows();
            foreach (DataRow row in rows)
            {
                // Each row is removed through the shared helper inside one Begin/End pair, so
                // HasDataChanged fires at most once.
                CoreShared.DeleteTableRow(_data, row);
            }
            this.EndDeleteRows();
        }

        private DataTable ApplyRowLimit(DataStore store, bool raiseRowLimitEvent)
        {
            // Each precondition rejects a state in which a limited table would hide data or edits:
            // no-limit sheets, a limit already applied, a loaded table, unsaved changes, or a
            // scope other than scenario.
            if (this.MetaData.NoRowLimit)
            {
                CoreShared.ThrowInvalidOperationException("The data sheet does not allow row limits.");
            }

            if (_isRowLimitApplied)
            {
                CoreShared.ThrowInvalidOperationException("The row limit has already been applied.");
            }

            if (_data != null)
            {
                CoreShared.ThrowInvalidOperationException("A row limit cannot be applied to a loaded data source.");
            }

            if (this.Changes.Count > 0)
            {
                CoreShared.ThrowInvalidOperationException("A row limit cannot be applied to a data sheet with unsaved changes.");
            }

            if (this.MetaData.DataScope != DataScope.Scenario)
            {
                CoreShared.ThrowInvalidOperationException("Row limits can only be applied to data sheets with a scenario scope.");
            }

            // Ask the data store to load the data with the row limit
            _data = store.CreateDataTable(this, this.Library.GetRowLimit());
            // Set after the load succeeds. A failed load leaves the sheet unlimited and unloaded.
            _isRowLimitApplied = true;

            if (raiseRowLimitEvent)
            {
                if (this.RowLimitAdded != null)
                {
                    this.RowLimitAdded(this, new EventArgs());
                }
            }

            return _data;
        }

        private void AddDefaultRecordsWork(DataStore store)
        {
            // Defaults are added only to a sheet with no visible rows, so they never duplicate
            // user data.
            if (this.MetaData.DefaultRecordMetaData.Count > 0)
            {
                DataTable table = this.GetData(store);
                if (table.DefaultView.Count == 0)
                {
                    foreach (DataSheetDefaultRecordMetaData metaData in this.MetaData.DefaultRecordMetaData)
                    {
                        // Columns and values are paired by position. A values list shorter than
                        // the columns list throws an index error.
                        string[] cols = metaData.Columns.Split(new char[] { '|' });
                        string[] vals = metaData.Values.Split(new char[] { '|' });
                        DataRow row = table.NewRow();

                        // The key is always numbered automatically and cannot be seeded.
                        if (this.PrimaryKeyColumn != null && cols.Contains(this.PrimaryKeyColumn.Name))
                        {
                            // The primary key column cannot be given a default value,
                            // since it is assigned automatically.
                            CoreShared.ThrowInvalidOperationException("The primary key column cannot have a default value.");
                        }
                        
                        if (this.CanValidate)
                        {
                            // Set the primary key
                            row[this.PrimaryKeyColumn.Name] = Library.GetNextSequenceId(store);
                        }

                        for (int i = 0; i < cols.Length; i++)
                        {
                            // Values in brackets are display names that are
                            // resolved to their identities

                            string val = vals[i];
                            string col = cols[i];

                            // A value in braces is a display name resolved to its identity.
                            // Example: Columns "StratumId|Amount" with Values "{North}|5" stores
                            // North's identity and 5.
                            if (val.StartsWith("{"))
                            {
                                val = this.ResolveDefaultValue(col, val);
                            }

                            row[col] = val;
                        }

                        table.Rows.Add(row);
                    }

                    // Recorded so the next save writes the defaults.
                    this.Changes.Add(new ChangeRecord(this, "Added Default Records"));
                }
            }
        }

        private string ResolveDefaultValue(string col, string val)
        {
            if (!val.EndsWith("}"))
            {
                // The closing brace is required. "{North" is rejected.
                CoreShared.ThrowArgumentException("Default value: escaping brackets not balanced: {0}", val);
            }

            DataSheetColumn dataSheetColumn = this.Columns[col];

            // Only sheet-lookup columns can resolve names.
            if (dataSheetColumn.ValidationType != ColumnValidationType.IsDataSheet)
            {
                CoreShared.ThrowArgumentException("Default value: a validationType of 'dataSheet' is required for escaped values: {0}", val);
            }

            // The lookup sheet is taken from the project, so library-only lookup sheets are not
            // found here.
            DataSheet sourceSheet = this.Project.GetDataSheet(dataSheetColumn.Formula1);

            // Braces are stripped from both ends and the name is trimmed, so "{ North }" looks up
            // "North".
            string strippedVal = val.Trim(new char[] { '{', '}' });
            if (!sourceSheet.ValidationTable.ContainsValue(strippedVal.Trim()))
            {
                CoreShared.ThrowArgumentException("Default value: the value '{0}' was not found in the datasheet '{1}'",
                    strippedVal, sourceSheet.Name);
            }

            return Convert.ToString(sourceSheet.ValidationTable.GetValue(strippedVal));
        }

        internal void SetPrimaryKeyColumn(string value)
        {
            // Assumes the named column exists. An unknown name leaves the key column null.
            _primaryKeyColumn = this.Columns[value];
        }

        internal bool IsChildRun(string folderName)
        {
            bool isSessionChild = false;

            // Matches any path containing a "Job-<digits>.ssim.temp" segment, such as
            // "C:\lib\Job-12.ssim.temp\in.csv", which marks a child run folder.
            string isSessionChildPattern = @"^.*Job-([\d]*)\.ssim\.temp\.*";
            Match m1 = Regex.Match(folderName, isSessionChildPattern);
            if (m1.Success)
            {
                isSessionChild = true;
            }

            return isSessionChild;
        }

        #endregion Private Methods
    }
}
