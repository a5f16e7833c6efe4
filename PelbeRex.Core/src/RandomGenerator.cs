using System;

using MathNet.Numerics.Distributions;
using MathNet.Numerics.Random;


namespace PelbeRex.Core
{
    /// <summary>
    /// Contains methods for retrieving random numbers for a variety of purposes.
    /// The random number sequence can be made reproducible by seeding.  Note:
    /// the approach to seeding is not thread safe.
    /// </summary>
    public class RandomGenerator
	{
        #region Private variables

        /// <summary>
        /// This is the seed for m_Random only.
        /// </summary>
        private int m_Seed; //servers as ID for seeding

        private System.Random m_Random;

        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        public RandomGenerator()
		{
            //Get a seed; an integer in the range [0, int.Max)
            m_Seed = RandomSeed.Robust();

            // Initialize the pseudo-random number generator
            SeedRandomNumberGenerator(m_Seed);
        }

        #endregion

        #region Public members

		/// <summary>
		/// The System.Random object underlying this generator.
		/// </summary>
		public Random Random
		{
			get { return m_Random; }
		}

		/// <summary>
		/// Returns a random value in the range [0, int.MaxValue).
		/// </summary>
		/// <returns>A random value.</returns>
		public int GetNextInteger()
		{
			// For the overloads below, System.Random throws ArgumentOutOfRangeException when
			// maxValue is negative or minValue exceeds maxValue. When the two are equal, it
			// returns minValue.
			return m_Random.Next(); 
		}

		/// <summary>
		/// Returns a random value in the range [0, <paramref name="maxValue"/>).
		/// </summary>
		/// <param name="maxValue">The maximum value that will be returned.</param>
		/// <returns>A random value.</returns>
		public int GetNextInteger(int maxValue)
		{
			return m_Random.Next(maxValue);
		}

		/// <summary>
		/// Returns a random value in the range [<paramref name="minValue"/>, <paramref name="maxValue"/>).
		/// </summary>
		/// <param name="minValue">The minimum value that will be returned.</param>
		/// <param name="maxValue">The maximum value that will be returned.</param>
		/// <returns>A random value.</returns>
		public int GetNextInteger(int minValue, int maxValue)
		{
			return m_Random.Next(minValue, maxValue);
		}
		public double GetNextDouble()
		{
			return m_Random.NextDouble();
		}
        
        /// <summary>
        /// Get the next random number from a uniform distribution.
        /// </summary>
        /// <param name="minValue"></param>
        /// <param name="maxValue"></param>
        /// <returns></returns>
        public double GetUniformDouble(double minValue, double maxValue)
		{            
            return ScaleInterval(minValue, maxValue);
		}

        /// <summary>
        /// Tests if a beta distribution is available for sampling based
        /// on specified parameter values.
        /// </summary>
        /// <param name="mean"></param>
        /// <param name="standardDeviation"></param>
        /// <param name="minimum"></param>
        /// <param name="maximum"></param>
        /// <returns></returns>
        public bool CanGetRandomBeta(double mean, double standardDeviation, double minimum, double maximum)
        {
            return IsBetaAvailable(mean, standardDeviation, minimum, maximum);
        }

		/// <summary>
		/// Used linear transformation of the SimpleRNG.GetBeta() function to
		/// return a random beta generated from a beta having the specified parameters.
		/// </summary>
		/// <param name="mean"></param>
		/// <param name="standardDeviation"></param>
		/// <param name="minimum"></param>
		/// <param name="maximum"></param>
		/// <returns></returns>
		public double GetRandomBeta(double mean, double standardDeviation, double minimum, double maximum)
		{
			return GetBeta(mean, standardDeviation, minimum, maximum);
        }

        /// <summary>
        /// Tests if a gamma distribution is available for sampling based
        /// on specified parameter values.
        /// </summary>
        /// <param name="mean"></param>
        /// <param name="standardDeviation"></param>
        /// <param name="minimum"></param>
        /// <param name="maximum"></param>
        /// <returns></returns>
        public bool CanGetRandomGamma(double mean, double standardDeviation, double minimum, double maximum)
        {
            return IsGammaAvailable(mean, standardDeviation, minimum, maximum);
        }

