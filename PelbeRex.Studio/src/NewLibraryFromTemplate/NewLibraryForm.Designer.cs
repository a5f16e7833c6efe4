namespace NewLibraryFromTemplate {
    partial class NewLibraryForm {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && !this.IsDisposed) {
                this.OnDispose();
                if (this.components != null) {
                    this.components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle6 = new System.Windows.Forms.DataGridViewCellStyle();
			this.browseButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.fileNameTextBox = new System.Windows.Forms.TextBox();
			this.cancelButton = new System.Windows.Forms.Button();
			this.fileNameLabel = new System.Windows.Forms.Label();
			this.folderLabel = new System.Windows.Forms.Label();
			this.folderTextBox = new System.Windows.Forms.TextBox();
			this.bottomPanel = new PelbeRex.Core.Forms.BasePanel();
			this.PanelTop = new System.Windows.Forms.Panel();
			this.LabelTop = new System.Windows.Forms.Label();
			this.packageGrid = new PelbeRex.Core.Forms.BaseDataGridView();
			this.NameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.VersionColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.DescriptionColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.PanelLibsContainer = new PelbeRex.Core.Forms.BasePanel();
			this.PanelLibStrip = new PelbeRex.Core.Forms.BasePanel();
			this.PanelLibNav = new PelbeRex.Core.Forms.BasePanel();
			this.ToolStripLibs = new System.Windows.Forms.ToolStrip();
			this.ButtonLibRight = new System.Windows.Forms.ToolStripButton();
			this.ButtonLibLeft = new System.Windows.Forms.ToolStripButton();
			this.LabelStartingLibs = new System.Windows.Forms.Label();
			this.PanelGrid = new PelbeRex.Core.Forms.BasePanel();
			this.bottomPanel.SuspendLayout();
			this.PanelTop.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.packageGrid)).BeginInit();
			this.PanelLibsContainer.SuspendLayout();
			this.PanelLibNav.SuspendLayout();
			this.ToolStripLibs.SuspendLayout();
			this.PanelGrid.SuspendLayout();
			this.SuspendLayout();
			// 
			// browseButton
			// 
			this.browseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.browseButton.Location = new System.Drawing.Point(876, 46);
			this.browseButton.Name = "ButtonBrowse";
			this.browseButton.Size = new System.Drawing.Size(75, 23);
			this.browseButton.TabIndex = 4;
			this.browseButton.Text = "Browse...";
			this.browseButton.UseVisualStyleBackColor = true;
			// 
			// okButton
			// 
			this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.okButton.Location = new System.Drawing.Point(791, 84);
			this.okButton.Name = "ButtonOK";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 5;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			// 
			// fileNameTextBox
			// 
			this.fileNameTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.fileNameTextBox.Location = new System.Drawing.Point(71, 19);
			this.fileNameTextBox.Name = "TextBoxName";
			this.fileNameTextBox.Size = new System.Drawing.Size(795, 20);
			this.fileNameTextBox.TabIndex = 1;
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(876, 84);
			this.cancelButton.Name = "ButtonCancel";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 6;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// fileNameLabel
			// 
			this.fileNameLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.fileNameLabel.AutoSize = true;
			this.fileNameLabel.Location = new System.Drawing.Point(10, 22);
			this.fileNameLabel.Name = "Label3";
			this.fileNameLabel.Size = new System.Drawing.Size(55, 13);
			this.fileNameLabel.TabIndex = 0;
			this.fileNameLabel.Text = "File name:";
			// 
			// folderLabel
			// 
			this.folderLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.folderLabel.AutoSize = true;
			this.folderLabel.Location = new System.Drawing.Point(9, 51);
			this.folderLabel.Name = "Label2";
			this.folderLabel.Size = new System.Drawing.Size(39, 13);
			this.folderLabel.TabIndex = 2;
			this.folderLabel.Text = "Folder:";
			// 
			// folderTextBox
			// 
			this.folderTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.folderTextBox.Location = new System.Drawing.Point(71, 48);
			this.folderTextBox.Name = "TextBoxLocation";
			this.folderTextBox.ReadOnly = true;
			this.folderTextBox.Size = new System.Drawing.Size(795, 20);
			this.folderTextBox.TabIndex = 3;
			// 
			// bottomPanel
			// 
			this.bottomPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.bottomPanel.BorderColor = System.Drawing.Color.Gray;
			this.bottomPanel.Controls.Add(this.browseButton);
			this.bottomPanel.Controls.Add(this.okButton);
			this.bottomPanel.Controls.Add(this.fileNameTextBox);
			this.bottomPanel.Controls.Add(this.cancelButton);
			this.bottomPanel.Controls.Add(this.fileNameLabel);
			this.bottomPanel.Controls.Add(this.folderLabel);
			this.bottomPanel.Controls.Add(this.folderTextBox);
			this.bottomPanel.Location = new System.Drawing.Point(0, 472);
			this.bottomPanel.Name = "PanelBottom";
			this.bottomPanel.Padding = new System.Windows.Forms.Padding(1);
			this.bottomPanel.PaintBottomBorder = true;
			this.bottomPanel.PaintLeftBorder = true;
			this.bottomPanel.PaintRightBorder = true;
			this.bottomPanel.PaintTopBorder = true;
			this.bottomPanel.Size = new System.Drawing.Size(965, 119);
			this.bottomPanel.TabIndex = 2;
			// 
			// PanelTop
			// 
			this.PanelTop.Controls.Add(this.LabelTop);
			this.PanelTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.PanelTop.Location = new System.Drawing.Point(0, 0);
			this.PanelTop.Name = "PanelTop";
			this.PanelTop.Size = new System.Drawing.Size(965, 30);
			this.PanelTop.TabIndex = 0;
			// 
			// LabelTop
			// 
			this.LabelTop.AutoSize = true;
			this.LabelTop.Location = new System.Drawing.Point(8, 9);
			this.LabelTop.Name = "LabelTop";
			this.LabelTop.Size = new System.Drawing.Size(233, 13);
			this.LabelTop.TabIndex = 0;
			this.LabelTop.Text = "Choose a package and then choose one of its templates";
			// 
			// packageGrid
			// 
			this.packageGrid.AllowUserToAddRows = false;
			this.packageGrid.AllowUserToDeleteRows = false;
			this.packageGrid.AllowUserToResizeRows = false;
            this.packageGrid.ApplyFocusColors = true;
			this.packageGrid.BackgroundColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
			this.packageGrid.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.packageGrid.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
			dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
			dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
			dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
			this.packageGrid.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
			this.packageGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.packageGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.NameColumn,
            this.VersionColumn,
            this.DescriptionColumn});
			dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
			dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			dataGridViewCellStyle2.ForeColor = System.Drawing.Color.Black;
			dataGridViewCellStyle2.SelectionBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(232)))), ((int)(((byte)(232)))), ((int)(((byte)(232)))));
			dataGridViewCellStyle2.SelectionForeColor = System.Drawing.Color.Black;
			dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
			this.packageGrid.DefaultCellStyle = dataGridViewCellStyle2;
			this.packageGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.packageGrid.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnKeystroke;
			this.packageGrid.GridColor = System.Drawing.Color.FromArgb(((int)(((byte)(208)))), ((int)(((byte)(215)))), ((int)(((byte)(229)))));
			this.packageGrid.IsReadOnly = false;
			this.packageGrid.Location = new System.Drawing.Point(1, 1);
			this.packageGrid.Margin = new System.Windows.Forms.Padding(0);
			this.packageGrid.MultiSelect = false;
			this.packageGrid.Name = "DataGridViewMain";
			this.packageGrid.RowHeadersVisible = false;
			this.packageGrid.RowHeadersWidth = 40;
			dataGridViewCellStyle3.ForeColor = System.Drawing.Color.Black;
			dataGridViewCellStyle3.SelectionBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(232)))), ((int)(((byte)(232)))), ((int)(((byte)(232)))));
			dataGridViewCellStyle3.SelectionForeColor = System.Drawing.Color.Black;
			this.packageGrid.RowsDefaultCellStyle = dataGridViewCellStyle3;
			this.packageGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.packageGrid.Size = new System.Drawing.Size(945, 328);
			this.packageGrid.TabIndex = 0;
			// 
			// NameColumn
			// 
			this.NameColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.NameColumn.DataPropertyName = "NameColumn";
			dataGridViewCellStyle4.ForeColor = System.Drawing.Color.Black;
			dataGridViewCellStyle4.SelectionForeColor = System.Drawing.Color.Black;
			this.NameColumn.DefaultCellStyle = dataGridViewCellStyle4;
			this.NameColumn.FillWeight = 15F;
			this.NameColumn.HeaderText = "Package";
			this.NameColumn.Name = "NameColumn";
			this.NameColumn.ReadOnly = true;
			// 
			// VersionColumn
			// 
			this.VersionColumn.DataPropertyName = "VersionColumn";
			dataGridViewCellStyle5.ForeColor = System.Drawing.Color.Black;
			dataGridViewCellStyle5.SelectionForeColor = System.Drawing.Color.Black;
			this.VersionColumn.DefaultCellStyle = dataGridViewCellStyle5;
			this.VersionColumn.HeaderText = "Version";
			this.VersionColumn.MinimumWidth = 75;
			this.VersionColumn.Name = "VersionColumn";
			this.VersionColumn.ReadOnly = true;
			this.VersionColumn.Width = 75;
			// 
			// DescriptionColumn
			// 
			this.DescriptionColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.DescriptionColumn.DataPropertyName = "DescriptionColumn";
			dataGridViewCellStyle6.ForeColor = System.Drawing.Color.Black;
			dataGridViewCellStyle6.SelectionForeColor = System.Drawing.Color.Black;
			this.DescriptionColumn.DefaultCellStyle = dataGridViewCellStyle6;
			this.DescriptionColumn.FillWeight = 75F;
			this.DescriptionColumn.HeaderText = "Description";
			this.DescriptionColumn.Name = "DescriptionColumn";
			this.DescriptionColumn.ReadOnly = true;
			// 
			// PanelLibsContainer
			// 
			this.PanelLibsContainer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.PanelLibsContainer.BackColor = System.Drawing.Color.White;
			this.PanelLibsContainer.BorderColor = System.Drawing.Color.White;
			this.PanelLibsContainer.Controls.Add(this.PanelLibStrip);
			this.PanelLibsContainer.Controls.Add(this.PanelLibNav);
			this.PanelLibsContainer.Location = new System.Drawing.Point(9, 388);
			this.PanelLibsContainer.Name = "PanelLibsContainer";
			this.PanelLibsContainer.Padding = new System.Windows.Forms.Padding(1);
			this.PanelLibsContainer.PaintBottomBorder = true;
			this.PanelLibsContainer.PaintLeftBorder = true;
			this.PanelLibsContainer.PaintRightBorder = true;
			this.PanelLibsContainer.PaintTopBorder = true;
			this.PanelLibsContainer.Size = new System.Drawing.Size(947, 74);
			this.PanelLibsContainer.TabIndex = 9;
			// 
			// PanelLibStrip
			// 
			this.PanelLibStrip.BorderColor = System.Drawing.Color.Gray;
			this.PanelLibStrip.Dock = System.Windows.Forms.DockStyle.Fill;
			this.PanelLibStrip.Location = new System.Drawing.Point(1, 1);
			this.PanelLibStrip.Name = "PanelLibStrip";
			this.PanelLibStrip.PaintBottomBorder = true;
			this.PanelLibStrip.PaintLeftBorder = true;
			this.PanelLibStrip.PaintRightBorder = true;
			this.PanelLibStrip.PaintTopBorder = true;
			this.PanelLibStrip.Size = new System.Drawing.Size(908, 72);
			this.PanelLibStrip.TabIndex = 0;
			// 
			// PanelLibNav
			// 
			this.PanelLibNav.BorderColor = System.Drawing.Color.Gray;
			this.PanelLibNav.Controls.Add(this.ToolStripLibs);
			this.PanelLibNav.Dock = System.Windows.Forms.DockStyle.Right;
			this.PanelLibNav.Location = new System.Drawing.Point(909, 1);
			this.PanelLibNav.Name = "PanelLibNav";
			this.PanelLibNav.PaintBottomBorder = false;
			this.PanelLibNav.PaintLeftBorder = false;
			this.PanelLibNav.PaintRightBorder = false;
			this.PanelLibNav.PaintTopBorder = false;
			this.PanelLibNav.Size = new System.Drawing.Size(37, 72);
			this.PanelLibNav.TabIndex = 1;
			// 
			// ToolStripLibs
			// 
			this.ToolStripLibs.BackColor = System.Drawing.Color.White;
			this.ToolStripLibs.CanOverflow = false;
			this.ToolStripLibs.Dock = System.Windows.Forms.DockStyle.Right;
			this.ToolStripLibs.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.ToolStripLibs.ImageScalingSize = new System.Drawing.Size(20, 20);
			this.ToolStripLibs.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ButtonLibRight,
            this.ButtonLibLeft});
			this.ToolStripLibs.Location = new System.Drawing.Point(4, 0);
			this.ToolStripLibs.Name = "ToolStripLibs";
			this.ToolStripLibs.Padding = new System.Windows.Forms.Padding(0, 1, 1, 0);
			this.ToolStripLibs.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			this.ToolStripLibs.Size = new System.Drawing.Size(33, 72);
			this.ToolStripLibs.TabIndex = 0;
			this.ToolStripLibs.TabStop = true;
			this.ToolStripLibs.Text = "ToolStripNav";
			// 
			// ButtonLibRight
			// 
			this.ButtonLibRight.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.ButtonLibRight.Image = global::PelbeRex.Studio.Properties.Resources.studio_libraryright;
			this.ButtonLibRight.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.ButtonLibRight.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.ButtonLibRight.Name = "ButtonLibRight";
			this.ButtonLibRight.Size = new System.Drawing.Size(30, 32);
			this.ButtonLibRight.Text = "Scroll Right";
			// 
			// ButtonLibLeft
			// 
			this.ButtonLibLeft.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.ButtonLibLeft.Image = global::PelbeRex.Studio.Properties.Resources.studio_libraryleft;
			this.ButtonLibLeft.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.ButtonLibLeft.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.ButtonLibLeft.Name = "ButtonLibLeft";
			this.ButtonLibLeft.Size = new System.Drawing.Size(30, 32);
			this.ButtonLibLeft.Text = "Scroll Left";
			// 
			// LabelStartingLibs
			// 
			this.LabelStartingLibs.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.LabelStartingLibs.AutoSize = true;
			this.LabelStartingLibs.Location = new System.Drawing.Point(7, 368);
			this.LabelStartingLibs.Name = "LabelStartingLibs";
			this.LabelStartingLibs.Size = new System.Drawing.Size(59, 13);
			this.LabelStartingLibs.TabIndex = 1;
			this.LabelStartingLibs.Text = "Templates:";
			// 
			// PanelGrid
			// 
			this.PanelGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.PanelGrid.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(198)))), ((int)(((byte)(197)))), ((int)(((byte)(216)))));
			this.PanelGrid.Controls.Add(this.packageGrid);
			this.PanelGrid.Location = new System.Drawing.Point(9, 30);
			this.PanelGrid.Name = "PanelGrid";
			this.PanelGrid.Padding = new System.Windows.Forms.Padding(1);
			this.PanelGrid.PaintBottomBorder = false;
			this.PanelGrid.PaintLeftBorder = false;
			this.PanelGrid.PaintRightBorder = false;
			this.PanelGrid.PaintTopBorder = false;
			this.PanelGrid.Size = new System.Drawing.Size(947, 330);
			this.PanelGrid.TabIndex = 11;
			// 
			// NewLibraryForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(965, 591);
			this.Controls.Add(this.PanelGrid);
			this.Controls.Add(this.LabelStartingLibs);
			this.Controls.Add(this.PanelLibsContainer);
			this.Controls.Add(this.PanelTop);
			this.Controls.Add(this.bottomPanel);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "NewLibraryForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "New From Template";
			this.bottomPanel.ResumeLayout(false);
			this.bottomPanel.PerformLayout();
			this.PanelTop.ResumeLayout(false);
			this.PanelTop.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.packageGrid)).EndInit();
			this.PanelLibsContainer.ResumeLayout(false);
			this.PanelLibNav.ResumeLayout(false);
			this.PanelLibNav.PerformLayout();
			this.ToolStripLibs.ResumeLayout(false);
			this.ToolStripLibs.PerformLayout();
			this.PanelGrid.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		internal System.Windows.Forms.Button browseButton;
		internal System.Windows.Forms.Button okButton;
		internal System.Windows.Forms.TextBox fileNameTextBox;
		internal System.Windows.Forms.Button cancelButton;
		internal System.Windows.Forms.Label fileNameLabel;
		internal System.Windows.Forms.Label folderLabel;
		internal System.Windows.Forms.TextBox folderTextBox;
		internal PelbeRex.Core.Forms.BasePanel bottomPanel;
		private System.Windows.Forms.Panel PanelTop;
		private System.Windows.Forms.Label LabelTop;
		internal PelbeRex.Core.Forms.BaseDataGridView packageGrid;
		private PelbeRex.Core.Forms.BasePanel PanelLibStrip;
		private PelbeRex.Core.Forms.BasePanel PanelLibsContainer;
		private System.Windows.Forms.ToolStrip ToolStripLibs;
		private System.Windows.Forms.ToolStripButton ButtonLibRight;
		private System.Windows.Forms.ToolStripButton ButtonLibLeft;
		private System.Windows.Forms.Label LabelStartingLibs;
        private PelbeRex.Core.Forms.BasePanel PanelGrid;
        private System.Windows.Forms.DataGridViewTextBoxColumn NameColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn VersionColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn DescriptionColumn;
        private PelbeRex.Core.Forms.BasePanel PanelLibNav;
    }
}
