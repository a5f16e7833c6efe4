/*
 * Defines the fixed names and numbers the core shares: table, datasheet and column names,
 * command-line and console argument keys, environment variable names, file and folder names with
 * their extensions and templates, job message prefixes, and chart and display defaults. Nearly
 * every member is a const string, int, char or double. The exceptions are the column-name lists
 * and the date-format list, which are static arrays, and the external-reference names, which are
 * static readonly strings. Many values name things kept outside the program, such as stored
 * tables, columns and files, so changing one here does not rename what already exists. Several
 * texts repeat under different constant names, so editing one constant leaves the others holding
 * the old text.
 */
using System.Drawing;
using System.IO;

namespace PelbeRex.Core
{
    /// <summary>
    /// The class is static and internal, so it cannot be instantiated and is reached as
    /// CoreConstants.NAME from within its assembly. Each const member is copied into the code that
    /// uses it at compile time, so a changed value only reaches callers once they are rebuilt.
    /// </summary>
    internal static class CoreConstants
    {
        /// <summary>
        /// Iteration and timestep use different null markers, 0 for an iteration and -1 for a
        /// timestep. A check for a missing value must therefore use the constant for its own column
        /// rather than one shared number.
        /// </summary>
        public const int NULL_ITERATION_VALUE = 0;
        public const int NULL_TIMESTEP_VALUE = -1;
        /// <summary>
        /// The text form of a null timestep is the word NULL, not the digits of
        /// NULL_TIMESTEP_VALUE. Parsing it as an integer fails, so it has to be compared as a
        /// string before any numeric parse.
        /// </summary>
        public const string NULL_TIMESTEP_VALUE_STRING = "NULL";
        public const int MAX_VIZ_NAME_LENGTH = 256;

        /// <summary>
        /// Four places, the same count as SYSTEM_DOUBLE_FORMAT "F4" below. With F4, 1234.56789 is
        /// written as 1234.5679, so chart values and general double text round at the same digit as
        /// long as both stay at four.
        /// </summary>
        public const int CHART_VALUE_PRECISION = 4;
        public const int CHART_INCLUDE_DATA_NULL_ID = -9999;
        public const int CHART_MAX_DECIMAL_PLACES = 8;
        /// <summary>
        /// Both default decimal counts, 2 for the y axis and 0 for the x axis, lie within the 0 to
        /// 8 range bounded by CHART_MAX_DECIMAL_PLACES. A new default above 8 would fall outside
        /// that bound.
        /// </summary>
        public const int CHART_DEFAULT_YAXIS_DECIMAL_PLACES = 2;
        public const int CHART_DEFAULT_XAXIS_DECIMAL_PLACES = 0;
        public const int CHART_DEFAULT_LINE_THICKNESS = 2;
        public const int FILEVIZ_DEFAULT_SIZE_PERCENT = 100;
        /// <summary>
        /// Shown in place of an empty item name. The parentheses keep it distinct from an item
        /// whose real name is the plain word Blank.
        /// </summary>
        public const string CHART_BLANK_ITEM_DISPLAY_NAME = "(Blank)";

        public const string CHART_CRITERIA_CHOICES_COLLECTION_TAG_NAME = "PelbeRexChartCriteriaChoicesCollection";
        /// <summary>
        /// The X variant differs from the main chart tag only by its trailing X. This matches how
        /// core_Chart keeps Criteria and CriteriaXVariable in separate columns.
        /// </summary>
        public const string CHART_CRITERIA_CHOICES_COLLECTION_X_TAG_NAME = "PelbeRexChartCriteriaChoicesCollectionX";
        public const string FILEVIZ_CRITERIA_CHOICES_COLLECTION_TAG_NAME = "PelbeRexFileVizCriteriaChoicesCollection";

        /// <summary>
        /// Console argument keys overlap with the command-line keys further down: "name" and "trx"
        /// appear in both sets under different constant names. Renaming a key in one set does not
        /// rename it in the other.
        /// </summary>
        public const string CONSOLE_ARG_NAME = "name";
        public const string CONSOLE_ARG_TRX = "trx";
        public const string CONSOLE_ARG_CHART_ID = "cid";
        public const string CONSOLE_ARG_MAP_ID = "mid";
        public const string CONSOLE_ARG_IMAGE_ID = "iid";
        public const string CONSOLE_ARG_TYPE = "type";
        public const string CONSOLE_ARG_VARIABLE_NAME = "var";
        public const string CONSOLE_ARG_COLUMN_NAME = "col";
        public const string CONSOLE_ARG_IDS_NAME = "ids";
        public const string CONSOLE_ARG_TIMESTEPS_NAME = "timesteps";
        public const string CONSOLE_ARG_ITERATION_TYPE_NAME = "iter-type";
        public const string CONSOLE_ARG_ITERATION_NAME = "iter";

        /// <summary>
        /// Column headers for tabular console output. Panel, scenario, transformer, iteration and
        /// series type label a row, and XValue and YValue hold its point.
        /// CONSOLE_ITERATION_COLUMN_NAME has the same text as ITERATION_COLUMN_NAME.
        /// </summary>
        public const string CONSOLE_PANEL_ID_COLUMN_NAME = "Panel";
        public const string CONSOLE_SCENARIO_ID_COLUMN_NAME = "Scenario";
        public const string CONSOLE_TRANSFORMER_ID_COLUMN_NAME = "Transformer";
        public const string CONSOLE_ITERATION_COLUMN_NAME = "Iteration";
        public const string CONSOLE_SERIES_COLUMN_NAME = "SeriesType";
        public const string CONSOLE_X_VALUE_COLUMN_NAME = "XValue";
        public const string CONSOLE_Y_VALUE_COLUMN_NAME = "YValue";

        /// <summary>
        /// The three values the SeriesType column can carry. They are case-sensitive text, so
        /// "ymax" does not equal CONSOLE_SERIES_TYPE_YMAX under an ordinal comparison.
        /// </summary>
        public const string CONSOLE_SERIES_TYPE_YMAX = "YMax";
        public const string CONSOLE_SERIES_TYPE_Y = "Y";
        public const string CONSOLE_SERIES_TYPE_YMIN = "YMin";

        public const string CONSOLE_RASTER_FILE_TYPE = "Raster";
        public const string CONSOLE_IMAGE_FILE_TYPE = "Image";
        public const string CONSOLE_OTHER_FILE_TYPE = "Other";

        /// <summary>
        /// Grid sizing defaults: a column starts at 100 wide with a floor of 5, and the default row
        /// limit is 200.
        /// </summary>
        public const int DEFAULT_DATASHEET_COLUMN_WIDTH = 100;
        public const int DEFAULT_DATASHEET_MINIMUM_COLUMN_WIDTH = 5;
        public const int DEFAULT_DATASHEET_FILL_WEIGHT = 100;
        public const int DEFAULT_DATASHEET_ROW_LIMIT = 200;
        public const int DEFAULT_SPATIAL_MP_THREADS = 2;

        /// <summary>
        /// The clipboard holds data under a format name, and both a copy and a paste must use the
        /// same text to meet. All three names begin with "PelbeRex_" and differ after it. The data
        /// sheet entry is a prefix, so any text joined onto it forms a longer name.
        /// </summary>
        public const string CLIPBOARD_FORMAT_DATA_SHEET_PREFIX = "PelbeRex_DataSheetClipboardFormat";
        public const string LIBRARY_EXPLORER_PROJECT_CLIPBOARD_FORMAT = "PelbeRex_LibraryExplorerProjectClipboardFormat";
        public const string LIBRARY_EXPLORER_SCENARIO_CLIPBOARD_FORMAT = "PelbeRex_LibraryExplorerScenarioClipboardFormat";

        /// <summary>
        /// Generic column names. The per-table constants further down repeat several of these
        /// texts: LIBRARY_TABLE_NAME_COLUMN_NAME, PROJECT_TABLE_NAME_COLUMN_NAME and
        /// PACKAGE_TABLE_NAME_COLUMN_NAME all hold "Name". Changing NAME_COLUMN_NAME alone leaves
        /// those table constants unchanged.
        /// </summary>
        public const string NAME_COLUMN_NAME = "Name";
        public const string DISPLAY_NAME_COLUMN_NAME = "DisplayName";
        public const string DESCRIPTION_COLUMN_NAME = "Description";
        public const string VERSION_COLUMN_NAME = "Version";
        public const string SCHEMA_VERSION_COLUMN_NAME = "SchemaVersion";
        public const string OWNER_COLUMN_NAME = "Owner";
        public const string FOLDER_TABLE_FOLDERID_COLUMN_NAME = "FolderId";
        public const string PROJECT_ID_COLUMN_NAME = "ProjectId";
        public const string SCENARIO_ID_COLUMN_NAME = "ScenarioId";
        public const string TRANSFORMER_ID_COLUMN_NAME = "TransformerId";
        /// <summary>
        /// "Iteration" is also held by CONSOLE_ITERATION_COLUMN_NAME,
        /// CHART_DATASHEET_ITERATION_COLUMN_NAME, FILEVIZ_DATASHEET_ITERATION_COLUMN_NAME and
        /// ITERATION_DISPLAY_NAME. A search for the text finds every use; a search for one constant
        /// name does not.
        /// </summary>
        public const string ITERATION_COLUMN_NAME = "Iteration";
        public const string TIMESTEP_COLUMN_NAME = "Timestep";
        /// <summary>
        /// The distribution column texts all begin with "Distribution".
        /// DISTRIBUTION_SD_COLUMN_NAME, DISTRIBUTION_MIN_COLUMN_NAME and
        /// DISTRIBUTION_MAX_COLUMN_NAME have the same text as the matching
        /// EXTERNAL_VARIABLE_VALUE_DIST_* columns.
        /// </summary>
        public const string MEAN_COLUMN_NAME = "DistributionMean";
        public const string DISTRIBUTION_TYPE_COLUMN_NAME = "DistributionType";
        public const string DISTRIBUTION_SD_COLUMN_NAME = "DistributionSD";
        public const string DISTRIBUTION_MIN_COLUMN_NAME = "DistributionMin";
        public const string DISTRIBUTION_MAX_COLUMN_NAME = "DistributionMax";
        /// <summary>
        /// Internal sort columns start with "PelbeRex_", so their names differ from names such as
        /// "Name" or "Iteration".
        /// </summary>
        public const string SORT_ON_DEMAND_COLUMN_NAME = "PelbeRex_Sort";
        /// <summary>
        /// A StartsWith test on COMBO_SORT_COLUMN_PREFIX does not match SORT_ON_DEMAND_COLUMN_NAME,
        /// because "PelbeRex_Sort" does not begin with "PelbeRex_ComboSort". A test on just
        /// "PelbeRex_" catches both. It also catches BOOLEAN_VALIDATION_TABLE_NAME and the
        /// SETTING_* names near the end.
        /// </summary>
        public const string COMBO_SORT_COLUMN_PREFIX = "PelbeRex_ComboSort";
        public const string SUM_OF_AMOUNT_COLUMN_NAME = "SumOfAmount";
        public const string XAXISVALUE_COLUMN_NAME = "XAxisValue";
        public const string XAXISVALUE_AS_DATE_COLUMN_NAME = "XAxisValueAsDate";
        public const string TRANSFORMER_COLUMN_NAME = "Transformer";
        public const string IS_READ_ONLY_COLUMN_NAME = "IsReadOnly";
        public const string IS_ACTIVE_COLUMN_NAME = "IsActive";
        public const string IS_PUBLISH_COLUMN_NAME = "IsPublish";
        public const string DATE_LAST_MODIFIED_COLUMN_NAME = "DateLastModified";
        public const string GUID_COLUMN_NAME = "Guid";
        public const string LOOKUP_COLUMN_NAME = "Lookup";
        /// <summary>
        /// Names for a yes/no lookup table. Its Value column holds what is stored and its Display
        /// column the text shown, "Yes" or "No". PELBEREX_YES and PELBEREX_NO hold the same two
        /// words under other names.
        /// </summary>
        public const string BOOLEAN_VALIDATION_TABLE_NAME = "PelbeRex_Boolean";
        public const string BOOLEAN_VALIDATION_TABLE_VALUE_MEMBER = "Value";
        public const string BOOLEAN_VALIDATION_TABLE_DISPLAY_MEMBER = "Display";
        public const string BOOLEAN_VALIDATION_TABLE_TRUE = "Yes";
        public const string BOOLEAN_VALIDATION_TABLE_FALSE = "No";

