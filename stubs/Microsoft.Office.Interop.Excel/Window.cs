// Stand-in: part of the Excel interop stand-in (see README, stubs/); first kept in PelbeRex.Core.Forms as an embedded interop type.
namespace Microsoft.Office.Interop.Excel
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System;

    /// <summary>
    /// Embedded interop type; only FreezePanes is declared, so other window members cannot be
    /// called.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("00020893-0000-0000-C000-000000000046")]
    public interface Window
    {
        /// <summary>
        /// Setting this to true freezes rows and columns above and left of the current selection.
        /// </summary>
        [DispId(650)]
        bool FreezePanes { [DispId(650), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] get; [DispId(650), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] set; }
        // Stand-in's addition: PelbeRex.Excel activates the window it shows.
        void Activate();
    }
}
