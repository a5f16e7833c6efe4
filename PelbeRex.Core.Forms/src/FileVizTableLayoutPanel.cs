using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// The grid of panels and labels of a map or image window.
    /// </summary>
    internal class FileVizTableLayoutPanel : TableLayoutPanel
    {
        public FileVizTableLayoutPanel()
        {
            this.DoubleBuffered = true;
        }

        /// <summary>
        /// Gets the control in the cell; null when the cell is empty.
        /// </summary>
        public Control GetControlAt(int column, int row)
        {
            return this.GetControlFromPosition(column, row);
        }
    }
}
