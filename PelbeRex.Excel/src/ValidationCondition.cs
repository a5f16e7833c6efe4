namespace PelbeRex.Excel
{
    /// <summary>
    /// The condition of a transfer column's validation; the values are Excel's
    /// (XlFormatConditionOperator), since they are given to Validation.Add as they are.
    /// </summary>
    internal enum ValidationCondition
    {
        Between = 1,
        NotBetween = 2,
        Equal = 3,
        NotEqual = 4,
        Greater = 5,
        Less = 6,
        GreaterEqual = 7,
        LessEqual = 8
    }
}
