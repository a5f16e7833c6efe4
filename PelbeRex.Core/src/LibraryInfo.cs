namespace PelbeRex.Core
{
    /// <summary>
    /// What a library file reports about itself before it is opened: whether it is a library at
    /// all, and the version it was made with.
    /// </summary>
    internal class LibraryInfo
    {
        public bool IsValid { get; set; }
        public int MajorVersion { get; set; }
        public int MinorVersion { get; set; }
        public int LegacySchemaVersion { get; set; }
        public bool HasValidLegacySchemaVersion { get; set; }
    }
}
