/*
 * Shows a Direct3D shared texture inside a WPF Image through a D3DImageEx, and tracks whether the
 * image needs to be invalidated. SetHandle attaches a new texture on the UI thread, or merges
 * repeated frames on the same texture into a pending dirty area. AddDirtyRect then invalidates the
 * whole image and clears that area. The caller's sync object guards the D3D image in every step,
 * and RefreshNeeded asks for a new handle after the front buffer comes back.
 */
using Ixnevia.Cef.Browser.Views.Controls.WPF.RenderBitmap;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using Rectangle = System.Drawing.Rectangle;

namespace Ixnevia.Cef.Browser.Views.Controls.WPF.RenderBitmap
{
    internal class D3DImageWarpper : IDisposable
    {
        private readonly Image _image;
        private readonly object _sync;
        private D3DImageEx _d3dImg;
        private IntPtr _handle = IntPtr.Zero;
        private Rectangle _dirtyRect = Rectangle.Empty;

        public IntPtr Handle
        {
            get
            {
                return _handle;
            }
        }

        public bool Dirty
        {
            get
            {
                return _dirtyRect != Rectangle.Empty;
            }
        }

        /// <summary>
        /// Flipping the Image vertically about its center displays the texture upside-down relative
        /// to its rows. The D3D image DPI is the default DPI scaled by dpiScale.
        /// </summary>
        public D3DImageWarpper(Image image, object sync, double dpiScale = 1)
        {
            _sync = sync;
            _image = image;

            _image.RenderTransformOrigin = new Point(0.5, 0.5);
            _image.RenderTransform = new ScaleTransform { ScaleY = -1 };

            _d3dImg = new D3DImageEx(dpiScale * BitmapFactory.DefaultDpi, dpiScale * BitmapFactory.DefaultDpi);
            _d3dImg.IsFrontBufferAvailableChanged += IsFrontBufferAvailableChanged;

            _image.Source = _d3dImg;
        }

        private void IsFrontBufferAvailableChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            lock (_sync)
            {
                // Acts only when the front buffer becomes available again. It drops the current
                // handle and detaches the back buffer, so the next SetHandle call counts as a new
                // texture.
                if (_d3dImg.IsFrontBufferAvailable)
                {
                    var hadHandle = _handle != IntPtr.Zero;
                    _handle = IntPtr.Zero;
                    
                    try
                    {
                        _d3dImg.Lock();
                        _d3dImg.SetBackBufferEx(D3DResourceTypeEx.IDirect3DTexture9, IntPtr.Zero);
                        _d3dImg.Unlock();
                    }
                    catch
                    { 
                    
                    }

                    // RefreshNeeded fires only if a texture had been attached, so listeners supply
                    // a new one.
                    if (!hadHandle)
                        return;

                    RefreshNeeded?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler<EventArgs> RefreshNeeded;

        public void SetHandle(ViewPainter owner, IntPtr handle, Rectangle dirtyRect)
        {
            // Same texture as before: the new dirty area is merged with any pending one, and
            // nothing is reattached.
            if (_handle == handle)
            {
                _dirtyRect = _dirtyRect.IsEmpty ? dirtyRect : Rectangle.Union(_dirtyRect, dirtyRect);
                return;
            }

            var prev = _handle;
            // The new handle is recorded at once, so later calls with it merge dirty areas while
            // the attach is still queued. A failed attach restores the previous handle.
            _handle = handle;

            owner.UiThreadRunAsync(() =>
            {
                lock (_sync)
                {
                    try
                    {
                        if (_d3dImg == null)
                            return;

                        // The attached size is capped at the Image's size in device pixels. For
                        // example, Width 400 at scale 1.5 caps a width of 800 to 600.
                        dirtyRect.Width = Math.Min((int)(_image.Width * owner.DPIScaleFactor), dirtyRect.Width);
                        dirtyRect.Height = Math.Min((int)(_image.Height * owner.DPIScaleFactor), dirtyRect.Height);
                        _d3dImg.SetSharedHandle(D3DResourceTypeEx.IDirect3DTexture9, handle, dirtyRect.Width, dirtyRect.Height);
                        // After a new texture, the whole image counts as dirty.
                        _dirtyRect = new Rectangle(0, 0, _d3dImg.PixelWidth, _d3dImg.PixelHeight);
                    }
                    catch
                    {
                        _handle = prev;
                        _dirtyRect = Rectangle.Empty;
                    }
                }
            }, System.Windows.Threading.DispatcherPriority.DataBind);
        }

        public bool AddDirtyRect(bool force = false)
        {
            lock (_sync)
            {
                try
                {
                    // Returns false when no texture is set, when nothing is pending and force is
                    // false, or when the image has zero pixel size.
                    if (Handle == IntPtr.Zero || (!Dirty && !force))
                        return false;

                    var d3dImg = _d3dImg;
                    if (d3dImg.PixelWidth == 0 || d3dImg.PixelHeight == 0)
                        return false;

                    d3dImg.Lock();
                    // The whole image is invalidated, not just the merged area. The pending area
                    // is cleared and true is returned even if the D3D calls threw.
                    d3dImg.AddDirtyRect(new Int32Rect(0, 0, d3dImg.PixelWidth, d3dImg.PixelHeight));
                    d3dImg.Unlock();
                }
                catch
                {

                }

                _dirtyRect = Rectangle.Empty;
            }
            return true;
        }

        public void Dispose()
        {
            // Setting _d3dImg to null below makes repeated Dispose calls return here, and makes
            // queued SetHandle work exit early.
            if (_d3dImg == null)
                return;

            _d3dImg.IsFrontBufferAvailableChanged -= IsFrontBufferAvailableChanged;

            // Source is cleared only if the Image still shows this wrapper's D3D image.
            if (_image.Source == _d3dImg)
                _image.Source = null;

            _d3dImg.Dispose();
            _d3dImg = null;

            RefreshNeeded = null;
        }
    }
}
