using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// A tree that draws its BaseTreeNode nodes itself: an expand glyph, an optional check box,
    /// an optional image and the text (bold, italic or grey when disabled).
    /// </summary>
    internal class BaseTreeView : TreeView
    {
        private const int GLYPH_WIDTH = 16;
        private const int CHECK_WIDTH = 16;
        private const int IMAGE_WIDTH = 20;

        private string m_SavedSelectedPath;

        public BaseTreeView()
        {
            this.DrawMode = TreeViewDrawMode.OwnerDrawAll;
            this.HasImages = true;
        }

        /// <summary>
        /// Gets or sets whether the selected node is drawn in the focus colours even when the tree has no focus.
        /// </summary>
        public bool ForceFocusColors { get; set; }

        /// <summary>
        /// Gets or sets whether nodes marked as check boxes show one.
        /// </summary>
        public bool HasCheckBoxes { get; set; }

        /// <summary>
        /// Gets or sets whether nodes show their images.
        /// </summary>
        public bool HasImages { get; set; }

        /// <summary>
        /// Gets or sets the path of the node shown at the top of the tree; it is brought back after the nodes change.
        /// </summary>
        public string TopNodePath
        {
            get
            {
                return (this.TopNode == null) ? string.Empty : this.TopNode.FullPath;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                TreeNode node = FindNodeByPath(this.Nodes, value);

                if (node != null)
                {
                    this.TopNode = node;
                }
            }
        }

        /// <summary>
        /// Adds every node of the type (or a type derived from it) to the list, depth first.
        /// </summary>
        public void FillNodesOfType(Type nodeType, List<BaseTreeNode> nodes)
        {
            FillNodesOfType(this.Nodes, nodeType, nodes);
        }

        /// <summary>
        /// Starts a batch of changes: the tree does not redraw until EndUpdateTree.
        /// </summary>
        public void BeginUpdateTree()
        {
            this.BeginUpdate();
        }

        /// <summary>
        /// Ends a batch of changes.
        /// </summary>
        public void EndUpdateTree()
        {
            this.EndUpdate();
        }

        /// <summary>
        /// Remembers the selected node's path, so that it can be selected again after the nodes are rebuilt.
        /// </summary>
        public void SaveSelectedNode()
        {
            m_SavedSelectedPath = (this.SelectedNode == null) ? null : this.SelectedNode.FullPath;
        }

        /// <summary>
        /// Selects the node remembered by SaveSelectedNode, when it is still there.
        /// </summary>
        public void RestoreSelectedNode()
        {
            if (m_SavedSelectedPath != null)
            {
                TreeNode node = FindNodeByPath(this.Nodes, m_SavedSelectedPath);

                if (node != null)
                {
                    this.SelectedNode = node;
                }
            }
        }

        /// <summary>
        /// Expands the node's parents and the node.
        /// </summary>
        public static void ExpandChildAndParents(TreeNode node)
        {
            TreeNode p = node.Parent;

            while (p != null)
            {
                p.Expand();
                p = p.Parent;
            }

            node.Expand();
        }

        /// <summary>
        /// Gets the x position at which the node's text starts.
        /// </summary>
        protected int GetTextOffset(BaseTreeNode node)
        {
            int x = node.Level * this.Indent + GLYPH_WIDTH;

            if (this.HasCheckBoxes && node.IsCheckBox)
            {
                x += CHECK_WIDTH;
            }

            if (this.HasImages && node.NodeImage != null)
            {
                x += IMAGE_WIDTH;
            }

            return x;
        }

        /// <summary>
        /// Gets the bounds of the node's whole row.
        /// </summary>
        protected Rectangle GetRowBounds(TreeNode node)
        {
            return new Rectangle(0, node.Bounds.Top, this.ClientRectangle.Width, node.Bounds.Height);
        }

        /// <summary>
        /// Gets whether the node is drawn as selected.
        /// </summary>
        protected virtual bool IsNodeSelected(TreeNode node)
        {
            return (node == this.SelectedNode);
        }

        protected override void OnDrawNode(DrawTreeNodeEventArgs e)
        {
            BaseTreeNode node = e.Node as BaseTreeNode;

            if (node == null || e.Bounds.Height == 0)
            {
                e.DrawDefault = true;
                base.OnDrawNode(e);
                return;
            }

            Rectangle row = this.GetRowBounds(node);
            bool selected = this.IsNodeSelected(node);
            bool focused = this.ContainsFocus || this.ForceFocusColors;
            Color back = this.BackColor;
            Color fore = node.IsDisabled ? SystemColors.GrayText : this.ForeColor;

            if (selected)
            {
                back = focused ? SystemColors.Highlight : SystemColors.Control;
                fore = focused ? SystemColors.HighlightText : fore;
            }

            using (SolidBrush b = new SolidBrush(this.BackColor))
            {
                e.Graphics.FillRectangle(b, row);
            }

            int x = node.Level * this.Indent;
            int midY = row.Top + row.Height / 2;

            if (node.Nodes.Count > 0 && this.ShowPlusMinus)
            {
                Rectangle glyph = new Rectangle(x + 4, midY - 4, 8, 8);
                e.Graphics.DrawRectangle(Pens.Gray, glyph);
                e.Graphics.DrawLine(Pens.Black, glyph.Left + 2, midY, glyph.Right - 2, midY);

                if (!node.IsExpanded)
                {
                    e.Graphics.DrawLine(Pens.Black, glyph.Left + 4, glyph.Top + 2, glyph.Left + 4, glyph.Bottom - 2);
                }
            }

            x += GLYPH_WIDTH;

            if (this.HasCheckBoxes && node.IsCheckBox)
            {
                ControlPaint.DrawCheckBox(e.Graphics, new Rectangle(x, midY - 6, 13, 13),
                    node.Checked ? ButtonState.Checked | ButtonState.Flat : ButtonState.Normal | ButtonState.Flat);
                x += CHECK_WIDTH;
            }

            if (this.HasImages && node.NodeImage != null)
            {
                Image img = (node.IsExpanded && node.NodeImageOpt != null) ? node.NodeImageOpt : node.NodeImage;
                e.Graphics.DrawImage(img, new Rectangle(x, midY - 8, 16, 16));
                x += IMAGE_WIDTH;
            }

            FontStyle style = FontStyle.Regular;

            if (node.IsBold)
            {
                style |= FontStyle.Bold;
            }

            if (node.IsItalic)
            {
                style |= FontStyle.Italic;
            }

            Font baseFont = node.NodeFont ?? this.Font;

            using (Font f = new Font(baseFont, style))
            {
                Size textSize = TextRenderer.MeasureText(node.Text, f);
                Rectangle textRect = new Rectangle(x, row.Top, textSize.Width + 2, row.Height);

                if (selected)
                {
                    using (SolidBrush b = new SolidBrush(back))
                    {
                        e.Graphics.FillRectangle(b, textRect);
                    }
                }

                TextRenderer.DrawText(e.Graphics, node.Text, f, textRect, fore,
                    TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.NoPrefix);
            }
        }

        protected override void OnNodeMouseClick(TreeNodeMouseClickEventArgs e)
        {
            BaseTreeNode node = e.Node as BaseTreeNode;

            if (node != null && e.Button == MouseButtons.Left)
            {
                int x = node.Level * this.Indent;

                if (e.X >= x && e.X < x + GLYPH_WIDTH && node.Nodes.Count > 0)
                {
                    node.Toggle();
                }
                else if (this.HasCheckBoxes && node.IsCheckBox && !node.IsDisabled && !node.IsLocked &&
                    e.X >= x + GLYPH_WIDTH && e.X < x + GLYPH_WIDTH + CHECK_WIDTH)
                {
                    node.Checked = !node.Checked;
                }
            }

            base.OnNodeMouseClick(e);
        }

        private static void FillNodesOfType(TreeNodeCollection nodes, Type nodeType, List<BaseTreeNode> list)
        {
            foreach (TreeNode n in nodes)
            {
                if (nodeType.IsInstanceOfType(n))
                {
                    list.Add((BaseTreeNode)n);
                }

                FillNodesOfType(n.Nodes, nodeType, list);
            }
        }

        private static TreeNode FindNodeByPath(TreeNodeCollection nodes, string path)
        {
            foreach (TreeNode n in nodes)
            {
                if (n.FullPath == path)
                {
                    return n;
                }

                TreeNode found = FindNodeByPath(n.Nodes, path);

                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }
    }
}
