namespace MainWindowApp
{
    /// <summary>
    /// What to do with a library's unsaved changes.
    /// </summary>
    internal enum SaveAction
    {
        Save,
        Revert
    }
}
