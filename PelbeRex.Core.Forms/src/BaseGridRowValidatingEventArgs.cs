using System;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
	/// <summary>
	/// BaseGridRowValidatingEventArgs
	/// </summary>
	public class BaseGridRowValidatingEventArgs : EventArgs
	{
		/// <summary>
		/// Cancel starts false. The internal constructor means only this assembly creates these
		/// arguments.
		/// </summary>
		private bool m_Cancel;

		/// <summary>
		/// Constructor
		/// </summary>
		internal BaseGridRowValidatingEventArgs()
        {
        }

		/// <summary>
		/// Cancel
		/// </summary>
		public bool Cancel
		{
			get { return m_Cancel; }
			set { m_Cancel = value; }
		}
	}
}
