/*
 * A flat WinForms button that shows one ExplorerItem as a tile: a 32x32 icon read from the item's
 * image location, the display name beneath it, and a tooltip built from the name and description.
 * The constructor builds the tooltip text and loads the icon once, then applies the unselected
 * palette. SetSelected swaps the back, border and hover colors together so the look follows the
 * selected flag. OnPaint draws the icon and name over the base button on each repaint, and Dispose
 * releases the tooltip and the icon image.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Forms;
using PelbeRex.Studio.Properties;

namespace Studio.Ui.Controls
{
    internal class TileButton : Button
    {
        /// <summary>
        /// Drawn on every paint and disposed with the tile, so whatever image is assigned here must
        /// stay valid for the tile's lifetime.
        /// </summary>
        public Image Icon;
        /// <summary>
        /// Changed only by SetSelected, which also recolors the tile.
        /// </summary>
        private bool selected;
        private readonly ExplorerItem item;
        private readonly string toolTipText;
        private readonly ToolTip toolTip;
        /// <summary>
        /// The selected hover color equals the selected back color, so a selected tile keeps its
        /// shade under the mouse or when pressed.
        /// </summary>
        private readonly Color normalBackColor = Color.White;
        private readonly Color normalBorderColor = Color.FromArgb(181, 214, 251);
        private readonly Color selectedBackColor = Color.FromArgb(208, 228, 252);
        private readonly Color selectedBorderColor = Color.FromArgb(125, 162, 206);
        private readonly Color normalHoverColor = Color.FromArgb(237, 245, 253);
        private readonly Color selectedHoverColor = Color.FromArgb(208, 228, 252);

        public TileButton(ExplorerItem item, int x, int y, int width, int height)
        {
            this.item = item;

            FlatStyle = FlatStyle.Flat;
            FlatAppearance.BorderSize = 1;
            Size = new Size(width, height);
            Location = new Point(x, y);

            // Computed once here; the tooltip is not rebuilt later.
            toolTipText = BuildToolTipText();

            toolTip = new ToolTip();
            toolTip.SetToolTip(this, toolTipText);

            // The read is synchronous, so constructing a tile waits until the image is read or
            // fails.
            Icon = LoadIcon();
            // Without this call the button would keep the default flat colors instead of the
            // normal palette.
            SetSelected(false);
        }

        protected override void Dispose(bool disposing)
        {
            // The IsDisposed check keeps a second Dispose call from disposing the tooltip and icon
            // again.
            if (disposing && !IsDisposed)
            {
                toolTip.Dispose();
                Icon.Dispose();
            }

            base.Dispose(disposing);
        }

        public ExplorerItem GetItem() => item;
        public bool IsSelected() => selected;

        /// <summary>
        /// Only the flag and colors change; no event is raised and nothing is repainted beyond what
        /// setting these properties triggers.
        /// </summary>
        public void SetSelected(bool value)
        {
            selected = value;

            if (selected)
            {
                BackColor = selectedBackColor;
                FlatAppearance.BorderColor = selectedBorderColor;
                FlatAppearance.MouseDownBackColor = selectedHoverColor;
                FlatAppearance.MouseOverBackColor = selectedHoverColor;
            }
            else
            {
                BackColor = normalBackColor;
                FlatAppearance.BorderColor = normalBorderColor;
                FlatAppearance.MouseDownBackColor = normalHoverColor;
                FlatAppearance.MouseOverBackColor = normalHoverColor;
            }
        }

        /// <summary>
        /// Example: name "A" with description "x {br} y" gives "A", a newline, "x", a newline, "y"
        /// and a trailing newline. Without "{br}", the description is appended after one newline,
        /// untrimmed and with no trailing newline.
        /// </summary>
        private string BuildToolTipText()
        {
            string text = item.DisplayName;

            // Add to tooltip description if one is present
            if (!string.IsNullOrWhiteSpace(item.Description))
            {
                if (item.Description.Contains("{br}"))
                {
                    // StringSplitOptions.None keeps empty segments, so "{br}{br}" produces a blank
                    // line.
                    string[] descParts = item.Description.Split(new[] { "{br}" }, StringSplitOptions.None);

                    foreach (string part in descParts)
                    {
                        text += (Environment.NewLine + part.Trim());
                    }

                    text += Environment.NewLine;
                }
                else
                {
                    text += Environment.NewLine;
                    text += item.Description;
                }
            }

            return text;
        }

        private Image LoadIcon()
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    using (Stream stream = client.OpenRead(item.ImageLocation))
                    {
                        using (Image image = Image.FromStream(stream))
                        {
                            // Image.FromStream needs its stream to stay open for the image's
                            // lifetime, so the image is copied into a standalone Bitmap before the
                            // stream is closed.
                            return new Bitmap(image);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception, including a null or unreachable location or undecodable data,
                // falls back to the question-mark icon.
                return Resources.QuestionMarkIcon;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // The base paints the background and border first, so the icon and text land on top.
            base.OnPaint(e);

            // Draw icon - centered horizontally
            int x = ClientRectangle.X;
            int w = ClientRectangle.Width;
            int h = ClientRectangle.Height;
            // The icon is centered at a fixed 32x32 size: with a width of 100 it starts at x 34
            // and spans to 66, sitting 6 to 38 pixels down.
            e.Graphics.DrawImage(Icon, (w / 2) - 16, 6, 32, 32);

            // Draw text - centered horizontally, no wrapping, elipsims if overflow
            Rectangle textArea = new Rectangle(x + 4, 38, w - 8, h - 38);

            // The text box starts at y 38, just below the icon, and is inset 4 pixels on each
            // side; a 100x80 tile gives (4, 38, 92, 42). The name stays on one line and ends in an
            // ellipsis when too long.
            using (StringFormat stringFormat = new StringFormat())
            {
                stringFormat.Alignment = StringAlignment.Center;
                stringFormat.LineAlignment = StringAlignment.Center;
                stringFormat.Trimming = StringTrimming.EllipsisCharacter;
                stringFormat.FormatFlags = StringFormatFlags.NoWrap;
                e.Graphics.DrawString(item.DisplayName, Font, SystemBrushes.ControlText, textArea, stringFormat);
            }
        }
    }
}
