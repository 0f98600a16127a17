using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace CustomShapedFormRegion
{
    /// <summary>
    /// Helpers for the borderless, shaped wizard forms.
    /// </summary>
    public class BitmapToRegion
    {
        /// <summary>
        /// The design size shared by every wizard form: the $this.ClientSize that each form's resx
        /// gives, and the size of the background placeholders.
        /// </summary>
        private static readonly Size DesignSize = new Size(500, 400);

        /// <summary>
        /// The design size scaled for a screen of dpiX dots per inch (96 is 100%).
        /// </summary>
        public static Size GetNewSize(int dpiX)
        {
            return new Size(DesignSize.Width * dpiX / 96, DesignSize.Height * dpiX / 96);
        }

        /// <summary>
        /// The region of the pixels whose colour differs from <paramref name="color"/> by more than
        /// <paramref name="tolerance"/>, where the difference is the sum of the absolute differences
        /// of the red, green and blue components (0 to 765; alpha is not looked at). Built row by
        /// row: each horizontal run of kept pixels becomes one rectangle, and the rectangles are
        /// joined into the region.
        /// </summary>
        public static Region getRegionFast(Bitmap bitmap, Color color, int tolerance)
        {
            Region region = new Region();
            region.MakeEmpty();

            int width = bitmap.Width;
            int height = bitmap.Height;
            Rectangle whole = new Rectangle(0, 0, width, height);
            BitmapData data = bitmap.LockBits(whole, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                int stride = Math.Abs(data.Stride);
                byte[] row = new byte[stride];
                for (int y = 0; y < height; y++)
                {
                    Marshal.Copy(IntPtr.Add(data.Scan0, y * data.Stride), row, 0, stride);
                    int runStart = -1;
                    for (int x = 0; x < width; x++)
                    {
                        // 32bppArgb is stored as B, G, R, A in memory.
                        int i = x * 4;
                        int difference = Math.Abs(row[i + 2] - color.R)
                            + Math.Abs(row[i + 1] - color.G)
                            + Math.Abs(row[i] - color.B);
                        bool keep = difference > tolerance;
                        if (keep && runStart < 0)
                        {
                            runStart = x;
                        }
                        else if (!keep && runStart >= 0)
                        {
                            region.Union(new Rectangle(runStart, y, x - runStart, 1));
                            runStart = -1;
                        }
                    }
                    if (runStart >= 0)
                    {
                        region.Union(new Rectangle(runStart, y, width - runStart, 1));
                    }
                }
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
            return region;
        }
    }
}
