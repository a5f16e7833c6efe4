/*
 * An auto-sized, centered, fill-docked label whose text comes from a FileVizDescriptor; Clone
 * rebuilds it from the same descriptor and GetKey returns its current text.
 */
using System.Drawing;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    internal class FileVizIndicatorLabel : FileVizLabel
    {
        #region Private members

        private readonly FileVizDescriptor m_Descriptor;

        #endregion

        #region Constructors

        public FileVizIndicatorLabel(FileVizDescriptor descriptor)
    	{
            m_Descriptor = descriptor;

            this.AutoSize = true;
            this.TextAlign = ContentAlignment.MiddleCenter;
            this.Dock = DockStyle.Fill;

            this.Text = m_Descriptor.DisplayName;

            if (m_Descriptor.ExtendedIdentifier != null)
            {
                this.Text += " " + m_Descriptor.ExtendedIdentifier;
            }

            // A non-null TitleOverride replaces the whole text, extended identifier included:
            // DisplayName "Area" with ExtendedIdentifier "2" gives "Area 2", but TitleOverride
            // "Total" gives "Total".
            if (m_Descriptor.TitleOverride != null)
            {
                this.Text = m_Descriptor.TitleOverride;
            }
	    }

        #endregion

        #region Public methods

        public override Control Clone()
        {
            return new FileVizIndicatorLabel(m_Descriptor);
        }

        public override string GetKey()
        {
            return this.Text;
        }

        #endregion
    }
}
