using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// The base class for every view that a WinFormSession creates and the application hosts.
    /// </summary>
    [ToolboxItem(false)]
    public class PelbeRexView : UserControl
    {
        private WinFormSession m_Session;
        private Library m_Library;
        private Project m_Project;
        private Scenario m_Scenario;
        private readonly CommandCollection m_Commands = new CommandCollection();

        /// <summary>
        /// Gets the session that created this view.
        /// </summary>
        public WinFormSession Session
        {
            get { return m_Session; }
        }

        /// <summary>
        /// Gets the library for this view (the project's library when only a project is given).
        /// </summary>
        public Library Library
        {
            get { return m_Library; }
        }

        /// <summary>
        /// Gets the project for this view (the scenario's project when only a scenario is given).
        /// </summary>
        public Project Project
        {
            get { return m_Project; }
        }

        /// <summary>
        /// Gets the scenario for this view.
        /// </summary>
        public Scenario Scenario
        {
            get { return m_Scenario; }
        }

        /// <summary>
        /// Gets the commands this view offers; the application routes its menu commands to them.
        /// </summary>
        public CommandCollection Commands
        {
            get { return m_Commands; }
        }

        /// <summary>
        /// Gets or sets the small image shown beside the view's title; a view that sets none
        /// shows a blank one.
        /// </summary>
        public Image Image16x16 { get; set; } = Properties.Resources.Blank16x16;

        /// <summary>
        /// Sets the session, library, project and scenario for the view. A missing library or
        /// project is taken from the object below it.
        /// </summary>
        protected internal void InitType(WinFormSession session, Library library, Project project, Scenario scenario)
        {
            m_Session = session;
            m_Scenario = scenario;
            m_Project = project;
            m_Library = library;

            if (m_Project == null && m_Scenario != null)
            {
                m_Project = m_Scenario.Project;
            }

            if (m_Library == null && m_Project != null)
            {
                m_Library = m_Project.Library;
            }
        }

        /// <summary>
        /// Resets the view to its original state; called once the view has its session and data.
        /// </summary>
        protected internal virtual void InitializeView()
        {
            m_Commands.Clear();
        }

        /// <summary>
        /// Creates the context menu for the view from its commands. Returns null when there are no commands.
        /// </summary>
        protected virtual ContextMenuStrip CreateContextMenuStrip()
        {
            if (m_Commands.Count == 0)
            {
                return null;
            }

            ContextMenuStrip menu = new ContextMenuStrip();
            menu.Renderer = new PelbeRexMenuStripRenderer();
            Command.FillToolStrip(menu, m_Commands);
            menu.Opening += (sender, e) => Command.UpdateToolStrip(menu);

            return menu;
        }

        /// <summary>
        /// Gives the view its context menu once its handle exists.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);

            if (this.ContextMenuStrip == null)
            {
                this.ContextMenuStrip = this.CreateContextMenuStrip();
            }
        }
    }
}
