/*
 * Upgrades a project's SQLite database one numbered step at a time. The steps rebuild or alter the
 * chart, map and distribution-type tables so each matches the schema for its number, from 0.101
 * through 0.118 and then 3.0. Each step is a public static method tagged with an Update attribute
 * that carries the number and a note, and each sends SQL through the DataStore it receives. The
 * steps depend on running in ascending order: 0.102 moves the tables from the STime_ prefix to the
 * corestime_ prefix that steps 0.103 to 0.118 name, and 3.0 moves them again to core_ names.
 * Column changes that SQLite's ALTER TABLE cannot make are done by renaming the table to
 * TEMP_TABLE, creating the new shape, copying rows with INSERT ... SELECT, dropping TEMP_TABLE and
 * then filling the new columns with starting values.
 */
using System;
using System.Data;
using System.Data.SQLite;
using Data = System.Data;

namespace PelbeRex.Core
{
    /// <summary>
    /// Holds only static upgrade steps and a constructor, so the steps keep no state of their own;
    /// everything they share passes through the DataStore argument and the tables in it.
    /// RenameTable, RenameTablesWithPrefix, RenameColumn and DropTable are called unqualified and
    /// are not declared here, so they come from DotNetUpdateProvider or a class above it.
    /// </summary>
    class STimeUpdates : DotNetUpdateProvider
    {
        //==============================================================================
        // STimeUpdates 
        //==============================================================================
        /// <summary>
        /// Constructor for STimeUpdates
        /// </summary>
        public STimeUpdates() : base()
        { 
            // "corestime" is the same prefix that step 0.102 gives the tables and step 3.0 takes
            // away again. It goes to the base class through LegacyPackageName, which nothing else
            // in this class reads.
            this.LegacyPackageName = "corestime"; 
        }


        /// <summary>
        /// Rebuilds STime_Chart so three old columns reappear under new names and three PanelYAxis
        /// formatting columns are added among the Panel columns. SQLite's ALTER TABLE can only
        /// append a column at the end, so placing columns mid-table needs the full copy through
        /// TEMP_TABLE.
        /// </summary>
        [Update(0.101, "This update add new YAxis Formatting columns to the STime_Chart table")]
        public static void Update_0_101(DataStore store)
        {
            // A database that never had STime_Chart is left as it is, and the rename below is
            // never tried on a table that is not there.
            if (!store.TableExists("STime_Chart")) return;
            
            // Renaming frees the name STime_Chart for the new table while the rows stay readable
            // under TEMP_TABLE. No table named TEMP_TABLE may exist at this point, because SQLite
            // refuses to rename onto an existing name; each rebuild in this class drops TEMP_TABLE
            // again at its end.
            store.ExecuteNonQuery("ALTER TABLE STime_Chart RENAME TO TEMP_TABLE");
            // The new shape has ChartYAxisTitle, ChartXAxisTitle and ChartLegendShowScenarioID
            // where the old title and scenario columns were, and PanelYAxisNumberStyle,
            // PanelYAxisDecimalPlaces and PanelYAxisShowThousandsSep just ahead of the font
            // columns. ChartID stays INTEGER PRIMARY KEY, so copying it across keeps each chart's
            // ID unchanged.
            store.ExecuteNonQuery(@"CREATE TABLE STime_Chart ( 
                    ChartID                    INTEGER PRIMARY KEY,
                    ProjectID                  INTEGER,
                    Name                       TEXT,
                    IsReadOnly                 INTEGER,
                    ChartType                  INTEGER,
                    TimestepsLine              TEXT,
                    TimestepsColumn            TEXT,
                    IterationType              INTEGER,
                    Iteration                  INTEGER,
                    ErrorBarType               INTEGER,
                    ErrorBarMinPercentile      TEXT,
                    ErrorBarMaxPercentile      TEXT,
                    ChartYAxisTitle            TEXT,
                    ChartXAxisTitle            TEXT,
                    ChartTitleFont             TEXT,
                    ChartShowLegend            INTEGER,
                    ChartLegendFont            TEXT,
                    ChartLegendShowScenarioID  INTEGER,
                    PanelYAxisSameScale        INTEGER,
                    PanelYAxisMinZero          INTEGER,
                    PanelShowToolTips          INTEGER,
                    PanelShowTitles            INTEGER,
                    PanelFixedYAxisIntervals   INTEGER,
                    PanelNoDataAsZero          INTEGER,
                    PanelShowDataPoints        INTEGER,
                    PanelYAxisNumberStyle      INTEGER,
                    PanelYAxisDecimalPlaces    INTEGER,
                    PanelYAxisShowThousandsSep INTEGER,
                    PanelAxisFont              TEXT,
                    PanelTitleFont             TEXT,
                    Criteria                   TEXT,
                    LayoutName                 TEXT
                )");
            // INSERT ... SELECT pairs the two lists by position, not by name. The old
            // ChartTitleLeft feeds ChartYAxisTitle, ChartTitleBottom feeds ChartXAxisTitle and
            // ShowScenarioID feeds ChartLegendShowScenarioID, so a row whose ChartTitleLeft was
            // 'Area' comes out with ChartYAxisTitle 'Area'. The three new PanelYAxis columns
            // appear in neither list and are NULL until the updates below. The old table must have
            // every column named after SELECT, or the statement fails.
            store.ExecuteNonQuery(@"INSERT INTO STime_Chart( 
                    ChartID                    ,
                    ProjectID                  ,
                    Name                       ,
                    IsReadOnly                 ,
                    ChartType                  ,
                    TimestepsLine              ,
                    TimestepsColumn            ,
                    IterationType              ,
                    Iteration                  ,
                    ErrorBarType               ,
                    ErrorBarMinPercentile      ,
                    ErrorBarMaxPercentile      ,
                    ChartYAxisTitle            ,
                    ChartXAxisTitle            ,
                    ChartTitleFont             ,
                    ChartShowLegend            ,
                    ChartLegendFont            ,
                    ChartLegendShowScenarioID  ,
                    PanelYAxisSameScale        ,
                    PanelYAxisMinZero          ,
                    PanelShowToolTips          ,
                    PanelShowTitles            ,
                    PanelFixedYAxisIntervals   ,
                    PanelNoDataAsZero          ,
                    PanelShowDataPoints        ,
                    PanelAxisFont              ,
                    PanelTitleFont             ,
                    Criteria                   ,
                    LayoutName                 
                ) SELECT 
                    ChartID                  ,
                    ProjectID                ,
                    Name                     ,
                    IsReadOnly               ,
                    ChartType                ,
                    TimestepsLine            ,
                    TimestepsColumn          ,
                    IterationType            ,
                    Iteration                ,
                    ErrorBarType             ,
                    ErrorBarMinPercentile    ,
                    ErrorBarMaxPercentile    ,
                    ChartTitleLeft           ,
                    ChartTitleBottom         ,
                    ChartTitleFont           ,
                    ChartShowLegend          ,
                    ChartLegendFont          ,
                    ShowScenarioID           ,
                    PanelYAxisSameScale      ,
                    PanelYAxisMinZero        ,
                    PanelShowToolTips        ,
                    PanelShowTitles          ,
                    PanelFixedYAxisIntervals ,
                    PanelNoDataAsZero        ,
                    PanelShowDataPoints      ,
                    PanelAxisFont            ,
                    PanelTitleFont           ,
                    Criteria                 ,
                    LayoutName 
                    FROM TEMP_TABLE
                ");
            // The drop comes only after the copy, so the old rows stay readable until they exist
            // in the new table. It also frees the TEMP_TABLE name for the next rebuild step.
            store.ExecuteNonQuery("DROP TABLE TEMP_TABLE");
            // Replaces the NULL that the copy left in the new number-style column with 0 on every
            // migrated chart.
            store.ExecuteNonQuery("UPDATE STime_Chart SET PanelYAxisNumberStyle=0");
            // Every existing chart starts with 4 decimal places on its Y axis.
            store.ExecuteNonQuery("UPDATE STime_Chart SET PanelYAxisDecimalPlaces=4");
            // -1 is the value this class writes into flag-like columns, here and in the Show
            // columns of later steps.
            store.ExecuteNonQuery("UPDATE STime_Chart SET PanelYAxisShowThousandsSep=-1");
        }

        /// <summary>
        /// Moves the two singular-named tables, and every other STime_ table, to the names the
        /// later steps use. Unlike most steps it has no TableExists check at the top, so its effect
        /// on a database without these tables rests on the helpers it calls and on the
        /// TableHasColumn checks.
        /// </summary>
        [Update(0.102, "This update renames the stochastic time tables for the new namespace rules")]
        public static void Update_0_102(DataStore store)
        {
            // Rename all two-table [STime_Map] and [STime_Chart] schema tables to pluralize the singular noun
            RenameTable(store, "STime_Chart", "STime_Charts");
            // The map table follows the same path as the chart table: STime_Map becomes
            // STime_Maps, and the prefix rename below then makes it corestime_Maps, the name that
            // step 0.109 and later steps check for.
            RenameTable(store, "STime_Map", "STime_Maps");

            // Rename all the other [STime_Map] and [STime_Chart] tables ([STime_MapXXX] and [STime_ChartXXX])
            RenameTablesWithPrefix(store, "STime_", "corestime_");

            // RenameTable names a renamed table's key after the table, here ChartsId and MapsId.
            // The steps from 0.104 on read ChartID and MapID, so the keys take those names back.
            if (CoreShared.TableHasColumn("corestime_Charts", "ChartsId", store)) RenameColumn(store, "corestime_Charts", "ChartsId", "ChartID");
            // The map key gets the same treatment as the chart key. Both checks name the
            // corestime_ tables, so they only work after the prefix rename above, and each skips
            // its rename when no column with the old name is found.
            if (CoreShared.TableHasColumn("corestime_Maps", "MapsId", store)) RenameColumn(store, "corestime_Maps", "MapsId", "MapID");
        }

