/*
 * Asks whether an import should overwrite existing data, with Overwrite and Cancel as the only
 * buttons. Overwrite stores Overwrite with OK, and Cancel stores None with Cancel. Closing any
 * other way leaves TransferMethod at None, which callers read after the modal dialog returns.
 */
using System;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    internal partial class ConfirmImportForm3 : Form
    {

        private DataTransferMethod m_TransferMethod = DataTransferMethod.None;

        public ConfirmImportForm3() : base()
        {
            InitializeComponent();
            ButtonOverwrite.Click += ButtonOverwrite_Click;
            ButtonCancel.Click += ButtonCancel_Click;
            // Focus starts on Cancel; unlike the Merge dialog, this form sets no AcceptButton.
            this.ActiveControl = ButtonCancel;
        }

        public DataTransferMethod TransferMethod
        {
            get
            {
                return m_TransferMethod;
            }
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
