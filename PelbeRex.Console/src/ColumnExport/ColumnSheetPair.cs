/*
 * Pairs a name string with a DataSheetColumn, both held in public fields set by the constructor.
 */
using System;
using PelbeRex.Core;

namespace ColumnExport
{
    class ColumnSheetPair
    {
        public String Name;
        public DataSheetColumn Column;

        public ColumnSheetPair(String name, DataSheetColumn column)
        {
            this.Name = name;
            this.Column = column;
        }
    }
}
