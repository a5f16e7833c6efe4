namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// The images of a project (the core image transformer's view): the file visualization view
    /// over the core_Image records and their core_ImageFacet rows.
    /// </summary>
    internal class ImageTransformerView : FileVizTransformerView
    {
        public ImageTransformerView()
        {
            this.DataSheetName = CoreConstants.IMAGE_DATASHEET_NAME;
            this.FacetDataSheetName = CoreConstants.IMAGE_FACET_DATASHEET_NAME;
            this.FacetIdColumnName = "ImageId";
            this.NewRecordTitle = "New Image";
            this.NewRecordPrefix = "Image";
        }
    }
}
