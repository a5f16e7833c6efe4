/*
 * Renders tool strips with the flat themed color table, draws a one-pixel border inside each
 * strip's bounds, and uses a resource image as the check mark for ScenarioMenuItem entries while
 * other items keep the base check.
 */
using System.Drawing;
using System.Windows.Forms;

using ScenarioMenu;
using PelbeRex.Studio.Properties;
using PelbeRex.Core.Forms;

namespace ToolStripRendering
{
    class ThemedToolStripRenderer : PelbeRexToolStripRender
    {
        public ThemedToolStripRenderer() : base(new ColorTables.ThemedToolStripColorTable()) { }

        protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
        {
            using (Pen borderPen = new Pen(CoreFormsConstants.COLOR_CONTAINER_BORDER))
            {
                // Width and height shrink by one because DrawRectangle with a pen covers one pixel
                // past the given right and bottom edges.
                Rectangle rect = new Rectangle(e.AffectedBounds.Left, e.AffectedBounds.Top, e.AffectedBounds.Width - 1, e.AffectedBounds.Height - 1);
                e.Graphics.DrawRectangle(borderPen, rect);
            }
        }

        protected override void OnRenderItemCheck(ToolStripItemImageRenderEventArgs e)
        {
            // The exact type test matches ScenarioMenuItem itself only, not classes derived from
            // it.
            if (e.Item.GetType() == typeof(ScenarioMenuItem))
            {
                e.Graphics.DrawImageUnscaled(Resources.ixrwBJsrWv(), e.ImageRectangle);
            }
            else
            {
                base.OnRenderItemCheck(e);
            }
        }
    }
}
