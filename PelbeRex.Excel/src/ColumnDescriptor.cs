using System.Drawing;

namespace PelbeRex.Excel
{
    /// <summary>
    /// Describes how one data column appears on a worksheet: heading, alignment, colours, number
    /// format, visibility and entry validation. Defaults are left-aligned cells, centred header,
    /// any value allowed, and visible.
    /// </summary>
    internal class ColumnDescriptor
    {
        #region Private Fields

        /// <summary>
        /// Doubles as the key in ColumnDescriptorCollection, so renaming it while it is in a
        /// collection leaves the collection's lookup key stale.
        /// </summary>
        private string _columnName;
        private string _headerText;
        private ColumnAlignment _columnAlignment = ColumnAlignment.Left;
        private ColumnAlignment _headerAlignment = ColumnAlignment.Center;
        private string _errorMessage;
        private ValidationTable _validationTable;
        private ValidationType _validationType = ValidationType.AnyValue;
        /// <summary>
        /// Set only by the ValidationCondition setter, so a condition counts as given only after
        /// that setter has run at least once, even if it was assigned the default Equal.
        /// </summary>
        private bool _hasValidationCondition;
        private ValidationCondition _validationCondition = ValidationCondition.Equal;
        private string _validationFormula1;
        private string _validationFormula2;
        private bool _useCustomColors;
        /// <summary>
        /// Starts from the shared defaults, so turning on UseCustomColors without setting colours
        /// still gives the default text and background colours.
        /// </summary>
        private Color _customBackgroundColor = Constants.XLTRANSFER_DEFAULT_TEXT_BACKGROUND_COLOR;
        private Color _customTextColor = Constants.XLTRANSFER_DEFAULT_TEXT_COLOR;
        private string _numberFormat;
        private bool _isVisible = true;

        #endregion

        public override string ToString()
        {
            // Shows the header text rather than the column name, so lists and debug views show
            // what the user sees on the sheet.
            return _headerText;
        }
        #region Public Constructors

        /// <summary>
        /// Constructor for ColumnDescriptor
        /// </summary>
        /// <param name="columnName">The name of the column</param>
        public ColumnDescriptor(string columnName) :
            this(columnName, columnName) { }

        /// <summary>
        /// Constructor for ColumnDescriptor
        /// </summary>
        /// <param name="columnName">The name of the column</param>
        /// <param name="columnHeaderText">The display name of the column</param>
        public ColumnDescriptor(string columnName, string columnHeaderText)
        {
            // The column name must be the actual name of the column and must be valid
            Utilities.VALIDATE_STRING(columnName, Constants.XLTRANSFER_COLUMN_NAME_NOT_VALID);
            // Stored only after validation, so an invalid name throws before any field is set.
            _columnName = columnName;

            // Both, the header name and column name must be valid
            if (columnHeaderText == null)
            {
                // A null header falls back to the column name, so the one-argument constructor
                // shows the raw column name as the heading.
                _headerText = columnName;
            }
            else
            {
                // Only a non-null header is validated. The column name was already checked above,
                // so the fallback needs no second check.
                Utilities.VALIDATE_STRING(columnHeaderText, Constants.XLTRANSFER_COLUMN_HEADER_NOT_VALID);
                _headerText = columnHeaderText;
            }
        }

        #endregion

        #region Internal Properties

        /// <summary>
        /// The name of the column found in the table
        /// </summary>
        internal string ColumnName
        {
            get { return _columnName; }
            // No validation here, unlike the constructor, so any string, including null, can be
            // stored through this setter.
            set { _columnName = value; }
        }

        /// <summary>
        /// The column header string for the Excel worksheet
        /// </summary>
        internal string HeaderText
        {
            get { return _headerText; }
            // Also unvalidated, so ToString can return whatever is set here.
            set { _headerText = value; }
        }

        /// <summary>
        /// The validation table for this column
        /// </summary>
        internal ValidationTable ValidationTable
        {
            get { return _validationTable; }
            set { _validationTable = value; }
        }

        /// <summary>
        /// The data entry restriction type for the column
        /// </summary>
        internal ValidationType ValidationType
        {
            get { return _validationType; }
            set { _validationType = value; }
        }

        /// <summary>
        /// Indicates whether a data validation condition has been provided
        /// </summary>
        internal bool HasValidationCondition
        {
            // Read-only. It goes true the first time ValidationCondition is set and is never
            // cleared.
            get { return _hasValidationCondition; }
        }

        /// <summary>
        /// The data validation condition
        /// </summary>
        internal ValidationCondition ValidationCondition
        {
            get { return _validationCondition; }
            set
            {
                _validationCondition = value;
                // Any assignment marks a condition as given, even when it equals the current
                // value.
                _hasValidationCondition = true;
            }
        }

        /// <summary>
        /// The minimum allowed value
        /// </summary>
        internal string ValidationFormula1
        {
            // Held as text, so it can be a literal or a formula; the summary's "minimum" reading
            // fits only conditions that use a lower bound.
            get { return _validationFormula1; }
            set { _validationFormula1 = value; }
        }

        /// <summary>
        /// The maximum allowed value
        /// </summary>
        internal string ValidationFormula2
        {
            // Second bound; only meaningful for two-bound conditions such as between.
            get { return _validationFormula2; }
            set { _validationFormula2 = value; }
        }

        /// <summary>
        /// Indicates whether custom colors should be used
        /// </summary>
        internal bool UseCustomColors
        {
            get { return _useCustomColors; }
            set { _useCustomColors = value; }
        }

        /// <summary>
        /// The cell background color for the column
        /// </summary>
        internal Color CustomBackgroundColor
        {
            get { return _customBackgroundColor; }
            set { _customBackgroundColor = value; }
        }

        /// <summary>
        /// The text color for the cells in the column
        /// </summary>
        internal Color CustomTextColor
        {
            get { return _customTextColor; }
            set { _customTextColor = value; }
        }

        /// <summary>
        /// The horizontal alignment for the column header
        /// </summary>
        internal ColumnAlignment HeaderAlignment
        {
            get { return _headerAlignment; }
            set { _headerAlignment = value; }
        }

        /// <summary>
        /// The horizontal alignment for the column entries
        /// </summary>
        public ColumnAlignment ColumnAlignment
        {
            get { return _columnAlignment; }
            set { _columnAlignment = value; }
        }

        /// <summary>
        /// The restriction message if data entry does not meet requirements
        /// </summary>
        internal string ErrorMessage
        {
            get { return _errorMessage; }
            set { _errorMessage = value; }
        }

        /// <summary>
        /// The Excel number format for the column
        /// </summary>
        public string NumberFormat
        {
            get { return _numberFormat; }
            set { _numberFormat = value; }
        }

        /// <summary>
        /// Indicates whether the column data should display in the Excel worksheet
        /// </summary>
        internal bool IsVisible
        {
            get { return _isVisible; }
            set { _isVisible = value; }
        }

        #endregion
    }
}
