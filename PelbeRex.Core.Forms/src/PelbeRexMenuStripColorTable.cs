/*
 * Professional color table that borders a selected button in the menu border color and fills it
 * with one flat highlight, since its gradient begin and end colors match.
 */
using System.Drawing;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    internal class PelbeRexMenuStripColorTable : ProfessionalColorTable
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
