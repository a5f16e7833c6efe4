/*
 * A color table whose menu strip gradient begins and ends with the same ThemeColors2 menu
 * background, giving an unshaded strip.
 */
using System.Drawing;
using PelbeRex.Core.Forms;

namespace Studio.Ui.ThemeColors
{
    internal class ThemedMenuStripColorTable : PelbeRexMenuStripColorTable
    {
        public override Color MenuStripGradientBegin => ThemeColors2.MenuBackground;
        public override Color MenuStripGradientEnd => ThemeColors2.MenuBackground;
    }
}
