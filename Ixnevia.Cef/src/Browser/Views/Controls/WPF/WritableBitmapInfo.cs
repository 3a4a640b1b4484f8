using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Ixnevia.Cef.Browser.Views.Controls.WPF
{
    /// <summary>
    /// Frame buffer on a WriteableBitmap at a given DPI, for scaled displays and proxy views: the
    /// painted frame is copied into the bitmap's back buffer for the dirty region only.
    /// </summary>
    public class WritableBitmapInfo : BitmapInfo
    {
        private static readonly PixelFormat kPixelFormat = PixelFormats.Bgra32;
        private readonly double _dpiX;
        private readonly double _dpiY;

        public WritableBitmapInfo(double dpiX, double dpiY)
        {
            _dpiX = dpiX;
            _dpiY = dpiY;
            BytesPerPixel = kPixelFormat.BitsPerPixel / 8;
        }

        public WriteableBitmap Bitmap { get; private set; }

        public override bool CreateNewBitmap => Bitmap == null || Bitmap.PixelWidth != Width || Bitmap.PixelHeight != Height;

        public override void ClearBitmap()
        {
            Bitmap = null;
            DirtyRect = Rect.Empty;
        }

        public override BitmapSource CreateBitmap()
        {
            if (Width <= 0 || Height <= 0)
                return null;

            Bitmap = new WriteableBitmap(Width, Height, _dpiX, _dpiY, kPixelFormat, null);
            DirtyRect = new Rect(0, 0, Width, Height);
            return Bitmap;
        }

        public override Int32Rect Invalidate(bool force = false)
        {
            if (Bitmap == null || BackBufferHandle == IntPtr.Zero)
            {
                InvalidationsFailures++;
                return Int32Rect.Empty;
            }

            var area = force ? new Rect(0, 0, Width, Height) : DirtyRect;
            area.Intersect(new Rect(0, 0, Bitmap.PixelWidth, Bitmap.PixelHeight));
            if (area.IsEmpty)
                return Int32Rect.Empty;

            var rect = new Int32Rect((int)area.X, (int)area.Y, (int)area.Width, (int)area.Height);
            if (rect.Width == 0 || rect.Height == 0)
                return Int32Rect.Empty;

            // The source holds the whole frame, so the region is taken from its own offset.
            int stride = Width * BytesPerPixel;
            Bitmap.WritePixels(rect, BackBufferHandle, stride * Height, stride, rect.X, rect.Y);
            DirtyRect = Rect.Empty;
            InvalidationsFailures = 0;
            return rect;
        }
    }
}
