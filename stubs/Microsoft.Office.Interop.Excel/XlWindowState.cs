// Stand-in: part of the Excel interop stand-in (see README, stubs/); first kept in PelbeRex.Core.Forms as an embedded interop type.
namespace Microsoft.Office.Interop.Excel
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Negative values match Excel's own window state constants.
    /// </summary>
    public enum XlWindowState
    {
        xlMaximized = -4137,
        xlMinimized = -4140,
        xlNormal = -4143
    }
}
