/*
 * Backs a WPF InteropBitmap with a shared memory section in Bgra32 format. CreateBuffer creates an
 * unnamed file mapping and maps a view; the view's address becomes the back buffer that frame
 * pixels are copied into. CreateBitmap wraps the same section as an InteropBitmap, so later writes
 * through the view only need Invalidate to appear. ClearBitmap forces a new bitmap on the next
 * render, and ReleaseHandles unmaps the view and closes the mapping.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Ixnevia.Cef.Browser.Views.Controls.WPF
{
    public class InteropBitmapInfo : BitmapInfo
    {
        public InteropBitmap Bitmap
        {
            get;
            private set;
        }

        /// <summary>
        /// Bgra32 has 32 bits per pixel, so BytesPerPixel is 4.
        /// </summary>
        public InteropBitmapInfo()
        {
            System.Windows.Media.PixelFormat pixelFormat = InteropBitmapInfo.PixelFormat;
            base.BytesPerPixel = pixelFormat.BitsPerPixel / 8;
        }

        /// <summary>
        /// True after construction and after ClearBitmap, which tells the renderer to call
        /// CreateBitmap before invalidating.
        /// </summary>
        public override bool CreateNewBitmap
        {
            get
            {
                return this.Bitmap == null;
            }
        }

        public override bool AsyncBufferEnabeld
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// A buffer is invalid when no view is mapped or the size differs from the stored one;
        /// numberOfBytes does not affect the result.
        /// </summary>
        public override bool IsInvalid(int width, int height, int numberOfBytes)
        {
            return base.BackBufferHandle == IntPtr.Zero || base.Width != width || base.Height != height;
        }

        public override void CreateBuffer(int numberOfBytes)
        {
            // The -1 file handle asks for a section not backed by a disk file, sized to
            // numberOfBytes; for example 800x600 at 4 bytes per pixel gives 1,920,000 bytes.
            this.FileMappingHandle = Win32API.CreateFileMapping(new IntPtr(-1), IntPtr.Zero, Win32API.FileMapProtection.PageExecuteReadWrite, 0, numberOfBytes, null);

            // If the mapping fails, no view is mapped, and CreateBitmap later returns null because
            // the mapping handle is zero.
            if (this.FileMappingHandle == IntPtr.Zero)
            {
                return;
            }
            
            this.BackBufferHandle = Win32API.MapViewOfFile(this.FileMappingHandle, Win32API.FileMapAccess.FileMapAllAccess, 0, 0, numberOfBytes);
        }

        public override void ClearBitmap()
        {
            this.Bitmap = null;
            // The dirty rect is dropped as well, because CreateBitmap marks the whole new bitmap
            // dirty anyway.
            base.DirtyRect = System.Windows.Rect.Empty;
        }

        public override Int32Rect Invalidate(bool force = false)
        {
            if (this.Bitmap == null)
            {
                return Int32Rect.Empty;
            }

            // force invalidates the full bitmap and reports its whole area as dirty.
            if (force)
            {
                this.Bitmap.Invalidate();
                base.DirtyRect = System.Windows.Rect.Empty;
                return new Int32Rect(0, 0, (int)this.Bitmap.Width, (int)this.Bitmap.Height);
            }
            else if (!base.DirtyRect.IsEmpty)
            {
                Int32Rect int32Rect = new Int32Rect((int)base.DirtyRect.X, (int)base.DirtyRect.Y, (int)base.DirtyRect.Width, (int)base.DirtyRect.Height);

                // The accumulated dirty rect can extend past the bitmap, so it is clipped to the
                // bottom and right edges; for example Y=550 and Height=100 on a 600-high bitmap
                // becomes Height=50.
                if (int32Rect.Y + int32Rect.Height > this.Bitmap.Height)
                {
                    int32Rect.Height = (int)this.Bitmap.Height - int32Rect.Y;
                }

                if (int32Rect.X + int32Rect.Width > this.Bitmap.Width)
                {
                    int32Rect.Width = (int)this.Bitmap.Width - int32Rect.X;
                }

                this.Bitmap.Invalidate(int32Rect);

                base.DirtyRect = System.Windows.Rect.Empty;

                return int32Rect;
            }

            return Int32Rect.Empty;
        }

        public override System.Windows.Media.Imaging.BitmapSource CreateBitmap()
        {
            if (this.FileMappingHandle == IntPtr.Zero)
            {
                return null;
            }
            // Rows are tightly packed, so stride is Width times 4; an 800-pixel row takes 3200
            // bytes.
            int stride = base.Width * base.BytesPerPixel;

            // The InteropBitmap reads from the section itself, so pixels copied into the mapped
            // view become visible after Invalidate.
            this.Bitmap = (System.Windows.Interop.InteropBitmap)System.Windows.Interop.Imaging.CreateBitmapSourceFromMemorySection(this.FileMappingHandle, base.Width, base.Height, InteropBitmapInfo.PixelFormat, stride, 0);
            
            // Marks the whole new bitmap dirty so the next Invalidate pushes every pixel.
            base.DirtyRect = new System.Windows.Rect(0.0, 0.0, base.Width, base.Height);

            return this.Bitmap;
        }

        public override void ReleaseHandles()
        {
            // The view is unmapped before its mapping handle is closed, and each handle is zeroed,
            // so a second call finds nothing to release.
            IntPtr backBufferHandle = base.BackBufferHandle;
            IntPtr fileMappingHandle = this.FileMappingHandle;
            if (base.BackBufferHandle != IntPtr.Zero)
            {
                Win32API.UnmapViewOfFile(backBufferHandle);
                base.BackBufferHandle = IntPtr.Zero;
            }
            if (this.FileMappingHandle != IntPtr.Zero)
            {
                Win32API.CloseHandle(fileMappingHandle);
                this.FileMappingHandle = IntPtr.Zero;
            }
            base.BackBufferHandle = IntPtr.Zero;
            base.WidgetBuffer = IntPtr.Zero;
        }

        private static readonly System.Windows.Media.PixelFormat PixelFormat = System.Windows.Media.PixelFormats.Bgra32;
    }
}
