/*
 * A menu item built from text, an image and a click handler, with no added behavior.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ToolStripItems
{
    internal class ImageMenuItem : ToolStripMenuItem
    {
        public ImageMenuItem(string text, Image image, EventHandler onClick)
            : base(text, image, onClick)
        {
        }
    }
}
