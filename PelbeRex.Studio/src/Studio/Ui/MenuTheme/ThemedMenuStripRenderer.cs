/*
 * Adds nothing beyond handing a ThemedMenuStripColorTable to the base renderer, so menus draw with
 * those colors.
 */
using System.Windows.Forms;
using PelbeRex.Core.Forms;
using Studio.Ui.ThemeColors;

namespace Studio.Ui.MenuTheme
{
    internal class ThemedMenuStripRenderer : PelbeRexMenuStripRenderer
    {
        public ThemedMenuStripRenderer() : base(new ThemedMenuStripColorTable()) { }
    }
}
