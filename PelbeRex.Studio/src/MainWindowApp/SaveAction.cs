namespace PJgxvysAcHS5WBme7Bs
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
