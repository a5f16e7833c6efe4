using System.Windows.Forms;

namespace PelbeRex.Apex.Forms
{
    /// <summary>
    /// Encapsulates drag-and-drop events for a <see cref="Diagram" />.
    /// </summary>
    public class DiagramDragEventArgs : System.EventArgs
    {

        #region Constructors

        internal DiagramDragEventArgs(Diagram sourceDiagram)
        {
            // The source diagram is fixed for the life of the args; Handled and Effect are the
            // only values a handler can change.
            m_sourceDiagramControl = sourceDiagram;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets and sets an indicator whether the drag event has been handled.
        /// </summary>
        public bool Handled
        {
            get
            {
                return m_handled;
            }
            set
            {
                m_handled = value;
            }
        }

        /// <summary>
        /// Gets and sets the drag-drop effect.
        /// </summary>
        public DragDropEffects Effect
        {
            get
            {
                return m_effect;
            }
            set
            {
                m_effect = value;
            }
        }

        /// <summary>
        /// Gets the <see cref="Diagram" /> where the event occurred.
        /// </summary>
        public Diagram SourceDiagramControl
        {
            get
            {
                return m_sourceDiagramControl;
            }
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Starts false and DragDropEffects.None (zero), so a handler that does nothing leaves the
        /// drag unhandled and refused.
        /// </summary>
        private bool m_handled;
        private DragDropEffects m_effect;
        private readonly Diagram m_sourceDiagramControl;

        #endregion
    }
}
