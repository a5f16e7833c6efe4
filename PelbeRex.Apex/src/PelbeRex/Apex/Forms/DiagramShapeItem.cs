using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace PelbeRex.Apex.Forms
{
    /// <summary>
    /// Encapsulates an item in a <see cref="DiagramShape" /> object.
    /// </summary>
    public class DiagramShapeItem : IDisposable
    {
        #region Constructors

        /// <summary>
        /// Creates a <see cref="DiagramShapeItem" /> object.
        /// </summary>
        /// <param name="text">
        /// The text of the diagram shape item.
        /// </param>
        public DiagramShapeItem(string text)
        {
            // Text is fixed at construction; there is no setter, so a new item is needed to change
            // it.
            m_text = text;
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Disposes the object and releases resources.
        /// </summary>
        /// <param name="disposing">
        /// Determines if object is being disposed or finalized.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !m_disposed)
            {
                // Both brushes are owned by the item and replaced by the colour setters;
                // m_disposed keeps a second call from freeing them again.
                m_backgroundBrush.Dispose();
                m_foregroundBrush.Dispose();

                m_disposed = true;
            }
        }

        /// <summary>
        /// Disposes the object and releases all resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the text corresponding to the shape item.
        /// </summary>
        public string Text
        {
            get
            {
                return m_text;
            }
        }

        /// <summary>
        /// Gets and sets the alignment of the shape item.
        /// </summary>
        public DiagramAlignment Alignment
        {
            get
            {
                return m_alignment;
            }
            set
            {
                m_alignment = value;
                // Rendering uses the cached StringAlignment, so set alignment through this
                // property; the field defaults to Near (Left).
                m_alignmentValue = TextHelper.ToStringAlignment(value);
            }
        }

        /// <summary>
        /// Gets and sets the foreground color for the shape item.
        /// </summary>
        public Color ForegroundColor
        {
            get
            {
                // ForegroundColor is stored in m_backgroundBrush and SelectedForegroundColor in
                // m_foregroundBrush; DrawText picks between the two by selection.
                return m_backgroundBrush.Color;
            }
            set
            {
                m_backgroundBrush.Dispose();
                m_backgroundBrush = new SolidBrush(value);
            }
        }

        /// <summary>
        /// Gets and sets the selected foreground color for the shape item.
        /// </summary>
        public Color SelectedForegroundColor
        {
            get
            {
                return m_foregroundBrush.Color;
            }
            set
            {
                m_foregroundBrush.Dispose();
                m_foregroundBrush = new SolidBrush(value);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Renders the shape item onto a drawing surface.
        /// </summary>
        /// <param name="g">
        /// The drawing surface.
        /// </param>
        /// <param name="rc">
        /// The bounds where the item is to be rendered.
        /// </param>
        /// <param name="selected">
        /// The selected state of the item.
        /// </param>
        public virtual void Render(Graphics g, Rectangle rc, bool selected)
        {
            DrawText(g, rc, selected);
        }

        /// <summary>
        /// Copies the shape item.
        /// </summary>
        /// <returns>
        /// A <see cref="DiagramShapeItem" /> object representing a copy of the
        /// shape item.
        /// </returns>
        public virtual DiagramShapeItem Copy()
        {
            return BaseCopy();
        }

        #endregion

        #region Private Methods

        private void DrawText(Graphics g, Rectangle rc, bool selected)
        {
            StringFormat sf = new StringFormat
            {
                Alignment = m_alignmentValue,
                LineAlignment = StringAlignment.Center,
                Trimming = StringTrimming.EllipsisCharacter,
                FormatFlags = StringFormatFlags.NoWrap
            };

            // Draw the text
            Brush brush = selected ? m_foregroundBrush : m_backgroundBrush;
            // Uses the system dialog font, not the palette font used for titles, so item and title
            // text can differ in face and size.
            g.DrawString(m_text, SystemFonts.DialogFont, brush, rc, sf);
            sf.Dispose();
        }

        #endregion

        #region Private Members

        private bool m_disposed;
        private readonly string m_text;
        private DiagramAlignment m_alignment;
        private StringAlignment m_alignmentValue;

        private SolidBrush m_backgroundBrush = new SolidBrush(Color.Black);
        private SolidBrush m_foregroundBrush = new SolidBrush(Color.Black);

        #endregion

        private DiagramShapeItem BaseCopy()
        {
            // Alignment is not copied, so the copy aligns to Near whatever the source used.
            return new DiagramShapeItem(Text)
            {
                ForegroundColor = ForegroundColor,
                SelectedForegroundColor = SelectedForegroundColor
            };
        }
    }
}
