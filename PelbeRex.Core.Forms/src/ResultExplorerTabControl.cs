namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// The tab control of the result explorer: one tab for each transformer or group of the
    /// results layout.
    /// </summary>
    internal class ResultExplorerTabControl : BaseTabControl
    {
    }
}
