/*
 * Menu item that marks every scenario in a project's results active on click, then raises one
 * change notification for the whole collection.
 */
using PelbeRex.Core;
using PelbeRex.Core.Forms;
using System;
using System.Windows.Forms;

namespace SelectAllMenu
{
    internal sealed class SelectAllMenuItem : ToolStripMenuItem
    {
        private readonly Project project;

        public SelectAllMenuItem(Project input)
        {
            this.project = input;
            this.Text = "Select All";
            this.Click += this.OnSelectAllClick;
        }

        private void OnSelectAllClick(
            object sender, EventArgs e)
        {
            foreach (Scenario scenario in this.project.Results)
            {
                scenario.IsActive = true;
            }

            // Raised once after the loop, so listeners refresh a single time; it is also raised
            // when Results is empty.
            this.project.Results.RaiseCollectionChanged();
        }
    }
}
