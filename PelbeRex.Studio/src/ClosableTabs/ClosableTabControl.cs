/*
 * Shows tab pages as an owner-drawn strip where each tab has an icon, a centered title and a close
 * image, and turns clicks into close, close-all, close-all-but-this and detach requests raised as
 * events. Mouse moves hit-test the native control to keep hotTabIndex and mouseOverClose current,
 * and OnPaint reads both to pick the hovered close image. A left press on a close image raises
 * CloseRequested directly. A right press on a tab stores clickedTabIndex and opens the context
 * menu, whose items report that same index. The control does not close pages in answer to its own
 * events; the public close and tag methods do the closing, and tag lookups and painting cast pages
 * to ViewTabPage.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using NativeInterop;
using Studio.Ui.Events;
using LibraryFiles;
using Studio.Ui.Tabs;
using PelbeRex.Core.Forms;
using PelbeRex.Studio.Properties;

namespace ClosableTabs
{
    class ClosableTabControl : TabControl
    {
        private const int WM_SETFONT = 0x0030;
        private const int WM_FONTCHANGE = 0x001D;
        private const int TCM_HITTEST = 0x130D;

        private bool isHighlighted;
        private readonly SolidBrush selectedForeBrush;
        private readonly SolidBrush highlightedBackBrush;
        private readonly SolidBrush unselectedForeBrush;
        private readonly SolidBrush unselectedBackBrush;
        private readonly SolidBrush selectedBackBrush;
        private readonly Pen borderPen;
        private readonly SolidBrush backgroundBrush;
        private readonly StringFormat textFormat;
        private ContextMenuStrip contextMenu;
        private ToolStripMenuItem closeMenuItem;
        private ToolStripMenuItem closeAllMenuItem;
        private ToolStripMenuItem closeAllButThisMenuItem;
        private ToolStripMenuItem detachMenuItem;
        /// <summary>
        /// True while the cursor is inside the close rectangle of the hot tab; OnPaint honors it
        /// only for the tab at hotTabIndex.
        /// </summary>
        private bool mouseOverClose;
        public event EventHandler<IndexedCancelEventArgs> CloseRequested;
        public event EventHandler<IndexedCancelEventArgs> CloseAllRequested;
        public event EventHandler<IndexedCancelEventArgs> CloseAllButThisRequested;
        public event EventHandler<IndexedCancelEventArgs> DetachRequested;
        /// <summary>
        /// Index of the tab under the cursor, or -1 when none; set by mouse moves and reset when
        /// the mouse leaves.
        /// </summary>
        private int hotTabIndex = -1;
        /// <summary>
        /// Index of the tab hit by the last left or right press, or -1; the menu handlers report
        /// it, so it must be set before the menu opens.
        /// </summary>
        private int clickedTabIndex = -1;

        public ClosableTabControl()
        {
            // UserPaint hands all tab drawing to OnPaint, and double buffering keeps the frequent
            // hover repaints from flickering.
            SetStyle(
                ControlStyles.UserPaint | 
                ControlStyles.ResizeRedraw | 
                ControlStyles.AllPaintingInWmPaint |
                ControlStyles.OptimizedDoubleBuffer, true);

            selectedForeBrush = new SolidBrush(ThemeColors2.ActiveText);
            unselectedForeBrush = new SolidBrush(ThemeColors2.InactiveText);
            highlightedBackBrush = new SolidBrush(ThemeColors2.SelectedTabBackground);
            unselectedBackBrush = new SolidBrush(ThemeColors2.UnselectedTabBackground);
            selectedBackBrush = new SolidBrush(ThemeColors2.SelectedTabBackground);
            backgroundBrush = new SolidBrush(ThemeColors2.WindowBackground);
            borderPen = new Pen(CoreFormsConstants.COLOR_CONTAINER_BORDER);

            // NoWrap with no trimming keeps each title on one centered line; text wider than
            // textRect is clipped, not ellipsized.
            textFormat = new StringFormat()
            {
                Alignment = StringAlignment.Center,
                LineAlignment = StringAlignment.Center,
                Trimming = StringTrimming.None,
                FormatFlags = (StringFormatFlags.NoWrap)
            };

            ShowToolTips = true;
            BackColor = ThemeColors2.WindowBackground;
            Dock = DockStyle.Fill;

            CreateContextMenu();
        }

        public bool IsHighlighted
        {
            get { return isHighlighted; }
            set
            {
                // Invalidate(true) also repaints child controls, since the selected tab's back
                // brush depends on this flag.
                if (value != isHighlighted) { Invalidate(true); }
                isHighlighted = value;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The brushes, pen and string format hold GDI resources and are released only on an
            // explicit dispose of a control not yet disposed.
            if (disposing && (!IsDisposed))
            {
                selectedForeBrush?.Dispose();
                unselectedForeBrush?.Dispose();
                highlightedBackBrush?.Dispose();
                unselectedBackBrush?.Dispose();
                selectedBackBrush?.Dispose();
                backgroundBrush?.Dispose();
                borderPen?.Dispose();
                textFormat?.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The typed foreach casts each page, so a page that isn't a ViewTabPage throws
        /// InvalidCastException; the first child of the first matching page is returned as the
        /// view, and null means no page has an equal tag.
        /// </summary>
        public PelbeRexView FindViewByTag(object tag)
        {
            foreach (ViewTabPage t in TabPages)
            {
                if (LibraryFileFactory.AreTagsEqual(t.Tag, tag)) { return (PelbeRexView)(t.Controls[0]); }
            }

            return null;
        }

        /// <summary>
        /// Selects only the first page whose tag matches and moves focus to the control; an
        /// unmatched tag leaves the selection unchanged.
        /// </summary>
        public void SelectTabByTag(object tag)
        {
            foreach (ViewTabPage t in TabPages)
            {
                if (LibraryFileFactory.AreTagsEqual(t.Tag, tag))
                {
                    SelectedTab = t;
                    Focus();
                    break;
                }
            }
        }

        /// <summary>
        /// The successor is chosen before disposing because the index no longer names the same page
        /// afterwards: closing index 3 of 5 selects the old index 2, closing index 0 selects the
        /// old index 1, and closing the only page selects nothing.
        /// </summary>
        public void CloseTabAt(int index)
        {
            TabPage currentTab = TabPages[index];
            TabPage newSelectedTab = GetNextSelectedTab(index);
            currentTab.Dispose();

            if (null != newSelectedTab)
            {
                SelectedTab = newSelectedTab;
            }
        }

        public void CloseTabByTag(object tag)
        {
            TabPage newSelectedTab = null;

            // Walks from the end, so when several pages share a tag, only the last of them is
            // closed.
            for (int i = TabPages.Count - 1; i >= 0; i--)
            {
                TabPage tab = TabPages[i];

                if (LibraryFileFactory.AreTagsEqual(tab.Tag, tag))
                {
                    newSelectedTab = GetNextSelectedTab(i);
                    tab.Dispose();
                    break;
                }
            }

            if (null != newSelectedTab)
            {
                SelectedTab = newSelectedTab;
            }
        }

        /// <summary>
        /// The backward walk keeps lower indices valid while pages are disposed; an index outside
        /// the range closes every page, and no selection is set here.
        /// </summary>
        public void CloseAllButTab(int index)
        {
            for (int i = TabPages.Count - 1; i >= 0; i--)
            {
                TabPage tab = TabPages[i];
                if (i != index) { tab.Dispose(); }
            }
        }

        public void CloseAllTabs()
        {
            // Disposed from last to first so each index still names an existing page.
            for (int i = TabPages.Count - 1; i >= 0; i--)
            {
                TabPages[i].Dispose();
            }
        }

        public void RenameTabByTag(object tag, string text)
        {
            foreach (ViewTabPage t in TabPages)
            {
                if (LibraryFileFactory.AreTagsEqual(t.Tag, tag))
                {
                    t.SetTitle(text);
                    break;
                }
            }
        }

        /// <summary>
        /// Runs the native font setup once the handle exists, since OnFontChanged sends messages
        /// through Handle.
        /// </summary>
        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            OnFontChanged(EventArgs.Empty);
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);

            // ToHfont creates a GDI font from Font; the nonzero last argument of WM_SETFONT asks
            // the control to redraw with it, and UpdateStyles then reapplies the control styles.
            IntPtr hFont = Font.ToHfont();
            NativeMethods2.SendMessage(Handle, WM_SETFONT, hFont, new IntPtr(-1));
            NativeMethods2.SendMessage(Handle, WM_FONTCHANGE, IntPtr.Zero, IntPtr.Zero);
            UpdateStyles();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            // Clearing the hot index alone hides the hover close image, because OnPaint checks
            // mouseOverClose only for the hot tab.
            hotTabIndex = -1;
            Invalidate();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            NativeMethods2.TCHITTESTINFO hitTest = new NativeMethods2.TCHITTESTINFO(e.X, e.Y);
            // The native hit test returns the tab index under the point or -1; repainting only
            // when that index changes avoids a redraw on every move.
            int hit = NativeMethods2.SendHitTestMessage(Handle, TCM_HITTEST, IntPtr.Zero, ref hitTest);

            if (hit != hotTabIndex)
            {
                hotTabIndex = hit;
                Invalidate();
            }

            if (hotTabIndex == -1) { return; }

            bool oldMouseOver = mouseOverClose;
            Rectangle closeRect = GetCloseRect(hotTabIndex);
            Point mousePos = PointToClient(Cursor.Position);
            // The cursor position is tested against the hot tab's close rectangle, and a change
            // either way repaints so the close image swaps.
            mouseOverClose = closeRect.Contains(mousePos);

            if (mouseOverClose != oldMouseOver)
            {
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.FillRectangle(backgroundBrush, Bounds);
            // With no pages there is no strip to draw, and GetTabRect(0) would throw.
            if (TabPages.Count == 0) { return; }

            using (Pen borderPen = new Pen(CoreFormsConstants.COLOR_CONTAINER_BORDER))
            {
                // Uses tab 0's height for the line under the strip.
                Rectangle refTabRectangle = GetTabRect(0);
                e.Graphics.DrawLine(borderPen, Bounds.Left, Bounds.Top + refTabRectangle.Height + 1, Bounds.Right, Bounds.Top + refTabRectangle.Height + 1);
            }

            for (int i = 0; i < TabPages.Count; i++)
            {
                ViewTabPage tab = (ViewTabPage)(TabPages[i]);
                bool mouseOver = hotTabIndex == i;
                bool selected = ((object)tab == (object)SelectedTab);
                Rectangle rect = GetTabRect(i);
                // The first tab is widened 2 pixels to the left so its fill reaches the start of
                // the strip.
                int leftOffset = i == 0 ? 2 : 0;
                Rectangle drawRect1 = new Rectangle(rect.Left - leftOffset, rect.Top - 1, rect.Width + leftOffset, rect.Height + 2);
                Rectangle drawRect2 = new Rectangle(rect.Left - leftOffset, rect.Top - 1, rect.Width + leftOffset, rect.Height + 2);
                Rectangle fillRect = selected ? drawRect1 : drawRect2;
                // Text starts 23 pixels in, past the icon, and gives up 22 more plus one on the
                // right for the close image: a 150-wide tab leaves 104 pixels for text.
                Rectangle textRect = new Rectangle(rect.Left + 23, rect.Top, rect.Width - 23 - 22 - 1, rect.Height - 1);
                // The close image sits 22 pixels left of the rectangle's right edge at half its
                // height minus 8; a rectangle 37 high gives Y = 18 - 8 = 10.
                Rectangle closeRect = GetCloseRectFromTabRect(drawRect2);
                // The icon sits 7 pixels in from the left of the same rectangle, at the same Y as
                // the close image.
                Rectangle iconRect = GetIconRectFromTabRect(drawRect2);
                Brush backColor = isHighlighted ? highlightedBackBrush : selectedBackBrush;
                Brush backBrush = selected ? backColor : unselectedBackBrush;
                Brush foreBrush = selected ? selectedForeBrush : unselectedForeBrush;
                Image closeImage = Resources.WUbNPg7Wiy();

                e.Graphics.FillRectangle(backBrush, fillRect);
                e.Graphics.DrawString(tab.Text, tab.Font, foreBrush, textRect, textFormat);
                e.Graphics.DrawImage(tab.GetIcon(), iconRect.Left, iconRect.Top, 16, 16);

                // The hover close image shows only on the tab under the cursor, and only while the
                // cursor is on its close rectangle.
                if (mouseOver && mouseOverClose) { closeImage = Resources.VagNGAnHQX(); }
                e.Graphics.DrawImage(closeImage, closeRect.Left, closeRect.Top, 16, 16);

                using (Pen hidTabBorderPen = new Pen(CoreFormsConstants.COLOR_CONTAINER_BORDER))
                {
                    // Top and right edges are drawn on every tab; only unselected tabs also get a
                    // bottom line, so the selected tab looks open toward its page.
                    e.Graphics.DrawLine(hidTabBorderPen, drawRect1.Left, drawRect1.Top - 1, drawRect1.Right - 1, drawRect1.Top - 1);
                    e.Graphics.DrawLine(hidTabBorderPen, drawRect1.Right - 1, drawRect1.Top - 1, drawRect1.Right - 1, drawRect1.Bottom + 2);

                    if (!selected)
                    {
                        e.Graphics.DrawLine(hidTabBorderPen, drawRect1.Left, drawRect1.Bottom - 2, drawRect1.Right - 1, drawRect1.Bottom - 2);
                    }
                }
            }
        }

        protected override void WndProc(ref Message m)
        {
            // Before the base handler sees this message, its LParam is rebuilt by MakeLParam from
            // 37 and Padding.Y + 5; with Padding.Y of 3 the second value is 8.
            if (m.Msg == 0x132B)
            {
                int tabHeight = 37;
                m.LParam = NativeMethods2.MakeLParam(tabHeight, Padding.Y + 5);
            }

            else if (m.Msg == 0x1328)
            {
                // The rectangle at LParam is enlarged by 4 left, 4 right, 2 up and 4 down, then
                // written back in place: {10,20,110,60} becomes {6,18,114,64}.
                NativeMethods2.NativeRect r = (NativeMethods2.NativeRect)m.GetLParam(typeof(NativeMethods2.NativeRect));
                r.Left -= 4;
                r.Right += 4;
                r.Top -= 2;
                r.Bottom += 4;
                Marshal.StructureToPtr(r, m.LParam, true);
            }

            else if (m.Msg == 0x0201)
            {
                // A press on a tab's close rectangle raises CloseRequested; if a handler sets
                // Cancel, the message number is replaced with zero so the base handler does not
                // process the press. A press elsewhere on a tab passes through unchanged.
                Point mousePos = PointToClient(Cursor.Position);
                NativeMethods2.TCHITTESTINFO hitTest = new NativeMethods2.TCHITTESTINFO(mousePos.X, mousePos.Y);
                clickedTabIndex = NativeMethods2.SendHitTestMessage(Handle, TCM_HITTEST, IntPtr.Zero, ref hitTest);

                if (-1 != clickedTabIndex)
                {
                    if (GetCloseRect(clickedTabIndex).Contains(mousePos))
                    {
                        IndexedCancelEventArgs args = new IndexedCancelEventArgs(clickedTabIndex);
                        CloseRequested?.Invoke(this, args);

                        if (args.Cancel)
                        {
                            m.Msg = 0x0000;
                        }
                    }
                }
            }

            else if (m.Msg == 0x0204)
            {
                // A right press on a tab records its index, opens the menu at the cursor and
                // zeroes the message number so the base handler does not process it; presses off
                // the tabs pass through.
                Point mousePos = PointToClient(Cursor.Position);
                NativeMethods2.TCHITTESTINFO hitTest = new NativeMethods2.TCHITTESTINFO(mousePos.X, mousePos.Y);

                clickedTabIndex = NativeMethods2.SendHitTestMessage(Handle, TCM_HITTEST, IntPtr.Zero, ref hitTest);

                if (-1 != clickedTabIndex)
                {
                    contextMenu.Show(Cursor.Position);
                    m.Msg = 0x0000;
                }
            }

            base.WndProc(ref m);
        }

        /// <summary>
        /// Hit-test counterpart of the close rectangle drawn in OnPaint, built from GetTabRect, so
        /// tabIndex must be a valid page index.
        /// </summary>
        private Rectangle GetCloseRect(int tabIndex)
        {
            Rectangle tabRect = GetTabRect(tabIndex);
            return GetCloseRectFromTabRect(tabRect);
        }

        private static Rectangle GetCloseRectFromTabRect(Rectangle tabRect)
        {
            int centerY = tabRect.Height / 2 - 8;
            return new Rectangle(tabRect.Right - 16 - 6, centerY, 16, 16);
        }

        private static Rectangle GetIconRectFromTabRect(Rectangle closeRect)
        {
            int centerY = closeRect.Height / 2 - 8;
            return new Rectangle(closeRect.Left + 7, centerY, 16, 16);
        }

        /// <summary>
        /// Prefers the page left of the closed one, uses the right neighbour only for index 0, and
        /// returns null for -1 or when the closed page is the only one.
        /// </summary>
        private TabPage GetNextSelectedTab(int currentTabIndex)
        {
            if (currentTabIndex == -1) { return null; }
            if (1 == TabPages.Count) { return null; }
            if (0 == currentTabIndex) { return TabPages[currentTabIndex + 1]; }
            else { return TabPages[currentTabIndex - 1]; }
        }

        private void CreateContextMenu()
        {
            contextMenu = new ContextMenuStrip()
            {
                Renderer = new PelbeRexMenuStripRenderer()
            };

            closeMenuItem = new ToolStripMenuItem("Close");
            closeMenuItem.Click += type_Click;
            contextMenu.Items.Add(closeMenuItem);

            closeAllMenuItem = new ToolStripMenuItem("Close All");
            closeAllMenuItem.Click += type2_Click;
            contextMenu.Items.Add(closeAllMenuItem);

            closeAllButThisMenuItem = new ToolStripMenuItem("Close All But This");
            closeAllButThisMenuItem.Click += type3_Click;
            contextMenu.Items.Add(closeAllButThisMenuItem);

            contextMenu.Items.Add(new ToolStripSeparator());

            detachMenuItem = new ToolStripMenuItem("Detach");
            detachMenuItem.Click += type4_Click;
            contextMenu.Items.Add(detachMenuItem);

            // Opening refreshes each item's enabled state from clickedTabIndex just before the
            // menu shows.
            contextMenu.Opening += new System.ComponentModel.CancelEventHandler(ContextMenu_Opening);
        }

        /// <summary>
        /// Each menu item raises its event with the stored clickedTabIndex; closing or detaching
        /// the page is left to the subscribers.
        /// </summary>
        private void type_Click(object sender, EventArgs e)
        {
            CloseRequested?.Invoke(this, new IndexedCancelEventArgs(clickedTabIndex));
        }

        private void type2_Click(object sender, EventArgs e)
        {
            CloseAllRequested?.Invoke(this, new IndexedCancelEventArgs(clickedTabIndex));
        }

        private void type3_Click(object sender, EventArgs e)
        {
            CloseAllButThisRequested?.Invoke(this, new IndexedCancelEventArgs(clickedTabIndex));
        }

        private void type4_Click(object sender, EventArgs e)
        {
            DetachRequested?.Invoke(this, new IndexedCancelEventArgs(clickedTabIndex));
        }

        private void ContextMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            closeMenuItem.Enabled = (-1 != clickedTabIndex);
            closeAllMenuItem.Enabled = (-1 != clickedTabIndex);
            // Close All But This would leave nothing to close with a single page, so it needs at
            // least two.
            closeAllButThisMenuItem.Enabled = (-1 != clickedTabIndex) && (1 < TabPages.Count);
            detachMenuItem.Enabled = (-1 != clickedTabIndex);
        }
    }
}