        /// <summary>
        /// The core_PelbeRex table has a single listed column, Version, so
        /// PELBEREX_TABLE_COLUMN_NAMES holds one entry.
        /// </summary>
        public const string PELBEREX_TABLE_NAME = "core_PelbeRex";
        public const string PELBEREX_TABLE_VERSION_COLUMN_NAME = "Version";
        /// <summary>
        /// These lists are static fields, built when the class is first used and in the order they
        /// appear in the file. They read only const fields, which need no such build step, so where
        /// a list sits in the file does not matter. A list that read a static readonly field
        /// declared below it, such as EXT_REF_ELEMENT_NAME, would see null.
        /// </summary>
        public static string[] PELBEREX_TABLE_COLUMN_NAMES = new string[]  {PELBEREX_TABLE_VERSION_COLUMN_NAME};

        /// <summary>
        /// The three sequence tables all use Id and Value as their column names, so one pair of
        /// constants serves all of them.
        /// </summary>
        public const string SEQUENCE_TABLE_NAME = "core_Sequence";
        public const string SEQUENCE_SCENARIO_TABLE_NAME = "core_ScenarioSequence";
        public const string SEQUENCE_VISUALIZATION_TABLE_NAME = "core_VisualizationSequence";
        public const string SEQUENCE_TABLE_ID_COLUMN_NAME = "Id";
        public const string SEQUENCE_TABLE_VALUE_COLUMN_NAME = "Value";

        public const string PACKAGE_TABLE_NAME = "core_Package";
        public const string PACKAGE_TABLE_NAME_COLUMN_NAME = "Name";
        public const string PACKAGE_TABLE_DISPLAY_NAME_COLUMN_NAME = "DisplayName";
        public const string PACKAGE_TABLE_DESCRIPTION_COLUMN_NAME = "Description";
        public const string PACKAGE_TABLE_VERSION_COLUMN_NAME = "Version";
        public const string PACKAGE_TABLE_SCHEMA_VERSION_COLUMN_NAME = "SchemaVersion";
        /// <summary>
        /// Five names with no id column; each name text equals the generic constant at the top,
        /// such as VERSION_COLUMN_NAME and SCHEMA_VERSION_COLUMN_NAME.
        /// </summary>
        public static string[] PACKAGE_TABLE_COLUMN_NAMES = new string[] {PACKAGE_TABLE_NAME_COLUMN_NAME, PACKAGE_TABLE_DISPLAY_NAME_COLUMN_NAME, PACKAGE_TABLE_DESCRIPTION_COLUMN_NAME, PACKAGE_TABLE_VERSION_COLUMN_NAME, PACKAGE_TABLE_SCHEMA_VERSION_COLUMN_NAME};

        public const string LIBRARY_TABLE_NAME = "core_Library";
        public const string LIBRARY_TABLE_NAME_COLUMN_NAME = "Name";
        public const string LIBRARY_TABLE_OWNER_COLUMN_NAME = "Owner";
        public const string LIBRARY_TABLE_DESCRIPTION_COLUMN_NAME = "Description";
        public const string LIBRARY_TABLE_IS_READONLY_COLUMN_NAME = "IsReadOnly";
        public const string LIBRARY_TABLE_DATELASTMODIFIED_COLUMN_NAME = "DateLastModified";
        public const string LIBRARY_GUID_COLUMN_NAME = "Guid";
        /// <summary>
        /// Six names, and like the package list it has no id column. The folder, project and
        /// scenario lists below each begin with their own id column.
        /// </summary>
        public static string[] LIBRARY_TABLE_COLUMN_NAMES = new string[] {LIBRARY_TABLE_NAME_COLUMN_NAME, LIBRARY_TABLE_OWNER_COLUMN_NAME, LIBRARY_TABLE_DESCRIPTION_COLUMN_NAME, LIBRARY_TABLE_IS_READONLY_COLUMN_NAME, LIBRARY_TABLE_DATELASTMODIFIED_COLUMN_NAME, LIBRARY_GUID_COLUMN_NAME};

        public const string FOLDER_TABLE_NAME = "core_Folder";
        public const string FOLDER_TABLE_NAME_COLUMN_NAME = "Name";
        public const string FOLDER_TABLE_OWNER_COLUMN_NAME = "Owner";
        public const string FOLDER_TABLE_DESCRIPTION_COLUMN_NAME = "Description";
        public const string FOLDER_TABLE_IS_READONLY_COLUMN_NAME = "IsReadOnly";
        public const string FOLDER_TABLE_DATELASTMODIFIED_COLUMN_NAME = "DateLastModified";
        /// <summary>
        /// The list begins with FOLDER_TABLE_FOLDERID_COLUMN_NAME, which is declared among the
        /// generic columns at the top rather than with the other folder constants.
        /// </summary>
        public static string[] FOLDER_TABLE_COLUMN_NAMES = new string[] {FOLDER_TABLE_FOLDERID_COLUMN_NAME, FOLDER_TABLE_NAME_COLUMN_NAME, FOLDER_TABLE_OWNER_COLUMN_NAME, FOLDER_TABLE_DESCRIPTION_COLUMN_NAME, FOLDER_TABLE_IS_READONLY_COLUMN_NAME, FOLDER_TABLE_DATELASTMODIFIED_COLUMN_NAME};

        public const string PROJECT_TABLE_NAME = "core_Project";
        public const string PROJECT_TABLE_NAME_COLUMN_NAME = "Name";
        public const string PROJECT_TABLE_OWNER_COLUMN_NAME = "Owner";
        public const string PROJECT_TABLE_DESCRIPTION_COLUMN_NAME = "Description";
        public const string PROJECT_TABLE_IS_READONLY_COLUMN_NAME = "IsReadOnly";
        public const string PROJECT_TABLE_IS_ACTIVE_COLUMN_NAME = "IsActive";
        public const string PROJECT_TABLE_DATELASTMODIFIED_COLUMN_NAME = "DateLastModified";
        /// <summary>
        /// Seven names, led by the project id column and otherwise following the folder list with
        /// IsActive added.
        /// </summary>
        public static string[] PROJECT_TABLE_COLUMN_NAMES = new string[] { PROJECT_ID_COLUMN_NAME, PROJECT_TABLE_NAME_COLUMN_NAME, PROJECT_TABLE_OWNER_COLUMN_NAME, PROJECT_TABLE_DESCRIPTION_COLUMN_NAME, PROJECT_TABLE_IS_READONLY_COLUMN_NAME, PROJECT_TABLE_IS_ACTIVE_COLUMN_NAME, PROJECT_TABLE_DATELASTMODIFIED_COLUMN_NAME};

        public const string SCENARIO_TABLE_NAME = "core_Scenario";
        public const string SCENARIO_TABLE_NAME_COLUMN_NAME = "Name";
        public const string SCENARIO_TABLE_OWNER_COLUMN_NAME = "Owner";
        public const string SCENARIO_TABLE_DESCRIPTION_COLUMN_NAME = "Description";
        public const string SCENARIO_TABLE_RUN_STATUS_COLUMN_NAME = "RunStatus";
        public const string SCENARIO_TABLE_RUN_LOG_COLUMN_NAME = "RunLog";
        public const string SCENARIO_TABLE_MERGE_DEPS_COLUMN_NAME = "MergeDependencies";
        public const string SCENARIO_TABLE_IGNORE_DEPENDENCIES_COLUMN_NAME = "IgnoreDependencies";
        public const string SCENARIO_TABLE_IS_READONLY_COLUMN_NAME = "IsReadOnly";
        public const string SCENARIO_TABLE_IS_ACTIVE_COLUMN_NAME = "IsActive";
        public const string SCENARIO_TABLE_DATELASTMODIFIED_COLUMN_NAME = "DateLastModified";
        /// <summary>
        /// Twelve names. The second is PROJECT_ID_COLUMN_NAME, so each scenario row names its
        /// project as well as its own id.
        /// </summary>
        public static string[] SCENARIO_TABLE_COLUMN_NAMES = new string[] { SCENARIO_ID_COLUMN_NAME, PROJECT_ID_COLUMN_NAME, SCENARIO_TABLE_NAME_COLUMN_NAME, SCENARIO_TABLE_OWNER_COLUMN_NAME, SCENARIO_TABLE_DESCRIPTION_COLUMN_NAME, SCENARIO_TABLE_RUN_STATUS_COLUMN_NAME, SCENARIO_TABLE_RUN_LOG_COLUMN_NAME, SCENARIO_TABLE_MERGE_DEPS_COLUMN_NAME, SCENARIO_TABLE_IGNORE_DEPENDENCIES_COLUMN_NAME, SCENARIO_TABLE_IS_READONLY_COLUMN_NAME, SCENARIO_TABLE_IS_ACTIVE_COLUMN_NAME, SCENARIO_TABLE_DATELASTMODIFIED_COLUMN_NAME};

        public const string SCENARIO_DEPENDENCY_TABLE_NAME = "core_ScenarioDependency";
        public const string SCENARIO_DEPENDENCY_TABLE_DEPENDENCY_COLUMN_NAME = "DependencyId";
        public const string SCENARIO_DEPENDENCY_TABLE_PRIORITY_COLUMN_NAME = "Priority";
        /// <summary>
        /// One DependencyId column per row, so a scenario with three dependencies needs three rows,
        /// each with its own Priority.
        /// </summary>
        public static string[] SCENARIO_DEPENDENCY_TABLE_COLUMN_NAMES = new string[] {SCENARIO_ID_COLUMN_NAME, SCENARIO_DEPENDENCY_TABLE_DEPENDENCY_COLUMN_NAME, SCENARIO_DEPENDENCY_TABLE_PRIORITY_COLUMN_NAME};

