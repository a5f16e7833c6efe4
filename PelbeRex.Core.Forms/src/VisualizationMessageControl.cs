/*
 * Shows a message beside an image in a disabled panel; Initialize replaces the designer's default
 * text and image after construction.
 */
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    internal partial class VisualizationMessageControl : UserControl
    {
        public VisualizationMessageControl()
        {
            InitializeComponent();
        }

        public void Initialize(string message, System.Drawing.Image image)
        {
            TextBoxMessage.Text = message;
            PictureBoxImage.Image = image; 
            TextBoxMessage.BorderStyle = BorderStyle.None;
        }
    }
}
