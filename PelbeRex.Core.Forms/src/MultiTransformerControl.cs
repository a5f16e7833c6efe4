/*
 * Shows a layout of transformers as a tree and exports the output of the transformer the user
 * picks. LoadTransformerViews takes the session from the project and rebuilds the tree through the
 * recursive CreateTreeNodes, which creates and configures one transformer per non-group layout
 * item. The Open button, the context menu, a double-click and the Enter key all lead to DoExport.
 * DoExport runs ValidateExport, asks for a target file or folder, and then calls Export.
 * LoadTransformerViews must run before any export, because DoExport reads and writes the current
 * data provider through the session it stores.
 */
using PelbeRex.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PelbeRex.Apex.Forms;

namespace PelbeRex.Core.Forms
{
    internal class MultiTransformerControl : UserControl
    {
        #region Fields

        /// <summary>
        /// Receives each transformer that CreateTreeNodes creates.
        /// </summary>
        private readonly TransformerCollection m_Transformers = new TransformerCollection();
        /// <summary>
        /// Null until LoadTransformerViews casts the project's session; DoExport uses it to read
        /// and save the preferred data provider.
        /// </summary>
        private WinFormSession m_Session;

        private IContainer components;
        internal ToolStrip ToolStripMain;
        internal ToolStripButton ToolStripButtonOpenItem;
        internal ContextMenuStrip CtxMenuMain;
        internal ToolStripMenuItem CtxMenuItemOpen;
        private ToolStripLabel ExportLabel;
        private BasePanel PanelMain;
        private BasePanel PanelTreeView;
        internal BaseTreeView TreeViewMain;

        #endregion

        public MultiTransformerControl()
        {
            this.InitializeComponent();

            // Every export path starts from one of these handlers, and AfterSelect keeps the Open
            // commands in step with the selection.
            this.ToolStripButtonOpenItem.Click += this.OnButtonOpenClick;
            this.TreeViewMain.AfterSelect += this.OnTreeViewAfterSelect;
            this.TreeViewMain.NodeMouseDoubleClick += this.OnTreeViewNodeMouseDoubleClick;
            this.TreeViewMain.KeyDown += this.OnTreeViewKeyDown;
            this.CtxMenuItemOpen.Click += this.OnContextMenuOpenClick;

            // These settings override the designer values (HasImages true, 20x20 images, all four
            // tree-panel borders), so they must run after InitializeComponent.
            this.TreeViewMain.HasImages = false;

            this.ToolStripMain.Renderer = new PelbeRexToolStripRender();
            this.ToolStripMain.ImageScalingSize = new Size(16, 16);
            this.ToolStripMain.BackColor = Color.White;

            this.PanelTreeView.PaintLeftBorder = false;
            this.PanelTreeView.PaintTopBorder = false;
            this.PanelTreeView.PaintRightBorder = false;
            this.PanelTreeView.PaintBottomBorder = false;
        }

        public void LoadTransformerViews(TransformerMetaDataCollection meta, LayoutItemCollection items, Project project)
        {
            // Throws InvalidCastException if the project's session is not a WinFormSession.
            this.m_Session = (WinFormSession)project.Session;

            this.TreeViewMain.Nodes.Clear();
            this.CreateTreeNodes(this.TreeViewMain.Nodes, meta, items, project);
            // Open stays disabled until a selection change runs EnableButtons.
            this.ToolStripButtonOpenItem.Enabled = false;

            List<BaseTreeNode> nodes = new List<BaseTreeNode>();
            this.TreeViewMain.FillNodesOfType(typeof(TransformerTreeNode), nodes);

            // An empty layout, or one with only groups, leaves nothing selected and Open disabled.
            if (nodes.Count > 0)
            {
                this.TreeViewMain.SelectedNode = nodes[0];
            }

            // Only root nodes are expanded, so groups nested inside groups keep their default
            // collapsed state.
            foreach (TreeNode node in this.TreeViewMain.Nodes)
            {
                node.Expand();
            }
        }

