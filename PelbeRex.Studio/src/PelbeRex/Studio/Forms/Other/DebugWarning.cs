/*
 * Shows a fixed-size warning dialog with one OK button, titled with the product name and the
 * human-readable version from VersionUtils. The OK button is both AcceptButton and CancelButton
 * and returns DialogResult.Cancel, so Enter, Escape and a click all close the dialog with that
 * result.
 */
using PelbeRex.Process;

using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace PelbeRex.Studio.Forms.Other
{
    public class DebugWarning : Form
    {
        #region Private Fields

        private IContainer m_components = null;
        private Label m_label1;
        private Button m_ButtonOK;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public DebugWarning()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Clean up any resources being used
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // m_components is never assigned in this class and stays null, so this check is what
            // keeps disposal from throwing.
            if (disposing && (this.m_components != null))
            {
                this.m_components.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Windows Designer Code
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(DebugWarning));
            this.m_label1 = new System.Windows.Forms.Label();
            this.m_ButtonOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.m_label1.Location = new System.Drawing.Point(69, 60);
            this.m_label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.m_label1.Name = "label1";
            this.m_label1.Size = new System.Drawing.Size(169, 48);
            this.m_label1.TabIndex = 0;
            this.m_label1.Text = "THIS IS A DEBUG VERSION OF PELBEREX FOR INTERNAL TESTING ONLY!";
            this.m_label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // ButtonOK
            // 
            this.m_ButtonOK.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_ButtonOK.Location = new System.Drawing.Point(116, 133);
            this.m_ButtonOK.Name = "ButtonOK";
            this.m_ButtonOK.Size = new System.Drawing.Size(75, 23);
            this.m_ButtonOK.TabIndex = 1;
            this.m_ButtonOK.Text = "OK";
            this.m_ButtonOK.UseVisualStyleBackColor = true;
            // 
            // DebugWarning
            // 
            this.AcceptButton = this.m_ButtonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_ButtonOK;
            this.ClientSize = new System.Drawing.Size(312, 180);
            this.Controls.Add(this.m_ButtonOK);
            this.Controls.Add(this.m_label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DebugWarning";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = string.Format(CultureInfo.InvariantCulture, "PelbeRex Studio {0}", VersionUtils.GetHumanReadableSystemVersionString());
            this.ResumeLayout(false);

        }
        #endregion
    }
}
