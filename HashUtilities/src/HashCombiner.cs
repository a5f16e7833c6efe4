/*
 * Folds a fixed number of int values into one int hash. It starts from a constant seed and, for
 * each value in argument order, multiplies the running hash by a constant and adds the value.
 * Every overload uses the same seed, multiplier and step, so a longer overload's result is the
 * shorter one's result carried further. The methods share no state and read only their arguments,
 * so equal inputs give equal hashes.
 */
namespace HashUtilities
{
    /// <summary>
    /// Each overload declares its own Seed and Multiplier, so changing one method's constants
    /// leaves the others computing a different hash.
    /// </summary>
    internal static class HashCombiner
    {
        /// <summary>
        /// For example, CombineTwo(1, 2) gives 17 * 29 = 493, then 493 + 1 = 494, then 494 * 29 + 2
        /// = 14328. Swapping the arguments gives 14356, so argument order changes the result.
        /// </summary>
        public static int CombineTwo(int a, int b)
        {
            // A nonzero seed keeps an all-zero input from hashing to zero: CombineTwo(0, 0) is 493
            // * 29 = 14297.
            const int Seed = 17;
            const int Multiplier = 29;
            // In a build with overflow checking on, an OverflowException would be thrown once the
            // running product leaves the int range. The unchecked block makes it wrap modulo 2^32
            // instead.
            unchecked
            {
                int hash = Seed * Multiplier + a;
                // Each step scales everything combined so far by 29 before adding the next value,
                // so earlier arguments end up multiplied by higher powers of 29.
                hash = hash * Multiplier + b;
                return hash;
            }
        }

        /// <summary>
        /// Equals CombineTwo(a, b) * 29 + c, because it runs the same steps plus one more. For
        /// example, CombineThree(1, 2, 3) is 14328 * 29 + 3 = 415515.
        /// </summary>
        public static int CombineThree(int a, int b, int c)
        {
            const int Seed = 17;
            const int Multiplier = 29;
            unchecked
            {
                int hash = Seed * Multiplier + a;
                hash = hash * Multiplier + b;
                hash = hash * Multiplier + c;
                return hash;
            }
        }

        /// <summary>
        /// Trailing zero arguments still change the result: CombineFour(a, b, c, 0) is
        /// CombineThree(a, b, c) * 29, not CombineThree(a, b, c).
        /// </summary>
        public static int CombineFour(int a, int b, int c, int d)
        {
            const int Seed = 17;
            const int Multiplier = 29;
            unchecked
            {
                int hash = Seed * Multiplier + a;
                hash = hash * Multiplier + b;
                hash = hash * Multiplier + c;
                hash = hash * Multiplier + d;
                return hash;
            }
        }

        public static int CombineFive(int a, int b, int c, int d, int e)
        {
            const int Seed = 17;
            const int Multiplier = 29;
            unchecked
            {
                int hash = Seed * Multiplier + a;
                hash = hash * Multiplier + b;
                hash = hash * Multiplier + c;
                hash = hash * Multiplier + d;
                hash = hash * Multiplier + e;
                return hash;
            }
        }

        public static int CombineSix(int a, int b, int c, int d, int e, int f)
        {
            const int Seed = 17;
            const int Multiplier = 29;
            unchecked
            {
                int hash = Seed * Multiplier + a;
                hash = hash * Multiplier + b;
                hash = hash * Multiplier + c;
                hash = hash * Multiplier + d;
                hash = hash * Multiplier + e;
                hash = hash * Multiplier + f;
                return hash;
            }
        }

        public static int CombineSeven(int a, int b, int c, int d, int e, int f, int g)
        {
            const int Seed = 17;
            const int Multiplier = 29;
            unchecked
            {
                int hash = Seed * Multiplier + a;
                hash = hash * Multiplier + b;
                hash = hash * Multiplier + c;
                hash = hash * Multiplier + d;
                hash = hash * Multiplier + e;
                hash = hash * Multiplier + f;
                hash = hash * Multiplier + g;
                return hash;
            }
        }

        public static int CombineEight(int a, int b, int c, int d, int e, int f, int g, int h)
        {
            const int Seed = 17;
            const int Multiplier = 29;
            unchecked
            {
                int hash = Seed * Multiplier + a;
                hash = hash * Multiplier + b;
                hash = hash * Multiplier + c;
                hash = hash * Multiplier + d;
                hash = hash * Multiplier + e;
                hash = hash * Multiplier + f;
                hash = hash * Multiplier + g;
                hash = hash * Multiplier + h;
                return hash;
            }
        }

        public static int CombineNine(int a, int b, int c, int d, int e, int f, int g, int h, int i)
        {
            const int Seed = 17;
            const int Multiplier = 29;
            unchecked
            {
                int hash = Seed * Multiplier + a;
                hash = hash * Multiplier + b;
                hash = hash * Multiplier + c;
                hash = hash * Multiplier + d;
                hash = hash * Multiplier + e;
                hash = hash * Multiplier + f;
                hash = hash * Multiplier + g;
                hash = hash * Multiplier + h;
                hash = hash * Multiplier + i;
                return hash;
            }
        }

        public static int CombineTen(int a, int b, int c, int d, int e, int f, int g, int h, int i, int j)
        {
            const int Seed = 17;
            const int Multiplier = 29;
            unchecked
            {
                int hash = Seed * Multiplier + a;
                hash = hash * Multiplier + b;
                hash = hash * Multiplier + c;
                hash = hash * Multiplier + d;
                hash = hash * Multiplier + e;
                hash = hash * Multiplier + f;
                hash = hash * Multiplier + g;
                hash = hash * Multiplier + h;
                hash = hash * Multiplier + i;
                hash = hash * Multiplier + j;
                return hash;
            }
        }

        /// <summary>
        /// The constant part alone, 493 times 29 to the fourteenth power, is far past int.MaxValue.
        /// So even an all-zero call depends on the unchecked wraparound.
        /// </summary>
        public static int CombineFifteen(int a, int b, int c, int d, int e, int f, int g, int h, int i, int j, int k, int l, int m, int n, int o)
        {
            const int Seed = 17;
            const int Multiplier = 29;
            unchecked
            {
                int hash = Seed * Multiplier + a;
                hash = hash * Multiplier + b;
                hash = hash * Multiplier + c;
                hash = hash * Multiplier + d;
                hash = hash * Multiplier + e;
                hash = hash * Multiplier + f;
                hash = hash * Multiplier + g;
                hash = hash * Multiplier + h;
                hash = hash * Multiplier + i;
                hash = hash * Multiplier + j;
                hash = hash * Multiplier + k;
                hash = hash * Multiplier + l;
                hash = hash * Multiplier + m;
                hash = hash * Multiplier + n;
                hash = hash * Multiplier + o;
                // Because of the wraparound, the result can fall anywhere in the int range,
                // negatives included.
                return hash;
            }
        }
    }
}
