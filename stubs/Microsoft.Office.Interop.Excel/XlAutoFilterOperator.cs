// Stand-in: part of the Excel interop stand-in (see README, stubs/); first kept in PelbeRex.Core.Forms as an embedded interop type.
namespace Microsoft.Office.Interop.Excel
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Values must match Excel's own constants; they are not in order, so never renumber or sort
    /// them.
    /// </summary>
    public enum XlAutoFilterOperator
    {
        xlAnd = 1,
        xlBottom10Items = 4,
        xlBottom10Percent = 6,
        xlOr = 2,
        xlTop10Items = 3,
        xlTop10Percent = 5,
        xlFilterValues = 7,
        xlFilterCellColor = 8,
        xlFilterFontColor = 9,
        xlFilterIcon = 10,
        xlFilterDynamic = 11,
        xlFilterNoFill = 12,
        xlFilterAutomaticFontColor = 13,
        xlFilterNoIcon = 14
    }
}
