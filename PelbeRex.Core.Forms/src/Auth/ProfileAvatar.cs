/*
 * Renders avatar bitmaps: a filled circle or rectangle with centered uppercase initials, or a
 * supplied image scaled to fit inside a circle or rectangle. A null background colour falls back
 * to one colour picked from the signed-in username's hash, computed once when the class is first
 * used.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using PelbeRex.Process.Auth;

namespace PelbeRex.Core.Forms.Auth
{
    internal static class ProfileAvatar
    {
        /// <summary>
        /// Returns a new bitmap that the caller must dispose. The ellipse fills the whole width by
        /// height, so unequal sizes give an oval. Initials are drawn white in an 8 point font and
        /// centered both ways.
        /// </summary>
        public static Bitmap CreateCircle(string initials, int width, int height, Color? backgroundColor)
        {
            Bitmap BITMAP = new Bitmap(width, height);

            using (Graphics GRAPHICS = Graphics.FromImage(BITMAP))
            {
                GRAPHICS.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                GRAPHICS.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                GRAPHICS.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                GRAPHICS.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

                Rectangle RECTANGLE = new Rectangle(0, 0, width, height);

                using (Brush BRUSH = new SolidBrush(backgroundColor ?? _color))
                {
                    GRAPHICS.FillEllipse(BRUSH, RECTANGLE);
                }

                using (Font FONT = new Font("Microsoft Sans Serif", 8f, FontStyle.Regular, GraphicsUnit.Point))
                using (StringFormat FORMAT = new StringFormat())
                {
                    FORMAT.Alignment = StringAlignment.Center;
                    FORMAT.LineAlignment = StringAlignment.Center;

                    GRAPHICS.DrawString(initials.ToUpper(), FONT, Brushes.White, RECTANGLE, FORMAT);
                }
            }

            return BITMAP;
        }

        /// <summary>
        /// Pixels outside the ellipse and outside the scaled image stay transparent, because a new
        /// Bitmap starts fully transparent.
        /// </summary>
        public static Bitmap CreateCircle(Bitmap img, int width, int height)
        {
            Bitmap ROUND = new Bitmap(width, height);
            using (System.Drawing.Drawing2D.GraphicsPath PATH = new System.Drawing.Drawing2D.GraphicsPath())
            {
                PATH.AddEllipse(0, 0, width, height);

                using (Graphics GRAPHICS = Graphics.FromImage(ROUND))
                {
                    GRAPHICS.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    GRAPHICS.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                    GRAPHICS.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                    GRAPHICS.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

                    // Fit scaling keeps the aspect ratio. A 200x100 image into 64x64 gives SCALE =
                    // min(0.32, 0.64) = 0.32, so it is drawn 64x32 at (0, 16), and the circle clip
                    // then trims its left and right ends.
                    float SCALE = Math.Min((float)width / img.Width, (float)height / img.Height);
                    int SCALED_W = (int)(img.Width * SCALE);
                    int SCALED_H = (int)(img.Height * SCALE);

                    // The clip has to be set before DrawImage, because clipping afterwards would
                    // not affect what was already drawn.
                    GRAPHICS.SetClip(PATH);
                    GRAPHICS.DrawImage(img, (width - SCALED_W) / 2, (height - SCALED_H) / 2, SCALED_W, SCALED_H);
                }
            }

            return ROUND;
        }

        /// <summary>
        /// Works like the initials circle, but fills the whole rectangle, uses a 32 point font and
        /// skips the smoothing settings.
        /// </summary>
        public static Bitmap CreateRectangle(string initials, int width, int height, Color? backgroundColor)
        {
            Bitmap BITMAP = new Bitmap(width, height);

            using (Graphics GRAPHICS = Graphics.FromImage(BITMAP))
            {
                using (Brush BRUSH = new SolidBrush(backgroundColor ?? _color))
                {
                    GRAPHICS.FillRectangle(BRUSH, 0, 0, width, height);
                }

                using (Font FONT = new Font("Microsoft Sans Serif", 32f, FontStyle.Regular, GraphicsUnit.Point))
                using (StringFormat FORMAT = new StringFormat())
                {
                    FORMAT.Alignment = StringAlignment.Center;
                    FORMAT.LineAlignment = StringAlignment.Center;

                    GRAPHICS.DrawString(initials.ToUpper(), FONT, Brushes.White, new Rectangle(0, 0, width, height), FORMAT);
                }
            }

            return BITMAP;
        }

        /// <summary>
        /// Uses the same fit scaling as the image circle but with no clip, so a 200x100 image in
        /// 64x64 leaves transparent bands of 16 pixels above and below.
        /// </summary>
        public static Bitmap CreateRectangle(Bitmap img, int width, int height)
        {
            Bitmap squareBitmap = new Bitmap(width, height);

            using (Graphics graphics = Graphics.FromImage(squareBitmap))
            {
                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

                float scale = Math.Min((float)width / img.Width, (float)height / img.Height);
                int newWidth = (int)(img.Width * scale);
                int newHeight = (int)(img.Height * scale);

                graphics.DrawImage(img, (width - newWidth) / 2, (height - newHeight) / 2, newWidth, newHeight);
            }

            return squareBitmap;
        }

        public static Color UserColourGenerator()
        {
            // The hash is folded to a non-negative value and reduced modulo the 11 colours. A hash
            // of -25 gives 25, and 25 % 11 = 3 picks SeaGreen.
            int USER_CODE = AuthState.GetUsername().GetHashCode();
            int USER = USER_CODE < 0 ? USER_CODE * -1 : USER_CODE;

            return _colors[USER % _colors.Count];
        }

        private static readonly List<Color> _colors = new List<Color> { Color.DarkSlateBlue, Color.IndianRed, Color.Purple, Color.SeaGreen,
                                                                        Color.DeepPink, Color.DarkOrange, Color.Red,
                                                                        Color.DarkMagenta, Color.Teal, Color.Blue, Color.MediumOrchid };

        /// <summary>
        /// Static initializers run in text order, so this must stay after _colors. Moving it above
        /// would make UserColourGenerator index a null list during type initialization.
        /// </summary>
        private static readonly Color _color = UserColourGenerator();
    }
}
