/*
 * Keys DataFeed objects by name, ignoring case, and finds a data sheet by searching each feed's
 * sheets in turn.
 */
using System;
using System.Collections.ObjectModel;

namespace PelbeRex.Core
{
    /// <summary>
    /// Stores a collection of DataFeed objects.
    /// </summary>
    public sealed class DataFeedCollection : KeyedCollection<string, DataFeed>
    {
        internal DataFeedCollection() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        protected override string GetKeyForItem(DataFeed item)
        {
            return item.Name;
        }

        public DataSheet GetDataSheet(string dataSheetName)
        {
            // The first feed in collection order that holds the name wins; null when no feed has
            // it.
            foreach (DataFeed f in this)
            {
                if (f.DataSheets.Contains(dataSheetName))
                {
                    return f.DataSheets[dataSheetName];
                }
            }

            return null;
        }
    }
}
