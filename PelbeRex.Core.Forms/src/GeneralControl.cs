/*
 * A user control shows a navigation tree on the left of a split container and, on the right, the
 * one child control that belongs to the selected tree node. One of three Initialize overloads, for
 * library, project or scenario scope, records the scope, builds that scope's child controls and
 * then calls LoadControl. LoadControl adds the scope's nodes, selects the first item node and
 * queues splitter setup on the main form. Selecting a node swaps the right panel's contents and
 * reports the pipeline data feed, or null, to the explorer interface. GetActiveItemType reads the
 * right panel back into an item type, which GetActiveDataFeed and SetActiveItemType build on, and
 * GetActiveDataFeed returns null until LoadDataFeeds has supplied a collection.
 */
using System.Collections.Generic;
using System.Windows.Forms;

using PelbeRex.Core.Forms.Properties;

namespace PelbeRex.Core.Forms
{
    internal class GeneralControl : UserControl
    {
        #region Private Fields

        /// <summary>
        /// The session is cast to WinFormSession because this control needs its CreateDataFeedView
        /// and MainForm members.
        /// </summary>
        private Library m_library;
        private WinFormSession m_session;

        /// <summary>
        /// Decides which node set LoadControl builds; any value other than Library or Project is
        /// treated as Scenario.
        /// </summary>
        private DataScope m_scope;
        /// <summary>
        /// Only the controls for the current scope are created, so the others stay null; this is
        /// why Dispose uses null-conditional calls.
        /// </summary>
        private LibraryPropertiesControl m_libraryPropertiesControl;
        private ProjectPropertiesControl m_projectPropertiesControl;
        private ScenarioPropertiesControl m_scenarioPropertiesControl;
        private DataFeedView m_transformerDataFeedView;
        private DataFeedView m_stageNameDataFeedView;
        private DataFeedView m_stageValueDataFeedView;
        private DataFeedView m_pipelineDataFeedView;
        private DataSourcesControl m_dataSourcesControl;
        private LibraryPackagesControl m_packagesControl;
        /// <summary>
        /// Receives DataFeedActivated calls from the AfterSelect handler; it must be set before
        /// LoadControl selects a node.
        /// </summary>
        private IDataFeedExplorer m_interf;
        /// <summary>
        /// Stays null until LoadDataFeeds runs, and both GetActiveDataFeed and the AfterSelect
        /// handler check for that.
        /// </summary>
        private DataFeedCollection m_dataFeeds;

        private System.ComponentModel.IContainer components;
        private BaseSplitContainer SplitContainerMain;
        private BaseTreeView TreeViewMain;

        #endregion

        #region Constructors

