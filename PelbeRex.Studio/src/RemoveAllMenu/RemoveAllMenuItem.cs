/*
 * Menu item that empties a project's results collection on click, with no confirmation; unlike the
 * select items, it raises no explicit change notification afterwards.
 */
using PelbeRex.Core;
using PelbeRex.Core.Forms;
using System;
using System.Windows.Forms;

namespace RemoveAllMenu
{
    internal sealed class RemoveAllMenuItem : ToolStripMenuItem
    {
        private readonly Project project;

        public RemoveAllMenuItem(Project input)
        {
            this.project = input;
            this.Text = "Remove All";
            this.Click += this.OnRemoveAllClick;
        }

        private void OnRemoveAllClick(
            object sender, EventArgs e)
        {
            this.project.Results.Clear();
        }
    }
}
