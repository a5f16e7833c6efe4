using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace PelbeRex.Apex.Forms
{
    /// <summary>
    /// Owns its GraphicsPath and disposes it, so callers must dispose each line when done with it.
    /// </summary>
    public class ConnectorLine: System.IDisposable
    {
        private bool m_IsSelected;
        private bool m_Disposed;
        private Color m_LineColor = Color.Black;
        private GraphicsPath m_RenderPath = new GraphicsPath();
        private bool m_IsVisible = true;

        public ConnectorLine(Color lineColor)
        {
            this.m_LineColor = lineColor;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The flag makes repeated Dispose calls harmless.
                if (this.m_Disposed == false)
                {
                    this.m_RenderPath.Dispose();
                    this.m_Disposed = true;
                }
            }
        }

        #region Public Methods

        /// <summary>
        /// Gets or sets the render path of the line.
        /// </summary>
        public GraphicsPath RenderPath
        {
            get { return this.m_RenderPath; }
            // The line takes over the assigned path and disposes it later; the path it replaces is
            // not disposed here.
            set { this.m_RenderPath = value; }
        }

        /// <summary>
        /// Gets or sets the color of the line.
        /// </summary>
        public Color LineColor
        {
            get { return this.m_LineColor; }
            set { this.m_LineColor = value; }
        }

        /// <summary>
        /// Gets or sets whether the line is visible.
        /// </summary>
        public bool IsVisible
        {
            get { return this.m_IsVisible; }
            set { this.m_IsVisible = value; }
        }

        /// <summary>
        /// Gets or sets whether or not the line is selected.
        /// </summary>
        public bool IsSelected
        {
            get { return this.m_IsSelected; }
            set { this.m_IsSelected = value; }
        }

        /// <summary>
        /// Adds a line segment.
        /// </summary>
        public void AddLineSegment(int x1, int y1, int x2, int y2)
        {
            this.m_RenderPath.AddLine(x1, y1, x2, y2);
        }

        /// <summary>
        /// Draws an ellipse using a rectangle to bound its extents.
        /// </summary>
        public void AddEllipse(Rectangle bounds)
        {
            this.m_RenderPath.AddEllipse(bounds);
        }
        
        /// <summary>
        /// Clones the render path.
        /// </summary>
        public GraphicsPath CloneRenderPath()
        {
            // Returns an independent copy, so the caller owns and must dispose the result while
            // the line keeps its own path.
            return (GraphicsPath)this.m_RenderPath.Clone();
        }

        /// <summary>
        /// Renders the line.
        /// </summary>
        public void Render(Graphics g)
        {
            // A negative width is passed through to the Pen as given.
            using (Pen pen = new Pen(this.m_LineColor, -1))
            {
                g.DrawPath(pen, this.m_RenderPath);
            }
        }

        /// <summary>
        /// Adds an arrow head based on the last down pair of points.
        /// </summary>
        /// <remarks>
        /// This function infers the direction of the arrow head based on the last two poitns.
        /// It assumes that succeeding points represent adjoining line segments (not diagonal).
        /// </remarks>
        public void AddArrowSegments(int arrowHeadX, int arrowHeadY)
        {
            // Requires at least two points in the path, otherwise indexing throws.
            int n = this.RenderPath.PathPoints.Count();
            PointF last = this.RenderPath.PathPoints[n - 1];
            PointF lastMinusOne = this.RenderPath.PathPoints[n - 2];

            BoxArrowDiagramArrowDirection direction;

            // Equal Y is taken as horizontal; any other pair is treated as vertical, so a diagonal
            // last segment is classed only by its Y change.
            if (last.Y == lastMinusOne.Y)
            {
                if (last.X > lastMinusOne.X)
                {
                    direction = BoxArrowDiagramArrowDirection.LeftToRight;
                }
                else
                {
                    direction = BoxArrowDiagramArrowDirection.RightToLeft;
                }
            }
            else
            {
                if (last.Y > lastMinusOne.Y)
                {
                    direction = BoxArrowDiagramArrowDirection.TopToBottom;
                }
                else
                {
                    direction = BoxArrowDiagramArrowDirection.BottomToTop;
                }
            }

            this.AddArrowSegments(arrowHeadX, arrowHeadY, direction);
        }

        /// <summary>
        /// Adds an arrow head of the specified direction.
        /// </summary>
        public void AddArrowSegments(int x, int y, BoxArrowDiagramArrowDirection direction)
        {
            // The head tip sits one pixel back from the given point, e.g. LeftToRight at x=100
            // puts the tip at 99 with barbs to (95, y-4) and (95, y+4), leaving the tip clear of
            // the target edge.
            if (direction == BoxArrowDiagramArrowDirection.LeftToRight)
            {
                int h = x - 1;
                this.AddLineSegment(h, y, h - 4, y - 4);
                this.AddLineSegment(h, y, h - 4, y + 4);
            }
            else if (direction == BoxArrowDiagramArrowDirection.RightToLeft)
            {
                int h = x + 1;
                this.AddLineSegment(h, y, h + 4, y - 4);
                this.AddLineSegment(h, y, h + 4, y + 4);
            }
            else if (direction == BoxArrowDiagramArrowDirection.TopToBottom)
            {
                int h = y - 1;
                this.AddLineSegment(x, h, x - 4, h - 4);
                this.AddLineSegment(x, h, x + 4, h - 4);
            }
            else if (direction == BoxArrowDiagramArrowDirection.BottomToTop)
            {
                int h = y + 1;
                this.AddLineSegment(x, h, x - 4, h + 4);
                this.AddLineSegment(x, h, x + 4, h + 4);
            }
            else if (direction == BoxArrowDiagramArrowDirection.Southeast)
            {
                this.AddLineSegment(x, y, x - 5, y);
                this.AddLineSegment(x, y, x, y - 5);
            }
            else if (direction == BoxArrowDiagramArrowDirection.Northeast)
            {
                this.AddLineSegment(x, y, x - 5, y);
                this.AddLineSegment(x, y, x, y + 5);
            }
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            this.Dispose( true);
            System.GC.SuppressFinalize(this);
        }

        #endregion
    }
}
