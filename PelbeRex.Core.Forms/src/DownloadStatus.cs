namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// Enumerates the download status
    /// </summary>
    internal enum DownloadStatus
    {
        /// <summary>
        /// Options have downloaded
        /// </summary>
        OK,

        /// <summary>
        /// Options are still downloading and the user has canceled
        /// </summary>
        Canceled,

        /// <summary>
        /// Options are still downloading and it's an error
        /// </summary>
        Failed
    }
}
