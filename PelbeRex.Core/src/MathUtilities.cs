using System;

namespace PelbeRex.Core
{
    /// <summary>
    /// Comparisons of floating point values within a tolerance.
    /// </summary>
    public static class MathUtilities
    {
        /// <summary>
        /// True when the two values differ by no more than the tolerance.
        /// </summary>
        public static bool CompareDoublesEqual(double a, double b, double tolerance)
        {
            return (a == b) || (Math.Abs(a - b) <= tolerance);
        }

        /// <summary>
        /// True when the two values differ by no more than the tolerance.
        /// </summary>
        public static bool CompareFloatsEqual(float a, float b, float tolerance)
        {
            return (a == b) || (Math.Abs(a - b) <= tolerance);
        }
    }
}
