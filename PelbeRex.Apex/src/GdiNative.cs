/*
 * Declares the gdi32 calls that select an object such as a font into a device context, measure a
 * string's extent, and free a GDI object.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// The GDI functions that TextHelper measures text with.
/// </summary>
static class GdiNative
{
	[DllImport("gdi32.dll")]
	internal static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);

	[DllImport("gdi32.dll")]
	[return: MarshalAs(UnmanagedType.Bool)]
	internal static extern bool DeleteObject(IntPtr hObject);

	/// <summary>
	/// CharSet.Unicode marshals lpString as UTF-16 for the W entry point; c is the number of
	/// characters to measure.
	/// </summary>
	[DllImport("gdi32.dll", EntryPoint = "GetTextExtentPoint32W", CharSet = CharSet.Unicode)]
	[return: MarshalAs(UnmanagedType.Bool)]
	internal static extern bool GetTextExtentPoint32(IntPtr hdc, string lpString, int c, ref System.Drawing.Size lpSize);
}
