using System;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
	/// <summary>
	/// Contains information regarding a BaseGrid CmdKey event
	/// </summary>
	public class BaseGridCmdKeyInfoEventArgs : EventArgs
	{
		/// <summary>
		/// This holds a copy of the message as it was when the key arrived.
		/// </summary>
		private Message m_Msg;
		private readonly Keys m_KeyData;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="msg"></param>
		/// <param name="keyData"></param>
		internal BaseGridCmdKeyInfoEventArgs(Message msg, Keys keyData)
		{
			// Message is a struct, so later changes to the caller's message are not seen here.
			m_Msg = msg;
			m_KeyData = keyData;
		}

		/// <summary>
		/// Gets the window message if this event involves a WM_SOMETHING message.
		/// </summary>
		public Message Message
		{
			get
			{
				return m_Msg;
			}
		}

		/// <summary>
		/// Gets the data associated with this event
		/// </summary>
		public Keys KeyData
		{
			get
			{
				return m_KeyData;
			}
		}
	}
}