        public const string SCENARIO_RESULT_TABLE_NAME = "core_ScenarioResult";
        public const string SCENARIO_RESULT_TABLE_RESULT_COLUMN_NAME = "ResultId";
        /// <summary>
        /// Two columns pair a scenario with one result id, so a scenario with several results takes
        /// one row for each.
        /// </summary>
        public static string[] SCENARIO_RESULT_TABLE_COLUMN_NAMES = new string[] {SCENARIO_ID_COLUMN_NAME, SCENARIO_RESULT_TABLE_RESULT_COLUMN_NAME};

        public const string STRUCTURE_TABLE_NAME = "core_Structure";
        public const string STRUCTURE_PARENT_OBJECT_ID_COLUMN_NAME = "ParentObjectId";
        public const string STRUCTURE_CHILD_OBJECT_ID_COLUMN_NAME = "ChildObjectId";
        public const string STRUCTURE_CHILD_OBJECT_TYPE_COLUMN_NAME = "ChildObjectType";
        /// <summary>
        /// Each row records one parent and child link. ChildObjectType is stored beside the child
        /// id because the id alone does not say what kind of object it is.
        /// </summary>
        public static string[] STRUCTURE_TABLE_COLUMN_NAMES = new string[] {STRUCTURE_PARENT_OBJECT_ID_COLUMN_NAME, STRUCTURE_CHILD_OBJECT_ID_COLUMN_NAME, STRUCTURE_CHILD_OBJECT_TYPE_COLUMN_NAME};

        public const string UPDATE_LOG_TABLE_NAME = "core_UpdateLog";
        public const string UPDATE_LOG_PACKAGE_NAME_COLUMN_NAME = "PackageName";
        public const string UPDATE_LOG_PACKAGE_VERSION_COLUMN_NAME = "PackageVersion";
        public const string UPDATE_LOG_SCHEMA_VERSION_COLUMN_NAME = "SchemaVersion";
        public const string UPDATE_LOG_COMMENT_COLUMN_NAME = "Comment";
        /// <summary>
        /// The SchemaVersion text here is also held by SCHEMA_VERSION_COLUMN_NAME,
        /// PACKAGE_TABLE_SCHEMA_VERSION_COLUMN_NAME and LEGACY_SCHEMA_VERSION_COLUMN_NAME.
        /// </summary>
        public static string[] UPDATE_LOG_TABLE_COLUMN_NAMES = new string[] {UPDATE_LOG_PACKAGE_NAME_COLUMN_NAME, UPDATE_LOG_PACKAGE_VERSION_COLUMN_NAME, UPDATE_LOG_SCHEMA_VERSION_COLUMN_NAME, UPDATE_LOG_COMMENT_COLUMN_NAME };

        /// <summary>
        /// Datasheet and table names take the form of a leading word, an underscore and a name. For
        /// example, "core" + "_" + "Terminology" gives "core_Terminology". The leading word equals
        /// CORE_PACKAGE_NAME and the joint equals NAMESPACE_SEPARATOR_STRING.
        /// </summary>
        public const string DATASHEET_TERMINOLOGY_NAME = "core_Terminology";
        public const string DATASHEET_TERMINOLOGY_TIMESTEP_LABEL_COLUMN_NAME = "TimestepLabel";

        public const string DATASHEET_MULTIPROCESSING_NAME = "core_Multiprocessing";
        public const string DATASHEET_MULTIPROCESSING_ENABLE_MP_COLUMN_NAME = "EnableMultiprocessing";
        public const string DATASHEET_MULTIPROCESSING_MAX_JOBS_COLUMN_NAME  = "MaximumJobs";
        public const string DATASHEET_MULTIPROCESSING_ENABLE_MULTI_SCENARIO_COLUMN_NAME  = "EnableMultiScenario";
        public const string DATASHEET_MULTIPROCESSING_ENABLE_EXTERNAL_COPY_COLUMN_NAME  = "EnableCopyExternalFiles";

        public const string DATASHEET_SPATIAL_MULTIPROCESSING_OPTION_NAME = "core_SpatialMultiprocessingOption";
        public const string DATASHEET_SPATIAL_MULTIPROCESSING_OPTION_MAX_THREADS_NAME = "MaxThreadsForMerge";

        /// <summary>
        /// Some sheet names are prefixes of others. "core_SpatialMultiprocessing" is a prefix of
        /// "core_SpatialMultiprocessingOption", "core_Scenario" of "core_ScenarioResult", and
        /// "core_Chart" of "core_ChartPublishFilter" and "core_ChartTransformer". Sheets must
        /// therefore be matched by the whole name.
        /// </summary>
        public const string DATASHEET_SPATIAL_MULTIPROCESSING_DATASHEET_NAME = "core_SpatialMultiprocessing";
        public const string DATASHEET_SPATIAL_MULTIPROCESSING_DATASHEET_MASK_COLUMN_NAME  = "MaskFileName";

        public const string DATASHEET_PROCGROUP_OPTION_NAME = "core_ProcessorGroupOption";
        public const string DATASHEET_PROCGROUP_OPTION_CONFIGURE_GROUPS_COLUMN_NAME = "ConfigureProcessorGroups";
        public const string DATASHEET_PROCGROUP_OPTION_EXPLICIT_AFFINITY_COLUMN_NAME = "ExplicitProcessorAffinity";

        public const string DATASHEET_PROCGROUP_VALUE_NAME = "core_ProcessorGroupValue";
        public const string DATASHEET_PROCGROUP_VALUE_GROUP_COLUMN_NAME = "ProcessorGroup";
        public const string DATASHEET_PROCGROUP_VALUE_AVAILABLE_COLUMN_NAME = "ProcessorsAvailable";
        public const string DATASHEET_PROCGROUP_VALUE_ENABLED_COLUMN_NAME = "ProcessorsEnabled";

        public const string DATASHEET_SYSFOLDER_NAME = "core_SysFolder";
        /// <summary>
        /// The legacy input and output column names sit beside the current DataFolderName.
        /// LEGACY_INPUT_FOLDER_EXTENSION and LEGACY_OUTPUT_FOLDER_EXTENSION further down carry the
        /// matching ".input" and ".output" suffixes.
        /// </summary>
        public const string DATASHEET_SYSFOLDER_DATA_FOLDER_NAME_COLUMN_NAME  = "DataFolderName";
        public const string DATASHEET_SYSFOLDER_LEGACY_INPUT_FOLDER_NAME_COLUMN_NAME  = "InputFolderName";
        public const string DATASHEET_SYSFOLDER_LEGACY_OUTPUT_FOLDER_NAME_COLUMN_NAME  = "OutputFolderName";
        public const string DATASHEET_SYSFOLDER_TEMP_FOLDER_NAME_COLUMN_NAME  = "TempFolderName";
        public const string DATASHEET_SYSFOLDER_BACKUP_FOLDER_NAME_COLUMN_NAME  = "BackupFolderName";
        public const string DATASHEET_SYSFOLDER_PUBLISH_FOLDER_NAME_COLUMN_NAME  = "PublishFolderName";
        public const string DATASHEET_SYSFOLDER_EXTDATA_FOLDER_NAME_COLUMN_NAME  = "ExternalDataFolderName";

        public const string DATASHEET_BACKUP_NAME = "core_Backup";
        /// <summary>
        /// Backup and publish each have an "IncludeData" column. The two texts are equal but belong
        /// to different sheets, so the sheet name is needed to tell them apart.
        /// </summary>
        public const string DATASHEET_BACKUP_INCLUDE_DATA_COLUMN_NAME  = "IncludeData";
        public const string DATASHEET_BACKUP_BEFORE_UPDATE_COLUMN_NAME  = "BeforeUpdate";

        public const string DATASHEET_PUBLISH_NAME = "core_Publish";
        public const string DATASHEET_PUBLISH_INCLUDE_DATA_COLUMN_NAME  = "IncludeData";

        public const string DATASHEET_OPTIONS_NAME = "core_Option";
        /// <summary>
        /// Column names are PascalCase while command-line keys are lowercase. For example, this
        /// sheet uses UseConda, and the command-line key CMDLINE_ARG_USECONDA is "useconda".
        /// </summary>
        public const string DATASHEET_OPTIONS_AUTO_DELETE_TEMP_FILES_COLUMN_NAME = "AutoDeleteTempFiles";
        public const string DATASHEET_OPTIONS_APPEND_DATE_TIME_COLUMN_NAME = "AppendDateTime";
        public const string DATASHEET_OPTIONS_USE_CONDA_COLUMN_NAME = "UseConda";
        public const string DATASHEET_OPTIONS_SCENARIO_ROW_LIMIT_COLUMN_NAME = "ScenarioRowLimit";
        public const string DATASHEET_OPTIONS_RESULT_SCENARIO_EXCLUDE_XF_COLUMN_NAME = "ResultScenarioExcludeExternalFiles";
        public const string DATASHEET_OPTIONS_USE_DOCKER_COLUMN_NAME = "UseDocker";
        public const string DATASHEET_OPTIONS_DOCKER_FILE_NAME_COLUMN_NAME = "DockerFileName";

        public const string DATASHEET_VERBOSE_LOGGING_NAME = "core_VerboseLogging";
        public const string DATASHEET_VERBOSE_LOGGING_ENABLE_COLUMN_NAME  = "EnableVerboseLogging";
        public const string DATASHEET_VERBOSE_LOGGING_INCLUDE_RUN_STATS_COLUMN_NAME  = "IncludeRunPerformanceStatistics";

        public const string DATASHEET_SETTING_NAME = "core_Setting";
        /// <summary>
        /// The setting sheet is a key and value store, with "Key" naming the setting and "Value"
        /// holding it.
        /// </summary>
        public const string DATASHEET_SETTING_KEY_COLUMN_NAME = "Key";
        public const string DATASHEET_SETTING_VALUE_COLUMN_NAME = "Value";

        public const string DATASHEET_RCONFIG_NAME = "core_RConfig";
        /// <summary>
        /// The R, Python and Julia sheets share the column texts ExePath and RunInWindow. They
        /// differ only in the editor path column and the flag that turns that editor on.
        /// </summary>
        public const string DATASHEET_RCONFIG_R_EXEPATH_COLUMN_NAME  = "ExePath";
        public const string DATASHEET_RCONFIG_R_RUNINWINDOW_COLUMN_NAME  = "RunInWindow";
        public const string DATASHEET_RCONFIG_R_IDE_PATH_COLUMN_NAME  = "ExePathRStudio";
        public const string DATASHEET_RCONFIG_USE_RSTUDIO_COLUMN_NAME  = "UseRStudio";

