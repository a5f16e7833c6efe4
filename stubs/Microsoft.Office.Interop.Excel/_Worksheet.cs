// Stand-in: part of the Excel interop stand-in (see README, stubs/); first kept in PelbeRex.Core.Forms as an embedded interop type.
namespace Microsoft.Office.Interop.Excel
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System;

    /// <summary>
    /// Declares only five of the members Excel's _Worksheet exposes; calls to any others will not
    /// compile against this stub.
    /// </summary>
    [Guid("000208D8-0000-0000-C000-000000000046"), ComImport]
    public interface _Worksheet
    {
        [LCIDConversion(0), MethodImpl(MethodImplOptions.InternalCall), DispId(117)]
        void Delete();
        [DispId(110)]
        string Name { [return: MarshalAs(UnmanagedType.BStr)] [DispId(110)] [MethodImpl(MethodImplOptions.InternalCall)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [DispId(110)] [MethodImpl(MethodImplOptions.InternalCall)] set; }
        [LCIDConversion(1), DispId(235), MethodImpl(MethodImplOptions.InternalCall)]
        void Select([In, Optional, MarshalAs(UnmanagedType.Struct)] object Replace);
        [DispId(238)]
        Range Cells { [return: MarshalAs(UnmanagedType.Interface)] [DispId(238)] [MethodImpl(MethodImplOptions.InternalCall)] get; }
        [IndexerName("Range"), DispId(197)]
        Range this[[In, MarshalAs(UnmanagedType.Struct)] object Cell1, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Cell2] { [return: MarshalAs(UnmanagedType.Interface)] [DispId(197), MethodImpl(MethodImplOptions.InternalCall)] get; }
    }
}
