/*
 * Small dialog that looks up a scenario by integer id in the main window's library explorer.
 * SetScenarioHost must run before Find is clicked, because the click handler uses the stored main
 * form. It also starts the Find button disabled, and typing enables it once the box holds
 * non-blank text. Escape closes the dialog, because KeyPreview lets the form see key presses
 * first.
 */
using System;
using System.Windows.Forms;

using PelbeRex.Core.Forms;
using PelbeRex.Core;

using MainWindowApp;

namespace FindScenarioDialog
{
    internal partial class FindScenarioForm : Form
    {
        private MainForm mainForm;

        public FindScenarioForm()
        {
            this.InitializeComponent();

            this.findButton.Click += new System.EventHandler(this.findButton_Click);
            this.scenarioIdTextBox.TextChanged += new System.EventHandler(this.scenarioIdTextBox_TextChanged);
            this.KeyDown += this.FindScenarioForm_KeyDown;
        }

        public void SetScenarioHost(MainForm s)
        {
            this.mainForm = s;
            this.findButton.Enabled = false;
        }

        private void findButton_Click(object sender, EventArgs e)
        {
            int id;
            // Parses after trimming, so " 42 " gives 42, while "4.2" or a value beyond the int
            // range fails and keeps the dialog open with the text selected for retyping.
            if (int.TryParse(this.scenarioIdTextBox.Text.Trim(), out id) == false)
            {
                CoreFormsShared.ErrorMessageBox("The value must be an integer.");
                this.ActiveControl = this.scenarioIdTextBox;
                this.scenarioIdTextBox.SelectAll();
                return;
            }

            // The explorer gets focus before the search and again after a hit; on a miss, focus
            // returns to the text box instead.
            this.mainForm.FocusExplorer();
            bool found = this.mainForm.GetLibraryExplorer().SelectScenario(id);
            if (found == false)
            {
                CoreFormsShared.InformationMessageBox("A scenario with the specified Id was not found.");
                this.ActiveControl = this.scenarioIdTextBox;
                this.scenarioIdTextBox.SelectAll();
                return;
            }

            this.mainForm.FocusExplorer();
        }

        private void scenarioIdTextBox_TextChanged(object sender, System.EventArgs e)
        {
            // Whitespace-only text counts as empty, so "   " keeps Find disabled, while "abc"
            // enables it and is rejected later by the parse.
            if (string.IsNullOrWhiteSpace(this.scenarioIdTextBox.Text))
            {
                this.findButton.Enabled = false;
            }
            else
            {
                this.findButton.Enabled = true;
            }
        }

        private void FindScenarioForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                this.Close();
            }
        }
    }
}
