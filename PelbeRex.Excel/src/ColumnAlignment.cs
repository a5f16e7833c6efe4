namespace PelbeRex.Excel
{
    /// <summary>
    /// Horizontal alignment of a transfer column; the values are Excel's (XlHAlign), since they
    /// are given to Range.HorizontalAlignment as they are.
    /// </summary>
    internal enum ColumnAlignment
    {
        Left = -4131,
        Center = -4108,
        Right = -4152
    }
}