        /// <summary>
        /// For each project, moves any existing distribution-type row named Gamma to the name Gamma
        /// (User Defined), then adds a new Gamma row. Within a project the rename runs before the
        /// insert because the UPDATE matches on Name = 'Gamma' and would otherwise also catch the
        /// row just added.
        /// </summary>
        [Update(0.103, "This update adds the new internal [gamma] distribution type")]
        public static void Update_0_103(DataStore store)
        {
            // The guard checks only corestime_DistributionType; when that table is absent, no row
            // is renamed or inserted.
            if (!store.TableExists("corestime_DistributionType")) return;

            // Projects are read from core_Project into a DataTable. With no project rows the loop
            // body never runs and the step changes nothing.
            DataTable dt = store.CreateDataTable("core_Project");
            // Each pass handles one project, so a database with three projects gets three new
            // Gamma rows, each with its own ID. The ProjectID filter in the rename keeps a later
            // pass from touching the Gamma row inserted for an earlier project.
            foreach (DataRow dr in dt.Rows)
            {
                // A NULL ProjectID arrives as DBNull, which Convert.ToInt32 rejects by throwing.
                // Both statements format the ID with InvariantCulture so the SQL text carries
                // plain digits. The insert takes its DistributionTypeID from
                // Library.GetNextSequenceId, called once per project, and writes the quoted
                // literal 'Gamma' as the name and -1 into IsInternal.
                int projectID = Convert.ToInt32(dr["ProjectID"], System.Globalization.CultureInfo.InvariantCulture);
                
                // Rename the user-defined [Gamma] to [Gamma (User Defined)]
                store.ExecuteNonQuery(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                        "UPDATE corestime_DistributionType SET Name = 'Gamma (User Defined)' WHERE Name = 'Gamma' AND ProjectID = {0}",
                        projectID));

                // Get the distribution type sequence ID
                int distributionTypeID = Library.GetNextSequenceId(store);

                // Add the new internal [Gamma] distribution type
                store.ExecuteNonQuery(string.Format(System.Globalization.CultureInfo.InvariantCulture, 
                        "INSERT INTO corestime_DistributionType(DistributionTypeID, ProjectID, Name, IsInternal) VALUES({0}, {1}, {2}, {3})",
                        distributionTypeID, projectID, $"'Gamma'", -1));
            }
        }

        /// <summary>
        /// Rebuilds corestime_Charts to add PanelYAxisAllowLogarithmic and PanelYAxisLogarithmBase
        /// right after PanelYAxisMinZero. Placing them there, rather than at the end, takes the
        /// same TEMP_TABLE copy as step 0.101.
        /// </summary>
        [Update(0.104, "This update adds logarithmic Y-axis scaling options to the corestime_Charts table")]
        public static void Update_0_104(DataStore store)
        {
            // From this step on, the chart steps look for corestime_Charts, the name step 0.102
            // produces. A database whose chart table never got that name skips them.
            if (!store.TableExists("corestime_Charts")) return;

            // Recreate the [corestime_Charts] table for the new structure
            store.ExecuteNonQuery("ALTER TABLE corestime_Charts RENAME TO TEMP_TABLE");
            // PanelYAxisLogarithmBase is declared DOUBLE, which gives it REAL affinity in SQLite,
            // so it can hold a fractional base. The other new column is INTEGER, like the other
            // flag columns.
            store.ExecuteNonQuery(@"CREATE TABLE corestime_Charts(
                    ChartID                    INTEGER PRIMARY KEY,
                    ProjectID                  INTEGER,
                    Name                       TEXT,
                    IsReadOnly                 INTEGER,
                    ChartType                  INTEGER,
                    TimestepsLine              TEXT,
                    TimestepsColumn            TEXT,
                    IterationType              INTEGER,
                    Iteration                  INTEGER,
                    ErrorBarType               INTEGER,
                    ErrorBarMinPercentile      TEXT,
                    ErrorBarMaxPercentile      TEXT,
                    ChartYAxisTitle            TEXT,
                    ChartXAxisTitle            TEXT,
                    ChartTitleFont             TEXT,
                    ChartShowLegend            INTEGER,
                    ChartLegendFont            TEXT,
                    ChartLegendShowScenarioID  INTEGER,
                    PanelYAxisSameScale        INTEGER,
                    PanelYAxisMinZero          INTEGER,
                    PanelYAxisAllowLogarithmic INTEGER,
                    PanelYAxisLogarithmBase    DOUBLE,
                    PanelShowToolTips          INTEGER,
                    PanelShowTitles            INTEGER,
                    PanelFixedYAxisIntervals   INTEGER,
                    PanelNoDataAsZero          INTEGER,
                    PanelShowDataPoints        INTEGER,
                    PanelYAxisNumberStyle      INTEGER,
                    PanelYAxisDecimalPlaces    INTEGER,
                    PanelYAxisShowThousandsSep INTEGER,
                    PanelAxisFont              TEXT,
                    PanelTitleFont             TEXT,
                    Criteria                   TEXT,
                    LayoutName                 TEXT)");
            // Both lists name the same columns in the same order, so every value lands in its own
            // column. The two logarithm columns are in neither list and start as NULL.
            store.ExecuteNonQuery(@"INSERT INTO corestime_Charts( 
                    ChartID                    ,
                    ProjectID                  ,
                    Name                       ,
                    IsReadOnly                 ,
                    ChartType                  ,
                    TimestepsLine              ,
                    TimestepsColumn            ,
                    IterationType              ,
                    Iteration                  ,
                    ErrorBarType               ,
                    ErrorBarMinPercentile      ,
                    ErrorBarMaxPercentile      ,
                    ChartYAxisTitle            ,
                    ChartXAxisTitle            ,
                    ChartTitleFont             ,
                    ChartShowLegend            ,
                    ChartLegendFont            ,
                    ChartLegendShowScenarioID  ,
                    PanelYAxisSameScale        ,
                    PanelYAxisMinZero          ,
                    PanelShowToolTips          ,
                    PanelShowTitles            ,
                    PanelFixedYAxisIntervals   ,
                    PanelNoDataAsZero          ,
                    PanelShowDataPoints        ,
                    PanelYAxisNumberStyle      ,
                    PanelYAxisDecimalPlaces    ,
                    PanelYAxisShowThousandsSep ,
                    PanelAxisFont              ,
                    PanelTitleFont             ,
                    Criteria                   ,
                    LayoutName                 
                ) SELECT 
                    ChartID                    ,
                    ProjectID                  ,
                    Name                       ,
                    IsReadOnly                 ,
                    ChartType                  ,
                    TimestepsLine              ,
                    TimestepsColumn            ,
                    IterationType              ,
                    Iteration                  ,
                    ErrorBarType               ,
                    ErrorBarMinPercentile      ,
                    ErrorBarMaxPercentile      ,
                    ChartYAxisTitle            ,
                    ChartXAxisTitle            ,
                    ChartTitleFont             ,
                    ChartShowLegend            ,
                    ChartLegendFont            ,
                    ChartLegendShowScenarioID  ,
                    PanelYAxisSameScale        ,
                    PanelYAxisMinZero          ,
                    PanelShowToolTips          ,
                    PanelShowTitles            ,
                    PanelFixedYAxisIntervals   ,
                    PanelNoDataAsZero          ,
                    PanelShowDataPoints        ,
                    PanelYAxisNumberStyle      ,
                    PanelYAxisDecimalPlaces    ,
                    PanelYAxisShowThousandsSep ,
                    PanelAxisFont              ,
                    PanelTitleFont             ,
                    Criteria                   ,
                    LayoutName                 
                    FROM TEMP_TABLE");
            // The old copy is removed once every row is in the new table, which leaves the
            // TEMP_TABLE name free for step 0.105.
            store.ExecuteNonQuery("DROP TABLE TEMP_TABLE");
            // Gives every migrated chart a logarithm base of 10. PanelYAxisAllowLogarithmic gets
            // no update here and stays NULL.
            store.ExecuteNonQuery("UPDATE corestime_Charts SET PanelYAxisLogarithmBase=10");
        }

