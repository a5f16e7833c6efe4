/*
 * Menu item whose caption names a project, optionally followed by its library's name in
 * parentheses. The caption is computed in the constructor and changes only when UpdateText is
 * called again, for example after a rename.
 */
using PelbeRex.Core;
using PelbeRex.Core.Forms;
using System.Globalization;
using System.Windows.Forms;

namespace LibraryObjectMenu
{
    internal sealed class LibraryObjectMenuItem : ToolStripMenuItem
    {
        private readonly Project project;
        private readonly bool includeLibraryName;

        public LibraryObjectMenuItem(Project input, bool includeLibraryName)
        {
            this.project = input;
            this.includeLibraryName = includeLibraryName;
            this.UpdateText();
        }

        public void UpdateText()
        {
            if (this.includeLibraryName)
            {
                // Project "Base" in library "Main" shows "Base (Main)"; the invariant culture
                // keeps the formatting independent of the user's locale.
                this.Text = string.Format(
                    CultureInfo.InvariantCulture,
                    "{0} ({1})",
                    this.project.Name,
                    this.project.Library.Name);
            }
            else
            {
                this.Text = this.project.Name;
            }
        }
    }
}
