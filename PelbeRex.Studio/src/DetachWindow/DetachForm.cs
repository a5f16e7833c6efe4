/*
 * Hosts one view in its own window, docked to fill the client area. AttachView stores a tag whose
 * exact type decides which source object the form listens to, and Dispose reads the same tag to
 * detach those handlers, so Tag must keep its value from AttachView until disposal. When the
 * tagged library, project or scenario changes, the title is reread from its name. When the tagged
 * project or scenario is deleted from its library, the window closes.
 */
using System.Windows.Forms;

using PelbeRex.Core;
using PelbeRex.Core.Forms;

namespace DetachWindow
{
    internal partial class DetachForm : Form
    {
        private PelbeRexView view;

        public PelbeRexView View
        {
            get { return this.view; }
            set { this.view = value; }
        }

        public DetachForm()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Tag is set first because AddEventHandlers, called last, picks its subscriptions from the
        /// tag's runtime type; the title passed in is only the starting text and is replaced on the
        /// next property change.
        /// </summary>
        public void AttachView(
            PelbeRexView ctrl,
            string title,
            object tag)
        {
            this.Tag = tag;
            this.Text = title;
            this.View = ctrl;
            ctrl.Dock = DockStyle.Fill;
            this.Controls.Add(ctrl);
            this.AddEventHandlers();
        }

        protected override void Dispose(bool disposing)
        {
            // Handlers are removed only on the first explicit dispose, so the source objects'
            // events stop holding a reference to this form.
            if ((disposing) && (!this.IsDisposed))
            {
                this.RemoveEventHandlers();

                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        private void AddEventHandlers()
        {
            // Matches exact types with GetType ==, so a subclass of Library or of the tag classes
            // gets no subscriptions; the project and scenario cases also listen for deletions on
            // their owning library.
            if (this.Tag.GetType() == typeof(Library))
            {
                 ((Library)(this.Tag)).PropertyChanged
                    += this.OnObjectPropertyChanged;
            }
            else if (this.Tag.GetType() == typeof(ProjectExplorerTag))
            {
                ((ProjectExplorerTag)(this.Tag)).Project.PropertyChanged
                    += this.OnObjectPropertyChanged;

                ((ProjectExplorerTag)(this.Tag)).Project.Library.ProjectDeleted
                    += this.OnProjectDeleted;

            }
            else if (this.Tag.GetType() == typeof(ScenarioExplorerTag))
            {
                ((ScenarioExplorerTag)(this.Tag)).Scenario.PropertyChanged
                    += this.OnObjectPropertyChanged;

                ((ScenarioExplorerTag)(this.Tag)).Scenario.Library.ScenarioDeleted
                    += this.OnScenarioDeleted;
            }
        }

        /// <summary>
        /// Mirrors AddEventHandlers branch for branch; both must change together, or a handler
        /// stays attached after disposal.
        /// </summary>
        private void RemoveEventHandlers()
        {
            if (this.Tag.GetType() == typeof(Library))
            {
                ((Library)(this.Tag)).PropertyChanged
                    -= this.OnObjectPropertyChanged;
            }
            else if (this.Tag.GetType() == typeof(ProjectExplorerTag))
            {
                ((ProjectExplorerTag)(this.Tag)).Project.PropertyChanged
                    -= this.OnObjectPropertyChanged;

                ((ProjectExplorerTag)(this.Tag)).Project.Library.ProjectDeleted
                    -= this.OnProjectDeleted;

            }
            else if (this.Tag.GetType() == typeof(ScenarioExplorerTag))
            {
                ((ScenarioExplorerTag)(this.Tag)).Scenario.PropertyChanged
                    -= this.OnObjectPropertyChanged;

                ((ScenarioExplorerTag)(this.Tag)).Scenario.Library.ScenarioDeleted
                    -= this.OnScenarioDeleted;
            }
        }

        /// <summary>
        /// Ignores which property changed and rereads the name from the tag each time; a scenario
        /// supplies DisplayName, while a library or project supplies Name.
        /// </summary>
        private void OnObjectPropertyChanged(
            object sender,
            PelbeRex.Core.PropertyChangeEventArgs e)
        {
            if (this.Tag.GetType() == typeof(Library))
            {
                this.Text = ((Library)(this.Tag)).Name;
            }
            else if (this.Tag.GetType() == typeof(ProjectExplorerTag))
            {
                this.Text = ((ProjectExplorerTag)(this.Tag)).Project.Name;
            }
            else if ( this.Tag.GetType() == typeof (ScenarioExplorerTag))
            {
                this.Text = ((ScenarioExplorerTag)(this.Tag)).Scenario.DisplayName;
            }
        }

        /// <summary>
        /// Deletion events arrive for every project in the library, so the window closes only when
        /// the deleted project equals the tagged one under ==.
        /// </summary>
        private void OnProjectDeleted(object sender, PelbeRex.Core.ProjectEventArgs e)
        {
            if (((ProjectExplorerTag)(this.Tag)).Project == e.Project)
            {
                this.Close();
            }
        }

        /// <summary>
        /// Same filter as for projects: other scenarios deleted from the library leave this window
        /// open.
        /// </summary>
        private void OnScenarioDeleted(object sender, PelbeRex.Core.ScenarioEventArgs e)
        {
            if (((ScenarioExplorerTag)(this.Tag)).Scenario == e.Scenario)
            {
                this.Close();
            }
        }
    }
}
