/*
 * Internal data search result codes with explicit values 0 to 6, where 0 is OK and the default.
 */
namespace PelbeRex.Core
{
    internal enum DataSearchResult
    {
        OK = 0,
        NoData = 1,
        FileMissing = 2,
        TimestepRequired = 3,
        IterationRequired = 4,
        IterationAndTimestepRequired = 5,
        NoDataPossible = 6
    }
}
