/*
 * Keys data provider meta-data by Name using the default string comparer, which is case-sensitive,
 * unlike the data feed collection.
 */
using System.Collections.ObjectModel;

namespace PelbeRex.Core
{
    //----------------------------------------------------------------------
    // Collection-class for storing meta-data associated with data providers.
    //----------------------------------------------------------------------

    internal class DataProviderMetaDataCollection : KeyedCollection<string, DataProviderMetaData>
    {
        /// <summary>
        /// Adding a second item with the same Name throws, because keys must be unique.
        /// </summary>
        protected override string GetKeyForItem(DataProviderMetaData item)
        {
            return item.Name;
        }
    }
}
