namespace PelbeRex.Core
{
    /// <summary>
    /// Specifies the data sheet validation type
    /// </summary>
    public enum DataSheetValidationType
    {
        /// <summary>
        /// Checks a <see cref="DataSheet"/> column and ensures the
        /// column values are unique compared to a related column in
        /// another <see cref="DataSheet"/>
        /// </summary>
        /// <remarks>
        /// This validation type ensures that the values in this column
        /// are not present in the a related <see cref="DataSheetColumn"/>
        /// column listed in the other <see cref="DataSheet"/>
        /// </remarks>
        Unique = 0,

        /// <summary>
        /// Checks a <see cref="DataSheet"/> column and ensures the
        /// column values are unique compared to a related column in
        /// another <see cref="DataSheet"/> or are null.
        /// </summary>
        UniqueOrNull = 1,

        /// <summary>
        /// Checks that the <see cref="DataSheet"/> column value is
        /// less than or equal to the value listed in a related column
        /// in another <see cref="DataSheet"/>.
        /// </summary>
        /// <remarks>
        /// In order for this validation type to be applied to a column
        /// in one <see cref="DataSheet"/>, another <see cref="DataSheet"/>
        /// must have a single row which contains the parent value for
        /// the column.
        /// </remarks>
        LessEqual = 2
    }
}
