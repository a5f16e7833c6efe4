using System;
using System.Drawing;

namespace PelbeRex.Excel
{
    /// <summary>
    /// Contains application-wide constants
    /// </summary>
    internal static class Constants
    {
        #region Public Members

        /// <summary>
        /// Maximum size of an Excel worksheet name
        /// </summary>
        public const int MAX_EXCEL_WKS_NAME = 31;

        /// <summary>
        /// Absolute maximum column width
        /// </summary>
        public const int XLTRANSFER_MAX_COLUMN_WIDTH = 70;

        /// <summary>
        /// Absolute maximum number of Excel rows
        /// </summary>
        public const int XLTRANSFER_EXCEL_MAX_ROWS = 1048575;

        /// <summary>
        /// The name of the worksheet where the versions of the components are saved
        /// </summary>
        public const string COMPONENT_VERSION_TABLE_NAME = "ComponentVersion";

        /// <summary>
        /// The name of the table column that cantains the name of the component
        /// </summary>
        public const string COMPONENT_VERSION_TABLE_NAME_COLUMN_NAME = "Name";

        /// <summary>
        /// The name of the table column that contains the version of the component
        /// </summary>
        public const string COMPONENT_VERSION_TABLE_VERSION_COLUMN_NAME = "Version";


        /// <summary>
        /// The name of the worksheet where the table will be stored that contains the component
        /// configurations.
        /// </summary>
        public const string COMPONENT_CONFIGURATION_WORKSHEET_NAME = "ComponentConfiguration";

        /// <summary>
        /// The name of the table column that contains the component's GUID
        /// </summary>
        public const string COMPONENT_CONFIGURATION_GUID_COLUMN_NAME = "GUID";

        /// <summary>
        /// The name of the table column that contains the component's version
        /// </summary>
        public const string COMPONENT_CONFIGURATION_VERSION_COLUMN_NAME = "Version";

        #endregion

        #region Internal Members

        /// <summary>
        /// Default Excel date format.  The transfer will use the date settings
        /// on the user's computer.  
        /// </summary>
        public const string XLTRANSFER_DEFAULT_EXCEL_DATE_FORMAT = "DD/MM/YYYY";

        /// <summary>
        /// The {0} placeholder takes the bound; fill it with string.Format before use.
        /// </summary>
        public const string INTEGER_GREATER_OR_EQUAL = "The value must be an integer greater than or equal to {0}";

        public const string DECIMAL_GREATER_OR_EQUAL = "The value must be a number greater than or equal to {0}";

        public const string INTEGER_GREATER_THAN = "The value must be an integer greater than {0}";

        public const string DECIMAL_GREATER_THAN = "The value must be a number greater than {0}";

        /// <summary>
        /// Takes two placeholders, {0} for the lower bound and {1} for the upper.
        /// </summary>
        public const string INTEGER_BETWEEN = "The value must be an integer between {0} and {1}";

        public const string DECIMAL_BETWEEN = "The value must be a number between {0} and {1}";

        /// <summary>
        /// {0} is the column and {1} is the table, in that order.
        /// </summary>
        public const string COLUMN_DOES_NOT_EXIST = "The column '{0}' does not belong to table '{1}'";

        /// <summary>
        /// Default integer number format
        /// </summary>
        public const string INTEGER_STRING_FORMAT = "N0";

        /// <summary>
        /// Default decimal number format
        /// </summary>
        public const string DECIMAL_STRING_FORMAT = "N1";

        /// <summary>
        /// error message
        /// </summary>
        public const string XLTRANSFER_COLUMN_DOES_NOT_EXIST = "The column does not exist in the specified table.";

        /// <summary>
        /// error message
        /// </summary>
        public const string XLTRANSFER_ADAPTER_NAME_NOT_VALID = "The adapter name is not valid.";

        /// <summary>
        /// error message
        /// </summary>
        public const string XLTRANSFER_AT_LEAST_ONE_ADAPTER = "There must be at least one registered transfer adapter.";

        /// <summary>
        /// error message
        /// </summary>
        public const string XLTRANSFER_COLUMN_DESCRIPTOR_NOT_VALID = "The column descriptor is not valid";

