using System.Windows.Forms;
using PelbeRex.Studio.Properties;

namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// The view of a library's data sheets: a data feed explorer over the library's data feeds,
    /// laid out by the packages' library data sheet layout.
    /// </summary>
    internal class LibraryDataFeedExplorer : PelbeRexView, IDataFeedExplorer
    {
        private readonly DataFeedExplorer m_Explorer = new DataFeedExplorer();

        public LibraryDataFeedExplorer()
        {
            this.Image16x16 = Resources.Library16x16;
            m_Explorer.Dock = DockStyle.Fill;
            this.Controls.Add(m_Explorer);
        }

        /// <summary>
        /// Loads the library's data feeds, then shows the named one (if any). InitType must have
        /// been called first.
        /// </summary>
        /// <param name="dataFeedName">The data feed to show, or null for the first tab</param>
        public void Initialize(string dataFeedName)
        {
            m_Explorer.Initialize(this);
            m_Explorer.LoadDataFeeds(this.Library, null, null, this.Library.DataFeeds);

            if (dataFeedName != null)
            {
                m_Explorer.ActivateDataFeed(dataFeedName);
            }
        }

        DataScope IDataFeedExplorer.GetDataScope()
        {
            return DataScope.Library;
        }

        WinFormSession IDataFeedExplorer.GetSession()
        {
            return this.Session;
        }

        /// <summary>
        /// Library data belongs to no scenario.
        /// </summary>
        Scenario IDataFeedExplorer.GetControllingScenario()
        {
            return null;
        }

        Layout IDataFeedExplorer.GetLayout()
        {
            return CoreShared.GetLibraryDataSheetLayout(this.Library);
        }

        /// <summary>
        /// The library explorer keeps no state about its active data feed.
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
