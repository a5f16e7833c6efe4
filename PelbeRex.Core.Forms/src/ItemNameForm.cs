using System;
using System.Drawing;
using System.Windows.Forms;
using PelbeRex.Core.Forms.Properties;

namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// Asks for the name of an item. A name that is empty, too long, or taken (as the caller's
    /// check says) is refused.
    /// </summary>
    internal class ItemNameForm : Form
    {
        private Label m_LabelName;
        private TextBox m_TextBoxName;
        private Button m_ButtonOK;
        private Button m_ButtonCancel;
        private string m_InitialValue;
        private Func<string, bool> m_NameExists;

        public ItemNameForm()
        {
            InitializeComponent();
            // The OK button has no DialogResult of its own, so a click or Enter closes the dialog
            // only if the checks in ButtonOK_Click pass; Cancel closes it directly.
            this.m_ButtonOK.Click += this.ButtonOK_Click;
        }

        /// <summary>
        /// Gets the name entered.
        /// </summary>
        public string ItemName
        {
            get { return this.m_TextBoxName.Text.Trim(); }
        }

        /// <summary>
        /// Gets whether the name differs from the initial one.
        /// </summary>
        public bool HasChanges
        {
            // The text is trimmed but the initial value is not, so an initial name with outer
            // spaces counts as changed.
            get { return this.ItemName != m_InitialValue; }
        }

        /// <summary>
        /// Sets the title, the initial name, the longest name allowed and the check for names already taken (may be null).
        /// </summary>
        public void Initialize(string title, string initialValue, int maxLength, Func<string, bool> nameExists)
        {
            this.Text = title;
            m_InitialValue = initialValue;
            m_NameExists = nameExists;
            this.m_TextBoxName.MaxLength = maxLength;
            this.m_TextBoxName.Text = initialValue;
            this.m_TextBoxName.SelectAll();
        }

        private void ButtonOK_Click(object sender, EventArgs e)
        {
            string name = this.ItemName;

            if (name.Length == 0)
            {
                CoreFormsShared.ErrorMessageBox(Resources.CORE_FORMS_ITEM_NAME_NOT_VALID);
                return;
            }

            // An unchanged name skips the check, so an item's own name is not reported as taken. A
            // null check accepts any name that is not empty.
            if (this.HasChanges && m_NameExists != null && m_NameExists(name))
            {
                CoreFormsShared.ErrorMessageBox(Resources.CORE_FORMS_ITEM_NAME_EXISTS, name);
                return;
            }

            this.DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            this.m_LabelName = new Label();
            this.m_TextBoxName = new TextBox();
            this.m_ButtonOK = new Button();
            this.m_ButtonCancel = new Button();
            this.SuspendLayout();

            this.m_LabelName.Location = new Point(12, 15);
            this.m_LabelName.Size = new Size(50, 20);
            this.m_LabelName.Text = "Name:";

            this.m_TextBoxName.Location = new Point(65, 12);
            this.m_TextBoxName.Size = new Size(307, 20);

            this.m_ButtonOK.Location = new Point(216, 45);
            this.m_ButtonOK.Size = new Size(75, 25);
            this.m_ButtonOK.Text = "OK";

            this.m_ButtonCancel.Location = new Point(297, 45);
            this.m_ButtonCancel.Size = new Size(75, 25);
            this.m_ButtonCancel.Text = "Cancel";
            this.m_ButtonCancel.DialogResult = DialogResult.Cancel;

            this.AcceptButton = this.m_ButtonOK;
            this.CancelButton = this.m_ButtonCancel;
            this.ClientSize = new Size(384, 82);
            this.Controls.Add(this.m_LabelName);
            this.Controls.Add(this.m_TextBoxName);
            this.Controls.Add(this.m_ButtonOK);
            this.Controls.Add(this.m_ButtonCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }
    }
}
