using System;

namespace PelbeRex.Apex.Forms
{
    /// <summary>
    /// Encapsulates the event when the mouse is down on a <see cref="DiagramShape" />.
    /// </summary>
    public class DiagramMouseEventArgs : System.EventArgs
    {

        #region Internal Constructors

        internal DiagramMouseEventArgs(DiagramShape shape)
        {

            // Stored as given, null included; the field is internal so code in the assembly can
            // swap the shape after construction.
            this.shape = shape;

        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The <see cref="DiagramShape" /> at the time the mouse was pressed.
        /// </summary>
        /// <value>
        /// Read-only.
        /// </value>
        public DiagramShape Shape
        {
            get
            {
                return shape;
            }
        }

        #endregion

        #region Private Variables

        /// <summary>
        /// Internal rather than private so the assembly can reuse one args object; the Shape
        /// property stays read-only to outside callers.
        /// </summary>
        internal DiagramShape shape;

        #endregion

    }
}