        public void PostConfigure(bool isTabPage)
        {
            // In a tab page the tab caption already names the content, so the bold Export label is
            // hidden.
            if (isTabPage == true)
            {
                this.ExportLabel.Visible = false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Transformers are disposed before the designer components, while the tree still holds
            // their nodes.
            if (disposing == true && !this.IsDisposed)
            {
                this.DisposeTransformers();

                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        #region Private Methods

        private void DisposeTransformers()
        {
            // Only transformers whose nodes are in the tree at disposal are reached, through the
            // nodes' Transformer property.
            List<BaseTreeNode> list = new List<BaseTreeNode>();
            this.TreeViewMain.FillNodesOfType(typeof(TransformerTreeNode), list);

            foreach (BaseTreeNode node in list)
            {
                ((TransformerTreeNode)node).Transformer.Dispose();
            }
        }

        /// <summary>
        /// Depth-first walk: the tree's nesting mirrors the layout, with a group's children added
        /// under its node before that node is attached to tnc.
        /// </summary>
        private void CreateTreeNodes(TreeNodeCollection tnc, TransformerMetaDataCollection xmc, LayoutItemCollection lic, Project p)
        {
            foreach (LayoutItem li in lic)
            {
                if (li.IsGroup == false)
                {
                    // An unknown name throws at once; nodes added earlier in the walk stay in the
                    // tree.
                    if (xmc.Contains(li.Name) == false)
                    {
                        CoreShared.ThrowArgumentException("The transformer referenced in the layout was not found: '{0}'.", li.Name);
                    }

                    Transformer xform = p.Library.CreateTransformer(li.Name, p);
                    // Configure runs before DisplayName is read, so the default caption comes from
                    // the configured transformer.
                    xform.Configure();

                    this.m_Transformers.Add(xform);
                    string dispName = xform.DisplayName;

                    // An explicit layout name wins over the transformer's own name.
                    if (li.DisplayNameExplicit == true)
                    {
                        dispName = li.DisplayName;
                    }

                    TransformerTreeNode tnt = new TransformerTreeNode(li, dispName, xform);
                    tnc.Add(tnt);
                }
                else
                {
                    TransformerGroupTreeNode tgtn = new TransformerGroupTreeNode(li);
                    this.CreateTreeNodes(tgtn.Nodes, xmc, li.Items, p);

                    tnc.Add(tgtn);
                }
            }
        }

        private void EnableButtons()
        {
            bool enableOpen = false;

            if (this.TreeViewMain.SelectedNode != null)
            {
                // The type test is exact, so group nodes and any subclass of TransformerTreeNode
                // leave Open disabled.
                enableOpen = this.TreeViewMain.SelectedNode.GetType() == typeof(TransformerTreeNode);
            }

            this.CtxMenuItemOpen.Enabled = enableOpen;
            this.ToolStripButtonOpenItem.Enabled = enableOpen;
        }

        private void DoExport(TransformerTreeNode ttn)
        {
            if (ValidateExport(ttn) == false)
            {
                return;
            }

            string fileName = null;
            // This default is used only when a destination was chosen, because a null fileName
            // returns before export.
            ExportType et = ExportType.CSVFile;
            ExportTransformer xform = (ExportTransformer)ttn.Transformer;
            // A folder export skips the Excel and CSV flags entirely.
            bool isFolder = xform.MetaData.IsFolderExport;

            bool isExcelOnly = xform.MetaData.Properties.GetBooleanProperty("isExcelOnlyExport");
            bool isCSVOnly = xform.MetaData.Properties.GetBooleanProperty("isCSVOnlyExport");

            if (isFolder == true)
            {
                FolderBrowserDialog fbd = new FolderBrowserDialog();

                if (fbd.ShowDialog(this) == DialogResult.OK)
                {
                    fileName = fbd.SelectedPath;
                    et = ExportType.Folder;
                }
            }
            else
            {
                SaveFileDialog save = new SaveFileDialog()
                {
                    Title = "Report File Name",
                    Filter = "Excel Workbook (*.xlsx)|*.xlsx|CSV File (*.csv)|*.csv",
                    FileName = xform.DisplayName
                };

                // Excel-only takes precedence over CSV-only if both flags are set.
                if (isExcelOnly == true)
                {
                    save.Filter = "Excel Workbook (*.xlsx)|*.xlsx";
                }
                else if (isCSVOnly == true)
                {
                    save.Filter = "CSV File (*.csv)|*.csv";
                }
                else
                {
                    // FilterIndex is 1-based: 1 selects xlsx and 2 selects csv.
                    save.FilterIndex = 1;
                    save.Filter = "Excel Workbook (*.xlsx)|*.xlsx|CSV File (*.csv)|*.csv";

                    string dataProvider = this.m_Session.Application.GetCurrentDataProvider();

                    if (string.IsNullOrWhiteSpace(dataProvider) == false)
                    {
                        // A saved provider of "core_csv" preselects CSV; any other value leaves
                        // Excel selected.
                        if (dataProvider == "core_csv")
                        {
                            save.FilterIndex = 2;
                        }
                    }
                }

                // Cancelling leaves fileName null, and the export then stops.
                if (save.ShowDialog(this) == DialogResult.OK)
                {
                    fileName = save.FileName;

                    if (isExcelOnly == true)
                    {
                        et = ExportType.ExcelFile;
                    }
                    else if (isCSVOnly == true)
                    {
                        et = ExportType.CSVFile;
                    }
                    else
                    {
                        // The chosen format is written back as the data provider. For example,
                        // picking CSV stores "core_csv", and the next export opens with
                        // FilterIndex 2.
                        if (save.FilterIndex == 1)
                        {
                            et = ExportType.ExcelFile;
                            this.m_Session.Application.SetCurrentDataProvider("excel");
                        }
                        else
                        {
                            et = ExportType.CSVFile;
                            this.m_Session.Application.SetCurrentDataProvider("core_csv");
                        }
                    }
                }
            }

            if (fileName == null)
            {
                return;
            }

            // Handles pending window messages, such as repaints after the dialog closes, before
            // Export blocks the UI thread.
            Application.DoEvents();

            try
            {
                // The using block disposes HourGlass whether Export returns or throws.
                using (new HourGlass())
                {
                    xform.Export(fileName, et);
                }
            }
            catch (Exception e)
            {
                // Export failures are shown to the user and not rethrown, so the control stays
                // usable.
                CoreFormsShared.ExceptionMessageBox("An error occurred while doing an export.", e);
            }
        }

        /// <summary>
        /// Checks run in order, and the first failure shows its message and returns false.
        /// </summary>
        private static bool ValidateExport(TransformerTreeNode ttn)
        {
            Type type = ttn.Transformer.GetType();

            // At least one of the three export kinds must be flagged in the metadata.
            if (ttn.Transformer.MetaData.IsExport == false && ttn.Transformer.MetaData.IsFolderExport == false && ttn.Transformer.MetaData.IsRasterExport == false)
            {
                CoreFormsShared.ErrorMessageBox("The Transformer must have the 'isExport', 'isFolderExport', or 'isRasterExport' attribute.");
                return false;
            }

            // DoExport casts to ExportTransformer, so only that class or a subclass passes.
            if (type != typeof(ExportTransformer) && type.IsSubclassOf(typeof(ExportTransformer)) == false)
            {
                CoreFormsShared.ErrorMessageBox("The class of the node item must be ExportTransformer or a derivation.");
                return false;
            }

            // Count() enumerates the active result scenarios; none means nothing to report.
            if (((ExportTransformer)ttn.Transformer).ExportGetActiveResultScenarios().Count() == 0)
            {
                CoreFormsShared.ErrorMessageBox("There must be at least one selected result scenario to create this report.");
                return false;
            }

            return true;
        }

        #endregion

        #region Event Handlers

        private void OnButtonOpenClick(object sender, EventArgs e)
        {
            // The cast holds because the button is enabled only while a TransformerTreeNode is
            // selected.
            this.DoExport((TransformerTreeNode)this.TreeViewMain.SelectedNode);
        }

        private void OnTreeViewAfterSelect(object sender, TreeViewEventArgs e)
        {
            this.EnableButtons();
        }

        private void OnTreeViewNodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // Double-clicks on group nodes are ignored.
            if (e.Node.GetType() == typeof(TransformerTreeNode))
            {
                this.DoExport((TransformerTreeNode)e.Node);
            }
        }

        private void OnTreeViewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                // Enter with nothing selected is swallowed; Enter on a group node falls through to
                // default handling.
                if (this.TreeViewMain.SelectedNode == null)
                {
                    e.SuppressKeyPress = true;
                    return;
                }

                if (this.TreeViewMain.SelectedNode.GetType() == typeof(TransformerTreeNode))
                {
                    this.DoExport((TransformerTreeNode)this.TreeViewMain.SelectedNode);
                    e.SuppressKeyPress = true;
                    return;
                }
            }
        }

