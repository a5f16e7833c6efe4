/*
 * A flat WinForms button that carries the FileVizDescriptor, Scenario and nullable iteration and
 * timestep it was created for, exposing them as read-only properties. The constructor sets a white
 * background, gray text and a light-gray flat border, and OnPaint draws a light-gray border around
 * the client area after the base painting.
 */
using System.Drawing;
using System.Windows.Forms;
using PelbeRex.Core;
using PelbeRex.Core.Forms;

namespace PelbeRex.Core.Forms
{
    internal class FileVizButton : Button
    {
        #region Private members

        private readonly FileVizDescriptor m_Descriptor;
        private readonly Scenario m_Scenario;

        /// <summary>
        /// A null iteration or timestep is stored as is; nothing here replaces it with a default.
        /// </summary>
        private readonly int? m_Iteration;
        private readonly int? m_Timestep;

        #endregion

        #region Protected methods

        protected override void OnPaint(PaintEventArgs e)
        {
            // The border is drawn after base.OnPaint so it lies on top of what the button painted;
            // drawn first, the base painting would cover it.
            base.OnPaint(e);
            ControlPaint.DrawBorder(e.Graphics, this.ClientRectangle, Color.LightGray, ButtonBorderStyle.Solid);
        }

        #endregion

        #region Constructors

        public FileVizButton(FileVizDescriptor desc, Scenario scenario, int? iteration, int? timestep) 
        { 
            this.FlatStyle = FlatStyle.Flat;
            this.FlatAppearance.BorderColor = Color.LightGray;
            this.FlatAppearance.MouseOverBackColor = Color.Transparent;
            this.BackColor = System.Drawing.Color.White;
            this.ForeColor = System.Drawing.Color.Gray;

            m_Descriptor = desc;
            m_Scenario = scenario;
            m_Iteration = iteration;
            m_Timestep = timestep;
        }

        #endregion

        #region Public properties

        public FileVizDescriptor Descriptor
        {
            get { return m_Descriptor; }
        }

        public Scenario Scenario
        {
            get { return m_Scenario; }
        }

        public int? Iteration
        {
            get { return m_Iteration; }
        }

        public int? Timestep
        {
            get { return m_Timestep; }
        }

        #endregion
    }
}