        public const string DATASHEET_PYCONFIG_NAME = "core_PyConfig";
        public const string DATASHEET_PYCONFIG_PYTHON_EXEPATH_COLUMN_NAME  = "ExePath";
        public const string DATASHEET_PYCONFIG_PYTHON_RUNINWINDOW_COLUMN_NAME  = "RunInWindow";
        public const string DATASHEET_PYCONFIG_PYTHON_IDE_PATH_COLUMN_NAME  = "ExePathSpyder";
        public const string DATASHEET_PYCONFIG_USE_SPYDER_COLUMN_NAME  = "UseSpyder";

        public const string DATASHEET_JLCONFIG_NAME = "core_JlConfig";
        public const string DATASHEET_JLCONFIG_JULIA_EXEPATH_COLUMN_NAME  = "ExePath";
        public const string DATASHEET_JLCONFIG_JULIA_RUNINWINDOW_COLUMN_NAME  = "RunInWindow";
        public const string DATASHEET_JLCONFIG_JULIA_IDE_PATH_COLUMN_NAME  = "ExePathVSCode";
        public const string DATASHEET_JLCONFIG_USE_VSCODE_COLUMN_NAME  = "UseVSCode";

        // Custom columns for inclusion in DATASHEET_TRANSFORMER_NAME are defined in the base package through the
        // 'datafeeds' element in the Package Manifest (package.xml).
        public const string DATASHEET_TRANSFORMER_NAME = "core_Transformer";
        public const string DATASHEET_TRANSFORMER_PACKAGE_NAME_COLUMN_NAME  = "PackageName";
        /// <summary>
        /// The constant is named for a description, but its text is "PackageDisplayName"; the text
        /// is what any table actually holds.
        /// </summary>
        public const string DATASHEET_TRANSFORMER_PACKAGE_DESCRIPTION_COLUMN_NAME  = "PackageDisplayName";

        public const string DATASHEET_STAGENAME_NAME = "core_StageName";
        /// <summary>
        /// StageNameId appears in core_StageName, core_StageValue and core_Pipeline, and RunOrder
        /// in both core_StageValue and core_Pipeline. These shared texts are what a row in one
        /// sheet uses to refer to a stage in another.
        /// </summary>
        public const string DATASHEET_STAGENAME_PKID_COLUMN_NAME = "StageNameId";
        public const string DATASHEET_STAGENAME_TRANSFORMERID_COLUMN_NAME = "TransformerId";
        public const string DATASHEET_STAGENAME_ISAUTO_COLUMN_NAME = "IsAuto";
        
        public const string DATASHEET_STAGEVALUE_NAME = "core_StageValue";
        public const string DATASHEET_STAGEVALUE_STAGE_NAME_ID_COLUMN_NAME = "StageNameId";
        public const string DATASHEET_STAGEVALUE_TRANSFORMERID_COLUMN_NAME = "TransformerId";
        public const string DATASHEET_STAGEVALUE_RUN_ORDER_COLUMN_NAME = "RunOrder";
        public const string DATASHEET_STAGEVALUE_ISAUTO_COLUMN_NAME = "IsAuto";

        public const string DATASHEET_PIPELINE_NAME = "core_Pipeline";
        public const string DATASHEET_PIPELINE_STAGE_NAME_ID_COLUMN_NAME = "StageNameId";
        public const string DATASHEET_PIPELINE_RUN_ORDER_COLUMN_NAME = "RunOrder";

        public const string DATASHEET_SPATIAL_OPTIONS_DATASHEET_NAME = "core_SpatialOption";
        public const string DATASHEET_SPATIAL_OPTIONS_GEOTIFF_COMPRESSION_TYPE_COLUMN_NAME  = "GeoTiffCompressionType";
        public const string DATASHEET_SPATIAL_OPTIONS_MULTIBAND_GROUPING_EXTERNAL_COLUMN_NAME  = "MultibandGroupingExternal";
        public const string DATASHEET_SPATIAL_OPTIONS_MULTIBAND_GROUPING_INTERNAL_COLUMN_NAME  = "MultibandGroupingInternal";
        public const string DATASHEET_SPATIAL_OPTIONS_MULTIBAND_USE_GDAL_TRANSLATE_COLUMN_NAME  = "MultibandUseGdalTranslate";
        public const string DATASHEET_SPATIAL_OPTIONS_MULTIBAND_NUM_THREADS_COLUMN_NAME  = "MultibandNumThreads";

        public const string DISTRIBUTION_TYPE_DATASHEET_NAME = "core_DistributionType";
        public const string DISTRIBUTION_TYPE_IS_INTERNAL_COLUMN_NAME = "IsInternal";

        public const string DISTRIBUTION_VALUE_DATASHEET_NAME = "core_DistributionValue";
        /// <summary>
        /// "Value" is also the text of SEQUENCE_TABLE_VALUE_COLUMN_NAME,
        /// DATASHEET_SETTING_VALUE_COLUMN_NAME and BOOLEAN_VALIDATION_TABLE_VALUE_MEMBER.
        /// </summary>
        public const string DISTRIBUTION_VALUE_DIST_TYPE_ID_COLUMN_NAME = "DistributionTypeId";
        public const string DISTRIBUTION_VALUE_EXTVAR_TYPE_ID_COLUMN_NAME = "ExternalVariableTypeId";
        public const string DISTRIBUTION_VALUE_EXTVAR_MIN_COLUMN_NAME = "ExternalVariableMin";
        public const string DISTRIBUTION_VALUE_EXTVAR_MAX_COLUMN_NAME = "ExternalVariableMax";
        public const string DISTRIBUTION_VALUE_DIST_VALUE_COLUMN_NAME = "Value";
        public const string DISTRIBUTION_VALUE_VALUE_DIST_TYPE_ID_COLUMN_NAME = "ValueDistributionTypeId";
        public const string DISTRIBUTION_VALUE_VALUE_DIST_FREQUENCY_COLUMN_NAME = "ValueDistributionFrequency";
        public const string DISTRIBUTION_VALUE_VALUE_DIST_SD_COLUMN_NAME = "ValueDistributionSD";
        public const string DISTRIBUTION_VALUE_VALUE_DIST_MIN_COLUMN_NAME = "ValueDistributionMin";
        public const string DISTRIBUTION_VALUE_VALUE_DIST_MAX_COLUMN_NAME = "ValueDistributionMax";
        public const string DISTRIBUTION_VALUE_VALUE_DIST_RELATIVE_FREQUENCY_COLUMN_NAME = "ValueDistributionRelativeFrequency";

        public const string EXTERNAL_VARIABLE_TYPE_DATASHEET_NAME = "core_ExternalVariableType";

        public const string EXTERNAL_VARIABLE_VALUE_DATASHEET_NAME = "core_ExternalVariableValue";
        /// <summary>
        /// ExternalVariableTypeId and DistributionTypeId here have the same texts as the matching
        /// columns in core_DistributionValue, so both sheets use one column name for each id.
        /// </summary>
        public const string EXTERNAL_VARIABLE_VALUE_TYPE_ID_COLUMN_NAME = "ExternalVariableTypeId";
        public const string EXTERNAL_VARIABLE_VALUE_VALUE_COLUMN_NAME = "ExternalVariableValue";
        public const string EXTERNAL_VARIABLE_VALUE_DIST_TYPE_ID_COLUMN_NAME = "DistributionTypeId";
        public const string EXTERNAL_VARIABLE_VALUE_DIST_FREQUENCY_COLUMN_NAME = "DistributionFrequency";
        public const string EXTERNAL_VARIABLE_VALUE_DIST_SD_COLUMN_NAME = "DistributionSD";
        public const string EXTERNAL_VARIABLE_VALUE_DIST_MIN_COLUMN_NAME = "DistributionMin";
        public const string EXTERNAL_VARIABLE_VALUE_DIST_MAX_COLUMN_NAME = "DistributionMax";

        public const string CHART_DATASHEET_NAME = "core_Chart";
        /// <summary>
        /// ChartId is the key column of core_Chart, and the console argument CONSOLE_ARG_CHART_ID,
        /// "cid", is its short command form. MAP_DATASHEET_ID_COLUMN_NAME with "mid" and
        /// IMAGE_DATASHEET_ID_COLUMN_NAME with "iid" follow the same pairing.
        /// </summary>
        public const string CHART_DATASHEET_ID_COLUMN_NAME = "ChartId";
        public const string CHART_DATASHEET_TYPE_COLUMN_NAME = "ChartType";
        public const string CHART_DATASHEET_TIMESTEPS_LINE_COLUMN_NAME = "TimestepsLine";
        public const string CHART_DATASHEET_TIMESTEPS_COLUMN_COLUMN_NAME = "TimestepsColumn";
        public const string CHART_DATASHEET_ITERATION_TYPE_COLUMN_NAME = "IterationType";
        public const string CHART_DATASHEET_ITERATION_COLUMN_NAME = "Iteration";
        public const string CHART_DATASHEET_ERROR_BAR_TYPE_COLUMN_NAME = "ErrorBarType";
        public const string CHART_DATASHEET_ERROR_BAR_MIN_PERCENTILE_COLUMN_NAME = "ErrorBarMinPercentile";
        public const string CHART_DATASHEET_ERROR_BAR_MAX_PERCENTILE_COLUMN_NAME = "ErrorBarMaxPercentile";
        public const string CHART_DATASHEET_CHART_YAXIS_TITLE_COLUMN_NAME = "ChartYAxisTitle";
        public const string CHART_DATASHEET_CHART_XAXIS_TITLE_COLUMN_NAME = "ChartXAxisTitle";
        public const string CHART_DATASHEET_CHART_TITLE_FONT_COLUMN_NAME = "ChartTitleFont";
        public const string CHART_DATASHEET_CHART_LEGEND_SHOW_LEGEND_COLUMN_NAME = "ChartShowLegend";
        public const string CHART_DATASHEET_CHART_LEGEND_SHOW_SCENARIO_NAME_COLUMN_NAME = "ChartLegendShowScenarioName";
        public const string CHART_DATASHEET_CHART_LEGEND_SHOW_SCENARIO_ID_COLUMN_NAME = "ChartLegendShowScenarioId";
        public const string CHART_DATASHEET_CHART_LEGEND_SHOW_STAGENAME_COLUMN_NAME = "ChartLegendShowStageName";
        public const string CHART_DATASHEET_CHART_LEGEND_SHOW_TIMESTAMP_COLUMN_NAME = "ChartLegendShowTimestamp";
        public const string CHART_DATASHEET_CHART_LEGEND_FONT_COLUMN_NAME = "ChartLegendFont";
        public const string CHART_DATASHEET_PANEL_YAXIS_SAME_SCALE_COLUMN_NAME = "PanelYAxisSameScale";
        public const string CHART_DATASHEET_PANEL_YAXIS_MINZERO_COLUMN_NAME = "PanelYAxisMinZero";
        public const string CHART_DATASHEET_PANEL_YAXIS_ALLOW_LOGARITHMIC_COLUMN_NAME = "PanelYAxisAllowLogarithmic";
        public const string CHART_DATASHEET_PANEL_YAXIS_LOGARITHM_BASE_COLUMN_NAME = "PanelYAxisLogarithmBase";
        public const string CHART_DATASHEET_PANEL_SHOW_TOOLTIPS_COLUMN_NAME = "PanelShowToolTips";
        public const string CHART_DATASHEET_PANEL_SHOW_TITLES_COLUMN_NAME = "PanelShowTitles";
        public const string CHART_DATASHEET_PANEL_FIXED_Y_INTER_COLUMN_NAME = "PanelFixedYAxisIntervals";
        /// <summary>
        /// These panel constants drop the _COLUMN_NAME suffix that the others carry, but their
        /// values are column names all the same.
        /// </summary>
        public const string CHART_DATASHEET_PANEL_NO_DATA_AS_ZERO = "PanelNoDataAsZero";
        public const string CHART_DATASHEET_PANEL_SHOW_DATA_POINTS = "PanelShowDataPoints";
        public const string CHART_DATASHEET_PANEL_SHOW_DATA_POINTS_ONLY = "PanelShowDataPointsOnly";
        public const string CHART_DATASHEET_PANEL_SHOW_NO_DATA_PANELS = "PanelShowNoDataPanels";
        public const string CHART_DATASHEET_PANEL_LINE_THICKNESS = "PanelLineThickness";
        public const string CHART_DATASHEET_PANEL_YAXIS_NUMBER_STYLE = "PanelYAxisNumberStyle";
        public const string CHART_DATASHEET_PANEL_YAXIS_DECIMAL_PLACES = "PanelYAxisDecimalPlaces";
        public const string CHART_DATASHEET_PANEL_YAXIS_SHOW_THOUSANDS_SEP = "PanelYAxisShowThousandsSep";
        public const string CHART_DATASHEET_PANEL_XAXIS_NUMBER_STYLE = "PanelXAxisNumberStyle";
        public const string CHART_DATASHEET_PANEL_XAXIS_DECIMAL_PLACES = "PanelXAxisDecimalPlaces";
        public const string CHART_DATASHEET_PANEL_XAXIS_SHOW_THOUSANDS_SEP = "PanelXAxisShowThousandsSep";
        public const string CHART_DATASHEET_PANEL_TITLE_FONT_COLUMN_NAME = "PanelTitleFont";
        public const string CHART_DATASHEET_PANEL_AXIS_FONT_COLUMN_NAME = "PanelAxisFont";
        /// <summary>
        /// "Criteria" is also the text of FILEVIZ_DATASHEET_CRITERIA_COLUMN_NAME, so a chart sheet
        /// and a file display sheet use one column name for their criteria.
        /// </summary>
        public const string CHART_DATASHEET_CRITERIA_COLUMN_NAME = "Criteria";
        public const string CHART_DATASHEET_CRITERIA_X_COLUMN_NAME = "CriteriaXVariable";

