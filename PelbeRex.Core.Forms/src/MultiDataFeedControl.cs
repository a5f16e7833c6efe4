using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections.Generic;
using PelbeRex.Apex.Forms;

namespace PelbeRex.Core.Forms
{
    // This class defines the user control that displays data feeds
    internal partial class MultiDataFeedControl : System.Windows.Forms.UserControl
    {
        #region Private Fields
        // Assorted private variables
        private DataFeedCollection _dataFeeds;
        private Layout _layout;
        private LayoutItemCollection _layoutItems;
        private IDataFeedExplorer _expInterface;
        private readonly DataSheetMonitorCollection _monitoredSheets = new DataSheetMonitorCollection();
        private DataFeed _activeDataFeed;
        private bool _isLoaded = false;

        // Component designer
        private IContainer _components = null;
        #endregion

        #region Constructors
        public MultiDataFeedControl()
        {
            this.InitializeComponent();
            this.TreeViewDataFeeds.HasImages = false;
            this.Visible = false;

            return;
        }
        #endregion

        #region Protected Fields
        internal BaseSplitContainer SplitContainerMain;
        internal BaseTreeView TreeViewDataFeeds;
        private bool _firstTimeVisible = true;
        #endregion

        #region Public Methods
        public void Initialize(DataFeedCollection dataFeeds, Layout layout, LayoutItemCollection items, IDataFeedExplorer expInterface)
        {
            _dataFeeds = dataFeeds;
            _layout = layout;
            _layoutItems = items;
            _expInterface = expInterface;

            // Must run after the fields above are set, because the handler reads _dataFeeds and
            // _expInterface. Calling Initialize twice would attach the handler twice and load each
            // selection twice.
            this.TreeViewDataFeeds.AfterSelect += new TreeViewEventHandler(this.TreeViewDataFeeds_AfterSelect);

            return;
        }

        public DataFeed ActiveDataFeed
        {
            get { return _activeDataFeed; }
        }

        #endregion

        #region MultiDataFeedControl Events
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Without this guard, a second Dispose would dispose the monitors and the views
                // again.
                if (!this.IsDisposed)
                {
                    // If it is disposing, then dispose all managed resources
                    foreach (DataSheetMonitor sheet in _monitoredSheets)
                    {
                        sheet.Dispose();
                    }

                    // Views are disposed through the tree because a view not shown in Panel2 has
                    // no control parent that would dispose it.
                    this.DisposeDataFeedViews();

                    if (_components != null)
                        _components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        public void LoadView()
        {
            if (!_isLoaded)
            {
                using (new HourGlass())
                {
                    this.PopulateTree();
                    this.HookupDataSheetMonitors();

                    this.Visible = true;
                    // The flag is set before ActivateFirstDataFeed runs below, because that method
                    // calls LoadView again and this check stops the recursion.
                    _isLoaded = true;

                    // Process all applicable windows messages here, before loading the view so that
                    // we can ensure the user interface is up to date.
                    if (!_expInterface.IsFullRefresh())
                    {
                        Application.DoEvents();
                    }

                    if (!_expInterface.IsFullRefresh())
                    {
                        this.ActivateFirstDataFeed();
                    }

                    if (this.ParentForm != null)
                    {
                        if (this.ParentForm.ContainsFocus)
                        {
                            this.ActiveControl = this.TreeViewDataFeeds;
                        }
                    }
                }
            }
        }

        public void ActivateFirstDataFeed()
        {
            // LoadView returns at once if the tree is already built, so this call only builds the
            // tree the first time.
            this.LoadView();

            List<BaseTreeNode> nodes = new List<BaseTreeNode>();
            this.TreeViewDataFeeds.FillNodesOfType(typeof(DataFeedTreeNode), nodes);

            if (nodes.Count > 0)
            {
                // Picks the first data feed node in the order FillNodesOfType returns them. If
                // every group is empty, nothing is selected.
                this.TreeViewDataFeeds.SelectedNode = nodes[0];
            }

            return;
        }

        public bool ActivateDataFeed(string dataFeedName)
        {
            this.LoadView();

            DataFeedTreeNode node = this.FindDataFeedInTree(dataFeedName);
            if (node == null)
            {
                return false;
            }

            // Clearing the selection first makes the next assignment raise AfterSelect even when
            // this node is already selected, so the view is reloaded and the explorer is notified
            // again.
            this.TreeViewDataFeeds.SelectedNode = null;
            this.TreeViewDataFeeds.SelectedNode = node;
            // Set after the selection so the value stays right if AfterSelect did not reach
            // PopulateGridFromSelectedTreeNode or it failed.
            _activeDataFeed = _dataFeeds[dataFeedName];

            return true;
        }

        public bool ActivateDataFeedByLayoutPath(string dataFeedName, string layoutPath)
        {
            this.LoadView();

            DataFeedTreeNode node = this.FindDataFeedByLayoutPath(dataFeedName, layoutPath);
            if (node == null)
            {
                return false;
            }

            // Clearing the selection first forces AfterSelect to fire again when the same node is
            // reselected.
            this.TreeViewDataFeeds.SelectedNode = null;
            this.TreeViewDataFeeds.SelectedNode = node;
            _activeDataFeed = _dataFeeds[dataFeedName];

            return true;
        }

        protected virtual void OnDataSheetChanged(DataSheetMonitorEventArgs e)
        {
            this.UpdateDataFeedNames();
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);

            // Set the width of the splitter on the first visible change - it doesn't look
            // right unless the splitter is really small
            if (_firstTimeVisible)
            {
                // The control is hidden at construction, so this runs on the first show triggered
                // by LoadView, not at construction.
                CoreFormsShared.SetSplitterDistance(SplitContainerMain, 20);
                SplitContainerMain.BackColor = CoreFormsConstants.COLOR_APPLICATION_BACKGROUND;
                SplitContainerMain.SplitterWidth = 4;
                _firstTimeVisible = false;
            }
        }
        #endregion

