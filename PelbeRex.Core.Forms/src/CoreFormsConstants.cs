/*
 * Gathers the forms layer's user-facing text, numeric limits, identifier strings and colors into
 * one internal holder, so callers read them by name instead of repeating literals. Strings and
 * integers are compile-time constants, and several strings are composite format strings with a
 * single {0} slot to fill with string.Format. Colors cannot be constants, so they are static
 * fields whose initializers run in textual order when the type is first used. The grid and tree
 * view active backgrounds copy an earlier menu color, which ties their values to that order.
 */
namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// Holds only const and static members, so every use goes through the type name and no instance
    /// is needed. Const values are copied into each call site at compile time, so code that uses
    /// them must be recompiled to see a changed value.
    /// </summary>
    internal class CoreFormsConstants
    {
        // Core
        public const int CHART_MAX_LINE_CHARTS = 36;
        public const int CHART_MAX_BARS_PER_COLUMN_CHART = 64;
        public const string CHART_DATA_TITLE = "Chart Data";
        public const string CHART_DATE_COLUMN_CAPTION = "Date";
        public const string CHART_TIMESTEP_COLUMN_CAPTION = "Timestep";
        public const string CHART_TIMESTEP_COLUMN_CAPTION_X = "X Axis";
        /// <summary>
        /// The two-letter tags EZ and OS are short markers rather than display text; any comparison
        /// against them needs exactly the same string, so changing a value changes what matches.
        /// </summary>
        public const string CHART_EMPTY_ZERO_TAG = "EZ";
        public const string OVERLAP_SERIES_TAG = "OS";
        public const string NEW_CHART_TITLE = "New Chart";
        public const string NEW_CHART_NAME_PREFIX = "Chart";
        public const string BLANK_ITEM_DISPLAY_NAME = "(Blank)";
        /// <summary>
        /// Both suffixes start with a space so they can be appended straight to a name: "Library"
        /// plus READ_ONLY_SUFFIX gives "Library [Read Only]".
        /// </summary>
        public const string READ_ONLY_SUFFIX = " [Read Only]";
        public const string PUBLISH_SUFFIX = " [Publish]";
        public const int FILEVIZ_PANEL_WIDTH_DEFAULT = 240;
        /// <summary>
        /// The minimum and maximum width percentages bound a range from one fifth to four times a
        /// base width; the minimum must stay below the maximum for that range to be non-empty.
        /// </summary>
        public const int FILEVIZ_WIDTH_MIN_PERCENTAGE = 20;
        public const int FILEVIZ_WIDTH_MAX_PERCENTAGE = 400;
        /// <summary>
        /// The zoom adjustment is a float, so arithmetic that combines it with the integer
        /// percentages above produces a float and needs a cast or rounding to get back to an int.
        /// </summary>
        public const float FILEVIZ_ZOOM_ADJUSTMENT = 1.5f;
        public const string CONFIRM_DELETE_CHARTS = "Are you sure you want to delete the selected charts?";
        public const string CONFIRM_DELETE_FILEVIZ_RECORDS = "Are you sure you want to delete the selected items?";
        /// <summary>
        /// The three panel-count messages cover zero, one and more. Only the third has a {0} slot,
        /// so string.Format(NUM_FILEVIZ_PANELS_MESSAGE_3, 5) gives "Up to 5 panels will be created
        /// based on your choices", while the first two are used as they stand.
        /// </summary>
        public const string NUM_FILEVIZ_PANELS_MESSAGE_1 = "0 panels will be created based on your choices";
        public const string NUM_FILEVIZ_PANELS_MESSAGE_2 = "1 panel will be created based on your choices";
        public const string NUM_FILEVIZ_PANELS_MESSAGE_3 = "Up to {0} panels will be created based on your choices";

        /// <summary>
        /// Messages that contain \r\n\r\n show a blank line between their two paragraphs when
        /// displayed in a message box or multi-line control.
        /// </summary>
        public const string ERROR_CHART_NO_SCENARIOS = "Cannot create a chart because no applicable result scenarios are selected.\r\n\r\nPlease review the selected scenarios in the Results toolbar.";
        public const string ERROR_CHART_NO_DESCRIPTORS = "Please select at least one variable from the chart criteria and then press the Apply button.  Note that you may also need to review your Disaggregate By and Include Data For selections.";
        public const string ERROR_CHART_MAX_LINE_CHARTS_EXCEEDED = "The number of charts cannot exceed {0}.  Please review your selections in the chart criteria and try again.\r\n\r\nNote that the total charts that will be created based on your selections is shown on the status bar for this chart.";
        public const string ERROR_CHART_MAX_COLUMN_CHART_COLUMNS_EXCEEDED = "The number of columns per chart cannot exceed {0}.  Please review your selections in the chart criteria and try again.\r\n\r\nNote that the total charts that will be created based on your selections is shown on the status bar for this chart.";
        public const string ERROR_CHART_PERCENTAGE_VALUES_NOT_VALID = "The percentages were not valid based on the iterations for the active scenarios.\r\nThe minimum and maximum allowable values will be used.";
        /// <summary>
        /// The two unhandled-exception texts end in a colon and have no {0} slot, so the error
        /// detail has to be appended after them rather than formatted in.
        /// </summary>
        public const string ERROR_CHART_UNHANDLED_EXCEPTION = "The following error occurred while creating the charts:";
        public const string ERROR_FILEVIZ_NO_SCENARIOS = "Cannot create a visualization because no applicable result scenarios are selected.\r\n\r\nPlease review the selected scenarios in the Results toolbar.";
        public const string ERROR_FILEVIZ_NO_DESCRIPTORS = "Please select at least one variable from the criteria and then press the Apply button.";
        public const string ERROR_FILEVIZ_UNHANDLED_EXCEPTION = "The following error occurred while creating the visualizations:";
        public const string ERROR_AUTO_GROUP_NAME_NOT_VALID = "VARIABLE NAME NOT VALID";
        /// <summary>
        /// Each of the three iteration messages takes the scenario name in a {0} slot inside single
        /// quotes; formatting with Base gives "... for Scenario 'Base'."
        /// </summary>
        public const string ERROR_MIN_ITERATION_NOT_FOUND = "The minimum iteration could not be determined for Scenario '{0}'.";
        public const string ERROR_MAX_ITERATION_NOT_FOUND = "The maximum iteration could not be determined for Scenario '{0}'.";
        public const string ERROR_MIN_ITERATION_GREATER = "The minimum iteration is greater than the maximum iteration for Scenario '{0}'.";
        public const string ERROR_NO_COLORS = "Some raster image variables do not have colors defined.  Please review your project data.";

        public const string TOOLTIP_NO_COLORS = "This raster image variable does not have colors defined. Please review your project data.";
        /// <summary>
        /// Four of these tooltips take one argument in {0}. The two no-data texts place it after
        /// "iteration, and", while the two REQUIRED texts place it after "a", so the argument has
        /// to read as a noun in both positions. TOOLTIP_NO_COLORS, TOOLTIP_FILE_MISSING and
        /// TOOLTIP_ITERATION_REQUIRED have no slot.
        /// </summary>
        public const string TOOLTIP_NO_DATA = "No data found for this variable, iteration, and {0}. Please review your output options.";
        public const string TOOLTIP_FILE_MISSING = "The raster or image file for this variable was not found.";
        public const string TOOLTIP_NO_DATA_POSSIBLE = "No data is possible for this image variable, iteration, and {0}.";
        public const string TOOLTIP_ITERATION_REQUIRED = "This image variable requires an iteration.";
        public const string TOOLTIP_TIMESTEP_REQUIRED = "This image variable requires a {0}.";
        public const string TOOLTIP_ITERATION_AND_TIMESTEP_REQUIRED = "This image variable requires an iteration and a {0}.";

        public const string ALL_ITEMS_NODE_NAME = "(All)";
        public const string DISAGGREGATE_GROUP_NODE_NAME = "Disaggregate By";
        public const string INCLUDE_DATA_GROUP_NODE_NAME = "Include Data For";
        public const string TRANSFORMER_GROUP_NODE_NAME = "Stages";
        public const string STATUS_READY = "Ready";

        // App
        public const int DEFAULT_SPLITTER_WIDTH = 4;

        // Core
        public const string EXCEL_DATA_PROVIDER_NAME = "excel";

        // ModelingLibrary
        public const string LIBRARY_OBJECT_FOLDER = "folder";
        /// <summary>
        /// Like the folder value above, these lowercase object names are identifiers rather than
        /// display text, so comparisons against them are case-sensitive unless the comparing code
        /// chooses otherwise.
        /// </summary>
        public const string LIBRARY_OBJECT_PROJECT = "project";
        public const string LIBRARY_OBJECT_SCENARIO = "scenario";
        public const string LIBRARY_EXPLORER_DEPENDENCIES_FOLDER_NAME = "Dependencies";
        /// <summary>
        /// The merged folder name is the plain dependencies name plus " [Merged]", in the same
        /// bracketed style as READ_ONLY_SUFFIX and PUBLISH_SUFFIX. It is a separate literal, so
        /// renaming one does not rename the other.
        /// </summary>
        public const string LIBRARY_EXPLORER_DEPENDENCIES_MERGED_FOLDER_NAME = "Dependencies [Merged]";
        /// <summary>
        /// The prefix ends with a space so it can be placed straight in front of a name, for
        /// example "[Load failed] MyLibrary".
        /// </summary>
        public const string LOAD_FAILED_PREFIX = "[Load failed] ";
        public const string SUMMARY_DISPLAY_NAME = "Summary";
        public const string GENERAL_DISPLAY_NAME = "General";
        public const string DATASOURCES_DISPLAY_NAME = "Datasheets";
        public const string PACKAGES_DISPLAY_NAME = "Packages";

        // Core
        public const string IS_COLOR_COLUMN_ATTRIBUTE = "isColor";
        /// <summary>
        /// Both attribute names are lowercase camel-case keys; as plain strings, they must match
        /// character for character wherever they are looked up.
        /// </summary>
        public const string IS_AUTO_GROUP_ATTRIBUTE = "autoGroup";

        // ModelingLibrary
        public const string CLIPBOARD_FORMAT_LIBRARY_EXPLORER = "LibraryExplorerClipboardFormat";
        /// <summary>
        /// Clipboard format names must be identical on the copying and pasting sides. The data
        /// sheet value is only a prefix, so a longer name is built from it, and any check on a
        /// paste has to compare the full built name.
        /// </summary>
        public const string CLIPBOARD_FORMAT_DATA_SHEET_PREFIX = "PelbeRex_DataSheetClipboardFormat";
        /// <summary>
        /// This drag-drop name is an ordinary string written as a fully qualified type name; the
        /// compiler does not tie it to any type, so moving or renaming a type does not update it.
        /// </summary>
        public const string LIBRARY_EXPLORER_DRAG_DROP_CLASS_NAME = "PelbeRex.Core.Forms.LibraryExplorerDropData";

        // Core
        public const string RUN_MONITOR_TAG = "ssim-taskmonitor-tag";

        // Core
        public const int EXCEL_MAX_FILENAME_LENGTH = 218;
        /// <summary>
        /// The import and export filters use the file dialog Filter syntax of a description, a
        /// pipe, then a pattern, and both accept only .xlsx files. EXCEL_MAX_FILENAME_LENGTH above
        /// is a character count.
        /// </summary>
        public const string EXCEL_IMPORT_FILTER = "Excel Files (*.xlsx)|*.xlsx";
        public const string EXCEL_EXPORT_FILTER = "Excel Files (*.xlsx)|*.xlsx";

        // Core
        public const string SYSTEM_AUTO_GROUP_SEPARATOR_STRING = "-";
        /// <summary>
        /// Replacing a literal dash with the escape text turns "a-b" into "a{dash}b", which
        /// splitting on the separator no longer breaks apart.
        /// </summary>
        public const string SYSTEM_AUTO_GROUP_ESC_SEPARATOR_STRING = "{dash}";
        /// <summary>
        /// The char form must keep the same dash as the string form above, so that string-based and
        /// char-based overloads such as Split behave alike; if one is changed, the other must
        /// change with it.
        /// </summary>
        public const char SYSTEM_AUTO_GROUP_SEPARATOR_CHAR = '-';

        // Command Text (Library Explorer)
        public const string CMDTXT_CUT = "Cut";
        public const string CMDTXT_COPY = "Copy";
        public const string CMDTXT_PASTE = "Paste";
        public const string CMDTXT_PASTE_SPECIAL = "Paste Special...";
        public const string CMDTXT_REMOVE = "Remove";
        public const string CMDTXT_GOTO = "Go To";
        public const string CMDTXT_DELETE = "Delete";
        public const string CMDTXT_DELETE_ALL = "Delete All";
        public const string CMDTXT_DELETE_RESULTS = "Delete Results";
        public const string CMDTXT_SELECT_ALL = "Select All";
        public const string CMDTXT_RENAME = "Rename...";
        public const string CMDTXT_BACKUP_LIBRARY = "Backup";
        public const string CMDTXT_SETREADONLY = "Read Only";
        public const string CMDTXT_MERGE_DEPENDENCIES = "Merge Dependencies";
        public const string CMDTXT_LITE_FOLDER = "Tag for Publication";
        public const string CMDTXT_IMPORT = "Import...";
        public const string CMDTXT_EXPORT = "Export...";
        public const string CMDTXT_EXPORT_ALL = "Export All...";
        /// <summary>
        /// Four command texts here read Open, so the caption alone does not tell the library,
        /// default library, project and scenario commands apart; identify a command by its
        /// constant, not its caption.
        /// </summary>
        public const string CMDTXT_EDIT_LIBRARY = "Open";
        public const string CMDTXT_EDIT_LIBRARY_DEFAULT = "Open";
        public const string CMDTXT_NEW_FOLDER = "Folder...";
        public const string CMDTXT_NEW_PROJECT = "Project...";
        public const string CMDTXT_EDIT_PROJECT = "Open";
        public const string CMDTXT_NEW_SCENARIO = "Scenario...";
        public const string CMDTXT_EDIT_SCENARIO = "Open";
        public const string CMDTXT_RUN = "Run";
        public const string CMDTXT_SNAPSHOT = "Snapshot";
        public const string CMDTXT_RUN_LOG = "Run Log";
        public const string CMDTXT_RUN_SCHEDULE = "Schedule...";
        public const string CMDTXT_CANCEL_RUN = "Cancel";
        public const string CMDTXT_ADD_TO_RESULTS = "Add to Results";
        public const string CMDTXT_REMOVE_FROM_RESULTS = "Remove from Results";

        // App colors
        internal static System.Drawing.Color COLOR_READONLY = System.Drawing.Color.FromArgb(232, 232, 232);
        internal static System.Drawing.Color COLOR_CHILD_WINDOW_BACKGROUND = System.Drawing.Color.FromArgb(243, 242, 240);
        internal static System.Drawing.Color COLOR_RUN_MONITOR_PROGRESS = System.Drawing.Color.FromArgb(6, 176, 37);
        /// <summary>
        /// Same RGB as COLOR_READONLY, but a separate field. The grid and tree view inactive
        /// backgrounds also repeat 232,232,232 independently, so changing one does not change the
        /// others.
        /// </summary>
        internal static System.Drawing.Color COLOR_STATUS_STRIP_BACKGROUND = System.Drawing.Color.FromArgb(232, 232, 232);
        internal static System.Drawing.Color COLOR_COMPOSITE_HIGHLIGHT = System.Drawing.Color.FromArgb(252, 232, 230);
        internal static System.Drawing.Color COLOR_EXTDATA_HIGHLIGHT = System.Drawing.Color.LemonChiffon;
        internal static System.Drawing.Color COLOR_LIGHT_GRAY_BORDER = System.Drawing.Color.FromArgb(198, 197, 216);
        internal static System.Drawing.Color COLOR_WARNING_STRIP = System.Drawing.Color.FromArgb(253, 233, 156);
        internal static System.Drawing.Color COLOR_TOOLBAR_DARK_BACKGROUND = System.Drawing.Color.FromArgb(214, 219, 233);
        internal static System.Drawing.Color COLOR_APPLICATION_BACKGROUND = System.Drawing.Color.FromArgb(243, 243, 243);
        internal static System.Drawing.Color COLOR_CONTAINER_BORDER = System.Drawing.Color.Gainsboro;

        // TabControl
        internal static System.Drawing.Color TAB_CONTROL_SELECTED_FORE_COLOR = System.Drawing.Color.Black;
        internal static System.Drawing.Color TAB_CONTROL_DESELECTED_FORE_COLOR = System.Drawing.Color.Black;
        internal static System.Drawing.Color TAB_CONTROL_SELECTED_BACK_COLOR = System.Drawing.Color.White;
        internal static System.Drawing.Color TAB_CONTROL_DESELECTED_BACK_COLOR = System.Drawing.Color.FromArgb(236, 236, 236);

        // Multiprocessing
        internal static System.Drawing.Color COLOR_MULTIPROCESSING_BACKGROUND = System.Drawing.Color.FromArgb(253, 244, 191);
        internal static System.Drawing.Color COLOR_MULTIPROCESSING_BORDER_HIGHLIGHT = System.Drawing.Color.FromArgb(255, 178, 102);

        // Menu
        internal static System.Drawing.Color COLOR_MENU_STRIP_BACKGROUND = System.Drawing.Color.White;
        /// <summary>
        /// The top-level menu highlight shares 223,236,249 with the two tool strip highlights.
        /// </summary>
        internal static System.Drawing.Color COLOR_MENU_STRIP_TOP_LEVEL_HIGHLIGHT = System.Drawing.Color.FromArgb(223, 236, 249);
        internal static System.Drawing.Color COLOR_MENU_ITEM_FOREGROUND = System.Drawing.Color.Black;
        internal static System.Drawing.Color COLOR_MENU_ITEM_SELECTED_BACKGROUND = System.Drawing.Color.FromArgb(205, 230, 247);

        // Toolstrip
        internal static System.Drawing.Color COLOR_TOOL_STRIP_BACKGROUND = System.Drawing.Color.White;
        internal static System.Drawing.Color COLOR_TOOL_STRIP_BACKGROUND_HIGHLIGHT = System.Drawing.Color.FromArgb(223, 236, 249);
        internal static System.Drawing.Color COLOR_TOOL_STRIP_BORDER_HIGHLIGHT = System.Drawing.Color.Gray;
        internal static System.Drawing.Color COLOR_TOOL_STRIP_BUTTON_HIGHLIGHT = System.Drawing.Color.FromArgb(223, 236, 249);

        // Grid
        internal static System.Drawing.Color COLOR_GRID_ROW_FOREGROUND_ACTIVE = System.Drawing.Color.Black;
        /// <summary>
        /// Reads COLOR_MENU_ITEM_SELECTED_BACKGROUND, which must be declared above this line
        /// because static initializers run top to bottom; moved below, it would copy the default
        /// empty Color. Color is a struct, so the value is copied once, and assigning the menu
        /// field later leaves this one unchanged.
        /// </summary>
        internal static System.Drawing.Color COLOR_GRID_ROW_BACKGROUND_ACTIVE = CoreFormsConstants.COLOR_MENU_ITEM_SELECTED_BACKGROUND;
        internal static System.Drawing.Color COLOR_GRID_ROW_FOREGROUND_INACTIVE = System.Drawing.Color.Black;
        internal static System.Drawing.Color COLOR_GRID_ROW_BACKGROUND_INACTIVE = System.Drawing.Color.FromArgb(232, 232, 232);
        internal static System.Drawing.Color COLOR_GRID_LINE = System.Drawing.Color.FromArgb(208, 215, 229);
        internal static System.Drawing.Color COLOR_GRID_EXTFILE_HIGHLIGHT = System.Drawing.Color.FromArgb(132, 172, 221);
        internal static System.Drawing.Color COLOR_GRID_ERROR_MENU_ITEM_SELECTED = System.Drawing.Color.FromArgb(253, 244, 191);
        /// <summary>
        /// The error menu text and the error cell outline both use 244,200,112.
        /// </summary>
        internal static System.Drawing.Color COLOR_GRID_ERROR_MENU_TEXT = System.Drawing.Color.FromArgb(244, 200, 112);
        internal static System.Drawing.Color COLOR_GRID_SELECTED_CELL_OUTLINE_NORMAL = System.Drawing.Color.SlateGray;
        internal static System.Drawing.Color COLOR_GRID_SELECTED_CELL_OUTLINE_ERROR = System.Drawing.Color.FromArgb(244, 200, 112);
        internal static System.Drawing.Color COLOR_GRID_HEADER_BACKGROUND = System.Drawing.Color.White;
        internal static System.Drawing.Color COLOR_GRID_HEADER_BACKGROUND_HIGHLIGHT = System.Drawing.Color.FromArgb(217, 235, 249);

        // Treeview
        internal static System.Drawing.Color COLOR_TREEVIEW_FOREGROUND_ACTIVE = System.Drawing.Color.Black;
        /// <summary>
        /// Has the same dependency as the grid row active background: it relies on declaration
        /// order and copies the menu color once, at type initialization.
        /// </summary>
        internal static System.Drawing.Color COLOR_TREEVIEW_BACKGROUND_ACTIVE = CoreFormsConstants.COLOR_MENU_ITEM_SELECTED_BACKGROUND;
        internal static System.Drawing.Color COLOR_TREEVIEW_FOREGROUND_INACTIVE = System.Drawing.Color.Black;
        internal static System.Drawing.Color COLOR_TREEVIEW_BACKGROUND_INACTIVE = System.Drawing.Color.FromArgb(232, 232, 232);
    }
}
