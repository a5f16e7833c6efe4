/*
 * Brings the package schemas stored in a library database up to date and reads package rows from
 * it. GetPackageReferencesRequiringUpdates builds an ordered list of packages whose stored schema
 * version is behind. PerformUpdate sends each package through InvokeUpdateProvider, which hooks
 * assembly resolution to a static package reference for the length of the work. For each package
 * the work drops its data sheet indexes, runs any update providers from its metadata, does
 * first-time setup when the stored version is zero, recreates the indexes and then writes the new
 * schema version. The other helpers read and write core_Package and core_Backup, and rebuild
 * legacy tables that have no primary key.
 */
using PelbeRex.Core;
using PelbeRex.Process;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Text;

namespace PelbeRex.Core
{
    /// <summary>
    /// Class for accessing a library.
    /// </summary>
    //---------------------------------------------------------------------------------
    public sealed partial class Library : IDisposable
    {
        private static readonly string AddedTransformersMessage = "Added Transformers(s)";
        private static readonly string AddedStageNamesMessage = "Added Stage Names(s)";
        private static readonly string AddedStageValuesMessage = "Added Stage Value(s)";

        /// <summary>
        /// Collects packages with a non-zero version whose stored schema version is below their
        /// target. Core has a fixed target of 3.2 and need not be installed: a library with core at
        /// 3.1 gets PackageSchemaVersion set to 3.2 and is queued, while core at 3.2 or above is
        /// skipped. Other packages must be installed at the recorded version.
        /// </summary>
        internal static PackageReferenceCollection GetPackageReferencesRequiringUpdates(DataStore store)
        {
            PackageManager pkgMgr = new PackageManager();
            PackageReferenceCollection WithUpdates = new PackageReferenceCollection();

            //local function to add references such that STSim core update provider is included first always if it is to be updated
            void AddRefEnsureCoreFirst(PackageReference pkgRef)
            {
                // Core goes to index 0 wherever it is met, so its update runs before any other
                // package's. Every other reference keeps its enumeration order.
                if (pkgRef.Name == "core")
                {
                    if (WithUpdates.Count == 0)
                    {
                        WithUpdates.Add(pkgRef);
                    }
                    else
                    {                        
                        WithUpdates.Insert(0, pkgRef);
                    }
                }
                else
                {
                    WithUpdates.Add(pkgRef);
                }                    
            }

            foreach (PackageReference pkgRef in Library.GetPackageReferences(store))
            {
                if (pkgRef.Version == "0.0.0")
                {
                    // Packages with version 0.0.0 do not have an update provider
                    continue;
                }

                if (pkgRef.Name == "core")
                {
                    if (pkgRef.CurrentSchemaVersion < 3.2)
                    {
                        pkgRef.PackageSchemaVersion = 3.2;
                        AddRefEnsureCoreFirst(pkgRef);
                    }

                    continue;
                }

                // Packages not installed at the recorded version are left out here;
                // GetMissingPackageReferences reports them instead.
                if (pkgMgr.IsPackageInstalled(pkgRef.Name, pkgRef.Version))
                {
                    // The target comes from the version string. For example, stored 1.0 against a
                    // target of 1.2 is queued, and equal values are skipped.
                    if (pkgRef.CurrentSchemaVersion < pkgRef.PackageSchemaVersion)
                    {
                        AddRefEnsureCoreFirst(pkgRef);
                    }
                }
            }

            return WithUpdates;
        }

        /// <summary>
        /// Packages are updated one at a time in list order. An exception from any package ends the
        /// loop, and the later packages are not processed.
        /// </summary>
        internal static void PerformUpdate(DataStore store)
        {
            foreach (PackageReference pkgRef in Library.GetPackageReferencesRequiringUpdates(store))
            {
                Library.InvokeUpdateProvider(pkgRef, store);
            }
        }