        /// <summary>
        /// Rebuilds corestime_Charts to add PanelShowDataPointsOnly after PanelShowDataPoints and
        /// CriteriaXVariable after Criteria.
        /// </summary>
        [Update(0.105, "This update adds Y Variable related fields to the corestime_Charts table")]
        public static void Update_0_105(DataStore store)
        {
            // Without corestime_Charts the step returns before the rename, so TEMP_TABLE is never
            // created.
            if (!store.TableExists("corestime_Charts")) return;

            // Recreate the [corestime_Charts] table for the new structure
            store.ExecuteNonQuery("ALTER TABLE corestime_Charts RENAME TO TEMP_TABLE");
            // Apart from the two added columns, this matches the table left by step 0.104, and
            // ChartID keeps its INTEGER PRIMARY KEY.
            store.ExecuteNonQuery(@"CREATE TABLE corestime_Charts(
                    ChartID                    INTEGER PRIMARY KEY,
                    ProjectID                  INTEGER,
                    Name                       TEXT,
                    IsReadOnly                 INTEGER,
                    ChartType                  INTEGER,
                    TimestepsLine              TEXT,
                    TimestepsColumn            TEXT,
                    IterationType              INTEGER,
                    Iteration                  INTEGER,
                    ErrorBarType               INTEGER,
                    ErrorBarMinPercentile      TEXT,
                    ErrorBarMaxPercentile      TEXT,
                    ChartYAxisTitle            TEXT,
                    ChartXAxisTitle            TEXT,
                    ChartTitleFont             TEXT,
                    ChartShowLegend            INTEGER,
                    ChartLegendFont            TEXT,
                    ChartLegendShowScenarioID  INTEGER,
                    PanelYAxisSameScale        INTEGER,
                    PanelYAxisMinZero          INTEGER,
                    PanelYAxisAllowLogarithmic INTEGER,
                    PanelYAxisLogarithmBase    DOUBLE,
                    PanelShowToolTips          INTEGER,
                    PanelShowTitles            INTEGER,
                    PanelFixedYAxisIntervals   INTEGER,
                    PanelNoDataAsZero          INTEGER,
                    PanelShowDataPoints        INTEGER,
                    PanelShowDataPointsOnly    INTEGER,
                    PanelYAxisNumberStyle      INTEGER,
                    PanelYAxisDecimalPlaces    INTEGER,
                    PanelYAxisShowThousandsSep INTEGER,
                    PanelAxisFont              TEXT,
                    PanelTitleFont             TEXT,
                    Criteria                   TEXT,
                    CriteriaXVariable          TEXT,
                    LayoutName                 TEXT)");
            // Neither new column is named in the copy and no UPDATE follows, so
            // PanelShowDataPointsOnly and CriteriaXVariable are NULL on every migrated chart.
            store.ExecuteNonQuery(@"INSERT INTO corestime_Charts( 
                    ChartID                    ,
                    ProjectID                  ,
                    Name                       ,
                    IsReadOnly                 ,
                    ChartType                  ,
                    TimestepsLine              ,
                    TimestepsColumn            ,
                    IterationType              ,
                    Iteration                  ,
                    ErrorBarType               ,
                    ErrorBarMinPercentile      ,
                    ErrorBarMaxPercentile      ,
                    ChartYAxisTitle            ,
                    ChartXAxisTitle            ,
                    ChartTitleFont             ,
                    ChartShowLegend            ,
                    ChartLegendFont            ,
                    ChartLegendShowScenarioID  ,
                    PanelYAxisSameScale        ,
                    PanelYAxisMinZero          ,
                    PanelShowToolTips          ,
                    PanelShowTitles            ,
                    PanelFixedYAxisIntervals   ,
                    PanelNoDataAsZero          ,
                    PanelShowDataPoints        ,
                    PanelYAxisNumberStyle      ,
                    PanelYAxisDecimalPlaces    ,
                    PanelYAxisShowThousandsSep ,
                    PanelAxisFont              ,
                    PanelTitleFont             ,
                    Criteria                   ,
                    LayoutName                 
                ) SELECT 
                    ChartID                    ,
                    ProjectID                  ,
                    Name                       ,
                    IsReadOnly                 ,
                    ChartType                  ,
                    TimestepsLine              ,
                    TimestepsColumn            ,
                    IterationType              ,
                    Iteration                  ,
                    ErrorBarType               ,
                    ErrorBarMinPercentile      ,
                    ErrorBarMaxPercentile      ,
                    ChartYAxisTitle            ,
                    ChartXAxisTitle            ,
                    ChartTitleFont             ,
                    ChartShowLegend            ,
                    ChartLegendFont            ,
                    ChartLegendShowScenarioID  ,
                    PanelYAxisSameScale        ,
                    PanelYAxisMinZero          ,
                    PanelShowToolTips          ,
                    PanelShowTitles            ,
                    PanelFixedYAxisIntervals   ,
                    PanelNoDataAsZero          ,
                    PanelShowDataPoints        ,
                    PanelYAxisNumberStyle      ,
                    PanelYAxisDecimalPlaces    ,
                    PanelYAxisShowThousandsSep ,
                    PanelAxisFont              ,
                    PanelTitleFont             ,
                    Criteria                   ,
                    LayoutName                 
                    FROM TEMP_TABLE");
            // Ends the rebuild by removing the old copy of the rows. This step sets no starting
            // values of its own.
            store.ExecuteNonQuery("DROP TABLE TEMP_TABLE");
        }

        /// <summary>
        /// Rebuilds corestime_Charts to add PanelXAxisNumberStyle, PanelXAxisDecimalPlaces and
        /// PanelXAxisShowThousandsSep, matching the three Y-axis columns that step 0.101 added.
        /// </summary>
        [Update(0.106, "This update adds X Axis formatting options to the chart table")]
        public static void Update_0_106(DataStore store)
        {
            // Same guard as the chart steps before it: without corestime_Charts, nothing changes.
            if (!store.TableExists("corestime_Charts")) return;

            // Recreate the [corestime_Charts] table for the new structure
            store.ExecuteNonQuery("ALTER TABLE corestime_Charts RENAME TO TEMP_TABLE");
            // The three X-axis columns sit between PanelYAxisShowThousandsSep and PanelAxisFont.
            // All other columns and types match the table left by step 0.105.
            store.ExecuteNonQuery(@"CREATE TABLE corestime_Charts(
                    ChartID                    INTEGER PRIMARY KEY,
                    ProjectID                  INTEGER,
                    Name                       TEXT,
                    IsReadOnly                 INTEGER,
                    ChartType                  INTEGER,
                    TimestepsLine              TEXT,
                    TimestepsColumn            TEXT,
                    IterationType              INTEGER,
                    Iteration                  INTEGER,
                    ErrorBarType               INTEGER,
                    ErrorBarMinPercentile      TEXT,
                    ErrorBarMaxPercentile      TEXT,
                    ChartYAxisTitle            TEXT,
                    ChartXAxisTitle            TEXT,
                    ChartTitleFont             TEXT,
                    ChartShowLegend            INTEGER,
                    ChartLegendFont            TEXT,
                    ChartLegendShowScenarioID  INTEGER,
                    PanelYAxisSameScale        INTEGER,
                    PanelYAxisMinZero          INTEGER,
                    PanelYAxisAllowLogarithmic INTEGER,
                    PanelYAxisLogarithmBase    DOUBLE,
                    PanelShowToolTips          INTEGER,
                    PanelShowTitles            INTEGER,
                    PanelFixedYAxisIntervals   INTEGER,
                    PanelNoDataAsZero          INTEGER,
                    PanelShowDataPoints        INTEGER,
                    PanelShowDataPointsOnly    INTEGER,
                    PanelYAxisNumberStyle      INTEGER,
                    PanelYAxisDecimalPlaces    INTEGER,
                    PanelYAxisShowThousandsSep INTEGER,
                    PanelXAxisNumberStyle      INTEGER,
                    PanelXAxisDecimalPlaces    INTEGER,
                    PanelXAxisShowThousandsSep INTEGER,
                    PanelAxisFont              TEXT,
                    PanelTitleFont             TEXT,
                    Criteria                   TEXT,
                    CriteriaXVariable          TEXT,
                    LayoutName                 TEXT)");
            // The copy names PanelYAxisAllowLogarithmic, PanelYAxisLogarithmBase,
            // PanelShowDataPointsOnly and CriteriaXVariable on both sides, so their values carry
            // over. Only the three new X-axis columns are left out, and they start as NULL.
            store.ExecuteNonQuery(@"INSERT INTO corestime_Charts( 
                    ChartID                    ,
                    ProjectID                  ,
                    Name                       ,
                    IsReadOnly                 ,
                    ChartType                  ,
                    TimestepsLine              ,
                    TimestepsColumn            ,
                    IterationType              ,
                    Iteration                  ,
                    ErrorBarType               ,
                    ErrorBarMinPercentile      ,
                    ErrorBarMaxPercentile      ,
                    ChartYAxisTitle            ,
                    ChartXAxisTitle            ,
                    ChartTitleFont             ,
                    ChartShowLegend            ,
                    ChartLegendFont            ,
                    ChartLegendShowScenarioID  ,
                    PanelYAxisSameScale        ,
                    PanelYAxisMinZero          ,
                    PanelYAxisAllowLogarithmic ,
                    PanelYAxisLogarithmBase    ,
                    PanelShowToolTips          ,
                    PanelShowTitles            ,
                    PanelFixedYAxisIntervals   ,
                    PanelNoDataAsZero          ,
                    PanelShowDataPoints        ,
                    PanelShowDataPointsOnly    ,
                    PanelYAxisNumberStyle      ,
                    PanelYAxisDecimalPlaces    ,
                    PanelYAxisShowThousandsSep ,
                    PanelAxisFont              ,
                    PanelTitleFont             ,
                    Criteria                   ,
                    CriteriaXVariable          ,
                    LayoutName
                ) SELECT 
                    ChartID                    ,
                    ProjectID                  ,
                    Name                       ,
                    IsReadOnly                 ,
                    ChartType                  ,
                    TimestepsLine              ,
                    TimestepsColumn            ,
                    IterationType              ,
                    Iteration                  ,
                    ErrorBarType               ,
                    ErrorBarMinPercentile      ,
                    ErrorBarMaxPercentile      ,
                    ChartYAxisTitle            ,
                    ChartXAxisTitle            ,
                    ChartTitleFont             ,
                    ChartShowLegend            ,
                    ChartLegendFont            ,
                    ChartLegendShowScenarioID  ,
                    PanelYAxisSameScale        ,
                    PanelYAxisMinZero          ,
                    PanelYAxisAllowLogarithmic ,
                    PanelYAxisLogarithmBase    ,
                    PanelShowToolTips          ,
                    PanelShowTitles            ,
                    PanelFixedYAxisIntervals   ,
                    PanelNoDataAsZero          ,
                    PanelShowDataPoints        ,
                    PanelShowDataPointsOnly    ,
                    PanelYAxisNumberStyle      ,
                    PanelYAxisDecimalPlaces    ,
                    PanelYAxisShowThousandsSep ,
                    PanelAxisFont              ,
                    PanelTitleFont             ,
                    Criteria                   ,
                    CriteriaXVariable          ,
                    LayoutName               
                    FROM TEMP_TABLE");
            // The old rows are dropped only after the copy; the three X-axis columns are filled
            // next.
            store.ExecuteNonQuery("DROP TABLE TEMP_TABLE");
            // Number style 0 for the X axis, the same starting value step 0.101 gave the Y axis.
            store.ExecuteNonQuery("UPDATE corestime_Charts SET PanelXAxisNumberStyle=0");
            // X-axis values start with 0 decimal places, where step 0.101 gave the Y axis 4.
            store.ExecuteNonQuery("UPDATE corestime_Charts SET PanelXAxisDecimalPlaces=0");
            // This -1 lasts only until step 0.107, which sets the same column to NULL on every
            // row. A database upgraded through both steps ends with NULL here.
            store.ExecuteNonQuery("UPDATE corestime_Charts SET PanelXAxisShowThousandsSep=-1");
        }