        private void OnContextMenuOpenClick(object sender, EventArgs e)
        {
            // Rechecks the selection itself rather than relying on the menu item's Enabled state.
            if (this.TreeViewMain.SelectedNode == null || this.TreeViewMain.SelectedNode.GetType() != typeof(TransformerTreeNode))
            {
                return;
            }

            this.DoExport((TransformerTreeNode)this.TreeViewMain.SelectedNode);
        }

        #endregion

        #region Designer

        /// <summary>
        /// Designer layout; several values set here are replaced in the constructor.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough]
        private void InitializeComponent()
        {
            this.components = new Container();
            this.ToolStripMain = new ToolStrip();
            this.ToolStripButtonOpenItem = new ToolStripButton();
            this.ExportLabel = new ToolStripLabel();
            this.CtxMenuMain = new ContextMenuStrip(this.components);
            this.CtxMenuItemOpen = new ToolStripMenuItem();
            this.PanelMain = new BasePanel();
            this.PanelTreeView = new BasePanel();
            this.TreeViewMain = new BaseTreeView();
            this.ToolStripMain.SuspendLayout();
            this.CtxMenuMain.SuspendLayout();
            this.PanelMain.SuspendLayout();
            this.PanelTreeView.SuspendLayout();
            this.SuspendLayout();
            //
            // ToolStripMain
            //
            this.ToolStripMain.GripStyle = ToolStripGripStyle.Hidden;
            this.ToolStripMain.ImageScalingSize = new Size(20, 20);
            this.ToolStripMain.Items.AddRange(new ToolStripItem[] { this.ToolStripButtonOpenItem, this.ExportLabel });
            this.ToolStripMain.Location = new Point(0, 0);
            this.ToolStripMain.Name = "ToolStripMain";
            this.ToolStripMain.Padding = new Padding(7, 0, 1, 0);
            this.ToolStripMain.RenderMode = ToolStripRenderMode.System;
            this.ToolStripMain.Size = new Size(557, 31);
            this.ToolStripMain.TabIndex = 1;
            this.ToolStripMain.TabStop = true;
            this.ToolStripMain.Text = "ToolStripMain";
            //
            // ToolStripButtonOpenItem
            //
            this.ToolStripButtonOpenItem.Alignment = ToolStripItemAlignment.Right;
            this.ToolStripButtonOpenItem.Image = Properties.Resources.Open16x16;
            this.ToolStripButtonOpenItem.ImageTransparentColor = Color.Magenta;
            this.ToolStripButtonOpenItem.Name = "ToolStripButtonOpenItem";
            this.ToolStripButtonOpenItem.Size = new Size(69, 24);
            this.ToolStripButtonOpenItem.Text = "Open";
            //
            // ExportLabel
            //
            this.ExportLabel.BackColor = SystemColors.Control;
            this.ExportLabel.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            this.ExportLabel.Name = "ExportLabel";
            this.ExportLabel.Padding = new Padding(4, 0, 0, 0);
            this.ExportLabel.Size = new Size(59, 24);
            this.ExportLabel.Text = "Export";
            //
            // CtxMenuMain
            //
            this.CtxMenuMain.ImageScalingSize = new Size(20, 20);
            this.CtxMenuMain.Items.AddRange(new ToolStripItem[] { this.CtxMenuItemOpen });
            this.CtxMenuMain.Name = "CtxMenuMain";
            this.CtxMenuMain.Size = new Size(119, 30);
            //
            // CtxMenuItemOpen
            //
            this.CtxMenuItemOpen.Image = Properties.Resources.OpenItem16x16;
            this.CtxMenuItemOpen.Name = "CtxMenuItemOpen";
            this.CtxMenuItemOpen.Size = new Size(118, 26);
            this.CtxMenuItemOpen.Text = "Open";
            //
            // PanelMain
            //
            this.PanelMain.BackColor = Color.White;
            this.PanelMain.BorderColor = Color.FromArgb(198, 197, 216);
            this.PanelMain.Controls.Add(this.PanelTreeView);
            this.PanelMain.Controls.Add(this.ToolStripMain);
            this.PanelMain.Dock = DockStyle.Fill;
            this.PanelMain.Location = new Point(0, 0);
            this.PanelMain.Name = "PanelMain";
            this.PanelMain.PaintBottomBorder = true;
            this.PanelMain.PaintLeftBorder = true;
            this.PanelMain.PaintRightBorder = true;
            this.PanelMain.PaintTopBorder = true;
            this.PanelMain.Size = new Size(557, 367);
            this.PanelMain.TabIndex = 4;
            //
            // PanelTreeView
            //
            this.PanelTreeView.BackColor = Color.White;
            this.PanelTreeView.BorderColor = Color.FromArgb(198, 197, 216);
            this.PanelTreeView.Controls.Add(this.TreeViewMain);
            this.PanelTreeView.Dock = DockStyle.Fill;
            this.PanelTreeView.Location = new Point(0, 31);
            this.PanelTreeView.Name = "PanelTreeView";
            this.PanelTreeView.PaintBottomBorder = true;
            this.PanelTreeView.PaintLeftBorder = true;
            this.PanelTreeView.PaintRightBorder = true;
            this.PanelTreeView.PaintTopBorder = true;
            this.PanelTreeView.Size = new Size(557, 336);
            this.PanelTreeView.TabIndex = 4;
            //
            // TreeViewMain
            //
            this.TreeViewMain.BorderStyle = BorderStyle.None;
            this.TreeViewMain.ContextMenuStrip = this.CtxMenuMain;
            this.TreeViewMain.Dock = DockStyle.Fill;
            this.TreeViewMain.DrawMode = TreeViewDrawMode.OwnerDrawText;
            this.TreeViewMain.ForceFocusColors = false;
            this.TreeViewMain.HasCheckBoxes = false;
            this.TreeViewMain.HasImages = true;
            this.TreeViewMain.ItemHeight = 18;
            this.TreeViewMain.Location = new Point(0, 0);
            this.TreeViewMain.Margin = new Padding(4);
            this.TreeViewMain.Name = "TreeViewMain";
            this.TreeViewMain.ShowLines = false;
            this.TreeViewMain.ShowPlusMinus = false;
            this.TreeViewMain.Size = new Size(557, 336);
            this.TreeViewMain.TabIndex = 2;
            this.TreeViewMain.TopNodePath = null;
            //
            // MultiTransformerControl
            //
            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.PanelMain);
            this.Name = "MultiTransformerControl";
            this.Size = new Size(557, 367);
            this.ToolStripMain.ResumeLayout(false);
            this.ToolStripMain.PerformLayout();
            this.CtxMenuMain.ResumeLayout(false);
            this.PanelMain.ResumeLayout(false);
            this.PanelMain.PerformLayout();
            this.PanelTreeView.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
