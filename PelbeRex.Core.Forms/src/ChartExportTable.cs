/*
 * A data table that adds a left-alignment flag and a count of frozen columns, for chart export.
 */
using System.Data;

namespace PelbeRex.Core.Forms
{
    internal class ChartExportTable : DataTable
    {
        public bool AlignLeft { get; set; }
        public int NumFrozenColumns { get; set; }

        public ChartExportTable(string name) : base(name) { }
    }
}
