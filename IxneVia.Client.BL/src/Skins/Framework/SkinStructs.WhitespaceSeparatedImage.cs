/*
 * Trims the fully transparent border from a bitmap and records how much was trimmed. Each find
 * method scans whole columns or rows inward from one edge for the first pixel with nonzero alpha.
 * CreateWhitespaceSeparatedImageOrDefault combines the four counts into a crop through
 * WindowPatchImageSplitter.PrepareImageSection and into a Thickness of the trimmed widths.
 */
using System.Drawing;
using IxneVia.Client.BL.Utils;
using System.Windows;
using System.Windows.Media.Imaging;

namespace IxneVia.Client.BL.Skins.Framework
{
    public class WhitespaceSeparatedImage
    {
        public BitmapSource Image { get; set; }
        public Thickness Whitespace { get; set; }

        /// <summary>
        /// Example: a 100-pixel-wide image whose visible pixels span columns 10 to 89 gives Left 10
        /// and Right 10 and crops columns 10 through 89. A disabled direction keeps 0 on both sides
        /// and so keeps its full extent. An enabled direction fails, and the method returns null,
        /// when the image has no pixel with nonzero alpha.
        /// </summary>
        public static WhitespaceSeparatedImage CreateWhitespaceSeparatedImageOrDefault(Bitmap i_Bitmap, bool i_ShouldFixDPI, bool i_ShouldSeparateHorizontally = true, bool i_ShouldSeparateVertically = true)
        {
            int whitespaceLeft = 0;
            int whitespaceTop = 0;
            int whitespaceRight = 0;
            int whitespaceBottom = 0;

            bool foundHorizontalWhitespace = true;
            bool foundVerticalWhitespace = true;
            if (i_ShouldSeparateHorizontally)
            {
                // The right scan runs only when the left scan found a pixel, because &&
                // short-circuits.
                foundHorizontalWhitespace = findWhitespaceLeft(i_Bitmap, out whitespaceLeft) && findWhitespaceRight(i_Bitmap, out whitespaceRight);
            }
            if (i_ShouldSeparateVertically)
            {
                foundVerticalWhitespace = findWhitespaceTop(i_Bitmap, out whitespaceTop) && findWhitespaceBottom(i_Bitmap, out whitespaceBottom);
            }
            if (foundHorizontalWhitespace && foundVerticalWhitespace)
            {
                return new WhitespaceSeparatedImage
                {
                    Image = WindowPatchImageSplitter.PrepareImageSection(i_Bitmap, i_ShouldFixDPI, whitespaceLeft, whitespaceTop, i_Bitmap.Width - 1 - whitespaceRight, i_Bitmap.Height - 1 - whitespaceBottom),
                    Whitespace = new Thickness(whitespaceLeft, whitespaceTop, whitespaceRight, whitespaceBottom)
                };
            }
            return null;
        }

        private static bool findWhitespaceLeft(Bitmap i_Bitmap, out int i_WhitespaceLeft)
        {
            // -1 survives only on failure, and the caller then returns null.
            i_WhitespaceLeft = -1;
            for (int x = 0; x < i_Bitmap.Width; x++)
            {
                for (int y = 0; y < i_Bitmap.Height; y++)
                {
                    // Any alpha above zero counts as content, including nearly transparent pixels.
                    if (i_Bitmap.GetPixel(x, y).A != 0)
                    {
                        i_WhitespaceLeft = x;
                        return true;
                    }
                }
            }
            return false;
        }

        private static bool findWhitespaceRight(Bitmap i_Bitmap, out int i_WhitespaceRight)
        {
            i_WhitespaceRight = -1;
            for (int x = i_Bitmap.Width - 1; x > 0; x--)
            {
                for (int y = 0; y < i_Bitmap.Height; y++)
                {
                    if (i_Bitmap.GetPixel(x, y).A != 0)
                    {
                        // Converts the column index into a count of transparent columns at the
                        // right edge.
                        i_WhitespaceRight = i_Bitmap.Width - x - 1;
                        return true;
                    }
                }
            }
            return false;
        }

        private static bool findWhitespaceTop(Bitmap i_Bitmap, out int i_WhitespaceTop)
        {
            i_WhitespaceTop = -1;
            for (int y = 0; y < i_Bitmap.Height; y++)
            {
                for (int x = 0; x < i_Bitmap.Width; x++)
                {
                    if (i_Bitmap.GetPixel(x, y).A != 0)
                    {
                        i_WhitespaceTop = y;
                        return true;
                    }
                }
            }
            return false;
        }

        private static bool findWhitespaceBottom(Bitmap i_Bitmap, out int i_WhitespaceBottom)
        {
            i_WhitespaceBottom = -1;
            for (int y = i_Bitmap.Height - 1; y > 0; y--)
            {
                for (int x = 0; x < i_Bitmap.Width; x++)
                {
                    if (i_Bitmap.GetPixel(x, y).A != 0)
                    {
                        // Same conversion for rows: a last content row y gives Height - y - 1
                        // trimmed rows.
                        i_WhitespaceBottom = i_Bitmap.Height - y - 1;
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
