/*
 * Orders a color range against a probe value for binary search, reading only y.MinValue from the
 * second argument.
 */
using System.Collections.Generic;
using PelbeRex.Core;

namespace PelbeRex.Core.Forms
{
    internal class RasterColorRangeComparer: Comparer<RasterColorRange>
    {
        public override int Compare(RasterColorRange x, RasterColorRange y)
        {
            // List.BinarySearch passes the list element as x and the searched item as y; the
            // result is 1 when range x lies above the value, -1 when below, 0 when it holds it.
            double value = y.MinValue;

            if (x.MinIsInclusive && x.MaxIsInclusive)
            {
                if (x.MinValue > value)
                {
                    return 1;
                }
                else
                {
                    if (x.MaxValue < value)
                    {
                        return -1;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
            else
            {
                // Any other flag combination treats the minimum as exclusive and the maximum as
                // inclusive: a range 0 to 10 gives 1 for value 0 and 0 for value 10.
                if (x.MinValue >= value)
                {
                    return 1;
                }
                else
                {
                    if (x.MaxValue < value)
                    {
                        return -1;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
        }
    }
}
