using System.Drawing;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// Tree that owner-draws legend nodes as a 16 by 16 color swatch followed by the label; all
    /// other nodes use the base drawing.
    /// </summary>
    internal class FileVizCriteriaTree : BaseTreeView
    {
        protected override void OnDrawNode(DrawTreeNodeEventArgs e)
        {
            // Zero-height bounds occur for nodes not currently shown, so those are left to the
            // base drawing.
            if (e.Node is FileVizCriteriaLegendNode == false || e.Bounds.Height == 0)
            {
                base.OnDrawNode(e);
                return;
            }

            FileVizCriteriaLegendNode node = (FileVizCriteriaLegendNode)e.Node;
            
            int textOffset = this.GetTextOffset((BaseTreeNode)e.Node);
            // Centres the 16-pixel swatch in the row, e.g. an ItemHeight of 18 gives a 1-pixel top
            // offset.
            int yOffset = (this.ItemHeight - 16) / 2;
            // Label starts after the swatch plus a 4-pixel gap.
            int legendStartX = textOffset + 16 + 4;
            
            // Fill the background rectangle with the parent's background color. Only the row node is drawn, not 
            // the toggle (+/-) and checkbox.

            using (SolidBrush brush = new SolidBrush(this.BackColor)) 
            {
                e.Graphics.FillRectangle(brush, e.Node.Bounds);
            }

            // Fill the color swatch
            using (SolidBrush brush = new SolidBrush(node.Color))
            {
                e.Graphics.FillRectangle(brush , new Rectangle(textOffset, e.Bounds.Top + yOffset, 
                    16, 16));
                e.Graphics.DrawRectangle(Pens.LightGray, textOffset, e.Bounds.Top + yOffset, 
                    16, 16);
            }

            // Setup the font for the node, use the standard node font if this is not specified.

            Font nodeFont = e.Node.NodeFont;
            if (nodeFont == null)
            {
                nodeFont = e.Node.TreeView.Font;
            }

            // Draw the label to the right of the color swatch

            using (SolidBrush brush = new SolidBrush(Color.Black))
            {
                Rectangle r = new Rectangle(legendStartX, node.Bounds.Top, 
                    this.ClientRectangle.Width - textOffset, node.Bounds.Height);

                using (StringFormat strFormat = new StringFormat())
                {
                    strFormat.LineAlignment = StringAlignment.Center;
                    strFormat.Trimming = StringTrimming.EllipsisCharacter;
                    strFormat.FormatFlags = StringFormatFlags.NoWrap;
                    e.Graphics.DrawString(node.Text, nodeFont, brush, r, strFormat);
                }
            }

            // Draw the focus rectangle
            if (e.Node == this.SelectedNode && this.ContainsFocus)
            {
                Rectangle rect = this.GetRowBounds(node);
                ControlPaint.DrawFocusRectangle(e.Graphics, rect);
            }
        }
    }
}
