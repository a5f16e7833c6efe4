using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// Form for choosing either single dates or a date range.
    /// </summary>
    internal partial class ChooseDateForm2 : Form
    {
        #region Private fields

        private bool InternalDirty;
        private bool Loading;
        private readonly DataTable InternalDataTable;
        private DataGridViewCell LastHoverCell;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public ChooseDateForm2()
        {
            this.InitializeComponent();

            // These settings repeat and partly override the designer's, making the grid read-only
            // with white selection so a clicked row shows no highlight.
            this.DataGridViewSingleDate.ReadOnly = true;
            this.DataGridViewSingleDate.MultiSelect = false;            
            this.DataGridViewSingleDate.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.DataGridViewSingleDate.DefaultCellStyle.SelectionBackColor = Color.White;
            this.DataGridViewSingleDate.RowsDefaultCellStyle.SelectionBackColor = Color.White;
            this.DataGridViewSingleDate.DefaultCellStyle.SelectionForeColor = Color.Black;
            this.DataGridViewSingleDate.RowsDefaultCellStyle.SelectionForeColor = Color.Black;
            this.DataGridViewSingleDate.BackgroundColor = Color.White;
            this.DataGridViewSingleDate.ApplyFocusColors = false;
            this.DataGridViewSingleDate.StandardTab = true;

            this.InternalDataTable = new DataTable();
            this.InternalDataTable.Columns.Add(new DataColumn("Timestep", typeof(DateTime)));
            this.InternalDataTable.Columns.Add(new DataColumn("Delete", typeof(object)));
            // The view sorts by "Timestep" ascending, so dates appear in order whatever order they
            // were added.
            this.DataGridViewSingleDate.DataSource = new DataView(this.InternalDataTable, null, "Timestep", DataViewRowState.CurrentRows);
        }

        #endregion

        #region Public API

        /// <summary>
        /// Initializes the form
        /// </summary>
        /// <param name="timesteps">The current timestep specification</param>
        /// <param name="minDate">Minimum date</param>
        /// <param name="maxDate">Maximum date</param>
        public void Initialize(string timesteps, DateTime? minDate, DateTime? maxDate)
        {
            // Loading suppresses the change handlers while controls are set, so filling the form
            // neither adds picker dates to the grid nor marks it dirty.
            this.Loading = true;
            this.RadioButtonSingle.Checked = true;

            DateTime iMinDate = DateTime.Now;
            DateTime iMaxDate = DateTime.Now;

            if (minDate.HasValue)
            {
                iMinDate = minDate.Value;
            }

            if (maxDate.HasValue)
            {
                iMaxDate = maxDate.Value;
            }

            // All pickers default to the maximum date (or now); PopulateSingleDates or
            // PopulateRange may then override them.
            this.DatePickerSingleDate.Value = iMaxDate;
            this.DatePickerRange1.Value = iMaxDate;
            this.DatePickerRange2.Value = iMaxDate;

            // A specification containing any range part is treated as a range; otherwise every
            // comma-separated part must be a single date.
            if (!String.IsNullOrWhiteSpace(timesteps))
            {
                string iRangeValue = GetRangeString(timesteps);

                if (iRangeValue == null)
                {
                    this.PopulateSingleDates(timesteps);
                    this.RadioButtonSingle.Checked = true;
                }
                else
                {
                    this.PopulateRange(timesteps, iMinDate, iMaxDate);
                    this.RadioButtonRange.Checked = true;
                }
            }

            // The OK button is enabled only once InternalDirty is set, so the dialog opens with OK
            // disabled until the user changes something.
            this.UpdateState();
            this.Loading = false;
        }

        /// <summary>
        /// Timestep specification
        /// </summary>
        public string TimestepSpec
        {
            get
            {
                // Only the mode whose radio button is checked contributes; the other mode's values
                // are ignored.
                if (this.RadioButtonSingle.Checked)
                {
                    return this.GetSingleDatesTimestepSpec();
                }

                return this.GetRangeTimestepSpec();
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Returns the timestep specification derived from single date rows
        /// </summary>
        /// <returns>Timestep specification</returns>
        private string GetSingleDatesTimestepSpec()
        {
            StringBuilder iBuilder = new StringBuilder();
            foreach (DataGridViewRow iRow in this.DataGridViewSingleDate.Rows)
            {
                // Rows are read from the grid rather than the table so the output follows the
                // view's ascending "Timestep" sort, e.g. "2001-01-01, 2003-06-30".
                DateTime iTimestep = (DateTime)((DataRowView)iRow.DataBoundItem).Row["Timestep"];
                iBuilder.AppendFormat("{0}, ", iTimestep.ToString("yyyy-MM-dd"));
            }

            // Each date is appended with ", ", so the trailing space and then the trailing comma
            // are trimmed; an empty grid yields an empty string.
            return iBuilder.ToString().TrimEnd().TrimEnd(new[] { ',' });
        }

        /// <summary>
        /// Returns the timestep specification derived from the min/max dates
        /// </summary>
        /// <returns>Timestep specification</returns>
        private string GetRangeTimestepSpec()
        {
            DateTime iStartDate = this.DatePickerRange1.Value;
            DateTime iEndDate = this.DatePickerRange2.Value;

            // The pickers can be set in either order, so the earlier date is always written first.
            if (iStartDate > iEndDate)
            {
                DateTime iTemp = iStartDate;
                iStartDate = iEndDate;
                iEndDate = iTemp;
            }

            return CoreShared.FormatDateTimeRange(iStartDate, iEndDate);
        }

        /// <summary>
        /// Checks whether the single dates have been populated with the specified
        /// timestep
        /// </summary>
        /// <param name="timestep">Timestep</param>
        /// <returns>True if the timestep already exists in single dates</returns>
        private bool IsSingleDateExists(DateTime timestep)
        {
            foreach (DataRow iRow in this.InternalDataTable.Rows)
            {
                DateTime iDate = (DateTime)iRow["Timestep"];
                if (iDate == timestep)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Populate the single dates data table from the specified timestep
        /// </summary>
        /// <param name="timesteps">Timestep specification</param>
        private void PopulateSingleDates(string timesteps)
        {
            string[] iParts = timesteps.Split(new[] { ',' });
            Dictionary<DateTime, bool> iDictionary = new Dictionary<DateTime, bool>();

            foreach (string iPart in iParts)
            {
                // Convert.ToDateTime throws on a part that is not a date, so a malformed
                // specification aborts initialization; repeated dates are dropped through the
                // dictionary.
                DateTime iTimestep = Convert.ToDateTime(iPart.Trim());

                if (!iDictionary.ContainsKey(iTimestep))
                {
                    this.InternalDataTable.Rows.Add(new object[] { iTimestep, DBNull.Value });
                    iDictionary.Add(iTimestep, true);
                }
            }

            // AcceptChanges keeps every row in the Unchanged state, so the CurrentRows view shows
            // exactly the rows held in the table.
            this.InternalDataTable.AcceptChanges();

            if (this.InternalDataTable.Rows.Count > 0)
            {
                // The picker starts on the latest loaded date so the next date the user adds is
                // near the existing ones.
                DateTime iMax = (DateTime)this.InternalDataTable.Compute("MAX(Timestep)", null);
                this.DatePickerSingleDate.Value = iMax;
            }
        }

        /// <summary>
        /// Populate range picker controls from the specified timestep
        /// </summary>
        /// <param name="timestep">Timestep specification</param>
        /// <param name="minDate">Date to use if a minimum date cannot be parsed</param>
        /// <param name="maxDate">Date to use if a maximum date cannot be parsed</param>
        private void PopulateRange(string timestep, DateTime minDate, DateTime maxDate)
        {
            string iRange = GetRangeString(timestep);
            
            // Either end that cannot be parsed falls back to the caller's minimum or maximum date,
            // which is the current time when none was given.
            DateTime? iDatePickerRange1 = CoreShared.TryParseTimestepRangeDateTime1(iRange);
            if (!iDatePickerRange1.HasValue)
            {
                iDatePickerRange1 = minDate;
            }

            DateTime? iDatePickerRange2 = CoreShared.TryParseTimestepRangeDateTime2(iRange);
            if (!iDatePickerRange2.HasValue)
            {
                iDatePickerRange2 = maxDate;
            }

            // Parsed or fallback values can arrive reversed; ordering them keeps the From picker
            // at or before the To picker.
            if (iDatePickerRange1 > iDatePickerRange2)
            {
                // Swap -- DateTimePickers are not in order ascending

                DateTime? iTemp = iDatePickerRange1;
                iDatePickerRange1 = iDatePickerRange2;
                iDatePickerRange2 = iTemp;
            }

            this.DatePickerRange1.Value = iDatePickerRange1.Value; 
            this.DatePickerRange2.Value = iDatePickerRange2.Value;
        }

        /// <summary>
        /// Returns the date range in the specified timestep spec or null if no
        /// range can be found
        /// </summary>
        /// <param name="timestep">Timestep spec</param>
        /// <returns>Date range as a standalone string or null if cannot be found</returns>
        /// <remarks>
        /// 
        ///     Dates and ranges use a hyphen character to separate the year, month and day values
        /// 
        /// </remarks>
        private static string GetRangeString(string timestep)
        {
            // Dates and ranges use a hyphen ('-') character to separate
            // the year, month and day values.

            string[] iValues = timestep.Split(new[] { ',' });
            foreach (string iValue in iValues)
            {
                // A range such as "2001-01-01-2005-12-31" holds two hyphenated dates, so exactly
                // five hyphens marks it apart from a single date (two hyphens); the first such
                // part found is returned even if others follow.
                if (iValue.Count(m => m == '-') == 5)
                {
                    return iValue;
                }
            }

            return null;
        }

        /// <summary>
        /// Update the UI state
        /// </summary>
        private void UpdateState()
        {
            if (this.RadioButtonSingle.Checked)
            {
                this.DatePickerSingleDate.Enabled = true;
                this.DataGridViewSingleDate.Enabled = true;
                this.DatePickerRange1.Enabled = false;
                this.DatePickerRange2.Enabled = false;
                this.DataGridViewSingleDate.DefaultCellStyle.ForeColor = Color.Black;
                this.DataGridViewSingleDate.RowsDefaultCellStyle.ForeColor = Color.Black;
                this.DataGridViewSingleDate.DefaultCellStyle.SelectionForeColor = Color.Black;
                this.DataGridViewSingleDate.RowsDefaultCellStyle.SelectionForeColor = Color.Black;
                this.DataGridViewSingleDate.Invalidate();
            }
            else
            {
                this.DatePickerSingleDate.Enabled = false;
                this.DataGridViewSingleDate.Enabled = false;
                this.DatePickerRange1.Enabled = true;
                this.DatePickerRange2.Enabled = true;
                this.DataGridViewSingleDate.DefaultCellStyle.ForeColor = Color.Gray;
                this.DataGridViewSingleDate.RowsDefaultCellStyle.ForeColor = Color.Gray;
                this.DataGridViewSingleDate.DefaultCellStyle.SelectionForeColor = Color.Gray;
                this.DataGridViewSingleDate.RowsDefaultCellStyle.SelectionForeColor = Color.Gray;
                this.DataGridViewSingleDate.Invalidate();
            }

            // OK stays disabled until some edit occurs; Loading prevents initialization from
            // counting as one.
            this.ButtonOK.Enabled = this.InternalDirty;
        }

        #endregion

        #region Form events

        /// <summary>
        /// Paints the delete button cell
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGridViewSingleDate_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            // Only the delete column is custom painted; the date column uses default painting.
            if (e.ColumnIndex != this.DeleteButtonColumn.Index)
            {
                return;
            }

            // The cell is cleared to white and only the border painted, so the default selection
            // colour never shows behind the icon.
            e.Graphics.FillRectangle(Brushes.White, e.CellBounds);
            e.Paint(e.ClipBounds, DataGridViewPaintParts.Border);

            int iLeft = e.CellBounds.Left + 3;
            int iTop = e.CellBounds.Top + 2;

            // The icon is drawn disabled while range mode is active, matching the grey text set by
            // UpdateState.
            if (this.RadioButtonSingle.Checked)
            {
                e.Graphics.DrawImage(Properties.Resources.Delete16x16, iLeft, iTop);
            }
            else
            {
                ControlPaint.DrawImageDisabled(e.Graphics, Properties.Resources.Delete16x16, iLeft, iTop, Color.White);
            }

            DataGridViewCell iCell = this.DataGridViewSingleDate.Rows[e.RowIndex].Cells[e.ColumnIndex];
            // Reference comparison identifies the exact cell under the mouse recorded by
            // CellMouseEnter.
            if (this.LastHoverCell != null && (object)iCell == (object)this.LastHoverCell)
            {
                // Highlight border to show the hover state -- set rectangle to
                // column width - 1 and height - 2 so that the UI looks consistent
                // with ArcMap when the left and right sides of the cell are painted
                // with a white background.

                Rectangle iRectangle = new Rectangle(e.CellBounds.Left, e.CellBounds.Top, e.CellBounds.Width - 1, e.CellBounds.Height - 2);
                System.Drawing.Drawing2D.SmoothingMode iMode = e.Graphics.SmoothingMode;
                e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

                using (Pen iPen = new Pen(CoreFormsConstants.COLOR_GRID_EXTFILE_HIGHLIGHT, 1))
                {
                    e.Graphics.DrawRectangle(iPen, iRectangle);
                }

                // The smoothing mode is restored because the Graphics object is shared with the
                // painting of other cells.
                e.Graphics.SmoothingMode = iMode;
            }

            // Handled stops the grid from painting the cell again over the custom drawing.
            e.Handled = true;
        }

        /// <summary>
        /// Handles the cell click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGridViewSingleDate_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // Only clicks in the delete column remove a row; clicks on the date do nothing.
            if (e.ColumnIndex == this.DeleteButtonColumn.Index)
            {
                DataGridViewRow iRow = this.DataGridViewSingleDate.Rows[e.RowIndex];
                DataRowView iView = (DataRowView)iRow.DataBoundItem;

                this.InternalDataTable.Rows.Remove(iView.Row);
                // Accepting the removal drops the row outright instead of leaving it in the
                // Deleted state.
                this.InternalDataTable.AcceptChanges();

                this.InternalDirty = true;
                this.UpdateState();
            }
        }

        /// <summary>
        /// Handles the single dates radio button checked changed event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RadioButtonSingle_CheckedChanged(object sender, EventArgs e)
        {
            // Only the single-date button is wired, which is enough because checking either radio
            // button changes this one's state.
            if (this.Loading)
            {
                return;
            }

            this.InternalDirty = true;
            this.UpdateState();
        }

        /// <summary>
        /// Handles the datetimepicker value changed event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DatePickerSingleDate_ValueChanged(object sender, EventArgs e)
        {
            if (this.Loading)
            {
                return;
            }

            DateTime iDate = this.DatePickerSingleDate.Value;

            // Duplicates are skipped so the grid never holds the same date twice; nothing is
            // marked dirty when the date is already present.
            if (!this.IsSingleDateExists(iDate))
            {
                this.InternalDataTable.Rows.Add(new object[] { iDate, DBNull.Value });
                this.InternalDataTable.AcceptChanges();

                this.InternalDirty = true;
                this.UpdateState();
            }
        }

        /// <summary>
        /// Handles the datetimepicker dropdown event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DatePickerSingleDate_DropDown(object sender, EventArgs e)
        {
            // While the calendar drop-down is open, every day the user browses would fire
            // ValueChanged and add a row, so the handler is detached here and reattached on
            // close-up.
            this.DatePickerSingleDate.ValueChanged -= this.DatePickerSingleDate_ValueChanged;
        }

        /// <summary>
        /// Handles the datetimepicker closeup event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DatePickerSingleDate_CloseUp(object sender, EventArgs e)
        {
            // Reattach before calling the handler directly so the date finally chosen in the
            // calendar is added once, and later keyboard edits still add dates.
            this.DatePickerSingleDate.ValueChanged += this.DatePickerSingleDate_ValueChanged;
            this.DatePickerSingleDate_ValueChanged(sender, e);
        }

        /// <summary>
        /// Handles the datetimepicker key down event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DatePickerSingleDate_KeyDown(object sender, KeyEventArgs e)
        {
            // Prevent spacebar from toggling calendar display
            if (e.KeyCode == Keys.Space)
            {
                e.SuppressKeyPress = true;
            }
        }

        /// <summary>
        /// Handles the key down event of date picker 1 (also known as DatePickerRange1)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DatePicker1_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Prevent Spacebar from toggling calendar display
            if (e.KeyCode == Keys.Space)
            {
                e.SuppressKeyPress = true;
            }
        }

        /// <summary>
        /// Handles the key down event of date picker 2 (also known as DatePickerRange2)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DatePicker2_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Prevent Spacebar from toggling calendar display
            if (e.KeyCode == Keys.Space)
            {
                e.SuppressKeyPress = true;
            }
        }

        /// <summary>
        /// Handles the Clear All event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CtxMenuItemClearAll_Click(object sender, EventArgs e)
        {
            // Clearing marks the form dirty even when the table was already empty.
            this.InternalDataTable.Rows.Clear();
            this.InternalDataTable.AcceptChanges();
            this.InternalDirty = true;
            this.UpdateState();
        }

        /// <summary>
        /// Handles the value changed event for DatePickerRange1.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DatePickerRange1_ValueChanged(object sender, EventArgs e)
        {
            if (this.Loading)
            {
                return;
            }

            this.InternalDirty = true;
            this.UpdateState();
        }

        /// <summary>
        /// Handles the value changed event for DatePickerRange2
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DatePickerRange2_ValueChanged(object sender, EventArgs e)
        {
            if (this.Loading)
            {
                return;
            }

            this.InternalDirty = true;
            this.UpdateState();
        }

        /// <summary>
        /// Handles the cell mouse enter event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGridViewDeleteButtonColumn_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
        {
            // The hover cell is recorded for any column, but CellPainting only highlights it in
            // the delete column.
            this.LastHoverCell = this.DataGridViewSingleDate.Rows[e.RowIndex].Cells[e.ColumnIndex];
            this.DataGridViewSingleDate.Invalidate();
        }

        /// <summary>
        /// Handles the cell mouse leave event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGridViewDeleteButtonColumn_CellMouseLeave(object sender, DataGridViewCellEventArgs e)
        {
            this.LastHoverCell = null;
            this.DataGridViewSingleDate.Invalidate();
        }

        /// <summary>
        /// Handles the button OK click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonOK_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Handles the button Cancel click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        #endregion
    }
}
