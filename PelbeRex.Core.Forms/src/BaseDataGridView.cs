using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
	/// <summary>
	/// Base class for PelbeRex data grids
	/// </summary>
	public class BaseDataGridView : DataGridView
	{
		private bool m_IsReadOnly;
		private bool m_ApplyFocusColors = true;

		/// <summary>
		/// Constructor
		/// </summary>
		public BaseDataGridView()
		{
			this.Initialize();
		}

		/// <summary>
		/// Initialize
		/// </summary>
		private void Initialize()
		{
			DataGridViewHeaderCell x = this.TopLeftHeaderCell;

			this.AutoGenerateColumns = false;
			this.MultiSelect = false;
			this.RowHeadersVisible = false;
			this.GridColor = CoreFormsConstants.COLOR_GRID_LINE;
			this.EditMode = DataGridViewEditMode.EditOnKeystroke;

			this.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			this.ColumnHeadersHeight = 22;
			this.ColumnHeadersDefaultCellStyle.WrapMode = DataGridViewTriState.False;
			this.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
			this.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
			this.RowTemplate.Height = 22;
			this.RowHeadersWidth = 40;

			this.BackgroundColor = CoreFormsConstants.COLOR_CHILD_WINDOW_BACKGROUND;
			// No native border is used because OnPaint draws its own one-pixel frame in the grid
			// line colour.
			this.BorderStyle = BorderStyle.None;

			this.AllowUserToAddRows = false;
			this.AllowUserToDeleteRows = false;
			this.AllowUserToResizeRows = false;
			this.DoubleBuffered = true;

			// The grid starts with the inactive selection colours because it has no focus yet.
			// OnGotFocus and OnLostFocus swap these four values from then on.
			this.DefaultCellStyle.SelectionBackColor = CoreFormsConstants.COLOR_GRID_ROW_BACKGROUND_INACTIVE;
			this.DefaultCellStyle.SelectionForeColor = CoreFormsConstants.COLOR_GRID_ROW_FOREGROUND_INACTIVE;
			this.RowsDefaultCellStyle.SelectionBackColor = CoreFormsConstants.COLOR_GRID_ROW_BACKGROUND_INACTIVE;
			this.RowsDefaultCellStyle.SelectionForeColor = CoreFormsConstants.COLOR_GRID_ROW_FOREGROUND_INACTIVE;
		}

		/// <summary>
		/// Is this grid read-only?
		/// </summary>
		[Browsable(false)]
		public bool IsReadOnly
		{
			get
			{
				return m_IsReadOnly;
			}
			set
			{
				this.SetIsReadOnly(value);
			}
		}

		/// <summary>
		/// Set whether the grid is read-only
		/// </summary>
		/// <param name="value">Value</param>
		private void SetIsReadOnly(bool value)
		{
			// The field is set before ReadOnly changes, so IsReadOnly already reports the new
			// value while the change is being applied.
			m_IsReadOnly = value;

			//Temporarily change the edit mode or else cannot set the ReadOnly property
			//under certain conditions (when new row and in edit on keystroke mode)

			DataGridViewEditMode oldMode = this.EditMode;
			this.EditMode = DataGridViewEditMode.EditProgrammatically;
			this.ReadOnly = value;
			this.EditMode = oldMode;

			// SetForeColor only reaches the columns present now. Columns added later keep their
			// own cell style colours.
			if (value)
			{
				this.SetForeColor(Color.Gray);
			}
			else
			{
				this.SetForeColor(Color.Black);
			}
		}

		/// <summary>
		/// Determines if the first selected row is the New Row
		/// </summary>
		/// <returns>True, if first selected row is the New Row</returns>
		internal bool FirstSelectedRowIsNewRow()
		{
			// GetFirstRow returns -1 when no row is selected, so an empty selection reports false
			// rather than throwing.
			int index = this.Rows.GetFirstRow(DataGridViewElementStates.Selected);

			if (index == -1)
				return false;

			return this.Rows[index].IsNewRow;
		}

		/// <summary>
		/// Determines if at least one row is selected
		/// </summary>
		/// <returns>True, if at least one row is selected</returns>
		internal bool AtLeastOneRowSelected()
		{
			return this.Rows.GetFirstRow(DataGridViewElementStates.Selected) != -1;
		}

		/// <summary>
		/// OnUserDeletingRow
		/// </summary>
		/// <param name="e"></param>
		protected override void OnUserDeletingRow(DataGridViewRowCancelEventArgs e)
		{
			// This runs after the base deleting handlers but before the row is removed, so
			// listeners of the deleted-row event still find the row in the grid.
			base.OnUserDeletingRow(e);
			if (!e.Cancel && this.AllowUserToAddRows && this.Rows.Count == 2)
			{
				//Code to invoke the OnUserDeletedRow when deleting the final record in the grid
				//By default, OnUserDeletedRow is not triggered in this situation?

				this.OnUserDeletedRow(new DataGridViewRowEventArgs(e.Row));
			}
		}

		/// <summary>
		/// OnEditingControlShowing
		/// </summary>
		/// <param name="e"></param>
		protected override void OnEditingControlShowing(DataGridViewEditingControlShowingEventArgs e)
		{
			//Bug fix: when a cell is null the combo editing control was defaulting to a selected value of index 0

			if(this.CurrentCell is DataGridViewComboBoxCell)
			{
				// The cast yields null when no editor is open, and the null check below relies on
				// that.
				DataGridViewComboBoxEditingControl comboBoxEditingControl = (DataGridViewComboBoxEditingControl)EditingControl;

				if (comboBoxEditingControl != null)
				{
					// Only DBNull clears the selection here. Any other value keeps the index the
					// base control chose.
					if (Convert.IsDBNull(this.CurrentCell.Value))
					{
						//This sets the combo to null ELSE it defaults to a selected value of index 0
						comboBoxEditingControl.SelectedIndex = -1;
					}

					//When the combo box drops down the edit cell becomes white even though grid applies a color to the cell
					//e.g. NA cells that are disabled. This ensures that a pretty color remains while in edit mode
					e.CellStyle.BackColor = this.DefaultCellStyle.BackColor;
				}
			}

			base.OnEditingControlShowing(e);
		}

		/// <summary>
		/// OnMouseDown
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				// Force editing end when row is selected or column is clicked

				DataGridView.HitTestInfo info = this.HitTest(e.X, e.Y);

				// Validating runs before the base handles the click. A cancelled validation
				// returns early, so the click is swallowed and nothing is sorted or selected.
				if (info.Type == DataGridViewHitTestType.ColumnHeader)
				{
					CancelEventArgs canceEvent = new CancelEventArgs();
					this.OnValidating(canceEvent);

					if (canceEvent.Cancel)
						return;

					// Double buffering is turned back on by OnMouseUp for the left button. A
					// cancelled validation above leaves it unchanged.
					this.DoubleBuffered = false;
				}
				else if(info.Type == DataGridViewHitTestType.TopLeftHeader)
				{
					CancelEventArgs canceEvent = new CancelEventArgs();
					this.OnValidating(canceEvent);

					if (canceEvent.Cancel)
						return;
				}
				else if (info.Type == DataGridViewHitTestType.RowHeader)
				{
					// Only rows with a bound item trigger validation. Rows with no data item are
					// selected without it.
					if (this.Rows[info.RowIndex].DataBoundItem != null)
					{
						CancelEventArgs canceEvent = new CancelEventArgs();
						this.OnValidating(canceEvent);

						if (canceEvent.Cancel)
							return;
					}
				}
			}

			base.OnMouseDown(e);
		}

		/// <summary>
		/// OnMouseUp
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
				this.DoubleBuffered = true;

			base.OnMouseUp(e);
		}

		/// <summary>
		/// Set ForeColor
		/// </summary>
		/// <param name="val">Value</param>
		private void SetForeColor(Color val)
		{
			this.ForeColor = val;

			this.DefaultCellStyle.ForeColor = val;
			// This selection colour lasts only until the next focus change, which rewrites the
			// selection colours of both default styles.
			this.DefaultCellStyle.SelectionForeColor = val;

			foreach (DataGridViewColumn col in this.Columns)
			{
				col.DefaultCellStyle.ForeColor = val;
				col.DefaultCellStyle.SelectionForeColor = val;
			}

			this.RowsDefaultCellStyle.ForeColor = val;
			this.RowsDefaultCellStyle.SelectionForeColor = val;
		}

		/// <summary>
		/// ApplyFocusColors
		/// </summary>
		[Browsable(false)]
		public bool ApplyFocusColors
		{
			// This is read only on focus changes, so toggling it does not recolour the grid until
			// focus next moves.
			get { return m_ApplyFocusColors; }
			set { m_ApplyFocusColors = value; }
		}

		/// <summary>
		/// OnGotFocus
		/// </summary>
		/// <param name="e"></param>
		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);

			if (this.ApplyFocusColors)
			{
				//Default colors are designed to reflect focus state
				this.DefaultCellStyle.SelectionBackColor = CoreFormsConstants.COLOR_GRID_ROW_BACKGROUND_ACTIVE;
				this.DefaultCellStyle.SelectionForeColor = CoreFormsConstants.COLOR_GRID_ROW_FOREGROUND_ACTIVE;
				this.RowsDefaultCellStyle.SelectionBackColor = CoreFormsConstants.COLOR_GRID_ROW_BACKGROUND_ACTIVE;
                this.RowsDefaultCellStyle.SelectionForeColor = CoreFormsConstants.COLOR_GRID_ROW_FOREGROUND_ACTIVE;
			}
			else
			{
				//The whole application appears to be blue so avoid making the grid appear highlighted
				this.DefaultCellStyle.SelectionBackColor = Color.White;
				this.DefaultCellStyle.SelectionForeColor = Color.Black;
				this.RowsDefaultCellStyle.SelectionBackColor = Color.White;
				this.RowsDefaultCellStyle.SelectionForeColor = Color.Black;
			}
		}

		/// <summary>
		/// OnLostFocus
		/// </summary>
		/// <param name="e"></param>
		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);

			if (this.ApplyFocusColors)
			{
				//Default colors are designed to reflect focus state
				this.DefaultCellStyle.SelectionBackColor = CoreFormsConstants.COLOR_GRID_ROW_BACKGROUND_INACTIVE;
				this.DefaultCellStyle.SelectionForeColor = CoreFormsConstants.COLOR_GRID_ROW_FOREGROUND_INACTIVE;
				this.RowsDefaultCellStyle.SelectionBackColor = CoreFormsConstants.COLOR_GRID_ROW_BACKGROUND_INACTIVE;
				this.RowsDefaultCellStyle.SelectionForeColor = CoreFormsConstants.COLOR_GRID_ROW_FOREGROUND_INACTIVE;
			}
			else
			{
				//The whole application appears to be blue so avoid making the grid appear highlighted
				this.DefaultCellStyle.SelectionBackColor = Color.White;
				this.DefaultCellStyle.SelectionForeColor = Color.Black;
				this.RowsDefaultCellStyle.SelectionBackColor = Color.White;
				this.RowsDefaultCellStyle.SelectionForeColor = Color.Black;
			}
		}

		/// <summary>
		/// ProcessDataGridViewKey
		/// </summary>
		/// <param name="e"></param>
		/// <returns></returns>
		protected override bool ProcessDataGridViewKey(KeyEventArgs e)
		{
			//Handle the delete-key in a ComboBox cell

			if (e.KeyCode == Keys.Delete)
			{
				if (this.CurrentCell is DataGridViewComboBoxCell)
				{
					DataGridViewComboBoxEditingControl comboBoxEditingControl = (DataGridViewComboBoxEditingControl)EditingControl;

					if (comboBoxEditingControl != null)
					{
						// The selection is cleared only while an editor is open; otherwise the
						// base handles Delete. NotifyCurrentCellDirty marks the cell as changed so
						// the empty value is committed.
						comboBoxEditingControl.SelectedIndex = -1;
						this.NotifyCurrentCellDirty(true);

						// Returning true stops the base from acting on Delete in this case.
						return true;
					}
				}
			}

			return base.ProcessDataGridViewKey(e);
		}

		/// <summary>
		/// BeforeCmdKeyPress
		/// </summary>
		public event EventHandler<BaseGridCmdKeyInfoEventArgs> BeforeCmdKeyPress;

		/// <summary>
		/// ProcessCmdKey
		/// </summary>
		/// <param name="msg"></param>
		/// <param name="keyData"></param>
		/// <returns></returns>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			//We give the client an opportunity to intercept the keystroke before .NET gets a chance
			
			if (this.BeforeCmdKeyPress != null)
			{
				// Handlers cannot stop the key, because the return value always comes from the
				// base. Message is a struct, so handlers receive a copy and changes do not reach
				// the base call.
				this.BeforeCmdKeyPress(this, new BaseGridCmdKeyInfoEventArgs(msg, keyData));
			}

			return base.ProcessCmdKey(ref msg, keyData);
		}

		/// <summary>
		/// OnPaint
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			using (Pen pen = new Pen(CoreFormsConstants.COLOR_GRID_LINE))
			{
				// A one-pixel pen covers width plus one pixels, so a 100x50 grid frames from (0,0)
				// to (99,49).
				Rectangle rect = new Rectangle(0, 0, this.Width - 1, this.Height - 1);
				e.Graphics.DrawRectangle(pen, rect);
			}
		}
	}
}
