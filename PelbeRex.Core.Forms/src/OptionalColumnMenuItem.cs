/*
 * A menu item that shows a column's display name while keeping its internal column name; every
 * instance gets the same fixed Name.
 */
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    internal class OptionalColumnMenuItem : ToolStripMenuItem
    {
        private readonly string m_columnName;

        public OptionalColumnMenuItem(string columnName, string columnDisplayName) : base(columnDisplayName)
        {
            m_columnName = columnName;
            this.Name = "ssim_optional_column_item";
        }
        public string ColumnName
        {
            get { return m_columnName; }
        }
    }
}
