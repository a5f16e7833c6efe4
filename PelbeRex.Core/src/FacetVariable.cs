/*
 * Internal enum of four facet variables, implicitly numbered 0 through 3.
 */
namespace PelbeRex.Core
{
    internal enum FacetVariable
    {
        Scenario,
        Indicator,
        Timestep,
        Spatial
    }
}
