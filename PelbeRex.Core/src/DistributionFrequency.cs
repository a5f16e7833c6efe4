namespace PelbeRex.Core
{
    /// <summary>
    /// Specifies how the <see cref="StochasticElement"/> values are set.
    /// </summary>
    public enum DistributionFrequency
    {
        /// <summary>
        /// Fire once when the model runs.
        /// </summary>
        Always,

        /// <summary>
        /// Fire on each iteration.
        /// </summary>
        Iteration,

        /// <summary>
        /// Fire on each timestep
        /// </summary>
        Timestep
    }
}
