/*
 * Confirms deleting a Library file and lets the user pick which related folders go with it,
 * through an embedded DeleteLibraryControl. Call Initialize with the file name before showing the
 * form. After an OK result, read the Delete* properties, which pass through the control's current
 * choices.
 */
using System;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    internal partial class DeleteLibraryForm : Form
    {

        public DeleteLibraryForm() : base()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets the warning strip colour and the file name label, and passes the same name on to
        /// the control's own Initialize.
        /// </summary>
        public void Initialize(string fileName)
        {
            PanelTop.BackColor = CoreFormsConstants.COLOR_WARNING_STRIP;
            LabelFileName.Text = fileName;
            DeleteLibControlMain.Initialize(fileName);
        }

        public DataGridView DataGrid
        {
            get
            {
                return DeleteLibControlMain.DataGridViewMain;
            }
        }

        /// <summary>
        /// Returns the control's DeleteCustomInputFolder value under a different name.
        /// </summary>
        public bool DeleteCustomDataFolder
        {
            get
            {
                return DeleteLibControlMain.DeleteCustomInputFolder;
            }
        }

        public bool DeleteCustomTempFolder
        {
            get
            {
                return DeleteLibControlMain.DeleteCustomTempFolder;
            }
        }

        public bool DeleteRelativeBackupFolder
        {
            get
            {
                return DeleteLibControlMain.DeleteRelativeBackupFolder;
            }
        }

        public bool DeleteCustomBackupFolder
        {
            get
            {
                return DeleteLibControlMain.DeleteCustomBackupFolder;
            }
        }

        public bool DeleteRelativePublishFolder
        {
            get
            {
                return DeleteLibControlMain.DeleteRelativePublishFolder;
            }
        }

        public bool DeleteCustomPublishFolder
        {
            get
            {
                return DeleteLibControlMain.DeleteCustomPublishFolder;
            }
        }

        /// <summary>
        /// OK has no DialogResult of its own, so the form closes only here; if the control's
        /// confirmation returns false, the dialog stays open with no result set.
        /// </summary>
        private void ButtonOK_Click(object c, EventArgs e)
        {
            if (!DeleteLibControlMain.ConfirmDeleteCustomLibraryPaths())
            {
                return;
            }

            DialogResult = DialogResult.OK;
            this.Close();
        }

        private void ButtonCancel_Click(object c, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// Runs after the form is first displayed: focus moves to OK, and the grid's current cell
        /// is cleared so no cell starts highlighted.
        /// </summary>
        private void DeleteLibraryForm_Shown(object c, EventArgs e)
        {
            this.ActiveControl = ButtonOK;
            DeleteLibControlMain.DataGridViewMain.CurrentCell = null;
        }
    }
}
