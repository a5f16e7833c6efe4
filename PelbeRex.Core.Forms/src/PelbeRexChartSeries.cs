/*
 * A chart series that also records the scenario it plots, an optional iteration and transformer
 * id, and flags for error-bar and data-point series. It keeps its tooltip text apart from the base
 * ToolTip property.
 */
using System.Windows.Forms.DataVisualization.Charting;

namespace PelbeRex.Core.Forms
{
    class PelbeRexChartSeries : Series
    {
        /// <summary>
        /// Kept apart from Series.ToolTip. The zoom view copies it into the ToolTip of the series
        /// it builds, so it is the text shown there.
        /// </summary>
        private string m_toolTip;
        private Scenario m_scenario;
        private int? m_iteration;
        private int? m_transformerId;
        private bool m_isErrorBarSeries;
        private bool m_isDataPointSeries;

        public string ToolTipInternal
        {
            get { return (m_toolTip); }
            set { m_toolTip = value; }
        }

        public Scenario Scenario
        {
            get { return (m_scenario); }
            set { m_scenario = value; }
        }

        public int? Iteration
        {
            get { return (m_iteration); }
            set { m_iteration = value; }
        }

        public int? TransformerId
        {
            get { return (m_transformerId); }
            set { m_transformerId = value; }
        }

        public bool IsErrorBarSeries
        {
            get { return (m_isErrorBarSeries); }
            set { m_isErrorBarSeries = value; }
        }

        public bool IsDataPointSeries
        {
            get { return (m_isDataPointSeries); }
            set { m_isDataPointSeries = value; }
        }
    }
}
