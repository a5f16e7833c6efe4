/*
 * Internal enum of three iteration kinds; MeanValue is the default 0.
 */
namespace PelbeRex.Core
{
    internal enum IterationType
    {
        MeanValue,
        SingleValue,
        AllValue
    }
}
