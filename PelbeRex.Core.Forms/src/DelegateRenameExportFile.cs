namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// Delegate for renaming an export file
    /// </summary>
    /// <param name="sourceName">
    /// Source name of the export file.
    /// </param>
    public delegate string DelegateRenameExportFile(string sourceName);
}
