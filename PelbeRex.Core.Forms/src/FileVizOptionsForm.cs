using System;
using System.Drawing;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// The options of a map or image window: which labels the panels show, whether labels are
    /// nested, and the fonts of the scenario, indicator and timestep labels.
    /// </summary>
    internal class FileVizOptionsForm : Form
    {
        private CheckBox m_CheckScenarioName;
        private CheckBox m_CheckScenarioId;
        private CheckBox m_CheckIndicatorLabel;
        private CheckBox m_CheckTimestepLabel;
        private CheckBox m_CheckTimestepPrefix;
        private CheckBox m_CheckTimestamp;
        private CheckBox m_CheckNestLabels;
        private Button m_ButtonScenarioFont;
        private Button m_ButtonIndicatorFont;
        private Button m_ButtonTimestepFont;
        private Button m_ButtonOK;
        private Button m_ButtonCancel;

        public FileVizOptionsForm()
        {
            InitializeComponent();

            m_ButtonScenarioFont.Click += (sender, e) => { this.ScenarioFont = ChooseFont(this.ScenarioFont); };
            m_ButtonIndicatorFont.Click += (sender, e) => { this.IndicatorFont = ChooseFont(this.IndicatorFont); };
            m_ButtonTimestepFont.Click += (sender, e) => { this.TimestepFont = ChooseFont(this.TimestepFont); };
        }

        public bool ShowScenarioName { get { return m_CheckScenarioName.Checked; } }

        public bool ShowScenarioId { get { return m_CheckScenarioId.Checked; } }

        public bool ShowIndicatorLabel { get { return m_CheckIndicatorLabel.Checked; } }

        public bool ShowTimestepLabel { get { return m_CheckTimestepLabel.Checked; } }

        public bool ShowTimestepPrefix { get { return m_CheckTimestepPrefix.Checked; } }

        public bool ShowTimestamp { get { return m_CheckTimestamp.Checked; } }

        public bool NestLabels { get { return m_CheckNestLabels.Checked; } }

        public Font ScenarioFont { get; private set; }

        public Font IndicatorFont { get; private set; }

        public Font TimestepFont { get; private set; }

        /// <summary>
        /// Gets whether the faceting of the panels changed; this form does not change it.
        /// </summary>
        public bool FacetingChanged { get; private set; }

        public void Initialize(int fileVizId, Project project, string facetDataSheetName, string facetIdColumnName,
            bool showScenarioName, bool showScenarioId, bool showIndicatorLabel, bool showTimestepLabel,
            bool showTimestepPrefix, bool showTimestamp, bool nestLabels,
            Font font, Font scenarioFont, Font indicatorFont, Font timestepFont, bool hasTimesteps)
        {
            m_CheckScenarioName.Checked = showScenarioName;
            m_CheckScenarioId.Checked = showScenarioId;
            m_CheckIndicatorLabel.Checked = showIndicatorLabel;
            m_CheckTimestepLabel.Checked = showTimestepLabel;
            m_CheckTimestepPrefix.Checked = showTimestepPrefix;
            m_CheckTimestamp.Checked = showTimestamp;
            m_CheckNestLabels.Checked = nestLabels;

            // Timestep labels mean nothing when the variables have no timesteps.
            m_CheckTimestepLabel.Enabled = hasTimesteps;
            m_CheckTimestepPrefix.Enabled = hasTimesteps;

            this.Font = font;
            this.ScenarioFont = scenarioFont;
            this.IndicatorFont = indicatorFont;
            this.TimestepFont = timestepFont;
        }

        private Font ChooseFont(Font current)
        {
            using (FontDialog dlg = new FontDialog())
            {
                dlg.Font = current;
                return (dlg.ShowDialog(this) == DialogResult.OK) ? dlg.Font : current;
            }
        }

        private CheckBox AddCheckBox(string text, int y)
        {
            CheckBox cb = new CheckBox();
            cb.Text = text;
            cb.AutoSize = true;
            cb.Location = new Point(12, y);
            this.Controls.Add(cb);

            return cb;
        }

        private Button AddButton(string text, int x, int y)
        {
            Button b = new Button();
            b.Text = text;
            b.Location = new Point(x, y);
            b.Size = new Size(110, 25);
            this.Controls.Add(b);

            return b;
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();

            m_CheckScenarioName = AddCheckBox("Show scenario name", 12);
            m_CheckScenarioId = AddCheckBox("Show scenario ID", 36);
            m_CheckTimestamp = AddCheckBox("Show scenario timestamp", 60);
            m_CheckIndicatorLabel = AddCheckBox("Show variable label", 84);
            m_CheckTimestepLabel = AddCheckBox("Show timestep label", 108);
            m_CheckTimestepPrefix = AddCheckBox("Show timestep prefix", 132);
            m_CheckNestLabels = AddCheckBox("Nest labels", 156);

            m_ButtonScenarioFont = AddButton("Scenario Font...", 12, 190);
            m_ButtonIndicatorFont = AddButton("Variable Font...", 128, 190);
            m_ButtonTimestepFont = AddButton("Timestep Font...", 244, 190);

            m_ButtonOK = AddButton("OK", 128, 232);
            m_ButtonOK.DialogResult = DialogResult.OK;
            m_ButtonCancel = AddButton("Cancel", 244, 232);
            m_ButtonCancel.DialogResult = DialogResult.Cancel;

            this.AcceptButton = m_ButtonOK;
            this.CancelButton = m_ButtonCancel;
            this.ClientSize = new Size(366, 270);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Options";
            this.ResumeLayout(false);
        }
    }
}
