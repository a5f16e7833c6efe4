using System.Collections.ObjectModel;

namespace PelbeRex.Core
{
    /// <summary>
    /// Provides meta data about a collection of pipeline data sheets.
    /// </summary>
    internal class PipelineDataSheetMetaDataCollection : KeyedCollection<string, PipelineDataSheetMetaData>
    {
        /// <summary>
        /// Gets the key for the specified item.
        /// </summary>
        /// <param name="item">Pipeline data sheet meta data item.</param>
        /// <returns></returns>
        protected override string GetKeyForItem(PipelineDataSheetMetaData item)
        {
            // The key is the data sheet name, so adding two sheets with the same name throws, and
            // a lookup by name must use the exact string under the collection's comparer.
            return item.DataSheetName;
        }
    }
}
