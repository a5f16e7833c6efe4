/*
 * Handles map facet rows, which are replaced as a group for each map rather than edited one at a
 * time. A project-scoped paste first converts display values. It then checks that every map id
 * belongs to an existing map, and that each map has exactly three facet rows with distinct
 * Variable values that the shared nesting check accepts. Only then does it delete all existing
 * facet rows for those maps and merge in the incoming rows. Direct row deletion always throws and
 * tells the caller to delete the parent map instead.
 */
using System;
using System.Data;
using System.Collections.Generic;
using PelbeRex.Core.Properties;

namespace PelbeRex.Core
{
    //------------------------------------------------------------------------------------
    // Datasheet class for map facet data.
    //------------------------------------------------------------------------------------
    internal class MapFacetDataSheet : DataSheet
    {
        #region Internal Methods

        internal override void PasteProjectScopedData(DataTable incomingData, DataTransferMethod transferMethod)
        {
            // Conversion runs before validation, so the checks below see converted values rather
            // than display text.
            TransformFromDisplayValues(incomingData);

            // Validate

            ValidateFacetData(incomingData);

            // Merge
            // 
            // NOTES:
            // (1) Delete the facet records on the original Map first.

            Dictionary<int, bool> mapIds = CoreShared.CreateFileVizIdLookupForFacetData(incomingData, MapColumn.MapId.ToString());
            // The finally block ensures EndDeleteRows runs even if a deletion throws partway
            // through.
            try
            {
                BeginDeleteRows();

                // Existing facet rows for every map in the paste are removed, so the merge
                // replaces a map's facets instead of adding to them.
                foreach (int mapId in mapIds.Keys)
                {
                    foreach (DataRow dr in CoreShared.GetFileVizFacetRecordRows(mapId, Project, "core_MapFacet", MapColumn.MapId.ToString()))
                    {
                        CoreShared.DeleteTableRow(dr.Table, dr);
                    }
                }
            }
            finally
            {
                EndDeleteRows();
            }
            
            // This is reached only after every map has passed validation; any failure above throws
            // before anything is deleted.
            Merge(incomingData, null, null);
        }

        public override void DeleteRows(IEnumerable<DataRow> rows)
        {
            // The paste path deletes through CoreShared.DeleteTableRow, not through this override,
            // so it is unaffected.
            CoreShared.ThrowInvalidOperationException("You cannot explicitly delete map facet data. Please delete the parent map instead.");
        }

        #endregion Internal Methods

        #region Private Methods

        private void ValidateFacetData(DataTable dt)
        {
            // Both lookups are keyed by map id; the first holds the maps that already exist in the
            // project, the second the ids in the incoming data.
            Dictionary<int, bool> mapIds = CoreShared.CreateFileVizIdLookupForExistingVisualizations(Project, "core_Map");
            Dictionary<int, bool> importedFacets = CoreShared.CreateFileVizIdLookupForFacetData(dt, MapColumn.MapId.ToString());

            // Make sure the imported facet records are associated with existing maps!

            foreach (int id in importedFacets.Keys)
            {
                if (!mapIds.ContainsKey(id))
                {
                    CoreShared.ThrowDataException("Attempted to import facet data for non-existent Map Id={0}", new string[] { id.ToString() });
                }
            }

            // Validate!

            foreach (int mapId in importedFacets.Keys)
            {
                // The filter compares MapId against the quoted number, so the rows for one map are
                // collected together.
                DataRow[] mapFacetRecords = dt.Select(string.Format("{0}='{1}'", MapColumn.MapId, mapId));
                // For example, a map with two or four rows in the paste fails here before any
                // Variable check runs.
                if (mapFacetRecords.Length != 3) // the sheet requires 3!
                {
                    CoreShared.ThrowDataException("Expecting three facet data records for Map Id={0}", new string[] { mapId.ToString() });
                }

                // (1) Add a rule to ensure each map facet gets imported only once per sheet.

                Dictionary<int, bool> facetVariables = new Dictionary<int, bool>();
                foreach (DataRow dr in mapFacetRecords)
                {
                    int facetVariable = Convert.ToInt32(dr[MapColumn.Variable.ToString()]);
                    // Each of the three rows must name a different Variable; a repeated value
                    // throws on its second occurrence.
                    if (facetVariables.ContainsKey(facetVariable))
                    {
                        CoreShared.ThrowDataException("The facet data Variables must be unique for Map Id={0}", new string[] { mapId.ToString() });
                    }

                    facetVariables.Add(facetVariable, true);
                }

                // (2) Add a rule to ensure we can safely import the facet records as a group.

                // The map's own row holds the nesting setting and the name for the error message.
                if (!CoreShared.CanImportFacetRecordsForFileViz(mapId, Project, mapFacetRecords, "core_Map"))
                {
                    // GetParentMapRecord throws when no live map row has this id, so the name is
                    // only read from an existing row.
                    string mapName = Convert.ToString(GetParentMapRecord(mapId)[MapColumn.Name.ToString()]);
                    CoreShared.ThrowDataException(Resources.CORE_ERROR_NESTING_CANNOT_IMPORT_FACET_DATA, new string[] { mapName });
                }
            }
        }

        private DataRow GetParentMapRecord(int mapId)
        {
            // Scans the map sheet's current rows in order and returns the first non-deleted row
            // whose primary key equals the id.
            DataSheet mapSheet = Project.GetDataSheet("core_Map");

            foreach (DataRow dr in mapSheet.GetData().Rows)
            {
                if ((dr.RowState != DataRowState.Deleted) && (Convert.ToInt32(dr[mapSheet.PrimaryKeyColumn.Name]) == mapId))
                {
                    return dr;
                }
            }

            // Reached only when no live row matches the id.
            CoreShared.ThrowInvalidOperationException("Cannot find map row!");
            return null;
        }


        #endregion Private Methods
    }
}
