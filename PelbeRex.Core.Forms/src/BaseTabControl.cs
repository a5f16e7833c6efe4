using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
	/// <summary>
	/// BaseTabControl
	/// </summary>
	class BaseTabControl : TabControl
	{
		#region Constructors and Destructors

		/// <summary>
		/// CreateParams
		/// </summary>
		protected override CreateParams CreateParams
		{
			get
			{
				//To avoid flickering of the Tab Control when the parent form is resized
				//See Stack Overflow article: http://stackoverflow.com/questions/4580649/control-flickering-when-resizing-parent-form

				CreateParams cp = base.CreateParams;
				// Composited painting also covers every child control of the tab control, not only
				// the tab strip.
				cp.ExStyle |= 0x02000000;  // Turn on WS_EX_COMPOSITED
				return cp;
			}
		}

		#endregion
	}
}
