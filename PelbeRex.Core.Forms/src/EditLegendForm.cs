/*
 * Edits a legend as a grid of maximum value, color and label rows and writes it out as a color map
 * text file. Initialize copies the variable node's legend children into a three-column string
 * DataTable that the grid is bound to, and it must run before OK, Import or Export, which all use
 * that table. Colors are held as "A,R,G,B" text, drawn as swatches and changed through a color
 * dialog. Grid edits are checked cell by cell and then row by row. OK writes the table through
 * ExportColorTable to the project's color map path and then deletes cached raster bitmaps; Export
 * writes the same format to a chosen file, and Import parses such a file with ReadALL and replaces
 * every row.
 */
namespace PelbeRex.Core.Forms
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Globalization;
    using System.IO;
    using System.Windows.Forms;

    /// <summary>
    /// An edit legend form.
    /// </summary>
    internal partial class EditLegendForm : Form
    {
        /// <summary>
        /// Legend source node supplied by Initialize; its Nodes fill the table, and its
        /// DataSheetName, VariableName and DisplayName are used for bitmap deletion, the color map
        /// file name and the exported header line.
        /// </summary>
        private FileVizCriteriaVariableNode m_Var;
        private Project m_Project;
        private int m_FileVizId;
        /// <summary>
        /// Backing store for the grid. It has three string columns named like the grid columns, and
        /// it stays null until Initialize runs.
        /// </summary>
        private DataTable m_DataTable;

        /// <summary>
        /// Initializes a new instance of the <see cref="EditLegendForm"/> class.
        /// </summary>
        public EditLegendForm()
        {
            this.InitializeComponent();

            // Basic formatting of the grid:
            this.DataGridViewMain.ApplyFocusColors = false;
            // These settings overwrite values that InitializeComponent has just set, such as
            // AllowUserToAddRows and MultiSelect, which the designer sets to false, so they must
            // come after it.
            this.DataGridViewMain.AllowUserToAddRows = true;
            this.DataGridViewMain.AllowUserToResizeColumns = true;
            this.DataGridViewMain.RowHeadersVisible = true;
            this.DataGridViewMain.MultiSelect = true;
            this.DataGridViewMain.SelectionMode = global::System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;

            // Columns:
            this.ValueColumn.CellTemplate = new BaseDataGridViewTextBoxCell();

            // Event handling:
            this.DataGridViewMain.KeyDown += this.DataGridViewMain_KeyDown;
            // Painting and double-click hooks let the read-only Color column show a filled swatch
            // and open a color picker instead of showing its text.
            this.DataGridViewMain.CellPainting += this.DataGridViewMain_CellPainting;
            this.DataGridViewMain.CellDoubleClick += this.DataGridViewMain_CellDoubleClick;

            // Other:
            this.UpdateUI();
        }

        /// <summary>
        /// Initializes the specified variable node.
        /// </summary>
        /// <param name="varNode">Variable node.</param>
        /// <param name="project">Project.</param>
        /// <param name="fileVizId">File visualization identifier.</param>
        public void Initialize(FileVizCriteriaVariableNode varNode, Project project, int fileVizId)
        {
            // Create the table:
            m_Var = varNode;
            m_Project = project;
            m_FileVizId = fileVizId;

            // The invariant locale makes the table's string comparisons and sorting independent of
            // the user's culture.
            m_DataTable = new DataTable() { Locale = CultureInfo.InvariantCulture };
            // These names match the grid columns' DataPropertyName and Name; ExportColorTable,
            // IsValueUnique and RowValidating index rows by the grid column Name, so the two sets
            // of names must stay equal.
            m_DataTable.Columns.Add(new DataColumn("ValueColumn", typeof(string)));
            m_DataTable.Columns.Add(new DataColumn("ColorColumn", typeof(string)));
            m_DataTable.Columns.Add(new DataColumn("LabelColumn", typeof(string)));

            // Populate with our nodes:
            foreach (FileVizCriteriaLegendNode childNode in varNode.Nodes)
            {
                var labelText = childNode.Text;

                // Ordinal comparison counts a match only for identical text, e.g. Text "10" with
                // ValueString "10"; "10.0" against "10" is not a match.
                var valueMatchesLabelText = string.Compare(labelText, childNode.ValueString, StringComparison.Ordinal) == 0;

                // Labels are kept only for user color maps; for other nodes the label cell stays
                // empty.
                if (!childNode.IsUserColorMap)
                {
                    labelText = null;
                }

                // A label equal to the value is left blank, because ExportColorTable writes the
                // value as the label whenever the label is empty.
                if (valueMatchesLabelText)
                {
                    labelText = null;
                }

                // The color goes in as "A,R,G,B" text from ColorToString; a null label leaves the
                // cell empty.
                m_DataTable.Rows.Add(
                    childNode.ValueString,
                    ColorToString(childNode.Color),
                    labelText);
            }

            // Point the grid at our data:
            this.DataGridViewMain.DataSource = m_DataTable.DefaultView;
        }

        private void ButtonOK_Click(object sender, EventArgs e)
        {
            // This check runs before anything is written, so an empty legend never replaces the
            // saved color map file.
            if (m_DataTable.DefaultView.Count == 0)
            {
                CoreFormsShared.ErrorMessageBox("You must define at least one color.");
                return;
            }

            // Save:
            try
            {
                // The file is written first, and cached bitmaps are deleted only after a
                // successful write. If SaveColorTable throws, neither the deletion nor the close
                // happens.
                this.SaveColorTable();
                CoreFormsShared.DeleteRasterBitmaps(m_Project, m_FileVizId, m_Var.DataSheetName);
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
            catch (Exception ex)
            {
                // Resetting DialogResult keeps the dialog open after the error, so the user can
                // try again or cancel.
                this.DialogResult = DialogResult.None;
                CoreFormsShared.ExceptionMessageBox("Error saving color map.", ex);
            }
        }

        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// SelectedRowCount skips the new-row placeholder, so right-clicking only that row leaves
        /// Delete disabled.
        /// </summary>
        private void ContextMenuStripMain_Opening(object sender, CancelEventArgs e)
        {
            // Update menu Delete Enabled state:
            this.CtxMenuDelete.Enabled = SelectedRowCount() > 0;
            // The null check covers the menu opening before Initialize has created the table.
            this.CtxMenuDeleteAll.Enabled = (m_DataTable != null) && (m_DataTable.DefaultView.Count > 0);
        }

        private void CtxMenuDelete_Click(object sender, EventArgs e)
        {
            this.DeleteSelectedRows();
        }

        /// <summary>
        /// Used by both the context menu and the Delete key. It collects the selected data rows,
        /// asks for confirmation with a message that fits the count (three rows gives "the 3
        /// selected rows"), deletes each row through CoreShared.DeleteTableRow and refreshes the
        /// button states.
        /// </summary>
        private void DeleteSelectedRows()
        {
            // Verify that there are rows to delete:
            List<DataRow> rowList = this.GetSelectedRows();

            // No prompt appears when nothing is selected or only the placeholder row is selected.
            if (rowList.Count == 0)
            {
                return;
            }

            // Prompt user with Yes/No messagebox:
            if (CoreFormsShared.ApplicationMessageBox((rowList.Count == 1) ?
                "Are you sure you want to delete the selected row?" :
                string.Format(CultureInfo.InvariantCulture, "Are you sure you want to delete the {0} selected rows?", rowList.Count), MessageBoxButtons.YesNo) != DialogResult.Yes)
            {
                return;
            }

            // Delete:
            foreach (DataRow row in rowList)
            {
                CoreShared.DeleteTableRow(m_DataTable, row);
            }

            this.UpdateUI();
        }

        private void CtxMenuDeleteAll_Click(object sender, EventArgs e)
        {
            if (CoreFormsShared.ApplicationMessageBox("Are you sure you want to delete all values?", MessageBoxButtons.YesNo) != DialogResult.Yes)
            {
                return;
            }

            // We need the CancelEdit here, otherwise the grid will still contain a row:
            this.DataGridViewMain.CancelEdit();

            // The grid is unbound while the rows are cleared and then rebound, so it rebuilds its
            // rows from the now empty view in one step.
            this.DataGridViewMain.DataSource = null;
            m_DataTable.Rows.Clear();
            this.DataGridViewMain.DataSource = m_DataTable.DefaultView;

            // Only the placeholder row is left, so UpdateUI disables OK and Export.
            this.UpdateUI();
        }

        private void DataGridViewMain_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            // Only right clicks on data rows matter; header clicks have RowIndex -1.
            if ((e.Button != MouseButtons.Right) || (e.RowIndex < 0))
            {
                return;
            }

            // Ensure that we have selected the row:
            var row = this.DataGridViewMain.Rows[e.RowIndex];

            // If the clicked row is already part of a multi-row selection, the whole selection
            // stays, and the context menu then deletes all of those rows. Otherwise the clicked
            // row alone becomes selected.
            if (!row.Selected)
            {
                this.DataGridViewMain.ClearSelection();
                row.Selected = true;
            }
        }

        // Handles the Click event for ButtonExport.
        private void ButtonExport_Click(object sender, EventArgs e)
        {
            // Stop editing, if applicable:
            if (!this.DataGridViewMain.EndEdit())
            {
                // EndEdit returns false when the pending cell value fails validation, such as a
                // non-numeric Value, so nothing is exported while an invalid edit is open.
                return;
            }

            // Ensure that there's anything in the color map:
            if (m_DataTable.DefaultView.Count == 0)
            {
                CoreFormsShared.ErrorMessageBox("There are no colors to export.");
                return;
            }

            // Prompt for filename:
            string fileNameToUse = System.IO.Path.GetFileName(Spatial.GetColorMapFileName(m_FileVizId, m_Project, m_Var.VariableName));

            // The dialog suggests only the file name part of the project's color map path, not its
            // folder.
            using (SaveFileDialog fileDialog = new SaveFileDialog()
            {
                Title = "Export Legend",
                Filter = "Color Map File (*.txt)|*.txt|All Files (*.*)|*.*",
                FileName = fileNameToUse,
                AddExtension = true,
                DefaultExt = "txt",
                OverwritePrompt = true,
            })
            {
                if (fileDialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                try
                {
                    // ExportColorTable deletes an existing file before writing it; OverwritePrompt
                    // above has already asked the user.
                    this.ExportColorTable(fileDialog.FileName);
                }
                catch (Exception ex)
                {
                    CoreFormsShared.ExceptionMessageBox("Error exporting the legend.", ex);
                    return;
                }

                CoreFormsShared.InformationMessageBox("The legend was exported to '{0}'.", fileDialog.FileName);
            }
        }

        // Handles the Click event for ButtonImport.
        private void ButtonImport_Click(object sender, EventArgs e)
        {
            // Stop editing, if applicable:
            if (!this.DataGridViewMain.EndEdit())
            {
                return;
            }

            // Prompt for filename:
            using (OpenFileDialog fileDialog = new OpenFileDialog()
            {
                Title = "Import Legend",
                Filter = "Color Map File (*.txt)|*.txt|All Files (*.*)|*.*",
                CheckFileExists = true,
            })
            {
                if (fileDialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                // Import:
                List<object[]> rowList;

                try
                {
                    // The file is parsed completely before the replace prompt, so a malformed file
                    // reports its error and leaves the current table untouched.
                    rowList = ReadALL(fileDialog.FileName);
                }
                catch (Exception ex)
                {
                    CoreFormsShared.ExceptionMessageBox("Error importing the legend.", ex);
                    return;
                }

                // The confirmation is skipped when the table is empty, since nothing would be
                // lost.
                if (m_DataTable.DefaultView.Count > 0 &&
                    CoreFormsShared.ApplicationMessageBox("This will replace the existing legend entries.  Continue?", MessageBoxButtons.YesNo) != DialogResult.Yes)
                {
                    return;
                }

                // We need the CancelEdit here, otherwise the grid will still contain a row:
                this.DataGridViewMain.CancelEdit();

                // Same unbind, clear and rebind sequence as Delete All; ReadALL returns the rows
                // in ascending numeric order of value.
                this.DataGridViewMain.DataSource = null;
                m_DataTable.Rows.Clear();

                foreach (object[] row in rowList)
                {
                    // Each array holds the value text, the "A,R,G,B" color text and the label or
                    // null, in the table's column order.
                    m_DataTable.Rows.Add(row);
                }

                this.DataGridViewMain.DataSource = m_DataTable.DefaultView;

                this.UpdateUI();
            }
        }

        /// <summary>
        /// Parses a color map file. Line one is skipped, line two must start with INTERPOLATION:,
        /// and every later non-blank line must read "value,red,green,blue,alpha,label". The
        /// SortedDictionary returns the rows ordered by numeric value, so lines for 10, 2 and 5
        /// come back as 2, 5, 10. Any malformed line stops the whole read with an
        /// InvalidOperationException that names a 1-based line number.
        /// </summary>
        private static List<object[]> ReadALL(string fileName)
        {
            string[] lines = System.IO.File.ReadAllLines(fileName);

            // Only the prefix is checked, so the interpolation kind after it can be anything.
            if (lines.Length < 2 || !lines[1].StartsWith("INTERPOLATION:", StringComparison.Ordinal))
            {
                throw new InvalidOperationException("This is not a valid color map file.  The second line must specify the interpolation type.");
            }

            SortedDictionary<double, object[]> map = new SortedDictionary<double, object[]>();

            // The loop starts at index 2 to skip the header and interpolation lines; i + 1 turns
            // the index into the 1-based line number used in messages.
            for (int i = 2; i < lines.Length; i++)
            {
                string line = lines[i];

                if (!string.IsNullOrWhiteSpace(line))
                {
                    // A label that contains a comma yields more than six fields and is rejected,
                    // which is why ExportColorTable strips commas.
                    string[] items = line.Split(',');

                    if (items.Length != 6)
                    {
                        throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Line {0} of the color map file does not have six comma-separated fields.", i + 1));
                    }

                    double value;

                    // NumberStyles.Any with the invariant culture accepts forms such as " 1.5" or
                    // "1e3". The row keeps the trimmed original text, not the parsed number.
                    if (!double.TryParse(items[0], NumberStyles.Any, CultureInfo.InvariantCulture, out value))
                    {
                        throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Line {0} of the color map file does not begin with a number.", i + 1));
                    }

                    // Duplicates are found by numeric value, so "1" and "1.0" collide.
                    if (map.ContainsKey(value))
                    {
                        throw new InvalidOperationException(string.Format(
                            CultureInfo.InvariantCulture,
                            "The color map file contains more than one entry for the value '{0}'.",
                            items[0].Trim()));
                    }

                    // The file order is red, green, blue, alpha, while the table text puts alpha
                    // first, as ColorToString writes it.
                    int r = ParseColorComponent(items[1], i + 1);
                    int g = ParseColorComponent(items[2], i + 1);
                    int b = ParseColorComponent(items[3], i + 1);
                    int a = ParseColorComponent(items[4], i + 1);
                    var intValue = items[0].Trim();
                    var label = items[5].Trim();
                    // A label equal to the value is stored as null, the reverse of
                    // ExportColorTable writing the value as the label when none is set.
                    if (string.Compare(label, intValue, StringComparison.Ordinal) == 0)
                    {
                        label = null;
                    }

                    map.Add(value, new object[] { intValue, ColorToString(Color.FromArgb(a, r, g, b)), label });
                }
            }

            // A file with only the two header lines, or only blank lines after them, is rejected.
            if (map.Count == 0)
            {
                throw new InvalidOperationException("The color map file does not contain any colors.");
            }

            return new List<object[]>(map.Values);
        }

        /// <summary>
        /// Accepts only whole numbers from 0 to 255 after trimming. For example, " 128 " gives 128,
        /// while "256", "-1" or "12.5" throw with the given line number.
        /// </summary>
        private static int ParseColorComponent(string value, int lineNumber)
        {
            int component;

            if (!int.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out component) ||
                component < 0 || component > 255)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Line {0} of the color map file contains an invalid color component '{1}'.", lineNumber, value.Trim()));
            }

            return component;
        }

        /// <summary>
        /// The grid shows a new-row placeholder while AllowUserToAddRows is on, so a count above
        /// one means at least one real entry; OK and Export are enabled only then.
        /// </summary>
        private void UpdateUI()
        {
            this.ButtonOK.Enabled = (this.DataGridViewMain.Rows.Count > 1);
            this.ButtonExport.Enabled = (this.DataGridViewMain.Rows.Count > 1);
        }

        /// <summary>
        /// Scans every grid row and counts the selected ones that are not the placeholder; the
        /// result enables the context menu's Delete item.
        /// </summary>
        private int SelectedRowCount()
        {
            int selectedRowCount = 0;

            foreach (DataGridViewRow gridRow in this.DataGridViewMain.Rows)
            {
                if (!gridRow.IsNewRow && gridRow.Selected)
                {
                    selectedRowCount += 1;
                }
            }

            return selectedRowCount;
        }

        /// <summary>
        /// Writes the color in alpha, red, green, blue order, so opaque red becomes "255,255,0,0";
        /// StringToColor reads the same order back.
        /// </summary>
        private static string ColorToString(Color color)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", color.A, color.R, color.G, color.B);
        }

        private static Color StringToColor(string value)
        {
            // Text that does not split into exactly four parts, such as "255,0,0", falls back to
            // black. A non-numeric part makes Convert.ToInt32 throw, and an out-of-range part
            // makes Color.FromArgb throw.
            string[] parts = value.Split(Convert.ToChar(",", CultureInfo.InvariantCulture));

            if (parts.Length == 4)
            {
                return Color.FromArgb(
                    Convert.ToInt32(parts[0], CultureInfo.InvariantCulture),
                    Convert.ToInt32(parts[1], CultureInfo.InvariantCulture),
                    Convert.ToInt32(parts[2], CultureInfo.InvariantCulture),
                    Convert.ToInt32(parts[3], CultureInfo.InvariantCulture));
            }

            return Color.Black;
        }

        /// <summary>
        /// Treats null, DBNull from an empty data cell and blank text alike, so "  " counts as
        /// empty while "0" does not.
        /// </summary>
        private static bool IsValueNullOrWhiteSpace(object v)
        {
            if (v == null)
            {
                return true;
            }

            if (v == DBNull.Value)
            {
                return true;
            }

            return string.IsNullOrWhiteSpace(Convert.ToString(v, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Opens the color picker for the given cell, seeded with the cell's current color or with
        /// white when the cell is empty. A chosen color is written back through SetCellValue as
        /// "A,R,G,B" text; cancelling leaves the cell unchanged.
        /// </summary>
        private void ShowColorSelectorDialog(int rowIndex, int columnIndex)
        {
            // Existing color, default to white:
            Color existingColor = Color.White;
            var cell = (DataGridViewTextBoxCell)this.DataGridViewMain.Rows[rowIndex].Cells[columnIndex];

            if (!IsValueNullOrWhiteSpace(cell.Value))
            {
                existingColor = StringToColor(Convert.ToString(cell.Value, CultureInfo.InvariantCulture));
            }

            // Create new dialog, pre-populate with current color:
            ColorDialog colorDialog = new ColorDialog() { Color = existingColor };

            if (colorDialog.ShowDialog(this) == DialogResult.OK)
            {
                this.SetCellValue(rowIndex, columnIndex, ColorToString(colorDialog.Color));
            }
        }

        /// <summary>
        /// Paints a Color cell as a solid swatch of its stored color, or white if it is empty.
        /// Setting e.Handled at the end makes the grid skip its own painting for this cell, so the
        /// right and bottom grid lines and a dotted focus box for the current cell are drawn here.
        /// </summary>
        private void DrawColorSquare(DataGridViewCellPaintingEventArgs e)
        {
            // Existing color, default to white:
            Color existingColor = Color.White;
            DataGridViewTextBoxCell cell = (DataGridViewTextBoxCell)this.DataGridViewMain.Rows[e.RowIndex].Cells[e.ColumnIndex];

            if (!IsValueNullOrWhiteSpace(cell.Value))
            {
                existingColor = StringToColor(Convert.ToString(cell.Value, CultureInfo.InvariantCulture));
            }

            // Draw the background:
            using (SolidBrush backBrush = new SolidBrush(existingColor))
            {
                e.Graphics.FillRectangle(backBrush, e.CellBounds);
            }

            // Draw the vertical (right side) and horizontal (bottom) lines:
            using (Pen lines = new Pen(this.DataGridViewMain.GridColor))
            {
                // Right - 1 and Bottom - 1 are the last pixel column and row inside CellBounds.
                e.Graphics.DrawLine(lines, e.CellBounds.Left, e.CellBounds.Bottom - 1, e.CellBounds.Right - 1, e.CellBounds.Bottom - 1);
                e.Graphics.DrawLine(lines, e.CellBounds.Right - 1, e.CellBounds.Top, e.CellBounds.Right - 1, e.CellBounds.Bottom);

                // Draw an inner dashed border if it is the current cell:
                if (ReferenceEquals(cell, this.DataGridViewMain.CurrentCell))
                {
                    // Draw a dashed line around the cell:
                    using (Pen dashes = new Pen(Color.Black))
                    {
                        dashes.DashStyle = DashStyle.Dot;

                        // The dotted box is inset 2 pixels from the top and left and 4 from the
                        // right and bottom; for a cell at 0,0 that is 100 by 20, it runs from 2,2
                        // to 96,16.
                        e.Graphics.DrawLine(dashes, e.CellBounds.Left + 2, e.CellBounds.Top + 2, e.CellBounds.Right - 4, e.CellBounds.Top + 2);
                        e.Graphics.DrawLine(dashes, e.CellBounds.Right - 4, e.CellBounds.Top + 2, e.CellBounds.Right - 4, e.CellBounds.Bottom - 4);
                        e.Graphics.DrawLine(dashes, e.CellBounds.Right - 4, e.CellBounds.Bottom - 4, e.CellBounds.Left + 2, e.CellBounds.Bottom - 4);
                        e.Graphics.DrawLine(dashes, e.CellBounds.Left + 2, e.CellBounds.Bottom - 4, e.CellBounds.Left + 2, e.CellBounds.Top + 2);
                    }
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// Writes the legend to the project's color map path for this variable, in the same format
        /// as Export.
        /// </summary>
        private void SaveColorTable()
        {
            this.ExportColorTable(Spatial.GetColorMapFileName(m_FileVizId, m_Project, m_Var.VariableName));
        }

        /// <summary>
        /// Writes a header line, an INTERPOLATION:DISCRETE line and then one
        /// "value,red,green,blue,alpha,label" line per current row, which is the layout ReadALL
        /// expects.
        /// </summary>
        private void ExportColorTable(string fileName)
        {
            // Export a .txt file in QGIS-compatible color map format:

            if (System.IO.File.Exists(fileName))
            {
                System.IO.File.Delete(fileName);
            }

            // The Value column holds strings, so rows sort as text and not as numbers; for
            // example, "10" comes before "9". CurrentRows leaves out deleted rows.
            var dv = new DataView(m_DataTable, null, this.ValueColumn.Name, DataViewRowState.CurrentRows);

            using (StreamWriter sw = System.IO.File.CreateText(fileName))
            {
                // The five trailing commas give the header six comma-separated fields like the
                // data lines; ReadALL skips this line.
                sw.WriteLine(string.Format(CultureInfo.InvariantCulture, "# Pelberex Generated {0} Color Map (QGIS-compatible),,,,,", m_Var.DisplayName));
                sw.WriteLine("INTERPOLATION:DISCRETE");

                foreach (DataRowView rowViewRow in dv)
                {
                    DataRow row = rowViewRow.Row;

                    // Export format: "value,red,green,blue,alpha,label"

                    // Values and labels cannot contain commas:
                    var valueString = Convert.ToString(row[this.ValueColumn.Name], CultureInfo.InvariantCulture).Replace(",", string.Empty);
                    var colorString = Convert.ToString(row[this.ColorColumn.Name], CultureInfo.InvariantCulture);
                    // Convert.ToString turns a DBNull label into an empty string, which the check
                    // below replaces with the value.
                    var labelString = Convert.ToString(row[this.LabelColumn.Name], CultureInfo.InvariantCulture).Replace(",", string.Empty);

                    if (string.IsNullOrWhiteSpace(labelString))
                    {
                        // If the label is empty, use the value for the label:
                        labelString = valueString;
                    }

                    // colorParts holds alpha, red, green, blue, taken from ColorToString text, so
                    // the write below reorders them: "255,10,20,30" is written as 10,20,30,255.
                    string[] colorParts = colorString.Split(',');

                    sw.WriteLine("{0},{1},{2},{3},{4},{5}", valueString, colorParts[1], colorParts[2], colorParts[3], colorParts[0], labelString);
                }
            }
        }

        /// <summary>
        /// Commits a value to a cell as if the user had typed it. The edit mode is switched to
        /// EditProgrammatically so that BeginEdit works whatever the current mode is; the cell is
        /// then marked dirty, edited and committed, and the original mode is restored.
        /// </summary>
        private void SetCellValue(int rowIndex, int columnIndex, object value)
        {
            // Ugly, but necessary:
            DataGridViewEditMode editMode = this.DataGridViewMain.EditMode;
            this.DataGridViewMain.EditMode = DataGridViewEditMode.EditProgrammatically;

            DataGridViewTextBoxCell gvCell = (DataGridViewTextBoxCell)this.DataGridViewMain.Rows[rowIndex].Cells[columnIndex];
            this.DataGridViewMain.CurrentCell = gvCell;
            this.DataGridViewMain.NotifyCurrentCellDirty(true);
            this.DataGridViewMain.BeginEdit(false);
            gvCell.Value = value;
            this.DataGridViewMain.EndEdit(DataGridViewDataErrorContexts.Commit);
            this.DataGridViewMain.EditMode = editMode;
            this.DataGridViewMain.InvalidateCell(gvCell);
            this.DataGridViewMain.Invalidate();
            // After the cell is repainted, the current cell moves to the same row's Value cell
            // through an empty edit and then returns to the edited cell.
            this.DataGridViewMain.CurrentCell = this.DataGridViewMain.Rows[rowIndex].Cells[this.ValueColumn.Index];
            this.DataGridViewMain.BeginEdit(false);
            this.DataGridViewMain.EndEdit();
            this.DataGridViewMain.CurrentCell = gvCell;
        }

        /// <summary>
        /// Maps each selected grid row to its DataRow through the DataRowView it is bound to,
        /// skipping the placeholder row.
        /// </summary>
        private List<DataRow> GetSelectedRows()
        {
            List<DataRow> list = new List<DataRow>();

            foreach (DataGridViewRow r in this.DataGridViewMain.SelectedRows)
            {
                if (!r.IsNewRow)
                {
                    var view = (DataRowView)r.DataBoundItem;
                    list.Add(view.Row);
                }
            }

            return list;
        }

        private void DataGridViewMain_SelectionChanged(object sender, EventArgs e)
        {
            this.UpdateUI();
        }

        /// <summary>
        /// Header clicks, with index -1, are ignored. A double click on a Color cell opens the
        /// picker, since that read-only column cannot be typed into.
        /// </summary>
        private void DataGridViewMain_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex < 0)
            {
                return;
            }

            // Check to see if user clicked on a Color cell:
            if (ReferenceEquals(this.DataGridViewMain.Columns[e.ColumnIndex], this.ColorColumn))
            {
                this.ShowColorSelectorDialog(e.RowIndex, e.ColumnIndex);
            }
        }

        /// <summary>
        /// Only Color data cells are custom drawn; headers and the other columns keep the grid's
        /// default painting.
        /// </summary>
        private void DataGridViewMain_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex < 0)
            {
                return;
            }

            if (ReferenceEquals(this.DataGridViewMain.Columns[e.ColumnIndex], this.ColorColumn))
            {
                this.DrawColorSquare(e);
            }
        }

        private void DataGridViewMain_KeyDown(object sender, KeyEventArgs e)
        {
            if (this.DataGridViewMain.CurrentCell == null)
            {
                return;
            }

            // Delete goes through the confirming DeleteSelectedRows, and e.Handled stops the grid
            // from also processing the key.
            if (e.KeyCode == Keys.Delete)
            {
                this.DeleteSelectedRows();
                e.Handled = true;
                return;
            }

            // Enter on a Color cell opens the picker instead of moving to another row.
            if (ReferenceEquals(this.DataGridViewMain.Columns[this.DataGridViewMain.CurrentCell.ColumnIndex], this.ColorColumn) && e.KeyCode == Keys.Return)
            {
                this.ShowColorSelectorDialog(this.DataGridViewMain.CurrentCell.RowIndex, this.DataGridViewMain.CurrentCell.ColumnIndex);
                e.Handled = true;
                return;
            }
        }

        private void DataGridViewMain_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // Clicking a row header switches to EditOnKeystrokeOrF2 and ends any edit, so
            // selecting whole rows opens no editor. Clicking a cell switches back to EditOnEnter
            // and starts editing at once. The mode stays until the next click changes it.
            if (e.ColumnIndex == -1)
            {
                // Click on the row header:
                this.DataGridViewMain.EditMode = DataGridViewEditMode.EditOnKeystrokeOrF2;
                this.DataGridViewMain.EndEdit();
            }
            else
            {
                // Single click on a cell:
                this.DataGridViewMain.EditMode = DataGridViewEditMode.EditOnEnter;
                this.DataGridViewMain.BeginEdit(false);
            }
        }

        /// <summary>
        /// Checks only Value cells the user changed. Non-blank text must parse as an
        /// invariant-culture Float, so "2.5" and "1e3" pass while "2,5" fails. Cancelling keeps
        /// focus in the cell until the value is fixed.
        /// </summary>
        private void DataGridViewMain_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex < 0)
            {
                return;
            }

            // Only checking when the cell has changed:
            if (!this.DataGridViewMain.IsCurrentCellDirty)
            {
                return;
            }

            double gridDouble;

            // Check to see if any invalid ValueColumn entries exist:
            if (ReferenceEquals(this.DataGridViewMain.Columns[e.ColumnIndex], this.ValueColumn))
            {
                if (!IsValueNullOrWhiteSpace(e.FormattedValue))
                {
                    // This parse uses the invariant culture, matching how the value is read
                    // elsewhere. A blank value is allowed here and rejected when the row is left.
                    if (!double.TryParse(Convert.ToString(e.FormattedValue, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out gridDouble))
                    {
                        CoreFormsShared.ErrorMessageBox("The Value must be a number.");
                        e.Cancel = true;
                    }
                }
            }
        }

        private void DataGridViewMain_RowValidating(object sender, DataGridViewCellCancelEventArgs e)
        {
            // This is the event handler for when we are about to change rows OR exit the edit grid.

            if (e.RowIndex < 0 || e.ColumnIndex < 0)
            {
                return;
            }

            // Only checking when leaving this row:
            if (!this.DataGridViewMain.IsCurrentRowDirty)
            {
                return;
            }

            // Checks run in the order value, color, uniqueness, and the first failure cancels
            // leaving the row.
            DataGridViewRow row = this.DataGridViewMain.Rows[e.RowIndex];
            object valueObject = row.Cells[this.ValueColumn.Index].Value;
            object colorObject = row.Cells[this.ColorColumn.Index].Value;

            // Check for NULL Value
            if (IsValueNullOrWhiteSpace(valueObject))
            {
                CoreFormsShared.ErrorMessageBox("You must provide a Value.");
                e.Cancel = true;
                return;
            }

            // Check for NULL Color
            if (IsValueNullOrWhiteSpace(colorObject))
            {
                CoreFormsShared.ErrorMessageBox("You must choose a Color.");
                e.Cancel = true;
                return;
            }

            // Check for Non-unique Value
            if (!this.IsValueUnique())
            {
                CoreFormsShared.ErrorMessageBox("The specified Value is not unique.");
                // For a duplicate, focus moves to the Value cell and editing starts with its text
                // selected, so the user can retype it.
                this.DataGridViewMain.CurrentCell = row.Cells[this.ValueColumn.Name];
                this.DataGridViewMain.BeginEdit(true);
                e.Cancel = true;
                return;
            }
        }

        private bool IsValueUnique()
        {
            // Check for Non-unique Value for all rows
            Dictionary<double, bool> dict = new Dictionary<double, bool>();

            foreach (DataRowView dataRow in m_DataTable.DefaultView)
            {
                var ColorTableValue = Convert.ToDouble(dataRow.Row[this.ValueColumn.Name], CultureInfo.InvariantCulture);

                if (dict.ContainsKey(ColorTableValue))
                {
                    return false;
                }
                else
                {
                    dict.Add(ColorTableValue, true);
                }
            }

            return true;
        }

        /// <summary>
        /// Changes only how Value cells are shown; the stored string stays as typed, while the grid
        /// displays it with four decimals.
        /// </summary>
        private void DataGridViewMain_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (e.Value == null || e.Value == DBNull.Value)
            {
                return;
            }

            if (e.ColumnIndex != this.ValueColumn.Index)
            {
                return;
            }

            // Show numeric values rounded to four decimals:
            string valueAsString = Convert.ToString(e.Value);

            if (string.IsNullOrWhiteSpace(valueAsString))
            {
                return;
            }

            e.Value = DataGridViewMain_Format4(valueAsString);
        }

        /// <summary>
        /// Parses with NumberStyles.Any and the invariant culture and returns F4 text, so "2.5"
        /// shows as "2.5000" and "3.14159" as "3.1416". Text that does not parse is returned
        /// unchanged.
        /// </summary>
        private static string DataGridViewMain_Format4(string valueAsString)
        {
            if (double.TryParse(valueAsString, NumberStyles.Any, CultureInfo.InvariantCulture, out double v))
            {
                v = Math.Round(v, 4);
                return v.ToString("F4", CultureInfo.InvariantCulture);
            }

            // Cannot parse, return as-is:
            return valueAsString;
        }
    }
}
