/*
 * Internal multi-band grouping modes, implicitly numbered 0 through 4, with None as default.
 */
namespace PelbeRex.Core
{
    internal enum MultiBandGrouping
    {
        None,
        Iteration,
        Timestep,
        All,
        Undefined
    }
}
