/*
 * Tab page, captioned with a layout item's display name, that fills itself with a
 * MultiTransformerControl built from that item's children and exposes the item through LayoutItem.
 */
using System.Drawing;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    internal class MultiTransformerTabPage : TabPage
    {
        private readonly LayoutItem m_LayoutItem;

        public LayoutItem LayoutItem
        {
            get { return this.m_LayoutItem; }
        }

        /// <summary>
        /// The caption is read from item in the base call, so a null item fails before any field is
        /// set.
        /// </summary>
        public MultiTransformerTabPage(LayoutItem item, TransformerMetaDataCollection meta, Project project) : base(item.DisplayName)
        {
            this.m_LayoutItem = item;

            this.BackColor = Color.White;
            this.Padding = new Padding(8, 1, 8, 8);

            MultiTransformerControl mtc = new MultiTransformerControl()
            {
                Dock = DockStyle.Fill
            };

            mtc.LoadTransformerViews(meta, item.Items, project);
            this.Controls.Add(mtc);
            // PostConfigure runs after loading and passes true to hide the control's Export label.
            mtc.PostConfigure(true);
        }
    }
}
