using System.Diagnostics.CodeAnalysis;

namespace PelbeRex.Apex.Forms
{
    /// <summary>
    /// Encapsulates drop data for a <see cref="Diagram" />.
    /// </summary>
    public class DiagramDropData
    {
        /// <summary>
        /// Held only as a reference; the diagram is not copied or owned, so its lifetime stays with
        /// the caller.
        /// </summary>
        private readonly Diagram m_sourceDiagram;

        #region Constructors

        /// <summary>
        /// Creates a <see cref="DiagramDropData" /> object.
        /// </summary>
        /// <param name="sourceDiagram">
        /// The <see cref="Diagram" /> that originated the drop.
        /// </param>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public DiagramDropData(Diagram sourceDiagram)
        {
            // No null check, so a drop can carry a null source and readers of SourceDiagram must
            // allow for it.
            m_sourceDiagram = sourceDiagram;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the <see cref="Diagram" /> which originated the drop.
        /// </summary>
        public Diagram SourceDiagram
        {
            get{ return m_sourceDiagram; }
        }

        #endregion
    }
}
