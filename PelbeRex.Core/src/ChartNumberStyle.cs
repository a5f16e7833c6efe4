/*
 * Internal chart number styles; the three date-time formats are pinned at 100 through 102.
 */
namespace PelbeRex.Core
{
    internal enum ChartNumberStyle
    {
        Number,
        Currency,
        Scientific,
        DateTime_yyyy_MM_dd = 100,
        DateTime_yyyy_MMM = 101,
        DateTime_MMM_dd = 102
    }
}
