using System.Drawing;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// A question about conda for a list of packages, answered Yes, No or Cancel.
    /// </summary>
    internal class CondaPackagesForm : Form
    {
        private readonly Label m_LabelMessage = new Label();
        private readonly ListBox m_ListPackages = new ListBox();

        protected CondaPackagesForm(string title, string message)
        {
            SuspendLayout();

            m_LabelMessage.Location = new Point(12, 12);
            m_LabelMessage.Size = new Size(376, 48);
            m_LabelMessage.Text = message;

            m_ListPackages.Location = new Point(12, 64);
            m_ListPackages.Size = new Size(376, 108);

            Controls.Add(m_LabelMessage);
            Controls.Add(m_ListPackages);
            Controls.Add(CreateButton("Yes", DialogResult.Yes, 151));
            Controls.Add(CreateButton("No", DialogResult.No, 232));
            Controls.Add(CreateButton("Cancel", DialogResult.Cancel, 313));

            ClientSize = new Size(400, 215);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = title;

            ResumeLayout(false);
        }

        private Button CreateButton(string text, DialogResult result, int x)
        {
            Button button = new Button()
            {
                Text = text,
                DialogResult = result,
                Location = new Point(x, 182),
                Size = new Size(75, 23)
            };

            if (result == DialogResult.Cancel)
            {
                CancelButton = button;
            }

            return button;
        }

        /// <summary>
        /// Lists the packages the question is about.
        /// </summary>
        public void Initialize(PackageCollection packages)
        {
            m_ListPackages.Items.Clear();

            foreach (Package package in packages)
            {
                m_ListPackages.Items.Add(string.Format("{0} [{1}]", package.DisplayName, package.Version));
            }
        }
    }

    /// <summary>
    /// Asks, when packages that use conda are installed, whether conda should manage their
    /// dependencies: Yes sets conda up, No goes on without it, Cancel stops.
    /// </summary>
    internal class CondaUpdateForm : CondaPackagesForm
    {
        public CondaUpdateForm()
            : base("Conda", "These packages can use conda to install the software they depend on. Use conda for them?")
        {
        }
    }

    /// <summary>
    /// Asks whether the conda environments of packages should be created now: Yes creates them,
    /// No or Cancel leaves them.
    /// </summary>
    internal class CondaEnvForm : CondaPackagesForm
    {
        public CondaEnvForm()
            : base("Conda Environments", "Create the conda environments for these packages now? This can take several minutes.")
        {
        }
    }
}
