using System;
using System.Windows.Forms;
using System.Drawing;

namespace PelbeRex.Core.Forms
{
	/// <summary>
	/// Base tree node for the navigation panel
	/// </summary>
	[Serializable]
	abstract class BaseTreeNode : TreeNode
	{
		/// <summary>
		/// Nothing in this class draws these flags or the images. They are state for the tree
		/// drawing code to read.
		/// </summary>
		private bool m_IsBold = false;
		private bool m_IsItalic = false;
		private bool m_IsLocked = false;
		private bool m_IsDisabled = false;
		private bool m_IsCheckBox = false;
		private bool m_IsCheckBoxEx = false;

		/// <summary>
		/// The images are held by reference and never disposed here, so the caller keeps ownership
		/// of them.
		/// </summary>
		private Image m_NodeImage;
		private Image m_NodeImageOpt;

		#region Properties

		/// <summary>
		/// Bold
		/// </summary>
		public bool IsBold
		{
			get { return m_IsBold; }
			set { m_IsBold = value; }
		}

		/// <summary>
		/// Italic
		/// </summary>
		public bool IsItalic
		{
			get { return m_IsItalic; }
			set { m_IsItalic = value; }
		}

		/// <summary>
		/// IsLocked
		/// </summary>
		public bool IsLocked
		{
			get { return m_IsLocked; }
			set { m_IsLocked = value; }
		}

		/// <summary>
		/// IsDisabled
		/// </summary>
		public bool IsDisabled
		{
			get { return m_IsDisabled; }
			set { m_IsDisabled = value; }
		}

		/// <summary>
		/// CheckBox
		/// </summary>
		public bool IsCheckBox
		{
			get { return m_IsCheckBox; }
			set { m_IsCheckBox = value; }
		}

		/// <summary>
		/// CheckBoxEx
		/// </summary>
		public bool IsCheckBoxEx
		{
			get { return m_IsCheckBoxEx; }
			set { m_IsCheckBoxEx = value; }
		}

		/// <summary>
		/// Node image
		/// </summary>
		public Image NodeImage
		{
			get { return m_NodeImage; }
			set { m_NodeImage = value; }
		}

		/// <summary>
		/// Node image alternate
		/// </summary>
		public Image NodeImageOpt
		{
			get { return m_NodeImageOpt; }
			set { m_NodeImageOpt = value; }
		}
		#endregion

		#region Constructor

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="text">Text</param>
		internal BaseTreeNode(string text)
			: base(text)
		{
		}
		#endregion
	}
}
