/*
 * Colors raster values by integer key: AddColor fills a dictionary, lookups round the value to an
 * int and return the matching entry or its ARGB, and enumeration yields the entries ordered by
 * their Key field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PelbeRex.Core;

namespace PelbeRex.Core.Forms
{
    internal class RasterColorizerKeyed : RasterColorizer, IEnumerable<RasterColorKeyed>
    {
        #region Private members

        private readonly Dictionary<int, RasterColorKeyed> m_KeyedColors = new Dictionary<int, RasterColorKeyed>();
        private List<RasterColorKeyed> m_Sorted;

        #endregion

        #region Public methods

        public override int Count()
        {
            return m_KeyedColors.Count;
        }

        /// <summary>
        /// A key already present is ignored, so the first entry added for it is kept. The
        /// dictionary uses the key argument, not rck.Key, so the two can differ.
        /// </summary>
        public void AddColor(int key, RasterColorKeyed rck)
        {
            if (!m_KeyedColors.ContainsKey(key))
            {
                m_KeyedColors.Add(key, rck);
            }
        }

        public RasterColorKeyed GetColorKeyed(double key)
        {
            if (Spatial.CompareValueToNoDataValue(key, this.NoDataValue))
            {
                return null;
            }

            // Convert.ToInt32 rounds to the nearest int with ties to even, so 2.5 finds key 2 and
            // 3.5 finds key 4; NaN or a value beyond the int range throws OverflowException unless
            // the no-data check returned first.
            int intKey = Convert.ToInt32(key);

            if (m_KeyedColors.ContainsKey(intKey))
            {
                return m_KeyedColors[intKey];
            }

            return null;
        }

        public override int GetColorArgb(double key)
        {
            if (Spatial.CompareValueToNoDataValue(key, this.NoDataValue))
            {
                return ColorNoDataArgb;
            }
            
            int intKey = Convert.ToInt32(key);

            if (m_KeyedColors.ContainsKey(intKey))
            {
                return m_KeyedColors[intKey].ColorArgb;
            }
            
            return ColorUndefinedArgb;
        }

        #endregion

        #region IEnumerable methods

        public IEnumerator<RasterColorKeyed> GetEnumerator()
        {
            // The sorted copy is built on the first enumeration and reused by later ones.
            if (m_Sorted == null)
            {
                m_Sorted = new List<RasterColorKeyed>();

                foreach (RasterColorKeyed rck in m_KeyedColors.Values)
                {
                    m_Sorted.Add(rck);
                }

                m_Sorted.Sort(delegate(RasterColorKeyed rck1, RasterColorKeyed rck2)
                    {
                        return rck1.Key.CompareTo(rck2.Key);
                    });
            }

            return m_Sorted.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
