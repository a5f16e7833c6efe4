/*
 * A label naming a Scenario, keyed by the scenario's Id so its key stays the same whichever text
 * options are on. RefreshText stores both options before building the text, which lets Clone
 * rebuild a label with the same text.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace PelbeRex.Core.Forms
{
    internal class FileVizScenarioLabel : FileVizLabel
    {
		#region Private members

        private readonly Scenario m_Scenario;
        private bool m_ShowScenarioId;
        private bool m_ShowTimestamp;

		#endregion

		#region Constructors

        public FileVizScenarioLabel(Scenario scenario, bool showScenarioId, bool showTimestamp)
		{
			m_Scenario = scenario;
			
			this.AutoSize = true;
			this.TextAlign = ContentAlignment.MiddleCenter;
			this.Dock = DockStyle.Fill;

            this.RefreshText(showScenarioId, showTimestamp);
		}

		#endregion

        #region Public methods

        public override Control Clone()
        {
            return new FileVizScenarioLabel(m_Scenario, m_ShowScenarioId, m_ShowTimestamp);
        }

        public override string GetKey()
        {
            return m_Scenario.Id.ToString();
        }

        public void RefreshText(bool showScenarioId, bool showTimestamp)
        {
            m_ShowScenarioId = showScenarioId;
            m_ShowTimestamp = showTimestamp;

            // showScenarioId picks DisplayName over Name.
            if (showScenarioId)
            {
                this.Text = m_Scenario.DisplayName;
            }
            else
            {
                this.Text = m_Scenario.Name;
            }

            // With timestamps hidden, text from the first "([" onward is cut and the rest trimmed,
            // e.g. "Base run ([x])" becomes "Base run"; text without "([" is left whole.
            if (!showTimestamp)
            {
                int i = this.Text.IndexOf("([");

                if (i >= 0)
                {
                    this.Text = this.Text.Substring(0, i).Trim();
                }
            }
        }

        #endregion
    }
}
