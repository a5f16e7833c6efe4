/*
 * Lists packages that have templates, shows the chosen package's templates as tiles, and creates a
 * new library file in a chosen folder. LoadPackageTypes must be called before the dialog is shown:
 * it builds the DataTable, binds it to the grid sorted by name, and fills in a default folder.
 * Each grid selection rebuilds the tile strip, proposes a file name from the selected tile and
 * updates the label. OK validates the name and folder, creates the file and records the package
 * and template; callers read these through the getters after the dialog closes with OK.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PelbeRex.Core;
using PelbeRex.Core.Forms;
using PelbeRex.Apex.Forms;
using PelbeRex.Studio.Properties;
using Studio.Ui.Controls;
using LibraryFiles;

namespace NewLibraryFromTemplate
{
    internal partial class NewLibraryForm : Form
    {
        #region Private fields
        /// <summary>
        /// Rows behind the grid. Its column names are the grid columns' Name values, which match
        /// their DataPropertyName, so binding lines each value up with its column.
        /// </summary>
        private DataTable m_table;
        private PackageTypeCollection m_packageTypes;
        private SaveAsLibraryData m_newLibraryData;
        private ExplorerItem m_newLibrary;
        private Package m_package;
        /// <summary>
        /// Set by the first user edit of the file name; after that, choosing a tile or package no
        /// longer overwrites the name. Nothing shown resets it.
        /// </summary>
        private bool m_nameHasChanged = false;
        /// <summary>
        /// Number of tile widths the strip is shifted left, which is the index of the leftmost
        /// visible tile.
        /// </summary>
        private int m_start = 0;
        /// <summary>
        /// True while code writes the file name, so TextChanged does not count that write as a user
        /// edit.
        /// </summary>
        private bool m_isLoading = true;
        #endregion

        #region Constructors

        public NewLibraryForm()
        {
            // Handlers are attached after InitializeComponent, because the controls only exist
            // once it has run.
            this.InitializeComponent();

            this.browseButton.Click += this.OnButtonBrowse_Click;
            this.okButton.Click += this.OnButtonOK_Click;
            this.cancelButton.Click += this.OnButtonCancel_Click;

            this.packageGrid.SelectionChanged += this.OnDataGridViewMain_SelectionChanged;
            this.fileNameTextBox.TextChanged += this.OnTextBoxName_TextChanged;
            this.ButtonLibRight.Click += this.OnButtonLibRight_Click;
            this.ButtonLibLeft.Click += this.OnButtonLibLeft_Click;
        }

        #endregion
        #region Public methods

        /// <summary>
        /// These values are set by OnButtonOK_Click only after the library file is created; the
        /// setters let callers preset them.
        /// </summary>
        public SaveAsLibraryData GetSavedLibrary()
        {
            return m_newLibraryData;
        }

        public void SetSavedLibrary(SaveAsLibraryData value)
        {
            m_newLibraryData = value;
        }

        public ExplorerItem GetSelectedLibrary()
        {
            return m_newLibrary;
        }

        public void SetSelectedLibrary(ExplorerItem value)
        {
            m_newLibrary = value;
        }

        public Package GetSelectedPackage()
        {
            return m_package;
        }

        public void SetSelectedPackage(Package value)
        {
            m_package = value;
        }

        public void LoadPackageTypes(PackageTypeCollection types)
        {
            m_packageTypes = types;

            this.packageGrid.MultiSelect = false;
            this.packageGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.packageGrid.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            this.packageGrid.BackgroundColor = SystemColors.Control;
            this.packageGrid.StandardTab = true;

            this.NameColumn.DefaultCellStyle.Padding = new Padding(4, 0, 0, 0);
            this.DescriptionColumn.DefaultCellStyle.Padding = new Padding(4, 0, 0, 0);
            this.VersionColumn.DefaultCellStyle.Padding = new Padding(4, 0, 0, 0);

            this.VersionColumn.SortMode = DataGridViewColumnSortMode.NotSortable;

            // Design borders

            this.PanelLibsContainer.BorderColor = Color.LightGray;
            this.PanelLibNav.BorderColor = Color.FromArgb(181, 214, 251);
            this.bottomPanel.BorderColor = Color.LightGray;
            this.bottomPanel.BackColor = Color.FromArgb(214, 219, 233);

            this.PanelGrid.PaintTopBorder = false;
            this.PanelGrid.PaintLeftBorder = false;
            this.PanelGrid.PaintRightBorder = false;
            this.PanelGrid.PaintBottomBorder = false;

            this.PanelLibsContainer.PaintTopBorder = true;
            this.PanelLibsContainer.PaintLeftBorder = true;
            this.PanelLibsContainer.PaintRightBorder = true;
            this.PanelLibsContainer.PaintBottomBorder = true;

            this.PanelLibStrip.PaintTopBorder = false;
            this.PanelLibStrip.PaintLeftBorder = false;
            this.PanelLibStrip.PaintRightBorder = false;
            this.PanelLibStrip.PaintBottomBorder = false;

            this.PanelLibNav.PaintTopBorder = false;
            this.PanelLibNav.PaintLeftBorder = true;
            this.PanelLibNav.PaintRightBorder = false;
            this.PanelLibNav.PaintBottomBorder = false;

            this.bottomPanel.PaintTopBorder = true;
            this.bottomPanel.PaintLeftBorder = false;
            this.bottomPanel.PaintRightBorder = false;
            this.bottomPanel.PaintBottomBorder = false;

            // SetupTable must run before SetupGrid, which wraps m_table in a view.
            this.SetupTable();
            this.SetupGrid();
            this.SetDefaultDirectory();

            this.ActiveControl = this.packageGrid;
        }

        #endregion
        #region Private methods
        private void SetupTable()
        {
            // Invariant culture keeps sorting and comparison independent of the user's locale.
            m_table = new DataTable { Locale = CultureInfo.InvariantCulture };
            m_table.Columns.Add(new DataColumn(this.NameColumn.Name, typeof(string)));
            m_table.Columns.Add(new DataColumn(this.DescriptionColumn.Name, typeof(string)));
            m_table.Columns.Add(new DataColumn(this.VersionColumn.Name, typeof(string)));

            foreach (PackageType pt in m_packageTypes)
            {
                // Only the last entry in each type's Packages is offered, and only if it has
                // templates; other types get no row.
                Package pkg = pt.Packages.Last();

                if (pkg.OnlineLibraries.Count > 0)
                {
                    m_table.Rows.Add(new object[] { pkg.Name, pkg.Description, pkg.Version });
                }
            }
        }

        private void SetupGrid()
        {
            // No filter, sorted by the Name column, current rows only.
            this.packageGrid.DataSource = new DataView(m_table, null, this.NameColumn.Name, DataViewRowState.CurrentRows);
        }

        private void SetDefaultDirectory()
        {
            AddPackageSettings s = new AddPackageSettings();
            string path = s.CurrentOpenLibraryFolder;

            // Falls back to the documents folder when the saved folder is blank or no longer
            // exists.
            if (string.IsNullOrWhiteSpace(path) || !Directory.Exists(path))
            {
                path = CoreShared.GetDocumentsFolder(true);
            }
            this.folderTextBox.Text = path;
        }

        private string GetSelectedValue()
        {
            // Reads the first selected row; with MultiSelect off there is at most one.
            return Convert.ToString(this.packageGrid.SelectedRows[0].Cells[this.NameColumn.Name].Value);
        }

        private string GetSelectedValueVersion()
        {
            return Convert.ToString(this.packageGrid.SelectedRows[0].Cells[this.VersionColumn.Name].Value);
        }

        private Package GetPackage()
        {
            string selectedName = this.GetSelectedValue();
            string selectedVersion = this.GetSelectedValueVersion();
            // The package is found again from the row's name and version text.
            return m_packageTypes.GetPackage(selectedName, selectedVersion);
        }

        private ExplorerItem GetLibrary()
        {
            // Returns the item of the first selected tile, or null if no tile is selected.
            foreach (TileButton ctrl in this.PanelLibStrip.Controls)
            {
                if (ctrl.IsSelected())
                {
                    return ctrl.GetItem();
                }
            }
            return null;
        }

        /// <summary>
        /// Shared by Dispose and LoadLibraries: unhooks and disposes every tile, then empties the
        /// strip before new tiles are added.
        /// </summary>
        private void OnDispose()
        {
            foreach (TileButton ctrl in this.PanelLibStrip.Controls)
            {
                ctrl.Click -= this.OnLibrary_Click;
                ctrl.Dispose();
            }
            this.PanelLibStrip.Controls.Clear();
        }

        private void LoadLibraries()
        {
            // Old tiles are removed first, so the strip holds only the current package's
            // templates.
            this.OnDispose();

            int x = 0;
            Package pkg = this.GetPackage();

            for (int i = 0; i < pkg.OnlineLibraries.Count; i++)
            {
                // Each tile sits 6 pixels after the previous one and is 120 wide, so tiles start
                // at x = 6, 132, 258, and so on.
                x += 6;

                OnlineLibrary item = pkg.OnlineLibraries[i];

                ExplorerItem library = new ExplorerItem(item.Name, item.DisplayName, 
                    item.Description, item.LibraryLocation, item.ImageLocation, item.PackageName,
                    item.PackageVersion, this);

                TileButton ctrl = new TileButton(library, x, 6, 120, 60);
                // The first tile starts selected, so GetLibrary has a result right after loading.
                ctrl.SetSelected(i == 0);
                ctrl.Click += this.OnLibrary_Click;
                this.PanelLibStrip.Controls.Add(ctrl);
                x = x + 120;
            }
            // New tiles start unshifted, so the scroll position is reset.
            m_start = 0;
        }

        private void OnSetLibraryName()
        {
            if (!m_nameHasChanged)
            {
                // The guard flag stops this write from marking the name as user-edited; a tile
                // named Alpha gives Alpha.ssim.
                m_isLoading = true;
                ExplorerItem library = this.GetLibrary();
                this.fileNameTextBox.Text = library.Name + ".ssim";
                m_isLoading = false;
            }
        }

        private void OnUpdatePackageLabel()
        {
            Package pkg = this.GetPackage();
            this.LabelStartingLibs.Text = string.Format("Available templates for '{0}':", pkg.Name);
        }

        private static bool IsValidFileName(string name)
        {
            // Only an empty or whitespace name is rejected here; character checks happen in
            // OnButtonOK_Click.
            if (string.IsNullOrWhiteSpace(name))
            {
                CoreFormsShared.InformationMessageBox("You must provide a file name.");
                return false;
            }
            return true;
        }

        private bool CreateFolder(string path)
        {
            try
            {
                // Returns true if the folder exists or was created. Any exception is reported and
                // gives false, so OK stops without closing.
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                return true;
            }
            catch (Exception ex)
            {
                CoreFormsShared.UnhandledException(this, Resources.DirectoryCreatePermissionDeniedError, ex);
            }

            return false;
        }

        #endregion
        #region Event handlers

        private void OnTextBoxName_TextChanged(object sender, EventArgs e)
        {
            // Only edits made outside code writes count.
            if (!m_isLoading)
            {
                m_nameHasChanged = true;
            }
        }

        private void OnDataGridViewMain_SelectionChanged(object sender, EventArgs e)
        {
            if (this.packageGrid.SelectedRows.Count > 0)
            {
                // LoadLibraries must run first so that OnSetLibraryName and the label read the new
                // package's tiles.
                using (new HourGlass())
                {
                    this.LoadLibraries();
                    this.OnSetLibraryName();
                    this.OnUpdatePackageLabel();
                }
            }
        }

        private void OnButtonLibRight_Click(object sender, EventArgs e)
        {
            // Every tile moves left by one tile plus its gap (126 pixels). The strip stops when
            // the last tile is leftmost; with 3 tiles, m_start goes from 0 to at most 2.
            if (m_start < this.PanelLibStrip.Controls.Count - 1)
            {
                foreach (Control c in this.PanelLibStrip.Controls)
                {
                    c.Location = new Point(c.Location.X - 6 - 120, c.Location.Y);
                }
                m_start++;
            }
        }

        private void OnButtonLibLeft_Click(object sender, EventArgs e)
        {
            // Reverses one right shift; it does nothing at the unshifted position.
            if (m_start > 0)
            {
                foreach (Control c in this.PanelLibStrip.Controls)
                {
                    c.Location = new Point(c.Location.X + 6 + 120, c.Location.Y);
                }
                m_start--;
            }
        }

        private void OnLibrary_Click(object sender, EventArgs e)
        {
            // Only the clicked tile stays selected, and the proposed file name follows it unless
            // the user has typed one.
            foreach (TileButton c in this.PanelLibStrip.Controls)
            {
                c.SetSelected(false);
            }

            ((TileButton)sender).SetSelected(true);
            this.OnSetLibraryName();
        }

        private void OnButtonBrowse_Click(object sender, EventArgs e)
        {
            // The browser opens at the folder already shown.
            using (FolderBrowserDialog fd = new FolderBrowserDialog { SelectedPath = this.folderTextBox.Text })
            {
                if (fd.ShowDialog(this) == DialogResult.OK)
                {
                    this.folderTextBox.Text = fd.SelectedPath;
                }
            }
        }

        private void OnButtonOK_Click(object sender, EventArgs e)
        {
            string fileName = this.fileNameTextBox.Text.Trim();

            // The extension is added unless present in any case: abc becomes abc.ssim, while
            // abc.SSIM is kept.
            if (!fileName.EndsWith(".ssim", StringComparison.OrdinalIgnoreCase))
            {
                fileName = fileName + ".ssim";
            }

            string folder = this.folderTextBox.Text.Trim();

            // A name or folder with characters that a path can't hold is refused before the path
            // is made, as Path.Combine would throw on it.
            if (fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || folder.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
            {
                CoreFormsShared.InformationMessageBox("The file name or folder contains characters that are not allowed.");
                return;
            }

            string path = Path.Combine(folder, fileName);

            // The name is checked without its extension, so an empty box, which became .ssim, is
            // refused here as blank.
            if (!IsValidFileName(Path.GetFileNameWithoutExtension(fileName)))
            {
                return;
            }

            // The folder is created before the file, because a path in a missing folder cannot
            // hold the new file.
            if (!this.CreateFolder(folder))
            {
                return;
            }

            m_newLibraryData = LibraryFileFactory.CreateNewLibrary(path, this);

            // A null result means no file was made; the dialog stays open.
            if (m_newLibraryData == null)
            {
                return;
            }

            // Package and template are captured only after the file exists, so callers see them
            // only on OK.
            m_package = this.GetPackage();
            m_newLibrary = this.GetLibrary();

            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void OnButtonCancel_Click(object sender, EventArgs e)
        {
            // The same result is set by the form's CancelButton.
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        #endregion
    }
}
