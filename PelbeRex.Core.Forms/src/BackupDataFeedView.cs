/*
 * Settings page for backups with two check boxes. One is bound to the feed's IncludeData value and
 * one to its BeforeUpdate value. LoadDataFeed runs the base load first, then attaches both
 * bindings through SetCheckBoxBinding and adds the standard commands.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    internal class BackupDataFeedView : DataFeedView
    {
        #region Private

        private System.ComponentModel.IContainer m_componentModel = null;
        private CheckBox m_checkBoxData;
        private CheckBox m_checkBoxBeforeUpdate;

        #endregion

        public BackupDataFeedView()
        {
            InitializeComponent();
        }

        public override void LoadDataFeed(DataFeed dataFeed)
        {
            base.LoadDataFeed(dataFeed);
            SetCheckBoxBinding(m_checkBoxData, "IncludeData");
            SetCheckBoxBinding(m_checkBoxBeforeUpdate, "BeforeUpdate");
            this.AddStandardCommands();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (m_componentModel != null))
            {
                m_componentModel.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            m_checkBoxData = new System.Windows.Forms.CheckBox();
            m_checkBoxBeforeUpdate = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();

            m_checkBoxData.AutoSize = true;
            m_checkBoxData.Location = new System.Drawing.Point(24, 26);
            m_checkBoxData.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            m_checkBoxData.Name = "CheckBoxData";
            m_checkBoxData.Size = new System.Drawing.Size(223, 21);
            m_checkBoxData.TabIndex = 0;
            m_checkBoxData.Text = "Include external files in backup";
            m_checkBoxData.UseVisualStyleBackColor = true;

            m_checkBoxBeforeUpdate.AutoSize = true;
            m_checkBoxBeforeUpdate.Location = new System.Drawing.Point(24, 55);
            m_checkBoxBeforeUpdate.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            m_checkBoxBeforeUpdate.Name = "CheckBoxBeforeUpdate";
            m_checkBoxBeforeUpdate.Size = new System.Drawing.Size(277, 21);
            m_checkBoxBeforeUpdate.TabIndex = 0;
            m_checkBoxBeforeUpdate.Text = "Backup library before applying updates";
            m_checkBoxBeforeUpdate.UseVisualStyleBackColor = true;

            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(m_checkBoxData);
            this.Controls.Add(m_checkBoxBeforeUpdate);
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.Name = "BackupDataFeedView";
            this.Size = new System.Drawing.Size(335, 93);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