        public const string CHART_PUBLISH_FILTER_DATASHEEET_NAME = "core_ChartPublishFilter";
        public const string CHART_PUBLISH_FILTER_DATASHEEET_SOURCE_COLUMN_NAME = "FilterSource";

        public const string FILEVIZ_DATASHEET_TIMESTEPS_COLUMN_NAME = "Timesteps";
        public const string FILEVIZ_DATASHEET_ITERATION_COLUMN_NAME = "Iteration";
        public const string FILEVIZ_DATASHEET_SHOW_SCENARIO_NAME_COLUMN_NAME = "ShowScenarioName";
        public const string FILEVIZ_DATASHEET_SHOW_SCENARIO_ID_COLUMN_NAME = "ShowScenarioId";
        public const string FILEVIZ_DATASHEET_SHOW_INDICATOR_LABEL_COLUMN_NAME = "ShowIndicatorLabel";
        public const string FILEVIZ_DATASHEET_SHOW_TIMESTEP_LABEL_COLUMN_NAME = "ShowTimestepLabel";
        public const string FILEVIZ_DATASHEET_SHOW_TIMESTEP_PREFIX_COLUMN_NAME = "ShowTimestepPrefix";
        public const string FILEVIZ_DATASHEET_SHOW_TIMESTAMP_COLUMN_NAME = "ShowTimestamp";
        public const string FILEVIZ_DATASHEET_SCENARIO_FONT_COLUMN_NAME = "ScenarioNameFont";
        public const string FILEVIZ_DATASHEET_INDICATOR_LABEL_FONT_COLUMN_NAME = "IndicatorLabelFont";
        public const string FILEVIZ_DATASHEET_TIMESTEP_FONT_COLUMN_NAME = "TimestepFont";
        public const string FILEVIZ_DATASHEET_PANEL_SIZE_COLUMN_NAME = "PanelSize";
        public const string FILEVIZ_DATASHEET_VIEW_EXTENT_COLUMN_NAME = "ViewExtent";
        public const string FILEVIZ_DATASHEET_NEST_LABELS_COLUMN_NAME = "NestLabels";
        public const string FILEVIZ_DATASHEET_CRITERIA_COLUMN_NAME = "Criteria";

        public const string FILEVIZ_FACET_DATASHEET_VARIABLE_COLUMN_NAME = "Variable";
        public const string FILEVIZ_FACET_DATASHEET_ARRANGE_IN_COLUMN_NAME = "ArrangeIn";
        public const string FILEVIZ_FACET_DATASHEET_ORDER_COLUMN_NAME = "Order";

        public const string MAP_DATASHEET_NAME = "core_Map";
        /// <summary>
        /// MapId is both the key of core_Map and a column of core_MapFacet, so each facet row names
        /// the map it belongs to. ImageId links core_Image and core_ImageFacet in the same way.
        /// </summary>
        public const string MAP_DATASHEET_ID_COLUMN_NAME = "MapId";

        public const string MAP_FACET_DATASHEET_NAME = "core_MapFacet";
        public const string MAP_FACET_DATASHEET_MAPID_COLUMN_NAME = "MapId";

        public const string IMAGE_DATASHEET_NAME = "core_Image";
        public const string IMAGE_DATASHEET_ID_COLUMN_NAME = "ImageId";

        public const string IMAGE_FACET_DATASHEET_NAME = "core_ImageFacet";
        public const string IMAGE_FACET_DATASHEET_IMAGEID_COLUMN_NAME = "ImageId";

        public const string PUBLISH_DATASHEET_DATASHEET_NAME = "core_PublishDatasheet";
        public const string PUBLISH_DATASHEET_NAME_COLUMN_NAME = "DatasheetName";
        public const string PUBLISH_DATASHEET_ORDER_COLUMN_NAME = "Order";

        public const string SYSTEM_CONSOLE_NAME = "core_system";
        /// <summary>
        /// Success is 0 and failure is -1. Where -1 is returned as a process exit status on Linux,
        /// only the low eight bits survive, so the status is seen as 255.
        /// </summary>
        public const int CONSOLE_ERROR_LEVEL_SUCCESS = 0;
        public const int CONSOLE_ERROR_LEVEL_FAILURE = -1;
        public const int CONSOLE_DEFAULT_COLUMN_PADDING = 6;
        /// <summary>
        /// Both messages are format strings whose {0} takes the argument key without dashes, since
        /// "--" is already in the text. Formatting with "sid" gives "The format for the --sid
        /// argument is not correct."
        /// </summary>
        public const string CMDLINE_ERROR_FORMAT = "The format for the --{0} argument is not correct.";
        public const string CMDLINE_ERROR_GREATER_ZERO = "Values for the --{0} argument must be greater than zero.";

        // ---------------------
        // Command-line Options:
        // ---------------------

        // The intended legacy use of the package option was to specify which companion
        // package a CLI command should use. However, in version 3 only one companion package
        // is allowed per library (e.g, STSim or Condition). We have reworked STSim to
        // load the desired companion package so the package option is not needed.
        // This option is retained for backward compatibility.
        public const string CMDLINE_ARG_PKG = "pkg";
        /// <summary>
        /// Command-line keys are lowercase words written after two dashes, as the error messages
        /// above show.
        /// </summary>
        public const string CMDLINE_ARG_VER = "ver";
        public const string CMDLINE_ARG_LIB = "lib";
        public const string CMDLINE_ARG_PID = "pid";
        public const string CMDLINE_ARG_SID = "sid";
        /// <summary>
        /// Several keys are prefixes of others: "sid" of "sids", "did" of "dids", and "ver" of both
        /// "verbose" and "version". Keys must be compared whole, because a StartsWith test would
        /// take one for another.
        /// </summary>
        public const string CMDLINE_ARG_SIDS = "sids";
        public const string CMDLINE_ARG_SCOPE = "scope";
        public const string CMDLINE_ARG_FILE = "file";
        public const string CMDLINE_ARG_FOLDER = "folder";
        public const string CMDLINE_ARG_FORCE = "force";
        public const string CMDLINE_ARG_QUIET = "quiet";
        public const string CMDLINE_ARG_HELP = "help";
        public const string CMDLINE_ARG_CSV = "csv";
        public const string CMDLINE_ARG_NOHEADERS = "noheaders";
        public const string CMDLINE_ARG_SHEET = "sheet";
        public const string CMDLINE_ARG_PROVIDER = "provider";
        public const string CMDLINE_ARG_OUT = "out";
        public const string CMDLINE_ARG_ALL = "all";
        public const string CMDLINE_ARG_ORDER = "order";
        public const string CMDLINE_ARG_LIST = "list";
        public const string CMDLINE_ARG_SET = "set";
        public const string CMDLINE_ARG_CLEAR = "clear";
        public const string CMDLINE_ARG_CREATE = "create";
        public const string CMDLINE_ARG_DELETE = "delete";
        public const string CMDLINE_ARG_ADD = "add";
        public const string CMDLINE_ARG_REMOVE = "remove";
        public const string CMDLINE_ARG_COPY = "copy";
        public const string CMDLINE_ARG_MOVE = "move";
        public const string CMDLINE_ARG_SETPROP = "setprop";
        public const string CMDLINE_ARG_RUN = "run";
        public const string CMDLINE_ARG_SPLIT = "split";
        public const string CMDLINE_ARG_MERGE = "merge";
        public const string CMDLINE_ARG_IMPORT = "import";
        public const string CMDLINE_ARG_EXPORT = "export";
        public const string CMDLINE_ARG_PUBLISH = "publish";
        public const string CMDLINE_ARG_EXTREF = "extref";
        public const string CMDLINE_ARG_UPDATE = "update";
        public const string CMDLINE_ARG_BACKUP = "backup";
        public const string CMDLINE_ARG_RESTORE = "restore";
        public const string CMDLINE_ARG_COMPACT = "compact";
        public const string CMDLINE_ARG_CONDA = "conda";
        public const string CMDLINE_ARG_LICENSE = "license";
        public const string CMDLINE_ARG_SIGNIN = "signin";
        public const string CMDLINE_ARG_SIGNOUT = "signout";
        public const string CMDLINE_ARG_PROFILE = "profile";
        public const string CMDLINE_ARG_SYSDATA = "sysdata";
        public const string CMDLINE_ARG_CONSOLE = "console";
        public const string CMDLINE_ARG_VERSION = "version";
        public const string CMDLINE_ARG_SLIB = "slib";
        public const string CMDLINE_ARG_TLIB = "tlib";
        public const string CMDLINE_ARG_FID = "fid";
        public const string CMDLINE_ARG_TFID = "tfid";
        public const string CMDLINE_ARG_TPID = "tpid";
        public const string CMDLINE_ARG_FLATTEN = "flatten";
        public const string CMDLINE_ARG_TARGET_ROOT = "targetroot";
        public const string CMDLINE_ARG_COPYCHILDREN = "copychildren";
        public const string CMDLINE_ARG_NAME = "name";
        public const string CMDLINE_ARG_OWNER = "owner";
        public const string CMDLINE_ARG_DESCRIPTION = "description";
        public const string CMDLINE_ARG_READONLY = "readonly";
        public const string CMDLINE_ARG_MERGEDEPS = "mergedeps";
        public const string CMDLINE_ARG_IGNOREDEPS = "ignoredeps";
        public const string CMDLINE_ARG_USECONDA = "useconda";
        public const string CMDLINE_ARG_ACTIVE = "active";
        public const string CMDLINE_ARG_DID = "did";
        public const string CMDLINE_ARG_DIDS = "dids";
        public const string CMDLINE_ARG_CFG = "cfg";
        /// <summary>
        /// Same text as CONSOLE_ARG_TRX.
        /// </summary>
        public const string CMDLINE_ARG_TRX = "trx";
        public const string CMDLINE_ARG_INPLACE = "inplace";
        public const string CMDLINE_ARG_PROCESSOR_GROUP = "processorgroup";
        /// <summary>
        /// "processor" is a prefix of "processorgroup", another case where only a whole-key
        /// comparison tells the two apart.
        /// </summary>
        public const string CMDLINE_ARG_PROCESSOR = "processor";
        public const string CMDLINE_ARG_PARENT_PROCESS_ID = "ppid";
        public const string CMDLINE_ARG_VERBOSE = "verbose";
        public const string CMDLINE_ARG_PERF_INTERVAL = "perfinterval";

