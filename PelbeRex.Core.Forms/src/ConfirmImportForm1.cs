/*
 * Asks how imported records should be brought in when data already exists, offering Append,
 * Overwrite or Cancel in a modal dialog. Each button handler stores a DataTransferMethod, sets
 * DialogResult and closes the form, and the caller reads TransferMethod after the dialog returns:
 * Append maps to Merge, Overwrite to Overwrite and Cancel to None.
 */
using System;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    internal partial class ConfirmImportForm1 : Form
    {

        /// <summary>
        /// Starts as None so closing the dialog by any route other than Append or Overwrite
        /// reports None.
        /// </summary>
        private DataTransferMethod m_TransferMethod = DataTransferMethod.None;

        public ConfirmImportForm1() : base()
        {
            InitializeComponent();
            ButtonOverwrite.Click += ButtonOverwrite_Click;
            ButtonAppend.Click += ButtonAppend_Click;
            ButtonCancel.Click += ButtonCancel_Click;
            // Focus starts on Cancel, not on Append, even though Append has the lowest tab index
            // and is the AcceptButton.
            this.ActiveControl = ButtonCancel;
        }

        public DataTransferMethod TransferMethod
        {
            get
            {
                return m_TransferMethod;
            }
        }

        private void ButtonAppend_Click(object c, System.EventArgs e)
        {
            m_TransferMethod = DataTransferMethod.Merge;
            DialogResult = DialogResult.OK;
            this.Close();
        }

        private void ButtonOverwrite_Click(object c, System.EventArgs e)
        {
            m_TransferMethod = DataTransferMethod.Overwrite;
            DialogResult = DialogResult.OK;
            this.Close();
        }

        private void ButtonCancel_Click(object c, System.EventArgs e)
        {
            m_TransferMethod = DataTransferMethod.None;
            DialogResult = DialogResult.Cancel;
            this.Close();
        }
    }
}
