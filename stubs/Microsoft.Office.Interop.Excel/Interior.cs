// Stand-in: part of the Excel interop stand-in (see README, stubs/); first kept in PelbeRex.Core.Forms as an embedded interop type.
namespace Microsoft.Office.Interop.Excel
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System;

    /// <summary>
    /// Embedded interop type for a cell's fill; the GUID and DispIds must match Excel's type
    /// library exactly.
    /// </summary>
    [Guid("00020870-0000-0000-C000-000000000046"), ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Interior
    {
        /// <summary>
        /// Fill color is a VARIANT holding an RGB value, set through DispId 99.
        /// </summary>
        [DispId(99)]
        object Color { [return: MarshalAs(UnmanagedType.Struct)] [DispId(99)] [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] get; [param: In, MarshalAs(UnmanagedType.Struct)] [DispId(99)] [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] set; }
    }
}