        /// <summary>
        /// Sets PanelXAxisShowThousandsSep to NULL on every chart, replacing the -1 written by step
        /// 0.106. The UPDATE has no WHERE clause, so each row loses whatever value it held.
        /// </summary>
        [Update(0.107, "This update sets the default thousands separator formatting for the X axis")]
        public static void Update_0_107(DataStore store)
        {
            // This step wraps its work in the check instead of returning early, with the same
            // effect: no corestime_Charts, no change.
            if (store.TableExists("corestime_Charts"))
            {
                store.ExecuteNonQuery("UPDATE corestime_Charts SET PanelXAxisShowThousandsSep=NULL");
            }
        }

        /// <summary>
        /// Rebuilds corestime_Charts to change ErrorBarMinPercentile and ErrorBarMaxPercentile from
        /// TEXT to DOUBLE. SQLite's ALTER TABLE has no way to change a column's declared type, so
        /// the rows are copied through TEMP_TABLE instead.
        /// </summary>
        [Update(0.108, "This update changes the column type for the percentile values from TEXT to DOUBLE")]
        public static void Update_0_108(DataStore store)
        {
            // Skips the rebuild when corestime_Charts is absent.
            if (!store.TableExists("corestime_Charts")) return;

            // Recreate the [corestime_Charts] table for the new structure
            store.ExecuteNonQuery("ALTER TABLE corestime_Charts RENAME TO TEMP_TABLE");
            // Only the two percentile types differ from the table left by step 0.106. Under REAL
            // affinity, SQLite stores copied text that reads as a well-formed number as a real
            // value, so '95' becomes 95.0, while text that is not a number stays stored as text.
            store.ExecuteNonQuery(@"CREATE TABLE corestime_Charts(
                    ChartID                    INTEGER PRIMARY KEY,
                    ProjectID                  INTEGER,
                    Name                       TEXT,
                    IsReadOnly                 INTEGER,
                    ChartType                  INTEGER,
                    TimestepsLine              TEXT,
                    TimestepsColumn            TEXT,
                    IterationType              INTEGER,
                    Iteration                  INTEGER,
                    ErrorBarType               INTEGER,
                    ErrorBarMinPercentile      DOUBLE,
                    ErrorBarMaxPercentile      DOUBLE,
                    ChartYAxisTitle            TEXT,
                    ChartXAxisTitle            TEXT,
                    ChartTitleFont             TEXT,
                    ChartShowLegend            INTEGER,
                    ChartLegendFont            TEXT,
                    ChartLegendShowScenarioID  INTEGER,
                    PanelYAxisSameScale        INTEGER,
                    PanelYAxisMinZero          INTEGER,
                    PanelYAxisAllowLogarithmic INTEGER,
                    PanelYAxisLogarithmBase    DOUBLE,
                    PanelShowToolTips          INTEGER,
                    PanelShowTitles            INTEGER,
                    PanelFixedYAxisIntervals   INTEGER,
                    PanelNoDataAsZero          INTEGER,
                    PanelShowDataPoints        INTEGER,
                    PanelShowDataPointsOnly    INTEGER,
                    PanelYAxisNumberStyle      INTEGER,
                    PanelYAxisDecimalPlaces    INTEGER,
                    PanelYAxisShowThousandsSep INTEGER,
                    PanelXAxisNumberStyle      INTEGER,
                    PanelXAxisDecimalPlaces    INTEGER,
                    PanelXAxisShowThousandsSep INTEGER,
                    PanelAxisFont              TEXT,
                    PanelTitleFont             TEXT,
                    Criteria                   TEXT,
                    CriteriaXVariable          TEXT,
                    LayoutName                 TEXT)");
            // The copy names every column on both sides, so this rebuild adds no column and leaves
            // none NULL. The only change the rows see is the numeric conversion of the percentile
            // values on insert.
            store.ExecuteNonQuery(@"INSERT INTO corestime_Charts( 
                    ChartID                    ,
                    ProjectID                  ,
                    Name                       ,
                    IsReadOnly                 ,
                    ChartType                  ,
                    TimestepsLine              ,
                    TimestepsColumn            ,
                    IterationType              ,
                    Iteration                  ,
                    ErrorBarType               ,
                    ErrorBarMinPercentile      ,
                    ErrorBarMaxPercentile      ,
                    ChartYAxisTitle            ,
                    ChartXAxisTitle            ,
                    ChartTitleFont             ,
                    ChartShowLegend            ,
                    ChartLegendFont            ,
                    ChartLegendShowScenarioID  ,
                    PanelYAxisSameScale        ,
                    PanelYAxisMinZero          ,
                    PanelYAxisAllowLogarithmic ,
                    PanelYAxisLogarithmBase    ,
                    PanelShowToolTips          ,
                    PanelShowTitles            ,
                    PanelFixedYAxisIntervals   ,
                    PanelNoDataAsZero          ,
                    PanelShowDataPoints        ,
                    PanelShowDataPointsOnly    ,
                    PanelYAxisNumberStyle      ,
                    PanelYAxisDecimalPlaces    ,
                    PanelYAxisShowThousandsSep ,
                    PanelXAxisNumberStyle      ,
                    PanelXAxisDecimalPlaces    ,
                    PanelXAxisShowThousandsSep ,
                    PanelAxisFont              ,
                    PanelTitleFont             ,
                    Criteria                   ,
                    CriteriaXVariable          ,
                    LayoutName
                ) SELECT 
                    ChartID                    ,
                    ProjectID                  ,
                    Name                       ,
                    IsReadOnly                 ,
                    ChartType                  ,
                    TimestepsLine              ,
                    TimestepsColumn            ,
                    IterationType              ,
                    Iteration                  ,
                    ErrorBarType               ,
                    ErrorBarMinPercentile      ,
                    ErrorBarMaxPercentile      ,
                    ChartYAxisTitle            ,
                    ChartXAxisTitle            ,
                    ChartTitleFont             ,
                    ChartShowLegend            ,
                    ChartLegendFont            ,
                    ChartLegendShowScenarioID  ,
                    PanelYAxisSameScale        ,
                    PanelYAxisMinZero          ,
                    PanelYAxisAllowLogarithmic ,
                    PanelYAxisLogarithmBase    ,
                    PanelShowToolTips          ,
                    PanelShowTitles            ,
                    PanelFixedYAxisIntervals   ,
                    PanelNoDataAsZero          ,
                    PanelShowDataPoints        ,
                    PanelShowDataPointsOnly    ,
                    PanelYAxisNumberStyle      ,
                    PanelYAxisDecimalPlaces    ,
                    PanelYAxisShowThousandsSep ,
                    PanelXAxisNumberStyle      ,
                    PanelXAxisDecimalPlaces    ,
                    PanelXAxisShowThousandsSep ,
                    PanelAxisFont              ,
                    PanelTitleFont             ,
                    Criteria                   ,
                    CriteriaXVariable          ,
                    LayoutName               
                    FROM TEMP_TABLE");
            // No starting values follow, because the table gains no columns.
            store.ExecuteNonQuery("DROP TABLE TEMP_TABLE");
        }

