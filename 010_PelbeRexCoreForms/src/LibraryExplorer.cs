using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using PelbeRex.Apex.Forms;
using PelbeRex.Core.Forms.Properties;

namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// The library explorer: a tree of the library, its projects, their scenarios and each
    /// scenario's results. It offers the commands that act on the selected nodes (new project or
    /// scenario, rename, delete, run, run log, add to or remove from results).
    /// </summary>
    [ToolboxItem(false)]
    internal class LibraryExplorer : PelbeRexView
    {
        private readonly LibraryExplorerTreeView m_TreeView;
        private Library m_Library;
        private string m_SelectedNodePath;
        private int m_RefreshCount;

        public LibraryExplorer()
        {
            m_TreeView = new LibraryExplorerTreeView();
            m_TreeView.Dock = DockStyle.Fill;
            m_TreeView.BorderStyle = BorderStyle.None;
            m_TreeView.HideSelection = false;
            m_TreeView.ShowNodeToolTips = true;
            m_TreeView.ShowLines = false;
            m_TreeView.ItemHeight = 20;
            m_TreeView.LabelEdit = false;
            m_TreeView.AfterSelect += this.TreeView_AfterSelect;
            m_TreeView.NodeMouseClick += this.TreeView_NodeMouseClick;
            m_TreeView.NodeMouseDoubleClick += this.TreeView_NodeMouseDoubleClick;

            this.Controls.Add(m_TreeView);
        }

        #region Properties

        /// <summary>
        /// Gets the explorer's tree.
        /// </summary>
        public LibraryExplorerTreeView LibraryExplorerTreeView
        {
            get { return m_TreeView; }
        }

        /// <summary>
        /// Gets the selected node.
        /// </summary>
        public LibraryTreeNode SelectedNode
        {
            get { return (LibraryTreeNode)m_TreeView.SelectedNode; }
        }

        /// <summary>
        /// Gets the selected nodes.
        /// </summary>
        public List<LibraryTreeNode> SelectedNodes
        {
            get
            {
                List<LibraryTreeNode> nodes = new List<LibraryTreeNode>();

                if (m_TreeView.SelectedNode != null)
                {
                    nodes.Add((LibraryTreeNode)m_TreeView.SelectedNode);
                }

                return nodes;
            }
        }

        /// <summary>
        /// Gets or sets the path of the selected node; it is selected again after a refresh.
        /// </summary>
        public string SelectedNodePath
        {
            get
            {
                return (m_TreeView.SelectedNode != null) ? m_TreeView.SelectedNode.FullPath : (m_SelectedNodePath ?? string.Empty);
            }
            set
            {
                m_SelectedNodePath = value;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Shows the library in the explorer.
        /// </summary>
        public void SetLibrary(Library library)
        {
            m_Library = library;
            this.InitType(this.Session, library, library.ActiveProject, null);
            this.RefreshTreeNodes();

            if (m_TreeView.Nodes.Count > 0)
            {
                m_TreeView.Nodes[0].Expand();
            }
        }

        /// <summary>
        /// Starts a refresh: the tree does not redraw until EndRefreshTree.
        /// </summary>
        public void BeginRefreshTree()
        {
            if (m_RefreshCount++ == 0)
            {
                m_SelectedNodePath = this.SelectedNodePath;
                m_TreeView.BeginUpdate();
            }
        }

        /// <summary>
        /// Ends a refresh; the tree is rebuilt when asked to.
        /// </summary>
        public void EndRefreshTree(bool refresh)
        {
            if (--m_RefreshCount > 0)
            {
                return;
            }

            m_RefreshCount = 0;

            if (refresh)
            {
                this.RefreshTreeNodes();
            }

            m_TreeView.EndUpdate();
        }

        /// <summary>
        /// Rebuilds the tree from the library, keeping the expanded nodes, the selected node and
        /// the node shown at the top.
        /// </summary>
        public void RefreshTreeNodes()
        {
            string selectedPath = (m_RefreshCount > 0 || m_SelectedNodePath != null) ? m_SelectedNodePath : this.SelectedNodePath;
            string topPath = m_TreeView.TopNodePath;
            List<string> expanded = new List<string>(m_TreeView.ExpandedNodes.Keys);

            m_TreeView.Nodes.Clear();

            if (m_Library == null)
            {
                return;
            }

            LibraryTreeNode libraryNode = CreateNode(m_Library.Name, LibraryTreeNodeType.Library, m_Library, Resources.Library16x16);
            m_TreeView.Nodes.Add(libraryNode);

            foreach (Project project in m_Library.Projects)
            {
                LibraryTreeNode projectNode = CreateNode(project.Name, LibraryTreeNodeType.Project, project, Resources.Project16x16);
                libraryNode.Nodes.Add(projectNode);

                foreach (Scenario scenario in project.Scenarios)
                {
                    if (scenario.IsResult)
                    {
                        continue;
                    }

                    projectNode.Nodes.Add(this.CreateScenarioNode(scenario));
                }
            }

            foreach (string path in expanded)
            {
                TreeNode n = FindNode(m_TreeView.Nodes, path);

                if (n != null)
                {
                    n.Expand();
                }
            }

            m_TreeView.TopNodePath = topPath;
            m_TreeView.SelectedNode = (selectedPath == null) ? null : FindNode(m_TreeView.Nodes, selectedPath);
            m_SelectedNodePath = null;
        }

        /// <summary>
        /// Gets the library of the selected node.
        /// </summary>
        public Library GetSelectedLibrary()
        {
            if (this.SelectedNode == null)
            {
                return m_Library;
            }

            return (Library)GetNodeOrParentNode(this.SelectedNode, LibraryTreeNodeType.Library).NodeObject;
        }

        /// <summary>
        /// Gets the node of the library.
        /// </summary>
        public LibraryTreeNode GetLibraryNode(Library library)
        {
            foreach (LibraryTreeNode n in m_TreeView.Nodes)
            {
                if (object.ReferenceEquals(n.NodeObject, library))
                {
                    return n;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the node, or its nearest parent, of the given type.
        /// </summary>
        public static LibraryTreeNode GetNodeOrParentNode(LibraryTreeNode node, LibraryTreeNodeType nodeType)
        {
            while (node != null && (node.NodeType & nodeType) == 0)
            {
                node = node.Parent as LibraryTreeNode;
            }

            return node;
        }

        /// <summary>
        /// Selects the scenario (or result scenario) with the id; false when there is none.
        /// </summary>
        public bool SelectScenario(int id)
        {
            LibraryTreeNode node = FindScenarioNode(m_TreeView.Nodes, id);

            if (node == null)
            {
                return false;
            }

            BaseTreeView.ExpandChildAndParents(node.Parent);
            m_TreeView.SelectedNode = node;
            m_TreeView.Focus();

            return true;
        }

        /// <summary>
        /// Opens the data sheets of the selected node's project.
        /// </summary>
        public void EditProject()
        {
            Project project = this.GetSelectedProject() ?? m_Library.ActiveProject;

            if (project != null)
            {
                this.Session.Application.ShowProjectExplorer(project, null);
            }
        }

        /// <summary>
        /// Opens the data sheets of the library.
        /// </summary>
        public void EditLibrary()
        {
            Library library = this.GetSelectedLibrary();

            this.ShowDataFeedExplorer("PelbeRex.Core.Forms.LibraryDataFeedExplorer", "library:" + library.Connection.ConnectionString,
                "Library : " + library.Name, library, null, null);
        }

        /// <summary>
        /// Opens the data sheets of the scenario.
        /// </summary>
        public void EditScenario(Scenario scenario)
        {
            this.ShowDataFeedExplorer("PelbeRex.Core.Forms.ScenarioDataFeedExplorer", new ScenarioExplorerTag(scenario),
                "Scenario : " + scenario.DisplayName, scenario.Library, scenario.Project, scenario);
        }

        public void SuspendToolTips()
        {
            m_TreeView.ShowNodeToolTips = false;
        }

        public void ResumeToolTips()
        {
            m_TreeView.ShowNodeToolTips = true;
        }

        /// <summary>
        /// Escape ends a label edit that is in progress.
        /// </summary>
        public void EscapeKeyPressed()
        {
            if (m_TreeView.SelectedNode != null && m_TreeView.SelectedNode.IsEditing)
            {
                m_TreeView.SelectedNode.EndEdit(true);
            }
        }

        #endregion

        #region Commands

        protected internal override void InitializeView()
        {
            base.InitializeView();

            this.Commands.Add(new Command("ssim_new_project", Resources.CORE_FORMS_NEW_PROJECT, this.NewProjectClick, this.LibraryNodeUpdate));
            this.Commands.Add(new Command("ssim_new_scenario", Resources.CORE_FORMS_NEW_SCENARIO, Resources.ScenarioAdd16x16, this.NewScenarioClick, this.ProjectNodeUpdate));
            this.Commands.Add(new Command("ssim_edit_scenario", "Open", Resources.OpenItem16x16, this.EditScenarioClick, this.ScenarioNodeUpdate));
            this.Commands.Add(Command.CreateSeparatorCommand());
            this.Commands.Add(new Command("ssim_rename", "Rename...", this.RenameClick, this.RenameUpdate));
            this.Commands.Add(new Command("ssim_delete", Resources.CORE_FORMS_DELETE, Resources.Delete16x16, this.DeleteClick, this.DeleteUpdate));
            this.Commands.Add(Command.CreateSeparatorCommand());
            this.Commands.Add(new Command("ssim_run", "Run", Resources.Run16x16, this.RunClick, this.RunUpdate));
            this.Commands.Add(new Command("ssim_cancel_run", "Cancel All Runs", Resources.Stop16x16, this.CancelRunClick, this.CancelRunUpdate));
            this.Commands.Add(new Command("ssim_run_log", "Run Log", Resources.RunLog16x16, this.RunLogClick, this.ResultNodeUpdate));
            this.Commands.Add(Command.CreateSeparatorCommand());
            this.Commands.Add(new Command("ssim_add_to_results", "Add to Results", Resources.ScenarioAdd16x16, this.AddToResultsClick, this.AddToResultsUpdate));
            this.Commands.Add(new Command("ssim_remove_from_results", "Remove from Results", Resources.ScenarioRemove16x16, this.RemoveFromResultsClick, this.RemoveFromResultsUpdate));
        }

        private void LibraryNodeUpdate(Command c)
        {
            c.IsEnabled = (m_Library != null && !m_Library.IsReadOnly && !this.Session.IsPipelineActive);
        }

        private void ProjectNodeUpdate(Command c)
        {
            c.IsEnabled = (this.GetSelectedProject() != null && !m_Library.IsReadOnly && !this.Session.IsPipelineActive);
        }

        private void NewProjectClick(Command c)
        {
            string name = m_Library.Projects.GetNextProjectName(Resources.CORE_FORMS_NEW_PROJECT, false, false, null);

            using (ItemNameForm form = new ItemNameForm())
            {
                form.Initialize(Resources.CORE_FORMS_NEW_PROJECT, name, 256, n => m_Library.Projects.GetProject(n, false) != null);

                if (form.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                name = form.ItemName;
            }

            using (new HourGlass())
            {
                Project project = m_Library.CreateProject(name, null, null, false);
                m_SelectedNodePath = m_Library.Name + m_TreeView.PathSeparator + project.Name;
                this.RefreshTreeNodes();
            }
        }

        private void NewScenarioClick(Command c)
        {
            Project project = this.GetSelectedProject();
            string name = project.Scenarios.GetNextScenarioName(Resources.CORE_FORMS_NEW_SCENARIO, false, null);

            using (ItemNameForm form = new ItemNameForm())
            {
                form.Initialize(Resources.CORE_FORMS_NEW_SCENARIO, name, 256, n => project.Scenarios.GetScenario(n) != null);

                if (form.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                name = form.ItemName;
            }

            using (new HourGlass())
            {
                Scenario scenario = m_Library.CreateScenario(name, null, null, project);
                this.RefreshTreeNodes();
                this.SelectScenario(scenario.Id);
            }
        }

        private void ScenarioNodeUpdate(Command c)
        {
            LibraryTreeNode node = this.SelectedNode;
            c.IsEnabled = (node != null && (node.NodeType == LibraryTreeNodeType.Scenario || node.NodeType == LibraryTreeNodeType.Result));
        }

        private void EditScenarioClick(Command c)
        {
            this.EditScenario((Scenario)this.SelectedNode.NodeObject);
        }

        private void RenameUpdate(Command c)
        {
            LibraryTreeNode node = this.SelectedNode;

            c.IsEnabled = (node != null && node.NodeObject is LibraryObject && !m_Library.IsReadOnly && !this.Session.IsPipelineActive);
        }

        private void RenameClick(Command c)
        {
            LibraryObject item = (LibraryObject)this.SelectedNode.NodeObject;

            using (ItemNameForm form = new ItemNameForm())
            {
                form.Initialize("Rename", item.Name, 256, null);

                if (form.ShowDialog(this) != DialogResult.OK || !form.HasChanges)
                {
                    return;
                }

                item.SetName(form.ItemName);
            }

            this.RefreshTreeNodes();
        }

        private void DeleteUpdate(Command c)
        {
            LibraryTreeNode node = this.SelectedNode;

            c.IsEnabled = (node != null &&
                (node.NodeType & (LibraryTreeNodeType.Project | LibraryTreeNodeType.Scenario | LibraryTreeNodeType.Result)) != 0 &&
                !m_Library.IsReadOnly && !this.Session.IsPipelineActive);
        }

        private void DeleteClick(Command c)
        {
            LibraryTreeNode node = this.SelectedNode;

            if (CoreFormsShared.ApplicationMessageBox("Are you sure you want to delete '{0}'?", MessageBoxButtons.YesNo, node.Text) != DialogResult.Yes)
            {
                return;
            }

            using (new HourGlass())
            {
                if (node.NodeType == LibraryTreeNodeType.Project)
                {
                    ((Project)node.NodeObject).Delete();
                }
                else
                {
                    Scenario s = (Scenario)node.NodeObject;
                    s.Project.Results.Remove(s);
                    s.Delete();
                }

                m_SelectedNodePath = (node.Parent != null) ? node.Parent.FullPath : null;
                this.RefreshTreeNodes();
            }
        }

        private void RunUpdate(Command c)
        {
            c.IsEnabled = (this.GetSelectedScenarios().Count > 0 && !m_Library.IsReadOnly && !this.Session.IsPipelineActive);
        }

        /// <summary>
        /// Runs the selected scenarios on a worker thread. When the run ends, the result scenarios
        /// are added to their projects' results and the library is saved.
        /// </summary>
        private void RunClick(Command c)
        {
            // The runs read the library file, so unsaved changes are saved first.
            if (m_Library.HasChanges())
            {
                if (CoreFormsShared.ApplicationMessageBox(Resources.CORE_FORMS_CONFIRM_SAVE_FOR_RUN, MessageBoxButtons.YesNo) != DialogResult.Yes)
                {
                    return;
                }

                using (new HourGlass())
                {
                    m_Library.Save();
                }
            }

            List<Scenario> scenarios = this.GetSelectedScenarios();
            PipelineRunner runner = new PipelineRunner(m_Library, scenarios);

            try
            {
                foreach (Scenario s in scenarios)
                {
                    runner.Pipelines.Add(new Pipeline(s, runner));
                }

                runner.Validate();
            }
            catch (Exception ex)
            {
                CoreFormsShared.ExceptionMessageBox(ex);
                return;
            }

            this.Session.PipelineRunner = runner;
            this.Session.OnModelRunStarted();

            Form mainForm = this.Session.MainForm;
            Thread t = new Thread(() =>
            {
                Exception error = null;

                try
                {
                    runner.Run();
                }
                catch (Exception ex)
                {
                    error = ex;
                }

                mainForm.BeginInvoke(new CoreFormsShared.DelegateNoArgs(() => this.RunCompleted(runner, error)));
            });

            t.IsBackground = true;
            t.Start();
        }

        private void RunCompleted(PipelineRunner runner, Exception error)
        {
            try
            {
                runner.FinalizeRun();
            }
            catch (Exception ex)
            {
                error = error ?? ex;
            }

            this.Session.OnModelRunCompleted();
            this.RefreshTreeNodes();

            if (error != null)
            {
                CoreFormsShared.ExceptionMessageBox(error);
            }
        }

        private void CancelRunUpdate(Command c)
        {
            c.IsEnabled = this.Session.IsPipelineActive;
        }

        private void CancelRunClick(Command c)
        {
            if (CoreFormsShared.ApplicationMessageBox(Resources.CORE_FORMS_CONFIRM_CANCEL_ALL_SCENARIOS, MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                this.Session.PipelineRunner.Cancel();
            }
        }

        private void ResultNodeUpdate(Command c)
        {
            c.IsEnabled = (this.SelectedNode != null && this.SelectedNode.NodeType == LibraryTreeNodeType.Result);
        }

        private void RunLogClick(Command c)
        {
            using (RunLogViewerForm log = new RunLogViewerForm())
            {
                log.SetLogText(((Scenario)this.SelectedNode.NodeObject).RunLog);
                log.ShowDialog(this);
            }
        }

        private void AddToResultsUpdate(Command c)
        {
            Scenario s = this.GetSelectedResult();
            c.IsEnabled = (s != null && !s.IsActive);
        }

        private void AddToResultsClick(Command c)
        {
            Scenario s = this.GetSelectedResult();

            s.IsActive = true;

            if (!s.Project.Results.Contains(s))
            {
                s.Project.Results.Add(s);
            }

            this.RefreshTreeNodes();
        }

        private void RemoveFromResultsUpdate(Command c)
        {
            Scenario s = this.GetSelectedResult();
            c.IsEnabled = (s != null && s.IsActive);
        }

        private void RemoveFromResultsClick(Command c)
        {
            Scenario s = this.GetSelectedResult();

            s.IsActive = false;
            s.Project.Results.Remove(s);
            this.RefreshTreeNodes();
        }

        #endregion

        #region Private methods

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);

            // The tree fills the view, so it shows the view's command menu.
            m_TreeView.ContextMenuStrip = this.ContextMenuStrip;
        }

        private LibraryTreeNode CreateScenarioNode(Scenario scenario)
        {
            LibraryTreeNode node = CreateNode(scenario.DisplayName, LibraryTreeNodeType.Scenario, scenario, Resources.Scenario16x16);

            if (scenario.Results.Count > 0)
            {
                LibraryTreeNode resultsNode = CreateNode("Results", LibraryTreeNodeType.ResultFolder, null, Resources.ClosedFolder16x16);
                resultsNode.NodeImageOpt = Resources.OpenFolder16x16;
                node.Nodes.Add(resultsNode);

                foreach (Scenario result in scenario.Results)
                {
                    LibraryTreeNode r = CreateNode(result.DisplayName, LibraryTreeNodeType.Result, result, Resources.ScenarioResult16x16);
                    r.IsBold = result.IsActive;
                    resultsNode.Nodes.Add(r);
                }
            }

            return node;
        }

        private static LibraryTreeNode CreateNode(string text, LibraryTreeNodeType nodeType, object nodeObject, Image image)
        {
            LibraryTreeNode node = new LibraryTreeNode(text, nodeType, nodeObject);
            node.Name = text;
            node.NodeImage = image;
            node.ToolTipText = text;

            return node;
        }

        private Project GetSelectedProject()
        {
            LibraryTreeNode node = (this.SelectedNode == null) ? null : GetNodeOrParentNode(this.SelectedNode, LibraryTreeNodeType.Project);
            return (node == null) ? null : (Project)node.NodeObject;
        }

        private Scenario GetSelectedResult()
        {
            LibraryTreeNode node = this.SelectedNode;
            return (node != null && node.NodeType == LibraryTreeNodeType.Result) ? (Scenario)node.NodeObject : null;
        }

        private List<Scenario> GetSelectedScenarios()
        {
            List<Scenario> scenarios = new List<Scenario>();

            foreach (LibraryTreeNode node in this.SelectedNodes)
            {
                if (node.NodeType == LibraryTreeNodeType.Scenario)
                {
                    scenarios.Add((Scenario)node.NodeObject);
                }
            }

            return scenarios;
        }

        private void TreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Selecting any node of a project makes that project the library's active project.
            Project project = this.GetSelectedProject();

            if (project != null && m_Library.ActiveProject != project)
            {
                m_Library.ActiveProject = project;
            }
        }

        private void TreeView_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // A right click selects the node first, so the context menu acts on it.
            if (e.Button == MouseButtons.Right)
            {
                m_TreeView.SelectedNode = e.Node;
            }
        }

        /// <summary>
        /// Shows the data feed explorer view of the class named (the application provides it),
        /// or activates it when it is already shown. Views take two thirds of the workspace.
        /// </summary>
        private void ShowDataFeedExplorer(string className, object tag, string title, Library library, Project project, Scenario scenario)
        {
            IWinFormApplication app = this.Session.Application;

            if (app.GetView(tag) != null)
            {
                app.ActivateView(tag);
                return;
            }

            Type viewType = null;

            foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                viewType = a.GetType(className);

                if (viewType != null)
                {
                    break;
                }
            }

            if (viewType == null)
            {
                CoreShared.ThrowArgumentException("The view class was not found: {0}", className);
            }

            using (new HourGlass())
            {
                PelbeRexView view = (PelbeRexView)Activator.CreateInstance(viewType, true);

                view.InitType(this.Session, library, project, scenario);
                viewType.GetMethod("Initialize", new Type[] { typeof(string) }).Invoke(view, new object[] { null });

                Rectangle bounds = app.GetWorkspaceBounds();
                app.HostView(view, title, bounds.Width * 2 / 3, bounds.Height * 2 / 3, tag);
            }
        }

        private void TreeView_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            LibraryTreeNode node = e.Node as LibraryTreeNode;

            if (node == null)
            {
                return;
            }

            if (node.NodeType == LibraryTreeNodeType.Scenario || node.NodeType == LibraryTreeNodeType.Result)
            {
                this.EditScenario((Scenario)node.NodeObject);
            }
            else if (node.NodeType == LibraryTreeNodeType.Project)
            {
                this.EditProject();
            }
        }

        private static TreeNode FindNode(TreeNodeCollection nodes, string path)
        {
            foreach (TreeNode n in nodes)
            {
                if (n.FullPath == path)
                {
                    return n;
                }

                if (path.StartsWith(n.FullPath, StringComparison.Ordinal))
                {
                    TreeNode found = FindNode(n.Nodes, path);

                    if (found != null)
                    {
                        return found;
                    }
                }
            }

            return null;
        }

        private static LibraryTreeNode FindScenarioNode(TreeNodeCollection nodes, int id)
        {
            foreach (LibraryTreeNode n in nodes)
            {
                Scenario s = n.NodeObject as Scenario;

                if (s != null && s.Id == id)
                {
                    return n;
                }

                LibraryTreeNode found = FindScenarioNode(n.Nodes, id);

                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        #endregion
    }
}
