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
    [Guid("000208DB-0000-0000-C000-000000000046"), DefaultMember("_Default"), TypeIdentifier, ComImport]
    public interface Workbooks : IEnumerable
    {
        /// <summary>
        /// Called with a missing Template, Add creates a new blank workbook.
        /// </summary>
        [LCIDConversion(1), DispId(181), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Workbook Add([In, Optional, MarshalAs(UnmanagedType.Struct)] object Template);
    }
}
