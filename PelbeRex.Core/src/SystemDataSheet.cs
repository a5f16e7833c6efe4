using System.Diagnostics.CodeAnalysis;

namespace PelbeRex.Core
{
    /// <summary>
    /// The data sheet made for sheet meta data that names no class. Has no behaviour of its own
    /// beyond the base DataSheet.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal sealed class SystemDataSheet : DataSheet
    {
        public SystemDataSheet()
        {
        }
    }
}
