// Stand-in: part of the Excel interop stand-in (see README, stubs/); first kept in PelbeRex.Core.Forms as an embedded interop type.
namespace Microsoft.Office.Interop.Excel
{
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System;

    /// <summary>
    /// Declares only part of Excel's Range interface, so code using any other Range member will not
    /// compile against this stub.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("00020846-0000-0000-C000-000000000046")]
    public interface Range : IEnumerable
    {
        [DispId(793)]
        [return: MarshalAs(UnmanagedType.Struct)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        object AutoFilter([In, Optional, MarshalAs(UnmanagedType.Struct)] object Field, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Criteria1, [In, Optional, DefaultParameterValue(XlAutoFilterOperator.xlAnd)] XlAutoFilterOperator Operator, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Criteria2, [In, Optional, MarshalAs(UnmanagedType.Struct)] object VisibleDropDown);
        [DispId(237), MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object AutoFit();
        [DispId(435)]
        Borders Borders { [return: MarshalAs(UnmanagedType.Interface)] [DispId(435), MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)] get; }
        [DispId(238)]
        Range Cells { [return: MarshalAs(UnmanagedType.Interface)] [DispId(238)] [MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)] get; }
        [DispId(242)]
        object ColumnWidth { [return: MarshalAs(UnmanagedType.Struct)] [DispId(242)] [MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)] get; [param: In, MarshalAs(UnmanagedType.Struct)] [DispId(242)] [MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)] set; }
        [IndexerName("_Default"), DispId(0)]
        object this[[Optional, In, MarshalAs(UnmanagedType.Struct)] object RowIndex, [Optional, In, MarshalAs(UnmanagedType.Struct)] object ColumnIndex] { [return: MarshalAs(UnmanagedType.Struct)] [DispId(0), MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)] get; [param: In, Optional, MarshalAs(UnmanagedType.Struct)] [DispId(0)] [MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)] set; }
        [DispId(246)]
        Range EntireColumn { [return: MarshalAs(UnmanagedType.Interface)] [DispId(246)] [MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)] get; }
        [DispId(136)]
        object HorizontalAlignment { [return: MarshalAs(UnmanagedType.Struct)] [DispId(136)] [MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)] get; [param: In, MarshalAs(UnmanagedType.Struct)] [DispId(136)] [MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)] set; }
        [DispId(129)]
        Interior Interior { [return: MarshalAs(UnmanagedType.Interface)] [DispId(129)] [MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)] get; }
        [DispId(193)]
        object NumberFormat { [return: MarshalAs(UnmanagedType.Struct)] [DispId(193)] [MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)] get; [param: In, MarshalAs(UnmanagedType.Struct)] [DispId(193)] [MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)] set; }
        [DispId(235), MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object Select();
        [MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig), SpecialName, DispId(6)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object get_Value([In, Optional, MarshalAs(UnmanagedType.Struct)] object RangeValueDataType);
        [MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig), DispId(6), SpecialName]
        void set_Value([In, Optional, MarshalAs(UnmanagedType.Struct)] object RangeValueDataType, [In, Optional, MarshalAs(UnmanagedType.Struct)] object p1);
        // Members below are the stand-in's additions: what PelbeRex.Excel calls on a range beside the embedded subset.
        int Row { get; }
        int Column { get; }
        int Count { get; }
        Range Rows { get; }
        Range Columns { get; }
        Range EntireRow { get; }
        Worksheet Worksheet { get; }
        Font Font { get; }
        Validation Validation { get; }
        object Hidden { get; set; }
        /// <summary>
        /// The plain value: a scalar for one cell, a 1-based object[,] for several.
        /// </summary>
        object Value { get; set; }
        object Clear();
        /// <summary>
        /// Unlike Excel's Range.Find, which also takes MatchCase, MatchByte and SearchFormat, this
        /// stub accepts only the first six search arguments.
        /// </summary>
        Range Find(object What, [Optional] object After, [Optional] object LookIn, [Optional] object LookAt, [Optional] object SearchOrder, XlSearchDirection SearchDirection = XlSearchDirection.xlNext);
    }
}
