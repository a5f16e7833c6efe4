/*
 * Fills its parent and repaints its whole surface, splitter included, in the window background
 * color; turning off Selectable keeps the 4-pixel splitter from taking focus.
 */
using System.Windows.Forms;

using PelbeRex.Core.Forms;

namespace SplitContainers
{
    class FlatSplitContainer : SplitContainer
    {
        public FlatSplitContainer()
        {
            Dock = DockStyle.Fill;
            BackColor = ThemeColors2.WindowBackground;
            SplitterWidth = 4;
            SetStyle(ControlStyles.Selectable, false);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(ThemeColors2.WindowBackground);
        }
    }
}
