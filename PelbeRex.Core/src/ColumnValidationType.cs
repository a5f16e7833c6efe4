namespace PelbeRex.Core
{
    /// <summary>
    /// Specifies the column validation type
    /// </summary>
    public enum ColumnValidationType
    {
        /// <summary>
        /// Use this validation type if there is no
        /// check on the column data
        /// </summary>
        IsAnyValue = 0,

        /// <summary>
        /// Checks that the column values are whole numbers (integers)
        /// </summary>
        IsWholeNumber = 1,

        /// <summary>
        /// Checks that the column values are strings
        /// </summary>
        IsString = 2,

        /// <summary>
        /// Checks that the column values are decimals (i.e. not integers)
        /// </summary>
        IsDecimal = 3,

        /// <summary>
        /// Checks that the column values are dates
        /// </summary>
        IsDate = 4,

        /// <summary>
        /// Checks that the column values are unique (there are no duplicate values)
        /// </summary>
        IsUnique = 5,

        /// <summary>
        /// Checks that the column values are within a list of values specified when
        /// the <see cref="DataSheetColumn"/> object was created.
        /// </summary>
        IsList = 6,

        /// <summary>
        /// Checks that the column values are within a specific <see cref="DataSheet"/>.
        /// This column validation can be used to construct relations amongst 
        /// <see cref="DataSheet"/> objects.
        /// </summary>
        IsDataSheet = 7
    }
}