        #region Private Methods

        // Finds the DataFeedTreeNode in the tree by its data feed name
        private DataFeedTreeNode FindDataFeedInTree(string dataFeedName)
        {
            List<BaseTreeNode> nodes = new List<BaseTreeNode>();
            this.TreeViewDataFeeds.FillNodesOfType(typeof(DataFeedTreeNode), nodes);

            foreach (DataFeedTreeNode node in nodes)
            {
                if (node.DataFeedName == dataFeedName)
                {
                    return node;
                }
            }

            return null;
        }

        // Finds the DataFeedTreeNode in the tree by its data feed name and layout path
        private DataFeedTreeNode FindDataFeedByLayoutPath(string dataFeedName, string layoutPath)
        {
            List<BaseTreeNode> nodes = new List<BaseTreeNode>();
            this.TreeViewDataFeeds.FillNodesOfType(typeof(DataFeedTreeNode), nodes);

            foreach (DataFeedTreeNode node in nodes)
            {
                // One data feed can appear in several layout groups, so the name alone can match
                // several nodes. The layout path picks one.
                if (node.DataFeedName == dataFeedName)
                {
                    string currentLayoutPath = CoreFormsShared.GetPathToLayoutItem(
                        _layout, node.LayoutItem);

                    if (currentLayoutPath == layoutPath)
                    {
                        return node;
                    }
                }
            }

            return null;
        }

        // Hookups up the data sheet monitor events needed to catch data changes that might impact the data feeds.
        // Currently this is just the display name sheet since this is the sheet that determines the data feed names.
        private void HookupDataSheetMonitors()
        {
            foreach (DataFeed dataFeed in _dataFeeds)
            {
                if (dataFeed.MetaData.DisplayNameSource != null)
                {
                    // Each display name sheet gets one monitor, even when several data feeds share
                    // it, so a single change renames the nodes once.
                    if (!CoreShared.DataSheetIsMonitored(dataFeed.MetaData.DisplayNameSource, _monitoredSheets))
                    {
                        DataSheetMonitor monitor = null;

                        // A feed with a project is monitored at project level. Otherwise its
                        // library is used.
                        if (dataFeed.Project != null)
                        {
                            monitor = new DataSheetMonitor(dataFeed.Project, dataFeed.MetaData.DisplayNameSource,
                                new DataSheetMonitorCallback(OnDataSheetChanged));
                        }
                        else
                        {
                            monitor = new DataSheetMonitor(dataFeed.Library, dataFeed.MetaData.DisplayNameSource,
                                new DataSheetMonitorCallback(OnDataSheetChanged));
                        }

                        _monitoredSheets.Add(monitor);
                    }
                }
            }

            return;
        }

        // Populate the data feeds tree
        private void PopulateTree()
        {
            Scenario controllingScenario = _expInterface.GetControllingScenario();
            this.PopulateTreeNodes(this.TreeViewDataFeeds.Nodes, _layoutItems, controllingScenario);
            return;
        }

