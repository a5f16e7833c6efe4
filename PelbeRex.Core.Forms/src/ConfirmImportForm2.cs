/*
 * Asks whether new import records should be merged with existing data, offering only Merge and
 * Cancel. Merge stores Merge with DialogResult.OK, and Cancel stores None with
 * DialogResult.Cancel. Callers read TransferMethod once the modal dialog returns, and any other
 * way of closing leaves it at its starting None.
 */
using System;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    internal partial class ConfirmImportForm2 : Form
    {

        private DataTransferMethod m_TransferMethod = DataTransferMethod.None;

        public ConfirmImportForm2() : base()
        {
            InitializeComponent();
            ButtonMerge.Click += ButtonMerge_Click;
            ButtonCancel.Click += ButtonCancel_Click;
            // Initial focus goes to Cancel even though Merge is the AcceptButton.
            this.ActiveControl = ButtonCancel;
        }

        public DataTransferMethod TransferMethod
        {
            get
            {
                return m_TransferMethod;
            }
        }

        /// <summary>
        /// The Merge button reports Merge, so callers can tell it apart from
        /// ConfirmImportForm3's Overwrite.
        /// </summary>
        private void ButtonMerge_Click(object c, System.EventArgs e)
        {
            m_TransferMethod = DataTransferMethod.Merge;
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
