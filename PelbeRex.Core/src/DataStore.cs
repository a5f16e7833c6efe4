using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace PelbeRex.Core
{
    /// <summary>
    /// Defines a connection to the data store.
    /// </summary>
    public sealed class DataStoreConnection
    {
        /// <summary>
        /// Creates a new data store connection.
        /// </summary>
        /// <param name="name">Name of the connection.</param>
        /// <param name="connectionString">Connection string for the connection.</param>
        /// <exception cref="ArgumentException">
        /// Thrown if there an error with the name or connectionString parameters.
        /// </exception>
        public DataStoreConnection(string name, string connectionString)
        {
            // With both constructors present, a two-argument call resolves to this one rather than
            // to the one with the optional parameter.
            Initialize(name, connectionString, null);
        }

        /// <summary>
        /// Creates a new data store connection.
        /// </summary>
        /// <param name="name">Name of the connection.</param>
        /// <param name="connectionString">Connection string for the connection.</param>
        /// <param name="additionalParameters">Additional parameters for the connection.</param>
        /// <exception cref="ArgumentException">
        /// Thrown if there an error with the name or connectionString parameters.
        /// </exception>
        public DataStoreConnection(string name, string connectionString, string additionalParameters = null)
        {
            Initialize(name, connectionString, additionalParameters);
        }

        /// <summary>
        /// Gets the name of the connection.
        /// </summary>
        public string Name
        {
            get
            {
                return m_Name;
            }
            set
            {
                m_Name = value;
            }
        }

        /// <summary>
        /// Gets or sets the connection string for the connection.
        /// </summary>
        /// <remarks>
        /// The connection strings must be a valid connection string for the type of DataStore object
        /// that will be utilizing the connection.
        /// </remarks>
        public string ConnectionString
        {
            get
            {
                return m_ConnectionString;
            }
            set
            {
                m_ConnectionString = value;
            }
        }

        /// <summary>
        /// Gets or sets the additional parameters for the connection.
        /// </summary>
        /// <remarks>
        /// The additional parameters must be a valid connection string for the type of DataStore object
        /// that will be utilizing the connection.
        /// </remarks>
        public string AdditionalParameters
        {
            get
            {
                return m_AdditionalParameters;
            }
            set
            {
                m_AdditionalParameters = value;
            }
        }

        /// <summary>
        /// Compares two data store connections for equality.
        /// </summary>
        /// <param name="connection1">DataStoreConnection to compare.</param>
        /// <param name="connection2">DataStoreConnection to compare.</param>
        /// <returns>
        /// <c>true</c> if the objects are equal, <c>false</c> otherwise.
        /// </returns>
        public static bool ConnectionsEqual(DataStoreConnection connection1, DataStoreConnection connection2)
        {
            // Case is ignored in both checks, and AdditionalParameters is not compared, so two
            // connections differing only there count as equal.
            if (String.Compare(connection1.ConnectionString, connection2.ConnectionString, StringComparison.OrdinalIgnoreCase) != 0)
            {
                return false;
            }

            if (String.Compare(connection1.Name, connection2.Name, StringComparison.OrdinalIgnoreCase) != 0)
            {
                return false;
            }

            return true;
        }

        private void Initialize(string name, string connectionString, string additionalParameters)
        {
            // Both values are checked before either is stored, so a failed check leaves the object
            // unchanged.
            if (String.IsNullOrWhiteSpace(name))
            {
                CoreShared.ThrowArgumentException("The data store name is not valid.");
            }

            if (String.IsNullOrWhiteSpace(connectionString))
            {
                CoreShared.ThrowArgumentException("The connection string is not valid.");
            }

            this.Name = name;
            this.ConnectionString = connectionString;
            this.AdditionalParameters = additionalParameters;
        }

        private string m_Name;
        private string m_ConnectionString;
        private string m_AdditionalParameters;
    }

    /// <summary>
    /// An abstract class which defines standard methods for a data store components.
    /// </summary>
    public abstract class DataStore : IDisposable
    {
        /// <summary>
        /// Constructs a new data store.
        /// </summary>
        /// <remarks>
        /// The constructor is protected to force use of the install/construct methods on the  to obtain references to a 
        /// data store component.
        /// </remarks>
        protected DataStore()
        {
        }

        /// <summary>
        /// Creates a connection based on the specified connection settings.
        /// </summary>
        /// <param name="connection">Connection settings.</param>
        /// <returns>A DbConnection object associated with the connection settings.</returns>
        public abstract DbConnection CreateConnection(DataStoreConnection connection);

        /// <summary>
        /// Creates a command associated with the data store provider.
        /// </summary>
        /// <returns>A DbCommand object associated with the data store provider.</returns>
        public abstract DbCommand CreateCommand();

        /// <summary>
        /// Creates a parameter associated with the data store provider.
        /// </summary>
        /// <returns>A DbParameter object associated with the data store provider.</returns>
        public abstract DbParameter CreateParameter();

        /// <summary>
        /// Creates an adapter associated with the data store provider.
        /// </summary>
        /// <returns>A DbCommand object associated with the data store provider.</returns>
        public abstract DbDataAdapter CreateAdapter();

        /// <summary>
        /// Gets the list of tables existing in the data store.
        /// </summary>
        /// <returns>The list of tables.</returns>
        public abstract HashSet<string> GetTables();

        /// <summary>
        /// Returns true if a table exists in the data store.
        /// </summary>
        /// <param name="tableName">The name of the table.</param>
        /// <returns>True if the table exists.</returns>
        public abstract bool TableExists(string tableName);

        /// <summary>
        /// Returns true if the data sheet table has data.
        /// </summary>
        /// <param name="dataSheet">The name of the table.</param>
        /// <returns>True if the table has data.</returns>
        public abstract bool TableHasData(DataSheet dataSheet);

        /// <summary>
        /// Returns true if the data sheet table has data matching the specified filter.
        /// </summary>
        /// <param name="dataSheet">The name of the table.</param>
        /// <param name="whereClause">Limits data selection to specified filter.</param>
        /// <returns>True if the table has data.</returns>
        public abstract bool TableHasData(DataSheet dataSheet, string whereClause);

        /// <summary>
        /// Returns true if the data sheet column has data.
        /// </summary>
        /// <param name="dataSheet">The name of the table.</param>
        /// <param name="columnName">The name of the column.</param>
        /// <returns>True if the table has data.</returns>
        public abstract bool ColumnHasData(DataSheet dataSheet, string columnName);

        /// <summary>
        /// Returns true if the data sheet column has data.
        /// </summary>
        /// <param name="dataSheet">The name of the table.</param>
        /// <param name="columnName">The name of the column.</param>
        /// <param name="whereClause">Limits data selection to specified filter.</param>
        /// <returns>True if the table has data.</returns>
        public abstract bool ColumnHasData(DataSheet dataSheet, string columnName, string whereClause);

        /// <summary>
        /// The column list here is meta data, not data sheet columns, so a table can be created
        /// before any sheet is initialized.
        /// </summary>
        internal abstract void CreateSchema(string tableName, DataSheetColumnMetaDataCollection columns);

        /// <summary>
        /// Returns the value of the identity (32-bit).
        /// </summary>
        /// <returns>The value of the indentity (32-bit).</returns>
        public abstract int GetLastIdentity();

        /// <summary>
        /// Returns the value of the identity (64-bit).
        /// </summary>
        /// <returns>The value of the indentity (64-bit).</returns>
        public abstract long GetLastIdentity64();

        /// <summary>
        /// Gets the number of rows in a table.
        /// </summary>
        /// <param name="dataSheet">Table name for which to count the rows.</param>
        /// <returns>Count of rows in the specified table.</returns>
        public abstract int GetRowCount(DataSheet dataSheet);

        /// <summary>
        /// Indicates if the data store supports compacting.
        /// </summary>
        /// <returns>True if the data store supports compacting.</returns>
        public abstract bool CanCompact();

        /// <summary>
        /// Compacts the data store.
        /// </summary>
        public abstract void Compact();

        /// <summary>
        /// Creates a data table from the specified data sheet.
        /// </summary>
        /// <param name="dataSheet">Data sheet to create the table from.</param>
        /// <param name="rowLimit">Limit on the number of rows (zero for no limit).</param>
        /// <returns>DataTable</returns>
        public abstract DataTable CreateDataTable(DataSheet dataSheet, int rowLimit);

        /// <summary>
        /// Called when the component is being obtained or disposed.
        /// </summary>
        /// <param name="disposing">If <c>true</c>, we are disposing (and not finalizing).</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !m_IsDisposed)
            {
                // The connection is closed before it is disposed, and the field is then cleared so
                // DatabaseConnection reads null afterwards.
                if (this.DatabaseConnection.State != ConnectionState.Closed)
                {
                    this.DatabaseConnection.Close();
                }

                this.DatabaseConnection.Dispose();
                m_Conn = null;

                m_IsDisposed = true;
            }
        }

        /// <summary>
        /// Disposes the component.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        internal Library Library
        {
            get
            {
                return m_Library;
            }
            set
            {
                m_Library = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the data store.
        /// </summary>
        public string Name
        {
            get
            {
                return m_Name;
            }
            set
            {
                m_Name = value;
            }
        }

        /// <summary>
        /// Indicates whether the core is running on Mono.
        /// </summary>
        public bool IsRunningOnMono
        {
            get
            {
                return m_IsRunningOnMono;
            }
        }

        /// <summary>
        /// Gets the database connection for the data store.
        /// </summary>
        public DbConnection DatabaseConnection
        {
            get
            {
                return m_Conn;
            }
        }

        /// <summary>
        /// Gets the data store connection.
        /// </summary>
        public DataStoreConnection DataStoreConnection
        {
            get
            {
                return m_Connection;
            }
        }

        /// <summary>
        /// Gets or sets the parameter prefix.
        /// </summary>
        public string ParameterPrefix
        {
            get
            {
                return m_ParameterPrefix;
            }
            set
            {
                m_ParameterPrefix = value;
            }
        }

        /// <summary>
        /// Initializes the data store.
        /// </summary>
        /// <param name="connection"></param>
        protected internal virtual void Initialize(DataStoreConnection connection)
        {
            // The Mono flag is read here and not at construction, so it is false until Initialize
            // has run.
            m_IsRunningOnMono = CoreShared.IsRunningOnMono;
            m_Connection = connection;
            m_Conn = this.CreateConnection(connection);
            // The connection is opened at once and stays open for the life of the store; every
            // command built later uses it.
            m_Conn.Open();
        }

        /// <summary>
        /// Creates a data adapter for the specified data sheet.
        /// </summary>
        /// <param name="dataSheet">The data sheet for which an adapter is needed.</param>
        /// <returns>An adapter.</returns>
        public virtual DbDataAdapter CreateAdapter(DataSheet dataSheet)
        {
            DbDataAdapter da = CreateAdapter();

            // A sheet with no columns gets an adapter with no commands, so updating it cannot
            // write anything.
            if (dataSheet.Columns.Count > 0)
            {
                // Delete and update match rows by the primary key, so without one only inserts can
                // be written.
                if (dataSheet.PrimaryKeyColumn != null)
                {
                    da.DeleteCommand = CreateDeleteCommand(dataSheet);
                    da.UpdateCommand = CreateUpdateCommand(dataSheet);
                }
                da.InsertCommand = CreateInsertCommand(dataSheet);
            }

            return da;
        }

        /// <summary>
        /// Disposes a data adapter for a data sheet.
        /// </summary>
        public virtual void DisposeAdapter(DbDataAdapter adapter)
        {
            if (adapter == null) { return; }

            // Each command is disposed on its own before the adapter, since disposing the adapter
            // alone is not relied on to release them.
            if (adapter.DeleteCommand != null) { adapter.DeleteCommand.Dispose(); }
            if (adapter.InsertCommand != null) { adapter.InsertCommand.Dispose(); }
            if (adapter.UpdateCommand != null) { adapter.UpdateCommand.Dispose(); }
            if (adapter.SelectCommand != null) { adapter.SelectCommand.Dispose(); }

            adapter.Dispose();
        }

        /// <summary>
        /// Deletes a table for the specified data sheet.
        /// </summary>
        /// <param name="tableName">Name of the data sheet table to delete.</param>
        public virtual void DeleteSchema(string tableName)
        {
            // The table name is put in square brackets but not escaped, so a name holding a
            // closing bracket breaks the statement.
            string sql = String.Format(CultureInfo.InvariantCulture, "DROP TABLE [{0}]", tableName);
            ExecuteNonQuery(sql);
        }

        /// <summary>
        /// Creates a SELECT query for the specified table.
        /// </summary>
        /// <param name="tableName">Name of the data sheet table for which to create the query.</param>
        protected internal virtual string CreateSelectQuery(string tableName)
        {
            return String.Format(CultureInfo.InvariantCulture, "SELECT * FROM [{0}]", tableName);
        }

        /// <summary>
        /// Creates a SELECT query for the specified data sheet.
        /// </summary>
        /// <param name="dataSheet">Data sheet for which to create the query.</param>
        protected internal virtual string CreateSelectQuery(DataSheet dataSheet)
        {
            string filter = CreateDataFilter(dataSheet);
            string columns = CoreShared.CreateCommaSeparatedColumnList(dataSheet);

            string sql;

            // A null filter means the sheet is neither project nor scenario scoped, so every row
            // of the table is read.
            if (filter == null)
            {
                sql = String.Format(CultureInfo.InvariantCulture, "SELECT {0} FROM [{1}]", columns, dataSheet.Name);
            }
            else
            {
                sql = String.Format(CultureInfo.InvariantCulture, "SELECT {0} FROM [{1}] WHERE ({2})", columns, dataSheet.Name, filter);
            }

            return sql;
        }

        /// <summary>
        /// Creates a DELETE query for the specified data sheet.
        /// </summary>
        /// <param name="dataSheet">Data sheet for which to create the query.</param>
        protected internal virtual string CreateDeleteQuery(DataSheet dataSheet)
        {
            string filter = CreateDataFilter(dataSheet);

            // With no scope filter the delete has no WHERE clause and removes every row in the
            // table.
            if (filter == null)
            {
                return String.Format(CultureInfo.InvariantCulture, "DELETE FROM [{0}]", dataSheet.Name);
            }
            else
            {
                return String.Format(CultureInfo.InvariantCulture, "DELETE FROM [{0}] WHERE ({1})", dataSheet.Name, filter);
            }

        }

        /// <summary>
        /// Creates a filtered data table from the specified data sheet.
        /// </summary>
        /// <param name="tableName">The name of the table from which the DataTable will be created.</param>
        /// <param name="filterColumnName">The name of the column used to filter on.</param>
        /// <param name="filterColumnValue">The value of the column to filter on.</param>
        /// <returns>A limited DataTable built from the data sheet using the specified filter values.</returns>
        public virtual DataTable CreateDataTable(string tableName, string filterColumnName, int filterColumnValue)
        {
            // The value is an integer placed straight into the text; for example table "T", column
            // "ScenarioId" and value 5 give SELECT * FROM [T] WHERE [ScenarioId]=5.
            string sql = String.Format(CultureInfo.InvariantCulture, "SELECT * FROM [{0}] WHERE [{1}]={2}", tableName, filterColumnName, filterColumnValue);
            return CreateDataTable(sql, tableName);
        }

        /// <summary>
        /// Creates a data table based on the specified query and table name.
        /// </summary>
        /// <param name="query">The query to execute.</param>
        /// <param name="tableName">The table name.</param>
        /// <returns>DataTable</returns>
        public virtual DataTable CreateDataTableFromQuery(string query, string tableName)
        {
            return CreateDataTable(query, tableName);
        }

        /// <summary>
        /// Creates a data table from the specified table name.
        /// </summary>
        /// <param name="tableName">Name of the data sheet table from which the DataTable will be created.</param>
        /// <returns>DataTable</returns>
        public virtual DataTable CreateDataTable(string tableName)
        {
            return CreateDataTable(CreateSelectQuery(tableName), tableName);
        }

        /// <summary>
        /// Creates a data table from the specified data sheet.
        /// </summary>
        /// <param name="dataSheet">Data sheet to create the table from.</param>
        /// <returns>DataTable</returns>
        public virtual DataTable CreateDataTable(DataSheet dataSheet)
        {
            return CreateDataTable(CreateSelectQuery(dataSheet), dataSheet.Name);
        }

        /// <summary>
        /// Deletes all records within the data sheet.
        /// </summary>        
        /// <param name="dataSheet">Data sheet for which the records will be purged.</param> 
        public virtual void PurgeData(DataSheet dataSheet)
        {
            ExecuteNonQuery(CreateDeleteQuery(dataSheet));
        }

        /// <summary>
        /// Updates the data source to reflect the additions, deletions and modifications within a DataSheet object.
        /// </summary>
        /// <param name="dataSheet">Data sheet to update.</param>        
        public virtual void Update(DataSheet dataSheet)
        {            
            ApplyChanges(dataSheet);            
        }

        /// <summary>
        /// Executes a parameterless query that returns a scaler value
        /// </summary>
        /// <param name="query">The query to execute.</param>
        /// <returns>The value of the scaler.</returns>
        public object ExecuteScalar(string query)
        {
            return ExecuteScalarInternal(query);
        }

        /// <summary>
        /// Executes a parameterless non-query.
        /// </summary>
        /// <param name="query">The query to execute.</param>
        public void ExecuteNonQuery(string query)
        {
            ExecuteNonQueryInternal(query);
        }
        private string CreatePrimaryKeyWhereClause(DataSheet dataSheet)
        {
            // With the default prefix and a key "Id" this gives [Id]=@Id; the parameter built for
            // that column must have the same name.
            string whereClause = String.Format(CultureInfo.InvariantCulture, "[{0}]={1}{2}", dataSheet.PrimaryKeyColumn.Name, m_ParameterPrefix, dataSheet.PrimaryKeyColumn.Name);
            return whereClause;
        }

        private void CreateParameter(string columnName, DbCommand command)
        {
            DbParameter parameter = this.CreateParameter();
            // SourceColumn ties the parameter to the DataRow column of the same name, so the
            // adapter fills it from each row it writes.
            parameter.ParameterName = m_ParameterPrefix + columnName;
            parameter.SourceColumn = columnName;
            command.Parameters.Add(parameter);
        }

        private DbCommand CreateDeleteCommand(DataSheet dataSheet)
        {
            DbCommand command = this.CreateCommand();
            command.Connection = m_Conn;
            command.CommandText = String.Format(CultureInfo.InvariantCulture, "DELETE FROM [{0}] WHERE ({1})", dataSheet.Name, CreatePrimaryKeyWhereClause(dataSheet));
            this.CreateParameter(dataSheet.PrimaryKeyColumn.Name, command);
            return command;
        }

        private DbCommand CreateUpdateCommand(DataSheet dataSheet)
        {
            StringBuilder col = new StringBuilder();
            DbCommand command = this.CreateCommand();
            command.Connection = m_Conn;

            foreach (DataSheetColumn c in dataSheet.Columns)
            {
                // The key column is left out of SET and bound once more afterwards for the WHERE
                // clause.
                if (c.Name != dataSheet.PrimaryKeyColumn.Name)
                {
                    col.AppendFormat(CultureInfo.InvariantCulture, "[{0}]={1}{2},", c.Name, m_ParameterPrefix, c.Name);
                    this.CreateParameter(c.Name, command);
                }
            }

            // Each entry ends in a comma, so the last one is trimmed; a sheet whose only column is
            // the key gives an empty SET list.
            string columns = col.ToString().TrimEnd(',');
            command.CommandText = String.Format(CultureInfo.InvariantCulture, "UPDATE [{0}] SET {1} WHERE ({2})", dataSheet.Name, columns, CreatePrimaryKeyWhereClause(dataSheet));
            this.CreateParameter(dataSheet.PrimaryKeyColumn.Name, command);

            return command;
        }

        /// <summary>
        /// Creates an INSERT command for the specified data sheet.
        /// </summary>
        /// <param name="dataSheet">Data sheet for which to create the command.</param>
        /// <returns>A DbCommand object.</returns>
        protected internal DbCommand CreateInsertCommand(DataSheet dataSheet)
        {
            StringBuilder columns = new StringBuilder();
            StringBuilder values = new StringBuilder();
            DbCommand command = this.CreateCommand();
            command.Connection = m_Conn;

            //Create the scope parameters
            foreach (DataSheetColumn c in dataSheet.Columns)
            {
                // Key columns are written first, then the scope id, then the rest; column names
                // and values must stay in the same order.
                if (c.IsPrimaryKey)
                {
                    columns.AppendFormat(CultureInfo.InvariantCulture, "[{0}],", c.Name);
                    values.AppendFormat(CultureInfo.InvariantCulture, "{0}{1},", m_ParameterPrefix, c.Name);
                    CreateParameter(c.Name, command);
                }
            }

            if (dataSheet.DataScope == DataScope.Project)
            {
                columns.AppendFormat(CultureInfo.InvariantCulture, "[{0}],", "ProjectId");
                values.AppendFormat(CultureInfo.InvariantCulture, "{0}{1},", m_ParameterPrefix, "ProjectId");
                // The scope parameter has no source column and holds a fixed id, so every row
                // inserted by this command goes to the same project.
                DbParameter parameter = CreateParameter();
                parameter.ParameterName = m_ParameterPrefix + "ProjectId";
                parameter.Value = dataSheet.Project.Id;
                command.Parameters.Add(parameter);
            }
            else if (dataSheet.DataScope == DataScope.Scenario)
            {
                columns.AppendFormat(CultureInfo.InvariantCulture, "[{0}],", "ScenarioId");
                values.AppendFormat(CultureInfo.InvariantCulture, "{0}{1},", m_ParameterPrefix, "ScenarioId");
                DbParameter parameter = CreateParameter();
                parameter.ParameterName = m_ParameterPrefix + "ScenarioId";
                // The scenario id is read while the command is built, so the command belongs to
                // that one scenario.
                parameter.Value = dataSheet.Scenario.Id;
                command.Parameters.Add(parameter);
            }

            //Create the standard parameters
            foreach (DataSheetColumn c in dataSheet.Columns)
            {
                if (!c.IsPrimaryKey)
                {
                    columns.AppendFormat(CultureInfo.InvariantCulture, "[{0}],", c.Name);
                    values.AppendFormat(CultureInfo.InvariantCulture, "{0}{1},", m_ParameterPrefix, c.Name);
                    CreateParameter(c.Name, command);
                }                
            }            

            string col = columns.ToString().TrimEnd(',');
            string val = values.ToString().TrimEnd(',');
            command.CommandText = String.Format(CultureInfo.InvariantCulture, "INSERT INTO [{0}]({1}) VALUES({2})", dataSheet.Name, col, val);

            return command;
        }
        private DataTable CreateDataTable(string query, string tableName)
        {
            DataTable dataTable = new DataTable(tableName);
            // The invariant locale keeps sorting and formatting in the table the same on every
            // machine.
            dataTable.Locale = CultureInfo.InvariantCulture;

            using (DbCommand cmd = this.CreateCommand())
            {
                cmd.CommandText = query;
                cmd.Connection = m_Conn;
                using (DbDataAdapter da = this.CreateAdapter())
                {
                    da.SelectCommand = cmd;
                    da.Fill(dataTable);
                }
            }

            return dataTable;
        }

        /// <summary>
        /// Creates the scope filter for the specified data sheet.
        /// </summary>
        /// <param name="dataSheet">The data sheet.</param>
        /// <returns>The filter, or null if the data sheet is not project or scenario scoped.</returns>
        protected static string CreateDataFilter(DataSheet dataSheet)
        {
            if (dataSheet.DataScope == DataScope.Project)
            {
                return GetProjectDataFilter(dataSheet);
            }
            else if (dataSheet.DataScope == DataScope.Scenario)
            {
                return GetScenarioDataFilter(dataSheet);
            }

            return null;
        }

        private static string GetProjectDataFilter(DataSheet dataSheet)
        {
            // For a sheet whose project has id 12 this gives [ProjectId]=12. This reads the
            // project through the data feed, while the insert command reads it from the sheet.
            return String.Format(CultureInfo.InvariantCulture, "[{0}]={1}", "ProjectId", dataSheet.DataFeed.Project.Id);
        }

        private static string GetScenarioDataFilter(DataSheet dataSheet)
        {
            return String.Format(CultureInfo.InvariantCulture, "[{0}]={1}", "ScenarioId", dataSheet.DataFeed.Scenario.Id);
        }

        private object ExecuteScalarInternal(string query)
        {
            using (DbCommand cmd = this.CreateCommand())
            {
                cmd.CommandText = query;
                cmd.Connection = this.DatabaseConnection;
                return cmd.ExecuteScalar();
            }
        }

        private void ExecuteNonQueryInternal(string query)
        {
            using (DbCommand cmd = this.CreateCommand())
            {
                cmd.CommandText = query;
                cmd.Connection = this.DatabaseConnection;
                cmd.ExecuteNonQuery();
            }
        }

        private void ApplyChanges(DataSheet dataSheet)
        {
            using (DbDataAdapter da = this.CreateAdapter(dataSheet))
            {
                // The table is walked from the end, so a deleted row leaves the index of rows not
                // yet visited unchanged.
                DataTable changesTable = dataSheet.GetData(this);

                // The one-element array is reused so the adapter writes a single row per call.
                DataRow[] rows = new DataRow[1];
                bool setAutonum = false;

                string pkName = null;
                bool hasAutonum = dataSheet.PrimaryKeyColumn != null && dataSheet.PrimaryKeyColumn.IsAutoNum;

                if (hasAutonum)
                {
                    pkName = dataSheet.PrimaryKeyColumn.Name;                    
                }

                for (int i = (changesTable.Rows.Count - 1); i > -1; i--)
                {
                    DataRow row = changesTable.Rows[i];
                    rows[0] = row;

                    if (row.RowState == DataRowState.Deleted)
                    {
                        da.Update(rows);
                    }
                    else if (row.RowState == DataRowState.Modified)
                    {
                        da.Update(rows);
                    }
                    else if (row.RowState == DataRowState.Added)                        
                    {
                        da.Update(rows);

                        // The new key is read right after the insert; any other statement run in
                        // between could change the last identity.
                        if (hasAutonum)
                        {
                            row[pkName] = this.GetLastIdentity64();
                            setAutonum = true;
                        }
                    }
                }

                if (setAutonum)
                {
                    // Changes are accepted only when a key was written back, so the new key values
                    // do not show up as edits still to be saved.
                    changesTable.AcceptChanges();
                }                
            }

            //When an export automation engine adapter is disposed on mono
            //we sometimes get a system lock on the file. This seems to help
            //force the adapter to dispose. We don't know why this happens yet.
            if (this.IsRunningOnMono)
            {
                // This runs only on Mono, after the adapter has been disposed, and stops until
                // pending finalizers are done.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        private string m_Name;
        private bool m_IsRunningOnMono = false;
        private DbConnection m_Conn;
        private DataStoreConnection m_Connection;
        private string m_ParameterPrefix = "@";
        private bool m_IsDisposed;
        private Library m_Library;
    }    
}
