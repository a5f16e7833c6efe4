using System.Diagnostics.CodeAnalysis;

namespace PelbeRex.Core
{
    /// <summary>
    /// The data feed made for feed meta data that names no class. Has no behaviour of its own
    /// beyond the base DataFeed.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal sealed class SystemDataFeed : DataFeed
    {
        public SystemDataFeed()
        {
        }
    }
}
