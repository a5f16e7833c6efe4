/*
 * Internal enum of two chart kinds, Line (default 0) and Column.
 */
namespace PelbeRex.Core
{
    internal enum ChartType
    {
        Line,
        Column
    }
}
