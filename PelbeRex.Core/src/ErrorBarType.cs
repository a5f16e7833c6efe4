/*
 * Internal enum of three error bar kinds; None is the default 0.
 */
namespace PelbeRex.Core
{
    internal enum ErrorBarType
    {
        None,
        MinMax,
        Percentile
    }
}