        /// <summary>
        /// The static reference is set before the handler is attached because
        /// CurrentDomain_AssemblyResolve reads it to find the package folder. The finally block
        /// detaches the handler and clears the reference even when the update throws.
        /// </summary>
        internal static void InvokeUpdateProvider(PackageReference pkgRef, DataStore store)
        {
            try
            {
                //add singular pkg ref as an assembly resolve event handler so we don't hit the assembly resolve event repeatedly
                //for all packages in the .net appdomain due to the update provider implementations having lots of references to other
                //external libraries in addition to the update provider and related dlls.
                m_UpdateProviderPackageReference = pkgRef;
                AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
                InvokeUpdateProviderWork(pkgRef, store);
            }
            finally
            {
                //make sure to remove assembly resolve handler
                AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomain_AssemblyResolve;
                m_UpdateProviderPackageReference = null;
            }
        }

        /// <summary>
        /// Core is taken from the system package; every other package comes from the installed copy
        /// that matches the recorded name and version.
        /// </summary>
        internal static void InvokeUpdateProviderWork(PackageReference pkgRef, DataStore store)
        {
            Package pkg;
            
            PackageManager pkgMgr = new PackageManager();
            if (pkgRef.Name == "core")
            {
                pkg = pkgMgr.GetSystemPackage();
            }
            else
            {
                pkg = pkgMgr.GetInstalledPackage(pkgRef.Name, pkgRef.Version);
            }

            // First delete obsolete indexes

            DeleteExistingPackageIndexes(pkg, store);

            // Create an instance of an update provider and perform the update

            if (pkg.UpdateProviderMetaData != null)
            {
                // The provider is created from the assembly and class name in the package
                // metadata, and its dependencies resolve through the handler that
                // InvokeUpdateProvider attached. The object must derive from UpdateProvider, or
                // the cast throws.
                ObjectHandle handle = Activator.CreateInstance(pkg.UpdateProviderMetaData.ClassAssembly, pkg.UpdateProviderMetaData.ClassName);
                UpdateProvider provider = (UpdateProvider)handle.Unwrap();
                provider.Package = pkg;

                // Legacy providers run before the package's own provider. Each is given the same
                // package and goes through the same PerformUpdate path.
                foreach (UpdateProvider additionalProvider in provider.GetAdditional2xLegacyUpdateProviders(store))
                {
                    additionalProvider.Package = pkg;
                    PerformUpdate(store, additionalProvider, pkgRef);
                }

                PerformUpdate(store, provider, pkgRef);
            }

            // Even if there was no update provider, we need to udpate the
            // schema version to the very latest in case this is the first
            // time a core table is being created by this package

            if (pkgRef.CurrentSchemaVersion == 0)
            {
                // CurrentSchemaVersion still holds the value read before the providers ran, so
                // this branch depends on the library's original state. For core, the lowest-id
                // project is marked. For other packages without an update provider, their tables
                // are rebuilt.
                if (pkgRef.Name == "core")
                {
                    Library.CreateCoreData(store);
                }
                else
                {
                    if (pkg.UpdateProviderMetaData == null)
                    {
                        RenameOlderTablesWithPackageNamePrefix(store, pkgRef.Name);
                    }
                }
            }

            // Last, create new indexes

            CreateNewPackageIndexes(pkg, store);

            // Update schema version

            Library.SetPackageSchemaVersion(pkgRef.Name, pkg.SchemaVersion, store);
        }
        
        /// <summary>
        /// Chooses the schema version a provider starts from. If a legacy 2.x schema table exists
        /// under the provider's legacy name, or under its package name when it has none, the
        /// adjusted version is read from that table and the table is dropped before the provider
        /// runs. Otherwise the stored core_Package version is used. Tables are renamed afterwards
        /// only on the legacy path, and only for packages other than core and corestime.
        /// </summary>
        private static void PerformUpdate(DataStore store, UpdateProvider provider, PackageReference pkgRef)
        {
            double schemaVersion;
            string name = provider.LegacyPackageName ?? provider.Package.Name;
            bool updateHistoricalCoreSchema = HasLegacy2xSchemaTable(store, name);

            if (updateHistoricalCoreSchema == true)
            {
                schemaVersion = GetLegacy2xSchemaVersionAdjusted(store, name);
                string q = string.Format("DROP TABLE {0}", GetLegacy2xSchemaTableName(name));

                store.ExecuteNonQuery(q);
            }
            else
            {
                // Every provider of one package gets this same value, because
                // pkgRef.CurrentSchemaVersion is never changed during the update.
                schemaVersion = pkgRef.CurrentSchemaVersion;
            }
            
            provider.PerformUpdate(store, schemaVersion);

            if (updateHistoricalCoreSchema == true)
            {
                if (pkgRef.Name != "core" && pkgRef.Name != "corestime")
                {
                    // Close the gap when updating from the legacy 3.1 schema where there was no
                    // prefix naming convention to the 4.0 schema, where all tables must start with
                    // the package name followed by an underscore (as in "stsim_Scenario")
                    RenameOlderTablesWithPackageNamePrefix(store, pkgRef.Name);
                }
            }
        }

