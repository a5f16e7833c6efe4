/*
 * Toggle menu item for one scenario. The check mark is read from IsActive only in the constructor;
 * each click flips the flag, leaves Checked unchanged, and raises the owning project's results
 * notification. UpdateText refreshes the caption after a rename.
 */
using PelbeRex.Core;
using PelbeRex.Core.Forms;
using System;
using System.Windows.Forms;

namespace ScenarioMenu
{
    internal sealed class ScenarioMenuItem : ToolStripMenuItem
    {
        private readonly Scenario scenario;

        public ScenarioMenuItem(Scenario input)
        {
            this.scenario = input;
            this.Text = input.DisplayName;
            this.Checked = input.IsActive;
            this.Click += this.OnScenarioClick;
        }

        private void OnScenarioClick(
            object sender, EventArgs e)
        {
            this.scenario.IsActive = !this.scenario.IsActive;
            this.scenario.Project.Results.RaiseCollectionChanged();
        }

        public void UpdateText()
        {
            this.Text = scenario.DisplayName;
        }
    }
}