        /// <summary>
        /// Rebuilds corestime_Maps to add five Show flag columns and two font columns ahead of
        /// ViewExtent.
        /// </summary>
        [Update(0.109, "This update adds the _show fields to corestime_Maps")]
        public static void Update_0_109(DataStore store)
        {
            // The map steps check corestime_Maps, the name that step 0.102 produces from
            // STime_Map.
            if (!store.TableExists("corestime_Maps")) return;

            // Recreate the [corestime_Maps] table for the new structure
            store.ExecuteNonQuery("ALTER TABLE corestime_Maps RENAME TO TEMP_TABLE");
            // MapID stays INTEGER PRIMARY KEY, so map IDs survive the copy. ScenarioNameFont and
            // MapLabelFont are added here but not filled below.
            store.ExecuteNonQuery(@"CREATE TABLE corestime_Maps(
                    MapID      INTEGER PRIMARY KEY,
                    ProjectID  INTEGER,
                    Name       TEXT,
                    IsReadOnly INTEGER,
                    Timesteps  TEXT,
                    Iteration  INTEGER,
                    NumPanesX  INTEGER,
                    NumPanesY  INTEGER,
                    ShowScenarioName INTEGER,
                    ShowScenarioID INTEGER,
                    ShowIndicatorLabel INTEGER,
                    ShowTimestepLabel INTEGER,
                    ShowTimestepPrefix INTEGER,
                    ScenarioNameFont TEXT,
                    MapLabelFont TEXT,
                    ViewExtent TEXT,
                    Criteria   TEXT,
                    LayoutName TEXT)");
            // Here the starting values go straight into the SELECT. The five literal -1 values
            // line up by position with ShowScenarioName through ShowTimestepPrefix, so every
            // migrated map gets -1 in all five without a separate UPDATE. The two font columns
            // appear in neither list and start as NULL.
            store.ExecuteNonQuery(@"INSERT INTO corestime_Maps( 
                    MapID      ,
                    ProjectID  ,
                    Name       ,
                    IsReadOnly ,
                    Timesteps  ,
                    Iteration  ,
                    NumPanesX  ,
                    NumPanesY  ,
                    ShowScenarioName,
                    ShowScenarioID,
                    ShowIndicatorLabel,
                    ShowTimestepLabel,
                    ShowTimestepPrefix,
                    ViewExtent ,
                    Criteria   ,
                    LayoutName
                ) SELECT 
                    MapID      ,
                    ProjectID  ,
                    Name       ,
                    IsReadOnly ,
                    Timesteps  ,
                    Iteration  ,
                    NumPanesX  ,
                    NumPanesY  ,
                    -1,
                    -1,
                    -1,
                    -1,
                    -1,
                    ViewExtent ,
                    Criteria   ,
                    LayoutName               
                    FROM TEMP_TABLE");
            // Frees TEMP_TABLE for the next rebuild.
            store.ExecuteNonQuery("DROP TABLE TEMP_TABLE");
        }

        /// <summary>
        /// Rebuilds corestime_Charts to add ChartLegendShowStageName and ChartLegendShowTimestamp
        /// after ChartLegendShowScenarioID, and PanelShowNoDataPanels after
        /// PanelShowDataPointsOnly.
        /// </summary>
        [Update(0.110, "This update enhances the chart legend support in the charts table")]
        public static void Update_0_110(DataStore store)
        {
            // Charts steps skip a database without corestime_Charts.
            if (!store.TableExists("corestime_Charts")) return;

            // Recreate the [corestime_Charts] table for the new structure
            store.ExecuteNonQuery("ALTER TABLE corestime_Charts RENAME TO TEMP_TABLE");
            // The types of all carried-over columns match the table left by step 0.108, including
            // the DOUBLE percentiles, so the copy changes how no value is stored.
            store.ExecuteNonQuery(@"CREATE TABLE corestime_Charts(
                    ChartID                    INTEGER PRIMARY KEY,
                    ProjectID                  INTEGER,
                    Name                       TEXT,
                    IsReadOnly                 INTEGER,
                    ChartType                  INTEGER,
                    TimestepsLine              TEXT,
                    TimestepsColumn            TEXT,
                    IterationType              INTEGER,
                    Iteration                  INTEGER,
                    ErrorBarType               INTEGER,
                    ErrorBarMinPercentile      DOUBLE,
                    ErrorBarMaxPercentile      DOUBLE,
                    ChartYAxisTitle            TEXT,
                    ChartXAxisTitle            TEXT,
                    ChartTitleFont             TEXT,
                    ChartShowLegend            INTEGER,
                    ChartLegendFont            TEXT,
                    ChartLegendShowScenarioID  INTEGER,
                    ChartLegendShowStageName   INTEGER,
                    ChartLegendShowTimestamp   INTEGER,
                    PanelYAxisSameScale        INTEGER,
                    PanelYAxisMinZero          INTEGER,
                    PanelYAxisAllowLogarithmic INTEGER,
                    PanelYAxisLogarithmBase    DOUBLE,
                    PanelShowToolTips          INTEGER,
                    PanelShowTitles            INTEGER,
                    PanelFixedYAxisIntervals   INTEGER,
                    PanelNoDataAsZero          INTEGER,
                    PanelShowDataPoints        INTEGER,
                    PanelShowDataPointsOnly    INTEGER,
                    PanelShowNoDataPanels      INTEGER,
                    PanelYAxisNumberStyle      INTEGER,
                    PanelYAxisDecimalPlaces    INTEGER,
                    PanelYAxisShowThousandsSep INTEGER,
                    PanelXAxisNumberStyle      INTEGER,
                    PanelXAxisDecimalPlaces    INTEGER,
                    PanelXAxisShowThousandsSep INTEGER,
                    PanelAxisFont              TEXT,
                    PanelTitleFont             TEXT,
                    Criteria                   TEXT,
                    CriteriaXVariable          TEXT,
                    LayoutName                 TEXT)");
            // None of the three new columns is named in the copy, so all three start as NULL; only
            // ChartLegendShowTimestamp gets a value afterwards.
            store.ExecuteNonQuery(@"INSERT INTO corestime_Charts( 
                    ChartID                    ,
                    ProjectID                  ,
                    Name                       ,
                    IsReadOnly                 ,
                    ChartType                  ,
                    TimestepsLine              ,
                    TimestepsColumn            ,
                    IterationType              ,
                    Iteration                  ,
                    ErrorBarType               ,
                    ErrorBarMinPercentile      ,
                    ErrorBarMaxPercentile      ,
                    ChartYAxisTitle            ,
                    ChartXAxisTitle            ,
                    ChartTitleFont             ,
                    ChartShowLegend            ,
                    ChartLegendFont            ,
                    ChartLegendShowScenarioID  ,
                    PanelYAxisSameScale        ,
                    PanelYAxisMinZero          ,
                    PanelYAxisAllowLogarithmic ,
                    PanelYAxisLogarithmBase    ,
                    PanelShowToolTips          ,
                    PanelShowTitles            ,
                    PanelFixedYAxisIntervals   ,
                    PanelNoDataAsZero          ,
                    PanelShowDataPoints        ,
                    PanelShowDataPointsOnly    ,
                    PanelYAxisNumberStyle      ,
                    PanelYAxisDecimalPlaces    ,
                    PanelYAxisShowThousandsSep ,
                    PanelXAxisNumberStyle      ,
                    PanelXAxisDecimalPlaces    ,
                    PanelXAxisShowThousandsSep ,
                    PanelAxisFont              ,
                    PanelTitleFont             ,
                    Criteria                   ,
                    CriteriaXVariable          ,
                    LayoutName                 
                ) SELECT 
                    ChartID                    ,
                    ProjectID                  ,
                    Name                       ,
                    IsReadOnly                 ,
                    ChartType                  ,
                    TimestepsLine              ,
                    TimestepsColumn            ,
                    IterationType              ,
                    Iteration                  ,
                    ErrorBarType               ,
                    ErrorBarMinPercentile      ,
                    ErrorBarMaxPercentile      ,
                    ChartYAxisTitle            ,
                    ChartXAxisTitle            ,
                    ChartTitleFont             ,
                    ChartShowLegend            ,
                    ChartLegendFont            ,
                    ChartLegendShowScenarioID  ,
                    PanelYAxisSameScale        ,
                    PanelYAxisMinZero          ,
                    PanelYAxisAllowLogarithmic ,
                    PanelYAxisLogarithmBase    ,
                    PanelShowToolTips          ,
                    PanelShowTitles            ,
                    PanelFixedYAxisIntervals   ,
                    PanelNoDataAsZero          ,
                    PanelShowDataPoints        ,
                    PanelShowDataPointsOnly    ,
                    PanelYAxisNumberStyle      ,
                    PanelYAxisDecimalPlaces    ,
                    PanelYAxisShowThousandsSep ,
                    PanelXAxisNumberStyle      ,
                    PanelXAxisDecimalPlaces    ,
                    PanelXAxisShowThousandsSep ,
                    PanelAxisFont              ,
                    PanelTitleFont             ,
                    Criteria                   ,
                    CriteriaXVariable          ,
                    LayoutName 
                    FROM TEMP_TABLE");
            // The old rows are dropped only once they have been copied.
            store.ExecuteNonQuery("DROP TABLE TEMP_TABLE");
            // Every chart starts with -1 for the legend timestamp. ChartLegendShowStageName and
            // PanelShowNoDataPanels stay NULL.
            store.ExecuteNonQuery("UPDATE corestime_Charts SET ChartLegendShowTimestamp=-1");
        }