        /// <summary>
        /// Sets IsActive to -1 only on the project with the smallest ProjectID. When there are no
        /// projects, nothing is written.
        /// </summary>
        private static void CreateCoreData(DataStore store)
        {
            DataTable dt = store.CreateDataTableFromQuery("SELECT ProjectId FROM core_Project ORDER BY ProjectID", "Projects");
            
            if (dt.Rows.Count > 0)
            {
                int projectID = Convert.ToInt32(dt.Rows[0]["ProjectId"]);
                string q = string.Format("UPDATE core_Project SET IsActive=-1 WHERE ProjectID={0}", projectID);

                store.ExecuteNonQuery(q);
            }
        }

        /// <summary>
        /// Drops the index named after each data sheet in each data feed of the package, before any
        /// provider runs. CreateNewPackageIndexes rebuilds them from the package's current column
        /// metadata at the end.
        /// </summary>
        private static void DeleteExistingPackageIndexes(Package pkg, DataStore store)
        {
            foreach (DataFeedMetaData dfm in pkg.DataFeedMetaData)
            {
                foreach (DataSheetMetaData dsm in dfm.DataSheetMetaData)
                {
                    UpdateProvider.DropIndex(store, dsm.Name);
                }
            }
        }

        private static void CreateNewPackageIndexes(Package pkg, DataStore store)
        {
            foreach (DataFeedMetaData dfm in pkg.DataFeedMetaData)
            {
                foreach (DataSheetMetaData dsm in dfm.DataSheetMetaData)
                {
                    string[] indexColumnsOnTable = GetIndexColumnsOnTable(dsm);
                    if (indexColumnsOnTable.Length > 0)
                    {
                        UpdateProvider.CreateIndex(store, dsm.Name, indexColumnsOnTable);
                    }
                }
            }
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, e.g. a'b
        /// becomes a''b. Null is returned as null.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value?.Replace("'", "''");
        }

        internal static void SetPackageVersion(string packageName, string version, DataStore store)
        {
            string q = string.Format("UPDATE {0} SET {1}='{2}' WHERE {3}='{4}'",
                "core_Package", "Version", EscapeSqlLiteral(version), "Name", EscapeSqlLiteral(packageName));

            store.ExecuteNonQuery(q);
        }

        /// <summary>
        /// Invariant culture keeps a dot as the decimal separator, so 3.2 is written as 3.2 and not
        /// as 3,2 under a culture that uses a comma.
        /// </summary>
        internal static void SetPackageSchemaVersion(string packageName, double newVersion, DataStore store)
        {
            string q = string.Format("UPDATE {0} SET {1}={2} WHERE {3}='{4}'",
                "core_Package", "SchemaVersion", newVersion.ToString(CultureInfo.InvariantCulture), "Name", EscapeSqlLiteral(packageName));
            
            store.ExecuteNonQuery(q);
        }

        internal static double GetPackageSchemaVersion(string packageName, DataStore store)
        {
            string q = string.Format("SELECT {0} FROM {1} WHERE {2}='{3}'",
                "SchemaVersion", "core_Package", "Name", EscapeSqlLiteral(packageName));

            return Convert.ToDouble(store.ExecuteScalar(q));
        }

        /// <summary>
        /// Core is skipped because it comes from the system package, not from the installed package
        /// list.
        /// </summary>
        internal static PackageReferenceCollection GetMissingPackageReferences(DataStore store)
        {
            PackageReferenceCollection missingPackageRefs = new PackageReferenceCollection();

            PackageReferenceCollection pkgRefs = Library.GetPackageReferences(store);
            PackageManager pkgMgr = new PackageManager();
            foreach (PackageReference pkgRef in pkgRefs)
            {
                if (pkgRef.Name == "core")
                {
                    continue;
                }

                if (!pkgMgr.IsPackageInstalled(pkgRef.Name, pkgRef.Version))
                {
                    missingPackageRefs.Add(pkgRef);
                }
            }

            return missingPackageRefs;
        }
        
