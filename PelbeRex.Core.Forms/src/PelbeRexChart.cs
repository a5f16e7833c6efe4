/*
 * A chart that remembers where the mouse was last pressed and can find the chart area under a
 * point. When no chart area is visible, it replaces normal drawing with an info icon and a
 * message. GetNumVisibleChartAreas drives that choice in OnPaint.
 */
using PelbeRex.Core.Forms.Properties;
using System.Drawing;
using System.Windows.Forms.DataVisualization.Charting;

namespace PelbeRex.Core.Forms
{
    internal class PelbeRexChart : Chart
    {
        private Point m_lastMouseClickPosition;

        public Point LastMouseClickPosition
        {
            get { return m_lastMouseClickPosition; }
            set { m_lastMouseClickPosition = value; }
        }

        public PelbeRexChartArea GetChartAreaFromPoint(Point pt)
        {
            // The area found by the hit test is cast to PelbeRexChartArea, so an area of any other
            // type throws InvalidCastException. A point over no area returns null.
            return (PelbeRexChartArea)this.HitTest(pt.X, pt.Y).ChartArea;
        }

        protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
        {
            // The base call raises the MouseDown event before the position is stored. Handlers
            // therefore still see the previous click's location.
            base.OnMouseDown(e);
            this.LastMouseClickPosition = e.Location;
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            // A chart with no areas at all also counts as zero visible areas, so it shows the
            // message too.
            if (this.GetNumVisibleChartAreas() == 0)
            {
                e.Graphics.FillRectangle(Brushes.White, e.ClipRectangle);
                e.Graphics.DrawImage(Resources.Info24x24, new Point(20, 20));
                // The message uses the parent's font, so the chart must have a parent when it
                // paints in this state.
                e.Graphics.DrawString(Resources.CORE_FORMS_NO_VISIBLE_CHART_PANELS, this.Parent.Font, Brushes.Gray, new Point(54, 20));
            }
            else
            {
                base.OnPaint(e);
            }
        }

        public int GetNumVisibleChartAreas()
        {
            int c = 0;

            // The loop casts every area to PelbeRexChartArea and throws if any area is another
            // type. For example, three areas with one hidden give a count of 2.
            foreach (PelbeRexChartArea a in this.ChartAreas)
            {
                if (a.Visible)
                {
                    c++;
                }
            }

            return c;
        }
    }
}
