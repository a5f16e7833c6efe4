/*
 * Groups, for one facet record, the items that FacetCreator generates for that record's variable.
 * Items starts empty and is filled after construction.
 */
using System.Collections.Generic;

namespace PelbeRex.Core
{
    internal class FacetMetaDataItemCollection
    {
        // ------------------------------------------------------------
        // Public members
        // ------------------------------------------------------------
        public FacetMetaDataItemCollection(FacetRecord record)
        {
            this.Record = record;
        }

        public FacetRecord Record;
        public List<FacetMetaDataItem> Items = new List<FacetMetaDataItem>();
    }
}