        /// <summary>
        /// Builds one reference per core_Package row, in table order. PackageSchemaVersion is
        /// derived from the stored version string and CurrentSchemaVersion is the stored
        /// SchemaVersion; GetPackageReferencesRequiringUpdates compares these two values.
        /// </summary>
        internal static PackageReferenceCollection GetPackageReferences(DataStore store)
        {
            PackageReferenceCollection pkgRefs = new PackageReferenceCollection();
            DataTable dt = store.CreateDataTable("core_Package");

            foreach (DataRow dr in dt.Rows)
            {
                PackageReference pkgRef = new PackageReference();
                pkgRef.Name = Convert.ToString(dr["Name"]);
                pkgRef.Description = Convert.ToString(dr["Description"]);
                pkgRef.Version = Convert.ToString(dr["Version"]);
                pkgRef.PackageSchemaVersion = VersionUtils.SchemaVersionFromVersionString(pkgRef.Version);
                pkgRef.CurrentSchemaVersion = Convert.ToDouble(dr["SchemaVersion"]);
                pkgRefs.Add(pkgRef);
            }

            return pkgRefs;
        }

        /// <summary>
        /// Opens a store for this check only and disposes it on return.
        /// </summary>
        internal static bool IsUpdateBackupEnabled(string fileName)
        {
            using (DataStore store = Session.CreateDataStore(fileName))
            {
                return IsUpdateBackupEnabled(store);
            }
        }

        /// <summary>
        /// A missing core_Backup table counts as enabled and an empty one as disabled. Otherwise
        /// the BeforeUpdate value of the first row decides.
        /// </summary>
        internal static bool IsUpdateBackupEnabled(DataStore store)
        {
            if (store.TableExists("core_Backup") == false)
            {
                return true;
            }

            DataTable dt = store.CreateDataTable("core_Backup");

            if (dt.Rows.Count == 0)
            {
                return false;
            }

            return CoreShared.GetDataBool(dt.Rows[0], "BeforeUpdate");
        }

        // Needed when migrating databroadsheet in 2.x that did not have a project-associated
        // name to that with a project-specific naming convention in STSim 4.0

        private static void RenameOlderTablesWithPackageNamePrefix(DataStore store, string packageName)
        {
            // In LIKE, the underscore matches any single character. So this finds every table
            // whose name is the package name followed by at least one more character. SQLite's own
            // sqlite_ tables are skipped below.
            string q = string.Format("SELECT name FROM sqlite_master WHERE type = 'table' AND name LIKE '{0}_%'", EscapeSqlLiteral(packageName));
            DataTable dt = store.CreateDataTableFromQuery(q, "Tables");

            foreach (DataRow dr in dt.Rows)
            {
                string name = Convert.ToString(dr["name"]);

                if (name.StartsWith("sqlite_") == true)
                {
                    continue;
                }

                RenameTableBasedOnDataSheetScenario(store, name);
            }
        }

        // Needed when migrating databroadsheet in 2.x that did not have a project-associated
        // name to that with a project-specific naming convention in STSim 4.0

