using System.Collections.ObjectModel;
using System.Linq;

namespace PelbeRex.Core
{
    // A KeyedCollection requires you to provide a way to get the key from a value.
    // In this case, the key is the Name property of the Tag.
    public sealed class TagCollection : KeyedCollection<string, Tag>
    {
        /// <summary>
        /// Internal so only this assembly creates tag collections. Each Tag's Name is its key and
        /// must be unique in the collection.
        /// </summary>
        internal TagCollection()
        {
        }

        protected override string GetKeyForItem(Tag item)
        {
            return item.Name;
        }
    }
}
