using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
	/// <summary>
	/// BaseDataGridViewTextBoxColumn
	/// </summary>
	class BaseDataGridViewTextBoxColumn : DataGridViewTextBoxColumn
	{
	}
}
