// Stand-in: Excel's tables (list objects) over ClosedXML's tables (see README, stubs/).
using System;
using System.Collections;
using System.Linq;
using System.Runtime.InteropServices;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    public class ListObjects : IEnumerable
    {
        private readonly Worksheet m_Worksheet;

        internal ListObjects(Worksheet worksheet)
        {
            m_Worksheet = worksheet;
        }

        public int Count
        {
            get { return m_Worksheet.XL.Tables.Count(); }
        }

        /// <summary>
        /// Makes a table of a range whose first row holds the headers.
        /// </summary>
        public ListObject AddEx([Optional, DefaultParameterValue(XlListObjectSourceType.xlSrcRange)] XlListObjectSourceType SourceType, [Optional] object Source, [Optional] object LinkSource, [Optional, DefaultParameterValue(XlYesNoGuess.xlGuess)] XlYesNoGuess XlListObjectHasHeaders, [Optional] object Destination, [Optional] object TableStyleName)
        {
            CellRange range = Source as CellRange;

            if (SourceType != XlListObjectSourceType.xlSrcRange || range == null)
            {
                throw new NotSupportedException("A table can only be made from a range of this workbook.");
            }

            // Excel, given xlNo or a guess that the first row is data, adds a header row above the
            // data; this stub refuses xlNo and treats xlGuess as if the first row already held the
            // headers.
            if (XlListObjectHasHeaders == XlYesNoGuess.xlNo)
            {
                throw new NotSupportedException("The Excel stand-in makes tables whose first row holds the headers.");
            }

            // LinkSource, Destination and TableStyleName are ignored here, whereas Excel gives the
            // new table the table style that is named.
            return new ListObject(m_Worksheet, range.XL.CreateTable());
        }

        public IEnumerator GetEnumerator()
        {
            return m_Worksheet.XL.Tables.Select(t => new ListObject(m_Worksheet, t)).ToList().GetEnumerator();
        }
    }

    public class ListObject
    {
        private readonly Worksheet m_Worksheet;
        private readonly IXLTable m_Table;

        internal ListObject(Worksheet worksheet, IXLTable table)
        {
            m_Worksheet = worksheet;
            m_Table = table;
        }

        public string Name
        {
            get { return m_Table.Name; }
            set { m_Table.Name = value; }
        }

        public bool ShowHeaders
        {
            get { return m_Table.ShowHeaderRow; }
            set { m_Table.ShowHeaderRow = value; }
        }

        public bool ShowAutoFilter
        {
            get { return m_Table.ShowAutoFilter; }
            set { m_Table.ShowAutoFilter = value; }
        }

        /// <summary>
        /// The whole table, header row included.
        /// </summary>
        public Range Range
        {
            get { return CellRange.From(m_Worksheet, m_Table.AsRange()); }
        }

        /// <summary>
        /// The table's rows below the header.
        /// </summary>
        public Range DataBodyRange
        {
            get { return CellRange.From(m_Worksheet, m_Table.DataRange); }
        }

        public void Resize(Range Range)
        {
            m_Table.Resize(((CellRange)Range).XL);
        }
    }
}
