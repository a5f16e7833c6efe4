/*
 * A white panel that docks to fill whatever space its parent leaves.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ViewLayout
{
    internal class FillPanel : Panel
    {   
        public FillPanel()
        {
            BackColor = Color.White;
            Dock = DockStyle.Fill;
        }
    }
}