        /// <summary>
        /// error message
        /// </summary>
        public const string XLTRANSFER_COLUMN_HEADER_NOT_VALID = "\tThe column header is not valid.";

        /// <summary>
        /// error message
        /// </summary>
        public const string XLTRANSFER_COLUMN_NAME_NOT_VALID = "The column name is not valid.";

        /// <summary>
        /// error message
        /// </summary>
        public const string XLTRANSFER_CONFIG_WORKSHEET_NOT_FOUND = "The configuration worksheet was not found.";

        /// <summary>
        /// error message
        /// </summary>
        public const string XLTRANSFER_DATA_TABLE_NOT_VALID = "The DataTable is not valid.";

        /// <summary>
        /// error message
        /// </summary>
        public const string XLTRANSFER_DBNULL_NOT_ALLOWED = "'{0}' does not allow NULL for the column '{1}'.";

        /// <summary>
        /// error message
        /// </summary>
        public const string XLTRANSFER_DISPLAY_MEMBER_NOT_VALID = "The display member column is not valid.";

        /// <summary>
        /// error message
        /// </summary>
        public const string XLTRANSFER_DUPLICATE_LOOKUP_DISPLAYS = "There are duplicate display strings for '{0}' in the table '{1}'. ";

        /// <summary>
        /// error message
        /// </summary>
        public const string XLTRANSFER_DUPLICATE_LOOKUP_VALUES = "There are duplicate values for '{0}' in the table '{1}'. ";

        /// <summary>
        /// error message
        /// </summary>
        public const string XLTRANSFER_EDITING_WORKSHEET_MISSING = "The editing worksheet '{0}' was not found.";

        /// <summary>
        /// error message
        /// </summary>
        public const string XLTRANSFER_EDITING_WORKSHEET_NAME_NOT_VALID = "The Editing Worksheet name is not valid.";

        /// <summary>
        /// error message
        /// </summary>
        public const string XLTRANSFER_FORMULAS_NOT_ALLOWED = "\tFormulas are not allowed for Worksheet Table Mode.";

        /// <summary>
        /// error message
        /// </summary>
        public const string XLTRANSFER_IMPORT_DATA_RANGE_MISSING = "The import data range is missing: {0}\t";

        /// <summary>
        /// error message
        /// </summary>
        public const string XLTRANSFER_IMPORT_ERROR_MSG = "The following error occurred during import:";

        /// <summary>
        /// error message
        /// </summary>
        public const string XLTRANSFER_IMPORT_RESULTS_NOT_FOUND = "The requested import results were not found.";

        /// <summary>
        /// error message
        /// </summary>
        public const string XLTRANSFER_MANIFEST_WORKSHEET_NOT_FOUND = "The manifest worksheet was not found.";

        /// <summary>
        /// error message
        /// </summary>
        public const string XLTRANSFER_NO_REGISTERED_TRANSFER_ADAPTERS = "There are no registered transfer adapters.";

        /// <summary>
        /// error message
        /// </summary>
        public const string XLTRANSFER_NUM_ROWS_CANNOT_BE_ZERO = "You must have at least one row in your named range.";

        /// <summary>
        /// error message
        /// </summary>
        public const string XLTRANSFER_STARTING_COL_MUST_BE_GREATER = "The starting column must be greater than zero.";

        /// <summary>
        /// error message
        /// </summary>
        public const string XLTRANSFER_STARTING_ROW_MUST_BE_GREATER = "The starting row must be greater than zero.";

        /// <summary>
        /// error message
        /// </summary>
        public const string XLTRANSFER_STRING_REPLACEMENT_NOT_FOUND = "The value '{0}' could not be found for the column '{1}'.  Record ignored.";

        /// <summary>
        /// error message
        /// </summary>
        public const string XLTRANSFER_TABLE_NAME_NOT_VALID = "You must specify a name for all validation DataTables.";

        /// <summary>
        /// error message
        /// </summary>
        public const string XLTRANSFER_TEMPLATE_FILE_NAME_NOT_VALID = "The template file name is not valid.";

        /// <summary>
        /// error message
        /// </summary>
        public const string XLTRANSFER_TOO_MANY_DECIMAL_PLACES = "The maximum number of decimal places is 30.";