        /// <summary>
        /// Rebuilds corestime_Charts once more so that ChartLegendShowScenarioName sits first among
        /// the legend Show columns, ahead of ChartLegendShowScenarioID.
        /// </summary>
        [Update(0.111, "This update adds ChartLegendShowScenarioName to the corestime_Charts table")]
        public static void Update_0_111(DataStore store)
        {
            // Without the chart table, the step does nothing.
            if (!store.TableExists("corestime_Charts")) return;

            // Recreate the [corestime_Charts] table for the new structure
            store.ExecuteNonQuery("ALTER TABLE corestime_Charts RENAME TO TEMP_TABLE");
            // Identical to the table from step 0.110 except for the one added column.
            store.ExecuteNonQuery(@"CREATE TABLE corestime_Charts(
                    ChartID                    INTEGER PRIMARY KEY,
                    ProjectID                  INTEGER,
                    Name                       TEXT,
                    IsReadOnly                 INTEGER,
                    ChartType                  INTEGER,
                    TimestepsLine              TEXT,
                    TimestepsColumn            TEXT,
                    IterationType              INTEGER,
                    Iteration                  INTEGER,
                    ErrorBarType               INTEGER,
                    ErrorBarMinPercentile      DOUBLE,
                    ErrorBarMaxPercentile      DOUBLE,
                    ChartYAxisTitle            TEXT,
                    ChartXAxisTitle            TEXT,
                    ChartTitleFont             TEXT,
                    ChartShowLegend            INTEGER,
                    ChartLegendFont            TEXT,
                    ChartLegendShowScenarioName INTEGER,
                    ChartLegendShowScenarioID  INTEGER,
                    ChartLegendShowStageName   INTEGER,
                    ChartLegendShowTimestamp   INTEGER,
                    PanelYAxisSameScale        INTEGER,
                    PanelYAxisMinZero          INTEGER,
                    PanelYAxisAllowLogarithmic INTEGER,
                    PanelYAxisLogarithmBase    DOUBLE,
                    PanelShowToolTips          INTEGER,
                    PanelShowTitles            INTEGER,
                    PanelFixedYAxisIntervals   INTEGER,
                    PanelNoDataAsZero          INTEGER,
                    PanelShowDataPoints        INTEGER,
                    PanelShowDataPointsOnly    INTEGER,
                    PanelShowNoDataPanels      INTEGER,
                    PanelYAxisNumberStyle      INTEGER,
                    PanelYAxisDecimalPlaces    INTEGER,
                    PanelYAxisShowThousandsSep INTEGER,
                    PanelXAxisNumberStyle      INTEGER,
                    PanelXAxisDecimalPlaces    INTEGER,
                    PanelXAxisShowThousandsSep INTEGER,
                    PanelAxisFont              TEXT,
                    PanelTitleFont             TEXT,
                    Criteria                   TEXT,
                    CriteriaXVariable          TEXT,
                    LayoutName                 TEXT)");
            // The copy now lists the three columns that step 0.110 added, so their values carry
            // over. ChartLegendShowScenarioName is left out and starts as NULL.
            store.ExecuteNonQuery(@"INSERT INTO corestime_Charts( 
                    ChartID                    ,
                    ProjectID                  ,
                    Name                       ,
                    IsReadOnly                 ,
                    ChartType                  ,
                    TimestepsLine              ,
                    TimestepsColumn            ,
                    IterationType              ,
                    Iteration                  ,
                    ErrorBarType               ,
                    ErrorBarMinPercentile      ,
                    ErrorBarMaxPercentile      ,
                    ChartYAxisTitle            ,
                    ChartXAxisTitle            ,
                    ChartTitleFont             ,
                    ChartShowLegend            ,
                    ChartLegendFont            ,
                    ChartLegendShowScenarioID  ,
                    ChartLegendShowStageName   ,
                    ChartLegendShowTimestamp   ,
                    PanelYAxisSameScale        ,
                    PanelYAxisMinZero          ,
                    PanelYAxisAllowLogarithmic ,
                    PanelYAxisLogarithmBase    ,
                    PanelShowToolTips          ,
                    PanelShowTitles            ,
                    PanelFixedYAxisIntervals   ,
                    PanelNoDataAsZero          ,
                    PanelShowDataPoints        ,
                    PanelShowDataPointsOnly    ,
                    PanelShowNoDataPanels      ,
                    PanelYAxisNumberStyle      ,
                    PanelYAxisDecimalPlaces    ,
                    PanelYAxisShowThousandsSep ,
                    PanelXAxisNumberStyle      ,
                    PanelXAxisDecimalPlaces    ,
                    PanelXAxisShowThousandsSep ,
                    PanelAxisFont              ,
                    PanelTitleFont             ,
                    Criteria                   ,
                    CriteriaXVariable          ,
                    LayoutName                 
                ) SELECT 
                    ChartID                    ,
                    ProjectID                  ,
                    Name                       ,
                    IsReadOnly                 ,
                    ChartType                  ,
                    TimestepsLine              ,
                    TimestepsColumn            ,
                    IterationType              ,
                    Iteration                  ,
                    ErrorBarType               ,
                    ErrorBarMinPercentile      ,
                    ErrorBarMaxPercentile      ,
                    ChartYAxisTitle            ,
                    ChartXAxisTitle            ,
                    ChartTitleFont             ,
                    ChartShowLegend            ,
                    ChartLegendFont            ,
                    ChartLegendShowScenarioID  ,
                    ChartLegendShowStageName   ,
                    ChartLegendShowTimestamp   ,
                    PanelYAxisSameScale        ,
                    PanelYAxisMinZero          ,
                    PanelYAxisAllowLogarithmic ,
                    PanelYAxisLogarithmBase    ,
                    PanelShowToolTips          ,
                    PanelShowTitles            ,
                    PanelFixedYAxisIntervals   ,
                    PanelNoDataAsZero          ,
                    PanelShowDataPoints        ,
                    PanelShowDataPointsOnly    ,
                    PanelShowNoDataPanels      ,
                    PanelYAxisNumberStyle      ,
                    PanelYAxisDecimalPlaces    ,
                    PanelYAxisShowThousandsSep ,
                    PanelXAxisNumberStyle      ,
                    PanelXAxisDecimalPlaces    ,
                    PanelXAxisShowThousandsSep ,
                    PanelAxisFont              ,
                    PanelTitleFont             ,
                    Criteria                   ,
                    CriteriaXVariable          ,
                    LayoutName 
                    FROM TEMP_TABLE");
            // Removes the old copy and frees the TEMP_TABLE name.
            store.ExecuteNonQuery("DROP TABLE TEMP_TABLE");
            // Every migrated chart gets -1 for the new legend column, matching the -1 that step
            // 0.110 gave ChartLegendShowTimestamp.
            store.ExecuteNonQuery("UPDATE corestime_Charts SET ChartLegendShowScenarioName=-1");
        }

