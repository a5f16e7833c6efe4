/*
 * Supplies the naming fields shared by column and sheet metadata: Name, which the keyed
 * collections use as their key, and the settings for the display name.
 */
namespace PelbeRex.Core
{
    internal abstract class MetaDataBase
    {
        private string NameField;
        public string Name { get { return NameField; } set { NameField = value; } }
        private string DisplayNameField;
        public string DisplayName { get { return DisplayNameField; } set { DisplayNameField = value; } }
        private string DisplayNameSourceField;
        public string DisplayNameSource { get { return DisplayNameSourceField; } set { DisplayNameSourceField = value; } }
        private string DisplayNameColumnField;
        public string DisplayNameColumn { get { return DisplayNameColumnField; } set { DisplayNameColumnField = value; } }
        private string DisplayNameFormatField;
        public string DisplayNameFormat { get { return DisplayNameFormatField; } set { DisplayNameFormatField = value; } }
        /// <summary>
        /// Returns Name unchanged, so the text is null when no name has been set.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }
    }
}
