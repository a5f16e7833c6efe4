using System.Drawing;

namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// The colours of the Studio's theme: a flat light grey for the window, menus and tool bars,
    /// white for headers and the selected tab, and a blue status bar while runs are active.
    /// </summary>
    public static class ThemeColors2
    {
        /// <summary>
        /// The window background (0xF3F3F3, the same grey as the title bar).
        /// </summary>
        public static readonly Color WindowBackground = Color.FromArgb(243, 243, 243);

        /// <summary>
        /// The menu strip background.
        /// </summary>
        public static readonly Color MenuBackground = Color.FromArgb(243, 243, 243);

        /// <summary>
        /// The tool strip background.
        /// </summary>
        public static readonly Color ToolStripBackground = Color.FromArgb(243, 243, 243);

        /// <summary>
        /// The text of the active view header and of the selected tab.
        /// </summary>
        public static readonly Color ActiveText = Color.Black;

        /// <summary>
        /// The text of inactive view headers and unselected tabs.
        /// </summary>
        public static readonly Color InactiveText = Color.FromArgb(96, 96, 96);

        /// <summary>
        /// The background of view headers.
        /// </summary>
        public static readonly Color HeaderBackground = Color.White;

        /// <summary>
        /// The background of the selected and the highlighted tab.
        /// </summary>
        public static readonly Color SelectedTabBackground = Color.White;

        /// <summary>
        /// The background of unselected tabs.
        /// </summary>
        public static readonly Color UnselectedTabBackground = Color.FromArgb(230, 230, 230);

        /// <summary>
        /// The status bar background while runs are active (its text is white).
        /// </summary>
        public static readonly Color StatusBarRunningBackground = Color.FromArgb(0, 122, 204);

        /// <summary>
        /// The status bar background when no run is active.
        /// </summary>
        public static readonly Color StatusBarIdleBackground = Color.FromArgb(243, 243, 243);
    }
}
