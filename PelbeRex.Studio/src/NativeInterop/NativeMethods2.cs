using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace NativeInterop
{
    /// <summary>
    /// The Win32 calls the tab strip and the library window search make.
    /// </summary>
    internal static class NativeMethods2
    {
        /// <summary>
        /// The hit-test record of TCM_HITTEST: a client point, and the flags the control returns.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct TCHITTESTINFO
        {
            public int X;
            public int Y;
            public uint Flags;

            public TCHITTESTINFO(int x, int y)
            {
                X = x;
                Y = y;
                Flags = 0;
            }
        }

        /// <summary>
        /// A Win32 RECT: left, top, right, bottom.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct NativeRect
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
        internal static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// TCM_HITTEST: the index of the tab under the record's point, or -1. The tab rectangles
        /// are asked of the control itself, so the test gives the same answer on every platform.
        /// </summary>
        internal static int SendHitTestMessage(IntPtr hWnd, int msg, IntPtr wParam, ref TCHITTESTINFO lParam)
        {
            TabControl tabControl = Control.FromHandle(hWnd) as TabControl;

            if (tabControl != null)
            {
                for (int i = 0; i < tabControl.TabCount; i++)
                {
                    if (tabControl.GetTabRect(i).Contains(lParam.X, lParam.Y))
                    {
                        return i;
                    }
                }
            }

            return -1;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Packs two 16-bit values into an LPARAM, low word first (MAKELPARAM).
        /// </summary>
        internal static IntPtr MakeLParam(int low, int high)
        {
            return new IntPtr((high << 16) | (low & 0xFFFF));
        }
    }
}
