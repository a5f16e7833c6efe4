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
        public static readonly Color ERtrAWTrgj = Color.FromArgb(243, 243, 243);

        /// <summary>
        /// The menu strip background.
        /// </summary>
        public static readonly Color MenuBackground = Color.FromArgb(243, 243, 243);

        /// <summary>
        /// The tool strip background.
        /// </summary>
        public static readonly Color klNrrwLx6i = Color.FromArgb(243, 243, 243);

        /// <summary>
        /// The text of the active view header and of the selected tab.
        /// </summary>
        public static readonly Color MNGr06gCw3 = Color.Black;

        /// <summary>
        /// The text of inactive view headers and unselected tabs.
        /// </summary>
        public static readonly Color oTDr81CJUn = Color.FromArgb(96, 96, 96);

        /// <summary>
        /// The background of view headers.
        /// </summary>
        public static readonly Color HijrNYoB8Q = Color.White;

        /// <summary>
        /// The background of the selected and the highlighted tab.
        /// </summary>
        public static readonly Color mCyrd1sksl = Color.White;

        /// <summary>
        /// The background of unselected tabs.
        /// </summary>
        public static readonly Color loxrY1IXTX = Color.FromArgb(230, 230, 230);

        /// <summary>
        /// The status bar background while runs are active (its text is white).
        /// </summary>
        public static readonly Color VCbr6XE0QO = Color.FromArgb(0, 122, 204);

        /// <summary>
        /// The status bar background when no run is active.
        /// </summary>
        public static readonly Color M1GrJ9lKLa = Color.FromArgb(243, 243, 243);
    }
}
