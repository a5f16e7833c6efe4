using System;
using System.Runtime.InteropServices;

namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// A class to store the native functions.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// A windows message in scroll event.
        /// </summary>
        public const int WM_SCROLL = 0x115;
        /// <summary>
        /// Specifies that the state member of the corresponding TV_ITEM structure is valid.
        /// </summary>
        public const int TVIF_STATE = 0x8;
        /// <summary>
        /// Specifies the bitmask for the state image of a tree item.
        /// </summary>
        public const int TVIS_STATEIMAGEMASK = 0xF000;
        /// <summary>
        /// Specifies a treeview control message.
        /// </summary>
        public const int TV_FIRST = 0x1100;
        /// <summary>
        /// Specifies the TVM_SETITEM message.
        /// </summary>
        public const int TVM_SETITEM = TV_FIRST + 63;
        /// <summary>
        /// Specifies that the treeview control does not use horizontal scrolling; the control displays all text on one line.
        /// </summary>
        public const int TVS_NOHSCROLL = 0x8000;
        /// <summary>
        /// Scrolls one line up.
        /// </summary>
        public const int SB_LINEUP = 0;
        /// <summary>
        /// Scrolls one line down.
        /// </summary>
        public const int SB_LINEDOWN = 1;
        /// <summary>
        /// Specifies horizontal scroll bar.
        /// </summary>
        public const int SB_HORZ = 0;
        /// <summary>
        /// Specifies vertical scroll bar.
        /// </summary>
        public const int SB_VERT = 1;
        /// <summary>
        /// A windows message in redraw event.
        /// </summary>
        public const int WM_SETREDRAW = 0xB;
        /// <summary>
        /// A windows message in double mouse left click event.
        /// </summary>
        public const int WM_LBUTTONDBLCLK = 0x203;
        // edit control message : set the cue banner(watermark text).
        public const int EM_SETCUEBANNER = 0x1501;
        /// <summary>
        /// Default cosntant value for double buffer.
        /// </summary>
        public const int WS_EX_COMPOSITED = 0x02000000;
        /// <summary>
        /// Specifies the TCM_FIRST constant.
        /// </summary>
        public const int TCM_FIRST = 0x1300;
        /// <summary>
        /// Specifies the TCM_ADJUSTRECT constant.
        /// </summary>
        public const int TCM_ADJUSTRECT = (TCM_FIRST + 40);
        /// <summary>
        /// Index passed to GetWindowLong and SetWindowLong to read or replace the extended window
        /// style, such as WS_EX_COMPOSITED. It is negative because it is an offset code, not a bit
        /// flag.
        /// </summary>
        public const int GWL_EXSTYLE = -20;

        /// <summary>
        /// A method to send message.
        /// </summary>
        [DllImport("user32")]
        public static extern IntPtr SendMessage(IntPtr hwnd, int wMsg, IntPtr wParam, IntPtr lParam);
        /// <summary>
        /// A method to set the cue banner.
        /// It's a watermark text and if the textbox is empty, show the priovided string.
        /// </summary>
        [DllImport("user32", EntryPoint = "SendMessageW", CharSet = CharSet.Auto)]
        public static extern IntPtr SetCueBanner(IntPtr hWnd, int msg, IntPtr wParam, [MarshalAs(UnmanagedType.LPWStr)] string lParam);
        /// <summary>
        /// A method to get the positon of scroll bar.
        /// </summary>
        [DllImport("user32")]
        public static extern int GetScrollPos(IntPtr hWnd, int nBar);
        /// <summary>
        /// A method to set the postion of scroll bar.
        /// </summary>
        [DllImport("user32")]
        public static extern int SetScrollPos(IntPtr hWnd, int nBar, int nPos, bool bRedraw);
        /// <summary>
        /// Takes and returns a 32-bit int, so callers should change style bits by reading the old
        /// value with GetWindowLong, OR-ing or masking it, and writing back the whole value.
        /// Writing a constant alone would drop the other style bits already set.
        /// </summary>
        [DllImport("user32")]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
        /// <summary>
        /// Returns the current value at nIndex. With GWL_EXSTYLE this is the extended style mask
        /// that is then combined with flags before SetWindowLong.
        /// </summary>
        [DllImport("user32")]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        /// <summary>
        /// Only one window at a time can be locked, so a lock must be released by passing
        /// IntPtr.Zero. Until then the locked window does not repaint.
        /// </summary>
        [DllImport("user32")]
        public static extern int LockWindowUpdate(IntPtr hWnd);
        /// <summary>
        /// A type to store rectangle.
        /// </summary>
        public struct RECT
        {
            /// <summary>
            /// Stores the distance between left edge and left rectangle.
            /// </summary>
            public int Left;
            /// <summary>
            /// Stores the distance between top edge and top rectangle.
            /// </summary>
            public int Top;
            /// <summary>
            /// Stores the distance between right edge and right rectangle.
            /// </summary>
            public int Right;
            /// <summary>
            /// Stores the distance between bottom edge and bottom rectangle.
            /// </summary>
            public int Bottom;
        }
    }
}