        // Progress output levels
        public const int PROGRESS_VERBOSITY_LEVEL = 1;
        /// <summary>
        /// The three levels rise from 1 to 3 in the order progress, run log, performance metrics.
        /// </summary>
        public const int RUNLOG_VERBOSITY_LEVEL = 2;
        public const int PERF_METRICS_VERBOSITY_LEVEL = 3;
        /// <summary>
        /// 5000 milliseconds, so an interval of five seconds.
        /// </summary>
        public const int PERF_METRICS_INTERVAL_MS = 5000;
        
        // SpatialMP and ExtData commands
        public const string CMDLINE_ARG_SOFTWARE = "software";
        public const string CMDLINE_ARG_MULTIBAND = "multiband";
        /// <summary>
        /// The multiband sub-keys share an "mb" start followed by the action: apply, group, remove
        /// and rebuild.
        /// </summary>
        public const string CMDLINE_ARG_MULTIBAND_APPLY = "mbapply";
        public const string CMDLINE_ARG_MULTIBAND_GROUP = "mbgroup";
        public const string CMDLINE_ARG_MULTIBAND_REMOVE = "mbremove";
        public const string CMDLINE_ARG_MULTIBAND_REBUILD = "mbrebuild";

        /// <summary>
        /// Stored truth values are integers with true as -1, not 1. A test written as value == 1
        /// misses every true row, so compare with PELBEREX_TRUE and PELBEREX_FALSE.
        /// </summary>
        public const int PELBEREX_TRUE = -1;
        public const int PELBEREX_FALSE = 0;
        public const string PELBEREX_YES = "Yes";
        public const string PELBEREX_NO = "No";
        /// <summary>
        /// A third text beside Yes and No, for cases where neither applies.
        /// </summary>
        public const string PELBEREX_NA = "N/A";
        public const string PELBEREX_TRUE_STRING = "True";
        public const string PELBEREX_FALSE_STRING = "False";
        public const char NAMESPACE_SEPARATOR_CHAR = '_';
        /// <summary>
        /// The char and string forms hold the same underscore and must stay equal. One suits
        /// char-based calls such as Split and IndexOf, the other string joining.
        /// </summary>
        public const string NAMESPACE_SEPARATOR_STRING = "_";
        /// <summary>
        /// Two different characters allow splitting at two levels. For example, "a!1^b!2" splits on
        /// "^" into "a!1" and "b!2", and each of those splits on "!". Any text containing either
        /// character would split in the wrong place.
        /// </summary>
        public const string METADATA_PROPERTY_ITEM_SEPARATOR = "^";
        public const string METADATA_PROPERTY_PAIR_SEPARATOR = "!";
        /// <summary>
        /// This is the literal text DBNull.Value, which DBNull.Value.ToString() does not return. A
        /// converted null cell will not equal it; only text that spells it out does.
        /// </summary>
        public const string DBNULL_VALUE_STRING = "DBNull.Value";
        public const string PELBEREX_UPGRADE_NOW_URL = "https://vendor.example/upgrade-now/";
        public const string PELBEREX_PROFILE_UPDATE_SUB_URL = "https://vendor.example/profile-update/";
        public const string PELBEREX_LICENSE_EXPIRING_URL = "https://vendor.example/license-expiring/";
        public const string PELBEREX_LICENSE_EXPIRED_URL = "https://vendor.example/license-expired/";
        public const string PELBEREX_SUPPORT_PAGE_URL = "https://vendor.example/support/";

        // Core library constants
        public const string SQLITE_DATASTORE_NAME = "SQLite";
        /// <summary>
        /// "core" is a prefix of "corestime" and of every "core_" sheet name, so a package is told
        /// apart only by comparing the whole name.
        /// </summary>
        public const string CORE_PACKAGE_NAME = "core";
        public const string CORE_STIME_PACKAGE_NAME = "corestime";
        public const string CURRENT_PLATFORM_VERSION = "3.0.0";
        /// <summary>
        /// Unknown versions are marked by "0.0.0" for a package and 0 for a schema. Under
        /// System.Version ordering, "0.0.0" sorts below CURRENT_PLATFORM_VERSION "3.0.0".
        /// </summary>
        public const string PACKAGE_VERSION_UNKNOWN = "0.0.0";
        public const double SCHEMA_VERSION_UNKNOWN = 0;
        /// <summary>
        /// Job numbers up to 9999 fit MP_JOB_FILE_PATTERN, giving "Job-9999.ssim" at the top.
        /// MP_JOB_FILE_REGEX accepts any number of digits, so it does not enforce this bound.
        /// </summary>
        public const int MAX_POSSIBLE_JOBS = 9999;
        public const string PRE_UPDATE_BACKUP_MESSAGE = "PRE-UP";
        /// <summary>
        /// Short markers, one for a backup taken before an update and one for a backup taken before
        /// moving from version 2 to version 3.
        /// </summary>
        public const string PRE_V2_V3_BACKUP_MESSAGE = "V2-V3";
        public const string TIMESTEP_DISPLAY_NAME = "Timestep";
        public const string ITERATION_DISPLAY_NAME = "Iteration";
        public const string LOG_SEP = "--------------------------------------------";
        /// <summary>
        /// A parent process and its child can only connect if both use this same pipe name.
        /// </summary>
        public const string CHILD_PROCESS_PIPE_NAME = "SSIM_CHILD_PROCESS";
        public const string CHILD_PROCESS_CRYPTO_KEY = "CHILD-PROCESS-CRYPTO-KEY-PLACEHOLDER";
        /// <summary>
        /// Same text as EXT_REF_TYPE_EXTDATA further down.
        /// </summary>
        public const string EXTDATA_REFPATH_PLACEHOLDER = "ExtData";

        // Core legacy constants
        public const double CORE_SCHEMA_VERSION_OVERRIDE = 3.2;
        /// <summary>
        /// The override is a double, 3.2, while the legacy minimum is an int, 100. The two are
        /// different scales, so they should not be compared with each other.
        /// </summary>
        public const int MIN_LEGACY_PELBEREX_SCHEMA_VERSION = 100;
        public const string LEGACY_CORE_SCHEMA_TABLE = "core_Schema";
        public const string LEGACY_BASE_PACKAGE_TABLE = "core_BasePackage";
        public const string LEGACY_ADDON_PACKAGE_TABLE = "core_AddOnPackage";
        public const string LEGACY_SCHEMA_VERSION_COLUMN_NAME = "SchemaVersion";
        public const string LEGACY_STSIMSF_ADDON_NAME = "stsimsf";
        public const string LEGACY_INPUT_FOLDER_EXTENSION = ".input";
        public const string LEGACY_OUTPUT_FOLDER_EXTENSION = ".output";

        // Core visualization transformer constants
        public const string SNAPSHOT_TRANSFORMER_NAME = "core_Snapshot";
        /// <summary>
        /// The four visualization transformer names use the same "core_" form as the sheet names.
        /// </summary>
        public const string CHART_TRANSFORMER_NAME = "core_ChartTransformer";
        public const string MAP_TRANSFORMER_NAME = "core_MapTransformer";
        public const string IMAGE_TRANSFORMER_NAME = "core_ImageTransformer";

        // Core data provider constants
        public const string CSV_DATA_PROVIDER_NAME = "core_csv";
        /// <summary>
        /// Provider names also use the "core_" form, with a lowercase format word after the
        /// underscore.
        /// </summary>
        public const string EXCEL_DATA_PROVIDER_NAME = "core_excel";
        public const string ZIP_DATA_PROVIDER_NAME = "core_zip";
        public const string JSON_DATA_PROVIDER_NAME = "core_json";

        // Core data layouts
        public const string LIBRARY_DATASHEET_LAYOUT_NAME = "Library";
        /// <summary>
        /// Layout names are single capitalised words, one for each level and visualization kind.
        /// </summary>
        public const string PROJECT_DATASHEET_LAYOUT_NAME = "Project";
        public const string SCENARIO_DATASHEET_LAYOUT_NAME = "Scenario";
        public const string CHART_VARIABLE_LAYOUT_NAME = "Chart";
        public const string MAP_VARIABLE_LAYOUT_NAME = "Map";
        public const string IMAGE_VARIABLE_LAYOUT_NAME = "Image";
        public const string EXPORT_TRANSFORMER_LAYOUT_NAME = "Export";