        /// <summary>
        /// error message
        /// </summary>
        public const string XLTRANSFER_TOO_MANY_ROWS_FOR_EXCEL = "'{0}' has too many rows for the currently installed version of Excel.";

        /// <summary>
        /// error message
        /// </summary>
        public const string XLTRANSFER_TRANSFER_FILE_NAME_NOT_VALID = "The transfer file name is not valid.";

        /// <summary>
        /// error message
        /// </summary>
        public const string XLTRANSFER_VALIDATION_TABLE_HAS_NO_ROWS = "The validation table has no rows.";

        /// <summary>
        /// error message
        /// </summary>
        public const string XLTRANSFER_VALUE_MEMBER_NOT_VALID = "The value member column is not valid.";

        /// <summary>
        /// Header text color
        /// </summary>
        public static Color XLTRANSFER_DEFAULT_HEADER_TEXT_COLOR = Color.Black;

        /// <summary>
        /// Header background color
        /// </summary>
        public static Color XLTRANSFER_DEFAULT_HEADER_BACKGROUND_COLOR = Color.LightGray;

        /// <summary>
        /// Header border color
        /// </summary>
        public static Color XLTRANSFER_DEFAULT_HEADER_BORDER_COLOR = Color.DarkGray;

        /// <summary>
        /// Default cell text color
        /// </summary>
        public static Color XLTRANSFER_DEFAULT_TEXT_COLOR = Color.Black;

        /// <summary>
        /// Default cell background color
        /// </summary>
        public static Color XLTRANSFER_DEFAULT_TEXT_BACKGROUND_COLOR = Color.White;

        /// <summary>
        /// Default data table name
        /// </summary>
        public const string XLTRANSFER_TRANSFER_TABLE_NAME = "TransferDataTable";

        /// <summary>
        /// Default manifest worksheet name
        /// </summary>
        public const string XLTRANSFER_MANIFEST_WORKSHEET_NAME = "Workbook Manifest";

        /// <summary>
        /// Default manifest table name
        /// </summary>
        public const string XLTRANSFER_MANIFEST_TABLE_NAME = "WorkbookManifest";

        /// <summary>
        /// Used to separate a list of strings in the manifest table.
        /// </summary>
        public const string XLTRANSFER_MANIFEST_SEPARATOR_STRING = ",";

        /// <summary>
        /// Column header for the reference name
        /// </summary>
        public const string XLTRANSFER_MANIFEST_NAME_COLUMN = "Name";

        /// <summary>
        /// Column header for the reference display name
        /// </summary>
        public const string XLTRANSFER_MANIFEST_DISPLAY_NAME_COLUMN = "Display Name";

        /// <summary>
        /// Column header for the reference type
        /// </summary>
        public const string XLTRANSFER_MANIFEST_REFERENCE_TYPE_COLUMN = "Reference Type";

        /// <summary>
        /// Column header for the data location
        /// </summary>
        public const string XLTRANSFER_MANIFEST_DATA_LOCATION_COLUMN = "Data Location";

        /// <summary>
        /// Column header for the column names 
        /// </summary>
        public const string XLTRANSFER_MANIFEST_COLUMN_NAMES_COLUMN = "Column Names";

        /// <summary>
        /// Table reference type
        /// </summary>
        public const string XLTRANSFER_MANIFEST_REFERENCE_TYPE_TABLE = "Table";

        /// <summary>
        /// Named Range reference type
        /// </summary>
        public const string XLTRANSFER_MANIFEST_REFERENCE_TYPE_RANGE = "Named Range";

        /// <summary>
        /// Worksheet reference type
        /// </summary>
        public const string XLTRANSFER_MANIFEST_REFERENCE_TYPE_WORKSHEET = "Worksheet";

        /// <summary>
        /// Worksheet name for Reference Type
        /// </summary>
        public const string XLTRANSFER_MANIFEST_REFERENCE_TYPE_COLUMN_NAME = "ReferenceType";

        /// <summary>
        /// Default table prefix
        /// </summary>
        public const string XLTRANSFER_EXCEL_TABLE_NAME_PREFIX = "Table_";

        /// <summary>
        /// Default range prefix
        /// </summary>
        public const string XLTRANSFER_EXCEL_RANGE_NAME_PREFIX = "Range_";
        #endregion
    }

}
