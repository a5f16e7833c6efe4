namespace PelbeRex.Core.Forms
{
    partial class ChooseDateForm2
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle10 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle11 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle12 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle13 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle14 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChooseDateForm2));
            this.ButtonOK = new System.Windows.Forms.Button();
            this.ButtonCancel = new System.Windows.Forms.Button();
            this.RadioButtonSingle = new System.Windows.Forms.RadioButton();
            this.RadioButtonRange = new System.Windows.Forms.RadioButton();
            this.LabelTo = new System.Windows.Forms.Label();
            this.PanelBottom = new System.Windows.Forms.Panel();
            this.DatePickerRange2 = new System.Windows.Forms.DateTimePicker();
            this.LabelFrom = new System.Windows.Forms.Label();
            this.DatePickerRange1 = new System.Windows.Forms.DateTimePicker();
            this.DatePickerSingleDate = new System.Windows.Forms.DateTimePicker();
            this.DataGridViewSingleDate = new PelbeRex.Core.Forms.BaseDataGridView();
            this.TimestepColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DeleteButtonColumn = new System.Windows.Forms.DataGridViewImageColumn();
            this.CtxMenuGrid = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.CtxMenuItemClearAll = new System.Windows.Forms.ToolStripMenuItem();
            this.PanelSingleDateGrid = new PelbeRex.Core.Forms.BasePanel();
            this.PanelBottom.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.DataGridViewSingleDate)).BeginInit();
            this.CtxMenuGrid.SuspendLayout();
            this.PanelSingleDateGrid.SuspendLayout();
            this.SuspendLayout();
            // 
            // ButtonOK
            // 
            this.ButtonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.ButtonOK.Location = new System.Drawing.Point(38, 15);
            this.ButtonOK.Name = "ButtonOK";
            this.ButtonOK.Size = new System.Drawing.Size(100, 28);
            this.ButtonOK.TabIndex = 0;
            this.ButtonOK.Text = "OK";
            this.ButtonOK.UseVisualStyleBackColor = true;
            this.ButtonOK.Click += new System.EventHandler(this.ButtonOK_Click);
            // 
            // ButtonCancel
            // 
            this.ButtonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.ButtonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.ButtonCancel.Location = new System.Drawing.Point(161, 15);
            this.ButtonCancel.Name = "ButtonCancel";
            this.ButtonCancel.Size = new System.Drawing.Size(100, 28);
            this.ButtonCancel.TabIndex = 1;
            this.ButtonCancel.Text = "Cancel";
            this.ButtonCancel.UseVisualStyleBackColor = true;
            this.ButtonCancel.Click += new System.EventHandler(this.ButtonCancel_Click);
            // 
            // RadioButtonSingle
            // 
            this.RadioButtonSingle.AutoSize = true;
            this.RadioButtonSingle.Location = new System.Drawing.Point(15, 20);
            this.RadioButtonSingle.Name = "RadioButtonSingle";
            this.RadioButtonSingle.Size = new System.Drawing.Size(109, 21);
            this.RadioButtonSingle.TabIndex = 0;
            this.RadioButtonSingle.TabStop = true;
            this.RadioButtonSingle.Text = "Single Dates";
            this.RadioButtonSingle.UseVisualStyleBackColor = true;
            this.RadioButtonSingle.CheckedChanged += new System.EventHandler(this.RadioButtonSingle_CheckedChanged);
            // 
            // RadioButtonRange
            // 
            this.RadioButtonRange.AutoSize = true;
            this.RadioButtonRange.Location = new System.Drawing.Point(15, 207);
            this.RadioButtonRange.Name = "RadioButtonRange";
            this.RadioButtonRange.Size = new System.Drawing.Size(105, 21);
            this.RadioButtonRange.TabIndex = 3;
            this.RadioButtonRange.TabStop = true;
            this.RadioButtonRange.Text = "Date Range";
            this.RadioButtonRange.UseVisualStyleBackColor = true;
            // 
            // LabelTo
            // 
            this.LabelTo.AutoSize = true;
            this.LabelTo.Location = new System.Drawing.Point(36, 301);
            this.LabelTo.Name = "LabelTo";
            this.LabelTo.Size = new System.Drawing.Size(29, 17);
            this.LabelTo.TabIndex = 6;
            this.LabelTo.Text = "To:";
            // 
            // PanelBottom
            // 
            this.PanelBottom.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(214)))), ((int)(((byte)(219)))), ((int)(((byte)(233)))));
            this.PanelBottom.Controls.Add(this.ButtonCancel);
            this.PanelBottom.Controls.Add(this.ButtonOK);
            this.PanelBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.PanelBottom.Location = new System.Drawing.Point(0, 364);
            this.PanelBottom.Name = "PanelBottom";
            this.PanelBottom.Size = new System.Drawing.Size(295, 55);
            this.PanelBottom.TabIndex = 8;
            // 
            // DatePickerRange2
            // 
            this.DatePickerRange2.CustomFormat = "yyyy-MM-dd";
            this.DatePickerRange2.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.DatePickerRange2.Location = new System.Drawing.Point(39, 326);
            this.DatePickerRange2.Name = "DatePickerRange2";
            this.DatePickerRange2.Size = new System.Drawing.Size(222, 22);
            this.DatePickerRange2.TabIndex = 7;
            this.DatePickerRange2.ValueChanged += new System.EventHandler(this.DatePickerRange2_ValueChanged);
            this.DatePickerRange2.KeyDown += new System.Windows.Forms.KeyEventHandler(this.DatePicker2_KeyDown);
            // 
            // LabelFrom
            // 
            this.LabelFrom.AutoSize = true;
            this.LabelFrom.Location = new System.Drawing.Point(36, 239);
            this.LabelFrom.Name = "LabelFrom";
            this.LabelFrom.Size = new System.Drawing.Size(44, 17);
            this.LabelFrom.TabIndex = 4;
            this.LabelFrom.Text = "From:";
            // 
            // DatePickerRange1
            // 
            this.DatePickerRange1.CustomFormat = "yyyy-MM-dd";
            this.DatePickerRange1.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.DatePickerRange1.Location = new System.Drawing.Point(39, 264);
            this.DatePickerRange1.Name = "DatePickerRange1";
            this.DatePickerRange1.Size = new System.Drawing.Size(222, 22);
            this.DatePickerRange1.TabIndex = 5;
            this.DatePickerRange1.ValueChanged += new System.EventHandler(this.DatePickerRange1_ValueChanged);
            this.DatePickerRange1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.DatePicker1_KeyDown);
            // 
            // DatePickerSingleDate
            // 
            this.DatePickerSingleDate.CustomFormat = "yyyy-MM-dd";
            this.DatePickerSingleDate.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.DatePickerSingleDate.Location = new System.Drawing.Point(39, 56);
            this.DatePickerSingleDate.Name = "DatePickerSingleDate";
            this.DatePickerSingleDate.Size = new System.Drawing.Size(222, 22);
            this.DatePickerSingleDate.TabIndex = 1;
            this.DatePickerSingleDate.CloseUp += new System.EventHandler(this.DatePickerSingleDate_CloseUp);
            this.DatePickerSingleDate.ValueChanged += new System.EventHandler(this.DatePickerSingleDate_ValueChanged);
            this.DatePickerSingleDate.DropDown += new System.EventHandler(this.DatePickerSingleDate_DropDown);
            this.DatePickerSingleDate.KeyDown += new System.Windows.Forms.KeyEventHandler(this.DatePickerSingleDate_KeyDown);
            // 
            // DataGridViewSingleDate
            // 
            this.DataGridViewSingleDate.AllowUserToAddRows = false;
            this.DataGridViewSingleDate.AllowUserToDeleteRows = false;
            this.DataGridViewSingleDate.AllowUserToResizeColumns = false;
            this.DataGridViewSingleDate.AllowUserToResizeRows = false;
            this.DataGridViewSingleDate.BackgroundColor = System.Drawing.Color.White;
            this.DataGridViewSingleDate.BorderStyle = System.Windows.Forms.BorderStyle.None;
            dataGridViewCellStyle10.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle10.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle10.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle10.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle10.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle10.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle10.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.DataGridViewSingleDate.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle10;
            this.DataGridViewSingleDate.ColumnHeadersVisible = false;
            this.DataGridViewSingleDate.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.TimestepColumn,
            this.DeleteButtonColumn});
            this.DataGridViewSingleDate.ContextMenuStrip = this.CtxMenuGrid;
            dataGridViewCellStyle11.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle11.BackColor = System.Drawing.Color.White;
            dataGridViewCellStyle11.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle11.ForeColor = System.Drawing.Color.Black;
            dataGridViewCellStyle11.SelectionBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(153)))), ((int)(((byte)(255)))));
            dataGridViewCellStyle11.SelectionForeColor = System.Drawing.Color.White;
            dataGridViewCellStyle11.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.DataGridViewSingleDate.DefaultCellStyle = dataGridViewCellStyle11;
            this.DataGridViewSingleDate.Dock = System.Windows.Forms.DockStyle.Fill;
            this.DataGridViewSingleDate.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnKeystroke;
            this.DataGridViewSingleDate.GridColor = System.Drawing.Color.FromArgb(((int)(((byte)(208)))), ((int)(((byte)(215)))), ((int)(((byte)(229)))));
            this.DataGridViewSingleDate.IsReadOnly = false;
            this.DataGridViewSingleDate.Location = new System.Drawing.Point(0, 0);
            this.DataGridViewSingleDate.MultiSelect = false;
            this.DataGridViewSingleDate.Name = "DataGridViewSingleDate";
            this.DataGridViewSingleDate.RowHeadersVisible = false;
            dataGridViewCellStyle12.BackColor = System.Drawing.Color.White;
            dataGridViewCellStyle12.ForeColor = System.Drawing.Color.Black;
            dataGridViewCellStyle12.SelectionBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(153)))), ((int)(((byte)(255)))));
            dataGridViewCellStyle12.SelectionForeColor = System.Drawing.Color.White;
            this.DataGridViewSingleDate.RowsDefaultCellStyle = dataGridViewCellStyle12;
            this.DataGridViewSingleDate.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.DataGridViewSingleDate.Size = new System.Drawing.Size(223, 100);
            this.DataGridViewSingleDate.TabIndex = 2;
            this.DataGridViewSingleDate.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.DataGridViewSingleDate_CellContentClick);
            this.DataGridViewSingleDate.CellMouseEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.DataGridViewDeleteButtonColumn_CellMouseEnter);
            this.DataGridViewSingleDate.CellMouseLeave += new System.Windows.Forms.DataGridViewCellEventHandler(this.DataGridViewDeleteButtonColumn_CellMouseLeave);
            this.DataGridViewSingleDate.CellPainting += new System.Windows.Forms.DataGridViewCellPaintingEventHandler(this.DataGridViewSingleDate_CellPainting);
            // 
            // TimestepColumn
            // 
            this.TimestepColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.TimestepColumn.DataPropertyName = "Timestep";
            dataGridViewCellStyle13.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle13.ForeColor = System.Drawing.Color.Black;
            dataGridViewCellStyle13.Format = "yyyy-MM-dd";
            dataGridViewCellStyle13.SelectionForeColor = System.Drawing.Color.Black;
            this.TimestepColumn.DefaultCellStyle = dataGridViewCellStyle13;
            this.TimestepColumn.HeaderText = "";
            this.TimestepColumn.Name = "TimestepColumn";
            this.TimestepColumn.ReadOnly = true;
            this.TimestepColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // DeleteButtonColumn
            // 
            dataGridViewCellStyle14.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle14.ForeColor = System.Drawing.Color.Black;
            dataGridViewCellStyle14.NullValue = resources.GetObject("dataGridViewCellStyle10.NullValue");
            dataGridViewCellStyle14.SelectionForeColor = System.Drawing.Color.Black;
            this.DeleteButtonColumn.DefaultCellStyle = dataGridViewCellStyle14;
            this.DeleteButtonColumn.HeaderText = "";
            this.DeleteButtonColumn.MinimumWidth = 22;
            this.DeleteButtonColumn.Name = "DeleteButtonColumn";
            this.DeleteButtonColumn.ReadOnly = true;
            this.DeleteButtonColumn.Width = 22;
            // 
            // CtxMenuGrid
            // 
            this.CtxMenuGrid.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.CtxMenuGrid.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.CtxMenuItemClearAll});
            this.CtxMenuGrid.Name = "CtxMenuGrid";
            this.CtxMenuGrid.Size = new System.Drawing.Size(135, 28);
            // 
            // CtxMenuItemClearAll
            // 
            this.CtxMenuItemClearAll.Image = global::PelbeRex.Core.Forms.Properties.Resources.Delete16x16;
            this.CtxMenuItemClearAll.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.CtxMenuItemClearAll.Name = "CtxMenuItemClearAll";
            this.CtxMenuItemClearAll.Size = new System.Drawing.Size(134, 24);
            this.CtxMenuItemClearAll.Text = "Clear All";
            this.CtxMenuItemClearAll.Click += new System.EventHandler(this.CtxMenuItemClearAll_Click);
            // 
            // PanelSingleDateGrid
            // 
            this.PanelSingleDateGrid.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(198)))), ((int)(((byte)(197)))), ((int)(((byte)(216)))));
            this.PanelSingleDateGrid.Controls.Add(this.DataGridViewSingleDate);
            this.PanelSingleDateGrid.Location = new System.Drawing.Point(39, 88);
            this.PanelSingleDateGrid.Name = "PanelSingleDateGrid";
            this.PanelSingleDateGrid.PaintBottomBorder = true;
            this.PanelSingleDateGrid.PaintLeftBorder = true;
            this.PanelSingleDateGrid.PaintRightBorder = true;
            this.PanelSingleDateGrid.PaintTopBorder = true;
            this.PanelSingleDateGrid.Size = new System.Drawing.Size(223, 100);
            this.PanelSingleDateGrid.TabIndex = 9;
            // 
            // ChooseDateForm2
            // 
            this.AcceptButton = this.ButtonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.ButtonCancel;
            this.ClientSize = new System.Drawing.Size(295, 419);
            this.Controls.Add(this.LabelFrom);
            this.Controls.Add(this.LabelTo);
            this.Controls.Add(this.DatePickerRange2);
            this.Controls.Add(this.DatePickerSingleDate);
            this.Controls.Add(this.DatePickerRange1);
            this.Controls.Add(this.PanelBottom);
            this.Controls.Add(this.RadioButtonRange);
            this.Controls.Add(this.RadioButtonSingle);
            this.Controls.Add(this.PanelSingleDateGrid);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ChooseDateForm2";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Choose Date";
            this.PanelBottom.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.DataGridViewSingleDate)).EndInit();
            this.CtxMenuGrid.ResumeLayout(false);
            this.PanelSingleDateGrid.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button ButtonOK;
        private System.Windows.Forms.Button ButtonCancel;
        private System.Windows.Forms.RadioButton RadioButtonSingle;
        private System.Windows.Forms.RadioButton RadioButtonRange;
        private System.Windows.Forms.Label LabelTo;
        private System.Windows.Forms.Panel PanelBottom;
        private System.Windows.Forms.DateTimePicker DatePickerRange1;
        private System.Windows.Forms.Label LabelFrom;
        private System.Windows.Forms.DateTimePicker DatePickerRange2;
        private BaseDataGridView DataGridViewSingleDate;
        private BasePanel PanelSingleDateGrid;
        private System.Windows.Forms.DataGridViewTextBoxColumn TimestepColumn;
        private System.Windows.Forms.DataGridViewImageColumn DeleteButtonColumn;
        private System.Windows.Forms.DateTimePicker DatePickerSingleDate;
        private System.Windows.Forms.ContextMenuStrip CtxMenuGrid;
        private System.Windows.Forms.ToolStripMenuItem CtxMenuItemClearAll;
    }
}
