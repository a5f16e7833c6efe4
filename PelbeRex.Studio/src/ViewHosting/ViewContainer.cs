/*
 * Wraps one view under a titled header. The view fills a FillPanel docked below the header, and
 * clicking the header gives the view focus. The highlight flag is stored here and passed to the
 * header, which repaints in its active or inactive style. HostedView and the click handler both
 * read the view back as the fill panel's first child.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using PelbeRex.Core.Forms;
using ViewLayout;

namespace ViewHosting
{
    internal class ViewContainer : UserControl
    {
        private bool m_IsHighlighted;

        private IContainer components = null;
        private readonly FillPanel m_FillPanel;
        private readonly ViewHeaderPanel m_HeaderPanel;

        public ViewContainer(string title, PelbeRexView view)
        {
            InitializeComponent();

            m_HeaderPanel = new ViewHeaderPanel(title);
            m_FillPanel = new FillPanel();

            // The fill panel is added before the top-docked header, so WinForms docks the header
            // first and the fill panel takes only the remaining space.
            Controls.Add(m_FillPanel);
            Controls.Add(m_HeaderPanel);

            view.Dock = DockStyle.Fill;
            m_FillPanel.Controls.Add(view);

            Dock = DockStyle.Fill;

            m_HeaderPanel.MouseClick += OnHeaderMouseClick;
        }

        private void OnHeaderMouseClick(object sender, MouseEventArgs e)
        {
            // The count check keeps a click on an empty fill panel from indexing past the end of
            // its child list.
            if (m_FillPanel.Controls.Count > 0)
            {
                ((PelbeRexView)m_FillPanel.Controls[0]).Focus();
            }
        }

        public bool IsHighlighted()
        {
            return m_IsHighlighted;
        }

        public void SetIsHighlighted(bool value)
        {
            m_IsHighlighted = value;
            
            if (m_HeaderPanel != null)
            {
                m_HeaderPanel.SetActive(value);
            }
        }

        public PelbeRexView HostedView()
        {
            return (PelbeRexView)m_FillPanel.Controls[0];
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Name = "ViewContainer";
            Size = new Size(319, 171);
            
            ResumeLayout(false);
        }
    }
}
