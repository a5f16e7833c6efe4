using System;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using PelbeRex.Apex.Forms;
using DiagramTheme;


namespace PelbeRex.Apex.Forms
{
    /// <summary>
    /// Encapsulates a diagram shape in the user interface.
    /// </summary>
    public class DiagramShape : IDisposable
    {

        #region Constructors

        /// <summary>
        /// Creates a <see cref="DiagramShape" /> object.
        /// </summary>
        public DiagramShape()
            : this(Rectangle.Empty)
        {
        }

        /// <summary>
        /// Creates a <see cref="DiagramShape" /> object.
        /// </summary>
        /// <param name="bounds">
        /// The dimensions of the shape.
        /// </param>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public DiagramShape(Rectangle bounds)
        {
            // Runs before TitleHeight can be set, so TitleBounds uses the default title height of
            // 24 until bounds are set again.
            SetRectangle(bounds.X, bounds.Y, bounds.Width, bounds.Height);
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
                // Every pen and brush is owned by the shape, and each colour setter replaces it;
                // the m_disposed guard stops a second Dispose freeing them twice.
                m_shapeBorder.Dispose();
                m_backgroundBrush.Dispose();
                m_selectedBackgroundBrush.Dispose();
                m_titleBackgroundBrush.Dispose();
                m_titleSelectedBackgroundBrush.Dispose();
                m_titleTextBrush.Dispose();
                m_titleSelectedTextBrush.Dispose();
                m_itemSeparatorPen.Dispose();

                // Items are owned too and disposed with the shape, so an item must not be shared
                // with another shape that outlives this one.
                foreach (DiagramShapeItem item in m_itemCollection)
                {
                    item.Dispose();
                }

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
        /// The text that appears on the shape when it is rendered to the diagram.
        /// </summary>
        public string TitleBarText
        {
            get { return m_titleBarText; }
            set { m_titleBarText = value; }
        }

        /// <summary>
        /// Gets and sets the dimensions for the shape.
        /// </summary>
        public Rectangle Bounds
        {
            get { return m_rect; }
            // Sets the rectangle alone and leaves TitleBounds as it was; SetLocation and
            // SetDimensions keep the two in step.
            set { m_rect = value; }
        }

        /// <summary>
        /// Gets and sets the color of the shape border
        /// </summary>
        public Color BorderColor
        {
            get { return m_shapeBorder.Color; }
            // The getter reads the live pen, so the old pen is disposed only after the new colour
            // value has been passed in.
            set { m_shapeBorder.Dispose(); m_shapeBorder = new Pen(value, -1); }
        }

        /// <summary>
        /// Gets and sets the color of the shape background.
        /// </summary>
        public Color BackgroundColor
        {
            get { return m_backgroundBrush.Color; }
            set { m_backgroundBrush.Dispose(); m_backgroundBrush = new SolidBrush(value); }
        }

        /// <summary>
        /// Gets and sets the color of the shape background when shape is 
        /// selected.
        /// </summary>
        public Color SelectedBackgroundColor
        {
            get
            {
                return m_selectedBackgroundBrush.Color;
            }
            set
            {
                m_selectedBackgroundBrush.Dispose();
                m_selectedBackgroundBrush = new SolidBrush(value);
            }
        }

        /// <summary>
        /// Gets and sets the alignment of title text.
        /// </summary>
        public DiagramAlignment TitleAlignment
        {
            get
            { 
                return m_titleAlignment; 
            }
            set
            { 
                m_titleAlignment = value; 
                // The cached StringAlignment is what DrawTitle uses; the enum field alone would
                // not change rendering.
                m_titleAlignmentValue = TextHelper.ToStringAlignment(value); 
            }
        }

        /// <summary>
        /// Gets and sets the height of the title area.
        /// </summary>
        public int TitleHeight
        {
            get
            {
                return m_titleHeight;
            }
            set
            {
                // Does not refresh TitleBounds; DrawTitle and DrawItems read this field directly,
                // so rendering follows it at once.
                m_titleHeight = value;
            }
        }

        /// <summary>
        /// Gets and sets the color of the title background.
        /// </summary>
        public Color TitleBackgroundColor
        {
            get
            {
                return m_titleBackgroundBrush.Color;
            }
            set
            {
                m_titleBackgroundBrush.Dispose();
                m_titleBackgroundBrush = new SolidBrush(value);
            }
        }

        /// <summary>
        /// Gets and sets the color of the title background when shape
        /// is selected.
        /// </summary>
        public Color TitleSelectedBackgroundColor
        {
            get
            {
                return m_titleSelectedBackgroundBrush.Color;
            }
            set
            {
                m_titleSelectedBackgroundBrush.Dispose();
                m_titleSelectedBackgroundBrush = new SolidBrush(value);
            }
        }

        /// <summary>
        /// Gets and sets the color of the title text.
        /// </summary>
        public Color TitleTextColor
        {
            get
            {
                return m_titleTextBrush.Color;
            }
            set
            {
                m_titleTextBrush.Dispose();
                m_titleTextBrush = new SolidBrush(value);
            }
        }

        /// <summary>
        /// Gets and sets the color of the title text when shape
        /// is selected.
        /// </summary>
        public Color TitleSelectedTextColor
        {
            get
            {
                return m_titleSelectedTextBrush.Color;
            }
            set
            {
                m_titleSelectedTextBrush.Dispose();
                m_titleSelectedTextBrush = new SolidBrush(value);
            }
        }

        /// <summary>
        /// Gets the bounds of the shape title.
        /// </summary>
        /// <value>
        /// Read-only.
        /// </value>
        public Rectangle TitleBounds
        {
            // Refreshed only through SetRectangle, so it can lag behind after a change to Bounds
            // or TitleHeight.
            get { return m_titleRect; }
        }

        /// <summary>
        /// Gets and sets the item height.
        /// </summary>
        public int ItemHeight
        {
            get
            {
                return m_itemHeight;
            }
            set
            {
                m_itemHeight = value;
            }
        }

        /// <summary>
        /// Gets and sets the color of the item separator.
        /// </summary>
        public Color ItemSeparatorPenColor
        {
            get
            {
                return m_itemSeparatorPen.Color;
            }
            set
            {
                m_itemSeparatorPen.Dispose();
                m_itemSeparatorPen = new Pen(value, -1);
            }
        }

        /// <summary>
        /// Gets and sets whether item separators are drawn when the shape is rendered.
        /// </summary>
        public bool DrawItemSeparators
        {
            get
            {
                return m_drawItemSeparators;
            }
            set
            {
                m_drawItemSeparators = value;
            }
        }

        /// <summary>
        /// Gets the collection of items associated with the shape.
        /// </summary>
        /// <value>
        /// Read-only.
        /// </value>
        public DiagramShapeItemCollection DiagramShapeItems
        {
            get
            {
                return m_itemCollection;
            }
        }

        /// <summary>
        /// Gets and sets whether the shape is selected.
        /// </summary>
        public bool IsSelected
        {
            get { return m_selected; }
            set { m_selected = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns the text that is to be displayed when a tool tip is displayed
        /// for the shape.
        /// </summary>
        /// <returns>
        /// A string representing the text that is to be displayed when a tool tip
        /// is displayed for the shape.  
        /// </returns>
        /// <remarks>
        /// If <see langword="null"/> then a tool tip is not displayed.
        /// </remarks>
        public virtual string GetToolTipText()
        {
            return null;
        }

        /// <summary>
        /// Sets the location of the shape with respect to the diagram.
        /// </summary>
        /// <param name="x">
        /// The left-most appearance of the shape.
        /// </param>
        /// <param name="y">
        /// The top-most appearance of the shape.
        /// </param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        public void SetLocation(int x, int y)
        {
            SetRectangle(x, y, m_rect.Width, m_rect.Height);
        }

        /// <summary>
        /// Sets the dimensions of the shape.
        /// </summary>
        /// <param name="width">
        /// The width of the shape.
        /// </param>
        /// <param name="height">
        /// The height of the shape.
        /// </param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        public void SetDimensions(int width, int height)
        {
            SetRectangle(m_rect.X, m_rect.Y, width, height);
        }

        /// <summary>
        /// Adds a shape item to the collection of items associated with the shape.
        /// </summary>
        /// <param name="item">
        /// The shape item to add to the collection of items associated with the shape.
        /// </param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        public void AddDiagramItem(DiagramShapeItem item)
        {
            // No null or duplicate check; a null item makes Render and Dispose throw.
            m_itemCollection.Add(item);
        }

        /// <summary>
        /// Renders the shape onto a drawing surface.
        /// </summary>
        /// <param name="g">
        /// A <see cref="Graphics" /> object representing the drawing surface.
        /// </param>
        public virtual void Render(Graphics g)
        {
            // Order sets the z-order: background first, title and items over it, border last so
            // nothing covers the outline.
            DrawBackground(g);
            DrawTitle(g);
            DrawItems(g);
            DrawBorder(g);
        }

        /// <summary>
        /// Hit test against the shape.
        /// </summary>
        /// <param name="pt">
        /// The point to check.
        /// </param>
        /// <returns>
        /// <see langword="true"/> if the point <paramref name="pt"/> is within
        /// the bounds of the shape; otherwise <see langword="false"/>.
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        public virtual bool HitTest(Point pt)
        {
            return this.Bounds.Contains(pt);
        }

        /// <summary>
        /// Returns a copy of the shape.
        /// </summary>
        /// <returns>
        /// A <see cref="DiagramShape" /> object representing a copy of the
        /// current shape.
        /// </returns>
        public virtual DiagramShape Copy()
        {
            return BaseCopy();
        }

        #endregion

        #region Internal Methods

        internal static void CopyProperties(DiagramShape d, DiagramShape e)
        {
            // The selection state is not copied.
            e.TitleBarText = d.TitleBarText;
            e.Bounds = d.Bounds;
            e.BorderColor = d.BorderColor;
            e.BackgroundColor = d.BackgroundColor;
            e.SelectedBackgroundColor = d.SelectedBackgroundColor;
            e.TitleAlignment = d.TitleAlignment;
            e.TitleHeight = d.TitleHeight;
            e.TitleBackgroundColor = d.TitleBackgroundColor;
            e.TitleSelectedBackgroundColor = d.TitleSelectedBackgroundColor;
            e.TitleTextColor = d.TitleTextColor;
            e.TitleSelectedTextColor = d.TitleSelectedTextColor;
            e.ItemHeight = d.ItemHeight;
            e.ItemSeparatorPenColor = d.ItemSeparatorPenColor;
            e.DrawItemSeparators = d.DrawItemSeparators;
        }

        #endregion



        #region Private Methods
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        private void SetRectangle(int x, int y, int w, int h)
        {
            m_rect = new Rectangle(x, y, w, h);
            // Title rectangle takes the full width and the current title height, e.g. bounds
            // (10,20,100,80) with height 24 gives (10,20,100,24).
            m_titleRect = new Rectangle(x, y, w, m_titleHeight);
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        private void DrawBackground(Graphics g)
        {
            if (m_selected)
            {
                g.FillRectangle(m_selectedBackgroundBrush, this.Bounds);
            }
            else
            {
                g.FillRectangle(m_backgroundBrush, this.Bounds);
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        private void DrawTitle(Graphics g)
        {
            // Built from Bounds and the current title height rather than the cached TitleBounds,
            // so it is always current when drawn.
            Rectangle tr = new Rectangle(this.Bounds.X, this.Bounds.Y, this.Bounds.Width, m_titleHeight);

            if (m_selected)
            {
                g.FillRectangle(m_titleSelectedBackgroundBrush, tr);
            }
            else
            {
                g.FillRectangle(m_titleBackgroundBrush, tr);
            }

            StringFormat sf = new StringFormat();
            // Text is inset by the spacing on each side: width 100 with spacing 2 gives x+2 and
            // width 96.
            Rectangle r = new Rectangle(this.Bounds.X + m_titleSpacing, this.Bounds.Y, this.Bounds.Width - 2 * m_titleSpacing, m_titleHeight);

            sf.Alignment = m_titleAlignmentValue;
            sf.LineAlignment = StringAlignment.Center;
            sf.Trimming = StringTrimming.EllipsisCharacter;
            sf.FormatFlags = StringFormatFlags.NoWrap;

            Brush brush;
            if (m_selected)
            {
                brush = m_titleSelectedTextBrush;
            }
            else
            {
                brush = m_titleTextBrush;
            }

            // Ellipsis trimming with NoWrap keeps a long title on one line inside the title bar.
            g.DrawString(m_titleBarText, Palette.DefaultFont, brush, r, sf);
            sf.Dispose();
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        private void DrawItems(Graphics g)
        {
            // Ensure that no text rect is drawn outside of the
            // containing shape rect.

            int x = this.Bounds.X;
            // Items start below the title bar and stack down at ItemHeight steps.
            int y = this.Bounds.Y + m_titleHeight;
            int w = this.Bounds.Width;
            int h = m_itemHeight;

            for (int i = 0; i < m_itemCollection.Count; i++)
            {
                DiagramShapeItem item = m_itemCollection[i];
                Rectangle rc = new Rectangle(x, y, w, h);
                // Shrinks each item by 2 pixels per side: a 100x24 slot becomes 96x20 at
                // (x+2,y+2).
                rc.Inflate(-2, -2);

                // The first item that does not fit stops the loop, so later items are never drawn
                // even if they would be shorter.
                if (!this.Bounds.Contains(rc))
                {
                    break;
                }

                item.Render(g, rc, this.IsSelected);

                if (m_drawItemSeparators)
                {
                    // The separator is drawn along the top edge of each item slot, so the first
                    // one lies on the title bar's bottom edge.
                    g.DrawLine(m_itemSeparatorPen, this.Bounds.X, y, this.Bounds.X + this.Bounds.Width, y);
                }

                y += m_itemHeight;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        private void DrawBorder(Graphics g)
        {
            g.DrawRectangle(m_shapeBorder, this.Bounds);
        }

        #endregion

        #region Private Members
        private bool m_disposed;

        private Rectangle m_rect;
        private Pen m_shapeBorder = new Pen(Color.DarkBlue, -1);
        private SolidBrush m_backgroundBrush = new SolidBrush(Color.White);
        private SolidBrush m_selectedBackgroundBrush = new SolidBrush(Color.White);

        private string m_titleBarText = "Shape";
        private DiagramAlignment m_titleAlignment = DiagramAlignment.Center;
        private StringAlignment m_titleAlignmentValue = StringAlignment.Center;
        private int m_titleHeight = 24;
        private SolidBrush m_titleBackgroundBrush = new SolidBrush(Color.LightGray);
        private SolidBrush m_titleSelectedBackgroundBrush = new SolidBrush(Color.DarkOrange);
        private SolidBrush m_titleTextBrush = new SolidBrush(Color.White);
        private SolidBrush m_titleSelectedTextBrush = new SolidBrush(Color.White);
        private Rectangle m_titleRect = Rectangle.Empty;

        private int m_itemHeight = 24;

        private Pen m_itemSeparatorPen = new Pen(Color.LightBlue, -1);
        private bool m_drawItemSeparators = true;

        private bool m_selected;

        private readonly DiagramShapeItemCollection m_itemCollection = new DiagramShapeItemCollection();

        private readonly int m_titleSpacing = 2;

        #endregion

        private DiagramShape BaseCopy()
        {
            DiagramShape shape = new DiagramShape();
            DiagramShape.CopyProperties(this, shape);

            foreach (DiagramShapeItem shapeItem in this.DiagramShapeItems)
            {
                // Items are copied by text alone, so their colours and alignment fall back to the
                // defaults.
                shape.AddDiagramItem(new DiagramShapeItem(shapeItem.Text));
            }

            return shape;
        }
    }
}
