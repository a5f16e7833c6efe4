/*
 * Lets the user choose the folder in which conda is installed, and stores that choice through
 * CoreShared. The constructor fills the read-only path box from the stored path, or from the
 * default folder when nothing is stored. Browse and Default only change the box, and nothing is
 * saved until OK is pressed. On OK, an empty box clears the stored path. A non-empty box is stored
 * and then checked for the conda executable; if the executable is missing,
 * CondaInstallSettingsForm is offered, and if that offer is not accepted the previous path is
 * restored.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.IO;

using PelbeRex.Core;
using PelbeRex.Core.Forms;
using PelbeRex.Apex.Forms;

namespace App.CondaSettings
{
	/// ---------------------------------------------------------------------------------------------
	/// <summary>
	/// Form for configuring the Conda installation folder.
	/// </summary>
	/// ---------------------------------------------------------------------------------------------
	internal class CondaSettingsForm : Form
	{
        private IContainer components;
        private Button ButtonOK;
        private Button ButtonCancel;
		private TextBox TextBoxCondaPath;
        private Button ButtonCondaBrowse;
        private Button ButtonCondaDefault;
        private Label LabelCondaPath;
        private TabControl TabControlSettings;
        private TabPage TabPageConda;

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Constructor.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public CondaSettingsForm()
		{
			InitializeComponent();

            // Must follow InitializeComponent, because it writes to TextBoxCondaPath, which is
            // created there.
            LoadCondaPath();

			this.ActiveControl = ButtonCancel;
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Shows the current conda folder if conda is installed there.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		private void LoadCondaPath()
		{
			// A null stored path falls back to the default folder, so the box can show the default
			// before anything has been saved.
			string condaPath = CoreShared.GetCondaPath() ?? CoreShared.GetDefaultCondaEnvironmentFolder();

			// The folder is shown only when _conda.exe exists in it. Otherwise the box is left
			// empty, and pressing OK without changes then clears the stored path.
			if (File.Exists(Path.Combine(condaPath, "_conda.exe")))
			{
				this.TextBoxCondaPath.Text = condaPath;
			}
			else
			{
				this.TextBoxCondaPath.Text = null;
			}
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Event handler.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
        private void ButtonOK_Click(System.Object sender, System.EventArgs e)
        {
            using (var hourGlass = new HourGlass())
            {
				string newCondaPath = this.TextBoxCondaPath.Text;

				if (string.IsNullOrEmpty(newCondaPath))
				{
					CoreShared.ClearCondaPath();
				}
				else
				{
					// Kept so the setting can be restored if the install check fails; it may be
					// null when no path was stored.
					string oldCondaPath = CoreShared.GetCondaPath();

					// The new path is stored before EnsureInstalledConda runs, so it is already in
					// place while the install dialog is shown.
					CoreShared.SetCondaPath(newCondaPath);

					if (!EnsureInstalledConda(newCondaPath))
					{
						CoreShared.SetCondaPath(oldCondaPath);
					}
				}
			}

			// The dialog returns OK even when the new path was rolled back, so DialogResult alone
			// does not tell a caller whether the path changed.
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Ensures that the conda utility is installed at the specified location
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		private bool EnsureInstalledConda(string condaPath)
		{
			// Looks for the executable named by CoreShared.GetCondaExeName, which need not be the
			// _conda.exe file that LoadCondaPath checks.
			string fileName = Path.Combine(condaPath, CoreShared.GetCondaExeName());

			if (!File.Exists(fileName))
			{
				var form = new CondaInstallSettingsForm();

				// Only a Yes result counts as success, and the file is not checked again
				// afterwards. True therefore means either that the executable was found or that
				// the user answered Yes.
				if (form.ShowDialog() != DialogResult.Yes)
				{
					return false;
				}
			}

			return true;
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Event handler
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		void ButtonCondaBrowse_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog dialog = new FolderBrowserDialog();

            if (dialog.ShowDialog() == DialogResult.OK)
            {
				string condaPath = dialog.SelectedPath;

				try
				{
					// ValidateCondaPath reports a bad folder by throwing ArgumentException; its
					// message is shown and the box keeps its previous value.
					CoreShared.ValidateCondaPath(condaPath);
				}
				catch (ArgumentException exception)
				{
					MessageBox.Show(this, exception.Message, "Error Message", MessageBoxButtons.OK, MessageBoxIcon.Error);
					
					return;
				}

				this.TextBoxCondaPath.Text = condaPath;
			}
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Event handler.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		private void ButtonCondaDefault_Click(object sender, EventArgs e)
        {
			// The default folder is not checked for an executable here; that check happens only
			// when OK is pressed.
			string path = CoreShared.GetDefaultCondaEnvironmentFolder();

			this.TextBoxCondaPath.Text = path;
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Event handler
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		void ButtonCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

		/// -------------------------------------------------------------------------------------------
		///
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		///
		/// -------------------------------------------------------------------------------------------
		protected override void Dispose(bool disposing)
        {
            // Managed components are released only on an explicit Dispose, not from a finalizer.
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

		/// <summary>
		/// TextBoxCondaPath is read-only, so the path changes only through LoadCondaPath and the
		/// Browse and Default buttons. AcceptButton and CancelButton map Enter and Escape to OK and
		/// Cancel.
		/// </summary>
		private void InitializeComponent()
		{
			this.ButtonCancel = new Button();
			this.ButtonOK = new Button();
			this.TextBoxCondaPath = new TextBox();
			this.ButtonCondaBrowse = new Button();
			this.ButtonCondaDefault = new Button();
			this.LabelCondaPath = new Label();
			this.TabControlSettings = new TabControl();
			this.TabPageConda = new TabPage();
			this.TabControlSettings.SuspendLayout();
			this.TabPageConda.SuspendLayout();
			this.SuspendLayout();
			// 
			// ButtonCancel
			// 
			this.ButtonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.ButtonCancel.DialogResult = DialogResult.Cancel;
			this.ButtonCancel.Location = new Point(740, 369);
			this.ButtonCancel.Margin = new Padding(3, 2, 3, 2);
			this.ButtonCancel.Name = "ButtonCancel";
			this.ButtonCancel.Size = new Size(100, 28);
			this.ButtonCancel.TabIndex = 1;
			this.ButtonCancel.Text = "Cancel";
			this.ButtonCancel.UseVisualStyleBackColor = true;
			this.ButtonCancel.Click += new EventHandler(this.ButtonCancel_Click);
			// 
			// ButtonOK
			// 
			this.ButtonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.ButtonOK.Location = new Point(632, 369);
			this.ButtonOK.Margin = new Padding(3, 2, 3, 2);
			this.ButtonOK.Name = "ButtonOK";
			this.ButtonOK.Size = new Size(100, 28);
			this.ButtonOK.TabIndex = 0;
			this.ButtonOK.Text = "OK";
			this.ButtonOK.UseVisualStyleBackColor = true;
			this.ButtonOK.Click += new EventHandler(this.ButtonOK_Click);
			// 
			// TextBoxCondaPath
			// 
			this.TextBoxCondaPath.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.TextBoxCondaPath.Location = new Point(17, 43);
			this.TextBoxCondaPath.Margin = new Padding(4);
			this.TextBoxCondaPath.Name = "TextBoxCondaPath";
			this.TextBoxCondaPath.ReadOnly = true;
			this.TextBoxCondaPath.Size = new Size(565, 22);
			this.TextBoxCondaPath.TabIndex = 6;
			// 
			// ButtonCondaBrowse
			// 
			this.ButtonCondaBrowse.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.ButtonCondaBrowse.Location = new Point(592, 41);
			this.ButtonCondaBrowse.Margin = new Padding(4);
			this.ButtonCondaBrowse.Name = "ButtonCondaBrowse";
			this.ButtonCondaBrowse.Size = new Size(100, 28);
			this.ButtonCondaBrowse.TabIndex = 7;
			this.ButtonCondaBrowse.Text = "Browse...";
			this.ButtonCondaBrowse.UseVisualStyleBackColor = true;
			this.ButtonCondaBrowse.Click += new EventHandler(this.ButtonCondaBrowse_Click);
			// 
			// ButtonCondaDefault
			// 
			this.ButtonCondaDefault.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.ButtonCondaDefault.Location = new Point(699, 41);
			this.ButtonCondaDefault.Margin = new Padding(4);
			this.ButtonCondaDefault.Name = "ButtonCondaDefault";
			this.ButtonCondaDefault.Size = new Size(100, 28);
			this.ButtonCondaDefault.TabIndex = 8;
			this.ButtonCondaDefault.Text = "Default";
			this.ButtonCondaDefault.UseVisualStyleBackColor = true;
			this.ButtonCondaDefault.Click += new EventHandler(this.ButtonCondaDefault_Click);
			// 
			// LabelCondaPath
			// 
			this.LabelCondaPath.AutoSize = true;
			this.LabelCondaPath.Location = new Point(18, 17);
			this.LabelCondaPath.Margin = new Padding(4, 0, 4, 0);
			this.LabelCondaPath.Name = "LabelCondaPath";
			this.LabelCondaPath.Size = new Size(164, 17);
			this.LabelCondaPath.TabIndex = 5;
			this.LabelCondaPath.Text = "Conda installation folder:";
			// 
			// TabControlSettings
			// 
			this.TabControlSettings.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.TabControlSettings.Controls.Add(this.TabPageConda);
			this.TabControlSettings.Location = new Point(17, 12);
			this.TabControlSettings.Name = "TabControlSettings";
			this.TabControlSettings.SelectedIndex = 0;
			this.TabControlSettings.Size = new Size(823, 349);
			this.TabControlSettings.TabIndex = 1;
			// 
			// TabPageConda
			// 
			this.TabPageConda.Controls.Add(this.ButtonCondaDefault);
			this.TabPageConda.Controls.Add(this.TextBoxCondaPath);
			this.TabPageConda.Controls.Add(this.ButtonCondaBrowse);
			this.TabPageConda.Controls.Add(this.LabelCondaPath);
			this.TabPageConda.Location = new Point(4, 25);
			this.TabPageConda.Name = "TabPageConda";
			this.TabPageConda.Padding = new Padding(3);
			this.TabPageConda.Size = new Size(815, 320);
			this.TabPageConda.TabIndex = 0;
			this.TabPageConda.Text = "Conda";
			this.TabPageConda.UseVisualStyleBackColor = true;
			// 
			// CondaSettingsForm
			// 
			this.AcceptButton = this.ButtonOK;
			this.AutoScaleDimensions = new SizeF(8F, 16F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.ButtonCancel;
			this.ClientSize = new Size(857, 408);
			this.Controls.Add(this.TabControlSettings);
			this.Controls.Add(this.ButtonOK);
			this.Controls.Add(this.ButtonCancel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.Margin = new Padding(3, 2, 3, 2);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SettingsForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Settings";
			this.TabControlSettings.ResumeLayout(false);
			this.TabPageConda.ResumeLayout(false);
			this.TabPageConda.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}
