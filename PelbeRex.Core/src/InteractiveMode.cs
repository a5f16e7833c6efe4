/*
 * Internal enum of two interactive modes, Pan (default 0) and Info.
 */
namespace PelbeRex.Core
{
    internal enum InteractiveMode
    {
        Pan,
        Info
    }
}
