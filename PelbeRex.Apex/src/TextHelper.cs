/*
 * Measures a string's pixel size with native GDI calls on the device context of a Graphics object,
 * and maps DiagramAlignment values to the StringAlignment used by StringFormat.
 */
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using PelbeRex.Apex.Forms;

/// <summary>
/// Utility class for diagram functions.
/// </summary>
static class TextHelper
{
	#region Internal Methods
	[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
	internal static void MeasureText(System.Drawing.Graphics g, string txt, System.Drawing.Font font, ref int w, ref int h)
	{
		System.IntPtr hdc = g.GetHdc();
		System.IntPtr hf = font.ToHfont();

		// The previously selected object is kept so it can be reselected before the font handle is
		// deleted, because GDI objects should not be deleted while selected.
		System.IntPtr oh = GdiNative.SelectObject(hdc, hf);
		System.Drawing.Size sz = new System.Drawing.Size(0, 0);

		GdiNative.GetTextExtentPoint32(hdc, txt, txt.Length, ref sz);

		GdiNative.SelectObject(hdc, oh);
		GdiNative.DeleteObject(hf);

		g.ReleaseHdc(hdc);

		w = sz.Width;
		h = sz.Height;
	}

	internal static System.Drawing.StringAlignment ToStringAlignment(DiagramAlignment alignment)
	{
		if (alignment == DiagramAlignment.Center)
		{
			return System.Drawing.StringAlignment.Center;
		}
		else if (alignment == DiagramAlignment.Left)
		{
			return System.Drawing.StringAlignment.Near;
		}
		else if (alignment == DiagramAlignment.Right)
		{
			return System.Drawing.StringAlignment.Far;
		}

		// Any other alignment value falls back to Near, which is left-aligned text.
		return System.Drawing.StringAlignment.Near;
	}

	#endregion
}