        /// <summary>
        /// The designer code sets HasImages to true, and the constructor then turns it off.
        /// AfterSelect is hooked here, before any Initialize call, so the default selection made
        /// inside LoadControl already raises it.
        /// </summary>
        public GeneralControl()
        {
            InitializeComponent();

            TreeViewMain.HasImages = false;
            TreeViewMain.AfterSelect += TreeViewMain_AfterSelect;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Only the control now shown sits in Panel2's Controls. Every other child is reachable
        /// only through these fields and the tree nodes, so each one is disposed here rather than
        /// left to the base class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && !IsDisposed)
            {
                m_libraryPropertiesControl?.Dispose();
                m_projectPropertiesControl?.Dispose();
                m_scenarioPropertiesControl?.Dispose();
                m_transformerDataFeedView?.Dispose();
                m_stageNameDataFeedView?.Dispose();
                m_stageValueDataFeedView?.Dispose();
                m_pipelineDataFeedView?.Dispose();
                m_dataSourcesControl?.Dispose();
                m_packagesControl?.Dispose();

                components?.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Library scope creates the properties, data sources and packages controls. They must
        /// exist before LoadControl, because each tree node docks its control and AfterSelect adds
        /// it to the panel at once.
        /// </summary>
        public void Initialize(Library library, IDataFeedExplorer interf)
        {
            m_library = library;
            m_session = (WinFormSession)library.Session;

            m_scope = DataScope.Library;
            m_interf = interf;

            m_libraryPropertiesControl = new LibraryPropertiesControl();
            m_libraryPropertiesControl.Initialize(library);

            m_dataSourcesControl = new DataSourcesControl();
            m_dataSourcesControl.Initialize(library, interf);

            m_packagesControl = new LibraryPackagesControl();
            m_packagesControl.Initialize(library, m_interf);

            // Must load last because of TreeNode events
            LoadControl();
        }

        /// <summary>
        /// Project scope builds three data feed views with no controlling scenario. Each view is
        /// created from and loaded with the same named feed of the project.
        /// </summary>
        public void Initialize(Project project, IDataFeedExplorer interf)
        {
            m_library = project.Library;
            m_session = (WinFormSession)project.Session;

            m_scope = DataScope.Project;
            m_interf = interf;

            m_projectPropertiesControl = new ProjectPropertiesControl();
            m_projectPropertiesControl.Initialize(project, interf);

            m_transformerDataFeedView = m_session.CreateDataFeedView(project.DataFeeds["core_Transformer"], null);
            m_transformerDataFeedView.LoadDataFeed(project.DataFeeds["core_Transformer"]);

            m_stageNameDataFeedView = m_session.CreateDataFeedView(project.DataFeeds["core_StageName"], null);
            m_stageNameDataFeedView.LoadDataFeed(project.DataFeeds["core_StageName"]);

            m_stageValueDataFeedView = m_session.CreateDataFeedView(project.DataFeeds["core_StageValue"], null);
            m_stageValueDataFeedView.LoadDataFeed(project.DataFeeds["core_StageValue"]);

            m_dataSourcesControl = new DataSourcesControl();
            m_dataSourcesControl.Initialize(project.Library, interf);

            // Must load last because of TreeNode events
            LoadControl();
        }

        /// <summary>
        /// Scenario scope shows the pipeline feed passed in by the caller, bound to the explorer's
        /// controlling scenario. The same ordering applies here: every child and m_interf are set
        /// before LoadControl raises AfterSelect.
        /// </summary>
        public void Initialize(Scenario scenario, DataFeedCollection scenarioDataFeeds, IDataFeedExplorer interf)
        {
            m_library = scenario.Library;
            m_session = (WinFormSession)scenario.Session;

            m_scope = DataScope.Scenario;
            m_interf = interf;

            m_scenarioPropertiesControl = new ScenarioPropertiesControl();
            m_scenarioPropertiesControl.Initialize(scenario, interf);

            // Pipeline DataGridView
            DataFeed dataFeed = scenarioDataFeeds["core_Pipeline"];

            m_pipelineDataFeedView = m_session.CreateDataFeedView(dataFeed, interf.GetControllingScenario());
            m_pipelineDataFeedView.LoadDataFeed(dataFeed);
            // The view decides for itself whether it is editable; its own ShouldEnableView result
            // is fed back to EnableView.
            m_pipelineDataFeedView.EnableView(m_pipelineDataFeedView.ShouldEnableView());

            m_dataSourcesControl = new DataSourcesControl();
            m_dataSourcesControl.Initialize(scenario.Library, interf);

            LoadControl();
        }

        /// <summary>
        /// The collection is always stored for GetActiveDataFeed. It is passed on to the data
        /// sources control only when the library has not failed, which matches the node loaders
        /// leaving out Datasheets in that case.
        /// </summary>
        public void LoadDataFeeds(DataFeedCollection dataFeeds)
        {
            m_dataFeeds = dataFeeds;

            if (m_library.Status != LibraryStatus.GeneralFailure)
            {
                m_dataSourcesControl.LoadDataFeeds(dataFeeds);
            }
        }

        /// <summary>
        /// Maps the shown item to a feed by a fixed name. For example, with the Stage Name view
        /// shown, GetActiveItemType returns StageNameDataFeedview and this returns
        /// m_dataFeeds["core_StageName"]. Properties, data sources, packages and None all give
        /// null.
        /// </summary>
        public DataFeed GetActiveDataFeed()
        {
            if (m_dataFeeds == null) { return null; }

            GeneralControlItemType activeItemType = GetActiveItemType();

            if (activeItemType == GeneralControlItemType.PipelineDataFeedView)
            {
                return m_dataFeeds["core_Pipeline"];
            }

            if (activeItemType == GeneralControlItemType.StageNameDataFeedview)
            {
                return m_dataFeeds["core_StageName"];
            }

            if (activeItemType == GeneralControlItemType.StageValueDataFeedView)
            {
                return m_dataFeeds["core_StageValue"];
            }

            if (activeItemType == GeneralControlItemType.TransformerDataFeedView)
            {
                return m_dataFeeds["core_Transformer"];
            }

            return null;
        }

        /// <summary>
        /// Only the first control in Panel2 is inspected, because the AfterSelect handler keeps at
        /// most one there.
        /// </summary>
        public GeneralControlItemType GetActiveItemType()
        {
            if (SplitContainerMain.Panel2.Controls.Count == 0) { return GeneralControlItemType.None; }

            Control control = SplitContainerMain.Panel2.Controls[0];

            if (control is LibraryPropertiesControl) { return GeneralControlItemType.LibraryProperties; }
            if (control is ProjectPropertiesControl) { return GeneralControlItemType.ProjectProperties; }
            if (control is ScenarioPropertiesControl) { return GeneralControlItemType.ScenarioProperties; }

            // Multi-row views are told apart by feed name. A multi-row view for any other feed
            // yields None without reaching the later type checks.
            if (control is MultiRowDataFeedView dataFeedView)
            {
                string name = dataFeedView.DataFeed.Name;

                if (name == "core_Transformer") { return GeneralControlItemType.TransformerDataFeedView; }
                if (name == "core_StageName") { return GeneralControlItemType.StageNameDataFeedview; }

                return GeneralControlItemType.None;
            }

            if (control is StageValueDataFeedView) { return GeneralControlItemType.StageValueDataFeedView; }
            if (control is PipelineDataFeedView) { return GeneralControlItemType.PipelineDataFeedView; }
            if (control is DataSourcesControl) { return GeneralControlItemType.DataSourcesControl; }
            if (control is LibraryPackagesControl) { return GeneralControlItemType.PackagesControl; }

            return GeneralControlItemType.None;
        }

        /// <summary>
        /// Group nodes are not GeneralItemTreeNode, so only selectable item nodes are searched. If
        /// the scope has no node of the requested type, the default node is chosen; asking for
        /// PackagesControl in project scope, for example, selects Summary.
        /// </summary>
        public void SetActiveItemType(GeneralControlItemType itemType)
        {
            List<BaseTreeNode> nodes = new List<BaseTreeNode>();
            TreeViewMain.FillNodesOfType(typeof(GeneralItemTreeNode), nodes);

            foreach (GeneralItemTreeNode node in nodes)
            {
                if (node.ItemType == itemType)
                {
                    TreeViewMain.SelectedNode = node;
                    return;
                }
            }

            SelectDefaultNode();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Nodes must exist before SelectDefaultNode can pick one. The splitter setup is queued
        /// with BeginInvoke on the main form, so it runs later on the UI thread rather than during
        /// Initialize.
        /// </summary>
        private void LoadControl()
        {
            if (m_scope == DataScope.Library) { LoadLibraryNodes(); }
            else if (m_scope == DataScope.Project) { LoadProjectNodes(); }
            else { LoadScenarioNodes(); }

            SelectDefaultNode();

            m_session.MainForm.BeginInvoke(new CoreFormsShared.DelegateNoArgs(InitializeSplitContainer));
        }

        /// <summary>
        /// Summary and Packages are always added. Datasheets is added only when the library status
        /// is not GeneralFailure.
        /// </summary>
        private void LoadLibraryNodes()
        {
            TreeViewMain.Nodes.Add(new GeneralItemTreeNode("Summary", m_libraryPropertiesControl, GeneralControlItemType.LibraryProperties));

            if (m_library.Status != LibraryStatus.GeneralFailure)
            {
                TreeViewMain.Nodes.Add(new GeneralItemTreeNode("Datasheets", m_dataSourcesControl, GeneralControlItemType.DataSourcesControl));
            }

            TreeViewMain.Nodes.Add(new GeneralItemTreeNode("Packages", m_packagesControl, GeneralControlItemType.PackagesControl));
        }

        /// <summary>
        /// The Pipeline group node carries no control, so selecting it leaves the right panel
        /// unchanged.
        /// </summary>
        private void LoadProjectNodes()
        {
            TreeViewMain.Nodes.Add(new GeneralItemTreeNode("Summary", m_projectPropertiesControl, GeneralControlItemType.ProjectProperties));

            GeneralItemGroupTreeNode pipelineNode = new GeneralItemGroupTreeNode("Pipeline");

            pipelineNode.Nodes.Add(new GeneralItemTreeNode(m_transformerDataFeedView.DataFeed.DisplayName, m_transformerDataFeedView, GeneralControlItemType.TransformerDataFeedView));
            pipelineNode.Nodes.Add(new GeneralItemTreeNode(m_stageNameDataFeedView.DataFeed.DisplayName, m_stageNameDataFeedView, GeneralControlItemType.StageNameDataFeedview));
            pipelineNode.Nodes.Add(new GeneralItemTreeNode(m_stageValueDataFeedView.DataFeed.DisplayName, m_stageValueDataFeedView, GeneralControlItemType.StageValueDataFeedView));

            TreeViewMain.Nodes.Add(pipelineNode);

            if (m_library.Status != LibraryStatus.GeneralFailure)
            {
                TreeViewMain.Nodes.Add(new GeneralItemTreeNode("Datasheets", m_dataSourcesControl, GeneralControlItemType.DataSourcesControl));
            }
        }

        private void LoadScenarioNodes()
        {
            TreeViewMain.Nodes.Add(new GeneralItemTreeNode("Summary", m_scenarioPropertiesControl, GeneralControlItemType.ScenarioProperties));
            TreeViewMain.Nodes.Add(new GeneralItemTreeNode(m_pipelineDataFeedView.DataFeed.DisplayName, m_pipelineDataFeedView, GeneralControlItemType.PipelineDataFeedView));

            if (m_library.Status != LibraryStatus.GeneralFailure)
            {
                TreeViewMain.Nodes.Add(new GeneralItemTreeNode("Datasheets", m_dataSourcesControl, GeneralControlItemType.DataSourcesControl));
            }
        }

        /// <summary>
        /// FillNodesOfType collects only item nodes, and nodes[0] is the first one found. Each
        /// loader adds Summary first.
        /// </summary>
        private void SelectDefaultNode()
        {
            List<BaseTreeNode> nodes = new List<BaseTreeNode>();
            TreeViewMain.FillNodesOfType(typeof(GeneralItemTreeNode), nodes);

            // If there are no item nodes, nothing is selected and the right panel stays empty.
            if (nodes.Count > 0) { TreeViewMain.SelectedNode = nodes[0]; }
        }

        /// <summary>
        /// Clear followed by Add keeps at most one control in Panel2, which GetActiveItemType
        /// relies on. Clear only detaches the old control, so it stays alive and can be shown again
        /// later.
        /// </summary>
        private void TreeViewMain_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (e.Node is GeneralItemTreeNode generalItemTreeNode)
            {
                SplitContainerMain.Panel2.Controls.Clear();
                SplitContainerMain.Panel2.Controls.Add(generalItemTreeNode.Control);

                // The pipeline feed is reported only once LoadDataFeeds has run. The default
                // selection made during Initialize therefore sends nothing for the pipeline, and
                // every other item reports null.
                if (GetActiveItemType() == GeneralControlItemType.PipelineDataFeedView)
                {
                    if (m_dataFeeds != null)
                    {
                        DataFeed dataFeed = m_dataFeeds["core_Pipeline"];
                        m_interf.DataFeedActivated(dataFeed);
                    }
                }
                else
                {
                    m_interf.DataFeedActivated(null);
                }
            }
        }

        /// <summary>
        /// The splitter distance is set through the shared helper with 20, then the splitter width
        /// and background colour are applied.
        /// </summary>
        private void InitializeSplitContainer()
        {
            CoreFormsShared.SetSplitterDistance(SplitContainerMain, 20);

            SplitContainerMain.SplitterWidth = 4;
            SplitContainerMain.BackColor = CoreFormsConstants.COLOR_APPLICATION_BACKGROUND;
        }

        /// <summary>
        /// Designer layout: fixed sizes, padding and an owner-drawn tree with no lines or
        /// plus/minus glyphs. The HasImages value set here is overridden by the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            SplitContainerMain = new BaseSplitContainer();
            TreeViewMain = new BaseTreeView();

            ((System.ComponentModel.ISupportInitialize)SplitContainerMain).BeginInit();
            SplitContainerMain.Panel1.SuspendLayout();
            SplitContainerMain.SuspendLayout();
            SuspendLayout();

            // SplitContainerMain
            SplitContainerMain.Dock = DockStyle.Fill;
            SplitContainerMain.Location = new System.Drawing.Point(0, 0);
            SplitContainerMain.Margin = new Padding(0);
            SplitContainerMain.Name = "SplitContainerMain";
            SplitContainerMain.Panel1.BackColor = System.Drawing.Color.White;
            SplitContainerMain.Panel1.Controls.Add(TreeViewMain);
            SplitContainerMain.Panel1.Padding = new Padding(0, 0, 5, 0);
            SplitContainerMain.Panel2.BackColor = System.Drawing.Color.White;
            SplitContainerMain.Panel2.Padding = new Padding(5, 0, 0, 0);
            SplitContainerMain.Size = new System.Drawing.Size(713, 404);
            SplitContainerMain.SplitterDistance = 237;
            SplitContainerMain.TabIndex = 0;

            // TreeViewMain
            TreeViewMain.BorderStyle = BorderStyle.None;
            TreeViewMain.Dock = DockStyle.Fill;
            TreeViewMain.DrawMode = TreeViewDrawMode.OwnerDrawAll;
            TreeViewMain.ForceFocusColors = false;
            TreeViewMain.HasCheckBoxes = false;
            TreeViewMain.HasImages = true;
            TreeViewMain.ItemHeight = 20;
            TreeViewMain.Location = new System.Drawing.Point(0, 0);
            TreeViewMain.Margin = new Padding(4);
            TreeViewMain.Name = "TreeViewMain";
            TreeViewMain.ShowLines = false;
            TreeViewMain.ShowPlusMinus = false;
            TreeViewMain.Size = new System.Drawing.Size(232, 404);
            TreeViewMain.TabIndex = 0;
            TreeViewMain.TopNodePath = null;

            // GeneralControl
            AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(SplitContainerMain);
            Name = "GeneralControl";
            Size = new System.Drawing.Size(713, 404);

            SplitContainerMain.Panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)SplitContainerMain).EndInit();
            SplitContainerMain.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion
    }
}
