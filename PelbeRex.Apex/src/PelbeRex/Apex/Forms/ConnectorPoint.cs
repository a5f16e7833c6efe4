namespace PelbeRex.Apex.Forms
{
    /// <summary>
    /// A positional point.
    /// </summary>
    /// <remarks>
    /// This structure defines a point in Cartesian space where lines should be
    /// drawn on the edge of a shape. This can be used alone or with a 
    /// collection to describe multiple points along a edge.
    /// This class also count lines in order to provide a smart use of
    /// connector points where lines should not overlap each other.
    /// </remarks>
    public class ConnectorPoint
    {
        /// <summary>
        /// Position is fixed at construction, so moving a shape means rebuilding its points instead
        /// of updating them.
        /// </summary>
        private readonly int m_X;
        private readonly int m_Y;
        /// <summary>
        /// Usage counter that callers increment to spread lines across an edge; nothing here bounds
        /// it or keeps it non-negative.
        /// </summary>
        private int m_Count;

        /// <summary>
        /// Initializes this instance based on points.
        /// </summary>
        public ConnectorPoint(int x, int y)
        {
            this.m_X = x;
            this.m_Y = y;
        }

        /// <summary>
        /// Gets X coordinate of this point.
        /// </summary>
        /// <value>X coordinate.</value>
        public int X
        {
            get { return this.m_X; }
        }

        /// <summary>
        /// Gets Y coordinate of this point.
        /// </summary>
        /// <value>Y coordinate.</value>
        public int Y
        {
            get { return this.m_Y; }
        }

        /// <summary>
        /// Gets or sets the count of lines that this connector point encompasses.
        /// </summary>
        /// <value>Count of connectors.</value>
        public int Count
        {
            get { return m_Count; }
            set { m_Count = value; }
        }
    }
}
