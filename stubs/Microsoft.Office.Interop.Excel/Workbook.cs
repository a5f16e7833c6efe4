// Stand-in: an Excel workbook kept in memory as a ClosedXML workbook (see README, stubs/); saved
// and opened as .xlsx.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    public class Workbook
    {
        private readonly Application m_Application;
        private readonly Dictionary<IXLWorksheet, Worksheet> m_Sheets = new Dictionary<IXLWorksheet, Worksheet>();
        private Worksheet m_ActiveSheet;
        private int m_SheetNumber;

        internal Workbook(Application application, XLWorkbook xl, string fullName)
        {
            m_Application = application;
            this.XL = xl;
            this.FullName = fullName;
            this.Window = new WorkbookWindow(this);

            // The sheet that was active when the file was saved is active again; otherwise the
            // first sheet.
            IXLWorksheet active = xl.Worksheets.FirstOrDefault(ws => ws.TabActive) ?? xl.Worksheets.FirstOrDefault();

            if (active != null)
            {
                m_ActiveSheet = this.Wrap(active);
            }

            m_SheetNumber = xl.Worksheets.Count;
        }

        internal XLWorkbook XL { get; }

        /// <summary>
        /// The file this workbook was opened from or last saved to; null for a new workbook.
        /// </summary>
        public string FullName { get; private set; }

        internal Window Window { get; }

        public Sheets Worksheets
        {
            get { return new Sheets(this); }
        }

        public Sheets Sheets
        {
            get { return new Sheets(this); }
        }

        public Names Names
        {
            get { return new Names(this); }
        }

        /// <summary>
        /// Excel's setting for showing the border of a table that is not selected; kept with the
        /// workbook while it is open.
        /// </summary>
        public bool InactiveListBorderVisible { get; set; }

        internal Worksheet ActiveSheet
        {
            get { return m_ActiveSheet; }
            set
            {
                foreach (IXLWorksheet ws in this.XL.Worksheets)
                {
                    ws.TabActive = false;
                    ws.TabSelected = false;
                }

                value.XL.TabActive = true;
                value.XL.TabSelected = true;
                m_ActiveSheet = value;
            }
        }

        internal void Activate()
        {
            ((WorkbookCollection)m_Application.Workbooks).Activate(this);
        }

        internal Worksheet Wrap(IXLWorksheet xl)
        {
            Worksheet sheet;

            if (!m_Sheets.TryGetValue(xl, out sheet))
            {
                sheet = new Worksheet(this, xl);
                m_Sheets.Add(xl, sheet);
            }

            return sheet;
        }

        internal IEnumerable<Worksheet> SheetList()
        {
            return this.XL.Worksheets.OrderBy(ws => ws.Position).Select(ws => this.Wrap(ws)).ToList();
        }

        /// <summary>
        /// Adds a sheet named "SheetN" before the given sheet, after the other one, or else
        /// before the active sheet, and makes it active, as Excel does.
        /// </summary>
        internal Worksheet AddSheet(Worksheet before, Worksheet after)
        {
            string name;

            do
            {
                m_SheetNumber++;
                name = "Sheet" + m_SheetNumber;
            }
            while (this.XL.Worksheets.Contains(name));

            int position;

            if (before != null)
            {
                position = before.XL.Position;
            }
            else if (after != null)
            {
                position = after.XL.Position + 1;
            }
            else if (m_ActiveSheet != null)
            {
                position = m_ActiveSheet.XL.Position;
            }
            else
            {
                position = this.XL.Worksheets.Count + 1;
            }

            Worksheet sheet = this.Wrap(this.XL.Worksheets.Add(name, position));
            this.ActiveSheet = sheet;
            return sheet;
        }

        internal void DeleteSheet(Worksheet sheet)
        {
            if (!this.SheetList().Any(ws => ws != sheet && ws.XL.Visibility == XLWorksheetVisibility.Visible))
            {
                throw new InvalidOperationException("A workbook must contain at least one visible worksheet.");
            }

            bool wasActive = sheet == m_ActiveSheet;
            m_Sheets.Remove(sheet.XL);
            sheet.XL.Delete();

            if (wasActive)
            {
                this.ActivateFirstVisible();
            }
        }

        internal void ActivateFirstVisible()
        {
            this.ActiveSheet = this.SheetList().First(ws => ws.XL.Visibility == XLWorksheetVisibility.Visible);
        }

        /// <summary>
        /// Saves as an .xlsx workbook (xlOpenXMLWorkbook), the only format this stand-in writes.
        /// </summary>
        public void SaveAs([System.Runtime.InteropServices.Optional] object Filename, [System.Runtime.InteropServices.Optional] object FileFormat, [System.Runtime.InteropServices.Optional] object Password, [System.Runtime.InteropServices.Optional] object WriteResPassword, [System.Runtime.InteropServices.Optional] object ReadOnlyRecommended, [System.Runtime.InteropServices.Optional] object CreateBackup, [System.Runtime.InteropServices.Optional, System.Runtime.InteropServices.DefaultParameterValue(XlSaveAsAccessMode.xlNoChange)] XlSaveAsAccessMode AccessMode, [System.Runtime.InteropServices.Optional] object ConflictResolution, [System.Runtime.InteropServices.Optional] object AddToMru, [System.Runtime.InteropServices.Optional] object TextCodepage, [System.Runtime.InteropServices.Optional] object TextVisualLayout, [System.Runtime.InteropServices.Optional] object Local)
        {
            // Only Filename and FileFormat are read here; Password, WriteResPassword,
            // ReadOnlyRecommended, CreateBackup, AccessMode, AddToMru and the rest are ignored, so
            // no password or backup is made, whereas Excel applies them.
            if (Filename == null || Filename is Missing)
            {
                throw new ArgumentException("A file name is required.", nameof(Filename));
            }

            if (!(FileFormat == null || FileFormat is Missing) && Convert.ToInt32(FileFormat) != (int)XlFileFormat.xlOpenXMLWorkbook)
            {
                throw new NotSupportedException("Only the .xlsx workbook format (xlOpenXMLWorkbook) can be saved.");
            }

            string fullName = Path.GetFullPath(Convert.ToString(Filename));
            this.XL.SaveAs(fullName);
            this.FullName = fullName;
        }

        public void Save()
        {
            if (this.FullName == null)
            {
                throw new InvalidOperationException("The workbook has no file name; use SaveAs.");
            }

            this.XL.SaveAs(this.FullName);
        }

        /// <summary>
        /// Closes the workbook; it is saved first only when SaveChanges is true.
        /// </summary>
        public void Close([System.Runtime.InteropServices.Optional] object SaveChanges, [System.Runtime.InteropServices.Optional] object Filename, [System.Runtime.InteropServices.Optional] object RouteWorkbook)
        {
            // When SaveChanges is left out, this stub closes without saving and without asking,
            // where Excel with alerts shown asks the user about unsaved changes. When SaveChanges
            // is true and Filename is a string, the stub always saves under Filename, while Excel
            // uses Filename only when the workbook has no name yet.
            if (SaveChanges is bool && (bool)SaveChanges)
            {
                if (Filename is string)
                {
                    this.SaveAs(Filename);
                }
                else
                {
                    this.Save();
                }
            }

            ((WorkbookCollection)m_Application.Workbooks).Remove(this);
            this.XL.Dispose();
        }
    }

    public class Sheets : IEnumerable
    {
        private readonly Workbook m_Workbook;

        internal Sheets(Workbook workbook)
        {
            m_Workbook = workbook;
        }

        public int Count
        {
            get { return m_Workbook.XL.Worksheets.Count; }
        }

        /// <summary>
        /// A sheet by its 1-based position or by its name (names compare without case, as in
        /// Excel).
        /// </summary>
        public object this[object Index]
        {
            get
            {
                if (Index is string name)
                {
                    Worksheet sheet = m_Workbook.SheetList().FirstOrDefault(ws => string.Equals(ws.Name, name, StringComparison.OrdinalIgnoreCase));

                    if (sheet == null)
                    {
                        throw new ArgumentException("There is no sheet named '" + name + "'.", nameof(Index));
                    }

                    return sheet;
                }

                int position = Convert.ToInt32(Index);

                if (position < 1 || position > this.Count)
                {
                    throw new ArgumentOutOfRangeException(nameof(Index));
                }

                return m_Workbook.SheetList().ElementAt(position - 1);
            }
        }

        public object Add([System.Runtime.InteropServices.Optional] object Before, [System.Runtime.InteropServices.Optional] object After, [System.Runtime.InteropServices.Optional] object Count, [System.Runtime.InteropServices.Optional] object Type)
        {
            // Count and Type are ignored, so exactly one worksheet is added; Excel adds Count
            // sheets and can add other sheet types.
            return m_Workbook.AddSheet(Before as Worksheet, After as Worksheet);
        }

        public IEnumerator GetEnumerator()
        {
            return m_Workbook.SheetList().GetEnumerator();
        }
    }
}
