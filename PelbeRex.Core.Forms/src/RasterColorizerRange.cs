/*
 * Colors raster values by value range: AddColor appends ranges, and lookups sort them by MinValue
 * when needed, then binary-search with RasterColorRangeComparer for a range that holds the value.
 * A single probe range, m_Range, is reused by every lookup, its MinValue overwritten each time.
 */
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using PelbeRex.Core;

namespace PelbeRex.Core.Forms
{
    internal class RasterColorizerRange : RasterColorizer, IEnumerable<RasterColorRange>
    {
        #region Private members

        private readonly List<RasterColorRange> m_Ranges = new List<RasterColorRange>();
        private readonly RasterColorRange m_Range = new RasterColorRange(Color.White, null, null, 0.0, 0.0, false);
        private readonly RasterColorRangeComparer m_Comparer = new RasterColorRangeComparer();
        private bool m_Sorted;

        #endregion

        #region Public methods

        public override int Count()
        {
            return m_Ranges.Count;
        }

        /// <summary>
        /// Returns the live list, so changes made through it do not clear m_Sorted.
        /// </summary>
        public List<RasterColorRange> Ranges()
        {
            return m_Ranges;
        }

        internal bool IsSorted()
        {
            return this.m_Sorted;
        }

        public void AddColor(RasterColorRange rcr)
        {
            m_Ranges.Add(rcr);
            m_Sorted = false;
        }

        public RasterColorRange GetColorRange(double key)
        {
            // Unlike GetColorArgb, this makes no no-data or NaN check, so -9999 is searched like
            // any other value.
            m_Range.MinValue = key;
            // The ranges are sorted lazily before the search, as in GetColorArgb.
            if (! m_Sorted)
            {
                this.SortRanges();
                this.m_Sorted = true;
            }

            int i = m_Ranges.BinarySearch(m_Range, m_Comparer);

            if (i >= 0)
            {
                return m_Ranges[i];
            }
            
            return null;
        }

        public override int GetColorArgb(double key)
        {
            // double.Equals treats NaN as equal to NaN, so a NaN cell gets the no-data color; the
            // no-data test is an exact match.
            if (key.Equals(this.NoDataValue) || key.Equals(double.NaN))
            {
                return ColorNoDataArgb;
            }
            
            // Ranges are sorted lazily, and AddColor clears the flag so the next lookup sorts
            // them again.
            if (! m_Sorted)
            {
                this.SortRanges();
                this.m_Sorted = true;
            }

            m_Range.MinValue = key;
            int i = m_Ranges.BinarySearch(m_Range, m_Comparer);

            // With ranges 0 to 10 and 20 to 30, key 5 gets the first range's color, while key 15
            // matches none and gets the undefined color.
            if (i >= 0)
            {
                return m_Ranges[i].ColorArgb;
            }
            
            return ColorUndefinedArgb;
        }

        #endregion

        #region Private methods

        private void SortRanges()
        {
            m_Ranges.Sort(delegate(RasterColorRange r1, RasterColorRange r2)
                {
                    return r1.MinValue.CompareTo(r2.MinValue);
                });
        }

        #endregion

        #region IEnumerable methods

        /// <summary>
        /// Yields the ranges in their current order, which is sorted only if a lookup has run since
        /// the last AddColor.
        /// </summary>
        public IEnumerator<RasterColorRange> GetEnumerator()
        {
            return m_Ranges.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
