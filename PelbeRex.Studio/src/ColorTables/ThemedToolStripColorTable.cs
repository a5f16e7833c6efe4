/*
 * Gives all three tool-strip gradient stops one theme color, so tool strips paint as a flat
 * ToolStripBackground fill.
 */
using System.Drawing;
using PelbeRex.Core.Forms;

namespace ColorTables
{
    class ThemedToolStripColorTable : PelbeRexToolStripColorTable
    {
        public override Color ToolStripGradientBegin { get { return ThemeColors2.ToolStripBackground; } }
        public override Color ToolStripGradientMiddle { get { return ThemeColors2.ToolStripBackground; } }
        public override Color ToolStripGradientEnd { get { return ThemeColors2.ToolStripBackground; } }
    }
}
