/*
 * Builds evenly spaced connector points along the four edges of a box shape from its base-class
 * Bounds. The constructor stores the per-edge counts and fills the four point collections at once.
 * CreateConnectorPoints rebuilds them from the current Bounds, so it has to be called again after
 * the box moves or resizes, because each point holds fixed coordinates. ResetConnectorPoints
 * zeroes each point's line count without moving it. Row and Column are only stored and play no
 * part in the geometry.
 */
namespace PelbeRex.Apex.Forms
{
    /// <summary>
    /// A box-shaped box that may be linked to other shapes.
    /// </summary>
    public class BoxDiagramShape: DiagramShape
    {
        private int m_Row;
        private int m_Column;
        /// <summary>
        /// There is one collection per edge; they are cleared and refilled in place, never
        /// replaced, so references taken from the getters stay valid.
        /// </summary>
        private readonly ConnectorPointCollection m_LeftConnectorPoints = new ConnectorPointCollection();
        private readonly ConnectorPointCollection m_RightConnectorPoints = new ConnectorPointCollection();
        private readonly ConnectorPointCollection m_TopConnectorPoints = new ConnectorPointCollection();
        private readonly ConnectorPointCollection m_BottomConnectorPoints = new ConnectorPointCollection();
        /// <summary>
        /// These defaults are always overwritten by the constructor. The vertical count places
        /// points on the left and right edges, and the horizontal count places them on the top and
        /// bottom.
        /// </summary>
        private int m_HorizontalConnectorCount = 5;
        private int m_VerticalConnectorCount = 5;
        private bool m_IsStatic;

        /// <summary>
        /// Both counts must be nonzero because CreateConnectorPointsInternal divides the bounds by
        /// them; a negative count yields no points on those edges.
        /// </summary>
        public BoxDiagramShape(int verticalConnectorCount, int horizontalConnectorCount)
        {
            this.Initialize(verticalConnectorCount, horizontalConnectorCount);

        }

        /// <summary>
        /// Gets or sets the row position.
        /// </summary>
        public int Row
        {
            get { return this.m_Row; }
            set { this.m_Row = value; }
        }

        /// <summary>
        /// Gets or sets the column position.
        /// </summary>
        public int Column
        {
            get { return this.m_Column; }
            set { this.m_Column = value; }
        }

        /// <summary>
        /// Gets the left connector points.
        /// </summary>
        public ConnectorPointCollection LeftConnectorPoints
        {
            get { return this.m_LeftConnectorPoints; }
        }

        /// <summary>
        /// Gets the right connector points.
        /// </summary>
        public ConnectorPointCollection RightConnectorPoints
        {
            get { return this.m_RightConnectorPoints; }
        }

        /// <summary>
        /// Gets the top connector points.
        /// </summary>
        public ConnectorPointCollection TopConnectorPoints
        {
            get { return this.m_TopConnectorPoints; }
        }

        /// <summary>
        /// Gets the bottom connector points.
        /// </summary>
        public ConnectorPointCollection BottomConnectorPoints
        {
            get { return this.m_BottomConnectorPoints; }
        }

        /// <summary>
        /// Gets or sets whether the shape is static.
        /// </summary>
        public bool IsStatic
        {
            get { return m_IsStatic; }
            set { m_IsStatic = value; }
        }

        /// <summary>
        /// Creates the connector points.
        /// </summary>
        public void CreateConnectorPoints()
        {
            this.CreateConnectorPointsInternal();
        }

        /// <summary>
        /// Resets the connector points.
        /// </summary>
        public void ResetConnectorPoints()
        {
            this.ResetConnectorPointsInternal();
        }

        private void Initialize(int verticalConnectorCount, int horizontalConnectorCount)
        {
            this.m_VerticalConnectorCount = verticalConnectorCount;
            this.m_HorizontalConnectorCount = horizontalConnectorCount;

            this.CreateConnectorPoints();
        }

        private void CreateConnectorPointsInternal()
        {
            this.m_LeftConnectorPoints.Clear();
            this.m_RightConnectorPoints.Clear();

            // Integer division splits the height into equal slots and centers a point in each.
            // With Y=20, Height=50 and count 5, the slot is 10, the offset is 5, and y comes out
            // as 25, 35, 45, 55, 65; any remainder pixels are left below the last slot.
            int connectorHeight = this.Bounds.Height / this.m_VerticalConnectorCount;
            int centerOffset = connectorHeight / 2;

            for (int i = 0; i < this.m_VerticalConnectorCount; i++)
            {
                int y = this.Bounds.Y + (i * connectorHeight) + centerOffset;

                this.m_LeftConnectorPoints.Add(new ConnectorPoint(this.Bounds.X, y));
                // Left points sit on Bounds.X and right points on X + Width, so each left/right
                // pair shares the same y.
                this.m_RightConnectorPoints.Add( new ConnectorPoint( this.Bounds.X + this.Bounds.Width, y));
            }

            this.m_TopConnectorPoints.Clear();
            this.m_BottomConnectorPoints.Clear();

            // The same slotting applies across the width: X=10, Width=100 and count 5 give x = 20,
            // 40, 60, 80, 100.
            int connectorWidth = this.Bounds.Width / this.m_HorizontalConnectorCount;
            int middleOffset = connectorWidth / 2;

            for (int i = 0; i < this.m_HorizontalConnectorCount; i++)
            {
                int x = this.Bounds.X + (i * connectorWidth) + middleOffset;

                this.m_TopConnectorPoints.Add(new ConnectorPoint(x, Bounds.Top));
                this.m_BottomConnectorPoints.Add( new ConnectorPoint( x, Bounds.Top + Bounds.Height));
            }
        }

        private void ResetConnectorPointsInternal()
        {
            // This indexes by the stored counts, so each collection must still hold at least that
            // many points, as CreateConnectorPointsInternal leaves it; removing points through the
            // public getters would make the indexer throw ArgumentOutOfRangeException.
            for (int i = 0; i < this.m_VerticalConnectorCount; i++)
            {
                this.m_LeftConnectorPoints[i].Count = 0;
                this.m_RightConnectorPoints[i].Count = 0;
            }

            for (int i = 0; i < this.m_HorizontalConnectorCount; i++)
            {
                this.m_TopConnectorPoints[i].Count = 0;
                this.m_BottomConnectorPoints[i].Count = 0;
            }
        }
    }
}
