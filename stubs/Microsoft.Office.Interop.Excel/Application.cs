// Stand-in: Excel's Application object (see README, stubs/). No Excel and no COM here: the
// workbooks are ClosedXML workbooks kept in memory, opened from and saved to .xlsx files.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    public class Application
    {
        private readonly WorkbookCollection m_Workbooks;

        public Application()
        {
            m_Workbooks = new WorkbookCollection(this);
            this.DisplayAlerts = true;
            this.WindowState = XlWindowState.xlNormal;
        }

        public bool DisplayAlerts { get; set; }

        /// <summary>
        /// There is no window to show: Visible, UserControl and WindowState are kept as set.
        /// </summary>
        public bool Visible { get; set; }

        public bool UserControl { get; set; }

        public XlWindowState WindowState { get; set; }

        public Workbooks Workbooks
        {
            get { return m_Workbooks; }
        }

        /// <summary>
        /// The workbook last added, opened or activated; null when none is open.
        /// </summary>
        public Workbook ActiveWorkbook
        {
            get { return m_Workbooks.Active; }
        }

        public object ActiveSheet
        {
            get { return this.ActiveWorkbook == null ? null : this.ActiveWorkbook.ActiveSheet; }
        }

        public Window ActiveWindow
        {
            get { return this.ActiveWorkbook == null ? null : this.ActiveWorkbook.Window; }
        }

        /// <summary>
        /// As in Excel, the names of the active workbook.
        /// </summary>
        public Names Names
        {
            get
            {
                if (this.ActiveWorkbook == null)
                {
                    throw new InvalidOperationException("No workbook is open.");
                }

                return this.ActiveWorkbook.Names;
            }
        }

        /// <summary>
        /// Closes every workbook without saving it.
        /// </summary>
        public void Quit()
        {
            foreach (Workbook workbook in m_Workbooks.ToList())
            {
                workbook.Close(false);
            }
        }
    }

    internal sealed class WorkbookCollection : Workbooks
    {
        private readonly Application m_Application;
        private readonly List<Workbook> m_Items = new List<Workbook>();

        internal WorkbookCollection(Application application)
        {
            m_Application = application;
        }

        internal Workbook Active { get; private set; }

        internal List<Workbook> ToList()
        {
            return new List<Workbook>(m_Items);
        }

        /// <summary>
        /// A new workbook holds one empty sheet, "Sheet1", as Excel's does; a template is read
        /// from its file into a new, unsaved workbook.
        /// </summary>
        public Workbook Add(object Template)
        {
            XLWorkbook xl;

            if (Template == null || Template is System.Reflection.Missing)
            {
                xl = new XLWorkbook();
                xl.Worksheets.Add("Sheet1");
            }
            else
            {
                xl = new XLWorkbook(Convert.ToString(Template));
            }

            return this.Register(new Workbook(m_Application, xl, null));
        }

        public Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password, object WriteResPassword, object IgnoreReadOnlyRecommended, object Origin, object Delimiter, object Editable, object Notify, object Converter, object AddToMru, object Local, object CorruptLoad)
        {
            string fullName = System.IO.Path.GetFullPath(Filename);
            return this.Register(new Workbook(m_Application, new XLWorkbook(fullName), fullName));
        }

        internal void Activate(Workbook workbook)
        {
            this.Active = workbook;
        }

        internal void Remove(Workbook workbook)
        {
            m_Items.Remove(workbook);

            if (this.Active == workbook)
            {
                this.Active = m_Items.LastOrDefault();
            }
        }

        private Workbook Register(Workbook workbook)
        {
            m_Items.Add(workbook);
            this.Active = workbook;
            return workbook;
        }

        public IEnumerator GetEnumerator()
        {
            return this.ToList().GetEnumerator();
        }
    }

    /// <summary>
    /// The window of a workbook: freezing panes acts on its active sheet at the selected cell.
    /// </summary>
    internal sealed class WorkbookWindow : Window
    {
        private readonly Workbook m_Workbook;

        internal WorkbookWindow(Workbook workbook)
        {
            m_Workbook = workbook;
        }

        public bool FreezePanes
        {
            get
            {
                IXLSheetView view = m_Workbook.ActiveSheet.XL.SheetView;
                return view.SplitRow > 0 || view.SplitColumn > 0;
            }
            set
            {
                Worksheet sheet = m_Workbook.ActiveSheet;

                if (value)
                {
                    // Rows above and columns left of the selected cell stay in view.
                    sheet.XL.SheetView.Freeze(sheet.SelectedRow - 1, sheet.SelectedColumn - 1);
                }
                else
                {
                    sheet.XL.SheetView.Freeze(0, 0);
                }
            }
        }

        public void Activate()
        {
            m_Workbook.Activate();
        }
    }
}
