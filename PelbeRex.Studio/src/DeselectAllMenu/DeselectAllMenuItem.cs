/*
 * Menu item that clears the active flag of every scenario in a project's results when clicked,
 * then raises one change notification for the whole collection.
 */
using PelbeRex.Core;
using PelbeRex.Core.Forms;
using System;
using System.Windows.Forms;

namespace DeselectAllMenu
{
    internal sealed class DeselectAllMenuItem : ToolStripMenuItem
    {
        private readonly Project project;

        public DeselectAllMenuItem(Project input)
        {
            this.project = input;
            this.Text = "Deselect All";
            this.Click += this.OnDeselectAllClick;
        }

        private void OnDeselectAllClick(object sender, EventArgs e)
        {
            foreach (Scenario scenario in this.project.Results)
            {
                scenario.IsActive = false;
            }

            // Raised once after the loop, so listeners refresh a single time; it is also raised
            // when Results is empty.
            this.project.Results.RaiseCollectionChanged();
        }
    }
}
