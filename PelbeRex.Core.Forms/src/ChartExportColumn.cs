/*
 * A data column that adds an extended caption and a flag for merging extended captions, for chart
 * export.
 */
using System;
using System.Data;

namespace PelbeRex.Core.Forms
{
    internal class ChartExportColumn : DataColumn
    {
        public string ExtendedCaption { get; set; }
        public bool MergeExtendedCaptions { get; set; }

        public ChartExportColumn(string name, Type t) : base(name, t) { }
    }
}
