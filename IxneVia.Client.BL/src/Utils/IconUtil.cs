using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace IxneVia.Client.BL.Utils
{
    /// <summary>Makes Windows icons (.ico) from bitmaps.</summary>
    public static class IconUtil
    {
        /// <summary>The largest side an icon image may have.</summary>
        private const int k_MaxIconSize = 256;

        /// <summary>
        /// The icon that the file shows in the shell (a program's own icon, else its type's),
        /// drawn at i_Size x i_Size; the caller disposes it.
        /// </summary>
        public static Bitmap ExtractIconAsBitmap(string i_FilePath, int i_Size)
        {
            using (Icon icon = Icon.ExtractAssociatedIcon(i_FilePath))
            using (Bitmap image = icon.ToBitmap())
            {
                var bitmap = new Bitmap(i_Size, i_Size, PixelFormat.Format32bppArgb);
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    graphics.DrawImage(image, 0, 0, i_Size, i_Size);
                }
                return bitmap;
            }
        }

        /// <summary>
        /// Makes a one-image icon from the bitmap, scaled down to fit 256x256 when larger: a 32-bit
        /// image with its alpha, as icon files hold it (rows bottom-up, then an empty AND mask).
        /// </summary>
        public static IcoFormat CreateIcon(Bitmap i_Bitmap)
        {
            double scale = Math.Min(1.0, (double)k_MaxIconSize / Math.Max(i_Bitmap.Width, i_Bitmap.Height));
            int width = Math.Max(1, (int)Math.Round(i_Bitmap.Width * scale));
            int height = Math.Max(1, (int)Math.Round(i_Bitmap.Height * scale));

            using (var image = new Bitmap(width, height, PixelFormat.Format32bppArgb))
            {
                using (Graphics graphics = Graphics.FromImage(image))
                {
                    graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    graphics.DrawImage(i_Bitmap, 0, 0, width, height);
                }

                int rowBytes = width * 4;
                int maskRowBytes = (width + 31) / 32 * 4;
                var dib = new MemoryStream();
                var writer = new BinaryWriter(dib);
                writer.Write(40);                // BITMAPINFOHEADER size
                writer.Write(width);
                writer.Write(height * 2);        // the image and its mask
                writer.Write((short)1);          // planes
                writer.Write((short)32);         // bits per pixel
                writer.Write(0);                 // no compression
                writer.Write((rowBytes + maskRowBytes) * height);
                writer.Write(0L);                // resolution
                writer.Write(0L);                // colours

                BitmapData data = image.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                try
                {
                    var row = new byte[rowBytes];
                    for (int y = height - 1; y >= 0; y--)
                    {
                        System.Runtime.InteropServices.Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, rowBytes);
                        writer.Write(row);
                    }
                }
                finally
                {
                    image.UnlockBits(data);
                }
                writer.Write(new byte[maskRowBytes * height]);
                writer.Flush();
                return new IcoFormat(width, height, dib.ToArray());
            }
        }
    }

    /// <summary>An icon file of one image, written out by Save.</summary>
    public sealed class IcoFormat : IDisposable
    {
        private readonly int m_Width;
        private readonly int m_Height;
        private byte[] m_ImageData;

        internal IcoFormat(int i_Width, int i_Height, byte[] i_ImageData)
        {
            m_Width = i_Width;
            m_Height = i_Height;
            m_ImageData = i_ImageData;
        }

        /// <summary>Writes the icon header, its one directory entry and the image.</summary>
        public void Save(Stream i_Stream)
        {
            var writer = new BinaryWriter(i_Stream);
            writer.Write((short)0);          // reserved
            writer.Write((short)1);          // type: icon
            writer.Write((short)1);          // image count
            writer.Write((byte)(m_Width >= 256 ? 0 : m_Width));   // 0 means 256
            writer.Write((byte)(m_Height >= 256 ? 0 : m_Height));
            writer.Write((byte)0);           // no palette
            writer.Write((byte)0);           // reserved
            writer.Write((short)1);          // colour planes
            writer.Write((short)32);         // bits per pixel
            writer.Write(m_ImageData.Length);  // image size
            writer.Write(6 + 16);            // image offset: after the header and the one entry
            writer.Write(m_ImageData);
            writer.Flush();
        }

        public void Dispose()
        {
            m_ImageData = null;
        }
    }
}
