using System.Drawing;
using System.Windows.Forms;
using PelbeRex.Apex.Forms;

namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// A tab page of the data feed explorer that shows one data feed's view. The view is created
    /// and loaded the first time the page is shown.
    /// </summary>
    internal class SingleDataFeedTabPage : TabPage
    {
        private readonly DataFeed m_DataFeed;
        private readonly LayoutItem m_LayoutItem;
        private readonly IDataFeedExplorer m_ExplorerInterface;
        private DataFeedView m_View;

        public SingleDataFeedTabPage(string text, DataFeed dataFeed, LayoutItem item, IDataFeedExplorer explorerInterface)
            : base(text)
        {
            m_DataFeed = dataFeed;
            m_LayoutItem = item;
            m_ExplorerInterface = explorerInterface;

            this.Padding = new Padding(2, 4, 4, 3);
            this.BackColor = Color.White;
        }

        public DataFeed DataFeed
        {
            get { return m_DataFeed; }
        }

        public LayoutItem LayoutItem
        {
            get { return m_LayoutItem; }
        }

        /// <summary>
        /// Creates and loads the data feed's view; does nothing when it is already loaded.
        /// </summary>
        public void LoadView()
        {
            if (m_View != null)
            {
                return;
            }

            using (new HourGlass())
            {
                m_View = m_ExplorerInterface.GetSession().CreateDataFeedView(m_DataFeed, m_ExplorerInterface.GetControllingScenario());
                m_View.Dock = DockStyle.Fill;
                m_View.LoadDataFeed(m_DataFeed);
                m_View.RefreshControls();
                m_View.EnableView(m_View.ShouldEnableView());
                this.Controls.Add(m_View);
            }
        }
    }
}
