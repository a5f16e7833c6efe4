namespace PelbeRex.Excel
{
    /// <summary>
    /// What a transfer column accepts; the values are Excel's (XlDVType), since they are cast to
    /// it for Validation.Add.
    /// </summary>
    internal enum ValidationType
    {
        AnyValue = 0,
        WholeNumber = 1,
        Decimal = 2
    }
}
