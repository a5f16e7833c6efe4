using System;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.Random;

namespace PelbeRex.Core
{
    /// <summary>
    /// Shared random source for sampling from the beta, gamma and normal distributions; the
    /// sampling itself is MathNet.Numerics'.
    /// </summary>
    internal static class SimpleRNG
    {
        private static SystemRandomSource s_Random = new SystemRandomSource();

        /// <summary>
        /// Reseeds the shared source from the system clock.
        /// </summary>
        public static void SetSeedFromSystemTime()
        {
            s_Random = new SystemRandomSource(unchecked((int)DateTime.Now.Ticks));
        }

        /// <summary>
        /// Sample from a beta distribution with shape parameters a and b.
        /// </summary>
        public static double GetBeta(double a, double b)
        {
            return Beta.Sample(s_Random, a, b);
        }

        /// <summary>
        /// Sample from a gamma distribution with the given shape and scale.
        /// </summary>
        public static double GetGamma(double shape, double scale)
        {
            // MathNet takes the rate, the inverse of the scale.
            return Gamma.Sample(s_Random, shape, 1.0 / scale);
        }

        /// <summary>
        /// Sample from a normal distribution with the given mean and standard deviation.
        /// </summary>
        public static double GetNormal(double mean, double standardDeviation)
        {
            return Normal.Sample(s_Random, mean, standardDeviation);
        }
    }
}
