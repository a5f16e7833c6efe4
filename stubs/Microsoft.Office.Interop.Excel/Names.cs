// Stand-in: Excel's workbook names (named ranges) over ClosedXML's defined names (see README,
// stubs/).
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    public class Names : IEnumerable
    {
        private readonly Workbook m_Workbook;

        internal Names(Workbook workbook)
        {
            m_Workbook = workbook;
        }

        public int Count
        {
            get { return m_Workbook.XL.DefinedNames.Count(); }
        }

        /// <summary>
        /// Names a range (or a reference such as "=Sheet1!$A$1:$A$4"); an existing name of the
        /// same text is replaced, as in Excel.
        /// </summary>
        public Name Add([Optional] object Name, [Optional] object RefersTo, [Optional] object Visible, [Optional] object MacroType, [Optional] object ShortcutKey, [Optional] object Category, [Optional] object NameLocal, [Optional] object RefersToLocal, [Optional] object CategoryLocal, [Optional] object RefersToR1C1, [Optional] object RefersToR1C1Local)
        {
            // Only Name and RefersTo are read here; Excel also applies Visible, RefersToR1C1 and
            // the other arguments, so a name added with Visible false is hidden in Excel but
            // visible in this stub.
            string name = Convert.ToString(Name);
            IXLDefinedNames names = m_Workbook.XL.DefinedNames;

            if (names.Contains(name))
            {
                names.Delete(name);
            }

            IXLDefinedName definedName;

            if (RefersTo is CellRange range)
            {
                definedName = names.Add(name, range.XL);
            }
            else
            {
                definedName = names.Add(name, Convert.ToString(RefersTo).TrimStart('='));
            }

            return new WorkbookName(m_Workbook, definedName);
        }

        /// <summary>
        /// A name by its text or by its 1-based position.
        /// </summary>
        public Name Item([Optional] object Index, [Optional] object IndexLocal, [Optional] object RefersTo)
        {
            IXLDefinedName definedName;

            // IndexLocal and RefersTo are ignored here, while Excel can also find a name by its
            // local text or by what it refers to.
            if (Index is string name)
            {
                if (!m_Workbook.XL.DefinedNames.TryGetValue(name, out definedName))
                {
                    throw new ArgumentException("There is no name '" + name + "'.", nameof(Index));
                }
            }
            else
            {
                definedName = m_Workbook.XL.DefinedNames.ElementAt(Convert.ToInt32(Index) - 1);
            }

            return new WorkbookName(m_Workbook, definedName);
        }

        public IEnumerator GetEnumerator()
        {
            return m_Workbook.XL.DefinedNames.Select(n => (Name)new WorkbookName(m_Workbook, n)).ToList().GetEnumerator();
        }
    }

    public interface Name
    {
        string Name { get; }

        Range RefersToRange { get; }

        void Delete();
    }

    internal sealed class WorkbookName : Name
    {
        private readonly Workbook m_Workbook;
        private readonly IXLDefinedName m_Name;

        internal WorkbookName(Workbook workbook, IXLDefinedName name)
        {
            m_Workbook = workbook;
            m_Name = name;
        }

        public string Name => m_Name.Name;

        /// <summary>
        /// The range the name refers to; a name that is not a single range throws, as in Excel.
        /// </summary>
        public Range RefersToRange
        {
            get
            {
                IXLRange range = m_Name.Ranges.Count == 1 ? m_Name.Ranges.First() : null;

                if (range == null)
                {
                    throw new InvalidOperationException("The name '" + m_Name.Name + "' does not refer to one range.");
                }

                return CellRange.From(m_Workbook.Wrap(range.Worksheet), range);
            }
        }

        public void Delete()
        {
            m_Workbook.XL.DefinedNames.Delete(m_Name.Name);
        }
    }
}
