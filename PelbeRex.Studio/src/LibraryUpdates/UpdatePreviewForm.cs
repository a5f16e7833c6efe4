/*
 * Builds the update preview dialog in code, then fills it from a library's pending package
 * updates. The constructor lays out a message label, a four-column details list and the OK and
 * Cancel buttons; Initialize must then be called to set the message and the rows before the dialog
 * is shown. The buttons carry their own DialogResult, so either one closes a modal dialog with
 * that result and no click handler is needed.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using PelbeRex.Core;

namespace LibraryUpdates
{
    /// <summary>
    /// Lists the package updates a library needs before it can be opened; OK applies them, Cancel
    /// leaves the library as it is and does not open it.
    /// </summary>
    internal class UpdatePreviewForm : Form
    {
        private readonly Label m_LabelMessage;
        private readonly ListView m_ListUpdates;
        private readonly Button m_ButtonOK;
        private readonly Button m_ButtonCancel;

        public UpdatePreviewForm()
        {
            m_LabelMessage = new Label();
            m_ListUpdates = new ListView();
            m_ButtonOK = new Button();
            m_ButtonCancel = new Button();

            SuspendLayout();

            m_LabelMessage.Location = new Point(12, 12);
            m_LabelMessage.Size = new Size(496, 36);

            m_ListUpdates.Location = new Point(12, 52);
            m_ListUpdates.Size = new Size(496, 180);
            // Anchoring all four sides makes the list grow with the sizable form, while the
            // buttons, anchored bottom-right, keep their place in the corner.
            m_ListUpdates.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            m_ListUpdates.View = View.Details;
            m_ListUpdates.FullRowSelect = true;
            m_ListUpdates.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            m_ListUpdates.Columns.Add("Package", 150);
            m_ListUpdates.Columns.Add("Description", 200);
            m_ListUpdates.Columns.Add("Library Version", 70);
            m_ListUpdates.Columns.Add("Package Version", 70);

            m_ButtonOK.Text = "OK";
            // The right edge of Cancel, 433 + 75 = 508, lines up with the list's right edge, 12 +
            // 496; the row at y 242 sits 10 pixels below the list's bottom, 52 + 180.
            m_ButtonOK.Location = new Point(352, 242);
            m_ButtonOK.Size = new Size(75, 23);
            m_ButtonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            m_ButtonOK.DialogResult = DialogResult.OK;

            m_ButtonCancel.Text = "Cancel";
            m_ButtonCancel.Location = new Point(433, 242);
            m_ButtonCancel.Size = new Size(75, 23);
            m_ButtonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            m_ButtonCancel.DialogResult = DialogResult.Cancel;

            ClientSize = new Size(520, 277);
            Controls.Add(m_LabelMessage);
            Controls.Add(m_ListUpdates);
            Controls.Add(m_ButtonOK);
            Controls.Add(m_ButtonCancel);
            // Enter presses OK and Esc presses Cancel.
            AcceptButton = m_ButtonOK;
            CancelButton = m_ButtonCancel;
            FormBorderStyle = FormBorderStyle.Sizable;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Library Updates";

            ResumeLayout(false);
        }

        /// <summary>
        /// Fills the list with the library's pending package updates.
        /// </summary>
        /// <param name="updates">The package references that need updating</param>
        /// <param name="fileName">The library file</param>
        public void Initialize(PackageReferenceCollection updates, string fileName)
        {
            // Only the file name is shown, so "C:\data\model.lib" appears as 'model.lib'.
            m_LabelMessage.Text = string.Format(CultureInfo.CurrentCulture,
                "The library '{0}' must be updated for the installed packages before it can be opened. Apply these updates?",
                Path.GetFileName(fileName));

            // Clearing first keeps a second call to Initialize from adding the same rows again.
            m_ListUpdates.Items.Clear();

            foreach (PackageReference update in updates)
            {
                // The item text fills the Package column; the sub-items fill the remaining columns
                // in the order they are added.
                ListViewItem item = new ListViewItem(update.Name);

                item.SubItems.Add(update.Description);
                // Both schema versions are formatted with the user's culture, so they follow local
                // number conventions.
                item.SubItems.Add(update.CurrentSchemaVersion.ToString(CultureInfo.CurrentCulture));
                item.SubItems.Add(update.PackageSchemaVersion.ToString(CultureInfo.CurrentCulture));

                m_ListUpdates.Items.Add(item);
            }
        }
    }
}
