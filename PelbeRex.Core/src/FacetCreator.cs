/*
 * Builds the facet list for a grid from the facet records. Each record gets a collection filled
 * with scenarios, timesteps or descriptors according to its variable, and every combination of one
 * item from each of the first three collections becomes a Facet. CreateFacetList then gives each
 * facet a row and a column index. It builds a key string from the facet's items whose record is
 * arranged in rows (or columns) and finds that key in the ordered list of all such keys. The facet
 * keys and the key lists both follow the order of the records as passed in, which is what lets the
 * lookup match.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace PelbeRex.Core
{
    internal class FacetCreator
    {
        // ------------------------------------------------------------
        // Private members
        // ------------------------------------------------------------
        private readonly List<FacetMetaDataItemCollection> m_items = new List<FacetMetaDataItemCollection>();

        // ------------------------------------------------------------
        // Public Methods
        // ------------------------------------------------------------
        public FacetCreator(List<FacetRecord> records, ScenarioResultCollection scenarios,
            List<int?> timesteps, FileVizDescriptorCollection descriptors)
        {
            // The collections must exist before PopulateItems fills them, so this order is fixed.
            InitializeMetaDataItemCollection(records);
            PopulateItems(scenarios, timesteps, descriptors);
        }

        public List<Facet> CreateFacetList()
        {
            // Indexes are set only after the full list exists. A facet with no row or column
            // variable keeps index 0.
            List<Facet> facetList = CreateBaseFacetList();

            SetRowIndexes(facetList);
            SetColIndexes(facetList);

            return facetList;
        }

        // ------------------------------------------------------------
        // Private Methods
        // ------------------------------------------------------------
        private void InitializeMetaDataItemCollection(List<FacetRecord> records)
        {
            // Create a MetaDataItemCollection for each of the three records arranged around
            // the facet and initialize the record property.
                
            foreach (FacetRecord record in records)
            {
                m_items.Add(new FacetMetaDataItemCollection(record));
            }
        }

        private void PopulateItems(ScenarioResultCollection scenarios, List<int?> timesteps, FileVizDescriptorCollection descriptors)
        {
            // Populate the items of each MetaDataItemCollection based on the record variable.

            foreach (FacetMetaDataItemCollection metaDataItemCollection in m_items)
            {
                // A record whose variable is neither Scenario nor Timestep gets the descriptors.
                // Each item keeps a reference to its collection's record, so later code can tell
                // which variable it holds and how it is arranged.
                if (metaDataItemCollection.Record.Variable == FacetVariable.Scenario)
                {
                    foreach (Scenario scenario in scenarios)
                    {
                        metaDataItemCollection.Items.Add(new FacetMetaDataItem(scenario, metaDataItemCollection.Record));
                    }
                }
                else if (metaDataItemCollection.Record.Variable == FacetVariable.Timestep)
                {
                    foreach (int? timestep in timesteps)
                    {
                        metaDataItemCollection.Items.Add(new FacetMetaDataItem(timestep, metaDataItemCollection.Record));
                    }
                }
                else
                {
                    foreach (FileVizDescriptor descriptor in descriptors)
                    {
                        metaDataItemCollection.Items.Add(new FacetMetaDataItem(descriptor, metaDataItemCollection.Record));
                    }
                }
            }
        }

        private List<FacetMetaDataItemCollection> GetMetaDataItemCollectionList(FacetArrangeIn arrangeIn)
        {
            List<FacetMetaDataItemCollection> metaDataItemCollectionList = new List<FacetMetaDataItemCollection>();
            // Keeps the order of m_items, so the key lists built from the result nest their loops
            // in record order.
            foreach(FacetMetaDataItemCollection metaDataItemCollection in m_items)
            {
                if (metaDataItemCollection.Record.ArrangeIn == arrangeIn)
                {
                    metaDataItemCollectionList.Add(metaDataItemCollection);
                }
            }

            return metaDataItemCollectionList;
        }

        private List<Facet> CreateBaseFacetList()
        {
            // Create all possible combinations of items from the three MetaDataItemCollection instances.

            List<Facet> facetList = new List<Facet>();

            // This indexes 0 to 2 directly, so at least three records are needed and any record
            // beyond the third is left out. Example: 2 scenarios, 3 timesteps and 1 descriptor
            // give 2 times 3 times 1 = 6 facets, with the first record's item changing slowest.
            foreach (FacetMetaDataItem item0 in m_items[0].Items)
            {
                foreach (FacetMetaDataItem item1 in m_items[1].Items)
                {
                    foreach (FacetMetaDataItem item2 in m_items[2].Items)
                    {
                        facetList.Add(new Facet(item0, item1, item2));
                    }
                }
            }

            return facetList;
        }

        private void SetRowIndexes(List<Facet> facetList)
        {
            // The FacetArrangeIn property indicates whether the record variable data
            // should be arranged in rows, columns, or paging.
            //
            // For each facet in the list, set the RowIndex property to an array index
            // of a list containing all combinations of the metadata arranged in rows.

            List<string> rows = GetRowColList(FacetArrangeIn.Rows);
            // Null means no record is arranged in rows, so every RowIndex stays at its default of
            // 0.
            if (rows == null)
            {
                return;
            }

            foreach (Facet facet in facetList)
            {
                string key = GetRowColKey(facet, FacetArrangeIn.Rows);
                // The key is null only when none of the facet's three records is arranged in rows.
                if (key != null)
                {
                    // Example: with Scenario in rows and scenarios with Id 4 and 9, the list is
                    // SC-4, SC-9, and a facet holding scenario 9 gets RowIndex 1.
                    facet.RowIndex = GetRowColIndex(rows, key);
                }
            }
        }

        private void SetColIndexes(List<Facet> facetList)
        {
            // Set the ColIndex property similar to the SetRowIndexes method.

            List<string> cols = GetRowColList(FacetArrangeIn.Columns);
            // As for rows, when no record is arranged in columns, every ColIndex stays at 0.
            if (cols == null)
            {
                return;
            }

            foreach (Facet facet in facetList)
            {
                string key = GetRowColKey(facet, FacetArrangeIn.Columns);
                if (key != null)
                {
                    facet.ColIndex = GetRowColIndex(cols, key);
                }
            }
        }
        
        private static string GetFacetKey(params object[] args)
        {
            // Return a unique string based on the values of the metadata arrangedn in rows or columns.

            StringBuilder result = new StringBuilder();
            // The foreach casts each argument to FacetMetaDataItem, so only items may be passed.
            foreach (FacetMetaDataItem item in args)
            {
                result.AppendFormat("{0}-", item.GetKey());
            }

            // Removes the separator left after the last key, so items with keys SC-3 and TS-NULL
            // give SC-3-TS-NULL.
            return result.ToString().TrimEnd('-');
        }

        private static string GetRowColKey(Facet facet, FacetArrangeIn arrangeIn)
        {
            // Concatentate the key string for all metadata arranged in rows or columns

            List<FacetMetaDataItem> items = new List<FacetMetaDataItem>();
            // Items are checked in Item1, Item2, Item3 order, which matches the nesting order of
            // GetRowColList. A facet's key is therefore built the same way as the list entry it
            // must equal.
            if (facet.Item1.Record.ArrangeIn == arrangeIn)
            {
                items.Add(facet.Item1);
            }
            if (facet.Item2.Record.ArrangeIn == arrangeIn)
            {
                items.Add(facet.Item2);
            }
            if (facet.Item3.Record.ArrangeIn == arrangeIn)
            {
                items.Add(facet.Item3);
            }

            if (items.Count == 0)
            {
                return null;
            }

            return GetFacetKey(items.ToArray());
        }

        private static int GetRowColIndex(List<string> rc, string key)
        {
            // This is a linear search. A key not in the list yields 0, the same index as the first
            // entry.
            for (int i = 0; i < rc.Count; i++)
            {
                if (rc[i] == key)
                {
                    return i;
                }
            }

            return 0;
        }

        private List<string> GetRowColList(FacetArrangeIn arrangeIn)
        {
            // For metadata that arranged in rows or columns in the facet grid, construct
            // a list that contains a unique key for each combination of metadata.

            List<FacetMetaDataItemCollection> metaDataItemCollectionList = GetMetaDataItemCollectionList(arrangeIn);

            // A count of 0, or above 3, returns null, which the callers treat as no rows or
            // columns.
            if (metaDataItemCollectionList.Count == 1)
            {
                return GetRowColList1(metaDataItemCollectionList);
            }
            else if (metaDataItemCollectionList.Count == 2)
            {
                return GetRowColList2(metaDataItemCollectionList);
            }
            else if (metaDataItemCollectionList.Count == 3)
            {
                return GetRowColList3(metaDataItemCollectionList);
            }

            return null;
        }

        private List<string> GetRowColList1(List<FacetMetaDataItemCollection> metaDataItemCollectionList)
        {
            // Base list construction on a single element

            List<string> rowColList = new List<string>();
            foreach (FacetMetaDataItem item0 in metaDataItemCollectionList[0].Items)
            {
                rowColList.Add(GetFacetKey(item0));
            }

            return rowColList;
        }

        private List<string> GetRowColList2(List<FacetMetaDataItemCollection> metaDataItemCollectionList)
        {
            // Base list construction on two elements

            List<string> rowColList = new List<string>();
            // The first collection is the outer loop. Timesteps 1 and 2 with descriptors A and B
            // give TS-1-IND-A, TS-1-IND-B, TS-2-IND-A, TS-2-IND-B, so index 2 means TS-2-IND-A.
            foreach (FacetMetaDataItem item0 in metaDataItemCollectionList[0].Items)
            {
                foreach (FacetMetaDataItem item1 in metaDataItemCollectionList[1].Items)
                {
                    rowColList.Add(GetFacetKey(item0, item1));
                }
            }

            return rowColList;
        }

        private List<string> GetRowColList3(List<FacetMetaDataItemCollection> metaDataItemCollectionList)
        {
            // Base list construction on three elements

            List<string> rowColList = new List<string>();
            foreach (FacetMetaDataItem item0 in metaDataItemCollectionList[0].Items)
            {
                foreach (FacetMetaDataItem item1 in metaDataItemCollectionList[1].Items)
                {
                    foreach (FacetMetaDataItem item2 in metaDataItemCollectionList[2].Items)
                    {
                        rowColList.Add(GetFacetKey(item0, item1, item2));
                    }
                }
            }

            return rowColList;
        }
    }
}
