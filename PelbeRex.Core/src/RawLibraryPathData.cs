/*
 * Plain holder of folder settings for five folder kinds: data, external data, temp, backup and
 * publish. Each kind has a relative and a custom path field; all fields start null and are set
 * directly.
 */
namespace PelbeRex.Core
{
    internal class RawLibraryPathData
    {
        public string RelativeDataFolder;
        public string RelativeExtDataFolder;
        public string RelativeTempFolder;
        public string RelativeBackupFolder;
        public string RelativePublishFolder;
        public string CustomDataFolder;
        public string CustomExtDataFolder;
        public string CustomTempFolder;
        public string CustomBackupFolder;
        public string CustomPublishFolder;

        public RawLibraryPathData() { }
    }
}
