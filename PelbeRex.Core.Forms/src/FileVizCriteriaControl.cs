/*
 * Shows a checkable tree of the variables that a project's map or image layout offers, and keeps
 * the stored selection for one visualization in step with the check boxes. Initialize must run
 * before RefreshView. RefreshView loads the layout and rebuilds the tree through LoadTree,
 * PopulateTree and the Populate methods for each kind of variable, which read every variable
 * node's Checked state from the stored choices. Checking a node writes back to those choices and
 * raises CriteriaChanged, and GetDescriptors turns the checked variable nodes into descriptors.
 * Legend commands either open an editor or the project explorer, and redraw the host control's
 * visualizations while keeping its scroll position.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;

using PelbeRex.Core;
using PelbeRex.Core.Forms;
using PelbeRex.Apex.Forms;

namespace PelbeRex.Core.Forms
{
    internal class FileVizCriteriaControl : UserControl
    {
        /// <summary>
        /// Raised after any node's check state changes and after Clear All Selections empties the
        /// stored choices.
        /// </summary>
        public event EventHandler<EventArgs> CriteriaChanged;
        
        /// <summary>
        /// Selects which visualization's stored choices and color map files this control reads and
        /// writes. It is set by Initialize together with the project, datasheet name and host.
        /// </summary>
        private int m_FileVizId;
        private Project m_Project;
        private string m_DataSheetName;
        /// <summary>
        /// Null until RefreshView runs. While it is null, LoadTree clears the tree and adds
        /// nothing.
        /// </summary>
        private Layout m_Layout;
        /// <summary>
        /// Redraws visualizations after legend changes. Its scroll position is saved before each
        /// redraw and restored after it.
        /// </summary>
        private FileVizControlHost m_HostControl;

        private System.ComponentModel.IContainer components;
        internal FileVizCriteriaTree TreeViewCriteria;
        internal ContextMenuStrip ContextMenuStripMain;
        internal ToolStripMenuItem CtxMenuCollapseAll;
        internal ToolStripSeparator ToolStripSeparator1;
        internal ToolStripMenuItem CtxMenuShowSelected;
        internal ToolStripSeparator ToolStripSeparator2;
        internal ToolStripMenuItem CtxMenuClearAll;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem CtxMenuEditLegend;
        private ToolStripMenuItem CtxMenuDefaultLegend;

        public FileVizCriteriaControl()
        {
            this.InitializeComponent();
            
            this.TreeViewCriteria.AfterCheck += this.TreeViewVariable_AfterCheck;
            this.CtxMenuCollapseAll.Click += this.CtxMenuCollapseAll_Click;
            this.CtxMenuShowSelected.Click += this.CtxMenuExpandSelected_Click;
            this.CtxMenuClearAll.Click += this.CtxMenuClearAll_Click;
            // InitializeComponent sets HasCheckBoxes to false. This line runs after it, so the
            // tree ends up with check boxes.
            this.TreeViewCriteria.HasCheckBoxes = true;
        }

        /// <summary>
        /// Must run before RefreshView or any menu command, since they all use the project, id and
        /// host stored here.
        /// </summary>
        public void Initialize(int fileVizId, Project project, string dataSheetName, FileVizControlHost hostControl)
        {
            m_FileVizId = fileVizId;
            m_Project = project;
            m_DataSheetName = dataSheetName;
            m_HostControl = hostControl;
            
            this.ContextMenuStripMain.Renderer = new PelbeRexMenuStripRenderer();
        }

        /// <summary>
        /// Disposes the designer container, which owns the context menu, only on an explicit
        /// dispose of a control not yet disposed. The base class then disposes the child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && !this.IsDisposed)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Only checked variable nodes contribute, one descriptor each, in the order
        /// FillNodesOfType returns them. When nothing is checked, an empty collection is returned.
        /// </summary>
        public FileVizDescriptorCollection GetDescriptors()
        {
            FileVizDescriptorCollection descriptors = new FileVizDescriptorCollection();
            
            List<BaseTreeNode> variableNodes = new List<BaseTreeNode>();
            this.TreeViewCriteria.FillNodesOfType(typeof(FileVizCriteriaVariableNode), variableNodes);
            foreach (FileVizCriteriaVariableNode node in variableNodes)
            {
                if (node.Checked)
                {
                    descriptors.Add(new FileVizDescriptor(node.VariableName,
                        node.DisplayName,
                        node.DataSheetName,
                        node.ColumnName,
                        node.ItemId,
                        node.ItemSource,
                        node.ExtendedIdentifier,
                        node.TitleOverride,
                        node.SubsetFilter,
                        node.CustomIdRasterDatasheetName,
                        node.CustomIdRasterDatasheetColumnName,
                        node.CustomIdLookupDatasheetName,
                        node.CustomIdLookupDatasheetIdColumnName,
                        node.CustomIdLookupDatasheetNameColumnName,
                        node.CustomIdLookupDatasheetName2ColumnName));
                }
            }

            return descriptors;
        }

        public void RefreshView(DataStore store)
        {
            // Exact, case-sensitive match. Any other datasheet name, null included, gets the image
            // layout.
            if (m_DataSheetName == "core_Map")
            {
                m_Layout = CoreShared.GetMapVariableLayout(m_Project, store);
            }
            else
            {
                m_Layout = CoreShared.GetImageVariableLayout(m_Project, store);
            }
            
            // The layout is fetched again from the given store on every call, so the tree always
            // reflects the store it was last refreshed from.
            this.LoadTree();
        }

        public void PostProcessLegendNodes()
        {
            List<BaseTreeNode> nodes = new List<BaseTreeNode>();
            this.TreeViewCriteria.FillNodesOfType(typeof(FileVizCriteriaLegendNode), nodes);

            try
            {
                // Do a batch update here to avoid a horizontal scrollbar displaying in the tree. 
                // Make sure this is exception safe!
                this.TreeViewCriteria.BeginUpdateTree();

                // BeginUpdateTree sits inside the try, so the finally block ends the batch update
                // even if expanding a node throws, and the tree is never left suspended.
                foreach (BaseTreeNode nd in nodes)
                {
                    BaseTreeView.ExpandChildAndParents((FileVizCriteriaLegendNode)nd);
                }
            }
            finally
            {
                this.TreeViewCriteria.EndUpdateTree();
            }
        }

        /// <summary>
        /// Writes the node's new check state into the stored choices. Nodes with an item source
        /// (categorical and custom-filtered) are keyed by name, category id and source table.
        /// Scalar nodes, built with a null source, are keyed by name only.
        /// </summary>
        private void OnSelectVariable(FileVizCriteriaVariableNode node)
        {
            FileVizCriteria fileVizCriteria = FileVizCriteriaCollection.GetChoices(m_FileVizId, m_Project);
            
            if (node.ItemSource != null)
            {
                fileVizCriteria.SelectVariable(node.VariableName, node.ItemId, node.ItemSource, node.Checked);
            }
            else
            {
                fileVizCriteria.SelectVariable(node.VariableName, node.Checked);
            }
        }

        private FileVizCriteriaVariableNode GetSelectedVariableNode()
        {
            return FileVizCriteriaControl.GetVariableNode(this.TreeViewCriteria.SelectedNode);
        }
        
        /// <summary>
        /// Compares exact types, so subclasses and group nodes give null, as does a null node. A
        /// variable node maps to itself, and a legend node maps to its parent.
        /// </summary>
        private static FileVizCriteriaVariableNode GetVariableNode(TreeNode nd)
        {
            if (nd == null)
            {
                return null;
            }

            if (nd.GetType() == typeof(FileVizCriteriaVariableNode))
            {
                return (FileVizCriteriaVariableNode)nd;
            }
            else if (nd.GetType() == typeof(FileVizCriteriaLegendNode))
            {
                return (FileVizCriteriaVariableNode)nd.Parent;
            }
            else
            {
                return null;
            }
        }
        
        /// <summary>
        /// Opens the legend editor for the selected variable. Only an OK result rebuilds the host's
        /// visualizations, and the finally block restores the scroll position even if rebuilding
        /// throws.
        /// </summary>
        private void EditLegend()
        {
            EditLegendForm form = new EditLegendForm();
            form.Initialize(this.GetSelectedVariableNode(), m_Project, m_FileVizId);
   
            if (form.ShowDialog(this) == DialogResult.OK)
            {
                try
                {
                    m_HostControl.SaveScrollPosition();
                    m_HostControl.CreateVisualizations();
                }
                finally
                {
                    m_HostControl.RestoreScrollPosition();
                }
            }
        }

        private void OpenProjectExplorer(string dataSheetName)
        {
            ((WinFormSession)m_Project.Session).Application.ShowProjectExplorer(m_Project, dataSheetName);
        }

        private void CtxMenuCollapseAll_Click(object sender, EventArgs e)
        {
            using (new HourGlass())
            {
                this.TreeViewCriteria.CollapseAll();
            }
        }

        /// <summary>
        /// Collapses everything, then calls EnsureVisible on each checked node so only branches
        /// holding selections are opened. The node list is gathered first; collapsing does not
        /// remove nodes from it.
        /// </summary>
        private void CtxMenuExpandSelected_Click(object sender, EventArgs e)
        {
            using (new HourGlass())
            {
                List<BaseTreeNode> nodes = new List<BaseTreeNode>();
                this.TreeViewCriteria.FillNodesOfType(typeof(BaseTreeNode), nodes);

                this.TreeViewCriteria.CollapseAll();

                foreach (BaseTreeNode node in nodes)
                {
                    if (node.Checked)
                    {
                        node.EnsureVisible();
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing without a Yes from the confirmation dialog. It then empties the stored
        /// choices and rebuilds the tree so every box reads the cleared state, and raises
        /// CriteriaChanged once.
        /// </summary>
        private void CtxMenuClearAll_Click(object sender, EventArgs e)
        {
            ConfirmClearChoicesForm frm = new ConfirmClearChoicesForm();
            if (frm.ShowDialog(this) != DialogResult.Yes)
            {
                return;
            }
            
            using (new HourGlass())
            {
                FileVizCriteriaCollection.GetChoices(m_FileVizId, m_Project).Clear();
                this.LoadTree();

                if (this.CriteriaChanged != null)
                {
                    this.CriteriaChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Chooses how a legend is edited. With no color map source, the legend editor opens. With
        /// a source whose data is required but whose datasheet's default view has 0 rows, the
        /// editor also opens. Otherwise, for example a required source with 3 rows, the project
        /// explorer opens on the source datasheet.
        /// </summary>
        private void DisplayColormap(FileVizCriteriaVariableNode node)
        {
            if (node.ColorMapSource == null)
            {
                this.EditLegend();
                return;
            }

            if (node.ColorMapSourceDataRequired)
            {
                if (m_Project.GetDataSheet(node.ColorMapSource).GetData().DefaultView.Count == 0)
                {
                    this.EditLegend();
                    return;
                }

                this.OpenProjectExplorer(node.ColorMapSource);
            }
            else
            {
                this.OpenProjectExplorer(node.ColorMapSource);
            }
        }

        /// <summary>
        /// The selected node is resolved through GetVariableNode, so a selected legend node edits
        /// its parent variable's legend.
        /// </summary>
        private void CtxMenuEditLegend_Click(object sender, EventArgs e)
        {
            // Dispatch any paint messages

            Application.DoEvents();

            // Then call edit legend

            this.DisplayColormap(this.GetSelectedVariableNode());
        }

        /// <summary>
        /// Skips nodes that do not resolve to a variable and variables with no child nodes. This is
        /// the same condition under which Edit Legend is enabled in the context menu.
        /// </summary>
        private void TreeViewVariable_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            FileVizCriteriaVariableNode variableNode = GetVariableNode(e.Node);
            if (variableNode == null || variableNode.Nodes.Count == 0)
            {
                return;
            }

            this.DisplayColormap(variableNode);
        }

        /// <summary>
        /// Deletes this variable's color map file and redraws. When no file exists, nothing happens
        /// at all. The file is deleted before the try block, so it stays deleted even if the redraw
        /// throws.
        /// </summary>
        private void CtxMenuDefaultLegend_Click(object sender, EventArgs e)
        {
            FileVizCriteriaVariableNode variableNode = this.GetSelectedVariableNode();

            string fileName = Spatial.GetColorMapFileName(m_FileVizId, m_Project, variableNode.VariableName);
            if (System.IO.File.Exists(fileName))
            {
                // As in the Edit Legend handler, pending messages are processed before the slower
                // work starts.
                Application.DoEvents();
                System.IO.File.Delete(fileName);

                try
                {
                    m_HostControl.SaveScrollPosition();

                    // Remove the bitmaps for this FileViz before redrawing them

                    string dataSheetName = this.GetSelectedVariableNode().DataSheetName;

                    // Only bitmaps for the selected node's datasheet in this visualization are
                    // removed.
                    CoreFormsShared.DeleteRasterBitmaps(m_Project, m_FileVizId, dataSheetName);

                    // Redraw the visualizations in the host control

                    m_HostControl.CreateVisualizations();
                }
                finally
                {
                    m_HostControl.RestoreScrollPosition();
                }
            }
        }

        /// <summary>
        /// Both legend items start disabled and are enabled only when the selection resolves to a
        /// variable. Edit Legend needs child nodes, and Default Legend needs a null color map
        /// source.
        /// </summary>
        private void ContextMenuStripMain_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.CtxMenuEditLegend.Enabled = false;
            this.CtxMenuDefaultLegend.Enabled = false;

            FileVizCriteriaVariableNode node = this.GetSelectedVariableNode();
            if (node != null)
            {
                this.CtxMenuEditLegend.Enabled = node.Nodes.Count > 0;
                this.CtxMenuDefaultLegend.Enabled = node.ColorMapSource == null;
            }
        }

        /// <summary>
        /// The tree fills the control and owns the context menu. Double-click and the menu's
        /// Opening handler are wired here, while AfterCheck and the remaining menu clicks are wired
        /// in the constructor.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough]
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.TreeViewCriteria = new FileVizCriteriaTree();
            this.ContextMenuStripMain = new ContextMenuStrip(this.components);
            this.CtxMenuCollapseAll = new ToolStripMenuItem();
            this.ToolStripSeparator1 = new ToolStripSeparator();
            this.CtxMenuShowSelected = new ToolStripMenuItem();
            this.ToolStripSeparator2 = new ToolStripSeparator();
            this.CtxMenuClearAll = new ToolStripMenuItem();
            this.toolStripSeparator3 = new ToolStripSeparator();
            this.CtxMenuEditLegend = new ToolStripMenuItem();
            this.CtxMenuDefaultLegend = new ToolStripMenuItem();
            this.ContextMenuStripMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // TreeViewCriteria
            // 
            this.TreeViewCriteria.BorderStyle = BorderStyle.None;
            this.TreeViewCriteria.ContextMenuStrip = this.ContextMenuStripMain;
            this.TreeViewCriteria.Dock = DockStyle.Fill;
            this.TreeViewCriteria.DrawMode = TreeViewDrawMode.OwnerDrawText;
            this.TreeViewCriteria.ForceFocusColors = false;
            this.TreeViewCriteria.HasCheckBoxes = false;
            this.TreeViewCriteria.HasImages = true;
            this.TreeViewCriteria.ItemHeight = 18;
            this.TreeViewCriteria.Location = new Point(0, 0);
            this.TreeViewCriteria.Name = "TreeViewCriteria";
            this.TreeViewCriteria.ShowLines = false;
            this.TreeViewCriteria.ShowPlusMinus = false;
            this.TreeViewCriteria.Size = new Size(228, 468);
            this.TreeViewCriteria.TabIndex = 0;
            this.TreeViewCriteria.TopNodePath = null;
            this.TreeViewCriteria.NodeMouseDoubleClick += new TreeNodeMouseClickEventHandler(this.TreeViewVariable_NodeMouseDoubleClick);
            // 
            // ContextMenuStripMain
            // 
            this.ContextMenuStripMain.Items.AddRange(new ToolStripItem[] {
                this.CtxMenuCollapseAll,
                this.ToolStripSeparator1,
                this.CtxMenuShowSelected,
                this.ToolStripSeparator2,
                this.CtxMenuClearAll,
                this.toolStripSeparator3,
                this.CtxMenuEditLegend,
                this.CtxMenuDefaultLegend});
            this.ContextMenuStripMain.Name = "ContextMenuStripMain";
            this.ContextMenuStripMain.Size = new Size(181, 154);
            this.ContextMenuStripMain.Opening += new System.ComponentModel.CancelEventHandler(this.ContextMenuStripMain_Opening);
            // 
            // CtxMenuCollapseAll
            // 
            this.CtxMenuCollapseAll.Name = "CtxMenuCollapseAll";
            this.CtxMenuCollapseAll.Size = new Size(180, 22);
            this.CtxMenuCollapseAll.Text = "Collapse All";
            // 
            // ToolStripSeparator1
            // 
            this.ToolStripSeparator1.Name = "ToolStripSeparator1";
            this.ToolStripSeparator1.Size = new Size(177, 6);
            // 
            // CtxMenuShowSelected
            // 
            this.CtxMenuShowSelected.Name = "CtxMenuShowSelected";
            this.CtxMenuShowSelected.Size = new Size(180, 22);
            this.CtxMenuShowSelected.Text = "Show Selected";
            // 
            // ToolStripSeparator2
            // 
            this.ToolStripSeparator2.Name = "ToolStripSeparator2";
            this.ToolStripSeparator2.Size = new Size(177, 6);
            // 
            // CtxMenuClearAll
            // 
            this.CtxMenuClearAll.Name = "CtxMenuClearAll";
            this.CtxMenuClearAll.Size = new Size(180, 22);
            this.CtxMenuClearAll.Text = "Clear All Selections";
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new Size(177, 6);
            // 
            // CtxMenuEditLegend
            // 
            this.CtxMenuEditLegend.Name = "CtxMenuEditLegend";
            this.CtxMenuEditLegend.Size = new Size(180, 22);
            this.CtxMenuEditLegend.Text = "Edit Legend";
            this.CtxMenuEditLegend.Click += new EventHandler(this.CtxMenuEditLegend_Click);
            // 
            // CtxMenuDefaultLegend
            // 
            this.CtxMenuDefaultLegend.Name = "CtxMenuDefaultLegend";
            this.CtxMenuDefaultLegend.Size = new Size(180, 22);
            this.CtxMenuDefaultLegend.Text = "Default Legend";
            this.CtxMenuDefaultLegend.Click += new EventHandler(this.CtxMenuDefaultLegend_Click);
            // 
            // FileVizCriteriaControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.Controls.Add(this.TreeViewCriteria);
            this.Name = "FileVizCriteriaControl";
            this.Size = new Size(228, 468);
            this.ContextMenuStripMain.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Rebuilds the tree inside a batch update that saves the selection before clearing and
        /// restores it in the finally block. Errors are shown in a message box rather than thrown,
        /// and the nodes added before the error stay in the tree.
        /// </summary>
        private void LoadTree()
        {
            try
            {
                this.PrepareForLoadTree();
                this.TreeViewCriteria.Nodes.Clear();
                
                if (m_Layout != null)
                {
                    // With zero active result scenarios no variables are added, and the tree stays
                    // empty.
                    int result = CoreShared.GetActiveResultScenarios(m_Project).Count;
                    if (result > 0)
                    {
                        this.PopulateTree(this.TreeViewCriteria.Nodes, m_Layout.Items);
                    }
                    this.ExpandAllSelected();
                    
                    if (this.TreeViewCriteria.Nodes.Count > 0)
                    {
                        // Runs after the expansion above, which may have moved the view, so the
                        // first root node is brought back into sight.
                        this.TreeViewCriteria.Nodes[0].EnsureVisible();
                    }
                }
            }
            catch (Exception ex)
            {
                CoreFormsShared.ExceptionMessageBox(ex);
            }
            finally
            {
                this.TreeNodeStateLoadComplete();
            }
        }

        /// <summary>
        /// Must be paired with TreeNodeStateLoadComplete. The selection is saved before Nodes.Clear
        /// discards the old nodes.
        /// </summary>
        private void PrepareForLoadTree()
        {
            this.TreeViewCriteria.BeginUpdateTree();
            this.TreeViewCriteria.SaveSelectedNode();
        }

        /// <summary>
        /// Restores the selection first and ends the batch update last, reversing the order of
        /// PrepareForLoadTree.
        /// </summary>
        private void TreeNodeStateLoadComplete()
        {
            this.TreeViewCriteria.RestoreSelectedNode();
            this.TreeViewCriteria.EndUpdateTree();
        }
        
        /// <summary>
        /// Recursively turns layout items into nodes under parent. Groups recurse through
        /// PopulateGroup, and other items are validated and then added as variables. The stored
        /// choices are fetched once per call, that is once per level.
        /// </summary>
        private void PopulateTree(TreeNodeCollection parent, LayoutItemCollection items)
        {
            FileVizCriteria choices = FileVizCriteriaCollection.GetChoices(m_FileVizId, m_Project);
            
            foreach (LayoutItem item in items)
            {
                if (item.IsGroup)
                {
                    this.PopulateGroup(parent, item);
                }
                else
                {
                    // An exception from validation or population ends the whole load, and LoadTree
                    // reports it.
                    CoreShared.ValidateNamespace(item);
                    this.PopulateVariable(parent, item, choices);
                }
            }
        }
        
        /// <summary>
        /// The group node is filled before it is attached and is dropped if nothing ended up under
        /// it. Empty groups, including groups holding only empty groups, never appear.
        /// </summary>
        private void PopulateGroup(TreeNodeCollection parent, LayoutItem group)
        {
            FileVizCriteriaGroupNode groupNode = new FileVizCriteriaGroupNode(group.DisplayName);
            
            this.PopulateTree(groupNode.Nodes, group.Items);
            
            if (groupNode.Nodes.Count > 0)
            {
                parent.Add(groupNode);
            }
        }
        
        /// <summary>
        /// Picks the node kind from two optional properties. No itemId and no filter gives one
        /// scalar node, and a filter without itemId gives one node per category. Any itemId gives a
        /// single node tied to that category id.
        /// </summary>
        private void PopulateVariable(TreeNodeCollection parent, LayoutItem item, FileVizCriteria choices)
        {
            string filter = CoreShared.GetOptionalProperty(item, "filter", null);
            string itemId = CoreShared.GetOptionalProperty(item, "itemId", null);
            
            if (itemId == null)
            {
                if (filter == null)
                {
                    PopulateScalarVariable(parent, item, choices);
                }
                else
                {
                    PopulateCategoricalVariable(parent, item, filter, choices);
                }
            }
            else
            {
                PopulateCustomFilteredFileVizVariable(parent, item, itemId, filter, choices);
            }
        }

        private static void PopulateScalarVariable(TreeNodeCollection parent, LayoutItem item, FileVizCriteria choices)
        {
            // Get the "column" and "datasheet" properties
            
            string columnName = CoreShared.GetRequiredProperty(item, "column");
            string dataSheetName = CoreShared.GetRequiredProperty(item, "dataSheet");

            string extendedIdentifier = CoreShared.GetOptionalProperty(item, "extendedIdentifier", null);
            string colorMapSource = CoreShared.GetOptionalProperty(item, "colorMapSource", null);
            bool colorMapSourceDataRequired = CoreShared.GetOptionalProperty(item, "colorMapSourceDataRequired", false);
            string titleOverride = CoreShared.GetOptionalProperty(item, "titleOverride", null);
            string subsetFilter = CoreShared.GetOptionalProperty(item, "subsetFilter", null);

            string idRasterDatasheet = CoreShared.GetOptionalProperty(item, "idRasterDatasheet", null);
            string idRasterColumn = CoreShared.GetOptionalProperty(item, "idRasterColumn", null);
            string idLookupDatasheet = CoreShared.GetOptionalProperty(item, "idLookupDatasheet", null);
            string lookupIdColumn = CoreShared.GetOptionalProperty(item, "lookupIdColumn", null);
            string lookupNameColumn = CoreShared.GetOptionalProperty(item, "lookupNameColumn", null);
            string lookupName2Column = CoreShared.GetOptionalProperty(item, "lookupName2Column", null);

            // Category id 0 and a null item source mark this as a plain variable for
            // OnSelectVariable. Checked is set in the initializer before the node is attached, so
            // loading does not pass through the AfterCheck handler.
            FileVizCriteriaVariableNode varNode = new FileVizCriteriaVariableNode(dataSheetName, item.Name, 
                columnName, item.DisplayName, 0, null,
                extendedIdentifier, colorMapSource, colorMapSourceDataRequired, titleOverride, subsetFilter,
                idRasterDatasheet, idRasterColumn, idLookupDatasheet, lookupIdColumn, lookupNameColumn, lookupName2Column) 
            {
                Checked = choices.IsVariableSelected(item.Name)
            };
            parent.Add(varNode);
        }

        /// <summary>
        /// Expands one layout item into a group holding one variable node per row of the filter
        /// column's validation table, in its sorted order. titleOverride is not read, so category
        /// nodes pass null for it.
        /// </summary>
        private void PopulateCategoricalVariable(TreeNodeCollection parent, LayoutItem item, string filter, FileVizCriteria choices)
        {
            DataSheet rds = CoreShared.GetReferenceDataSheet(item, m_Project, m_Layout);

            string columnName = CoreShared.GetRequiredProperty(item, "column");
            string dataSheetName = CoreShared.GetRequiredProperty(item, "dataSheet");

            string extendedIdentifier = CoreShared.GetOptionalProperty(item, "extendedIdentifier", null);
            string colorMapSource = CoreShared.GetOptionalProperty(item, "colorMapSource", null);
            bool colorMapSourceDataRequired = CoreShared.GetOptionalProperty(item, "colorMapSourceDataRequired", false);
            string subsetFilter = CoreShared.GetOptionalProperty(item, "subsetFilter", null);

            string idRasterDatasheet = CoreShared.GetOptionalProperty(item, "idRasterDatasheet", null);
            string idRasterColumn = CoreShared.GetOptionalProperty(item, "idRasterColumn", null);
            string idLookupDatasheet = CoreShared.GetOptionalProperty(item, "idLookupDatasheet", null);
            string lookupIdColumn = CoreShared.GetOptionalProperty(item, "lookupIdColumn", null);
            string lookupNameColumn = CoreShared.GetOptionalProperty(item, "lookupNameColumn", null);
            string lookupName2Column = CoreShared.GetOptionalProperty(item, "lookupName2Column", null);

            // Runs before the filter column is looked up below. It rejects a filter that names
            // several columns.
            VerifyFilterProperty(item, rds, filter);
            FileVizCriteriaGroupNode groupNode = new FileVizCriteriaGroupNode(item.DisplayName);
            ValidationTable validationTable = rds.Columns[filter].ValidationTable;
            
            foreach (DataRowView categoryRow in validationTable.SortedView)
            {
                // Both the id and the name use the invariant culture. For example, item Age with
                // category id 3 gives the node name Age-3, and the display name is that row's
                // display value.
                int categoryId = Convert.ToInt32(categoryRow[validationTable.ValueMember], System.Globalization.CultureInfo.InvariantCulture);
                string variableName = String.Format(System.Globalization.CultureInfo.InvariantCulture, 
                    "{0}-{1}", item.Name, categoryId);
                string displayName = Convert.ToString(categoryRow[validationTable.DisplayMember], System.Globalization.CultureInfo.InvariantCulture);

                FileVizCriteriaVariableNode categoryNode = new FileVizCriteriaVariableNode(dataSheetName, variableName, 
                    columnName, displayName, categoryId, validationTable.DataSource.TableName,
                    extendedIdentifier, colorMapSource, colorMapSourceDataRequired, null,
                    subsetFilter, idRasterDatasheet, idRasterColumn, idLookupDatasheet, lookupIdColumn, 
                    lookupNameColumn, lookupName2Column)
                {
                    Checked = choices.IsVariableSelected(variableName, categoryId, validationTable.DataSource.TableName)
                };
                groupNode.Nodes.Add(categoryNode);
            }
            
            // A validation table with no rows leaves the group empty, and the group is then not
            // added.
            if (groupNode.Nodes.Count > 0)
            {
                parent.Add(groupNode);
            }
        }
        
        /// <summary>
        /// Adds one node for the fixed category given by itemId, keeping the item's own name rather
        /// than appending the id. The source table comes from the filter column's validation table,
        /// so choices are keyed like categorical nodes.
        /// </summary>
        private void PopulateCustomFilteredFileVizVariable(TreeNodeCollection parent, LayoutItem item, string itemId, string filter, FileVizCriteria choices)
        {
            CoreShared.ValidateCustomFilteredFileVizVariable(item);

            DataSheet rds = CoreShared.GetReferenceDataSheet(item, m_Project, m_Layout);

            string columnName = CoreShared.GetRequiredProperty(item, "column");
            string dataSheetName = CoreShared.GetRequiredProperty(item, "dataSheet");
            string extendedIdentifier = CoreShared.GetOptionalProperty(item, "extendedIdentifier", null);
            string colorMapSource = CoreShared.GetOptionalProperty(item, "colorMapSource", null);
            bool colorMapSourceDataRequired = CoreShared.GetOptionalProperty(item, "colorMapSourceDataRequired", false);
            string titleOverride = CoreShared.GetOptionalProperty(item, "titleOverride", null);
            string subsetFilter = CoreShared.GetOptionalProperty(item, "subsetFilter", null);
            string idRasterDatasheet = CoreShared.GetOptionalProperty(item, "idRasterDatasheet", null);
            string idRasterColumn = CoreShared.GetOptionalProperty(item, "idRasterColumn", null);
            string idLookupDatasheet = CoreShared.GetOptionalProperty(item, "idLookupDatasheet", null);
            string lookupIdColumn = CoreShared.GetOptionalProperty(item, "lookupIdColumn", null);
            string lookupNameColumn = CoreShared.GetOptionalProperty(item, "lookupNameColumn", null);
            string lookupName2Column = CoreShared.GetOptionalProperty(item, "lookupName2Column", null);

            // itemId must be an integer string, so "7" gives category 7. Text that is not a number
            // throws here, and LoadTree then reports the error.
            int categoryId = Convert.ToInt32(itemId);

            VerifyFilterProperty(item, rds, filter);
            ValidationTable validationTable = rds.Columns[filter].ValidationTable;
            String filterTableName = validationTable.DataSource.TableName;

            FileVizCriteriaVariableNode categoryNode = new FileVizCriteriaVariableNode(dataSheetName, item.Name, 
                columnName, item.DisplayName, categoryId, filterTableName, extendedIdentifier, colorMapSource, 
                colorMapSourceDataRequired, titleOverride, subsetFilter, idRasterDatasheet, idRasterColumn, idLookupDatasheet, 
                lookupIdColumn, lookupNameColumn, lookupName2Column)
            {
                Checked = choices.IsVariableSelected(item.Name, categoryId, filterTableName)
            };

            parent.Add(categoryNode);
        }

        /// <summary>
        /// Rejects a filter such as a|b that lists several columns. It then runs the shared column
        /// validation against the datasheet and layout.
        /// </summary>
        private void VerifyFilterProperty(LayoutItem item, DataSheet dataSheet, string filterColumn)
        {
            if (filterColumn.Contains("|"))
            {
                CoreShared.ThrowArgumentException("A 'filter' column for the map layout cannot specifiy more than one column.");
            }

            CoreShared.ValidateFilterColumns(item.Name, filterColumn, dataSheet, m_Layout);
        }
        
        private void ExpandAllSelected()
        {
            List<BaseTreeNode> nodes = new List<BaseTreeNode>();
            this.TreeViewCriteria.FillNodesOfType(typeof(FileVizCriteriaVariableNode), nodes);

            // Calls ExpandChildAndParents only for checked variable nodes, so that after a reload
            // the tree is opened where selections exist.
            foreach (BaseTreeNode nd in nodes)
            {
                if (nd.Checked)
                {
                    BaseTreeView.ExpandChildAndParents(nd);
                }
            }
        }
        
        /// <summary>
        /// Only variable nodes write to the stored choices, but CriteriaChanged is raised for a
        /// check change on any node, including group nodes.
        /// </summary>
        private void TreeViewVariable_AfterCheck(object sender, TreeViewEventArgs e)
        {
            using (new HourGlass())
            {
                FileVizCriteriaVariableNode node = e.Node as FileVizCriteriaVariableNode;

                if (node != null)
                {
                    this.OnSelectVariable(node);
                }

                if (this.CriteriaChanged != null)
                {
                    this.CriteriaChanged(this, new EventArgs());
                }
            }
        }
    }
}