        /// <summary>
        /// Returns a random number from a gamma distribution having the specified
        /// shape parameters.
        /// </summary>
        /// <param name="mean"></param>
        /// <param name="standardDeviation"></param>
        /// <param name="minimum"></param>
        /// <param name="maximum"></param>
        /// <returns></returns>
        public double GetRandomGamma(double mean, double standardDeviation, double? minimum, double? maximum)
		{
            return GetGamma(mean, standardDeviation, minimum, maximum);
        }

		/// <summary>
		/// Returns a random number from a normal probability distribution with
		/// specified mean and std. deviation.
		/// </summary>
		/// <param name="mean"></param>
		/// <param name="standardDeviation"></param>
		/// <returns></returns>
		public double GetRandomNormal(double mean, double standardDeviation, double? minimum, double? maximum)
		{
            return GetNormal(mean, standardDeviation, minimum, maximum);
        }
        
        public double GetRandomBinomial(double probability, int totalTrials)
        {
            // The Binomial is built without a random source, so its draws do not come from
            // m_Random. It throws for a probability outside [0, 1] or for negative trials.
            Binomial b = new Binomial(probability, totalTrials);
            return b.Sample();
        }

        #endregion

        #region Private & Static functions

        /// <summary>
        /// Seed the random number generator.
        /// </summary>
        /// <param name="seed"></param>
        private void SeedRandomNumberGenerator(int seed)
        {
            m_Random = new System.Random(m_Seed);
            SimpleRNG.SetSeedFromSystemTime();
        }

        /// <summary>
		/// Rescale from [0,1) to another range without bias.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		private double ScaleInterval(double a, double b)
		{
            // This maps [0, 1) onto [a, b) when a < b. For example, a = 2, b = 5 and a draw of 0.5
            // give 3.5.
            return GetNextDouble() * (b - a) + a;
		}

		#endregion

        #region Beta & Gamma

        /// <summary>
		/// Tests whether a beta distribution with specified mean and standard deviation can be sampled.
		/// For details see, https://en.wikipedia.org/wiki/Beta_distribution.
		/// </summary>
		/// <param name="m"></param>
		/// <param name="sd"></param>
		/// <param name="min"></param>
		/// <param name="max"></param>
		/// <returns></returns>
		private static bool IsBetaAvailable(double m, double sd, double min, double max)
		{
			// Just to make sure.
			if (m < min || m > max)
			{
				return false;
			}
			
            // Handle the special case of delta distribution
			if (max <= min)
			{
				return false;
			}

            // Light checks
            if (sd <= 0.0) return false; //catch zeros here

            // Rescale

            sd = sd / (max - min);
            // Mean and SD are mapped onto [0, 1]. For example, min 10, max 20, mean 13 and SD 1
            // become m = 0.3 and sd = 0.1.
            m = (m - min) / (max - min);

            // More conservative range checks to ensure we can calculate successfully
            if (m == 0.0) return false;
            // If the variance is larger than what is allowed for a mean SD, reject this distribution.
            double variance =  Math.Pow(sd, 2);
            // On [0, 1], a beta's variance must stay below m(1 - m). A mean of exactly 1 gives r1
            // = 0 and is rejected here.
            double r1 =  m * (1.0 - m);
            if (variance > r1)
            {
                return false;
            }

            // Avoid near singularities
            double tol = 1e-5;
            // If the variance is within 1e-5 of the limit, r nears zero and both shape parameters
            // collapse.
            if (Math.Abs(variance - r1) < tol)
            {
                return false;
            }

            // Skip extreme cases of peaked distribution, where shape parameters are close to zero or negative
            double r = (m * (1.0 - m) / variance - 1.0);
            // Both shape parameters must be positive. With m = 0.3 and variance 0.01, r = 0.21 /
            // 0.01 - 1 = 20, which gives shapes 6 and 14.
            if (m * r <= 0.0)
            {
                return false;
            }
            else
            {
                if ((1.0 - m) * r <= 0.0)
                {
                    return false;
                }
            }

			return true;
		}

