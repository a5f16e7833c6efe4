/*
 * A tab page, titled from a resource string, hosts one GeneralControl docked to fill it. That
 * control is created by whichever Initialize overload matches library, project or scenario scope.
 * GetActiveDataFeed and SetActiveItemType forward to Controls[0], so an Initialize call has to
 * come first.
 */
using PelbeRex.Core.Forms.Properties;

namespace PelbeRex.Core.Forms
{
    internal class GeneralControlTabPage : System.Windows.Forms.TabPage
    {
        #region Constructors

        public GeneralControlTabPage() : base(Resources.CORE_FORMS_GENERAL)
        {
            BackColor = System.Drawing.Color.White;
            Padding = new System.Windows.Forms.Padding(2, 4, 4, 3);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The control is fully initialized, including its tree and default selection, before it is
        /// added to the page.
        /// </summary>
        public void Initialize(Library library, IDataFeedExplorer interf)
        {
            GeneralControl control = new GeneralControl { Dock = System.Windows.Forms.DockStyle.Fill };
            control.Initialize(library, interf);

            Controls.Add(control);
        }

        public void Initialize(Project project, IDataFeedExplorer interf)
        {
            GeneralControl control = new GeneralControl { Dock = System.Windows.Forms.DockStyle.Fill };
            control.Initialize(project, interf);

            Controls.Add(control);
        }

        public void Initialize(Scenario scenario, DataFeedCollection scenarioDataFeeds, IDataFeedExplorer interf)
        {
            GeneralControl control = new GeneralControl { Dock = System.Windows.Forms.DockStyle.Fill };
            control.Initialize(scenario, scenarioDataFeeds, interf);

            Controls.Add(control);
        }

        /// <summary>
        /// Casts the first child to GeneralControl; before any Initialize, Controls is empty and
        /// the indexer throws.
        /// </summary>
        public DataFeed GetActiveDataFeed()
        {
            return ((GeneralControl)Controls[0]).GetActiveDataFeed();
        }

        public void SetActiveItemType(GeneralControlItemType itemType)
        {
            ((GeneralControl)Controls[0]).SetActiveItemType(itemType);
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Child controls are disposed one by one before the base disposal runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && !IsDisposed)
            {
                foreach (var control in Controls)
                {
                    ((System.Windows.Forms.Control)control).Dispose();
                }
            }

            base.Dispose(disposing);
        }

        #endregion
    }
}
