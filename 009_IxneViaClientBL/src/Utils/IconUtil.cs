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
        /// Makes a one-image icon from the bitmap, scaled down to fit 256x256 when larger; the image
        /// is stored as PNG inside the icon.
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

                using (var png = new MemoryStream())
                {
                    image.Save(png, ImageFormat.Png);
                    return new IcoFormat(width, height, png.ToArray());
                }
            }
        }
    }

    /// <summary>An icon file of one PNG image, written out by Save.</summary>
    public sealed class IcoFormat : IDisposable
    {
        private readonly int m_Width;
        private readonly int m_Height;
        private byte[] m_PngData;

        internal IcoFormat(int i_Width, int i_Height, byte[] i_PngData)
        {
            m_Width = i_Width;
            m_Height = i_Height;
            m_PngData = i_PngData;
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
            writer.Write(m_PngData.Length);  // image size
            writer.Write(6 + 16);            // image offset: after the header and the one entry
            writer.Write(m_PngData);
            writer.Flush();
        }

        public void Dispose()
        {
            m_PngData = null;
        }
    }
}