		/// <summary>
		/// Return a random variable from a beta distribution with specified mean and sd.  This function
		/// uses the SimpleRNG.GetBeta() function with a linear transformation
		/// and will be faster than trying to generate beta from gamma results.
		/// For details see, https://en.wikipedia.org/wiki/Beta_distribution.
		/// </summary>
		/// <param name="m"></param>
		/// <param name="sd"></param>
		/// <param name="min"></param>
		/// <param name="max"></param>
		/// <returns></returns>
		private static double GetBeta(double m, double sd, double min, double max)
		{
			// The parameters must pass IsBetaAvailable first; max equal to min would divide by
			// zero here.
			double a1 = 1.0;
            double a2 = 0.0;

            // Scale
			sd = sd / (max - min);
			m = (m - min) / (max - min);

            // Transform to standard form
            double r = (m * (1.0 - m) / Math.Pow(sd, 2) - 1.0);
            // These are the method-of-moments shapes: alpha = m·r and beta = (1 - m)·r, where r =
            // m(1 - m)/sd² - 1.
            a1 = m * r;
            a2 = (1.0 - m) * r;

            // Sample from standard form
			double b = SimpleRNG.GetBeta(a1, a2);

			// Scale it back
            double d = (max - min) * b + min;

			return d;
		}

        /// <summary>
		/// Tests whether a gamma distribution with specified mean and SD can be sampled within the
		/// given minimum and/or maximum boundaries.
		/// </summary>
		/// <param name="mean"></param>
		/// <param name="standardDeviation"></param>
		/// <param name="minimum"></param>
		/// <param name="maximum"></param>
		/// <returns></returns>
		private static bool IsGammaAvailable(double mean, double standardDeviation, double? minimum, double? maximum)
		{
			// Basic checks
			if (mean <= 0.0 || standardDeviation <= 0.0)
			{
                return false;
			}
			// Lifted comparisons with a null bound are false, so a missing minimum or maximum
			// skips that check.
			if (mean < minimum || mean > maximum)
			{
				return false;
			}
			if (minimum >= maximum)
			{
				return false;
			}

            return true;
		}

		/// <summary>
		/// Return a random variable from a gamma distribution with specified mean and SD.  If needed, the function will 
		/// truncate the values generated by the gamma distribution to the given minimum and/or maximum boundaries.
		/// </summary>
		/// <param name="mean"></param>
		/// <param name="standardDeviation"></param>
		/// <param name="minimum"></param>
		/// <param name="maximum"></param>
		/// <returns></returns>
		private static double GetGamma(double mean, double standardDeviation, double? minimum, double? maximum)
		{
            // Let's sample from a Gamma distribution to get started.
            // For details and description of gamma shape,
            // see https://en.wikipedia.org/wiki/Gamma_distribution
            // Note that the scale parameter is overloaded everywhere,
            // so we can rename it to steps.
            // We need to find the correct shape and steps to get
            // a Gamma distribution.
            double shape = Math.Pow(mean / standardDeviation, 2);
            // Shape = (mean/SD)² and scale = SD²/mean reproduce the requested moments. For
            // example, mean 4 and SD 2 give shape 4 and scale 1, so the mean is 4 and the variance
            // is 4.
            double steps = Math.Pow(standardDeviation, 2) / mean;
            double number = SimpleRNG.GetGamma(shape, steps);

            // Now apply the boundary constraints
            if (minimum.HasValue && number < minimum.Value )
            {
                // Clamping piles the out-of-range probability onto the bound itself. Because of
                // this, the bounded result no longer has the requested mean or SD.
                number = minimum.Value;
            }
            if (maximum.HasValue && number > maximum.Value)
            {
                number = maximum.Value;
            }

            return number;
		}

        #endregion

        #region Normal

        /// <summary>
		/// Return a random variable from a normal distribution with specified mean and SD.  If needed, the function will 
		/// truncate the values generated by the normal distribution to the given minimum and/or maximum boundaries.
		/// </summary>
		/// <param name="mean"></param>
		/// <param name="standardDeviation"></param>
		/// <param name="minimum"></param>
		/// <param name="maximum"></param>
		/// <returns></returns>
		private static double GetNormal(double mean, double standardDeviation, double? minimum, double? maximum)
		{
			// Using a normal is straightforward
			// but there are some trap doors that
			// may give surprisingly bad parameter
			// choice.
			double number = SimpleRNG.GetNormal(mean, standardDeviation);

			// Now apply the boundary constraints
			if (minimum.HasValue && number < minimum.Value)
			{
				// As with the gamma, values beyond a bound are set to that bound rather than
				// redrawn.
				number = minimum.Value;
			}
			if (maximum.HasValue && number > maximum.Value)
			{
				number = maximum.Value;
			}

			return number;
		}

        #endregion
    }
}
