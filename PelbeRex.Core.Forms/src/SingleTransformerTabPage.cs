/*
 * Tab page holding a SingleTransformerControl for one layout item; its title is the item's display
 * name when set explicitly, otherwise the metadata display name.
 */
using System.Drawing;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    internal class SingleTransformerTabPage : TabPage
    {
        #region Private Fields

        private readonly LayoutItem myLayoutItem;

        #endregion // Private Fields

        #region Constructors

        public SingleTransformerTabPage(LayoutItem item, TransformerMetaData meta, WinFormSession session, Project project)
            : base(item.DisplayNameExplicit ? item.DisplayName : meta.DisplayName)
        {
            // Kept so code handling the page can get back to its layout item.
            myLayoutItem = item;
            this.BackColor = Color.White;
            this.Padding = new Padding(8, 1, 8, 8);

            SingleTransformerControl ctrl = new SingleTransformerControl();
            ctrl.Dock = DockStyle.Fill;
            // True tells the view it is hosted in a tab page.
            ctrl.LoadTransformerView(meta, session, project, true);
            this.Controls.Add(ctrl);
        }

        #endregion // Constructors

        #region Public Properties

        public LayoutItem LayoutItem
        {
            get { return myLayoutItem; }
        }

        #endregion // Public Properties
    }
}
