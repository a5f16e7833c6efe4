using System.Collections.ObjectModel;

namespace PelbeRex.Core
{
    /// <summary>
    /// Provides meta data about a collection of transformers.
    /// </summary>
    internal sealed class TransformerMetaDataCollection : KeyedCollection<string, TransformerMetaData>
    {
        /// <summary>
        /// Gets the key (Name) for the specified item.
        /// </summary>
        /// <param name="item">Transformer meta data item.</param>
        /// <returns></returns>
        protected override string GetKeyForItem(TransformerMetaData item)
        {
            // Keyed by Name: two transformers with the same name cannot share one collection,
            // since the second Add throws.
            return item.Name;
        }
    }
}
