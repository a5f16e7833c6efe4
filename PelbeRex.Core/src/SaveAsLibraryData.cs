/*
 * Options for saving a library under a new file name: the name plus flags choosing which folders
 * to delete, all false unless set.
 */
namespace PelbeRex.Core
{
    internal class SaveAsLibraryData
    {
        public string FileName;
        public bool DeleteCustomData;
        public bool DeleteCustomExtData;
        public bool DeleteCustomTemp;
        public bool DeleteRelativeBackup;
        public bool DeleteCustomBackup;
        public bool DeleteRelativePublish;
        public bool DeleteCustomPublish;

        public SaveAsLibraryData(string fileName)
        {
            this.FileName = fileName;
        }
    }
}
