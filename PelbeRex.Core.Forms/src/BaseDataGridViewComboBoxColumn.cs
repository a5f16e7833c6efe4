using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
	/// <summary>
	/// BaseDataGridViewComboBoxColumn
	/// </summary>
	class BaseDataGridViewComboBoxColumn : DataGridViewComboBoxColumn
	{
	}
}
