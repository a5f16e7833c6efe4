namespace PelbeRex.Core
{
    /// <summary>
    /// Provides meta data about an update provider.
    /// </summary>
    internal class UpdateProviderMetaData : MetaDataClass
    {
    }
}
