/*
 * Builds a grid of the folders that exist for a library file, each with a Delete check box, and
 * reports which optional folders are left checked. Initialize fills the grid from the file name
 * and, when the file exists, from the custom paths stored in the library. The Delete properties
 * then find their rows by tag. ConfirmDeleteCustomLibraryPaths ends any check box edit in
 * progress, so reading the properties after calling it sees the user's last click.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// Lists the folders that go with a library file. The folders beside the file are always
    /// deleted with it; the backup and publish folders beside it, and any folders the library
    /// keeps elsewhere (custom folders), are deleted only when checked.
    /// </summary>
    internal class DeleteLibraryControl : UserControl
    {
        /// <summary>
        /// Row tags that link each optional folder row to the property reporting its check box; the
        /// fixed library folder rows carry a null tag.
        /// </summary>
        private const string ROW_CUSTOM_DATA = "CustomData";
        private const string ROW_CUSTOM_TEMP = "CustomTemp";
        private const string ROW_RELATIVE_BACKUP = "RelativeBackup";
        private const string ROW_CUSTOM_BACKUP = "CustomBackup";
        private const string ROW_RELATIVE_PUBLISH = "RelativePublish";
        private const string ROW_CUSTOM_PUBLISH = "CustomPublish";

        private readonly BaseDataGridView m_Grid;
        /// <summary>
        /// Kept as the first column because IsChecked and AddRow use cell 0 for the check box.
        /// </summary>
        private readonly DataGridViewCheckBoxColumn m_DeleteColumn;

        public DeleteLibraryControl()
        {
            m_Grid = new BaseDataGridView();
            m_Grid.Dock = DockStyle.Fill;
            m_Grid.AllowUserToAddRows = false;
            m_Grid.AllowUserToDeleteRows = false;
            m_Grid.AllowUserToResizeRows = false;
            m_Grid.RowHeadersVisible = false;
            m_Grid.BackgroundColor = Color.White;
            m_Grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            m_Grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;

            m_DeleteColumn = new DataGridViewCheckBoxColumn();
            m_DeleteColumn.HeaderText = "Delete";
            m_DeleteColumn.FillWeight = 15;
            m_Grid.Columns.Add(m_DeleteColumn);
            m_Grid.Columns.Add(new DataGridViewTextBoxColumn() { HeaderText = "Folder", ReadOnly = true, FillWeight = 25 });
            m_Grid.Columns.Add(new DataGridViewTextBoxColumn() { HeaderText = "Location", ReadOnly = true, FillWeight = 60 });

            this.Controls.Add(m_Grid);
        }

        /// <summary>
        /// Gets the grid of folders.
        /// </summary>
        public DataGridView DataGridViewMain
        {
            get { return m_Grid; }
        }

        public bool DeleteCustomInputFolder
        {
            get { return this.IsChecked(ROW_CUSTOM_DATA); }
        }

        public bool DeleteCustomTempFolder
        {
            get { return this.IsChecked(ROW_CUSTOM_TEMP); }
        }

        public bool DeleteRelativeBackupFolder
        {
            get { return this.IsChecked(ROW_RELATIVE_BACKUP); }
        }

        public bool DeleteCustomBackupFolder
        {
            get { return this.IsChecked(ROW_CUSTOM_BACKUP); }
        }

        public bool DeleteRelativePublishFolder
        {
            get { return this.IsChecked(ROW_RELATIVE_PUBLISH); }
        }

        public bool DeleteCustomPublishFolder
        {
            get { return this.IsChecked(ROW_CUSTOM_PUBLISH); }
        }

        /// <summary>
        /// Lists the folders of the library file.
        /// </summary>
        public void Initialize(string fileName)
        {
            m_Grid.Rows.Clear();

            foreach (string ext in new string[] { ".data", ".extdata", ".input", ".output", ".temp" })
            {
                // A folder named after the file plus each of these extensions is checked and
                // locked, so it is always deleted; for example "a.ssim" gives "a.ssim.data",
                // "a.ssim.extdata" and so on.
                this.AddRow(null, "Library folder", fileName + ext, true, true);
            }

            // Checked by default but left editable, so the user may keep these folders.
            this.AddRow(ROW_RELATIVE_BACKUP, "Backup folder", fileName + ".backup", true, false);
            this.AddRow(ROW_RELATIVE_PUBLISH, "Publish folder", fileName + ".publish", true, false);

            // The custom folder paths are read from the library file itself, so they are listed
            // only when the file exists and GetLibraryFolderDataRaw returns data.
            RawLibraryPathData raw = File.Exists(fileName) ? CoreShared.GetLibraryFolderDataRaw(fileName) : null;

            if (raw != null)
            {
                // Custom rows start unchecked; an empty path or a folder that does not exist is
                // dropped by AddRow.
                this.AddRow(ROW_CUSTOM_DATA, "Custom data folder", raw.CustomDataFolder, false, false);
                this.AddRow(ROW_CUSTOM_TEMP, "Custom temporary folder", raw.CustomTempFolder, false, false);
                this.AddRow(ROW_CUSTOM_BACKUP, "Custom backup folder", raw.CustomBackupFolder, false, false);
                this.AddRow(ROW_CUSTOM_PUBLISH, "Custom publish folder", raw.CustomPublishFolder, false, false);
            }
        }

        /// <summary>
        /// Asks the user to confirm when folders kept outside the library's folder are checked.
        /// </summary>
        public bool ConfirmDeleteCustomLibraryPaths()
        {
            // Commits a check box the user is still editing; otherwise the last click may not yet
            // be in the cell value that IsChecked reads.
            m_Grid.EndEdit();

            // Only custom folders need confirming; the relative backup and publish folders are
            // deleted on their check alone.
            if (!this.DeleteCustomInputFolder && !this.DeleteCustomTempFolder && !this.DeleteCustomBackupFolder && !this.DeleteCustomPublishFolder)
            {
                return true;
            }

            return CoreFormsShared.ApplicationMessageBox(
                "The checked custom folders and everything in them will be deleted. Continue?", MessageBoxButtons.YesNo) == DialogResult.Yes;
        }

        private void AddRow(string tag, string name, string path, bool isChecked, bool isFixed)
        {
            // A folder that does not exist is not listed.
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
            {
                return;
            }

            // Values are given in column order: Delete, Folder, Location.
            int i = m_Grid.Rows.Add(isChecked, name, path);
            m_Grid.Rows[i].Tag = tag;
            // A fixed row locks its check box at the value given, which Initialize always passes
            // as true.
            m_Grid.Rows[i].Cells[0].ReadOnly = isFixed;
        }

        private bool IsChecked(string tag)
        {
            // Linear search by tag; a row that AddRow skipped yields false, and the null tag of a
            // fixed row never matches one of the constants.
            foreach (DataGridViewRow r in m_Grid.Rows)
            {
                if ((string)r.Tag == tag)
                {
                    // Convert.ToBoolean turns a null cell value into false.
                    return Convert.ToBoolean(r.Cells[0].Value);
                }
            }

            return false;
        }
    }
}