        // File system locations
        public const string PACKAGE_CONFIG_FILE_NAME = "package.xml";
        public const string LOCAL_REPO_CONFIG_FILE_NAME = "local.repository.config";
        public const string REMOTE_REPO_CONFIG_FILE_NAME = "remote.repository.config";
        /// <summary>
        /// "core.package.xml" ends with PACKAGE_CONFIG_FILE_NAME, so a test with
        /// EndsWith("package.xml") matches both file names.
        /// </summary>
        public const string CORE_PACKAGE_CONFIG_FILE_NAME = "core.package.xml";
        /// <summary>
        /// The name starts with a dot, so Path.GetExtension returns the whole name as its extension
        /// and there is no base name.
        /// </summary>
        public const string PACKAGE_METADATA_FILE_NAME = ".metadata";
        public const string MODEL_RUN_LOCK_FILE_NAME = "modelrun.lock";

        // Environment variables names
        public const string ENVIRONMENT_SYSDATA_LOCATION = "SSIM_SYSDATA_LOCATION";
        /// <summary>
        /// Every environment variable name begins with "SSIM_".
        /// </summary>
        public const string ENVIRONMENT_PACKAGE_DIRECTORY = "SSIM_PACKAGE_DIRECTORY";
        public const string ENVIRONMENT_PROGRAM_DIRECTORY = "SSIM_PROGRAM_DIRECTORY";
        public const string ENVIRONMENT_LIBRARY_FILEPATH = "SSIM_LIBRARY_FILEPATH";
        public const string ENVIRONMENT_PROJECT_ID = "SSIM_PROJECT_ID";
        public const string ENVIRONMENT_SCENARIO_ID = "SSIM_SCENARIO_ID";
        /// <summary>
        /// The constant is named for input, but the variable it names is SSIM_DATA_DIRECTORY.
        /// </summary>
        public const string ENVIRONMENT_INPUT_DIRECTORY = "SSIM_DATA_DIRECTORY";
        public const string ENVIRONMENT_TEMP_DIRECTORY = "SSIM_TEMP_DIRECTORY";
        public const string ENVIRONMENT_TRANSFER_DIRECTORY = "SSIM_TRANSFER_DIRECTORY";
        public const string ENVIRONMENT_CONDA_INSTALLATION = "SSIM_CONDA_INSTALLATION";
        public const string ENVIRONMENT_MP_JOBS = "SSIM_MP_JOBS";
        public const string ENVIRONMENT_JOB_ID = "SSIM_JOB_ID";
        public const string ENVIRONMENT_TOTAL_JOBS = "SSIM_TOTAL_JOBS";
        /// <summary>
        /// The pattern and the regex describe the same file names. Formatting 3 gives "Job-3.ssim",
        /// and the anchored regex captures "3" in its first group. "Job-3.ssim.bak" does not match,
        /// and ".ssim" is written out in both rather than taken from LIBRARY_FILE_EXTENSION.
        /// </summary>
        public const string MP_JOB_FILE_PATTERN = "Job-{0}.ssim";
        public const string MP_JOB_FILE_REGEX =  @"^Job-(\d+)\.ssim$";
        public const string ENVIRONMENT_CONDA_RLIB_PATH = "SSIM_CONDA_RLIB_PATH";

        // Settings
        public const string SYSTEM_DEFAULT_DATE_FORMAT = SYSTEM_DATE_FORMAT_yyyy_MM_dd;
        /// <summary>
        /// SYSTEM_DEFAULT_DATE_FORMAT above takes this value. C# allows a const to refer to a const
        /// declared later, so the default is "yyyy-MM-dd".
        /// </summary>
        public const string SYSTEM_DATE_FORMAT_yyyy_MM_dd = "yyyy-MM-dd";
        public const string SYSTEM_DATE_FORMAT_yyyy_MMM = "yyyy-MMM";
        public const string SYSTEM_DATE_FORMAT_MMM_dd = "MMM-dd";
        /// <summary>
        /// F0 writes no decimals and F4 writes four, with no group separators. For example, 7.6
        /// formats as "8" under F0 and as "7.6000" under F4.
        /// </summary>
        public const string SYSTEM_INTEGER_FORMAT = "F0";
        public const string SYSTEM_DOUBLE_FORMAT = "F4";
        /// <summary>
        /// The four entries cover each mix of one-digit and two-digit month and day, so a date with
        /// a single-digit month and day fits "yyyy-M-d". The month-name formats "yyyy-MMM" and
        /// "MMM-dd" are not in this list.
        /// </summary>
        public static string[] SYSTEM_ALL_DATE_FORMATS = {SYSTEM_DATE_FORMAT_yyyy_MM_dd, "yyyy-M-dd",
            "yyyy-MM-d", "yyyy-M-d" };
        public const string CLASS_NAME_ATTRIBUTE = "className";
        /// <summary>
        /// Attribute names are camelCase. "name" and "version" for packages are plain words that
        /// also appear elsewhere as command-line keys.
        /// </summary>
        public const string CLASS_ASSEMBLY_ATTRIBUTE = "classAssembly";
        public const string VIEW_CLASS_NAME_ATTRIBUTE = "viewClassName";
        public const string VIEW_CLASS_ASSEMBLY_ATTRIBUTE = "viewClassAssembly";
        public const string PACKAGE_NAME_ATTRIBUTE = "name";
        public const string PACKAGE_VERSION_ATTRIBUTE = "version";
        public const string MIN_PELBEREX_VERSION_ATTRIBUTE = "minPelbeRexVersion";
        public const string INCLUDE_EXTENSIONS_ATTRIBUTE = "includeExtensions";

        // Chart and map specific attribute constants
        public const string CUSTOM_TITLE_ATTRIBUTE = "customTitle";
        public const string SKIP_TIMESTEP_ZERO_ATTRIBUTE = "skipTimestepZero";
        public const string PREFIX_FOLDER_NAME_ATTRIBUTE = "prefixFolderName";
        public const string VARIABLE_SOURCE_COLUMN_ATTRIBUTE = "variableSourceColumn";
        public const string DATASHEET_ATTRIBUTE = "dataSheet";
        public const string IS_RASTER_ATTRIBUTE = "isRaster";
        public const string IS_IMAGE_ATTRIBUTE = "isImage";
        public const string BAND_COLUMN_ATTRIBUTE = "bandColumn";
        public const string BAND_FILTER_COLUMN_ATTRIBUTE = "bandFilterColumn";
        public const string FILENAME_CODE_ATTRIBUTE = "filenameCode";
        public const string FILTER_ATTRIBUTE = "filter";
        public const string ITEM_ID_ATTRIBUTE = "itemId";
        public const string ITEM_SOURCE_ATTRIBUTE = "itemSource";
        public const string COLUMN_ATTRIBUTE = "column";
        public const string COLOR_MAP_SOURCE_ATTRIBUTE = "colorMapSource";
        public const string COLOR_MAP_SOURCE_DATA_REQUIRED_ATTRIBUTE = "colorMapSourceDataRequired";
        public const string EXTENDED_IDENTIFIER_ATTRIBUTE = "extendedIdentifier";
        public const string TITLE_OVERRIDE_ATTRIBUTE = "titleOverride";
        public const string SUBSET_FILTER_ATTRIBUTE = "subsetFilter";
        public const string CONFIGURATION_SHEET_ATTRIBUTE = "configurationSheet";

        // Custom map ID constants
        public const string CUSTOM_MAP_ID_RASTER_DATASHEET_NAME_ATTRIBUTE = "idRasterDatasheet";
        /// <summary>
        /// A custom map id takes its raster from a datasheet and column. It looks the id up in a
        /// second datasheet, which has an id column and up to two name columns.
        /// </summary>
        public const string CUSTOM_MAP_ID_RASTER_DATASHEET_COLUMN_NAME_ATTRIBUTE = "idRasterColumn";
        public const string CUSTOM_MAP_ID_LOOKUP_DATASHEET_NAME = "idLookupDatasheet";
        public const string CUSTOM_MAP_ID_LOOKUP_DATASHEET_ID_COLUMN_NAME_ATTRIBUTE = "lookupIdColumn";
        public const string CUSTOM_MAP_ID_LOOKUP_DATASHEET_NAME_COLUMN_NAME_ATTRIBUTE = "lookupNameColumn";
        public const string CUSTOM_MAP_ID_LOOKUP_DATASHEET_NAME2_COLUMN_NAME_ATTRIBUTE = "lookupName2Column";

        // Folder names
        public const string DOCUMENTS_FOLDER_NAME = "PelbeRex";
        /// <summary>
        /// Folder names are used as given, with the case shown.
        /// </summary>
        public const string SETTINGS_FOLDER_NAME = "Settings";
        public const string PACKAGE_FOLDER_NAME = "Packages";
        public const string PACKAGE_QUEUE_FOLDER_NAME = "PackageQueue";
        public const string PACKAGE_UPDATES_FOLDER_NAME = "updates";
        public const string CHART_CACHE_FOLDER_NAME = "chart.cache";
        public const string FILEVIZ_CACHE_FOLDER_NAME = "fileviz.cache";
        public const string MULTIBAND_TEMP_FOLDER_NAME = "multiband.extract";

        // File extensions
        public const string XML_FILE_EXTENSION = ".xml";
        /// <summary>
        /// Library, backup and publish files each have their own extension, and the data, temp,
        /// backup, publish and external data folders each have another. A library file and a backup
        /// differ only by the "bak" ending.
        /// </summary>
        public const string LIBRARY_FILE_EXTENSION = ".ssim";
        public const string BACKUP_FILE_EXTENSION = ".ssimbak";
        public const string PUBLISH_FILE_EXTENSION = ".ssimpub";
        public const string DATA_FOLDER_EXTENSION = ".data";
        public const string TEMP_FOLDER_EXTENSION = ".temp";
        public const string BACKUP_FOLDER_EXTENSION = ".backup";
        public const string PUBLISH_FOLDER_EXTENSION = ".publish";
        public const string EXTDATA_FOLDER_EXTENSION = ".extdata";
        public const string REF_FILE_EXTENSION = ".ref";
        /// <summary>
        /// The ".ref" extension is given in lower and upper case but not mixed case, so a name
        /// ending ".Ref" matches neither. The CSV and JSON extensions below are given in upper case
        /// only, so names are upper-cased before comparing with them.
        /// </summary>
        public const string REF_FILE_EXTENSION_UPPER = ".REF";

        // File names and templates
        public const string PROJECT_FOLDER_NAME = "Project";
        /// <summary>
        /// Each template takes an id in {0}. For example, string.Format(PROJECT_FOLDER_TEMPLATE, 5)
        /// gives "Project-5", while the bare *_FOLDER_NAME constants carry no id.
        /// </summary>
        public const string PROJECT_FOLDER_TEMPLATE = "Project-{0}";
        public const string SCENARIO_FOLDER_NAME = "Scenario";
        public const string SCENARIO_FOLDER_TEMPLATE = "Scenario-{0}";
        public const string BULK_EXPORT_SUBFOLDER_PREFIX = ".external";

