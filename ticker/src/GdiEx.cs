using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ticker
{
    internal static class GdiEx
    {
        /// <summary>
        /// Replaces img with a copy scaled to the given height, keeping the aspect ratio. The
        /// original is disposed only when disposeOriginal is true, since shared resources are
        /// passed in.
        /// </summary>
        public static void ScaleImage(ref Image img, int height, bool disposeOriginal, bool highQuality)
        {
            if (img == null || height <= 0)
                return;
            int width = Math.Max(1, (int)Math.Round((double)img.Width * height / img.Height));
            var scaled = new Bitmap(width, height);
            using (var g = Graphics.FromImage(scaled))
            {
                g.InterpolationMode = highQuality ? InterpolationMode.HighQualityBicubic : InterpolationMode.Low;
                g.DrawImage(img, 0, 0, width, height);
            }
            if (disposeOriginal)
                img.Dispose();
            img = scaled;
        }

        public static Rectangle merge(Rectangle r1, Rectangle r2)
        {
            return Rectangle.Union(r1, r2);
        }
    }
}
