using System.Drawing;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// The base of the labels in a map or image layout (scenario, timestep and indicator titles).
    /// </summary>
    internal abstract class FileVizLabel : Label
    {
        /// <summary>
        /// Gets or sets whether the label titles a single row of the layout.
        /// </summary>
        public bool IsSingleRow { get; set; }

        /// <summary>
        /// Gets or sets whether the user hid the label; it then stays hidden whatever the display flags say.
        /// </summary>
        public bool ExplicitlyHidden { get; set; }

        /// <summary>
        /// Centers the text when set.
        /// </summary>
        public bool AlignCenter
        {
            get { return this.TextAlign == ContentAlignment.MiddleCenter; }
            set { if (value) { this.TextAlign = ContentAlignment.MiddleCenter; } }
        }

        /// <summary>
        /// Aligns the text left when set.
        /// </summary>
        public bool AlignLeft
        {
            get { return this.TextAlign == ContentAlignment.MiddleLeft; }
            set { if (value) { this.TextAlign = ContentAlignment.MiddleLeft; } }
        }

        /// <summary>
        /// Creates a copy of the label.
        /// </summary>
        public abstract Control Clone();

        /// <summary>
        /// Gets the key that identifies what the label titles.
        /// </summary>
        public abstract string GetKey();
    }
}