        /// <summary>
        /// Rebuilds corestime_Charts to add PanelLineThicknessCustom and PanelLineThickness after
        /// PanelShowNoDataPanels.
        /// </summary>
        [Update(0.112, "This update adds [PanelLineThicknessCustom] and [PanelLineThickness] to the schema")]
        public static void Update_0_112(DataStore store)
        {
            // Without corestime_Charts, the step returns before any change.
            if (!store.TableExists("corestime_Charts")) return;

            // Recreate the [corestime_Charts] table for the new structure
            store.ExecuteNonQuery("ALTER TABLE corestime_Charts RENAME TO TEMP_TABLE");
            // Both new columns are INTEGER, and everything else matches the table left by step
            // 0.111.
            store.ExecuteNonQuery(@"CREATE TABLE corestime_Charts(
                    ChartID                    INTEGER PRIMARY KEY,
                    ProjectID                  INTEGER,
                    Name                       TEXT,
                    IsReadOnly                 INTEGER,
                    ChartType                  INTEGER,
                    TimestepsLine              TEXT,
                    TimestepsColumn            TEXT,
                    IterationType              INTEGER,
                    Iteration                  INTEGER,
                    ErrorBarType               INTEGER,
                    ErrorBarMinPercentile      DOUBLE,
                    ErrorBarMaxPercentile      DOUBLE,
                    ChartYAxisTitle            TEXT,
                    ChartXAxisTitle            TEXT,
                    ChartTitleFont             TEXT,
                    ChartShowLegend            INTEGER,
                    ChartLegendFont            TEXT,
                    ChartLegendShowScenarioName INTEGER,
                    ChartLegendShowScenarioID  INTEGER,
                    ChartLegendShowStageName   INTEGER,
                    ChartLegendShowTimestamp   INTEGER,
                    PanelYAxisSameScale        INTEGER,
                    PanelYAxisMinZero          INTEGER,
                    PanelYAxisAllowLogarithmic INTEGER,
                    PanelYAxisLogarithmBase    DOUBLE,
                    PanelShowToolTips          INTEGER,
                    PanelShowTitles            INTEGER,
                    PanelFixedYAxisIntervals   INTEGER,
                    PanelNoDataAsZero          INTEGER,
                    PanelShowDataPoints        INTEGER,
                    PanelShowDataPointsOnly    INTEGER,
                    PanelShowNoDataPanels      INTEGER,
                    PanelLineThicknessCustom   INTEGER,
                    PanelLineThickness         INTEGER,
                    PanelYAxisNumberStyle      INTEGER,
                    PanelYAxisDecimalPlaces    INTEGER,
                    PanelYAxisShowThousandsSep INTEGER,
                    PanelXAxisNumberStyle      INTEGER,
                    PanelXAxisDecimalPlaces    INTEGER,
                    PanelXAxisShowThousandsSep INTEGER,
                    PanelAxisFont              TEXT,
                    PanelTitleFont             TEXT,
                    Criteria                   TEXT,
                    CriteriaXVariable          TEXT,
                    LayoutName                 TEXT)");
            // The copy covers every column that existed before, including
            // ChartLegendShowScenarioName. The two thickness columns start as NULL.
            store.ExecuteNonQuery(@"INSERT INTO corestime_Charts( 
                    ChartID                    ,
                    ProjectID                  ,
                    Name                       ,
                    IsReadOnly                 ,
                    ChartType                  ,
                    TimestepsLine              ,
                    TimestepsColumn            ,
                    IterationType              ,
                    Iteration                  ,
                    ErrorBarType               ,
                    ErrorBarMinPercentile      ,
                    ErrorBarMaxPercentile      ,
                    ChartYAxisTitle            ,
                    ChartXAxisTitle            ,
                    ChartTitleFont             ,
                    ChartShowLegend            ,
                    ChartLegendFont            ,
                    ChartLegendShowScenarioName,
                    ChartLegendShowScenarioID  ,
                    ChartLegendShowStageName   ,
                    ChartLegendShowTimestamp   ,
                    PanelYAxisSameScale        ,
                    PanelYAxisMinZero          ,
                    PanelYAxisAllowLogarithmic ,
                    PanelYAxisLogarithmBase    ,
                    PanelShowToolTips          ,
                    PanelShowTitles            ,
                    PanelFixedYAxisIntervals   ,
                    PanelNoDataAsZero          ,
                    PanelShowDataPoints        ,
                    PanelShowDataPointsOnly    ,
                    PanelShowNoDataPanels      ,
                    PanelYAxisNumberStyle      ,
                    PanelYAxisDecimalPlaces    ,
                    PanelYAxisShowThousandsSep ,
                    PanelXAxisNumberStyle      ,
                    PanelXAxisDecimalPlaces    ,
                    PanelXAxisShowThousandsSep ,
                    PanelAxisFont              ,
                    PanelTitleFont             ,
                    Criteria                   ,
                    CriteriaXVariable          ,
                    LayoutName                 
                ) SELECT 
                    ChartID                    ,
                    ProjectID                  ,
                    Name                       ,
                    IsReadOnly                 ,
                    ChartType                  ,
                    TimestepsLine              ,
                    TimestepsColumn            ,
                    IterationType              ,
                    Iteration                  ,
                    ErrorBarType               ,
                    ErrorBarMinPercentile      ,
                    ErrorBarMaxPercentile      ,
                    ChartYAxisTitle            ,
                    ChartXAxisTitle            ,
                    ChartTitleFont             ,
                    ChartShowLegend            ,
                    ChartLegendFont            ,
                    ChartLegendShowScenarioName,
                    ChartLegendShowScenarioID  ,
                    ChartLegendShowStageName   ,
                    ChartLegendShowTimestamp   ,
                    PanelYAxisSameScale        ,
                    PanelYAxisMinZero          ,
                    PanelYAxisAllowLogarithmic ,
                    PanelYAxisLogarithmBase    ,
                    PanelShowToolTips          ,
                    PanelShowTitles            ,
                    PanelFixedYAxisIntervals   ,
                    PanelNoDataAsZero          ,
                    PanelShowDataPoints        ,
                    PanelShowDataPointsOnly    ,
                    PanelShowNoDataPanels      ,
                    PanelYAxisNumberStyle      ,
                    PanelYAxisDecimalPlaces    ,
                    PanelYAxisShowThousandsSep ,
                    PanelXAxisNumberStyle      ,
                    PanelXAxisDecimalPlaces    ,
                    PanelXAxisShowThousandsSep ,
                    PanelAxisFont              ,
                    PanelTitleFont             ,
                    Criteria                   ,
                    CriteriaXVariable          ,
                    LayoutName 
                    FROM TEMP_TABLE");
            // The old rows go once the copy is done.
            store.ExecuteNonQuery("DROP TABLE TEMP_TABLE");
            // Sets thickness 1 on every chart, but step 0.116 later overwrites it with 2 on every
            // row, so a database that runs both steps ends with 2. PanelLineThicknessCustom gets
            // no value and stays NULL.
            store.ExecuteNonQuery("UPDATE corestime_Charts SET PanelLineThickness=1");
        }

        /// <summary>
        /// Creates corestime_MapFacet and gives each existing map three starting facet rows.
        /// </summary>
        [Update(0.113, "This update adds the corestime_MapFacet table to the schema")]
        public static void Update_0_113(DataStore store)
        {
            // The check is on corestime_Maps because the facet rows are built from it. The CREATE
            // TABLE below has no IF NOT EXISTS, so corestime_MapFacet must not exist yet.
            if (!store.TableExists("corestime_Maps")) return;

            // Add corestime_MapFacet
            store.ExecuteNonQuery("CREATE TABLE corestime_MapFacet(MapFacetID INTEGER PRIMARY KEY AUTOINCREMENT, ProjectID INTEGER, MapID INTEGER, Variable INTEGER, ArrangeIn INTEGER, [Order] INTEGER)");

            // Create defaults for corestime_MapFacet
            DataTable dt = store.CreateDataTable("corestime_Maps");
            // Loops once per map row. A table with no maps still gets the empty facet table from
            // the CREATE above.
            foreach (DataRow dr in dt.Rows)
            {
                // ProjectID has no NOT NULL constraint in the map table; a NULL there arrives as
                // DBNull, which Convert.ToInt32 rejects by throwing.
                int projectID = Convert.ToInt32(dr["ProjectID"], System.Globalization.CultureInfo.InvariantCulture);
                // MapID is the table's INTEGER PRIMARY KEY, an alias of SQLite's rowid, so it is
                // never NULL.
                int mapID = Convert.ToInt32(dr["MapID"], System.Globalization.CultureInfo.InvariantCulture);
                
                // MapFacetID is left out because AUTOINCREMENT assigns it, and Order is bracketed
                // because ORDER is an SQL keyword. The three inserts differ only in Variable,
                // ArrangeIn and Order: for map 7 in project 3 they add (3,7,0,1,1), (3,7,1,1,2)
                // and (3,7,2,0,3), in the column order of the list.
                store.ExecuteNonQuery(string.Format("INSERT INTO corestime_MapFacet(ProjectID, MapID, Variable, ArrangeIn, [Order]) VALUES({0},{1},0,1,1)", projectID, mapID));
                store.ExecuteNonQuery(string.Format("INSERT INTO corestime_MapFacet(ProjectID, MapID, Variable, ArrangeIn, [Order]) VALUES({0},{1},1,1,2)", projectID, mapID));
                // The third row is the only one with ArrangeIn 0, and Order numbers the three rows
                // 1 to 3 in the order they are inserted.
                store.ExecuteNonQuery(string.Format("INSERT INTO corestime_MapFacet(ProjectID, MapID, Variable, ArrangeIn, [Order]) VALUES({0},{1},2,0,3)", projectID, mapID));
            }
        }

        /// <summary>
        /// Despite its note, this step acts on corestime_Maps, not on a chart table. It rebuilds
        /// the map table to add TimestepFont and PanelSize ahead of ViewExtent, then resets four
        /// columns.
        /// </summary>
        [Update(0.114, "This update enhances the chart table for new features")]
        public static void Update_0_114(DataStore store)
        {
            // Returns unchanged when there is no corestime_Maps.
            if (!store.TableExists("corestime_Maps")) return;

            // Recreate the [corestime_Maps] table for the new structure
            store.ExecuteNonQuery("ALTER TABLE corestime_Maps RENAME TO TEMP_TABLE");
            // The new columns follow MapLabelFont, and the Show columns from step 0.109 keep their
            // place.
            store.ExecuteNonQuery(@"CREATE TABLE corestime_Maps(
                    MapID      INTEGER PRIMARY KEY,
                    ProjectID  INTEGER,
                    Name       TEXT,
                    IsReadOnly INTEGER,
                    Timesteps  TEXT,
                    Iteration  INTEGER,
                    NumPanesX  INTEGER,
                    NumPanesY  INTEGER,
                    ShowScenarioName INTEGER,
                    ShowScenarioID INTEGER,
                    ShowIndicatorLabel INTEGER,
                    ShowTimestepLabel INTEGER,
                    ShowTimestepPrefix INTEGER,
                    ScenarioNameFont TEXT,
                    MapLabelFont TEXT,
                    TimestepFont TEXT,
                    PanelSize INTEGER,
                    ViewExtent TEXT,
                    Criteria   TEXT,
                    LayoutName TEXT)");
            // The font columns from step 0.109 are now copied. TimestepFont and PanelSize are not
            // copied and start as NULL.
            store.ExecuteNonQuery(@"INSERT INTO corestime_Maps( 
                    MapID      ,
                    ProjectID  ,
                    Name       ,
                    IsReadOnly ,
                    Timesteps  ,
                    Iteration  ,
                    NumPanesX  ,
                    NumPanesY  ,
                    ShowScenarioName,
                    ShowScenarioID,
                    ShowIndicatorLabel,
                    ShowTimestepLabel,
                    ShowTimestepPrefix,
                    ScenarioNameFont,
                    MapLabelFont,
                    ViewExtent ,
                    Criteria   ,
                    LayoutName
                ) SELECT 
                    MapID      ,
                    ProjectID  ,
                    Name       ,
                    IsReadOnly ,
                    Timesteps  ,
                    Iteration  ,
                    NumPanesX  ,
                    NumPanesY  ,
                    ShowScenarioName,
                    ShowScenarioID,
                    ShowIndicatorLabel,
                    ShowTimestepLabel,
                    ShowTimestepPrefix,
                    ScenarioNameFont,
                    MapLabelFont,
                    ViewExtent ,
                    Criteria   ,
                    LayoutName               
                    FROM TEMP_TABLE");
            // The old map rows are dropped after the copy.
            store.ExecuteNonQuery("DROP TABLE TEMP_TABLE");
            // Every map starts with a PanelSize of 100.
            store.ExecuteNonQuery("UPDATE corestime_Maps SET PanelSize=100");
            // This line and the two after it clear ViewExtent, ScenarioNameFont and MapLabelFont
            // on every map, so the values just copied across are discarded. TimestepFont stays
            // NULL from the copy.
            store.ExecuteNonQuery("UPDATE corestime_Maps SET ViewExtent=NULL");
            store.ExecuteNonQuery("UPDATE corestime_Maps SET ScenarioNameFont=NULL");
            store.ExecuteNonQuery("UPDATE corestime_Maps SET MapLabelFont=NULL");
        }

