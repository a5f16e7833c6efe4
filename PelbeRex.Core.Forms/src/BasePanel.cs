using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
	/// <summary>
	/// Encapsulates a modified panel control
	/// </summary>
	public class BasePanel : Panel
	{
		private bool m_PaintLeft = false;
		private bool m_PaintTop = false;
		private bool m_PaintRight = false;
		private bool m_PaintBottom = false;
		/// <summary>
		/// None of these properties invalidate the panel, so a change shows only at the next
		/// repaint.
		/// </summary>
		private Color m_BorderColor = CoreFormsConstants.COLOR_LIGHT_GRAY_BORDER;

		#region Properties

		/// <summary>
		/// Paint left border
		/// </summary>
		[Browsable(false)]
		public bool PaintLeftBorder
		{
			get { return m_PaintLeft; }
			set { m_PaintLeft = value; }
		}

		/// <summary>
		/// Paint top border
		/// </summary>
		[Browsable(false)]
		public bool PaintTopBorder
		{
			get { return m_PaintTop; }
			set { m_PaintTop = value; }
		}

		/// <summary>
		/// Paint right border
		/// </summary>
		[Browsable(false)]
		public bool PaintRightBorder
		{
			get { return m_PaintRight; }
			set { m_PaintRight = value; }
		}

		/// <summary>
		/// Paint bottom border
		/// </summary>
		[Browsable(false)]
		public bool PaintBottomBorder
		{
			get { return m_PaintBottom; }
			set { m_PaintBottom = value; }
		}

		/// <summary>
		/// Border color
		/// </summary>
		[Browsable(false)]
		public Color BorderColor
		{
			get { return m_BorderColor; }
			set { m_BorderColor = value; }
		}

		/// <summary>
		/// CreateParams
		/// </summary>
		protected override CreateParams CreateParams
		{
			get
			{
				//To avoid flickering of the Panel when the parent form is resized:
				//See Stack Overflow article: http://stackoverflow.com/questions/4580649/control-flickering-when-resizing-parent-form

				this.BorderStyle = BorderStyle.None;

				CreateParams cp = base.CreateParams;
				cp.ExStyle |= 0x02000000;  // Turn on WS_EX_COMPOSITED
				return cp;
			}
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// OnResize
		/// </summary>
		/// <param name="eventargs"></param>
		protected override void OnResize(EventArgs eventargs)
		{
			base.OnResize(eventargs);
			// Invalidating the whole panel redraws the edge lines at the new size; a partial
			// repaint could leave lines at the old edges.
			this.Invalidate();
		}

		/// <summary>
		/// OnPaint
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			if (this.PaintLeftBorder || this.PaintTopBorder || this.PaintRightBorder || this.PaintBottomBorder)
			{
				using (Pen pen = new Pen(m_BorderColor))
				{
					if (this.PaintLeftBorder)
					{
						// Right and Bottom are exclusive, so a 200-wide panel draws its right line
						// at x = 199.
						e.Graphics.DrawLine(pen, this.ClientRectangle.Left, this.ClientRectangle.Top, this.ClientRectangle.Left, this.ClientRectangle.Bottom - 1);
					}

					if (this.PaintTopBorder)
					{
						e.Graphics.DrawLine(pen, this.ClientRectangle.Left, this.ClientRectangle.Top, this.ClientRectangle.Right - 1, this.ClientRectangle.Top);
					}

					if (this.PaintRightBorder)
					{
						e.Graphics.DrawLine(pen, this.ClientRectangle.Right - 1, this.ClientRectangle.Top, this.ClientRectangle.Right - 1, this.ClientRectangle.Bottom - 1);
					}

					if (this.PaintBottomBorder)
					{
						e.Graphics.DrawLine(pen, this.ClientRectangle.Right - 1, this.ClientRectangle.Bottom - 1, this.ClientRectangle.Left, this.ClientRectangle.Bottom - 1);
					}
				}
			}
		}

		#endregion
	}
}
