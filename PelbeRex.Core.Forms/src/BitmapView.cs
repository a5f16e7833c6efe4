using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    #region Internal Types

    /// <summary>
    /// Bitmap view.
    /// </summary>
    /// <remarks>
    /// This is the base class for visualizations that use a bitmap as the data model.
    /// </remarks>
    internal abstract class BitmapView : Control
    {
        #region Private Variables

        private FileVizDescriptor m_descriptor;
        private Scenario m_scenario;
        /// <summary>
        /// Null means no reference iteration was given.
        /// </summary>
        private int? m_iteration;
        private int? m_timestep;
        private Bitmap m_bitmap;
        private string m_fileName;
        private InteractiveMode m_interactiveMode;

        private Rectangle m_rectClient = Rectangle.Empty;
        private Rectangle m_rectBorder = Rectangle.Empty;
        private Point m_panStart = Point.Empty;
        private readonly Color m_whiteColor = Color.White;
        /// <summary>
        /// A stock system pen, so it must never be disposed here.
        /// </summary>
        private readonly Pen m_borderPen = Pens.LightSteelBlue;

        /// <summary>
        /// X and Y are the top-left of the visible area in bitmap pixels; Zoom is screen pixels per
        /// bitmap pixel.
        /// </summary>
        private Extent m_extent = new Extent(0, 0, 1);
        private EventHandler<ExtentEventArgs> PanCompleteEvent;

        #endregion

        #region Public Variables

        /// <summary>
        /// Nearest neighbour keeps each raster cell a solid block when zoomed in, rather than
        /// blending colours across cell edges.
        /// </summary>
        public InterpolationMode InterpolationMode = InterpolationMode.NearestNeighbor;

        #endregion

        #region Constructor
        /// <summary>
        /// Constructor to create a bitmap view.
        /// </summary>
        /// <param name="descriptor">File visualization descriptor.</param>
        /// <param name="scenario">Scenario.</param>
        /// <param name="iteration">Reference iteration.</param>
        /// <param name="timestep">Reference timestep.</param>
        public BitmapView(FileVizDescriptor descriptor, Scenario scenario, int? iteration, int? timestep)
        {
            DoubleBuffered = true;

            Descriptor = descriptor;
            Scenario = scenario;
            Iteration = iteration;
            Timestep = timestep;
        }

        #endregion

        #region Events

        /// <summary>
        /// Event handler for events that occur when the user has finished panning
        /// the view by clicking and dragging.
        /// </summary>
        public event EventHandler<ExtentEventArgs> PanComplete
        {
            add
            {
                EventHandler<ExtentEventArgs> h;
                EventHandler<ExtentEventArgs> initial;

                // Lock-free subscribe: retry until no other thread has swapped the delegate
                // between the read and the exchange.
                do
                {
                    h = PanCompleteEvent;
                    initial = (EventHandler<ExtentEventArgs>)Delegate.Combine(h, value);
                }
                while (System.Threading.Interlocked.CompareExchange(ref PanCompleteEvent, initial, h) != h);
            }
            remove
            {
                EventHandler<ExtentEventArgs> h;
                EventHandler<ExtentEventArgs> initial;

                // Same retry loop as add, so concurrent removes and adds never lose a handler.
                do
                {
                    h = PanCompleteEvent;
                    initial = (EventHandler<ExtentEventArgs>)Delegate.Remove(h, value);
                }
                while (System.Threading.Interlocked.CompareExchange(ref PanCompleteEvent, initial, h) != h);
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// File visualization descriptor.
        /// </summary>
        public FileVizDescriptor Descriptor
        {
            get { return m_descriptor; }
            set { m_descriptor = value; }
        }

        /// <summary>
        /// Scenario.
        /// </summary>
        public Scenario Scenario
        {
            get { return m_scenario; }
            set { m_scenario = value; }
        }

        /// <summary>
        /// Reference iteration.
        /// </summary>
        public int? Iteration
        {
            get { return m_iteration; }
            set { m_iteration = value; }
        }

        /// <summary>
        /// Reference timestep.
        /// </summary>
        public int? Timestep
        {
            get { return m_timestep; }
            set { m_timestep = value; }
        }

        /// <summary>
        /// Internal bitmap.
        /// </summary>
        public Bitmap Bitmap
        {
            get { return m_bitmap; }
            set { m_bitmap = value; }
        }

        /// <summary>
        /// Internal bitmap file name.
        /// </summary>
        public string FileName
        {
            get { return m_fileName; }
            set { m_fileName = value; }
        }

        /// <summary>
        /// Size of the internal bitmap.
        /// </summary>
        public Size ImageSize
        {
            // Throws when no bitmap has been loaded.
            get { return Bitmap.Size; }
        }

        /// <summary>
        /// Interactive mode.
        /// </summary>
        public InteractiveMode InteractiveMode
        {
            get { return m_interactiveMode; }
            set { m_interactiveMode = value; }
        }

        /// <summary>
        /// Extent.
        /// </summary>
        public Extent Extent
        {
            get { return m_extent; }
            // Setting the extent repaints at once; panning instead edits the field in place and
            // invalidates itself.
            set { m_extent = value; Invalidate(); }
        }

        #endregion

        #region Protected Methods

        protected override void Dispose(bool disposing)
        {
            // The bitmap belongs to this view; it is released once and the reference cleared so a
            // second Dispose does nothing.
            if (disposing && !IsDisposed && Bitmap != null)
            {
                Bitmap.Dispose();
                Bitmap = null;
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Load from file.
        /// </summary>
        /// <param name="fileName">File to load from.</param>
        public void LoadFrom(string fileName)
        {
            // The previous bitmap is released once the new one has loaded.
            Bitmap previous = Bitmap;
            Bitmap = CoreFormsShared.LoadBitmapNoLock(fileName);
            previous?.Dispose();
            Invalidate();
        }

        /// <summary>
        /// Copy bitmap to clipboard.
        /// </summary>
        public void CopyToClipboard()
        {
            Clipboard.SetImage(Bitmap);
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Called when the control is resized.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Cached for the paint routines, which read these rectangles instead of ClientSize.
            m_rectClient = new Rectangle(0, 0, ClientSize.Width, ClientSize.Height);
            // One pixel smaller because DrawRectangle draws one pixel wider and taller than the
            // given size.
            m_rectBorder = new Rectangle(0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
        }

        /// <summary>
        /// Called when the control is painted.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        /// <remarks>
        /// This method is the meat of the class. Code execution hits here when the control
        /// is redrawn. <see cref="OnPaintBackground(PaintEventArgs)"/> gets called prior to
        /// this method for painting the control's background.
        /// </remarks>
        protected override void OnPaint(PaintEventArgs e)
        {
            // Fill client rect
            e.Graphics.Clear(m_whiteColor);

            // With no bitmap only the white background and border are drawn.
            if (Bitmap != null)
            {
                // Draw bitmap
                RectangleF source = GetSourceRectangle();
                RectangleF dest = GetDestinationRectangle();
                // The Graphics settings are saved so they can be restored after the draw, even if
                // it throws.
                InterpolationMode interpMode = e.Graphics.InterpolationMode;
                CompositingMode compMode = e.Graphics.CompositingMode;
                PixelOffsetMode pixelOffsetMode = e.Graphics.PixelOffsetMode;

                try
                {
                    e.Graphics.InterpolationMode = InterpolationMode;
                    e.Graphics.CompositingMode = CompositingMode.SourceOver;
                    // Half offset aligns pixel centres so nearest-neighbour cells are not shifted
                    // by half a pixel.
                    e.Graphics.PixelOffsetMode = PixelOffsetMode.Half;
                    e.Graphics.DrawImage(Bitmap, dest, source, GraphicsUnit.Pixel);
                }
                finally
                {
                    e.Graphics.CompositingMode = compMode;
                    e.Graphics.InterpolationMode = interpMode;
                    e.Graphics.PixelOffsetMode = pixelOffsetMode;
                }
            }

            // Draw border
            e.Graphics.DrawRectangle(m_borderPen, m_rectBorder);
        }

        /// <summary>
        /// Called when the control's background is painted.
        /// </summary>
        /// <param name="pevent">Event arguments.</param>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            // Overridden to cancel the call to the base implementation
        }

        /// <summary>
        /// Called when a mouse button is pressed.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            if (e.Button == MouseButtons.Left)
            {
                if (InteractiveMode == InteractiveMode.Pan)
                {
                    // Pan
                    m_panStart = e.Location;
                }
            }
        }

        /// <summary>
        /// Called when a mouse button is released.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            if (e.Button == MouseButtons.Left)
            {
                if (InteractiveMode == InteractiveMode.Pan)
                {
                    // Pan
                    PanCompleteEvent?.Invoke(this, new ExtentEventArgs(this, m_extent));
                }
            }
        }

        /// <summary>
        /// Called when the mouse moves.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (e.Button == MouseButtons.Left)
            {
                if (InteractiveMode == InteractiveMode.Pan)
                {
                    // Point.Empty marks "no pan started"; a press exactly at 0,0 therefore does
                    // not start a pan.
                    if (m_panStart != Point.Empty)
                    {
                        // Pan
                        int dx = m_panStart.X - e.X;
                        int dy = m_panStart.Y - e.Y;

                        // Screen movement is divided by Zoom to get bitmap pixels; at Zoom 2 a
                        // 10-pixel drag moves the extent 5 cells.
                        m_extent.X += dx / m_extent.Zoom;
                        m_extent.Y += dy / m_extent.Zoom;

                        // The start point moves with each step so the next delta is incremental,
                        // not from the original press.
                        m_panStart.X = e.X;
                        m_panStart.Y = e.Y;
                        Invalidate();
                    }
                }
            }
        }

        #endregion

        #region Private Methods

        private RectangleF GetSourceRectangle()
        {
            // At Zoom 2 a 400x300 client shows a 200x150 pixel region of the bitmap starting at
            // the extent origin.
            return new RectangleF(
                m_extent.X,
                m_extent.Y,
                m_rectClient.Width / m_extent.Zoom,
                m_rectClient.Height / m_extent.Zoom);
        }

        private RectangleF GetDestinationRectangle()
        {
            return new RectangleF(
                0,
                0,
                m_rectClient.Width,
                m_rectClient.Height);
        }

        #endregion
    }

    #endregion
}
