using System;
using System.Drawing;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// A flat button of a visualization tool bar. An active button (the current tool) is drawn
    /// highlighted; WasKeyEvent tells whether the last click came from the keyboard.
    /// </summary>
    internal class VisualizationToolbarButton : Button
    {
        private bool m_IsActive;

        public VisualizationToolbarButton()
        {
            this.FlatStyle = FlatStyle.Flat;
            this.FlatAppearance.BorderSize = 0;
            this.BackColor = Color.Transparent;
            this.ImageAlign = ContentAlignment.MiddleCenter;
            this.Size = new Size(23, 23);
        }

        /// <summary>
        /// Gets or sets whether the button's tool is the current one.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return m_IsActive;
            }
            set
            {
                m_IsActive = value;
                this.BackColor = value ? Color.FromArgb(204, 228, 247) : Color.Transparent;
                this.FlatAppearance.BorderSize = value ? 1 : 0;
            }
        }

        /// <summary>
        /// Gets whether the last click came from the keyboard (Enter or Space).
        /// </summary>
        public bool WasKeyEvent { get; private set; }

        protected override void OnMouseDown(MouseEventArgs mevent)
        {
            this.WasKeyEvent = false;
            base.OnMouseDown(mevent);
        }

        protected override void OnKeyDown(KeyEventArgs kevent)
        {
            if (kevent.KeyCode == Keys.Enter || kevent.KeyCode == Keys.Space)
            {
                this.WasKeyEvent = true;
            }

            base.OnKeyDown(kevent);
        }

        protected override bool ProcessDialogKey(Keys keyData)
        {
            if (keyData == Keys.Enter)
            {
                this.WasKeyEvent = true;
            }

            return base.ProcessDialogKey(keyData);
        }
    }
}
