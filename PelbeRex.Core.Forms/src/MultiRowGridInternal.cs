using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// Grid in which Escape cancels the current cell edit.
    /// </summary>
    internal class MultiRowGridInternal : BaseDataGridView
    {
        /// <summary>
        /// Processes a command key.
        /// </summary>
        /// <param name="msg">A Message object that is passed by reference. The msg parameter represents the Windows message to process.</param>
        /// <param name="keyData">One of the Keys values that represents the key to process.</param>
        /// <returns></returns>
        /// <remarks>
        /// See http://msdn.microsoft.com/en-us/library/system.windows.forms.control.processcmdkey.aspx
        /// </remarks>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Escape is handled only while a cell is being edited, so at other times it still
            // reaches the form.
            if ((keyData == Keys.Escape) && (this.IsCurrentCellInEditMode))
            {
                this.CancelEdit();
                // Returning true marks the key as handled, so it goes no further.
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }
    }
}
