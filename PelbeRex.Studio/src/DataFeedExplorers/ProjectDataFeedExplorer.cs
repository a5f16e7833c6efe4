using System.Windows.Forms;
using PelbeRex.Studio.Properties;

namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// The view of a project's data sheets: a data feed explorer over the project's data feeds,
    /// laid out by the packages' project data sheet layout.
    /// </summary>
    internal class ProjectDataFeedExplorer : PelbeRexView, IDataFeedExplorer
    {
        private readonly DataFeedExplorer m_Explorer = new DataFeedExplorer();

        public ProjectDataFeedExplorer()
        {
            this.Image16x16 = Resources.Project16x16;
            m_Explorer.Dock = DockStyle.Fill;
            this.Controls.Add(m_Explorer);
        }

        /// <summary>
        /// Loads the project's data feeds, then shows the named one (if any). InitType must have
        /// been called first.
        /// </summary>
        /// <param name="dataFeedName">The data feed to show, or null for the first tab</param>
        public void Initialize(string dataFeedName)
        {
            m_Explorer.Initialize(this);
            m_Explorer.LoadDataFeeds(this.Library, this.Project, null, this.Project.DataFeeds);

            if (dataFeedName != null)
            {
                m_Explorer.ActivateDataFeed(dataFeedName);
            }
        }

        DataScope IDataFeedExplorer.GetDataScope()
        {
            return DataScope.Project;
        }

        WinFormSession IDataFeedExplorer.GetSession()
        {
            return this.Session;
        }

        /// <summary>
        /// Project data belongs to no scenario.
        /// </summary>
        Scenario IDataFeedExplorer.GetControllingScenario()
        {
            return null;
        }

        Layout IDataFeedExplorer.GetLayout()
        {
            return CoreShared.GetProjectDataSheetLayout(this.Library);
        }

        /// <summary>
        /// The project explorer keeps no state about its active data feed.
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
