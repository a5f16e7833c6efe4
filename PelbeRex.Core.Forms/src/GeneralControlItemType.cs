namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// Enumerates general control item types
    /// </summary>
    internal enum GeneralControlItemType
    {
        /// <summary>
        /// No type - not a general data sheet
        /// </summary>
        None,

        /// <summary>
        /// Library properties
        /// </summary>
        LibraryProperties,

        /// <summary>
        /// Project properties
        /// </summary>
        ProjectProperties,

        /// <summary>
        /// Scenario properties
        /// </summary>
        ScenarioProperties,

        /// <summary>
        /// Transformer data feed
        /// </summary>
        TransformerDataFeedView,

        /// <summary>
        /// Stage name data feed
        /// </summary>
        StageNameDataFeedview,

        /// <summary>
        /// Stage value data feed
        /// </summary>
        StageValueDataFeedView,

        /// <summary>
        /// Pipeline data feed
        /// </summary>
        PipelineDataFeedView,

        /// <summary>
        /// Data sources control
        /// </summary>
        DataSourcesControl,

        /// <summary>
        /// Packages control
        /// </summary>
        PackagesControl

    }
}
