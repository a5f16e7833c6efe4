/*
 * Pairs an image layout number with its title, both set once by the constructor.
 */
namespace PelbeRex.Core
{
    internal class JsonImage
    {
        public int ImageLayout { get; set; }
        public string ImageLayoutTitle { get; set; }

        public JsonImage(int imageLayout, string imageLayoutTitle)
        {
            this.ImageLayout = imageLayout;
            this.ImageLayoutTitle = imageLayoutTitle;
        }
    }
}
