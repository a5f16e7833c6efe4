/*
 * Keys data feed meta-data by each item's Name using ordinal, case-insensitive comparison, so
 * names such as 'Feed' and 'FEED' are the same key.
 */
using System;
using System.Collections.ObjectModel;

namespace PelbeRex.Core
{
    //----------------------------------------------------------------------
    // Collection-class for storing meta-data associated with data feeds.
    //----------------------------------------------------------------------

    internal class DataFeedMetaDataCollection : KeyedCollection<string, DataFeedMetaData>
    {
        public DataFeedMetaDataCollection()
            : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        /// <summary>
        /// The key is read when an item is added, so renaming an item later does not change how it
        /// is found.
        /// </summary>
        protected override string GetKeyForItem(DataFeedMetaData item)
        {
            return item.Name;
        }
    }
}