        // File filters
        public const string XML_FILE_FILTER = "*" + XML_FILE_EXTENSION;
        /// <summary>
        /// The filters are joined at compile time, so XML_FILE_FILTER is "*.xml" and
        /// LIBRARY_FILE_FILTER is "*.ssim". They stay in step with the extension constants they are
        /// built from.
        /// </summary>
        public const string LIBRARY_FILE_FILTER = "*" + LIBRARY_FILE_EXTENSION;

        // Data colormap file prefixes
        public const string COLORMAP_FILE_PREFIX = "colormap_";
        /// <summary>
        /// Both prefixes end with an underscore, so the text that follows begins straight after it.
        /// </summary>
        public const string LEGENDMAP_FILE_PREFIX = "legendmap_";

        // CSV file extensions
        public const string CSV_FILE_EXTENSION_UPPER = ".CSV";

        // JSON file extensions
        public const string JSON_FILE_EXTENSION_UPPER = ".JSON";

        // Parquet file extensions
        public const string PARQUET_FILE_EXTENSION = ".pq";

        // Scripting language exe names
        public const string RSCRIPT_EXE_BASE_NAME = "Rscript";
        /// <summary>
        /// The base names carry no ".exe" ending. "Code" starts with a capital letter, which
        /// matters on a case-sensitive file system.
        /// </summary>
        public const string RSTUDIO_EXE_BASE_NAME = "rstudio";
        public const string PYSCRIPT_EXE_BASE_NAME = "python";
        public const string JULIA_EXE_BASE_NAME = "julia";
        public const string VSCODE_EXE_BASE_NAME = "Code";
        public const string SPYDER_EXE_BASE_NAME = "spyder";

        // Data provider related constants
        public const string DATA_TRANSFER_FOLDER_NAME = "DataTransfer";
        public const string DATA_TRANSFER_READY_MESSAGE = "Data Ready";
        /// <summary>
        /// Both import prefixes begin "SSIM_" and end with a dash, and neither is a prefix of the
        /// other, so a name starting with one cannot also start with the other.
        /// </summary>
        public const string DATA_IMPORT_APPEND_PREFIX = "SSIM_APPEND-";
        public const string DATA_IMPORT_OVERWRITE_PREFIX = "SSIM_OVERWRITE-";

        // MP-related constants
        public const string MP_FOLDER_NAME = "MultiProc";
        /// <summary>
        /// MP_JOB_FILE_PREFIX "Job" is the start of each name MP_JOB_FILE_PATTERN produces, and
        /// both sit beside the Jobs.xml configuration and the Partial.ssim library.
        /// </summary>
        public const string MP_JOB_FILE_PREFIX = "Job";
        public const string MP_JOB_CONFIG_FILE_NAME = "Jobs.xml";
        public const string MP_PARTIAL_LIBRARY_NAME = "Partial.ssim";
        /// <summary>
        /// In a partial library the scenario id is fixed at 1, whatever id the scenario had in its
        /// source library.
        /// </summary>
        public const int PARTIAL_LIBRARY_SCENARIO_ID = 1;

        // MP-related job message prefixes
        public const string JOB_IPC_TASK_START = "ssim-task-start=";
        /// <summary>
        /// Each job message is a prefix followed by its payload, for example "ssim-task-step=" +
        /// "3". Every prefix ends with "=", so none is a prefix of another, even though "start",
        /// "step" and "status" share their first letters. A new prefix must keep that property for
        /// StartsWith matching to stay unambiguous.
        /// </summary>
        public const string JOB_IPC_TASK_END = "ssim-task-end=";
        public const string JOB_IPC_TASK_STEP = "ssim-task-step=";
        public const string JOB_IPC_TASK_STATUS = "ssim-task-status=";
        public const string JOB_IPC_TASK_LOG = "ssim-task-log=";
        public const string JOB_IPC_TASK_INFO = "ssim-task-info=";
        public const string JOB_IPC_TASK_WARNING = "ssim-task-warning=";

        // Project/scenario associated table constants
        public const string MIN_ITERATION_COLUMN_NAME = "MinimumIteration";
        public const string MAX_ITERATION_COLUMN_NAME = "MaximumIteration";
        public const string MIN_TIMESTEP_COLUMN_NAME = "MinimumTimestep";
        public const string MAX_TIMESTEP_COLUMN_NAME = "MaximumTimestep";

        // Stochastic distribution names
        public const string DISTRIBUTION_TYPE_NAME_BETA = "Beta";
        public const string DISTRIBUTION_TYPE_NAME_GAMMA = "Gamma";
        public const string DISTRIBUTION_TYPE_NAME_NORMAL = "Normal";
        public const string DISTRIBUTION_TYPE_NAME_UNIFORM = "Uniform";
        /// <summary>
        /// "Uniform Integer" contains a space, so a match on this name must include it.
        /// </summary>
        public const string DISTRIBUTION_TYPE_NAME_UNIFORM_INTEGER = "Uniform Integer";

        // External ref element names
        public static readonly string EXT_REF_ELEMENT_NAME = "ExternalReference";
        /// <summary>
        /// Unlike the const fields, these static readonly strings are read when the code runs. They
        /// cannot be used where C# needs a constant, such as a switch case label, an attribute
        /// argument or a default parameter value.
        /// </summary>
        public static readonly string EXT_REF_PATH_ELEMENT_NAME = "RefPath";
        public static readonly string EXT_REF_TYPE_ELEMENT_NAME = "RefType";
        public static readonly string EXT_REF_ARG_ELEMENT_NAME = "RefArg";

        // Ext ref type find strings
        public static readonly string EXT_REF_TYPE_FILE = "File";
        public static readonly string EXT_REF_TYPE_FOLDER = "Folder";
        public static readonly string EXT_REF_TYPE_URL = "Url";
        public static readonly string EXT_REF_TYPE_EXTDATA = "ExtData";
        public static readonly string EXT_REF_TYPE_LIBRARY = "Library";

        // Conda related constants
        public const string CONDA_FOLDER_NAME = "Conda";
        public const string CONDA_ENV_PROPERTY_NAME = "condaEnv";
        public const string CONDA_ENV_VERSION_PROPERTY_NAME = "condaEnvVersion";

        // The conda distribution type
        public const string CONDA_MINIFORGE = "miniforge";
        public const string CONDA_MINICONDA = "miniconda";

        // The installer URL for the conda distribution
        public const string CONDA_MINIFORGE_INSTALLER_URL = "https://github.com/conda-forge/miniforge/releases/latest/download/Miniforge3-Windows-x86_64.exe";
        /// <summary>
        /// The last part of each installer address is the file name held in the matching
        /// CONDA_*_INSTALLER_EXE constant below. For either distribution, the address and the file
        /// name must change together.
        /// </summary>
        public const string CONDA_MINICONDA_INSTALLER_URL = "https://repo.anaconda.com/miniconda/Miniconda3-latest-Windows-x86_64.exe";

        // The installer file name for the conda distribution
        public const string CONDA_MINIFORGE_INSTALLER_EXE = "Miniforge3-Windows-x86_64.exe";
        public const string CONDA_MINICONDA_INSTALLER_EXE = "Miniconda3-latest-Windows-x86_64.exe";

        // The location of the conda settings file
        public const string CONDA_SETTINGS_FILE_NAME = "Conda.Settings.xml";

        // The name of the cached conda executable in PelbeRex
        public const string SYSTEM_CONDA_EXECUTABLE_NAME = "_conda.exe";
        /// <summary>
        /// SYSTEM_CONDA_EXECUTABLE_NAME and its Windows variant hold the same "_conda.exe", while
        /// the Linux name "conda" has no extension.
        /// </summary>
        public const string SYSTEM_CONDA_EXECUTABLE_NAME_WIN = "_conda.exe";
        public const string SYSTEM_CONDA_EXECUTABLE_NAME_LIN = "conda";

        // The name of the cached conda shell in PelbeRex
        public const string SYSTEM_CONDA_SHELL_EXECUTABLE_NAME_WIN = "cmd.exe";
        /// <summary>
        /// The Windows shell is given by file name alone, while the Linux shell is given by
        /// absolute path.
        /// </summary>
        public const string SYSTEM_CONDA_SHELL_EXECUTABLE_NAME_LIN = "/bin/bash";

        // URLs for conda information
        public const string MINICONDA_RELEASE_PAGE_URL = "https://docs.conda.io/en/latest/miniconda.html";
        public const string MINIFORGE_RELEASE_PAGE_URL = "https://github.com/conda-forge/miniforge";
        public const string CONDA_DOCS_PAGE_URL = "https://vendor.example/conda";
        public const string CONDA_OFFICIAL_DOCS_PAGE_URL = "https://docs.conda.io/projects/conda/en/stable/";

        // Information message for situations when conda is enabled but the installation is not available
        public const string CONDA_ENVIRONMENT_INFORMATION = "This model uses conda environments, but no conda installation was found. Using local environment.";

        // The maximum time a conda command can run before it is terminated
        public const int CONDA_TIMEOUT_MILLISECONDS = 300000;

        // Settings and properties used for restricting command availability based on launch context
        public const string SETTING_SIMPLE_MODE = "PelbeRex_LibrarySimpleMode";
        /// <summary>
        /// The setting names begin "PelbeRex_", the same start as the internal sort columns. A
        /// StartsWith test on "PelbeRex_" alone therefore catches both kinds of name.
        /// </summary>
        public const string SETTING_SPATIAL_MP_CHILD_JOB = "PelbeRex_SpatialMPChildJob";
        public const string SETTING_MP_TOTAL_JOBS = "PelbeRex_MPTotalJobs";
        public const string LIBRARY_SETTING_IS_PARTIAL_LIBRARY = "PelbeRex_IsPartialLibrary";

        // Proj constants
        public const string SPATIAL_WGS84_WKT = "GEOGCS[\"WGS 84\",DATUM[\"WGS_1984\",SPHEROID[\"WGS 84\", 6378137, 298.257223563,AUTHORITY[\"EPSG\", \"7030\"]],AUTHORITY[\"EPSG\", \"6326\"]],PRIMEM[\"Greenwich\", 0,AUTHORITY[\"EPSG\", \"8901\"]],UNIT[\"degree\", 0.0174532925199433,AUTHORITY[\"EPSG\", \"9122\"]],AUTHORITY[\"EPSG\", \"4326\"]]";
        /// <summary>
        /// The WKT text above describes the WGS 84 geographic system, EPSG:4326. It uses an
        /// ellipsoid with semi-major axis 6378137 metres and inverse flattening 298.257223563, and
        /// degrees of 0.0174532925199433 radians, which is pi divided by 180. This constant instead
        /// names Web Mercator by its EPSG code rather than by WKT.
        /// </summary>
        public const string SPATIAL_WEB_MERCATOR = "EPSG:3857";

        // Forum topic and support URLs
        public const string ENABLE_LONG_FILE_PATH_SUPPORT_FORUM_POST_URL = "https://vendor.example/forums/topic/enabling-long-path-support-in-windows/";
    }
}
