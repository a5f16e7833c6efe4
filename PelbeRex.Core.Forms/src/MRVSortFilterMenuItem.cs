/*
 * A menu item that carries, besides its display text, the name of the column it acts on, fixed at
 * construction.
 */
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    internal class MRVSortFilterMenuItem : ToolStripMenuItem
    {
        private readonly string m_columnName;

        public MRVSortFilterMenuItem(string text, string columnName) : base(text)
        {
            m_columnName = columnName;
        }
        public string ColumnName
        {
            get { return m_columnName; }
        }
    }
}
