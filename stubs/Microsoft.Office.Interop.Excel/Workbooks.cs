// Stand-in: part of the Excel interop stand-in (see README, stubs/); first kept in PelbeRex.Core.Forms as an embedded interop type.
namespace Microsoft.Office.Interop.Excel
{
    using System.Collections;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System;

    /// <summary>
    /// Embedded interop type for the workbook collection of the Excel application.
    /// </summary>
    [Guid("000208DB-0000-0000-C000-000000000046"), DefaultMember("_Default"), ComImport]
    public interface Workbooks : IEnumerable
    {
        /// <summary>
        /// Called with a missing Template, Add creates a new blank workbook.
        /// </summary>
        [LCIDConversion(1), DispId(181), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Workbook Add([In, Optional, MarshalAs(UnmanagedType.Struct)] object Template);
        /// <summary>
        /// Stand-in's addition: opens an .xlsx file; the optional arguments are accepted and not used.
        /// </summary>
        Workbook Open(string Filename, [Optional] object UpdateLinks, [Optional] object ReadOnly, [Optional] object Format, [Optional] object Password, [Optional] object WriteResPassword, [Optional] object IgnoreReadOnlyRecommended, [Optional] object Origin, [Optional] object Delimiter, [Optional] object Editable, [Optional] object Notify, [Optional] object Converter, [Optional] object AddToMru, [Optional] object Local, [Optional] object CorruptLoad);
    }
}
