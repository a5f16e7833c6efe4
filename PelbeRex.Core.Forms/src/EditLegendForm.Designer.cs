namespace PelbeRex.Core.Forms
{
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1600:ElementsMustBeDocumented", Justification = "Automatic Code")]
    internal partial class EditLegendForm
    {
        private global::System.ComponentModel.IContainer components = null;
        private global::System.Windows.Forms.Button ButtonCancel;
        private global::System.Windows.Forms.Button ButtonOK;
        internal global::PelbeRex.Core.Forms.BasePanel PanelGrid;
        internal global::PelbeRex.Core.Forms.BaseDataGridView DataGridViewMain;
        private global::System.Windows.Forms.DataGridViewTextBoxColumn ValueColumn;
        private global::System.Windows.Forms.DataGridViewTextBoxColumn ColorColumn;
        private global::System.Windows.Forms.DataGridViewTextBoxColumn LabelColumn;
        private global::System.Windows.Forms.Button ButtonImport;
        private global::System.Windows.Forms.Button ButtonExport;
        private global::System.Windows.Forms.ContextMenuStrip ContextMenuStripMain;
        private global::System.Windows.Forms.ToolStripMenuItem CtxMenuDelete;
        private global::System.Windows.Forms.ToolStripSeparator ToolStripSeparator1;
        private global::System.Windows.Forms.ToolStripMenuItem CtxMenuDeleteAll;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new global::System.ComponentModel.Container();
            global::System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new global::System.Windows.Forms.DataGridViewCellStyle();
            global::System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new global::System.Windows.Forms.DataGridViewCellStyle();
            global::System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new global::System.Windows.Forms.DataGridViewCellStyle();
            global::System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new global::System.Windows.Forms.DataGridViewCellStyle();
            global::System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new global::System.Windows.Forms.DataGridViewCellStyle();
            global::System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle6 = new global::System.Windows.Forms.DataGridViewCellStyle();
            this.ButtonCancel = new global::System.Windows.Forms.Button();
            this.ButtonOK = new global::System.Windows.Forms.Button();
            this.PanelGrid = new global::PelbeRex.Core.Forms.BasePanel();
            this.ValueColumn = new global::System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColorColumn = new global::System.Windows.Forms.DataGridViewTextBoxColumn();
            this.LabelColumn = new global::System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DataGridViewMain = new BaseDataGridView();
            this.ButtonImport = new global::System.Windows.Forms.Button();
            this.ButtonExport = new global::System.Windows.Forms.Button();
            this.ContextMenuStripMain = new global::System.Windows.Forms.ContextMenuStrip(this.components);
            this.CtxMenuDelete = new global::System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripSeparator1 = new global::System.Windows.Forms.ToolStripSeparator();
            this.CtxMenuDeleteAll = new global::System.Windows.Forms.ToolStripMenuItem();
            this.PanelGrid.SuspendLayout();
            this.ContextMenuStripMain.SuspendLayout();
            ((global::System.ComponentModel.ISupportInitialize)(this.DataGridViewMain)).BeginInit();
            this.SuspendLayout();
            //
            // ButtonCancel
            //
            this.ButtonCancel.Anchor = ((global::System.Windows.Forms.AnchorStyles)((global::System.Windows.Forms.AnchorStyles.Bottom | global::System.Windows.Forms.AnchorStyles.Right)));
            this.ButtonCancel.DialogResult = global::System.Windows.Forms.DialogResult.Cancel;
            this.ButtonCancel.Location = new global::System.Drawing.Point(615, 401);
            this.ButtonCancel.Margin = new global::System.Windows.Forms.Padding(4);
            this.ButtonCancel.Name = "ButtonCancel";
            this.ButtonCancel.Size = new global::System.Drawing.Size(100, 28);
            this.ButtonCancel.TabIndex = 5;
            this.ButtonCancel.Text = "Cancel";
            this.ButtonCancel.UseVisualStyleBackColor = true;
            this.ButtonCancel.Click += new global::System.EventHandler(this.ButtonCancel_Click);
            //
            // ButtonOK
            //            
            this.ButtonOK.Anchor = ((global::System.Windows.Forms.AnchorStyles)((global::System.Windows.Forms.AnchorStyles.Bottom | global::System.Windows.Forms.AnchorStyles.Right)));
            this.ButtonOK.Location = new global::System.Drawing.Point(507, 401);
            this.ButtonOK.Margin = new global::System.Windows.Forms.Padding(4);
            this.ButtonOK.Name = "ButtonOK";
            this.ButtonOK.Size = new global::System.Drawing.Size(100, 28);
            this.ButtonOK.TabIndex = 4;
            this.ButtonOK.Text = "OK";
            this.ButtonOK.UseVisualStyleBackColor = true;
            this.ButtonOK.Click += new global::System.EventHandler(this.ButtonOK_Click);
            //
            // PanelGrid
            //
            this.PanelGrid.Anchor = ((global::System.Windows.Forms.AnchorStyles)((((global::System.Windows.Forms.AnchorStyles.Top | global::System.Windows.Forms.AnchorStyles.Bottom)
            | global::System.Windows.Forms.AnchorStyles.Left)
            | global::System.Windows.Forms.AnchorStyles.Right)));
            this.PanelGrid.BorderColor = global::System.Drawing.Color.FromArgb(198, 197, 216);
            this.PanelGrid.Controls.Add(this.DataGridViewMain);
            this.PanelGrid.Location = new global::System.Drawing.Point(16, 15);
            this.PanelGrid.Margin = new global::System.Windows.Forms.Padding(4);
            this.PanelGrid.Name = "PanelGrid";
            this.PanelGrid.Size = new global::System.Drawing.Size(697, 370);
            this.PanelGrid.TabIndex = 0;
            //
            // ValueColumn
            // 
            this.ValueColumn.AutoSizeMode = global::System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.ValueColumn.DataPropertyName = "ValueColumn";
            dataGridViewCellStyle3.Alignment = global::System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle3.ForeColor = global::System.Drawing.Color.Black;
            dataGridViewCellStyle3.NullValue = null;
            dataGridViewCellStyle3.Padding = new global::System.Windows.Forms.Padding(4, 0, 0, 0);
            dataGridViewCellStyle3.SelectionForeColor = global::System.Drawing.Color.Black;
            this.ValueColumn.DefaultCellStyle = dataGridViewCellStyle3;
            this.ValueColumn.FillWeight = 30F;
            this.ValueColumn.HeaderText = "Maximum Value";
            this.ValueColumn.Name = "ValueColumn";
            //
            // ColorColumn
            //
            this.ColorColumn.AutoSizeMode = global::System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.ColorColumn.DataPropertyName = "ColorColumn";
            dataGridViewCellStyle4.Alignment = global::System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle4.ForeColor = global::System.Drawing.Color.Black;
            dataGridViewCellStyle4.SelectionForeColor = global::System.Drawing.Color.Black;
            this.ColorColumn.DefaultCellStyle = dataGridViewCellStyle4;
            this.ColorColumn.FillWeight = 20F;
            this.ColorColumn.HeaderText = "Color";
            this.ColorColumn.Name = "ColorColumn";
            this.ColorColumn.ReadOnly = true;
            this.ColorColumn.SortMode = global::System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            //
            // LabelColumn
            //
            this.LabelColumn.AutoSizeMode = global::System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.LabelColumn.DataPropertyName = "LabelColumn";
            dataGridViewCellStyle5.Alignment = global::System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle5.ForeColor = global::System.Drawing.Color.Black;
            dataGridViewCellStyle5.Padding = new global::System.Windows.Forms.Padding(4, 0, 0, 0);
            dataGridViewCellStyle5.SelectionForeColor = global::System.Drawing.Color.Black;
            this.LabelColumn.DefaultCellStyle = dataGridViewCellStyle5;
            this.LabelColumn.FillWeight = 50F;
            this.LabelColumn.HeaderText = "Label";
            this.LabelColumn.Name = "LabelColumn";
            //
            // DataGridViewMain
            //
            this.DataGridViewMain.AllowUserToAddRows = false;
            this.DataGridViewMain.AllowUserToDeleteRows = false;
            this.DataGridViewMain.AllowUserToResizeColumns = false;
            this.DataGridViewMain.AllowUserToResizeRows = false;
            this.DataGridViewMain.AutoSizeColumnsMode = global::System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
            this.DataGridViewMain.BackgroundColor = global::System.Drawing.SystemColors.Control;
            this.DataGridViewMain.BorderStyle = global::System.Windows.Forms.BorderStyle.None;
            dataGridViewCellStyle1.Alignment = global::System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle1.BackColor = global::System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new global::System.Drawing.Font("Microsoft Sans Serif", 8.25F, global::System.Drawing.FontStyle.Regular, global::System.Drawing.GraphicsUnit.Point, 0);
            dataGridViewCellStyle1.ForeColor = global::System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = global::System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = global::System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = global::System.Windows.Forms.DataGridViewTriState.False;
            this.DataGridViewMain.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.DataGridViewMain.ContextMenuStrip = this.ContextMenuStripMain;
            this.DataGridViewMain.Columns.AddRange(new global::System.Windows.Forms.DataGridViewColumn[] {
            this.ValueColumn,
            this.ColorColumn,
            this.LabelColumn});
            dataGridViewCellStyle2.Alignment = global::System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = global::System.Drawing.Color.White;
            dataGridViewCellStyle2.Font = new global::System.Drawing.Font("Microsoft Sans Serif", 8.25F, global::System.Drawing.FontStyle.Regular, global::System.Drawing.GraphicsUnit.Point, 0);
            dataGridViewCellStyle2.ForeColor = global::System.Drawing.Color.Black;
            dataGridViewCellStyle2.SelectionBackColor = global::System.Drawing.Color.FromArgb(51, 153, 255);
            dataGridViewCellStyle2.SelectionForeColor = global::System.Drawing.Color.White;
            dataGridViewCellStyle2.WrapMode = global::System.Windows.Forms.DataGridViewTriState.False;
            this.DataGridViewMain.DefaultCellStyle = dataGridViewCellStyle2;
            this.DataGridViewMain.Dock = global::System.Windows.Forms.DockStyle.Fill;
            this.DataGridViewMain.EditMode = global::System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
            this.DataGridViewMain.GridColor = global::System.Drawing.Color.FromArgb(208, 215, 229);
            this.DataGridViewMain.IsReadOnly = false;
            this.DataGridViewMain.Location = new global::System.Drawing.Point(0, 0);
            this.DataGridViewMain.Margin = new global::System.Windows.Forms.Padding(4);
            this.DataGridViewMain.MultiSelect = false;
            this.DataGridViewMain.Name = "DataGridViewMain";
            this.DataGridViewMain.RowHeadersVisible = false;
            dataGridViewCellStyle6.BackColor = global::System.Drawing.Color.White;
            dataGridViewCellStyle6.ForeColor = global::System.Drawing.Color.Black;
            dataGridViewCellStyle6.SelectionBackColor = global::System.Drawing.Color.FromArgb(51, 153, 255);
            dataGridViewCellStyle6.SelectionForeColor = global::System.Drawing.Color.White;
            this.DataGridViewMain.RowsDefaultCellStyle = dataGridViewCellStyle6;
            this.DataGridViewMain.SelectionMode = global::System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.DataGridViewMain.Size = new global::System.Drawing.Size(697, 370);
            this.DataGridViewMain.TabIndex = 0;
            this.DataGridViewMain.CellClick += new global::System.Windows.Forms.DataGridViewCellEventHandler(this.DataGridViewMain_CellClick);
            this.DataGridViewMain.CellMouseDown += new global::System.Windows.Forms.DataGridViewCellMouseEventHandler(this.DataGridViewMain_CellMouseDown);
            this.DataGridViewMain.CellFormatting += new global::System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.DataGridViewMain_CellFormatting);
            this.DataGridViewMain.CellValidating += new global::System.Windows.Forms.DataGridViewCellValidatingEventHandler(this.DataGridViewMain_CellValidating);
            this.DataGridViewMain.RowValidating += new global::System.Windows.Forms.DataGridViewCellCancelEventHandler(this.DataGridViewMain_RowValidating);
            this.DataGridViewMain.SelectionChanged += new global::System.EventHandler(this.DataGridViewMain_SelectionChanged);
            //
            // ButtonImport
            //
            this.ButtonImport.Anchor = ((global::System.Windows.Forms.AnchorStyles)((global::System.Windows.Forms.AnchorStyles.Bottom | global::System.Windows.Forms.AnchorStyles.Left)));
            this.ButtonImport.Location = new global::System.Drawing.Point(17, 401);
            this.ButtonImport.Margin = new global::System.Windows.Forms.Padding(4);
            this.ButtonImport.Name = "ButtonImport";
            this.ButtonImport.Size = new global::System.Drawing.Size(100, 28);
            this.ButtonImport.TabIndex = 1;
            this.ButtonImport.Text = "Import...";
            this.ButtonImport.UseVisualStyleBackColor = true;
            this.ButtonImport.Click += new global::System.EventHandler(this.ButtonImport_Click);
            //
            // ButtonExport
            //
            this.ButtonExport.Anchor = ((global::System.Windows.Forms.AnchorStyles)((global::System.Windows.Forms.AnchorStyles.Bottom | global::System.Windows.Forms.AnchorStyles.Left)));
            this.ButtonExport.Location = new global::System.Drawing.Point(125, 401);
            this.ButtonExport.Margin = new global::System.Windows.Forms.Padding(4);
            this.ButtonExport.Name = "ButtonExport";
            this.ButtonExport.Size = new global::System.Drawing.Size(100, 28);
            this.ButtonExport.TabIndex = 2;
            this.ButtonExport.Text = "Export...";
            this.ButtonExport.UseVisualStyleBackColor = true;
            this.ButtonExport.Click += new global::System.EventHandler(this.ButtonExport_Click);
            //
            // ContextMenuStripMain
            //
            this.ContextMenuStripMain.Items.AddRange(new global::System.Windows.Forms.ToolStripItem[] {
            this.CtxMenuDelete,
            this.ToolStripSeparator1,
            this.CtxMenuDeleteAll});
            this.ContextMenuStripMain.Name = "ContextMenuStripMain";
            this.ContextMenuStripMain.Size = new global::System.Drawing.Size(137, 54);
            this.ContextMenuStripMain.Opening += new global::System.ComponentModel.CancelEventHandler(this.ContextMenuStripMain_Opening);
            //
            // CtxMenuDelete
            //
            this.CtxMenuDelete.Name = "CtxMenuDelete";
            this.CtxMenuDelete.Size = new global::System.Drawing.Size(136, 22);
            this.CtxMenuDelete.Text = "Delete";
            this.CtxMenuDelete.Click += new global::System.EventHandler(this.CtxMenuDelete_Click);
            //
            // ToolStripSeparator1
            //
            this.ToolStripSeparator1.Name = "ToolStripSeparator1";
            this.ToolStripSeparator1.Size = new global::System.Drawing.Size(133, 6);
            //
            // CtxMenuDeleteAll
            //
            this.CtxMenuDeleteAll.Name = "CtxMenuDeleteAll";
            this.CtxMenuDeleteAll.Size = new global::System.Drawing.Size(136, 22);
            this.CtxMenuDeleteAll.Text = "Delete All";
            this.CtxMenuDeleteAll.Click += new global::System.EventHandler(this.CtxMenuDeleteAll_Click);
            //
            // EditLegendForm
            //
            this.AcceptButton = this.ButtonOK;
            this.AutoScaleDimensions = new global::System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new global::System.Drawing.Size(729, 439);
            this.Controls.Add(this.ButtonImport);
            this.Controls.Add(this.ButtonExport);
            this.Controls.Add(this.PanelGrid);
            this.Controls.Add(this.ButtonOK);
            this.Controls.Add(this.ButtonCancel);
            this.Margin = new global::System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EditLegendForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = global::System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Edit Legend";
            this.PanelGrid.ResumeLayout(false);
            this.ContextMenuStripMain.ResumeLayout(false);
            ((global::System.ComponentModel.ISupportInitialize)(this.DataGridViewMain)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
