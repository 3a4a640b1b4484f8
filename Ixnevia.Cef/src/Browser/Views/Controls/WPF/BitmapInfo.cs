using System;
using System.IO.MemoryMappedFiles;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Ixnevia.Cef.Browser.Views.Controls.WPF
{
    /// <summary>
    /// One off-screen frame buffer of a view (the page or its popup): its size, the region still to
    /// show, and the WPF bitmap that shows it. All access goes through BitmapLock.
    /// </summary>
    public abstract class BitmapInfo
    {
        public object BitmapLock { get; } = new object();

        public bool IsPopup { get; set; }

        public bool IsProxy { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public int BytesPerPixel { get; protected set; }

        public int NumberOfBytes { get; set; }

        public Rect DirtyRect { get; set; } = Rect.Empty;

        /// <summary>The memory the frame is copied into.</summary>
        public IntPtr BackBufferHandle { get; set; }

        public IntPtr FileMappingHandle { get; set; }

        public IntPtr WidgetBuffer { get; set; }

        /// <summary>The view of a mapped frame buffer, where one is used; null otherwise.</summary>
        public MemoryMappedViewAccessor ViewAccessor { get; protected set; }

        /// <summary>How many invalidations in a row could not be shown.</summary>
        public int InvalidationsFailures { get; protected set; }

        /// <summary>True when the next render must create a new bitmap.</summary>
        public abstract bool CreateNewBitmap { get; }

        public virtual bool AsyncBufferEnabeld => false;

        public virtual bool IsInvalid(int width, int height, int numberOfBytes)
        {
            return Width != width || Height != height || NumberOfBytes != numberOfBytes;
        }

        public virtual void CreateBuffer(int numberOfBytes)
        {
        }

        public abstract void ClearBitmap();

        /// <summary>Shows the dirty region on the bitmap and returns it; empty when nothing changed.</summary>
        public abstract Int32Rect Invalidate(bool force = false);

        public abstract BitmapSource CreateBitmap();

        public virtual void ReleaseHandles()
        {
        }
    }
}
