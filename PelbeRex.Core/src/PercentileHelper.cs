/*
 * Supplies and checks the min and max percentiles for chart error bars. Each value comes from the
 * optional ErrorBarMinPercentile or ErrorBarMaxPercentile column of a chart row. When that column
 * is empty, it falls back to a limit derived from m_minOfMaxIteration. The validation methods
 * compare the stored values against those limits and against each other.
 */
using System;
using System.Data;
using System.Globalization;

namespace PelbeRex.Core
{
    internal class PercentileHelper
    {
        private readonly DataRow m_chartRow;
        /// <summary>
        /// When null, no limits are computed, and the validators accept any stored value.
        /// </summary>
        private readonly int? m_minOfMaxIteration;

        public PercentileHelper(DataRow chartRow, int? minOfMaxIteration)
        {
            m_chartRow = chartRow;
            m_minOfMaxIteration = minOfMaxIteration;
        }

        public PercentileHelper(int chartId, Library library, int? minOfMaxIteration)
        {
            // Gets the chart row for the given id through CoreShared.GetChartRow.
            m_chartRow = CoreShared.GetChartRow(chartId, library);
            m_minOfMaxIteration = minOfMaxIteration;
        }

        public bool ArePercentileValuesValid()
        {
            if (MinValueValid() == false)
            {
                return false;
            }

            if (MaxValueValid() == false)
            {
                return false;
            }

            return true;
        }

        public double? GetMinPercentile()
        {
            double? d = GetOptionalValue("ErrorBarMinPercentile");
            if (d.HasValue)
            {
                return d.Value;
            }

            return GetMinimumPercentileErrorBarValue();
        }

        public double? GetMaxPercentile()
        {
            double? d = GetOptionalValue("ErrorBarMaxPercentile");
            if (d.HasValue)
            {
                return d.Value;
            }

            return GetMaximumPercentileErrorBarValue();
        }

        public double? GetMinimumPercentileErrorBarValue()
        {
            if (m_minOfMaxIteration != null)
            {
                // The limit 100 / (n + 1) is truncated, not rounded, to two decimals. For n = 6,
                // 100 / 7 is 14.2857..., so 1428.57 truncates to 1428 and the result is 14.28; n =
                // 3 gives 25.
                return Math.Truncate((1.0 / ((int)m_minOfMaxIteration + 1)) * 100.0 * 100.0) / 100.0;
            }

            return null;
        }

        public double? GetMaximumPercentileErrorBarValue()
        {
            if (m_minOfMaxIteration != null)
            {
                // The complement of the minimum: n = 6 gives 85.71 (8571.42 truncated), and n = 3
                // gives 75.
                return Math.Truncate(((1 - 1.0 / ((int)m_minOfMaxIteration + 1))) * 100.0 * 100.0) / 100.0;
            }

            return null;
        }

        public bool MinValueValid()
        {
            // The min percentile must be:
            //
            //  a) greater than or equal to its limiting value (1 / m_minOfMaxIteration + 1) * 100
            //  b) less than or equal to its maximum value (1 - 1/(m_minOfMaxIteration + 1)) * 100
            //  c) equal to its max percentile value if its specified by its property or less

            double? minData = GetOptionalValue("ErrorBarMinPercentile");

            // An empty column is always valid, because the fallback limit is used instead.
            if (minData == null)
            {
                return true;
            }

            double? minMin = GetMinimumPercentileErrorBarValue();

            if (minMin != null)
            {
                if (minData < minMin)
                {
                    return false;
                }

                double? minMax = GetMaximumPercentileErrorBarValue();

                // minMax has a value whenever minMin does, since both are null only when
                // m_minOfMaxIteration is null.
                if (minData.Value > minMax.Value)
                {
                    return false;
                }

                double? maxData = GetOptionalValue("ErrorBarMaxPercentile");
                if (maxData != null)
                {
                    if (minData.Value > maxData.Value)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public bool MaxValueValid()
        {
            // The max percentile must be:
            //
            //  a) greater than or equal to its min percentile value if its specified by its property
            //  b) less than or equal to its maximum value (1 - 1/(m_minOfMaxIteration + 1)) * 100
            //  c) greater than or equal to its limiting value (1 / m_minOfMaxIteration + 1) * 100

            double? maxData = GetOptionalValue("ErrorBarMaxPercentile");

            if (maxData == null)
            {
                return true;
            }

            double? maxMax = GetMaximumPercentileErrorBarValue();

            if (maxMax != null)
            {
                // Example with n = 6: a stored max of 90 exceeds 85.71 and is invalid, while 50
                // passes unless the stored min is above 50.
                if (maxData > maxMax)
                {
                    return false;
                }

                double? maxMin = GetMinimumPercentileErrorBarValue();

                if (maxData.Value < maxMin.Value)
                {
                    return false;
                }

                double? minData = GetOptionalValue("ErrorBarMinPercentile");
                if (minData != null)
                {
                    if (maxData.Value < minData.Value)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        private double? GetOptionalValue(string dataFieldName)
        {
            if (m_chartRow[dataFieldName] != DBNull.Value)
            {
                // Values are converted with the invariant culture. A column missing from the row
                // makes the DataRow indexer throw.
                return Convert.ToDouble(m_chartRow[dataFieldName], CultureInfo.InvariantCulture);
            }
            else
            {
                return null;
            }
        }
    }
}
