/*
 * Displays a single-band raster file as a colored bitmap and reports per-cell details on click.
 * LoadFrom either reuses a cached PNG from the file visualization cache folder or builds one by
 * reading GDAL band 1 in blocks of up to 400 rows, turning each value into an ARGB pixel through
 * the colorizer and saving a 24-bit copy to that cache. In Info mode a left click maps the pointer
 * through the current Extent to a cell, rereads that cell's value from the raster, resolves its
 * legend entry and optional custom-ID names, and shows them in a tool tip. LoadFrom must run
 * before any Info click, since both paths use the colorizer and file name it stores.
 */
using OSGeo.GDAL;
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    #region Internal Types

    /// <summary>
    /// Raster view.
    /// </summary>
    /// <remarks>
    /// This class can display category or range raster sources.
    /// </remarks>
    internal class RasterView : BitmapView
    {
        #region Private Variables

        /// <summary>
        /// Colorizer from the latest LoadFrom; it colors cells while the bitmap is built and
        /// supplies legend text for tool tips.
        /// </summary>
        private RasterColorizer m_colorizer;
        /// <summary>
        /// Lookup sheet and view for custom-ID names; both stay null until the first name lookup
        /// fills them, then are reused for the control's lifetime.
        /// </summary>
        private DataSheet m_lookupDataSheet;
        private DataView m_lookupDataView;

        private readonly ToolTip m_toolTip = new ToolTip();

        #endregion

        #region Constructor
        /// <summary>
        /// Constructor to create the view.
        /// </summary>
        /// <param name="descriptor">File visualization descriptor.</param>
        /// <param name="scenario">Scenario.</param>
        /// <param name="iteration">Reference iteration.</param>
        /// <param name="timestep">Reference timestep.</param>
        public RasterView(FileVizDescriptor descriptor, Scenario scenario, int? iteration, int? timestep) : base(descriptor, scenario, iteration, timestep)
        {
            // Set the tool tip behavior
            m_toolTip.AutomaticDelay = 32000;
        }

        #endregion

        #region Protected Methods

        protected override void Dispose(bool disposing)
        {
            // Only the tool tip is released here; the base class releases the bitmap.
            if (disposing && !IsDisposed)
            {
                m_toolTip.Hide(this);
                m_toolTip.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Load from the specified file.
        /// </summary>
        /// <param name="fileName">File to load from.</param>
        /// <param name="dataSheet">Datasheet.</param>
        /// <param name="mapId">Map ID.</param>
        /// <param name="colorizer">Raster colorizer.</param>
        public void LoadFrom(string fileName, DataSheet dataSheet, int mapId, RasterColorizer colorizer)
        {
            // The source raster path is kept, not the cached PNG path, because tool tips reopen it
            // with GDAL to read raw cell values.
            FileName = fileName;
            m_colorizer = colorizer;

            // Only the base name is kept, e.g. "cover.tif" is cached as "cover.png" in the folder
            // for this data sheet and map ID.
            string fileNameOnly = Path.GetFileNameWithoutExtension(fileName) + ".png";
            string folder = CoreShared.GetFileVizCacheFolder(dataSheet, mapId, true);
            string fullName = Path.Combine(folder, fileNameOnly);
            // The previous bitmap is released once the new one has loaded.
            Bitmap previous = Bitmap;

            // A cached PNG is used as is, so the colorizer passed in only affects the image when
            // no cached file exists yet.
            if (File.Exists(fullName))
            {
                Bitmap = CoreFormsShared.LoadBitmapNoLock(fullName);
            }
            else
            {
                // Create bitmap
                Bitmap = LoadBitmap(fileName, fullName);
            }

            // If loading throws, Bitmap is never reassigned, so the previous bitmap stays
            // displayed and undisposed.
            previous?.Dispose();
            Invalidate();
        }

        #endregion

        #region Protected Methods

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            // The tool tip is shown explicitly with a long automatic delay, so it is hidden when
            // focus or the pointer leaves rather than left to time out.
            m_toolTip.Hide(this);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Hide the tool tip
            m_toolTip.Hide(this);

            // The old tool tip is hidden first so each click replaces it; any failure while
            // reading the raster or lookups is reported in a message box instead of propagating.
            if (e.Button == MouseButtons.Left)
            {
                if (InteractiveMode == InteractiveMode.Info)
                {
                    try
                    {
                        // Try to generate a tool tip
                        tryGenerateToolTip(e);
                    }
                    catch (Exception ex)
                    {
                        CoreFormsShared.ErrorMessageBox("Cannot retrieve information for the specified cell. More information:" +
                            Environment.NewLine + Environment.NewLine + ex.Message);
                    }
                }
            }

            // Base handling runs last so Pan mode still records its start point.
            base.OnMouseDown(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            m_toolTip.Hide(this);
        }

        #endregion

        #region Private Methods

        private void tryGenerateToolTip(MouseEventArgs e)
        {
            int cellX, cellY, cellId;
            FileVizMapTooltipInfo info;

            // Compute the screen point for the tool tip
            Point sampleScreenPt = new Point(e.Location.X + 20, e.Location.Y);

            // Convert the screen point to image space
            cellX = (int)(Extent.X + e.X / Extent.Zoom);
            // Pointer to cell: with Extent.X 100, Zoom 2 and a click at x 50, cellX is 100 + 50 /
            // 2 = 125.
            cellY = (int)(Extent.Y + e.Y / Extent.Zoom);

            // Check bounds
            if (cellX < 0 || cellX >= Bitmap.Width || cellY < 0 || cellY >= Bitmap.Height)
            {
                // Clicks outside the image produce no tool tip.
                return;

            }

            // Compute cell id
            cellId = cellY * Bitmap.Width + cellX;

            // Get the value
            using (Dataset gdalDataset = Gdal.Open(FileName, Access.GA_ReadOnly))
            using (Band gdalBand = gdalDataset.GetRasterBand(1))
            {
                double[] buffer = new double[1];
                double noDataValue = Spatial.GetNoDataValue(gdalBand);
                // One cell is read as a double whatever the band's type, opening and closing the
                // dataset on every click.
                gdalBand.ReadRaster(cellX, cellY, 1, 1, buffer, 1, 1, 0, 0);

                // Generate values
                info = this.BuildToolTipInfo(buffer[0], noDataValue, cellX, cellY, cellId);
                var sb = this.GenerateToolTipString(info);

                // Show the tool tip
                m_toolTip.ToolTipTitle = info.Title;
                m_toolTip.Show(sb, this, sampleScreenPt);
            }
        }

        /// <summary>
        /// The legend is chosen in order: no-data match, then a keyed lookup, otherwise a range
        /// lookup; "&lt;Not Found&gt;" means the colorizer has no matching entry. Names come from
        /// the custom-ID raster at the same cell.
        /// </summary>
        private FileVizMapTooltipInfo BuildToolTipInfo(double value, double noDataValue, int x, int y, int id)
        {
            string displayValue, rawValue, legend;
            string[] names;

            // Value
            displayValue = value.ToString();
            // The "R" format gives a string that parses back to the same double, whereas the
            // default format may drop digits.
            rawValue = value.ToString("R");

            // Legend
            if (Spatial.CompareValueToNoDataValue(value, noDataValue))
            {
                legend = "<No Data>";
            }
            else if (m_colorizer is RasterColorizerKeyed)
            {
                // A keyed lookup is only attempted for non-NaN values within int range; other
                // values get a fixed message.
                if (double.IsNaN(value) || value < int.MinValue || value > int.MaxValue)
                {
                    legend = "Value not valid for a categorical legend";
                }
                else
                {
                    var check = ((RasterColorizerKeyed)m_colorizer).GetColorKeyed(value);

                    if (check == null)
                    {
                        legend = "<Not Found>";
                    }
                    else
                    {
                        legend = check.LegendText;
                    }
                }
            }
            else
            {
                // Any colorizer that is not keyed is treated as a range colorizer here.
                var check = ((RasterColorizerRange)m_colorizer).GetColorRange(value);

                if (check == null)
                {
                    legend = "<Not Found>";
                }
                else
                {
                    legend = check.LegendText;
                }
            }

            // Names
            names = this.GetNameList(x, y);

            // Name 1
            string name1Display;

            if (names[0] == null)
            {
                name1Display = null;
            }
            else
            {
                // Display names are only looked up when a name was found, which guarantees
                // getNameList has already filled m_lookupDataSheet.
                DataSheetColumn c = m_lookupDataSheet.Columns[Descriptor.CustomIdLookupDatasheetNameColumnName];
                name1Display = c.DisplayName;
            }

            // Name 2
            string name2Display;

            if (names[1] == null)
            {
                name2Display = null;
            }
            else
            {
                DataSheetColumn c = m_lookupDataSheet.Columns[Descriptor.CustomIdLookupDatasheetName2ColumnName];
                name2Display = c.DisplayName;
            }

            // Info block
            var i = new FileVizMapTooltipInfo(legend, displayValue, rawValue, names[0], name1Display, names[1], name2Display, x, y, id);
            return i;
        }

        private string GenerateToolTipString(FileVizMapTooltipInfo info)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("Value: {0}", info.Value);
            sb.AppendLine();

            if (info.Name1 != null)
            {
                sb.AppendFormat("{0}: {1}", info.Name1Display, info.Name1);
                sb.AppendLine();
            }

            if (info.Name2 != null)
            {
                sb.AppendFormat("{0}: {1}", info.Name2Display, info.Name2);
                sb.AppendLine();
            }

            // Row, column and id are shown one-based, e.g. cell (125, 10) in a 300-wide image has
            // zero-based id 10 * 300 + 125 = 3125 and shows Id 3126.
            sb.AppendFormat("Row: {0}", info.PixelY + 1);
            sb.AppendLine();
            sb.AppendFormat("Column: {0}", info.PixelX + 1);

            sb.AppendLine();
            sb.AppendFormat("Id: {0}", info.Id + 1);

            // The raw value appears only while Control alone is held, since the test compares
            // against Keys.Control exactly.
            if (ModifierKeys == Keys.Control)
            {
                sb.AppendLine();
                sb.AppendFormat("Raw Value: {0}", info.RawValue);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns two slots, both null when no custom-ID raster is configured or the cell has no
        /// usable ID.
        /// </summary>
        private string[] GetNameList(int x, int y)
        {
            if (Descriptor.CustomIdRasterDatasheetName != null)
            {
                int? customId = getCustomId(x, y);

                if (customId.HasValue)
                {
                    return getNameList(customId.Value);
                }
            }

            return new string[2];
        }

        private string[] getNameList(int id)
        {
            string[] names = new string[2];

            // Build lookup data view
            if (m_lookupDataView == null)
            {
                // The lookup view is built once, on first use, and Find below searches it by ID.
                FileVizUtils.CreateCustomIdLookupView(Scenario, Descriptor, ref m_lookupDataSheet, ref m_lookupDataView, null);
            }

            // Find row
            int pos = m_lookupDataView.Find(id);

            // Build lookup view
            if (pos != -1)
            {
                if (Descriptor.CustomIdLookupDatasheetNameColumnName != null)
                {
                    // Name 1
                    names[0] = Convert.ToString(m_lookupDataView[pos][Descriptor.CustomIdLookupDatasheetNameColumnName]);
                }

                // Each name is filled only when its column is configured and a row matched;
                // otherwise that slot stays null and its tool tip line is omitted.
                if (Descriptor.CustomIdLookupDatasheetName2ColumnName != null)
                {
                    // Name 2
                    names[1] = Convert.ToString(m_lookupDataView[pos][Descriptor.CustomIdLookupDatasheetName2ColumnName]);
                }
            }

            return names;
        }

        private int? getCustomId(int x, int y)
        {
            // The custom-ID raster is read at the same x and y as the displayed raster, so both
            // rasters are expected to share dimensions.
            string fileName = FileVizUtils.GetCustomIdRasterFileName(Scenario, Descriptor, null);

            if (fileName == null)
            {
                CoreShared.ThrowDataException("Custom ID: No data available for datasheet: {0}", Descriptor.CustomIdRasterDatasheetName);
            }

            using (Dataset gdalDataset = Gdal.Open(fileName, Access.GA_ReadOnly))
            using (Band gdalBand = gdalDataset.GetRasterBand(1))
            {
                double[] buffer = new double[1];
                gdalBand.ReadRaster(x, y, 1, 1, buffer, 1, 1, 0, 0);

                // NaN or values outside int range are treated as having no custom ID.
                if (double.IsNaN(buffer[0]) || buffer[0] > int.MaxValue || buffer[0] < int.MinValue)
                {
                    return null;
                }

                else
                {
                    // Convert.ToInt32 rounds to the nearest integer with ties to even, e.g. 2.5
                    // becomes 2.
                    return Convert.ToInt32(buffer[0]);
                }
            }
        }

        private Bitmap LoadBitmap(string fileName, string bitmapName)
        {
            Spatial.Init();

            using (Dataset gdalDataset = Gdal.Open(fileName, Access.GA_ReadOnly))
            using (Band gdalBand = gdalDataset.GetRasterBand(1))
            {
                // Dimensions
                int width = gdalBand.XSize;
                int height = gdalBand.YSize;

                // Create bitmap
                int[] imageData = new int[width * height];
                // The read buffer holds at most 400 rows, bounding memory for tall rasters.
                double[] readData = new double[width * 400];
                var pin = System.Runtime.InteropServices.GCHandle.Alloc(imageData, System.Runtime.InteropServices.GCHandleType.Pinned);
                // The bitmap draws directly on the pinned int array with a stride of width * 4, so
                // each int written into imageData is one ARGB pixel.
                var bitmap = new Bitmap(width, height, width * 4, PixelFormat.Format32bppArgb, pin.AddrOfPinnedObject());

                // Load data
                int curRow = 0;

                // The band's no-data value is given to the colorizer before any pixel is colored.
                m_colorizer.NoDataValue = Spatial.GetNoDataValue(gdalBand);

                while (curRow < height)
                {
                    int actualRowCount = 400;

                    // The last block is shortened, e.g. a height of 1000 is read as 400, 400 and
                    // 200 rows.
                    if (curRow + actualRowCount > height)
                    {
                        actualRowCount = height - curRow;
                    }

                    gdalBand.ReadRaster(0, curRow, width, actualRowCount, readData, width, actualRowCount, 0, 0);
                    copyRasterBandDataToArray(imageData, readData, actualRowCount, curRow, width);
                    curRow += actualRowCount;
                }

                // Create final bitmap
                Bitmap clone = CloneBitmap(bitmap);

                clone.Save(bitmapName);
                bitmap.Dispose();
                // The pin is freed only after the bitmap using its memory is disposed.
                pin.Free();

                return clone;
            }
        }

        private void copyRasterBandDataToArray(int[] buf, double[] vals, int rows, int offset, int cols)
        {
            for (int row = 0; row < rows; row++)
            {
                for (int col = 0; col < cols; col++)
                {
                    // offset is the block's first image row, e.g. in a 300-wide image, block row 2
                    // column 5 starting at row 400 reads vals[605] and writes buf[402 * 300 + 5].
                    int pixelOffset = row + offset;
                    double pixelValue = vals[row * cols + col];
                    buf[pixelOffset * cols + col] = m_colorizer.GetColorArgb(pixelValue);
                }
            }
        }

        private static Bitmap CloneBitmap(Image b)
        {
            // The copy is 24-bit RGB, so the alpha channel of the colored pixels is not kept.
            Bitmap clone = new Bitmap(b.Width, b.Height, PixelFormat.Format24bppRgb);

            using (Graphics gr = Graphics.FromImage(clone))
            {
                gr.DrawImage(b, new Rectangle(0, 0, b.Width, b.Height));
            }

            return clone;
        }

        #endregion
    }

    #endregion
}
