/*
 * Dialog that asks whether to clear all selections. The click handlers replace the designer's
 * Cancel result with Yes or No, so a caller can tell an explicit answer from closing the window.
 */
using System;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    internal partial class ConfirmClearChoicesForm : Form
    {
        public ConfirmClearChoicesForm()
        {
            InitializeComponent();

            ButtonYes.Click += new EventHandler(OnButtonYesClick);
            ButtonNo.Click += new EventHandler(OnButtonNoClick);
            Load += new EventHandler(OnFormLoad);
        }

        private void OnButtonYesClick(object o, EventArgs e)
        {
            // Overrides the Cancel result the designer gives this button, so the caller sees Yes.
            this.DialogResult = DialogResult.Yes;
            this.Close();
        }

        private void OnButtonNoClick(object o, EventArgs e)
        {
            this.DialogResult = DialogResult.No;
            this.Close();
        }

        private void OnFormLoad(object o, EventArgs e)
        {
            // Set the focus on the No button to be extra careful
            this.ActiveControl = this.ButtonNo;
        }
    }
}
