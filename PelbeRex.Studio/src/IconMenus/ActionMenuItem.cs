/*
 * A menu item built from text, an image and a click handler, with no added behavior.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace IconMenus
{
    internal class ActionMenuItem : ToolStripMenuItem
    {
        public ActionMenuItem(string text, Image image, EventHandler onClick)
            : base(text, image, onClick)
        {
        }
    }
}
