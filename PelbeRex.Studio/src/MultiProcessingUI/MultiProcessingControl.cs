/*
 * Hosts a label and a combo box, paints a highlight box behind the label while the combo is
 * enabled or the label is hovered, and runs one tooltip for both children. Mouse events from the
 * children and from the control itself set m_OverLabel or m_OverCombo, then UpdateToolTip picks
 * the text to show. m_ToolTipShown stops a shown tooltip from being shown again on every mouse
 * move. HideToolTip clears all three flags, so leaving, losing focus, a visibility change, combo
 * focus and disposal all reset that state.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using PelbeRex.Core;
using PelbeRex.Core.Forms;

namespace MultiProcessingUI
{
    internal class MultiProcessingControl : UserControl
    {
        private bool m_LabelHovered;
        private bool m_OverLabel;
        private bool m_OverCombo;
        /// <summary>
        /// Set between ShowToolTip and HideToolTip. While it is set, UpdateToolTip shows nothing
        /// new, so the tooltip stays still as the mouse moves.
        /// </summary>
        private bool m_ToolTipShown;

        private readonly ToolTip m_ToolTip = new ToolTip();
        private IContainer components = null;
        private Label LabelMP;
        private ComboBox ComboBoxMP;

        public MultiProcessingControl(Color backColor)
        {
            InitializeComponent();

            BackColor = backColor;

            LabelMP.MouseEnter += OnLabelMouseEnter;
            LabelMP.MouseLeave += OnLabelMouseLeave;
            LabelMP.MouseMove += OnLabelMouseMove;
            ComboBoxMP.MouseMove += OnComboMouseMove;
            ComboBoxMP.MouseLeave += OnComboMouseLeave;
            ComboBoxMP.GotFocus += OnComboGotFocus;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !IsDisposed)
            {
                // Hides the tooltip before disposing it, because HideToolTip calls m_ToolTip.Hide.
                HideToolTip();
                m_ToolTip.Dispose();

                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        public Label MultiprocessingLabel()
        {
            return LabelMP;
        }

        public ComboBox MultiprocessingCombo()
        {
            return ComboBoxMP;
        }

        public void SetControlsEnabled(bool enabled)
        {
            LabelMP.Enabled = enabled;
            ComboBoxMP.Enabled = enabled;
            // OnPaint draws the highlight from ComboBoxMP.Enabled, so a repaint is queued whenever
            // that may change.
            Invalidate();
        }

        public void SetComboEnabled(bool enabled)
        {
            // The label stays enabled because a disabled WinForms control raises no mouse events.
            // Its hover events drive both the highlight and the enable/disable tooltip.
            LabelMP.Enabled = true;
            ComboBoxMP.Enabled = enabled;
            Invalidate();
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            HideToolTip();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            HideToolTip();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            if ((ComboBoxMP.Enabled) || (m_LabelHovered))
            {
                // With the designer layout, the label sits at (5,7) and is 106 wide, which gives a
                // box at (4,3) of size 108x20 that frames the label.
                Rectangle rc = new Rectangle(LabelMP.Location.X - 1, 3, LabelMP.Width + 2, 20);
                using (Brush b = new SolidBrush(CoreFormsConstants.COLOR_MULTIPROCESSING_BACKGROUND))
                {
                    e.Graphics.FillRectangle(b, rc);
                }

                using (Pen p = new Pen(CoreFormsConstants.COLOR_MULTIPROCESSING_BORDER_HIGHLIGHT))
                {
                    e.Graphics.DrawRectangle(p, rc);
                }

                // The label takes the fill colour so its own background does not show as a
                // differently coloured patch inside the box.
                LabelMP.BackColor = CoreFormsConstants.COLOR_MULTIPROCESSING_BACKGROUND;
            }
            else
            {
                LabelMP.BackColor = BackColor;
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            HideToolTip();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            m_OverLabel = false;
            m_OverCombo = false;

            // The label is tested first, so if the mouse is within both children's bounds, the
            // label wins.
            if (IsMouseOver(LabelMP))
            {
                m_OverLabel = true;
            }
            else if (IsMouseOver(ComboBoxMP))
            {
                m_OverCombo = true;
            }

            UpdateToolTip();
        }

        private void OnLabelMouseEnter(object sender, EventArgs e)
        {
            m_LabelHovered = true;
            Invalidate();
        }

        private void OnLabelMouseLeave(object sender, EventArgs e)
        {
            m_LabelHovered = false;
            HideToolTip();
            Invalidate();
        }

        /// <summary>
        /// Moves reported by the label itself are over the label, so its flag is set without a hit
        /// test.
        /// </summary>
        private void OnLabelMouseMove(object sender, MouseEventArgs e)
        {
            m_OverLabel = true;
            m_OverCombo = false;
            UpdateToolTip();
        }

        private void OnComboMouseMove(object sender, MouseEventArgs e)
        {
            m_OverLabel = false;
            m_OverCombo = true;
            UpdateToolTip();
        }

        private void OnComboMouseLeave(object sender, EventArgs e)
        {
            HideToolTip();
        }

        private void OnComboGotFocus(object sender, EventArgs e)
        {
            HideToolTip();
        }

        private void UpdateToolTip()
        {
            // Display ToolTip if MultiProcessing Label is hovered over
            if (m_OverLabel)
            {
                if (!m_ToolTipShown)
                {
                    Point pt = PointToClient(PointToScreen(LabelMP.Location));
                    
                    // The text offers the opposite of the current state: when the combo is
                    // enabled, the tooltip says "Disable".
                    if (ComboBoxMP.Enabled)
                    {
                        ShowToolTip("Disable Multiprocessing", pt.X, pt.Y);
                    }
                    else
                    {
                        ShowToolTip("Enable Multiprocessing", pt.X, pt.Y);
                    }
                }
            }

            // Display ToolTip if ComboBox is hovered over and does not have the focus
            else if (m_OverCombo)
            {
                // No tooltip appears while the combo has focus, and OnComboGotFocus hides any
                // tooltip that is already showing.
                if (!m_ToolTipShown && !ComboBoxMP.Focused)
                {
                    Point pt = PointToClient(PointToScreen(ComboBoxMP.Location));
                    ShowToolTip("Multiprocessing Jobs", pt.X, pt.Y);
                }
            }

            // Hide display otherwise
            else
            {
                HideToolTip();
            }
        }

        private void ShowToolTip(string text, int x, int y)
        {
            // The tooltip is placed 32 pixels below the given point. For the label at y 7, that
            // puts it at y 39, below this 28-pixel-tall control.
            Point pt = new Point(x, y + 32);
            m_ToolTip.Show(text, this, pt);
            m_ToolTipShown = true;
        }

        private void HideToolTip()
        {
            m_ToolTip.Hide(this);
            // Clearing the hover flags here means the next mouse move must set them again before a
            // tooltip can reappear.
            m_ToolTipShown = false;
            m_OverLabel = false;
            m_OverCombo = false;
        }

        private static bool IsMouseOver(Control control)
        {
            Point pt = control.PointToClient(MousePosition);
            // Both the right and bottom edges are inclusive. For a 106-wide label, x 106 counts as
            // over it and x 107 does not.
            return (pt.X >= 0 && pt.Y >= 0 && pt.X <= control.Width) && !(pt.Y > control.Height);
        }

        /// <summary>
        /// Lays out the label at (5,7) and the combo at (133,4) inside a 193x28 control with a
        /// white background.
        /// </summary>
        private void InitializeComponent()
        {
            LabelMP = new Label();
            ComboBoxMP = new ComboBox();
            SuspendLayout();

            LabelMP.AutoSize = true;
            LabelMP.BackColor = Color.White;
            LabelMP.Location = new Point(5, 7);
            LabelMP.Margin = new Padding(4, 0, 4, 0);
            LabelMP.Name = "LabelMP";
            LabelMP.Size = new Size(106, 17);
            LabelMP.TabIndex = 0;
            LabelMP.Text = "Multiprocessing";

            ComboBoxMP.FormattingEnabled = true;
            ComboBoxMP.Location = new Point(133, 4);
            ComboBoxMP.Margin = new Padding(4, 4, 4, 4);
            ComboBoxMP.Name = "ComboBoxMP";
            ComboBoxMP.Size = new Size(55, 24);
            ComboBoxMP.TabIndex = 1;

            AutoScaleDimensions = new SizeF(8F, 16F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.White;
            Controls.Add(ComboBoxMP);
            Controls.Add(LabelMP);
            Margin = new Padding(4, 4, 4, 4);
            Name = "MultiProcessingControl";
            Size = new Size(193, 28);

            ResumeLayout(false);
            PerformLayout();
        }
    }
}
