/*
 * Internal run status values, implicitly numbered 0 to 4; None is the default.
 */
namespace PelbeRex.Core
{
    internal enum RunStatus
    {
        None,
        Failure,
        Warning,
        Success,
        Information
    }
}
