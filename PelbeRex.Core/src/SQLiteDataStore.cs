/*
 * Implements DataStore for SQLite and builds each query as SQL text run against
 * DatabaseConnection. Every ADO.NET factory method (connection, command, parameter, adapter)
 * checks IsRunningOnMono and picks either Mono.Data.Sqlite, loaded by reflection, or
 * System.Data.SQLite, so the rest of the class stays provider-neutral. The table, column and
 * row-count queries use these factories, and schema creation builds the CREATE TABLE statement
 * before the CREATE INDEX. The two identity commands are created on first use, reused afterwards
 * and released in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Data;
using System.Data.Common;
using System.Reflection;
using System.Globalization;
using System.Data.SQLite;
using System.Text;
using PelbeRex.Core.Properties;

namespace PelbeRex.Core
{
    [ExcludeFromCodeCoverage]

    internal class SQLiteDataStore : DataStore
    {
        /// <summary>
        /// Full assembly name passed to Assembly.Load by each Mono factory method below.
        /// </summary>
        private const string MonoSqliteAssemblyName = "Mono.Data.Sqlite, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756";

        /// <summary>
        /// Keeps the cached commands from being disposed a second time on repeated Dispose calls.
        /// </summary>
        private bool m_IsDisposed;
        private DbCommand m_GetLastIdentityCmd;
        private DbCommand m_GetLastIdentity64Cmd;

        public override DbConnection CreateConnection(DataStoreConnection connection)
        {
            if (connection == null)
            {
                CoreShared.ThrowArgumentException("The connection is not valid.");
            }

            // For ConnectionString "C:\lib.db" this gives "Data Source=C:\lib.db;Pooling=false;";
            // AdditionalParameters are appended verbatim, so they must already be in key=value;
            // form.
            string connectionString = string.Format(CultureInfo.InvariantCulture, "Data Source={0};Pooling=false;", connection.ConnectionString);

            if (connection.AdditionalParameters != null)
            {
                connectionString += connection.AdditionalParameters;
            }

            if (IsRunningOnMono)
            {
                return CreateMonoConnection(connectionString);
            }

            return CreateNativeConnection(connectionString);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !m_IsDisposed)
            {
                if (m_GetLastIdentityCmd != null)
                {
                    m_GetLastIdentityCmd.Dispose();
                    m_GetLastIdentityCmd = null;
                }

                if (m_GetLastIdentity64Cmd != null)
                {
                    m_GetLastIdentity64Cmd.Dispose();
                    m_GetLastIdentity64Cmd = null;
                }

                m_IsDisposed = true;
            }

            // The base class is disposed on every call, including repeats and the non-disposing
            // path.
            base.Dispose(disposing);
        }

        [ExcludeFromCodeCoverage]
        public override DbCommand CreateCommand()
        {
            if (IsRunningOnMono)
            {
                return CreateMonoCommand();
            }

            return CreateNativeCommand();
        }

        [ExcludeFromCodeCoverage]
        public override DbParameter CreateParameter()
        {
            if (IsRunningOnMono)
            {
                return CreateMonoParameter();
            }

            return CreateNativeParameter();
        }

        [ExcludeFromCodeCoverage]
        public override DbDataAdapter CreateAdapter()
        {
            if (IsRunningOnMono)
            {
                return CreateMonoAdapter();
            }

            return CreateNativeAdapter();
        }

        public override HashSet<string> GetTables()
        {
            DataTable dt = new DataTable();

            using (DbCommand cmd = CreateCommand())
            {
                cmd.CommandText = "SELECT name FROM sqlite_master WHERE type='table'";
                cmd.Connection = this.DatabaseConnection;

                using (DbDataAdapter da = CreateAdapter())
                {
                    da.SelectCommand = cmd;
                    // Each returned row holds one table name from sqlite_master.
                    da.Fill(dt);
                }
            }

            // Uses the default ordinal comparer, so callers must match the case stored in
            // sqlite_master.
            HashSet<string> tables = new HashSet<string>();

            foreach (DataRow dr in dt.Rows)
            {
                tables.Add(System.Convert.ToString(dr["name"]));
            }

            return tables;
        }

        public override bool TableExists(string tableName)
        {
            if (String.IsNullOrWhiteSpace(tableName))
            {
                CoreShared.ThrowArgumentException("The table name is not valid.");
            }

            // The table name is bound as a parameter rather than formatted into the SQL.
            string queryText = "SELECT name FROM sqlite_master WHERE type='table' AND name=@name";

            DataTable dt = new DataTable(tableName) { Locale = CultureInfo.InvariantCulture };

            using (DbCommand cmd = CreateCommand())
            {
                cmd.CommandText = queryText;
                cmd.Connection = this.DatabaseConnection;

                DbParameter param = CreateParameter();
                param.ParameterName = "@name";
                param.Value = tableName;
                cmd.Parameters.Add(param);

                using (DbDataAdapter da = CreateAdapter())
                {
                    da.SelectCommand = cmd;
                    da.Fill(dt);
                }
            }

            // True when sqlite_master returned at least one matching row.
            return (dt.Rows.Count > 0);
        }

        public override bool TableHasData(DataSheet dataSheet)
        {
            return TableHasData(dataSheet, null);
        }

        public override bool TableHasData(DataSheet dataSheet, string whereClause)
        {
            if (dataSheet == null)
            {
                CoreShared.ThrowArgumentException("The data sheet is not valid.");
            }

            // CreateDataFilter's condition, when present, comes first, and the caller's clause is
            // joined to it with AND.
            string filter = CreateDataFilter(dataSheet);
            string queryText;

            if (filter == null)
            {
                queryText = string.Format(
                    CultureInfo.InvariantCulture,
                    "SELECT 1 FROM [{0}]",
                    dataSheet.Name);

                // Null, empty or whitespace-only clauses are treated as absent.
                if (!String.IsNullOrWhiteSpace(whereClause))
                {
                    queryText += string.Format(
                        CultureInfo.InvariantCulture,
                        " WHERE ({0})",
                        whereClause);
                }
            }
            else
            {
                queryText = string.Format(
                    CultureInfo.InvariantCulture,
                    "SELECT 1 FROM [{0}] WHERE ({1})",
                    dataSheet.Name,
                    filter);

                if (!String.IsNullOrWhiteSpace(whereClause))
                {
                    queryText += string.Format(
                        CultureInfo.InvariantCulture,
                        " AND ({0})",
                        whereClause);
                }
            }

            // Example: sheet "X", filter "ScenarioId=5", clause "[A] IS NOT NULL" gives SELECT
            // EXISTS(SELECT 1 FROM [X] WHERE (ScenarioId=5) AND ([A] IS NOT NULL)); EXISTS yields
            // 0 or 1, which Convert.ToBoolean maps to false or true.
            queryText = String.Format(
                CultureInfo.InvariantCulture, "SELECT EXISTS({0})", queryText);

            return Convert.ToBoolean(
                this.ExecuteScalar(queryText),
                CultureInfo.InvariantCulture);
        }

        public override bool ColumnHasData(DataSheet dataSheet, string columnName)
        {
            // The column check travels as the where clause, so any scope filter still applies.
            return TableHasData(dataSheet, string.Format(
                CultureInfo.InvariantCulture, 
                "[{0}] IS NOT NULL", 
                columnName));
        }

        public override bool ColumnHasData(DataSheet dataSheet, string columnName, string whereClause)
        {
            // A blank clause falls back to the plain column check rather than producing an empty
            // pair of brackets.
            if (String.IsNullOrWhiteSpace(whereClause))
            {
                return ColumnHasData(dataSheet, columnName);
            }

            // The caller's where clause is placed in brackets before AND, so an OR inside
            // whereClause still binds within it.
            return TableHasData(dataSheet, string.Format(
                CultureInfo.InvariantCulture, 
                "({0}) AND [{1}] IS NOT NULL",
                whereClause,
                columnName));
        }

        internal override void CreateSchema(string tableName, DataSheetColumnMetaDataCollection columns)
        {
            if (String.IsNullOrWhiteSpace(tableName))
            {
                CoreShared.ThrowArgumentException("The table name is not valid.");
            }

            if (columns == null || columns.Count == 0)
            {
                CoreShared.ThrowArgumentException("The columns parameter is not valid.");
            }

            // The table must exist before CreateIndices can build an index on it.
            this.CreateMainTable(tableName, columns);
            this.CreateIndices(tableName, columns);
        }

        public override int GetLastIdentity()
        {
            // Built once and reused; the command stays bound to the DatabaseConnection in place at
            // that first call.
            if (m_GetLastIdentityCmd == null)
            {
                m_GetLastIdentityCmd = CreateCommand();
                m_GetLastIdentityCmd.CommandText = "SELECT last_insert_rowid()";
                m_GetLastIdentityCmd.Connection = this.DatabaseConnection;
            }

            // last_insert_rowid returns a 64-bit value, and Convert.ToInt32 throws
            // OverflowException above Int32.MaxValue; GetLastIdentity64 returns the full value.
            return System.Convert.ToInt32(
                m_GetLastIdentityCmd.ExecuteScalar(),
                CultureInfo.InvariantCulture);
        }

        public override long GetLastIdentity64()
        {
            if (m_GetLastIdentity64Cmd == null)
            {
                m_GetLastIdentity64Cmd = CreateCommand();
                m_GetLastIdentity64Cmd.CommandText = "SELECT last_insert_rowid()";
                m_GetLastIdentity64Cmd.Connection = this.DatabaseConnection;
            }

            return System.Convert.ToInt64(
                m_GetLastIdentity64Cmd.ExecuteScalar(),
                CultureInfo.InvariantCulture);
        }

        public override int GetRowCount(DataSheet dataSheet)
        {
            // Library-scope sheets are counted whole; Project and Scenario scopes are limited to
            // the owning project or scenario id.
            if (dataSheet.DataScope == DataScope.Library)
            {
                return System.Convert.ToInt32(this.ExecuteScalar(string.Format(
                    CultureInfo.InvariantCulture,
                    "SELECT COUNT(1) FROM [{0}]",
                    dataSheet.Name)), CultureInfo.InvariantCulture);
            }
            else if (dataSheet.DataScope == DataScope.Project)
            {
                return System.Convert.ToInt32(this.ExecuteScalar(string.Format(
                    CultureInfo.InvariantCulture,
                    "SELECT COUNT(1) FROM [{0}] WHERE ProjectId={1}",
                    dataSheet.Name,
                    dataSheet.Project.Id)), CultureInfo.InvariantCulture);
            }
            else
            {
                // Every scope other than Library and Project is counted by ScenarioId.
                return System.Convert.ToInt32(this.ExecuteScalar(string.Format(
                    CultureInfo.InvariantCulture,
                    "SELECT COUNT(1) FROM [{0}] WHERE ScenarioId={1}",
                    dataSheet.Name,
                    dataSheet.Scenario.Id)), CultureInfo.InvariantCulture);
            }
        }

        public override bool CanCompact()
        {
            return true;
        }

        public override void Compact()
        {
            // SQLite's VACUUM rebuilds the database file, reclaiming free pages.
            this.ExecuteNonQuery("vacuum");
        }

        private static DbConnection CreateMonoConnection(string connectionString)
        {
            Type connectionType = Assembly.Load(MonoSqliteAssemblyName).GetType("Mono.Data.Sqlite.SqliteConnection");
            // A string[] is stored in object[] (array covariance), so Activator.CreateInstance
            // passes the one string argument and picks the string constructor.
            object[] args = new string[] { connectionString };

            return (DbConnection)Activator.CreateInstance(connectionType, args);
        }

        private static DbConnection CreateNativeConnection(string connectionString)
        {
            return new SQLiteConnection(connectionString);
        }

        private static DbCommand CreateMonoCommand()
        {
            // The Mono assembly is loaded by name and the type looked up again on every call.
            return (DbCommand)Activator.CreateInstance(Assembly.Load(MonoSqliteAssemblyName).GetType("Mono.Data.Sqlite.SqliteCommand"));
        }

        private static DbCommand CreateNativeCommand()
        {
            return new SQLiteCommand();
        }

        private static DbParameter CreateMonoParameter()
        {
            return (DbParameter)Activator.CreateInstance(Assembly.Load(MonoSqliteAssemblyName).GetType("Mono.Data.Sqlite.SqliteParameter"));
        }

        private static DbParameter CreateNativeParameter()
        {
            return new SQLiteParameter();
        }

        private static DbDataAdapter CreateMonoAdapter()
        {
            return (DbDataAdapter)Activator.CreateInstance(Assembly.Load(MonoSqliteAssemblyName).GetType("Mono.Data.Sqlite.SqliteDataAdapter"));
        }

        private static DbDataAdapter CreateNativeAdapter()
        {
            return new SQLiteDataAdapter();
        }

        private static string GetSqliteDataType(DataSheetColumnMetaData col)
        {
            // Each SQL type starts with a space that separates it from the bracketed column name,
            // e.g. [Count] INTEGER.
            if (col.DataType == typeof(int))
            {
                return " INTEGER";
            }

            if (col.DataType == typeof(double))
            {
                return " DOUBLE";
            }

            if (col.DataType == typeof(string))
            {
                if (col.DataSize != null)
                {
                    // A string column with DataSize 50 becomes " TEXT(50)".
                    return string.Format(
                        CultureInfo.InvariantCulture,
                        " TEXT({0})",
                        col.DataSize.Value);
                }

                return "TEXT";
            }

            if (col.DataType == typeof(DateTime))
            {
                return " DATE";
            }

            if (col.DataType == typeof(Boolean))
            {
                return "INTEGER";
            }

            // Any CLR type not listed above is reported through the resource message; the null
            // return only follows if that call returns.
            CoreShared.ThrowArgumentException(Resources.CORE_DATA_TYPE_INVALID);
            return null;
        }

        private void CreateMainTable(string tableName, DataSheetColumnMetaDataCollection columns)
        {
            if (String.IsNullOrEmpty(tableName))
            {
                CoreShared.ThrowInvalidOperationException("The table name is not valid.");
            }

            if (columns == null || columns.Count == 0)
            {
                CoreShared.ThrowArgumentException("The columns parameter is not valid.");
            }

            StringBuilder sb = new StringBuilder();

            sb.AppendFormat(
                CultureInfo.InvariantCulture,
                "CREATE TABLE [{0}](",
                tableName);

            foreach (DataSheetColumnMetaData col in columns)
            {
                sb.AppendFormat(
                    CultureInfo.InvariantCulture,
                    "[{0}]",
                    col.Name);

                // Primary key columns are declared INTEGER whatever their DataType, which makes
                // them SQLite rowid aliases.
                if (col.IsPrimaryKey)
                {
                    if (col.IsAutoNum)
                    {
                        sb.Append(" INTEGER PRIMARY KEY AUTOINCREMENT");
                    }
                    else
                    {
                        sb.Append(" INTEGER PRIMARY KEY");
                    }
                }
                else
                {
                    sb.Append(GetSqliteDataType(col));
                }

                sb.Append(",");
            }

            // Example: table T with auto-number key Id and string Name of size 50 gives CREATE
            // TABLE [T]([Id] INTEGER PRIMARY KEY AUTOINCREMENT,[Name] TEXT(50)); the trailing
            // comma is trimmed before the closing bracket.
            string commandText = sb.ToString().TrimEnd(',') + ")";

            this.ExecuteNonQuery(commandText);
        }

        private void CreateIndices(string tableName, DataSheetColumnMetaDataCollection columns)
        {
            if (String.IsNullOrWhiteSpace(tableName))
            {
                CoreShared.ThrowArgumentException("The table name is not valid.");
            }

            if (columns == null || columns.Count == 0)
            {
                CoreShared.ThrowArgumentException("The columns parameter is not valid.");
            }

            StringBuilder sb = new StringBuilder();
            // One composite index named {table}_Index covers every IsIndex column, in collection
            // order; its name is written without brackets.
            sb.AppendFormat(
                CultureInfo.InvariantCulture,
                "CREATE INDEX {0}_Index ON [{1}](",
                tableName, 
                tableName);

            bool hasIndex = false;
            foreach (DataSheetColumnMetaData col in columns)
            {
                if (col.IsIndex)
                {
                    sb.AppendFormat(
                        CultureInfo.InvariantCulture,
                        "[{0}],", 
                        col.Name);

                    hasIndex = true;
                }
            }

            // With no IsIndex column the partly built statement is discarded and no index is
            // created.
            if (hasIndex)
            {
                string indexSql = sb.ToString().TrimEnd(',') + ")";
                this.ExecuteNonQuery(indexSql);
            }
        }

        public override DataTable CreateDataTable(DataSheet dataSheet, int rowLimit)
        {
            // For rowLimit 100 this appends " LIMIT 100" to the select query; in SQLite a negative
            // LIMIT means no upper bound.
            string query = string.Format(
                CultureInfo.InvariantCulture,
                "{0} LIMIT {1}",
                CreateSelectQuery(dataSheet),
                rowLimit);

            return CreateDataTableFromQuery(query, dataSheet.Name);
        }

    }
}
