using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using IxneVia.Client.BL.Framework;

namespace IxneVia.Client.BL.Utils
{
    /// <summary>
    /// Loads skin images and converts between GDI bitmaps and WPF bitmap sources. "Fix DPI" shows
    /// an image pixel for pixel (96 DPI), whatever DPI its file declares.
    /// </summary>
    public static class ImageUtils
    {
        private const double k_DeviceIndependentDpi = 96.0;

        /// <summary>Null when the file is missing or is no image.</summary>
        public static BitmapImage LoadBitmapImageFromPathOrDefault(string i_FilePath, bool i_ShouldFixDPI)
        {
            if (string.IsNullOrEmpty(i_FilePath) || !File.Exists(i_FilePath))
            {
                return null;
            }
            var image = ImageHelper.LoadImage(Path.GetFullPath(i_FilePath)) as BitmapImage;
            if (image != null && i_ShouldFixDPI && (image.DpiX != k_DeviceIndependentDpi || image.DpiY != k_DeviceIndependentDpi))
            {
                image = toBitmapImage(withDeviceIndependentDpi(image));
                image.Freeze();
            }
            return image;
        }

        /// <summary>Null when the file is missing or is no image.</summary>
        public static ImageSource LoadImageSourceFromPathOrDefault(string i_FilePath, bool i_ShouldFixDPI, bool i_ShouldFlipHorizontally)
        {
            BitmapSource image = LoadBitmapImageFromPathOrDefault(i_FilePath, i_ShouldFixDPI);
            if (image == null || !i_ShouldFlipHorizontally)
            {
                return image;
            }
            var flipped = new TransformedBitmap(image, new ScaleTransform(-1, 1));
            flipped.Freeze();
            return flipped;
        }

        public static Bitmap BitmapSourceToBitmap(BitmapSource i_Source)
        {
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(i_Source));
            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                using (var decoded = new Bitmap(stream))
                {
                    return new Bitmap(decoded);
                }
            }
        }

        public static BitmapSource LoadImageSourceFromBitmap(this Bitmap i_Bitmap, bool i_ShouldFixDPI)
        {
            var source = (BitmapSource)ImageHelper.ConvertToImageSource(i_Bitmap);
            return i_ShouldFixDPI ? withDeviceIndependentDpi(source) : source;
        }

        private static BitmapSource withDeviceIndependentDpi(BitmapSource i_Source)
        {
            int stride = (i_Source.PixelWidth * i_Source.Format.BitsPerPixel + 7) / 8;
            var pixels = new byte[stride * i_Source.PixelHeight];
            i_Source.CopyPixels(pixels, stride, 0);
            return BitmapSource.Create(i_Source.PixelWidth, i_Source.PixelHeight, k_DeviceIndependentDpi, k_DeviceIndependentDpi,
                i_Source.Format, i_Source.Palette, pixels, stride);
        }

        private static BitmapImage toBitmapImage(BitmapSource i_Source)
        {
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(i_Source));
            var stream = new MemoryStream();
            encoder.Save(stream);
            stream.Position = 0;
            var image = new BitmapImage();
            image.BeginInit();
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.StreamSource = stream;
            image.EndInit();
            return image;
        }
    }
}
