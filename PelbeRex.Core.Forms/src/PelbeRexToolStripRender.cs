/*
 * Tool strip renderer with square corners that skips the strip border unless a connected area
 * exists, and fills selected menu items with a solid color.
 */
using System.Drawing;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    internal class PelbeRexToolStripRender : ToolStripProfessionalRenderer
    {
        public PelbeRexToolStripRender() : base(new PelbeRexToolStripColorTable())
        {
            // Both constructors turn off rounded edges, so corners are square whichever color
            // table is used.
            this.RoundedEdges = false;
        }
        public PelbeRexToolStripRender(ProfessionalColorTable colorTable) : base(colorTable)
        {
            this.RoundedEdges = false;
        }
        protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
        {
            // The border is drawn only when ConnectedArea has a nonzero width, so a strip with an
            // empty connected area gets no border.
            if (e.ConnectedArea.Width != 0)
            {
                base.OnRenderToolStripBorder(e);
            }
        }
        protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e)
        {
            // A selected item gets a solid fill over its full bounds; other states fall back to
            // the base renderer.
            if (e.Item.Selected)
            {
                System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, e.Item.Width, e.Item.Height);
                using (SolidBrush brush = new SolidBrush(CoreFormsConstants.COLOR_MENU_ITEM_SELECTED_BACKGROUND))
                {
                    e.Graphics.FillRectangle(brush, rect);
                }
            }
            else
            {
                base.OnRenderMenuItemBackground(e);
            }
        }
    }
}