        private static void RenameTableBasedOnDataSheetScenario(DataStore store, string name)
        {
            // Reads at most one row, only to get the column schema; the data itself is copied
            // later by SQL.
            string q = string.Format("SELECT * FROM {0} LIMIT 1", name);
            DataTable dt = store.CreateDataTableFromQuery(q, name);
            DataColumnCollection dcc = dt.Columns;

            // Only tables that have a ScenarioId column and no primary key are rebuilt. A rebuilt
            // table has a primary key, so a second pass leaves it alone.
            if (dcc.Contains("ScenarioId") == false)
            {
                return;
            }

            if (UpdateProvider.TableHasPrimaryKey(store, name) == true)
            {
                return;
            }

            StringBuilder columnList = new StringBuilder();
            StringBuilder columnListWithKeyAndType = new StringBuilder();
            // The key column is named from the second underscore-separated part of the table name.
            // For stsim_Transition the new first column is TransitionID INTEGER PRIMARY KEY
            // AUTOINCREMENT.
            string tableCategory = name.Split('_')[1];

            columnListWithKeyAndType.AppendFormat("{0}ID INTEGER PRIMARY KEY AUTOINCREMENT,", tableCategory);

            foreach (DataColumn dc in dcc)
            {
                columnList.AppendFormat("{0},", dc.ColumnName);
                string type = GetColumnType(dc);

                // Columns whose type GetColumnType does not map are declared without a type.
                if (type == null)
                {
                    columnListWithKeyAndType.AppendFormat("{0},", dc.ColumnName);
                }
                else
                {
                    columnListWithKeyAndType.AppendFormat("{0} {1},", dc.ColumnName, type);
                }
            }

            string columns = columnList.ToString().TrimEnd(',');
            string columnsWithKeyAndType = columnListWithKeyAndType.ToString().TrimEnd(',');
            // The table is moved aside, recreated with the key column first, and every original
            // column is copied in by name so SQLite fills the new key. The copy is then dropped.
            // TEMP_TABLE is a fixed name and must not already exist.
            string q1 = string.Format("ALTER TABLE {0} RENAME TO TEMP_TABLE", name);
            string q2 = string.Format("CREATE TABLE {0}({1})", name, columnsWithKeyAndType);
            string q3 = string.Format("INSERT INTO {0}({1}) SELECT {1} FROM TEMP_TABLE", name, columns);
            string q4 = string.Format("DROP TABLE TEMP_TABLE");

            store.ExecuteNonQuery(q1);
            store.ExecuteNonQuery(q2);
            store.ExecuteNonQuery(q3);
            store.ExecuteNonQuery(q4);
        }

        // Needed when migrating databroadsheet in 2.x that did not have a project-associated
        // name to that with a project-specific naming convention in STSim 4.0

        private static string GetColumnType(DataColumn dc)
        {
            // Maps a column's CLR type to a SQLite declared type: int, long and bool give INTEGER;
            // double and decimal give DOUBLE; string gives TEXT; DateTime gives DATE. Any other
            // type gives null.
            if (dc.DataType == typeof(int))
            {
                return "INTEGER";
            }
            else if (dc.DataType == typeof(long))
            {
                return "INTEGER";
            }
            else if (dc.DataType == typeof(bool))
            {
                return "INTEGER";
            }
            else if (dc.DataType == typeof(double))
            {
                return "DOUBLE";
            }
            else if (dc.DataType == typeof(decimal))
            {
                return "DOUBLE";
            }
            else if (dc.DataType == typeof(string))
            {
                return "TEXT";
            }
            else if (dc.DataType == typeof(DateTime))
            {
                return "DATE";
            }
            else
            {
                return null;
            }
        }

        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            string target = args.Name;

            if (args.Name.Contains(","))
            {
                char[] delimiterChars = { ',' };
                string[] parts = args.Name.Split(delimiterChars);
                target = parts.First();
            }

            PackageManager pkgMgr = new PackageManager();
            return Assembly.LoadFrom(Path.Combine(pkgMgr.GetInstalledPackagePath(m_UpdateProviderPackageReference.Name, m_UpdateProviderPackageReference.Version), target + ".dll"));
        }

        /// <summary>
        /// Returns the first non-deleted project in enumeration order. Returns null when there are
        /// no projects or all are deleted.
        /// </summary>
        private Project GetFirstProject()
        {
            foreach (Project project in this.Projects)
            {
                if (!project.IsDeleted)
                {
                    return project;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns, in metadata order, the names of columns marked as index columns. The array is
        /// empty when there are none, and CreateNewPackageIndexes then creates no index.
        /// </summary>
        internal static string[] GetIndexColumnsOnTable(DataSheetMetaData dsm)
        {
            List<string> columns = new List<string>();

            foreach (DataSheetColumnMetaData column in dsm.DataSheetColumnMetaData)
            {
                if (column.IsIndex)
                {
                    columns.Add(column.Name);
                }
            }

            return columns.ToArray();
        }
    }
}
