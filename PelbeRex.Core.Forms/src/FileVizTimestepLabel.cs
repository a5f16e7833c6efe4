/*
 * A label for a nullable timestep that shows a prefix label plus the number, or the number alone,
 * formatted with the invariant culture, or a fixed text when there is no timestep. RefreshText
 * stores the prefix flag and label so Clone copies them, and GetKey depends only on the timestep.
 */
using System.Globalization;
using System.Windows.Forms;
using System.Drawing;

namespace PelbeRex.Core.Forms
{
    internal class FileVizTimestepLabel : FileVizLabel
    {
        #region Private members

        private readonly int? m_Timestep;
        private bool m_ShowTimestepPrefix;
        private string m_TimestepLabel;

        #endregion

        #region Constructors

        public FileVizTimestepLabel(int? timestep, bool showTimestepPrefix, string timestepLabel)
        {
            m_Timestep = timestep;

            this.AutoSize = true;
            this.TextAlign = ContentAlignment.MiddleCenter;
            this.Dock = DockStyle.Fill;

            this.RefreshText(showTimestepPrefix, timestepLabel);
        }

        #endregion

        #region Public methods

        public override Control Clone()
        {
            return new FileVizTimestepLabel(m_Timestep, m_ShowTimestepPrefix, m_TimestepLabel);
        }

        public override string GetKey()
        {
            // A missing timestep gives the key "NULL", distinct from the key of any number.
            if (m_Timestep.HasValue)
            {
                return m_Timestep.ToString();
            }
            else
            {
                return "NULL";
            }
        }

        public void RefreshText(bool showTimestepPrefix, string timestepLabel)
        {
            m_ShowTimestepPrefix = showTimestepPrefix;
            m_TimestepLabel = timestepLabel;

            if (!m_Timestep.HasValue)
            {
                this.Text = "No Time Dimension";
            }
            else
            {
                // With the prefix shown, label "Timestep" and timestep 5 give "Timestep 5";
                // without it, "5". The label is unused when there is no timestep.
                if (m_ShowTimestepPrefix)
                {
                    this.Text = string.Format(CultureInfo.InvariantCulture, "{0} {1}", m_TimestepLabel, m_Timestep);
                }
                else
                {
                    this.Text = string.Format(CultureInfo.InvariantCulture, "{0}", m_Timestep);
                }
            }
        }

        #endregion
    }
}
