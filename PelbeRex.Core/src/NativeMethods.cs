using System.Runtime.InteropServices;

namespace PelbeRex.Core
{
    /// <summary>
    /// Windows functions called by the core.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Returns 1 when the system has long paths enabled (Windows 10 1607 and later).
        /// </summary>
        [DllImport("ntdll.dll")]
        internal static extern byte RtlAreLongPathsEnabled();
    }
}
