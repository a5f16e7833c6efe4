using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using PelbeRex.Apex.Forms;
using PelbeRex.Core.Forms.Properties;

namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// The library explorer: a tree of the library, its folders and projects, the projects' folders
    /// and scenarios, and each scenario's dependencies and results. It offers the commands that act
    /// on the selected nodes (new folder, project or scenario, copy, paste, rename, delete, read only,
    /// run, run log, add to or remove from results). Ctrl+click and Shift+click select several nodes.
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

            // The session explorer adds the explorer to its controls (or a split panel) as it is.
            this.Dock = DockStyle.Fill;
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

                foreach (TreeNode n in m_TreeView.SelectedNodes)
                {
                    nodes.Add((LibraryTreeNode)n);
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
            // Nested calls are counted. Only the outermost one saves the selected path and stops
            // drawing; RefreshTreeNodes clears the tree, which would lose the selection.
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
            // Only the call that matches the outermost BeginRefreshTree rebuilds and redraws the
            // tree; inner calls just count down.
            if (--m_RefreshCount > 0)
            {
                return;
            }

            // An End with no matching Begin would take the count below zero. It is set back to
            // zero so the next Begin is again the outermost.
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
            // A path saved by BeginRefreshTree or by a command wins over the live selection. This
            // lets a command choose the node to select after the rebuild, for example a new item.
            string selectedPath = (m_RefreshCount > 0 || m_SelectedNodePath != null) ? m_SelectedNodePath : this.SelectedNodePath;
            List<string> selectedPaths = m_TreeView.GetSelectedPaths();
            string topPath = m_TreeView.TopNodePath;
            List<string> expanded = new List<string>(m_TreeView.ExpandedNodes.Keys);

            m_TreeView.ClearSelection();
            m_TreeView.Nodes.Clear();

            if (m_Library == null)
            {
                return;
            }

            LibraryTreeNode libraryNode = CreateNode(m_Library.Name, LibraryTreeNodeType.Library, m_Library, Resources.Library16x16);
            m_TreeView.Nodes.Add(libraryNode);

            // Folders and projects that sit in a folder or a project are shown under it; the
            // others are shown under the library.
            HashSet<LibraryObject> children = new HashSet<LibraryObject>();

            foreach (Folder f in m_Library.Folders)
            {
                children.UnionWith(f.Folders);
                children.UnionWith(f.Projects);
            }

            foreach (Project p in m_Library.Projects)
            {
                children.UnionWith(p.Folders);
            }

            // The library's lists hold nested folders and projects too, because the new and paste
            // commands add every item to them. Nested items are skipped here and drawn by their
            // parent's node instead.
            foreach (Folder folder in m_Library.Folders)
            {
                if (!folder.IsDeleted && !children.Contains(folder))
                {
                    libraryNode.Nodes.Add(this.CreateFolderNode(folder));
                }
            }

            foreach (Project project in m_Library.Projects)
            {
                if (!project.IsDeleted && !children.Contains(project))
                {
                    libraryNode.Nodes.Add(this.CreateProjectNode(project));
                }
            }

            // Expanded and selected nodes are found again by their text path. A renamed node, or
            // one that gained or lost the read-only suffix, is not found and comes back collapsed
            // or unselected.
            foreach (string path in expanded)
            {
                TreeNode n = FindNode(m_TreeView.Nodes, path);

                if (n != null)
                {
                    n.Expand();
                }
            }

            // This is set after expansion, so a node that was at the top and sits in an expanded
            // parent can be shown again.
            m_TreeView.TopNodePath = topPath;
            m_TreeView.SelectedNode = (selectedPath == null) ? null : FindNode(m_TreeView.Nodes, selectedPath);

            // The other nodes of a multiple selection are selected again when they are still there.
            if (selectedPaths.Count > 1 && selectedPaths.Contains(selectedPath))
            {
                foreach (string path in selectedPaths)
                {
                    TreeNode n = FindNode(m_TreeView.Nodes, path);

                    if (n != null)
                    {
                        m_TreeView.AddToSelection(n);
                    }
                }
            }

            // A saved path is used once; later refreshes follow the live selection.
            m_SelectedNodePath = null;
        }

        /// <summary>
        /// Gets the library of the selected node.
        /// </summary>
        public Library GetSelectedLibrary()
        {
            // With nothing selected, the explorer's own library is returned.
            if (this.SelectedNode == null)
            {
                return m_Library;
            }

            // Every root node is a library node, so the walk up always finds one.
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
            // The type is a flag mask, so several types can be passed together. Null comes back
            // when no ancestor matches.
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

            // The parents are expanded so the selected node is visible.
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
            // When the selection is in no project, the active project is used.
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

            // The connection string in the tag makes one library view per library file.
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

            Command newCommand = new Command("ssim_new", "New");
            newCommand.AddCommand("ssim_new_folder", CoreFormsConstants.CMDTXT_NEW_FOLDER, this.NewFolderClick, this.NewFolderUpdate);
            newCommand.AddCommand("ssim_new_project", CoreFormsConstants.CMDTXT_NEW_PROJECT, this.NewProjectClick, this.LibraryNodeUpdate);
            newCommand.AddCommand("ssim_new_scenario", CoreFormsConstants.CMDTXT_NEW_SCENARIO, Resources.ScenarioAdd16x16, this.NewScenarioClick, this.ProjectNodeUpdate);
            this.Commands.Add(newCommand);
            this.Commands.Add(new Command("ssim_edit_scenario", "Open", Resources.OpenItem16x16, this.EditScenarioClick, this.ScenarioNodeUpdate));
            this.Commands.Add(Command.CreateSeparatorCommand());
            this.Commands.Add(new Command("ssim_copy", CoreFormsConstants.CMDTXT_COPY, this.CopyClick, this.CopyUpdate));
            this.Commands.Add(new Command("ssim_paste", CoreFormsConstants.CMDTXT_PASTE, this.PasteClick, this.PasteUpdate));
            this.Commands.Add(Command.CreateSeparatorCommand());
            this.Commands.Add(new Command("ssim_rename", "Rename...", this.RenameClick, this.RenameUpdate));
            this.Commands.Add(new Command("ssim_delete", Resources.CORE_FORMS_DELETE, Resources.Delete16x16, this.DeleteClick, this.DeleteUpdate));
            this.Commands.Add(new Command("ssim_setreadonly", CoreFormsConstants.CMDTXT_SETREADONLY, this.ReadOnlyClick, this.ReadOnlyUpdate));
            this.Commands.Add(Command.CreateSeparatorCommand());
            this.Commands.Add(new Command("ssim_run", "Run", Resources.Run16x16, this.RunClick, this.RunUpdate));
            this.Commands.Add(new Command("ssim_cancel_run", "Cancel All Runs", Resources.Stop16x16, this.CancelRunClick, this.CancelRunUpdate));
            this.Commands.Add(new Command("ssim_run_log", "Run Log", Resources.RunLog16x16, this.RunLogClick, this.ResultNodeUpdate));
            this.Commands.Add(Command.CreateSeparatorCommand());
            this.Commands.Add(new Command("ssim_add_to_results", "Add to Results", Resources.ScenarioAdd16x16, this.AddToResultsClick, this.AddToResultsUpdate));
            this.Commands.Add(new Command("ssim_remove_from_results", "Remove from Results", Resources.ScenarioRemove16x16, this.RemoveFromResultsClick, this.RemoveFromResultsUpdate));
        }

        private bool CanChangeLibrary()
        {
            // Changes are blocked while the library is read-only or a run is in progress.
            return (m_Library != null && !m_Library.IsReadOnly && !this.Session.IsPipelineActive);
        }

        /// <summary>
        /// A new project goes into the library, or into the selected folder when that folder is
        /// not inside a project.
        /// </summary>
        private void LibraryNodeUpdate(Command c)
        {
            LibraryTreeNode node = this.SelectedNode;

            c.IsEnabled = this.CanChangeLibrary() && (node == null || node.NodeType == LibraryTreeNodeType.Library ||
                (node.NodeType == LibraryTreeNodeType.Folder && GetProjectOfNode(node) == null));
        }

        private void ProjectNodeUpdate(Command c)
        {
            c.IsEnabled = (this.GetSelectedProject() != null && this.CanChangeLibrary());
        }

        /// <summary>
        /// A new folder goes into the library, a folder or a project.
        /// </summary>
        private void NewFolderUpdate(Command c)
        {
            LibraryTreeNode node = this.SelectedNode;

            c.IsEnabled = this.CanChangeLibrary() && node != null &&
                (node.NodeType & (LibraryTreeNodeType.Library | LibraryTreeNodeType.Folder | LibraryTreeNodeType.Project)) != 0;
        }

        private void NewFolderClick(Command c)
        {
            LibraryTreeNode node = this.SelectedNode;
            FolderCollection target = GetFolderCollection(node);
            string name = target.GetNextFolderName(Resources.CORE_FORMS_NEW_FOLDER, false, false, null);

            if (!AskItemName(Resources.CORE_FORMS_NEW_FOLDER, ref name, n => target.GetFolder(n, false) != null))
            {
                return;
            }

            using (new HourGlass())
            {
                // The folder is registered with the library and then put in its parent.
                Folder folder = m_Library.CreateFolder(name);
                m_Library.Folders.Add(folder);

                // A folder made at the root is only in the library's list, which makes it
                // top-level in RefreshTreeNodes. Elsewhere IsChild and the parent's list place it
                // under the parent.
                if (node.NodeType != LibraryTreeNodeType.Library)
                {
                    folder.IsChild = true;
                    target.Add(folder);
                }

                // The path of the new node is saved so the rebuilt tree selects it.
                m_SelectedNodePath = node.FullPath + m_TreeView.PathSeparator + folder.Name;
                this.RefreshTreeNodes();
            }
        }

        private void NewProjectClick(Command c)
        {
            LibraryTreeNode node = this.SelectedNode;
            string name = m_Library.Projects.GetNextProjectName(Resources.CORE_FORMS_NEW_PROJECT, false, false, null);

            if (!AskItemName(Resources.CORE_FORMS_NEW_PROJECT, ref name, n => m_Library.Projects.GetProject(n, false) != null))
            {
                return;
            }

            using (new HourGlass())
            {
                Project project = m_Library.CreateProject(name, null, null, false);
                m_Library.Projects.Add(project);
                m_Library.SetSimpleMode(false);

                string parentPath = m_Library.Name;

                // With no folder selected, the parent is the root, whose text is the library name
                // with no suffix, so this path matches it.
                if (node != null && node.NodeType == LibraryTreeNodeType.Folder)
                {
                    project.IsChild = true;
                    ((Folder)node.NodeObject).Projects.Add(project);
                    parentPath = node.FullPath;
                }

                m_SelectedNodePath = parentPath + m_TreeView.PathSeparator + project.Name;
                this.RefreshTreeNodes();
            }
        }

        /// <summary>
        /// A new scenario goes into the selected project or project folder, or beside the
        /// selected scenario.
        /// </summary>
        private void NewScenarioClick(Command c)
        {
            Project project = this.GetSelectedProject();
            ScenarioCollection target = this.GetScenarioCollection(this.SelectedNode);
            string name = target.GetNextScenarioName(Resources.CORE_FORMS_NEW_SCENARIO, false, null);

            if (!AskItemName(Resources.CORE_FORMS_NEW_SCENARIO, ref name, n => target.GetScenario(n) != null))
            {
                return;
            }

            using (new HourGlass())
            {
                Scenario scenario = m_Library.CreateScenario(name, null, null, project);
                m_Library.Scenarios.Add(scenario);
                target.Add(scenario);

                // The new scenario is selected by id rather than by path, because its node shows
                // the display name.
                this.RefreshTreeNodes();
                this.SelectScenario(scenario.Id);
            }
        }

        private bool AskItemName(string title, ref string name, Func<string, bool> nameExists)
        {
            using (ItemNameForm form = new ItemNameForm())
            {
                // Names may be at most 256 characters.
                form.Initialize(title, name, 256, nameExists);

                // Cancel leaves the name as suggested and returns false.
                if (form.ShowDialog(this) != DialogResult.OK)
                {
                    return false;
                }

                name = form.ItemName;
                return true;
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
                // Rename passes no check for taken names, so only an empty name is refused here.
                form.Initialize("Rename", item.Name, 256, null);

                // An unchanged name changes nothing and rebuilds nothing.
                if (form.ShowDialog(this) != DialogResult.OK || !form.HasChanges)
                {
                    return;
                }

                item.SetName(form.ItemName);
            }

            // The saved selection path still holds the old name, so the renamed node is not
            // selected again.
            this.RefreshTreeNodes();
        }

        private void DeleteUpdate(Command c)
        {
            List<LibraryTreeNode> nodes = this.SelectedNodes;

            // One node of another type, such as the library or a dependencies or results folder,
            // disables the command.
            c.IsEnabled = (nodes.Count > 0 && this.CanChangeLibrary());

            foreach (LibraryTreeNode node in nodes)
            {
                if ((node.NodeType & (LibraryTreeNodeType.Folder | LibraryTreeNodeType.Project | LibraryTreeNodeType.Scenario |
                    LibraryTreeNodeType.Result | LibraryTreeNodeType.Dependency)) == 0)
                {
                    c.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Deletes the selected folders (with what they hold), projects, scenarios and results; a
        /// selected dependency is removed from its scenario's dependencies.
        /// </summary>
        private void DeleteClick(Command c)
        {
            List<LibraryTreeNode> nodes = this.SelectedNodes;
            // {0} is the first node's text and {1} the count; the message uses only one of them.
            string message = (nodes.Count == 1) ? "Are you sure you want to delete '{0}'?" : "Are you sure you want to delete the {1} selected items?";

            if (CoreFormsShared.ApplicationMessageBox(message, MessageBoxButtons.YesNo, nodes[0].Text, nodes.Count) != DialogResult.Yes)
            {
                return;
            }

            using (new HourGlass())
            {
                foreach (LibraryTreeNode node in nodes)
                {
                    if (node.NodeType == LibraryTreeNodeType.Folder)
                    {
                        ((Folder)node.NodeObject).Delete();
                    }
                    else if (node.NodeType == LibraryTreeNodeType.Project)
                    {
                        ((Project)node.NodeObject).Delete();
                    }
                    else if (node.NodeType == LibraryTreeNodeType.Dependency)
                    {
                        // A dependency node sits under the dependencies folder, whose parent is
                        // the scenario that owns it. Only the link is removed; the scenario itself
                        // stays.
                        Scenario owner = (Scenario)((LibraryTreeNode)node.Parent.Parent).NodeObject;
                        owner.Dependencies.Remove((Scenario)node.NodeObject);
                    }
                    else
                    {
                        // The node is a scenario or a result here. The scenario leaves its
                        // project's results before it is deleted.
                        Scenario s = (Scenario)node.NodeObject;
                        s.Project.Results.Remove(s);
                        s.Delete();
                    }
                }

                // The first node's parent is selected afterwards. If that parent was deleted too,
                // nothing is selected.
                m_SelectedNodePath = (nodes[0].Parent != null) ? nodes[0].Parent.FullPath : null;
                this.RefreshTreeNodes();
            }
        }

        private void ReadOnlyUpdate(Command c)
        {
            LibraryTreeNode node = this.SelectedNode;

            c.IsEnabled = (node != null && this.CanChangeLibrary() &&
                (node.NodeType & (LibraryTreeNodeType.Folder | LibraryTreeNodeType.Project | LibraryTreeNodeType.Scenario)) != 0);
            // The command is checked when the first selected node is read-only. The cast runs only
            // when the command is enabled, which means a folder, project or scenario node.
            c.IsChecked = (c.IsEnabled && ((LibraryObject)node.NodeObject).IsReadOnly);
        }

        /// <summary>
        /// Turns the read-only property of the selected folders, projects and scenarios on or off
        /// (as the first of them is not); a folder or project passes it to what it holds.
        /// </summary>
        private void ReadOnlyClick(Command c)
        {
            // Every selected node gets the opposite of the first node's state, so a mixed
            // selection ends up uniform.
            bool value = !((LibraryObject)this.SelectedNode.NodeObject).IsReadOnly;

            foreach (LibraryTreeNode node in this.SelectedNodes)
            {
                // Folders and projects are matched by object type, but scenarios by node type.
                // Result and dependency nodes also hold scenarios and are skipped.
                if (node.NodeObject is Folder)
                {
                    ((Folder)node.NodeObject).SetIsReadOnly(value, true);
                }
                else if (node.NodeObject is Project)
                {
                    ((Project)node.NodeObject).SetIsReadOnly(value, true);
                }
                else if (node.NodeType == LibraryTreeNodeType.Scenario)
                {
                    ((Scenario)node.NodeObject).IsReadOnly = value;
                }
            }

            // The node text carries the read-only suffix, so the path is rebuilt with the new
            // state to select the node again. Read-only applies only to nodes below the root, so
            // Parent is never null here.
            LibraryObject item = (LibraryObject)this.SelectedNode.NodeObject;
            m_SelectedNodePath = this.SelectedNode.Parent.FullPath + m_TreeView.PathSeparator +
                GetNodeText(item, (item is Scenario) ? ((Scenario)item).DisplayName : item.Name);
            this.RefreshTreeNodes();
        }

        #endregion

        #region Copy and paste

        /// <summary>
        /// Folders, projects or scenarios can be copied, several of one kind at a time.
        /// </summary>
        private void CopyUpdate(Command c)
        {
            List<LibraryTreeNode> nodes = this.SelectedNodes;

            c.IsEnabled = (nodes.Count > 0 && !this.Session.IsPipelineActive);

            foreach (LibraryTreeNode node in nodes)
            {
                // Every node must have the first node's type, and only folders, projects and
                // scenarios count. A read-only library still allows copying; only a run blocks it.
                if (node.NodeType != nodes[0].NodeType ||
                    (node.NodeType & (LibraryTreeNodeType.Folder | LibraryTreeNodeType.Project | LibraryTreeNodeType.Scenario)) == 0)
                {
                    c.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Puts the library file and the ids of the selected items on the clipboard.
        /// </summary>
        private void CopyClick(Command c)
        {
            LibraryExplorerDropData data = new LibraryExplorerDropData();
            // The connection string serves as the library's file name; PasteClick compares it as a
            // full path.
            data.LibraryFileName = m_Library.Connection.ConnectionString;
            data.NodeType = this.SelectedNodes[0].NodeType;

            foreach (LibraryTreeNode node in this.SelectedNodes)
            {
                data.Ids.Add(((LibraryObject)node.NodeObject).Id);
            }

            try
            {
                DataObject o = new DataObject();
                o.SetData(CoreFormsConstants.CLIPBOARD_FORMAT_LIBRARY_EXPLORER, data);
                // The second argument keeps the data on the clipboard after the application exits.
                Clipboard.SetDataObject(o, true);
            }
            catch (Exception ex)
            {
                CoreFormsShared.ExceptionMessageBox(Resources.CORE_FORMS_CLIPBOARD_ERROR, ex);
            }
        }

        private void PasteUpdate(Command c)
        {
            LibraryTreeNode node = this.SelectedNode;

            c.IsEnabled = (node != null && this.CanChangeLibrary() &&
                (node.NodeType & (LibraryTreeNodeType.Library | LibraryTreeNodeType.Folder | LibraryTreeNodeType.Project | LibraryTreeNodeType.Scenario)) != 0 &&
                GetClipboardData() != null);
        }

        /// <summary>
        /// Pastes copies of the items on the clipboard under the selected node: scenarios into a
        /// project or a project's folder (beside a selected scenario); projects into the library or
        /// a folder outside projects; folders where folders of their kind can be. Items from
        /// another library are read from its file, and copied scenarios then keep no dependencies.
        /// </summary>
        private void PasteClick(Command c)
        {
            LibraryExplorerDropData data = GetClipboardData();
            LibraryTreeNode node = this.SelectedNode;
            // Both paths are made full and compared without case, so two spellings of the same
            // file count as one library.
            bool sameLibrary = string.Equals(Path.GetFullPath(data.LibraryFileName), Path.GetFullPath(m_Library.Connection.ConnectionString), StringComparison.OrdinalIgnoreCase);
            Library source = null;

            try
            {
                using (new HourGlass())
                {
                    // Another library is opened from its file and disposed in the finally block;
                    // the explorer's own library is never disposed.
                    source = sameLibrary ? m_Library : Library.Open(new DataStoreConnection("SQLite", data.LibraryFileName), this.Session);
                    string pastedName = null;

                    foreach (int id in data.Ids)
                    {
                        if (data.NodeType == LibraryTreeNodeType.Scenario)
                        {
                            pastedName = this.PasteScenario(source.Scenarios[id], node, !sameLibrary);
                        }
                        else if (data.NodeType == LibraryTreeNodeType.Project)
                        {
                            pastedName = this.PasteProject(source.Projects[id], node);
                        }
                        else
                        {
                            pastedName = this.PasteFolder(source.Folders[id], node, sameLibrary);
                        }

                        // A refused item ends the paste. Items pasted before it stay in the
                        // library, and the tree is not rebuilt here.
                        if (pastedName == null)
                        {
                            return;
                        }
                    }

                    // A scenario target gets the copies beside it, in its parent, so the path is
                    // built from that parent. The last item pasted is the one selected.
                    m_SelectedNodePath = (node.NodeType == LibraryTreeNodeType.Scenario ? node.Parent.FullPath : node.FullPath) +
                        m_TreeView.PathSeparator + pastedName;

                    // The target is marked as expanded so the rebuilt tree shows the pasted items.
                    m_TreeView.ExpandedNodes[node.FullPath] = true;
                    this.RefreshTreeNodes();
                }
            }
            catch (Exception ex)
            {
                CoreFormsShared.ExceptionMessageBox(Resources.CORE_FORMS_PASTE_CLIPBOARD_DATA_EXCEPTION, ex);
                // The tree is rebuilt after a failure so that it shows any items pasted before the
                // error.
                this.RefreshTreeNodes();
            }
            finally
            {
                if (source != null && !sameLibrary)
                {
                    source.Dispose();
                }
            }
        }

        private string PasteScenario(Scenario scenario, LibraryTreeNode node, bool flatten)
        {
            Project project = GetProjectOfNode(node);

            if (project == null)
            {
                CoreFormsShared.ErrorMessageBox(Resources.CORE_FORMS_TARGET_NODE_INVALID_FOR_SCENARIO_COPY);
                return null;
            }

            ScenarioCollection target = this.GetScenarioCollection(node);
            string name = target.GetNextScenarioName(scenario.Name, true, scenario.Id);
            Scenario copy = m_Library.CopyScenario(scenario, name, project, flatten);

            m_Library.Scenarios.Add(copy);

            // The copy is added to the target only when it is missing, so it is never listed
            // twice.
            if (!target.Contains(copy))
            {
                target.Add(copy);
            }

            // The display name is returned because scenario nodes show it, and the caller builds
            // the selection path from it.
            return copy.DisplayName;
        }

        private string PasteProject(Project project, LibraryTreeNode node)
        {
            if (node.NodeType != LibraryTreeNodeType.Library && (node.NodeType != LibraryTreeNodeType.Folder || GetProjectOfNode(node) != null))
            {
                CoreFormsShared.ErrorMessageBox("A project can be pasted into the library or into a folder that is not inside a project.");
                return null;
            }

            string name = m_Library.Projects.GetNextProjectName(project.Name, false, project.Library == m_Library, project.Id);
            CopyOption options = CopyOption.CopyFolders | CopyOption.CopyProjects | CopyOption.CopyScenarios | CopyOption.CopyChildren;
            NewItemTracker tracker = new NewItemTracker();
            Project copy = m_Library.CopyProjectInternal(project, name, options, tracker);

            this.FinishCopy(options, tracker);
            m_Library.Projects.Add(copy);
            m_Library.SetSimpleMode(false);

            if (node.NodeType == LibraryTreeNodeType.Folder)
            {
                copy.IsChild = true;
                ((Folder)node.NodeObject).Projects.Add(copy);
            }

            return copy.Name;
        }

        private string PasteFolder(Folder folder, LibraryTreeNode node, bool sameLibrary)
        {
            Project sourceProject = CoreShared.GetParentProjectForFolder(folder);
            Project targetProject = GetProjectOfNode(node);

            // A project's folder stays in that project; other folders stay outside projects.
            bool valid = (sourceProject == null) ?
                (node.NodeType == LibraryTreeNodeType.Library || (node.NodeType == LibraryTreeNodeType.Folder && targetProject == null)) :
                (sameLibrary && targetProject == sourceProject && (node.NodeType & (LibraryTreeNodeType.Project | LibraryTreeNodeType.Folder)) != 0);

            if (!valid)
            {
                CoreFormsShared.ErrorMessageBox("A folder can be pasted only where folders of its kind can be: into its own project, or outside projects.");
                return null;
            }

            // A folder cannot be pasted into itself or into any node below it. The walk goes up
            // from the target to the root.
            for (TreeNode n = node; n != null; n = n.Parent)
            {
                if (((LibraryTreeNode)n).NodeObject == folder)
                {
                    CoreFormsShared.ErrorMessageBox(Resources.CORE_FORMS_NODE_CONTAINS_SELECTION);
                    return null;
                }
            }

            FolderCollection target = GetFolderCollection(node);
            string name = target.GetNextFolderName(folder.Name, false, sameLibrary, folder.Id);
            CopyOption options = CopyOption.CopyFolders | CopyOption.CopyProjects | CopyOption.CopyScenarios | CopyOption.CopyChildren;
            NewItemTracker tracker = new NewItemTracker();
            Folder copy = m_Library.CopyFolderInternal(folder, name, options, tracker);

            this.FinishCopy(options, tracker);
            m_Library.Folders.Add(copy);

            if (node.NodeType != LibraryTreeNodeType.Library)
            {
                copy.IsChild = true;
                target.Add(copy);
            }

            return copy.Name;
        }

        /// <summary>
        /// Links the copies' dependencies to the copied scenarios and copies the projects' charts,
        /// maps and images, as the console's copy does.
        /// </summary>
        private void FinishCopy(CopyOption options, NewItemTracker tracker)
        {
            // The copies' dependencies are linked before the charts, maps and images are written
            // in one transaction.
            Library.ResolveDependenciesAfterCopy(options, tracker);

            using (PelbeRex.Core.Session.CreateTransactionScope())
            {
                using (DataStore store = m_Library.CreateDataStore())
                {
                    m_Library.OnProjectCopied(tracker, store);
                }
            }
        }

        private static LibraryExplorerDropData GetClipboardData()
        {
            try
            {
                // The clipboard can be unavailable, which raises ExternalException. That case
                // counts as no data, so PasteUpdate does not throw.
                IDataObject o = Clipboard.GetDataObject();

                if (o != null && o.GetDataPresent(CoreFormsConstants.CLIPBOARD_FORMAT_LIBRARY_EXPLORER))
                {
                    // Data of another type gives null, the same as no data.
                    return o.GetData(CoreFormsConstants.CLIPBOARD_FORMAT_LIBRARY_EXPLORER) as LibraryExplorerDropData;
                }
            }
            catch (ExternalException)
            {
            }

            return null;
        }

        #endregion

        #region Run commands

        private void RunUpdate(Command c)
        {
            // Running also needs a library that is not read-only.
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
            // The pipelines are built and validated before the session hears of the run. Any error
            // up to here shows a message and starts nothing.
            PipelineRunner runner = new PipelineRunner(m_Library, scenarios);

            try
            {
                // Each pipeline gets the scenario's stages, as the console's run builds them.
                using (DataStore store = m_Library.CreateDataStore())
                {
                    foreach (Scenario s in scenarios)
                    {
                        Pipeline pipeline = new Pipeline(s, store, runner);

                        foreach (int stageId in CoreShared.GetPipelineStageIds(s, store))
                        {
                            PipelineStage stage = new PipelineStage(pipeline);
                            stage.InitFromStage(stageId, store);
                            pipeline.Stages.Add(stage);
                        }

                        runner.Pipelines.Add(pipeline);
                    }
                }

                runner.Validate();
            }
            catch (Exception ex)
            {
                CoreFormsShared.ExceptionMessageBox(ex);
                return;
            }

            // The runner is stored on the session before the thread starts; Cancel All Runs calls
            // Cancel on it.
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
                    // The error is kept rather than thrown, so RunCompleted always runs, even when
                    // the run fails.
                    error = ex;
                }

                // BeginInvoke posts RunCompleted to the UI thread without waiting, so the tree and
                // the session are touched only there.
                mainForm.BeginInvoke(new CoreFormsShared.DelegateNoArgs(() => this.RunCompleted(runner, error)));
            });

            // A background thread does not keep the process alive when the application exits.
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
                // The run's own error wins over a finalize error; only one message is shown.
                error = error ?? ex;
            }

            // The session is told the run ended and the tree is rebuilt before any error message,
            // so new results are already listed.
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

            // IsActive and membership in the project's results change together. The Contains check
            // keeps the result from being listed twice.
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

        private LibraryTreeNode CreateFolderNode(Folder folder)
        {
            LibraryTreeNode node = CreateNode(GetNodeText(folder, folder.Name), LibraryTreeNodeType.Folder, folder, Resources.ClosedFolder16x16);
            node.NodeImageOpt = Resources.OpenFolder16x16;

            foreach (Folder f in folder.Folders)
            {
                if (!f.IsDeleted)
                {
                    node.Nodes.Add(this.CreateFolderNode(f));
                }
            }

            foreach (Project p in folder.Projects)
            {
                if (!p.IsDeleted)
                {
                    node.Nodes.Add(this.CreateProjectNode(p));
                }
            }

            this.AddScenarioNodes(node, folder.Scenarios);

            return node;
        }

        private LibraryTreeNode CreateProjectNode(Project project)
        {
            LibraryTreeNode node = CreateNode(GetNodeText(project, project.Name), LibraryTreeNodeType.Project, project, Resources.Project16x16);

            foreach (Folder f in project.Folders)
            {
                if (!f.IsDeleted)
                {
                    node.Nodes.Add(this.CreateFolderNode(f));
                }
            }

            this.AddScenarioNodes(node, project.Scenarios);

            return node;
        }

        private void AddScenarioNodes(LibraryTreeNode parent, ScenarioCollection scenarios)
        {
            foreach (Scenario scenario in scenarios)
            {
                // Result scenarios are shown only in their scenario's Results folder, not beside
                // other scenarios.
                if (!scenario.IsResult && !scenario.IsDeleted)
                {
                    parent.Nodes.Add(this.CreateScenarioNode(scenario));
                }
            }
        }

        private LibraryTreeNode CreateScenarioNode(Scenario scenario)
        {
            LibraryTreeNode node = CreateNode(GetNodeText(scenario, scenario.DisplayName), LibraryTreeNodeType.Scenario, scenario, Resources.Scenario16x16);

            if (scenario.Dependencies.Count > 0)
            {
                string folderName = scenario.MergeDependencies ?
                    CoreFormsConstants.LIBRARY_EXPLORER_DEPENDENCIES_MERGED_FOLDER_NAME :
                    CoreFormsConstants.LIBRARY_EXPLORER_DEPENDENCIES_FOLDER_NAME;

                LibraryTreeNode dependenciesNode = CreateNode(folderName, LibraryTreeNodeType.DependencyFolder, null, Resources.ClosedFolder16x16);
                dependenciesNode.NodeImageOpt = Resources.OpenFolder16x16;
                node.Nodes.Add(dependenciesNode);

                foreach (Scenario dependency in scenario.Dependencies)
                {
                    if (!dependency.IsDeleted)
                    {
                        // Deleted dependencies are hidden. The folder still shows, empty, when
                        // every dependency is deleted.
                        dependenciesNode.Nodes.Add(CreateNode(dependency.DisplayName, LibraryTreeNodeType.Dependency, dependency, Resources.Scenario16x16));
                    }
                }
            }

            if (scenario.Results.Count > 0)
            {
                LibraryTreeNode resultsNode = CreateNode("Results", LibraryTreeNodeType.ResultFolder, null, Resources.ClosedFolder16x16);
                resultsNode.NodeImageOpt = Resources.OpenFolder16x16;
                node.Nodes.Add(resultsNode);

                foreach (Scenario result in scenario.Results)
                {
                    if (result.IsDeleted)
                    {
                        continue;
                    }

                    LibraryTreeNode r = CreateNode(result.DisplayName, LibraryTreeNodeType.Result, result, Resources.ScenarioResult16x16);
                    // Bold marks a result that is active, that is, in its project's results.
                    r.IsBold = result.IsActive;
                    resultsNode.Nodes.Add(r);
                }
            }

            return node;
        }

        private static string GetNodeText(LibraryObject item, string text)
        {
            return item.IsReadOnly ? text + Resources.CORE_FORMS_READ_ONLY_SUFFIX : text;
        }

        private static LibraryTreeNode CreateNode(string text, LibraryTreeNodeType nodeType, object nodeObject, Image image)
        {
            LibraryTreeNode node = new LibraryTreeNode(text, nodeType, nodeObject);
            // The node's name and path use the shown text, including any read-only suffix.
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

        /// <summary>
        /// Gets the project the node is in (null for the library and folders outside projects).
        /// </summary>
        private static Project GetProjectOfNode(LibraryTreeNode node)
        {
            LibraryTreeNode p = GetNodeOrParentNode(node, LibraryTreeNodeType.Project);
            return (p == null) ? null : (Project)p.NodeObject;
        }

        /// <summary>
        /// Gets the folders of the library, folder or project of the node.
        /// </summary>
        private FolderCollection GetFolderCollection(LibraryTreeNode node)
        {
            // The library's folders are returned for any node that is not a folder or a project.
            if (node.NodeObject is Folder)
            {
                return ((Folder)node.NodeObject).Folders;
            }

            if (node.NodeObject is Project)
            {
                return ((Project)node.NodeObject).Folders;
            }

            return m_Library.Folders;
        }

        /// <summary>
        /// Gets the scenarios that a scenario made at the node joins: those of the selected project
        /// or folder, or of the selected scenario's parent.
        /// </summary>
        private ScenarioCollection GetScenarioCollection(LibraryTreeNode node)
        {
            // A scenario node stands for its parent, so a new or pasted scenario goes beside it.
            if (node.NodeType == LibraryTreeNodeType.Scenario)
            {
                node = (LibraryTreeNode)node.Parent;
            }

            if (node.NodeObject is Folder)
            {
                return ((Folder)node.NodeObject).Scenarios;
            }

            // Precondition: the node lies inside a project, or GetProjectOfNode returns null.
            // NewScenarioClick is enabled only when a project is selected, and PasteScenario
            // checks for one first.
            return GetProjectOfNode(node).Scenarios;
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

            // The active project is assigned only when it differs from the selected one.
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

            // A view already open with the same tag is brought forward instead of opening a second
            // one.
            if (app.GetView(tag) != null)
            {
                app.ActivateView(tag);
                return;
            }

            Type viewType = null;

            // The view type is looked up by full name in every loaded assembly; the first match is
            // used.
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
                // The second argument lets a non-public constructor be used.
                PelbeRexView view = (PelbeRexView)Activator.CreateInstance(viewType, true);

                view.InitType(this.Session, library, project, scenario);
                // The view type must have a public Initialize(string); it is called here with
                // null.
                viewType.GetMethod("Initialize", new Type[] { typeof(string) }).Invoke(view, new object[] { null });

                Rectangle bounds = app.GetWorkspaceBounds();
                // For example, a 1200 x 900 workspace gives an 800 x 600 view.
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
                // A result node opens its own result scenario.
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

                // The search descends only into nodes whose path starts the target path, not into
                // the whole tree.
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

                // Dependency nodes also hold scenarios, so only scenario and result nodes match.
                // The search is depth-first, and the first match wins.
                if (s != null && s.Id == id && (n.NodeType & (LibraryTreeNodeType.Scenario | LibraryTreeNodeType.Result)) != 0)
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
