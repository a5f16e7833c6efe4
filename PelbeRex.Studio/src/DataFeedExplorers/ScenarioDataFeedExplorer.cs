using System.Windows.Forms;
using PelbeRex.Studio.Properties;

namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// The view of a scenario's data sheets: a data feed explorer over the scenario's data feeds,
    /// laid out by the packages' scenario data sheet layout.
    /// </summary>
    internal class ScenarioDataFeedExplorer : PelbeRexView, IDataFeedExplorer
    {
        private readonly DataFeedExplorer m_Explorer = new DataFeedExplorer();

        public ScenarioDataFeedExplorer()
        {
            this.Image16x16 = Resources.Scenario16x16;
            m_Explorer.Dock = DockStyle.Fill;
            this.Controls.Add(m_Explorer);
        }

        /// <summary>
        /// Loads the scenario's data feeds, then shows the named one (if any). InitType must have
        /// been called first.
        /// </summary>
        /// <param name="dataFeedName">The data feed to show, or null for the first tab</param>
        public void Initialize(string dataFeedName)
        {
            m_Explorer.Initialize(this);
            m_Explorer.LoadDataFeeds(this.Library, this.Project, this.Scenario, this.Scenario.DataFeeds);

            if (dataFeedName != null)
            {
                m_Explorer.ActivateDataFeed(dataFeedName);
            }
        }

        DataScope IDataFeedExplorer.GetDataScope()
        {
            return DataScope.Scenario;
        }

        WinFormSession IDataFeedExplorer.GetSession()
        {
            return this.Session;
        }

        /// <summary>
        /// The scenario's own selection controls its views.
        /// </summary>
        Scenario IDataFeedExplorer.GetControllingScenario()
        {
            return this.Scenario;
        }

        Layout IDataFeedExplorer.GetLayout()
        {
            using (DataStore store = this.Library.CreateDataStore())
            {
                return CoreShared.GetScenarioDataSheetLayout(this.Scenario, store);
            }
        }

        /// <summary>
        /// The scenario explorer keeps no state about its active data feed.
        /// </summary>
        void IDataFeedExplorer.DataFeedActivated(DataFeed dataFeed)
        {
        }

        void IDataFeedExplorer.ActivateDataFeed(string dataFeedName, string layoutPath)
        {
            m_Explorer.ActivateDataFeedByLayoutPath(dataFeedName, layoutPath);
        }

        /// <summary>
        /// The data feeds are loaded once, never reloaded as a whole.
        /// </summary>
        bool IDataFeedExplorer.IsFullRefresh()
        {
            return false;
        }
    }
}
