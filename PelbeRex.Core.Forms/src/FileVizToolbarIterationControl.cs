using System.Drawing;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// The iteration box of a map or image window.
    /// </summary>
    internal class FileVizToolbarIterationControl : UserControl
    {
        internal Label LabelIterations;
        internal NumericUpDown NumericUpDownIteration;

        public FileVizToolbarIterationControl()
        {
            this.LabelIterations = new Label();
            this.LabelIterations.Text = "Iteration:";
            this.LabelIterations.AutoSize = true;
            this.LabelIterations.Location = new Point(0, 4);

            this.NumericUpDownIteration = new NumericUpDown();
            this.NumericUpDownIteration.Location = new Point(55, 1);
            this.NumericUpDownIteration.Size = new Size(52, 20);
            this.NumericUpDownIteration.Maximum = int.MaxValue;

            this.Size = new Size(107, 23);
            this.Controls.Add(this.LabelIterations);
            this.Controls.Add(this.NumericUpDownIteration);
        }
    }
}
