/*
 * A header strip that draws a title on one line, left-aligned and vertically centred, coloured by
 * whether the panel is active, and outlined on the left, top and right sides. SetActive records
 * the state and repaints only when it changes. The brushes and string format are created once in
 * the constructor and released in Dispose.
 */
using System.Drawing;
using System.Windows.Forms;

using PelbeRex.Core.Forms;

namespace ViewHosting
{
    internal class ViewHeaderPanel : BasePanel
    {
        private readonly string m_Title;
        private readonly SolidBrush m_ActiveTextBrush;
        private readonly SolidBrush m_ActiveBackBrush;
        private readonly SolidBrush m_InactiveTextBrush;
        private readonly SolidBrush m_InactiveBackBrush;
        private readonly StringFormat m_StringFormat;

        private bool m_IsActive;

        public ViewHeaderPanel(string title)
        {
            m_Title = title;

            m_ActiveTextBrush = new SolidBrush(ThemeColors2.ActiveText);
            m_InactiveTextBrush = new SolidBrush(ThemeColors2.InactiveText);
            // Both back brushes use the same header colour, so active and inactive headers differ
            // only in text colour.
            m_ActiveBackBrush = new SolidBrush(ThemeColors2.HeaderBackground);
            m_InactiveBackBrush = new SolidBrush(ThemeColors2.HeaderBackground);

            m_StringFormat = new StringFormat
            {
                Alignment = StringAlignment.Near,
                LineAlignment = StringAlignment.Center,
                Trimming = StringTrimming.None,
                FormatFlags = StringFormatFlags.NoWrap
            };

            // The header is a 29-pixel-high strip docked to the top of its parent.
            Height = 29;
            Dock = DockStyle.Top;
            Padding = new Padding(1);
        }

        public void SetActive(bool value)
        {
            if (value != m_IsActive)
            {
                // Invalidate only queues a repaint, so m_IsActive is already updated when OnPaint
                // later reads it.
                Invalidate(true);
            }
            
            m_IsActive = value;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !IsDisposed)
            {
                m_ActiveTextBrush?.Dispose();
                m_InactiveTextBrush?.Dispose();
                m_ActiveBackBrush?.Dispose();
                m_InactiveBackBrush?.Dispose();
                m_StringFormat?.Dispose();
            }
            base.Dispose(disposing);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // The text area starts 8 pixels in from the left. For a 300-wide panel it is 292 wide.
            Rectangle rc = new Rectangle(Bounds.Left + 8, Bounds.Top, Bounds.Width - 8, Bounds.Height);

            if (m_IsActive)
            {
                e.Graphics.FillRectangle(m_ActiveBackBrush, Bounds);
                e.Graphics.DrawString(m_Title, Font, m_ActiveTextBrush, rc, m_StringFormat);
            }
            else
            {
                e.Graphics.FillRectangle(m_InactiveBackBrush, Bounds);
                e.Graphics.DrawString(m_Title, Font, m_InactiveTextBrush, rc, m_StringFormat);
            }

            using (Pen p = new Pen(CoreFormsConstants.COLOR_CONTAINER_BORDER))
            {
                // Borders run along the panel's left, top and right sides, with no bottom
                // line.
                Rectangle cr = ClientRectangle;
                // Right and Bottom are one past the last pixel, so the lines use minus one. For a
                // width of 300, the right border is drawn at x 299.
                e.Graphics.DrawLine(p, cr.Left, cr.Top, cr.Left, cr.Bottom - 1);
                e.Graphics.DrawLine(p, cr.Left, cr.Top, cr.Right - 1, cr.Top);
                e.Graphics.DrawLine(p, cr.Right - 1, cr.Top, cr.Right - 1, cr.Bottom - 1);
            }
        }
    }
}
