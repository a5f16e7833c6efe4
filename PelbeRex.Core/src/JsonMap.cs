/*
 * Pairs a map layout number with its title, both set by the constructor.
 */
namespace PelbeRex.Core
{
    internal class JsonMap
    {
        public int MapLayout { get; set; }
        public string MapLayoutTitle { get; set; }

        public JsonMap(int mapLayout, string mapLayoutTitle)
        {
            this.MapLayout = mapLayout;
            this.MapLayoutTitle = mapLayoutTitle;
        }
    }
}
