/*
 * Holds a view's X and Y position and its zoom factor as floats; X and Y are stored without any
 * check.
 */
namespace PelbeRex.Core.Forms
{
    internal class Extent
    {
        #region Private members

        private float m_X;
        private float m_Y;
        private float m_Zoom;

        #endregion

        #region Constructors

        public Extent(float x, float y, float zoom)
        {
            // Assignments go through the properties, so the zoom replacement below also applies to
            // the constructor's argument.
            this.X = x;
            this.Y = y;
            this.Zoom = zoom;
        }

        #endregion

        #region Public properties

        public float X
        {
            get { return m_X; }
            set { m_X = value;  }
        }
        
        public float Y
        {
            get { return m_Y; }
            set { m_Y = value; }
        }
        
        public float Zoom
        {
            get { return m_Zoom; }
            set
            {
                m_Zoom = value;

                // When CompareDoublesEqual(m_Zoom, 0.0, 1e-8) returns true, 1e-8F is stored in
                // place of the assigned value.
                if (Core.MathUtilities.CompareDoublesEqual(m_Zoom, 0.0, 1e-8))
                {
                    m_Zoom = 1e-8F;
                }
            }
        }

        #endregion
    }
}
