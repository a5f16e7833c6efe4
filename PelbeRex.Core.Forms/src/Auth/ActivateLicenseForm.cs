/*
 * Lets the user pick a licence file and passes the trimmed path to Licensing.InstallLicenseFile. A
 * successful install sets DialogResult to OK, which closes the dialog. Any exception is shown in a
 * message box and leaves the form open for another try.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PelbeRex.Core.Forms.Properties;
using PelbeRex.Process;

namespace PelbeRex.Core.Forms.Auth
{
    /// <summary>
    /// Installs a licence file that the user chooses. The file is installed only when the licence
    /// check accepts it for this machine; the form then closes with OK.
    /// </summary>
    internal class ActivateLicenseForm : Form
    {
        private Label m_LabelFile;
        private TextBox m_TextBoxFile;
        private Button m_ButtonBrowse;
        private Button m_ButtonActivate;
        private Button m_ButtonCancel;

        public ActivateLicenseForm()
        {
            InitializeComponent();

            // Activate has no DialogResult of its own, so Enter (the AcceptButton) runs this
            // handler instead of closing the form.
            this.m_ButtonBrowse.Click += this.ButtonBrowse_Click;
            this.m_ButtonActivate.Click += this.ButtonActivate_Click;
        }

        private void ButtonBrowse_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Title = Resources.CORE_FORMS_CHOOSE_LICENSE_FILE;
                // The .lic filter comes first, so it is the one selected when the dialog opens.
                dlg.Filter = "License Files (*.lic)|*.lic|All Files (*.*)|*.*";

                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    this.m_TextBoxFile.Text = dlg.FileName;
                }
            }
        }

        private void ButtonActivate_Click(object sender, EventArgs e)
        {
            try
            {
                // An empty text box passes an empty path; whatever the install throws is caught
                // below.
                Licensing.InstallLicenseFile(this.m_TextBoxFile.Text.Trim());
                this.DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                CoreFormsShared.ExceptionMessageBox(Resources.CORE_FORMS_LICENSE_FAILED, ex);
            }
        }

        private void InitializeComponent()
        {
            this.m_LabelFile = new Label();
            this.m_TextBoxFile = new TextBox();
            this.m_ButtonBrowse = new Button();
            this.m_ButtonActivate = new Button();
            this.m_ButtonCancel = new Button();
            this.SuspendLayout();

            this.m_LabelFile.Location = new Point(12, 15);
            this.m_LabelFile.Size = new Size(80, 20);
            this.m_LabelFile.Text = "License file:";

            this.m_TextBoxFile.Location = new Point(95, 12);
            this.m_TextBoxFile.Size = new Size(240, 20);

            this.m_ButtonBrowse.Location = new Point(341, 10);
            this.m_ButtonBrowse.Size = new Size(31, 23);
            this.m_ButtonBrowse.Text = "...";

            this.m_ButtonActivate.Location = new Point(216, 50);
            this.m_ButtonActivate.Size = new Size(75, 25);
            this.m_ButtonActivate.Text = "Activate";

            this.m_ButtonCancel.Location = new Point(297, 50);
            this.m_ButtonCancel.Size = new Size(75, 25);
            this.m_ButtonCancel.Text = "Cancel";
            this.m_ButtonCancel.DialogResult = DialogResult.Cancel;

            this.AcceptButton = this.m_ButtonActivate;
            this.CancelButton = this.m_ButtonCancel;
            this.ClientSize = new Size(384, 87);
            this.Controls.Add(this.m_LabelFile);
            this.Controls.Add(this.m_TextBoxFile);
            this.Controls.Add(this.m_ButtonBrowse);
            this.Controls.Add(this.m_ButtonActivate);
            this.Controls.Add(this.m_ButtonCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Activate License";
            this.ResumeLayout(false);
        }
    }
}
