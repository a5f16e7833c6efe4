// Stand-in: part of the Excel interop stand-in (see README, stubs/); first kept in PelbeRex.Core.Forms as an embedded interop type.
namespace Microsoft.Office.Interop.Excel
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Excel constants; several are negative, so they cannot be swapped for sequential values.
    /// </summary>
    public enum XlHAlign
    {
        xlHAlignCenter = -4108,
        xlHAlignCenterAcrossSelection = 7,
        xlHAlignDistributed = -4117,
        xlHAlignFill = 5,
        xlHAlignGeneral = 1,
        xlHAlignJustify = -4130,
        xlHAlignLeft = -4131,
        xlHAlignRight = -4152
    }
}
