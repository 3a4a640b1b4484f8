/*
 * Captures screen pixels into GDI+ images or image files by two routes. CaptureWindow(handle) uses
 * BitBlt to copy a window's device context into a GDI bitmap, converts it to a managed Image and
 * releases the native handles it created. CaptureScreen and CaptureWindowToFile build on that
 * route. The all-monitors path and the filename overload of CaptureWindow instead copy a screen
 * rectangle into a Bitmap with Graphics.CopyFromScreen and save it directly. The nested GDI32 and
 * User32 classes hold the native declarations.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;

namespace IxneVia.Client.BL.Managers
{
    internal class ScreenCaptureHelper
    {
        /// <summary>
        /// Static helpers nested in ScreenCaptureHelper, so callers reach them as
        /// ScreenCaptureHelper.ScreenCapture.
        /// </summary>
        public static class ScreenCapture
        {
            public static Image CaptureScreen()
            {
                // Captures the desktop window's rectangle. Spanning every monitor is handled
                // separately in CaptureScreenToFile.
                return CaptureWindow(User32.GetDesktopWindow());
            }

            public static Image CaptureWindow(IntPtr handle)
            {
                // GetWindowDC covers the whole window, title bar and borders included, and must be
                // released with ReleaseDC.
                var hdcSrc = User32.GetWindowDC(handle);
                var windowRect = new User32.RECT();
                User32.GetWindowRect(handle, ref windowRect);
                // The size comes from the window's screen rectangle: left 100 and right 900 give a
                // width of 800.
                var width = windowRect.right - windowRect.left;
                var height = windowRect.bottom - windowRect.top;
                var hdcDest = GDI32.CreateCompatibleDC(hdcSrc);
                var hBitmap = GDI32.CreateCompatibleBitmap(hdcSrc, width, height);
                // A bitmap must be selected into the memory DC for BitBlt to draw into it. The
                // previous object is kept so it can be restored.
                var hOld = GDI32.SelectObject(hdcDest, hBitmap);
                GDI32.BitBlt(hdcDest, 0, 0, width, height, hdcSrc, 0, 0, GDI32.SRCCOPY);
                // Restoring the original object deselects the bitmap before the DC is deleted and
                // before FromHbitmap reads it.
                GDI32.SelectObject(hdcDest, hOld);

                GDI32.DeleteDC(hdcDest);
                User32.ReleaseDC(handle, hdcSrc);
                // FromHbitmap makes its own GDI+ copy, which is why the GDI bitmap can be deleted
                // right after. The caller owns the returned Image and must dispose it.
                var img = Image.FromHbitmap(hBitmap);
                GDI32.DeleteObject(hBitmap);
                return img;
            }

            public static void CaptureWindowToFile(IntPtr handle, string filename, ImageFormat format)
            {
                using (var img = CaptureWindow(handle))
                {
                    img.Save(filename, format);
                }
            }

            public static void CaptureScreenToFile(string filename, bool allMonitors, ImageFormat format)
            {
                if (allMonitors)
                {
                    CaptureDesktopAllMonitros(filename, format);
                    return;
                }

                using (var img = CaptureScreen())
                {
                    img.Save(filename, format);
                }
            }

            private static void CaptureDesktopAllMonitros(string filename, ImageFormat format)
            {
                // The virtual screen covers all monitors. Left and Top are negative when a monitor
                // lies left of or above the primary one, e.g. Left is -1920 for a 1920-wide
                // monitor on the left.
                int Left = (int)SystemParameters.VirtualScreenLeft;
                int Top = (int)SystemParameters.VirtualScreenTop;
                int Width = (int)SystemParameters.VirtualScreenWidth;
                int Height = (int)SystemParameters.VirtualScreenHeight;

                using (var bitmap = new Bitmap(Width, Height))
                {
                    using (Graphics memoryGrahics = Graphics.FromImage(bitmap))
                    {
                        // Copying to destination 0,0 puts the virtual screen's top-left corner at
                        // the bitmap's first pixel.
                        memoryGrahics.CopyFromScreen(Left, Top, 0, 0, bitmap.Size);
                    }

                    using (Graphics g = Graphics.FromImage(bitmap))
                    {
                        // The save runs inside this block, after the explicit SourceCopy pass has
                        // filled the bitmap.
                        g.CopyFromScreen(Left, Top, 0, 0, bitmap.Size, CopyPixelOperation.SourceCopy);
                        bitmap.Save(filename, format);
                    }
                }
            }

            /// <summary>
            /// Unlike CaptureWindow(handle), this copies whatever is visible on screen inside the
            /// window's rectangle, so overlapping windows appear in the file. It returns false
            /// without saving when the handle is zero or the rectangle is empty.
            /// </summary>
            public static bool CaptureWindow(string filename, IntPtr handle, ImageFormat format)
            {
                if (handle == IntPtr.Zero)
                {
                    return false;
                }
                User32.RECT rect = new User32.RECT();
                User32.GetWindowRect(handle, ref rect);
                // Math.Abs keeps the size positive even if the rectangle's edges come back
                // swapped.
                int width = Math.Abs(rect.right - rect.left); //Width
                int height = Math.Abs(rect.bottom - rect.top);   //Height

                // Stops before new Bitmap, which throws ArgumentException for a zero dimension.
                if (width == 0 || height == 0)
                {
                    return false;
                }

                using (Bitmap bitmap = new Bitmap(width, height))
                {
                    using (Graphics memoryGrahics = Graphics.FromImage(bitmap))
                    {
                        memoryGrahics.CopyFromScreen(rect.left, rect.top, 0, 0, bitmap.Size);
                    }

                    using (Graphics g = Graphics.FromImage(bitmap))
                    {
                        g.CopyFromScreen(rect.left, rect.top, 0, 0, bitmap.Size, CopyPixelOperation.SourceCopy);
                        bitmap.Save(filename, format);
                    }
                }

                return true;
            }

            /// <summary>
            /// Native GDI entry points for the BitBlt route. CaptureWindow frees the DC and bitmap
            /// it creates through them with DeleteDC and DeleteObject.
            /// </summary>
            private class GDI32
            {

                public const int SRCCOPY = 0x00CC0020; // BitBlt dwRop parameter

                [System.Runtime.InteropServices.DllImport("gdi32.dll")]
                public static extern bool BitBlt(IntPtr hObject, int nXDest, int nYDest,
                    int nWidth, int nHeight, IntPtr hObjectSource,
                    int nXSrc, int nYSrc, int dwRop);

                [System.Runtime.InteropServices.DllImport("gdi32.dll")]
                public static extern IntPtr CreateCompatibleBitmap(IntPtr hDC, int nWidth,
                    int nHeight);

                [System.Runtime.InteropServices.DllImport("gdi32.dll")]
                public static extern IntPtr CreateCompatibleDC(IntPtr hDC);

                [System.Runtime.InteropServices.DllImport("gdi32.dll")]
                public static extern bool DeleteDC(IntPtr hDC);

                [System.Runtime.InteropServices.DllImport("gdi32.dll")]
                public static extern bool DeleteObject(IntPtr hObject);

                [System.Runtime.InteropServices.DllImport("gdi32.dll")]
                public static extern IntPtr SelectObject(IntPtr hDC, IntPtr hObject);
            }

            private class User32
            {
                [System.Runtime.InteropServices.DllImport("user32.dll")]
                public static extern IntPtr GetDesktopWindow();

                [System.Runtime.InteropServices.DllImport("user32.dll")]
                public static extern IntPtr GetWindowDC(IntPtr hWnd);

                [System.Runtime.InteropServices.DllImport("user32.dll")]
                public static extern IntPtr ReleaseDC(IntPtr hWnd, IntPtr hDC);

                [System.Runtime.InteropServices.DllImport("user32.dll")]
                public static extern IntPtr GetWindowRect(IntPtr hWnd, ref RECT rect);

                /// <summary>
                /// The field order left, top, right, bottom matches the native RECT layout that
                /// GetWindowRect fills through the ref parameter.
                /// </summary>
                public struct RECT
                {
                    public int left;
                    public int top;
                    public int right;
                    public int bottom;
                }
            }
        }
    }
}
