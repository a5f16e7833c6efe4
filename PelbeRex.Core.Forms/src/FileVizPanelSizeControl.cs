using System;
using System.Drawing;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// The panel size box (a percentage) of a map or image window. HasChanges is set when the
    /// user types or picks a size, and cleared by the window once it has applied it.
    /// </summary>
    internal class FileVizPanelSizeControl : UserControl
    {
        internal Label LabelPanelSize;
        internal ComboBox ComboBoxPercentage;

        public FileVizPanelSizeControl()
        {
            this.LabelPanelSize = new Label();
            this.LabelPanelSize.Text = "Panel size:";
            this.LabelPanelSize.AutoSize = true;
            this.LabelPanelSize.Location = new Point(0, 4);

            this.ComboBoxPercentage = new ComboBox();
            this.ComboBoxPercentage.Location = new Point(65, 1);
            this.ComboBoxPercentage.Size = new Size(100, 21);
            this.ComboBoxPercentage.TextUpdate += (sender, e) => { this.HasChanges = true; };
            this.ComboBoxPercentage.SelectionChangeCommitted += (sender, e) => { this.HasChanges = true; };

            this.Size = new Size(170, 23);
            this.Controls.Add(this.LabelPanelSize);
            this.Controls.Add(this.ComboBoxPercentage);
        }

        /// <summary>
        /// Gets or sets whether the user changed the size since it was last applied.
        /// </summary>
        public bool HasChanges { get; set; }
    }
}
