/*
 * Wraps a MultiDataFeedControl in a tab page titled with the layout item's display name and
 * forwards loading, feed activation and active-feed queries straight to it. Because the control is
 * initialized in the constructor, callers may call LoadView or an Activate method at once, and
 * each Activate call loads the view first if needed.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    // This class defines the tab page embedding a multi-data feed control
    internal class MultiDataFeedTabPage : System.Windows.Forms.TabPage
    {
        private readonly LayoutItem _item;
        private readonly MultiDataFeedControl _multiDataFeedControl;

        // Constructors
        public MultiDataFeedTabPage(LayoutItem item, DataFeedCollection dataFeeds,
            Layout layout, LayoutItemCollection items, IDataFeedExplorer expInterface) :
            base(item.DisplayName)
        {
            _item = item;
            _multiDataFeedControl = new MultiDataFeedControl();

            this.Padding = new Padding(2, 4, 4, 3);
            this.BackColor = Color.White;

            // Must run before LoadView, which reads the stored feeds, layout items and explorer to
            // build the tree.
            _multiDataFeedControl.Initialize(dataFeeds, layout, items, expInterface);
            _multiDataFeedControl.Dock = DockStyle.Fill;

            this.Controls.Add(_multiDataFeedControl);
        }

        public LayoutItem LayoutItem
        {
            get { return _item; }
        }

        protected override void Dispose(bool disposing)
        {
            // Disposing the children reaches the multi data feed control, whose own Dispose
            // releases its sheet monitors and feed views.
            if (disposing && !this.IsDisposed)
            {
                // If it is disposing, then dispose all managed resources.
                foreach (Control control in this.Controls)
                {
                    control.Dispose();
                }
            }

            // Always pass base the parameter.
            base.Dispose(disposing);
        }

        public void LoadView()
        {
            _multiDataFeedControl.LoadView();
        }

        public void ActivateFirstDataFeed()
        {
            _multiDataFeedControl.ActivateFirstDataFeed();
        }

        public bool ActivateDataFeed(string name)
        {
            return _multiDataFeedControl.ActivateDataFeed(name);
        }

        public bool ActivateDataFeedByLayoutPath(string dataFeedName, string layoutPath)
        {
            return _multiDataFeedControl.ActivateDataFeedByLayoutPath(dataFeedName, layoutPath);
        }

        /// <summary>
        /// Null until a feed is activated or selected in the tree.
        /// </summary>
        public DataFeed GetActiveDataFeed()
        {
            return _multiDataFeedControl.ActiveDataFeed;
        }
    }
}
