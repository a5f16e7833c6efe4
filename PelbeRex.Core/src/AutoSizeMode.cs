namespace PelbeRex.Core
{
    /// <summary>
    /// Specifies how the width of a <see cref="DataSheetColumn"/>
    /// should be calculated.
    /// </summary>
    public enum AutoSizeMode
    {
        /// <summary>
        /// The width of a column does not automatically adjust.
        /// </summary>
        None = 0,

        /// <summary>
        /// The width of the column is adjusted to fill the display area of
        /// the <see cref="DataGridView"/> control.
        /// </summary>
        Fill = 1,

        /// <summary>
        /// The width of the column is adjusted to fit the contents of all cells
        /// in the column, including the column header cell.
        /// </summary>
        ColumnHeader = 2,

        /// <summary>
        /// The width of the column is adjusted to fit the contents of all cells
        /// in the column.
        /// </summary>
        AllCells = 3,

        /// <summary>
        /// The width of the column is adjusted to fit the contents of all displayed cells
        /// in the column, including the column header cell.
        /// </summary>
        DisplayedCells = 4,
    }
}
