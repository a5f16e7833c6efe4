/*
 * Menu strip renderer that draws enabled item text in one constant color and paints its own
 * selection backgrounds. Selected drop-down items get a solid fill, and a selected top-level item
 * whose drop-down is closed gets a fill plus a border. Disabled items and every other state are
 * left to the base professional renderer.
 */
using System.Drawing;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    internal class PelbeRexMenuStripRenderer : ToolStripProfessionalRenderer
    {
        /// <summary>
        /// The default constructor uses the menu-strip color table, and the other constructor
        /// accepts any table.
        /// </summary>
        public PelbeRexMenuStripRenderer() : base(new PelbeRexMenuStripColorTable())
        {
        }
        public PelbeRexMenuStripRenderer(ProfessionalColorTable colorTable) : base(colorTable)
        {
        }
        protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
        {
            // Enabled items get the constant foreground, while disabled items keep the color the
            // base renderer chooses.
            if (e.Item.Enabled)
            {
                e.TextColor = CoreFormsConstants.COLOR_MENU_ITEM_FOREGROUND;
            }
            base.OnRenderItemText(e);
        }
        protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e)
        {
            if (!e.Item.Enabled)
            {
                base.OnRenderMenuItemBackground(e);
            }
            else
            {
                // Selected drop-down items get a solid fill over the item's whole bounds.
                if (e.Item.IsOnDropDown)
                {
                    if (e.Item.Selected)
                    {
                        System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, e.Item.Width, e.Item.Height);
                        using (SolidBrush brush = new SolidBrush(CoreFormsConstants.COLOR_MENU_ITEM_SELECTED_BACKGROUND))
                        {
                            e.Graphics.FillRectangle(brush, rect);
                        }
                    }
                    else
                    {
                        base.OnRenderMenuItemBackground(e);
                        return;
                    }
                }
                else
                {
                    // Assumes that every top-level item is a ToolStripMenuItem.
                    ToolStripMenuItem toolStripItem = (ToolStripMenuItem)e.Item;
                    // When the item's drop-down is open, the base renderer draws its background.
                    if (!toolStripItem.DropDown.Visible)
                    {
                        if (e.Item.Selected)
                        {
                            System.Drawing.Rectangle rect1 = new System.Drawing.Rectangle(0, 0, e.Item.Width, e.Item.Height);
                            using (SolidBrush brush = new SolidBrush(CoreFormsConstants.COLOR_MENU_STRIP_TOP_LEVEL_HIGHLIGHT))
                            {
                                e.Graphics.FillRectangle(brush, rect1);
                            }
                            // The border rectangle is one pixel smaller because DrawRectangle
                            // includes its far edge: for a 60 by 22 item it runs from (0,0) to
                            // (59,21) and stays inside the item.
                            var rect2 = new System.Drawing.Rectangle(0, 0, e.Item.Width - 1, e.Item.Height - 1);
                            using (Pen pen = new Pen(this.ColorTable.MenuBorder))
                            {
                                e.Graphics.DrawRectangle(pen, rect2);
                            }
                        }
                        else
                        {
                            base.OnRenderMenuItemBackground(e);
                        }
                    }
                    else
                    {
                        base.OnRenderMenuItemBackground(e);
                    }
                }
            }
        }
    }
}
