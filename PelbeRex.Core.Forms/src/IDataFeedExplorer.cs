namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// Defines strongly typed functions
    /// </summary>
    internal interface IDataFeedExplorer
    {
        /// <summary>
        /// Get the data scope
        /// </summary>
        DataScope GetDataScope();

        /// <summary>
        /// Gets the session
        /// </summary>
        WinFormSession GetSession();

        /// <summary>
        /// Gets the controlling scenario
        /// </summary>
        Scenario GetControllingScenario();

        /// <summary>
        /// Gets the layout
        /// </summary>
        Layout GetLayout();

        /// <summary>
        /// Called when data feed is activated
        /// </summary>
        void DataFeedActivated(DataFeed dataFeed);

        /// <summary>
        /// Activates the specified data feed at the specified layout path
        /// </summary>
        void ActivateDataFeed(string dataFeedName, string layoutPath);

        /// <summary>
        /// Full refresh mode
        /// </summary>
        bool IsFullRefresh();
    }
}
