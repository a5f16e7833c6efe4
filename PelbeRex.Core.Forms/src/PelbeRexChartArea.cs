/*
 * A chart area that also carries the data of one chart panel: the variable and data sheet it
 * shows, a timestep, whether it has data, the message to show when it has none, and the panel's
 * title.
 */
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace PelbeRex.Core.Forms
{
    class PelbeRexChartArea : ChartArea
    {
        private string m_variableName;
        private string m_dataSheetName;
        private int m_timestep;
        private bool m_hasData;
        private string m_noDataMessage;
        /// <summary>
        /// Refers to a Title kept in the chart's Titles collection. The zoom view reads its Visible
        /// and Text and points it at the title it adds for the copied area.
        /// </summary>
        private Title m_chartTitle;

        public string VariableName
        {
            get { return (m_variableName); }
            set { m_variableName = value; }
        }

        public string DataSheetName
        {
            get { return (m_dataSheetName); }
            set { m_dataSheetName = value; }
        }

        public int Timestep
        {
            get { return (m_timestep); }
            set { m_timestep = value; }
        }

        public bool HasData
        {
            get { return (m_hasData); }
            set { m_hasData = value; }
        }

        public string NoDataMessage
        {
            get { return (m_noDataMessage); }
            set { m_noDataMessage = value; }
        }

        public Title ChartTitle
        {
            get { return (m_chartTitle); }
            set { m_chartTitle = value; }
        }
    }
}
