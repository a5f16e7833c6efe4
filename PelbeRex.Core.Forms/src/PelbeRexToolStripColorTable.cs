/*
 * Color table for tool strips: a selected button gets the menu border color as its border and a
 * single flat highlight fill instead of a gradient.
 */
using System.Drawing;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    internal class PelbeRexToolStripColorTable : ProfessionalColorTable
    {
        public override Color ButtonSelectedBorder
        {
            get { return this.MenuBorder; }
        }

        public override Color ButtonSelectedGradientBegin
        {
            get { return CoreFormsConstants.COLOR_TOOL_STRIP_BACKGROUND_HIGHLIGHT; }
        }

        public override Color ButtonSelectedGradientEnd
        {
            get { return CoreFormsConstants.COLOR_TOOL_STRIP_BACKGROUND_HIGHLIGHT; }
        }
    }
}