        // Populate the nodes collections in a Windows TreeView control using the data feed data
        private void PopulateTreeNodes(TreeNodeCollection nodes, LayoutItemCollection items, Scenario scenario)
        {
            WinFormSession winformsSession = _expInterface.GetSession();

            // Pull relevant pipeline filters meta data out of the data feed collection if scenario available.
            DataFeedMetaDataCollection filtersData = CoreShared.GetPipelineDataFeedMetaData(
                scenario != null ? _dataFeeds["core_Pipeline"].Scenario : null);

            foreach (LayoutItem item in items)
            {
                if (!item.IsGroup)
                {
                    // Resolved before the visibility check, so a layout item naming an unknown
                    // data feed throws even if it would be hidden.
                    DataFeed dataFeed = GetDataFeedFromCollection(item.Name);

                    if (CoreFormsShared.ShouldShowDataFeedLayoutItem(item, scenario, filtersData))
                    {
                        // Create the user control for this data feed and add to the parent collection
                        // Not going to load it here, this will be done when we added it to visible window
                        DataFeedView view = winformsSession.CreateDataFeedView(dataFeed, scenario);
                        string text = dataFeed.DisplayName;
                        // An explicit layout display name overrides the data feed's own name and
                        // is never refreshed by UpdateDataFeedNames.
                        if (item.DisplayNameExplicit)
                        {
                            text = item.DisplayName;
                        }
                        nodes.Add(new DataFeedTreeNode(text, dataFeed.Name, view, item));
                    }
                }
                else
                {
                    DataFeedGroupTreeNode groupNode = new DataFeedGroupTreeNode(item);
                    this.PopulateTreeNodes(groupNode.Nodes, item.Items, scenario);

                    // Groups with no visible children are left out, so empty folders never appear.
                    // This applies recursively to nested groups.
                    if (groupNode.Nodes.Count > 0)
                    {
                        nodes.Add(groupNode);
                    }
                }
            }

            return;
        }

        // Dispose each of the data feed views in the tree
        private void DisposeDataFeedViews()
        {
            List<BaseTreeNode> nodes = new List<BaseTreeNode>();
            this.TreeViewDataFeeds.FillNodesOfType(typeof(DataFeedTreeNode), nodes);
            foreach (DataFeedTreeNode node in nodes)
            {
                node.DataFeedView.Dispose();
            }

            return;
        }

        // Update the data feed names in the TreeView control - this is necessary when a data
        // feed does not have an explicit display name, in which case the metadata display
        // name is used and may change at any point when a change occurs in the monitored sheets
        private void UpdateDataFeedNames()
        {
            List<BaseTreeNode> nodes = new List<BaseTreeNode>();
            this.TreeViewDataFeeds.FillNodesOfType(typeof(DataFeedTreeNode), nodes);
            foreach (DataFeedTreeNode node in nodes)
            {
                // Nodes with explicit layout names keep them. Only nodes taking their name from
                // the data feed follow sheet changes.
                if (!node.LayoutItem.DisplayNameExplicit)
                {
                    node.Text = _dataFeeds[node.DataFeedName].DisplayName;
                }
            }

            return;
        }

        // Returns the data feed view associated with the current tree node or null
        // if a view is not associated
        private DataFeedView GetCurrentDataFeedViewInTreeView()
        {
            if (SplitContainerMain.Panel2.Controls.Count > 0)
            {
                // Panel2 only ever holds the one view added in PopulateGridFromSelectedTreeNode,
                // so index 0 is the current view.
                return (DataFeedView)SplitContainerMain.Panel2.Controls[0];
            }

            return null;
        }

        // Returns the data feed from the collection with a given name and throws
        // exception if the data feed is not found
        private DataFeed GetDataFeedFromCollection(string name)
        {
            if (!_dataFeeds.Contains(name))
            {
                CoreShared.ThrowArgumentException(
                    "The data feed referenced in the layout was not found: '{0}'", name);
            }

            return _dataFeeds[name];
        }

        // Populates the data feeds grid in the user control based on the selected node in the tree view
        private void PopulateGridFromSelectedTreeNode(DataFeedTreeNode node)
        {
            // Check to see if this is a different user control then we are currently showing in the window
            if (!object.ReferenceEquals(node.DataFeedView, this.GetCurrentDataFeedViewInTreeView()))
            {
                // If the associated data feed has not already been loaded, load it here
                if (!node.DataFeedLoaded)
                {
                    using (new HourGlass())
                    {
                        node.DataFeedView.LoadDataFeed(_dataFeeds[node.DataFeedName]);
                        node.DataFeedView.RefreshControls();
                        node.DataFeedView.EnableView(node.DataFeedView.ShouldEnableView());
                        node.DataFeedLoaded = true;
                    }
                }

                // Clear only detaches the previous view and does not dispose it. The node still
                // owns it, and DisposeDataFeedViews disposes it later.
                this.SplitContainerMain.Panel2.Controls.Clear();
                this.SplitContainerMain.Panel2.Controls.Add(node.DataFeedView);
            }

            // Set the data feed to the data feed now active
            _activeDataFeed = _dataFeeds[node.DataFeedName];

            // Notify the explorer that the data feed is now active
            _expInterface.DataFeedActivated(_activeDataFeed);

            return;
        }
        #endregion

        #region Private Event Handlers
        private void TreeViewDataFeeds_AfterSelect(object sender, TreeViewEventArgs e)
        {
            DataFeedTreeNode node = e.Node as DataFeedTreeNode;

            if (node != null)
            {
                try
                {
                    this.PopulateGridFromSelectedTreeNode(node);
                }
                catch (Exception ex)
                {
                    // Failures during selection are shown to the user, not thrown out of the
                    // tree's event.
                    CoreFormsShared.ExceptionMessageBox(ex);
                }
            }

            return;
        }
        #endregion
    }
}
