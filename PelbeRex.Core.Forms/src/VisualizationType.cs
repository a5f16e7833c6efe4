/*
 * Names three visualization kinds: chart, map and image.
 */
namespace PelbeRex.Core.Forms
{
    internal enum VisualizationType
    {
        Chart,
        Map,
        Image
    }
}
