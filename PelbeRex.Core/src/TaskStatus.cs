/*
 * Internal task states, implicitly numbered 0 to 6, with None as the default.
 */
namespace PelbeRex.Core
{
    internal enum TaskStatus
    {
        None,
        Running,
        Canceled,
        Failure,
        Success,
        Warning,
        Information
    }
}
