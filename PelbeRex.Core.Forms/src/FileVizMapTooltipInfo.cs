namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// What the information tool shows for a raster cell: the legend entry, the value, the names
    /// looked up for the cell's id, and the cell's position.
    /// </summary>
    internal class FileVizMapTooltipInfo
    {
        public FileVizMapTooltipInfo(string title, string value, string rawValue, string name1, string name1Display,
            string name2, string name2Display, int pixelX, int pixelY, int id)
        {
            this.Title = title;
            this.Value = value;
            this.RawValue = rawValue;
            this.Name1 = name1;
            this.Name1Display = name1Display;
            this.Name2 = name2;
            this.Name2Display = name2Display;
            this.PixelX = pixelX;
            this.PixelY = pixelY;
            this.Id = id;
        }

        public string Title { get; private set; }

        public string Value { get; private set; }

        public string RawValue { get; private set; }

        public string Name1 { get; private set; }

        public string Name1Display { get; private set; }

        public string Name2 { get; private set; }

        public string Name2Display { get; private set; }

        public int PixelX { get; private set; }

        public int PixelY { get; private set; }

        public int Id { get; private set; }
    }
}
