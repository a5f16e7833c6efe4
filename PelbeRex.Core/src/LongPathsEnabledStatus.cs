/*
 * Internal three-way status for long paths; Yes is 0, the default value.
 */
namespace PelbeRex.Core
{
    internal enum LongPathsEnabledStatus
    {
        Yes = 0,
        No = 1,
        Undetermined = 2
    }
}
