/*
 * Moves frames painted by CEF into a WPF image hosted in the browser control. OnPaint runs off the
 * UI thread. Under the bitmap's lock it records the dirty area and the buffer and mapping handles,
 * resetting the bitmap when they or the size change. It then queues rendering on the UI thread.
 * Before drawing, the queued work checks again under the same lock that the frame still matches
 * the current bitmap.
 */
using Ixnevia.Cef.Browser.Views.Controls.WPF;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using IxneVia.Client.CommonUtils.Logging;
using Xilium.CefGlue;
using TelviZa;

namespace IxneVia.Client.Core.Controls
{
  partial class DirectRenderViewPainter : ViewPainter
  {
    /// <summary>
    /// P/Invoke binding to kernel32 CopyMemory, which copies count bytes from src to dest.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "CopyMemory")]
    public static extern void CopyMemory(IntPtr dest, IntPtr src, int count);
    static ILogger s_Logger = LogHelper.GetLogger();

    public DirectRenderViewPainter(WpfBrowserView view)
      : base(view)
    {}

    /// <summary>
    /// Adds no image in in-game-only mode. Otherwise the image goes into the control's children at
    /// Z-index 0.
    /// </summary>
    public override void CreateImages() 
    {
      if (_browserControl.InGameOnly) 
      {
        return;
      }
      _image = CreateImage();
      _image.Visibility = Visibility.Visible;
      _browserControl.Children.Add(_image);
      Panel.SetZIndex(_image, 0);
    }

    /// <summary>
    /// Queues a redraw of the whole main bitmap at Render priority. It does nothing before
    /// CreateOffScreenBitmapInfo has run.
    /// </summary>
    public void Invalidate() 
    {
      if (_mainBitmapInfo == null) 
      {
        return;
      }

      UiThreadRunAsync(
        () => RenderBitmapUI(_mainBitmapInfo, true), DispatcherPriority.Render);
    }

    protected override void CreateOffScreenBitmapInfo() 
    {
      _mainBitmapInfo = BitmapFactory.CreateBitmap(false, DPIScaleFactor, false);
    }

    protected override void OnSetPopupdateSize(CefRectangle i_PopupRectangle) 
    {
      _popUpRectangle = NormalizePopupTect(i_PopupRectangle);
    }

    internal void OnPaint(IntPtr cefBuffer,int cefBufferWidth, int cefBufferHeight,
                         IntPtr fileMappingHandle, int width, int height, Rect dirtyRect, IntPtr widgetBuffer, bool popup,
                         bool invalidate) 
    {
      // Also returns when _browserControl is null, because null compared with false is not equal.
      if (_disposed || _browserControl?.InGameOnly != false)
      {
        return;
      }
      
      BitmapInfo bitmapInfo = _mainBitmapInfo;

      if (bitmapInfo == null) 
      {
        return;
      }

      var sizeChanged = false;
      lock (bitmapInfo.BitmapLock) 
      {    
        // Checked again under the lock, since the bitmap can be cleared or disposed between the
        // read above and taking the lock.
        if (_mainBitmapInfo == null || _disposed) 
        {
          return;
        }

        if (invalidate) 
        {
          // Dirty areas accumulate: (0,0,10,10) joined with (20,20,5,5) gives (0,0,25,25).
          bitmapInfo.DirtyRect = Rect.Union(bitmapInfo.DirtyRect, dirtyRect);
        }
        else 
        {
          bitmapInfo.DirtyRect = dirtyRect;
        }

        bool shouldInitBitmap = bitmapInfo.WidgetBuffer != widgetBuffer || 
                             bitmapInfo.FileMappingHandle != fileMappingHandle;
        // Popups keep the current bitmap unless the buffer or mapping handle changed.
        if (!popup || shouldInitBitmap) 
        {      
          if (shouldInitBitmap || bitmapInfo.Width != width || bitmapInfo.Height != height) 
          {            
            // For example, 800×600 at 4 bytes per pixel gives 1,920,000 bytes.
            int numberOfBytes = width * height * bitmapInfo.BytesPerPixel;
            bitmapInfo.ClearBitmap();
            // Taking the lock again inside ReleaseBitmapHandlers does not deadlock, because C#
            // locks are re-entrant on the same thread.
            ReleaseBitmapHandlers(bitmapInfo);  

            // When the new frame's dirty area does not cover the whole new size, a full repaint of
            // the view is queued.
            if (dirtyRect.Width != width || dirtyRect.Height != height) 
            {
              UiThreadRunQueued(
                () =>  
                {                  
                  _browserControl?.RePaintView();
                }, DispatcherPriority.DataBind);
            }
            bitmapInfo.FileMappingHandle = fileMappingHandle;
            bitmapInfo.WidgetBuffer = widgetBuffer;            
            bitmapInfo.Width = width;
            bitmapInfo.Height = height;
            bitmapInfo.NumberOfBytes = numberOfBytes;            
            bitmapInfo.DirtyRect = new Rect(0, 0, width, height);
            sizeChanged = true;
          }
        }
      }
     
      // Without invalidate, only the state is recorded and no draw is queued.
      if (!invalidate) 
      {
        return;
      }

      if (bitmapInfo.AsyncBufferEnabeld)
      {
        UiThreadRunAsync(
          () => RenderBitmapUI(bitmapInfo, false), sizeChanged ? DispatcherPriority.DataBind : DispatcherPriority.Render);
      }
      else
      {
        UiThreadRunAsync(
          () =>
          {
            try
            {
              if (_disposed || _browserControl?.InGameOnly != false)
              {
                return;
              }


              lock(bitmapInfo.BitmapLock) 
              {
                // Drops the frame if the buffer, the handle or the main bitmap changed after this
                // paint was queued.
                if (_disposed || bitmapInfo.FileMappingHandle != fileMappingHandle || _mainBitmapInfo != bitmapInfo || 
                    bitmapInfo.WidgetBuffer != widgetBuffer) 
                {
                  return;
                }
                                
                if (!popup && (bitmapInfo.Width != width || bitmapInfo.Height != height)) 
                {
                  return;
                }          

                // Popups pass the bitmap's own size, while the main view passes the CEF buffer's
                // size.
                if (popup)
                {
                  OnPaintMT(bitmapInfo, dirtyRect, widgetBuffer, bitmapInfo.Width, bitmapInfo.Height, popup);
                }
                else
                {
                  OnPaintMT(bitmapInfo, dirtyRect, widgetBuffer, cefBufferWidth, cefBufferHeight, popup);
                }
              }
            }
            catch {}
          }, 
          DispatcherPriority.DataBind);
      }
    }
    /// <summary>
    /// Zeroing both handles under the lock means the next OnPaint with real handles sees a change
    /// and resets the bitmap.
    /// </summary>
    protected override void ReleaseBitmapHandlers(BitmapInfo bitmapInfo) 
    {
      if (bitmapInfo == null) return;
      lock(bitmapInfo.BitmapLock) 
      {        
        bitmapInfo.FileMappingHandle = IntPtr.Zero;        
        bitmapInfo.WidgetBuffer = IntPtr.Zero;
      }
    }
  }
}