        /// <summary>
        /// Rebuilds corestime_Maps to add ShowTimestamp after ShowTimestepPrefix.
        /// </summary>
        [Update(0.115, "This update adds a [ShowTimestamp] column to the schema")]
        public static void Update_0_115(DataStore store)
        {
            // Skips a database that has no map table.
            if (!store.TableExists("corestime_Maps")) return;

            // Recreate the [corestime_Maps] table for the new structure
            store.ExecuteNonQuery("ALTER TABLE corestime_Maps RENAME TO TEMP_TABLE");
            // Same as the table from step 0.114 except for ShowTimestamp, which is placed among
            // the other Show columns.
            store.ExecuteNonQuery(@"CREATE TABLE corestime_Maps(
                    MapID      INTEGER PRIMARY KEY,
                    ProjectID  INTEGER,
                    Name       TEXT,
                    IsReadOnly INTEGER,
                    Timesteps  TEXT,
                    Iteration  INTEGER,
                    NumPanesX  INTEGER,
                    NumPanesY  INTEGER,
                    ShowScenarioName INTEGER,
                    ShowScenarioID INTEGER,
                    ShowIndicatorLabel INTEGER,
                    ShowTimestepLabel INTEGER,
                    ShowTimestepPrefix INTEGER,
                    ShowTimestamp INTEGER,
                    ScenarioNameFont TEXT,
                    MapLabelFont TEXT,
                    TimestepFont TEXT,
                    PanelSize INTEGER,
                    ViewExtent TEXT,
                    Criteria   TEXT,
                    LayoutName TEXT)");
            // Every old column, including TimestepFont and PanelSize, is copied by name; only
            // ShowTimestamp is left out.
            store.ExecuteNonQuery(@"INSERT INTO corestime_Maps( 
                    MapID      ,
                    ProjectID  ,
                    Name       ,
                    IsReadOnly ,
                    Timesteps  ,
                    Iteration  ,
                    NumPanesX  ,
                    NumPanesY  ,
                    ShowScenarioName ,
                    ShowScenarioID ,
                    ShowIndicatorLabel ,
                    ShowTimestepLabel ,
                    ShowTimestepPrefix ,
                    ScenarioNameFont ,
                    MapLabelFont ,
                    TimestepFont ,
                    PanelSize ,
                    ViewExtent ,
                    Criteria   ,
                    LayoutName 
                ) SELECT 
                    MapID      ,
                    ProjectID  ,
                    Name       ,
                    IsReadOnly ,
                    Timesteps  ,
                    Iteration  ,
                    NumPanesX  ,
                    NumPanesY  ,
                    ShowScenarioName ,
                    ShowScenarioID ,
                    ShowIndicatorLabel ,
                    ShowTimestepLabel ,
                    ShowTimestepPrefix ,
                    ScenarioNameFont ,
                    MapLabelFont ,
                    TimestepFont ,
                    PanelSize ,
                    ViewExtent ,
                    Criteria   ,
                    LayoutName               
                    FROM TEMP_TABLE");
            // The old map rows are removed and TEMP_TABLE is freed.
            store.ExecuteNonQuery("DROP TABLE TEMP_TABLE");
            // Gives the new Show column -1, the value step 0.109 gave the Show columns next to it.
            store.ExecuteNonQuery("UPDATE corestime_Maps SET ShowTimestamp=-1");
        }

        /// <summary>
        /// Overwrites PanelLineThickness with 2 on every chart, whatever it held, including the 1
        /// written by step 0.112.
        /// </summary>
        [Update(0.116, "This update sets the [PanelLineThickness] to the default for all charts")]
        public static void Update_0_116(DataStore store)
        {
            if (!store.TableExists("corestime_Charts")) return;
            
            store.ExecuteNonQuery("UPDATE corestime_Charts SET PanelLineThickness=2");
        }

        /// <summary>
        /// Appends NestLabels to corestime_Maps. Because the column goes at the end of the table, a
        /// plain ALTER TABLE ADD COLUMN is enough and no TEMP_TABLE copy is needed.
        /// </summary>
        [Update(0.117, "This update adds a [NestLabels] column to the corestime_Maps table")]
        public static void Update_0_117(DataStore store)
        {
            if (!store.TableExists("corestime_Maps")) return;

            // ADD COLUMN fails if NestLabels already exists, so this step expects a table that has
            // not yet been through it.
            store.ExecuteNonQuery("ALTER TABLE corestime_Maps ADD COLUMN NestLabels INTEGER");
            // Existing maps get -1. The column has no DEFAULT, so rows inserted later are NULL
            // here unless given a value.
            store.ExecuteNonQuery("UPDATE corestime_Maps SET NestLabels=-1");
        }

        /// <summary>
        /// Adds IsPublish to both the map and chart tables, each under its own check, so a database
        /// holding only one of them still gets that one updated.
        /// </summary>
        [Update(0.118, "This update adds [IsPublish] column to the corestime_Maps and corestime_Charts tables")]
        public static void Update_0_118(DataStore store)
        {
            if (store.TableExists("corestime_Maps"))
            {
                store.ExecuteNonQuery("ALTER TABLE corestime_Maps ADD COLUMN IsPublish INTEGER");
                // Existing maps start at 0, unlike the -1 used for the Show columns.
                store.ExecuteNonQuery("UPDATE corestime_Maps SET IsPublish=0");
            }

            if (store.TableExists("corestime_Charts"))
            {
                // Charts get the same appended column and, on the next line, the same starting 0.
                store.ExecuteNonQuery("ALTER TABLE corestime_Charts ADD COLUMN IsPublish INTEGER");
                store.ExecuteNonQuery("UPDATE corestime_Charts SET IsPublish=0");
            }
        }

        /// <summary>
        /// Moves this package's tables under core_ names. It has no table check of its own, and
        /// order matters: the named renames run before the prefix rename, and the column work runs
        /// on the new names.
        /// </summary>
        [Update(3.0, "This update adjusts the system tables for v2 to v3")]
        public static void Update_3_000(DataStore store)
        {            
            // Runs before RenameTablesWithPrefix, so that step no longer finds this table under
            // the corestime_ prefix.
            DropTable(store, "corestime_External");                        

            // Each named rename picks a target that a plain prefix swap would not give:
            // corestime_Charts becomes core_Chart, where swapping only the prefix would yield
            // core_Charts. These renames run before the prefix rename so their source names still
            // carry corestime_.
            RenameTable(store, "corestime_Charts", "core_Chart");
            RenameTable(store, "corestime_Maps", "core_Map");
            // The options, multiprocessing and sequence tables also take a new stem, not just a
            // new prefix, so corestime_Options becomes core_SpatialOption.
            RenameTable(store, "corestime_Options", "core_SpatialOption");            
            RenameTable(store, "corestime_Multiprocessing", "core_SpatialMultiprocessing");
            RenameTable(store, "corestime_Sequence", "core_VisualizationSequence");
            // Whatever still starts with corestime_, such as corestime_MapFacet from step 0.113
            // and corestime_DistributionType, goes to this prefix rename last, after the named
            // renames have taken their tables out of its way.
            RenameTablesWithPrefix(store, "corestime_", "core_");

            // Uses the core_Map name from the rename above, so it has to follow it;
            // CapitalizeCriteriaColumns after it likewise looks for core_Chart and core_Map.
            RenameColumn(store, "core_Map", "MapLabelFont", "IndicatorLabelFont");
            
            // Capitalize the criteria columns

            CapitalizeCriteriaColumns(store);
        }

        /// <summary>
        /// Uppercases the stored criteria text on chart and map rows, checking each table on its
        /// own so one can be updated without the other. SQLite's upper() returns NULL for NULL, so
        /// rows without criteria stay NULL, while 'scenario=1' becomes 'SCENARIO=1'. Without the
        /// ICU extension, upper() folds ASCII letters only, so a letter such as 'é' is left as it
        /// is.
        /// </summary>
        private static void CapitalizeCriteriaColumns(DataStore dataStore)
        {
            if (dataStore.TableExists("core_Chart"))
            {
                // Chart rows carry two criteria columns, and each gets its own UPDATE over every
                // row, with no WHERE clause.
                string chartCriteria = "UPDATE core_Chart SET Criteria = upper(Criteria)";
                dataStore.ExecuteNonQuery(chartCriteria);

                // The same string variable is reused for the second statement; CriteriaXVariable
                // exists on charts from step 0.105 onward.
                chartCriteria = "UPDATE core_Chart SET CriteriaXVariable = upper(CriteriaXVariable)";
                dataStore.ExecuteNonQuery(chartCriteria);
            }

            if (dataStore.TableExists("core_Map"))
            {
                // Maps have only the Criteria column to uppercase.
                string mapCriteria = "UPDATE core_Map SET Criteria = upper(Criteria)";
                dataStore.ExecuteNonQuery(mapCriteria);
            }
        }
    }
}
