namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// Shows an image file (one that is not a raster to be coloured) in a map or image window.
    /// </summary>
    internal class ImageView : BitmapView
    {
        public ImageView(FileVizDescriptor descriptor, Scenario scenario, int? iteration, int? timestep)
            : base(descriptor, scenario, iteration, timestep)
        {
        }
    }
}
