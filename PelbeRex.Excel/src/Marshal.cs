namespace PelbeRex.Excel
{
    /// <summary>
    /// Releases the objects of Excel's automation. Inside PelbeRex.Excel this class is found
    /// before System.Runtime.InteropServices.Marshal, so the release calls also take objects that
    /// are not COM objects (those of the Excel stand-in, where there is no COM), which hold no
    /// reference to release.
    /// </summary>
    internal static class Marshal
    {
        internal static int ReleaseComObject(object o)
        {
            if (System.Runtime.InteropServices.Marshal.IsComObject(o))
            {
                return System.Runtime.InteropServices.Marshal.ReleaseComObject(o);
            }

            return 0;
        }
    }
}
