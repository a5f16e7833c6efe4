/*
 * Collects the destination folder and the content options for publishing a library to a folder. A
 * caller creates the form, must call LoadProjectFolder with the active project before showing it,
 * and after an OK result reads the choices through the public getters. The OK handler keeps the
 * dialog open when the folder is the library's base publish folder. It also stays open when the
 * folder is non-empty and either the user declines to overwrite or CoreShared.CanPublishToFolder
 * rejects it. The three content boxes are toggled by hand so that at least one stays ticked, and
 * two getters combine Checked with Enabled so that disabled options read as false.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.ComponentModel;

using PelbeRex.Core;
using PelbeRex.Core.Forms;

namespace App.Publishing
{
    internal class PublishToFolderForm : Form
    {
        /// <summary>
        /// Set by LoadProjectFolder and read by the Browse and OK handlers, which fail if it was
        /// never set.
        /// </summary>
        private Library m_library;
        private IContainer m_components;
        private TextBox TextBoxFolderName;
        private Button ButtonBrowse;
        private Button ButtonOK;
        private Button ButtonCancel;
        private Panel PanelBottom;
        private CheckBox IncludeSsimbakCheckBox;
        private CheckBox IncludeVisualizationsCheckBox;
        private CheckBox IncludeDatafeedsCheckBox;
        private CheckBox CheckBoxCreateCOGs;
        private CheckBox CheckBoxPubFormat20;
        private GroupBox groupBox1;
        private GroupBox groupBox2;
        private GroupBox groupBox3;

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Constructor.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public PublishToFolderForm()
        {
            InitializeComponent();
        }

        /// -------------------------------------------------------------------------------------------
        /// <summary>
        /// Initializes the form.
        /// </summary>
        /// -------------------------------------------------------------------------------------------
        public void LoadProjectFolder(Project activeProject)
        {
            m_library = activeProject.Library;

			// Used below as the parent of the default target, and in ButtonOK_Click as a folder
			// that may not be chosen.
			string publishFolder = m_library.GetFolderName(LibraryFolderType.Publish);

			// The base publish folder may not exist yet

			if (!Directory.Exists(publishFolder))
			{
				// CreateDirectory also creates any missing parent folders.
				Directory.CreateDirectory(publishFolder);
			}

			// The default target is a subfolder named after the library: a publish folder P and a
			// library named Demo give P\Demo. That subfolder is not created here.
			TextBoxFolderName.Text = Path.Combine(
                publishFolder,
                m_library.Name);
            
            // Focus starts on OK, so pressing Enter accepts the suggested folder.
            this.ActiveControl = ButtonOK;
        }

        #region Public Methods

        /// -------------------------------------------------------------------------------------------
        /// <summary>
        /// Returns the folder to publish to.
        /// </summary>
        /// -------------------------------------------------------------------------------------------
        public string GetSelectedFolder()
        {
            // The box is read-only, so its text comes only from LoadProjectFolder or the Browse
            // dialog.
            return TextBoxFolderName.Text;
        }

        /// -------------------------------------------------------------------------------------------
        /// <summary>
        /// Returns true if the Include PelbeRex Backup option is set.
        /// </summary>
        /// -------------------------------------------------------------------------------------------
        public bool IsBackupIncluded()
        {
            // Enabled is false while the format 2.0 box is ticked, so a ticked but disabled backup
            // box reads as not included.
            return IncludeSsimbakCheckBox.Checked && IncludeSsimbakCheckBox.Enabled;
        }

        /// -------------------------------------------------------------------------------------------
        /// <summary>
        /// Returns true if the Include Visualizations option is set.
        /// </summary>
        /// -------------------------------------------------------------------------------------------
        public bool IsVisualizationsIncluded()
        {
            return IncludeVisualizationsCheckBox.Checked;
        }

        /// -------------------------------------------------------------------------------------------
        /// <summary>
        /// Returns true if the Include Datafeeds option is set.
        /// </summary>
        /// -------------------------------------------------------------------------------------------
        public bool IsDatafeedsIncluded()
        {
            return IncludeDatafeedsCheckBox.Checked;
        }

        /// -------------------------------------------------------------------------------------------
        /// <summary>
        /// True to create cloud optimized GeoTIFFs.
        /// </summary>
        /// -------------------------------------------------------------------------------------------
        public bool GetCreateCOGs()
        {
            // This box is disabled whenever visualizations are unticked, but it keeps its own
            // tick; the Enabled test makes it read false in that case.
            return CheckBoxCreateCOGs.Checked && CheckBoxCreateCOGs.Enabled;
        }

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Returns the publish format version.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public double GetPublishFormatVersion()
		{
			// CheckBoxPubFormat20 is created hidden, so this returns 1.0 unless code elsewhere
			// ticks that box.
			if (CheckBoxPubFormat20.Checked)
			{
				return 2.0;
			}
			else
			{
				return 1.0;
			}
		}

        #endregion Public Methods

        #region Event Handlers

        private void ButtonBrowse_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog dialog = new FolderBrowserDialog();
            
            // Starts at the current target when it exists, otherwise at the base publish folder.
            // On a first browse, the suggested subfolder usually does not exist yet.
            if (Directory.Exists(TextBoxFolderName.Text))
            {
				dialog.SelectedPath = TextBoxFolderName.Text;
			}
            else
            {
                dialog.SelectedPath = m_library.GetFolderName(LibraryFolderType.Publish);
            }

			// ShowDialog blocks until the dialog closes, so the keys are sent first. They are
			// processed by whichever window has focus once the message loop runs.
			SendKeys.Send("{TAB}{TAB}{RIGHT}");

			// Cancelling the browser leaves the box unchanged.
			if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                TextBoxFolderName.Text = dialog.SelectedPath;
            }
        }

        private void ButtonOK_Click(object sender, EventArgs e)
        {
            string folder = TextBoxFolderName.Text;
            
            // This is an exact, case-sensitive string comparison against the base publish folder.
            if (folder == m_library.GetFolderName(LibraryFolderType.Publish))
            {
                CoreFormsShared.ErrorMessageBox(
                    "The folder cannot be the Library's base publish folder.");
                
                return;
            }
            
            // A missing or empty folder is accepted without prompting, and it is not created here.
            if (Directory.Exists(folder))
            {
                // Non-empty means at least one file or subfolder directly inside the folder.
                if (!((Directory.GetFiles(folder).Length == 0) && (Directory.GetDirectories(folder).Length == 0)))
                {
                    if (CoreFormsShared.ApplicationMessageBox(
                        "The specified publish folder already exists. Overwrite?",
                        MessageBoxButtons.YesNo) != DialogResult.Yes)
                    {
                        return;
                    }

                    // Don't allow a user to blindly overwrite

                    if (!CoreShared.CanPublishToFolder(folder))
                    {
                        // CanPublishToFolder is consulted only after the user agrees to overwrite;
                        // a false result keeps the dialog open.
                        CoreFormsShared.ErrorMessageBox(
                            "The chosen folder contains files or directories, but it does not appear to be an existing publish folder. Cannot overwrite.");
                        
                        return;
                    }
                }
            }

			// Reached only when every check above has passed.
			this.DialogResult = DialogResult.OK;
			this.Close();
        }

        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

		private void IncludeVisualizationsCheckBox_Click(object sender, EventArgs e)
		{
            // AutoCheck is off, so this handler decides the new state. An unticked box always
            // becomes ticked, and a ticked box stays ticked only when both other boxes are
            // unticked. For example, with only Visualizations ticked, !S && !D is true, so the
            // click leaves it ticked and at least one item is always published.
            IncludeVisualizationsCheckBox.Checked = !IncludeSsimbakCheckBox.Checked && !IncludeDatafeedsCheckBox.Checked || !IncludeVisualizationsCheckBox.Checked;
		}

		private void IncludeSsimbakCheckBox_Click(object sender, EventArgs e)
		{
            // Same rule as the Visualizations handler: the backup box cannot be unticked while it
            // is the only ticked box.
            IncludeSsimbakCheckBox.Checked = !IncludeVisualizationsCheckBox.Checked && !IncludeDatafeedsCheckBox.Checked || !IncludeSsimbakCheckBox.Checked;
		}

		private void IncludeDatafeedsCheckBox_Click(object sender, EventArgs e)
		{
            // Same rule again: the datafeeds box cannot be unticked while it is the only ticked
            // box.
            IncludeDatafeedsCheckBox.Checked = !IncludeSsimbakCheckBox.Checked && !IncludeVisualizationsCheckBox.Checked || !IncludeDatafeedsCheckBox.Checked;
		}

		private void CheckBoxPubFormat20_CheckedChanged(object sender, EventArgs e)
		{
            // Disabling leaves Checked unchanged, so unticking format 2.0 restores the earlier
            // backup choice; IsBackupIncluded masks the box while it is disabled.
            IncludeSsimbakCheckBox.Enabled = !CheckBoxPubFormat20.Checked;
        }

        private void IncludeVisualizationsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Raised when the Visualizations click handler changes Checked. The COG box keeps its
            // tick while disabled.
            CheckBoxCreateCOGs.Enabled = IncludeVisualizationsCheckBox.Checked;
        }

		#endregion Event Handlers

        /// -------------------------------------------------------------------------------------------
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// -------------------------------------------------------------------------------------------
        protected override void Dispose(bool disposing)
        {
            // Releases the container only on an explicit Dispose, not from a finalizer.
            if (disposing && m_components != null)
            {
                m_components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The three content boxes start ticked with AutoCheck off, so they change only through
        /// their Click handlers. CheckBoxPubFormat20 is hidden, and CheckBoxCreateCOGs starts
        /// enabled because visualizations start ticked.
        /// </summary>
        private void InitializeComponent()
        {
            this.TextBoxFolderName = new TextBox();
            this.ButtonBrowse = new Button();
            this.ButtonOK = new Button();
            this.ButtonCancel = new Button();
            this.PanelBottom = new Panel();
            this.IncludeSsimbakCheckBox = new CheckBox();
            this.IncludeVisualizationsCheckBox = new CheckBox();
            this.IncludeDatafeedsCheckBox = new CheckBox();
            this.CheckBoxCreateCOGs = new CheckBox();
            this.CheckBoxPubFormat20 = new CheckBox();
            this.groupBox1 = new GroupBox();
            this.groupBox2 = new GroupBox();
            this.groupBox3 = new GroupBox();
            this.PanelBottom.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // TextBoxFolderName
            // 
            this.TextBoxFolderName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.TextBoxFolderName.Location = new Point(21, 37);
            this.TextBoxFolderName.Margin = new Padding(2);
            this.TextBoxFolderName.Name = "TextBoxFolderName";
            this.TextBoxFolderName.ReadOnly = true;
            this.TextBoxFolderName.Size = new Size(634, 20);
            this.TextBoxFolderName.TabIndex = 0;
            // 
            // ButtonBrowse
            // 
            this.ButtonBrowse.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.ButtonBrowse.Location = new Point(667, 35);
            this.ButtonBrowse.Margin = new Padding(2);
            this.ButtonBrowse.Name = "ButtonBrowse";
            this.ButtonBrowse.Size = new Size(75, 23);
            this.ButtonBrowse.TabIndex = 1;
            this.ButtonBrowse.Text = "Browse...";
            this.ButtonBrowse.UseVisualStyleBackColor = true;
            this.ButtonBrowse.Click += new EventHandler(this.ButtonBrowse_Click);
            // 
            // ButtonOK
            // 
            this.ButtonOK.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.ButtonOK.Location = new Point(601, 19);
            this.ButtonOK.Margin = new Padding(2);
            this.ButtonOK.Name = "ButtonOK";
            this.ButtonOK.Size = new Size(72, 23);
            this.ButtonOK.TabIndex = 0;
            this.ButtonOK.Text = "OK";
            this.ButtonOK.UseVisualStyleBackColor = true;
            this.ButtonOK.Click += new EventHandler(this.ButtonOK_Click);
            // 
            // ButtonCancel
            // 
            this.ButtonCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.ButtonCancel.DialogResult = DialogResult.Cancel;
            this.ButtonCancel.Location = new Point(685, 19);
            this.ButtonCancel.Margin = new Padding(2);
            this.ButtonCancel.Name = "ButtonCancel";
            this.ButtonCancel.Size = new Size(75, 23);
            this.ButtonCancel.TabIndex = 1;
            this.ButtonCancel.Text = "Cancel";
            this.ButtonCancel.UseVisualStyleBackColor = true;
            this.ButtonCancel.Click += new EventHandler(this.ButtonCancel_Click);
            // 
            // PanelBottom
            // 
            this.PanelBottom.BackColor = SystemColors.Control;
            this.PanelBottom.Controls.Add(this.ButtonOK);
            this.PanelBottom.Controls.Add(this.ButtonCancel);
            this.PanelBottom.Dock = DockStyle.Bottom;
            this.PanelBottom.Location = new Point(0, 312);
            this.PanelBottom.Margin = new Padding(2);
            this.PanelBottom.Name = "PanelBottom";
            this.PanelBottom.Size = new Size(796, 59);
            this.PanelBottom.TabIndex = 3;
            // 
            // IncludeSsimbakCheckBox
            // 
            this.IncludeSsimbakCheckBox.AutoCheck = false;
            this.IncludeSsimbakCheckBox.AutoSize = true;
            this.IncludeSsimbakCheckBox.Checked = true;
            this.IncludeSsimbakCheckBox.CheckState = CheckState.Checked;
            this.IncludeSsimbakCheckBox.Location = new Point(21, 29);
            this.IncludeSsimbakCheckBox.Name = "IncludeSsimbakCheckBox";
            this.IncludeSsimbakCheckBox.Size = new Size(197, 17);
            this.IncludeSsimbakCheckBox.TabIndex = 0;
            this.IncludeSsimbakCheckBox.Text = "A backup copy of the current library,";
            this.IncludeSsimbakCheckBox.UseVisualStyleBackColor = true;
            this.IncludeSsimbakCheckBox.Click += new EventHandler(this.IncludeSsimbakCheckBox_Click);
            // 
            // IncludeVisualizationsCheckBox
            // 
            this.IncludeVisualizationsCheckBox.AutoCheck = false;
            this.IncludeVisualizationsCheckBox.AutoSize = true;
            this.IncludeVisualizationsCheckBox.Checked = true;
            this.IncludeVisualizationsCheckBox.CheckState = CheckState.Checked;
            this.IncludeVisualizationsCheckBox.Location = new Point(21, 52);
            this.IncludeVisualizationsCheckBox.Name = "IncludeVisualizationsCheckBox";
            this.IncludeVisualizationsCheckBox.Size = new Size(255, 17);
            this.IncludeVisualizationsCheckBox.TabIndex = 1;
            this.IncludeVisualizationsCheckBox.Text = "Visualizations such as charts, maps, and images.";
            this.IncludeVisualizationsCheckBox.UseVisualStyleBackColor = true;
            this.IncludeVisualizationsCheckBox.CheckedChanged += new EventHandler(this.IncludeVisualizationsCheckBox_CheckedChanged);
            this.IncludeVisualizationsCheckBox.Click += new EventHandler(this.IncludeVisualizationsCheckBox_Click);
            // 
            // IncludeDatafeedsCheckBox
            // 
            this.IncludeDatafeedsCheckBox.AutoCheck = false;
            this.IncludeDatafeedsCheckBox.AutoSize = true;
            this.IncludeDatafeedsCheckBox.Checked = true;
            this.IncludeDatafeedsCheckBox.CheckState = CheckState.Checked;
            this.IncludeDatafeedsCheckBox.Location = new Point(21, 75);
            this.IncludeDatafeedsCheckBox.Name = "IncludeDatafeedsCheckBox";
            this.IncludeDatafeedsCheckBox.Size = new Size(309, 17);
            this.IncludeDatafeedsCheckBox.TabIndex = 2;
            this.IncludeDatafeedsCheckBox.Text = "Datasheets selected for publish in the Data Sources screen,";
            this.IncludeDatafeedsCheckBox.UseVisualStyleBackColor = true;
            this.IncludeDatafeedsCheckBox.Click += new EventHandler(this.IncludeDatafeedsCheckBox_Click);
            // 
            // CheckBoxCreateCOGs
            // 
            this.CheckBoxCreateCOGs.AutoSize = true;
            this.CheckBoxCreateCOGs.Location = new Point(21, 28);
            this.CheckBoxCreateCOGs.Name = "CheckBoxCreateCOGs";
            this.CheckBoxCreateCOGs.Size = new Size(268, 17);
            this.CheckBoxCreateCOGs.TabIndex = 0;
            this.CheckBoxCreateCOGs.Text = "Publish maps as Cloud Optimized GeoTIFFs (COGs)";
            this.CheckBoxCreateCOGs.UseVisualStyleBackColor = true;
            // 
            // CheckBoxPubFormat20
            // 
            this.CheckBoxPubFormat20.AutoSize = true;
            this.CheckBoxPubFormat20.Location = new Point(303, 28);
            this.CheckBoxPubFormat20.Name = "CheckBoxPubFormat20";
            this.CheckBoxPubFormat20.Size = new Size(168, 17);
            this.CheckBoxPubFormat20.TabIndex = 1;
            this.CheckBoxPubFormat20.Text = "Use publish format version 2.0";
            this.CheckBoxPubFormat20.UseVisualStyleBackColor = true;
            this.CheckBoxPubFormat20.Visible = false;
            this.CheckBoxPubFormat20.CheckedChanged += new EventHandler(this.CheckBoxPubFormat20_CheckedChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.groupBox1.Controls.Add(this.IncludeSsimbakCheckBox);
            this.groupBox1.Controls.Add(this.IncludeVisualizationsCheckBox);
            this.groupBox1.Controls.Add(this.IncludeDatafeedsCheckBox);
            this.groupBox1.Location = new Point(18, 16);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(761, 109);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Items to publish";
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.groupBox2.Controls.Add(this.CheckBoxCreateCOGs);
            this.groupBox2.Controls.Add(this.CheckBoxPubFormat20);
            this.groupBox2.Location = new Point(18, 143);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new Size(761, 61);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Experimental Features";
            // 
            // groupBox3
            // 
            this.groupBox3.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.groupBox3.Controls.Add(this.TextBoxFolderName);
            this.groupBox3.Controls.Add(this.ButtonBrowse);
            this.groupBox3.Location = new Point(18, 217);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new Size(761, 80);
            this.groupBox3.TabIndex = 2;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Publish folder";
            // 
            // PublishToFolderForm
            // 
            this.AcceptButton = this.ButtonOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.CancelButton = this.ButtonCancel;
            this.ClientSize = new Size(796, 371);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.PanelBottom);
            this.Margin = new Padding(2);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new Size(812, 410);
            this.Name = "PublishToFolderForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Publish";
            this.PanelBottom.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
