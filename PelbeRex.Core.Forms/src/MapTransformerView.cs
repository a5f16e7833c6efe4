namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// The maps of a project (the core map transformer's view): the file visualization view over
    /// the core_Map records and their core_MapFacet rows.
    /// </summary>
    internal class MapTransformerView : FileVizTransformerView
    {
        public MapTransformerView()
        {
            this.DataSheetName = CoreConstants.MAP_DATASHEET_NAME;
            this.FacetDataSheetName = CoreConstants.MAP_FACET_DATASHEET_NAME;
            this.FacetIdColumnName = "MapId";
            this.NewRecordTitle = "New Map";
            this.NewRecordPrefix = "Map";
        }
    }
}
