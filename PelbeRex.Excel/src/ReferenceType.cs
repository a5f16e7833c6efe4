namespace PelbeRex.Excel
{
    /// <summary>
    /// Where a transfer adapter's data sits in the workbook: an Excel table, a named range, or a
    /// worksheet from its starting cell.
    /// </summary>
    internal enum ReferenceType
    {
        Table,
        NamedRange,
        Worksheet
    }
}
