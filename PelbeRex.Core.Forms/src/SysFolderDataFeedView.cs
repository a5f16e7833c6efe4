/*
 * Edits five system folder paths held in a single row of the core_SysFolder data sheet.
 * LoadDataFeed binds each text box to its column. Each Browse or Clear button writes that column
 * through ChooseFolder or ClearFolder, which then refresh the bound boxes. The boxes stay disabled
 * whatever the enable flag, so paths change only through the buttons. When the sheet rejects a
 * chosen folder, ChooseFolder shows the error in a message box rather than letting it escape.
 */
using System;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    partial class SysFolderDataFeedView : DataFeedView
    {
        /// <summary>
        /// Puts a blank line between the exception message and m_AlternateFolderQuestion in
        /// ChooseFolder's error box.
        /// </summary>
        private static readonly string m_Break = Environment.NewLine + Environment.NewLine;
        private static readonly string m_AlternateFolderQuestion = "Please choose another folder or clear the folder name to use the default.";

        /// <summary>
        /// Represents a form for a system setting folder data feed
        /// </summary>
        public SysFolderDataFeedView()
        {
            // The buttons must exist before the handlers below can be attached to them.
            InitializeComponent();

            // Each Browse/Clear pair passes its row's column name; these names must match the ones
            // bound in LoadDataFeed or the box will not show the change.
            ButtonChooseDataFolder.Click += new EventHandler(this.ButtonChooseDataFolder_Click);
            ButtonClearDataFolder.Click += new EventHandler(this.ButtonClearDataFolder_Click);

            ButtonChooseTempFolder.Click += new EventHandler(this.ButtonChooseTempFolder_Click);
            ButtonClearTempFolder.Click += new EventHandler(this.ButtonClearTempFolder_Click);

            ButtonChooseBackupFolder.Click += new EventHandler(this.ButtonChooseBackupFolder_Click);
            ButtonClearBackupFolder.Click += new EventHandler(this.ButtonClearBackupFolder_Click);

            ButtonChoosePublishFolder.Click += new EventHandler(this.ButtonChoosePublishFolder_Click);
            ButtonClearPublishFolder.Click += new EventHandler(this.ButtonClearPublishFolder_Click);

            ButtonChooseExtDataFolder.Click += new EventHandler(this.ButtonChooseExtDataFolder_Click);
            ButtonClearExtDataFolder.Click += new EventHandler(this.ButtonClearExtDataFolder_Click);
        }

        /// <summary>
        /// Loads the provided data feed into the form
        /// </summary>
        /// <param name="dataFeed">The data feed</param>
        public override void LoadDataFeed(DataFeed dataFeed)
        {
            base.LoadDataFeed(dataFeed);

            // The column names here are the ones the buttons write, so RefreshBoundControls brings
            // each write into its box.
            this.SetTextBoxBinding(this.TextBoxDataFolder, "DataFolderName");
            this.SetTextBoxBinding(this.TextBoxTempFolder, "TempFolderName");
            this.SetTextBoxBinding(this.TextBoxBackupFolder, "BackupFolderName");
            this.SetTextBoxBinding(this.TextBoxPublishFolder, "PublishFolderName");
            this.SetTextBoxBinding(this.TextBoxExtDataFolder, "ExternalDataFolderName");

            // Called after the bindings are set.
            this.AddStandardCommands();
        }

        /// <summary>
        /// Enables the view for editing
        /// </summary>
        /// <param name="enable"></param>
        public override void EnableView(bool enable)
        {
            // The boxes are disabled after the base call, so any enabling done there is
            // overridden; a path can only be chosen or cleared, never typed.
            base.EnableView(enable);

            this.TextBoxDataFolder.Enabled = false;
            this.TextBoxTempFolder.Enabled = false;
            this.TextBoxBackupFolder.Enabled = false;
            this.TextBoxPublishFolder.Enabled = false;
            this.TextBoxExtDataFolder.Enabled = false;
        }

        #region Event handlers

        private void ButtonChooseDataFolder_Click(object sender, EventArgs e)
        {
            this.ChooseFolder("DataFolderName");
        }

        private void ButtonClearDataFolder_Click(object sender, EventArgs e)
        {
            this.ClearFolder("DataFolderName");
        }

        private void ButtonChooseTempFolder_Click(object sender, EventArgs e)
        {
            this.ChooseFolder("TempFolderName");
        }


        private void ButtonClearTempFolder_Click(object sender, EventArgs e)
        {
            this.ClearFolder("TempFolderName");
        }

        private void ButtonChooseBackupFolder_Click(object sender, EventArgs e)
        {
            this.ChooseFolder("BackupFolderName");
        }

        private void ButtonClearBackupFolder_Click(object sender, EventArgs e)
        {
            this.ClearFolder("BackupFolderName");
        }

        private void ButtonChoosePublishFolder_Click(object sender, EventArgs e)
        {
            this.ChooseFolder("PublishFolderName");
        }

        private void ButtonClearPublishFolder_Click(object sender, EventArgs e)
        {
            this.ClearFolder("PublishFolderName");
        }

        private void ButtonChooseExtDataFolder_Click(object sender, EventArgs e)
        {
            this.ChooseFolder("ExternalDataFolderName");
        }

        private void ButtonClearExtDataFolder_Click(object sender, EventArgs e)
        {
            ClearFolder("ExternalDataFolderName");
        }
        #endregion

        #region Helper methods

        private void ChooseFolder(string columnName)
        {
            // A new dialog is created on each click, so it starts with no remembered selection
            // from an earlier click.
            FolderBrowserDialog dialog = new FolderBrowserDialog();

            DialogResult result = dialog.ShowDialog(this);

            // Only OK writes anything; Cancel or closing the dialog leaves the sheet unchanged.
            if (result == DialogResult.OK)
            {
                DataSheet dataSheet = this.DataFeed.GetDataSheet("core_SysFolder");

                try
                {
                    // The chosen path goes into the single row's column, and the refresh that
                    // follows makes the text box show it.
                    dataSheet.SetSingleRowData(columnName, dialog.SelectedPath);
                    this.RefreshBoundControls();
                }
                catch(Exception ex)
                {
                    // A rejected path is reported with the exception text, a blank line and a
                    // prompt to choose again or clear. The refresh is skipped on this path.
                    CoreFormsShared.ErrorMessageBox(ex.Message + m_Break + m_AlternateFolderQuestion);
                }
            }
        }

        private void ClearFolder(string columnName)
        {
            DataSheet dataSheet = this.DataFeed.GetDataSheet("core_SysFolder");

            // Null clears the column, which the ChooseFolder prompt describes as using the
            // default. Unlike ChooseFolder, no exception is caught here.
            dataSheet.SetSingleRowData(columnName, null);
            this.RefreshBoundControls();
        }
        #endregion
    }
}
