/*
 * Holds an id, a name and a column value as public fields that the constructor sets.
 */
namespace PelbeRex.Core
{
    internal class IncludeDataItem
    {
        // Public members

        public int Id;
        public string Name;
        public string Column;

        // Public Methods

        public IncludeDataItem(int id, string name, string column)
        {
            this.Id = id;
            this.Name = name;
            this.Column = column;
        }
    }
}
