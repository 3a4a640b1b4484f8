/*
 * Static helpers that give WPF windows Win32 behaviour: forcing a render pass, turning redraw off
 * and on, hit-testing custom resize borders, and extending the DWM frame. ResumeDrawing undoes
 * SuspendDrawing by turning WM_SETREDRAW back on, then flushes the dispatcher at Render priority
 * so the element repaints. GetBorder maps a cursor position to a WM_NCHITTEST result code. The DWM
 * helpers report failures as false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;
using IxneVia.Client.CommonUtils.Logging;

namespace Ixnevia.Cef.Browser.Views.Controls
{
    public static class Utils
    {
        private static readonly Action EmptyDelegate = delegate() { };

        /// <summary>
        /// Invoking an empty delegate synchronously at Render priority blocks until the dispatcher
        /// reaches that priority, so queued work at that priority or higher runs first.
        /// </summary>
        internal static void Refresh(this Control i_UiElement)
        {
            i_UiElement.Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
        }

        internal static void SuspendDrawing(System.Windows.Controls.Control parent)
        {
            // wParam 0 turns redraw off for the hosting HWND; the cast requires the control to be
            // shown in an HwndSource.
            Win32API.SendMessage(((HwndSource)PresentationSource.FromVisual(parent)).Handle, (uint)Win32API.WinMsgs.WM_SETREDRAW, IntPtr.Zero, IntPtr.Zero);
        }

        internal static void ResumeDrawing(System.Windows.Controls.Control parent)
        {
            Win32API.SendMessage(((HwndSource)PresentationSource.FromVisual(parent)).Handle, (uint)Win32API.WinMsgs.WM_SETREDRAW, new IntPtr(1), IntPtr.Zero);
            parent.Refresh();
        }

        /// <summary>
        /// Order matters: the bottom-right grip, sized by rightBottomOffset, is tested first, then
        /// the left and right edges with their corners, then top and bottom. Example with width
        /// 800, height 600, borderOffset 5, rightBottomOffset 16: (790, 590) gives HTBOTTOMRIGHT,
        /// (3, 300) gives HTLEFT, (400, 2) gives HTTOP and (400, 300) gives HTCLIENT.
        /// </summary>
        internal static Win32API.WindowNCHandles GetBorder(IntPtr hwnd, IntPtr wParam, IntPtr lParam, int width, int height, int borderOffset, int rightBottomOffset, bool screenToClient = true)
        {
            try
            {
                Win32API.POINT p = Win32API.ConvertLParamToPoint(hwnd, lParam, screenToClient);

                if (p.X >= width - rightBottomOffset && p.Y >= height - rightBottomOffset)
                {
                    return Win32API.WindowNCHandles.HTBOTTOMRIGHT;
                }

                // left
                if (p.X <= borderOffset)
                {
                    if (p.Y <= borderOffset)
                    {
                        return Win32API.WindowNCHandles.HTTOPLEFT;
                    }
                    if (p.Y >= height - borderOffset)
                    {
                        return Win32API.WindowNCHandles.HTBOTTOMLEFT;
                    }
                    return Win32API.WindowNCHandles.HTLEFT;
                }

                if (p.X >= width - borderOffset)
                {
                    if (p.Y <= borderOffset)
                    {
                        return Win32API.WindowNCHandles.HTTOPRIGHT;
                    }
                    if (p.Y >= height - borderOffset)
                    {
                        return Win32API.WindowNCHandles.HTBOTTOMRIGHT;
                    }
                    return Win32API.WindowNCHandles.HTRIGHT;
                }
                if (p.Y <= borderOffset)
                {
                    return Win32API.WindowNCHandles.HTTOP;
                }
                if (p.Y >= height - borderOffset)
                {
                    return Win32API.WindowNCHandles.HTBOTTOM;
                }
                return Win32API.WindowNCHandles.HTCLIENT;
            }
            catch (Exception ex)
            {
                LogHelper.GetLogger(false).LogErrorEx(string.Format("get  window border error. width:{0} hight:{1}", width, height), ex);
                // Any failure treats the point as ordinary client area, so the window keeps normal
                // input instead of starting a resize.
                return Win32API.WindowNCHandles.HTCLIENT;
            }
        }

        /// <summary>
        /// Extends the DWM frame one pixel into the top of the client area when on, or sets all
        /// margins to zero when off. Returns false when composition is off or the call returns a
        /// nonzero HRESULT.
        /// </summary>
        public static bool DwmSetWindowFrame(IntPtr hWnd, bool on = true)
        {
            if (!IsDwmCompositionEnabled())
            {
                return false;
            }

            Win32API.MARGINS margins = new Win32API.MARGINS
            {
                leftWidth = 0,          // Width of left border that retains its size
                rightWidth = 0,         // Width of right border that retains its size
                topHeight = on ? 1 : 0, // Height of top border that retains its size
                bottomHeight = 0        // Height of bottom border that retains its size    
            };

            return Win32API.DwmExtendFrameIntoClientArea(hWnd, ref margins) == 0;

        }

        public static bool IsDwmCompositionEnabled()
        {
            bool dwmEnabled = false;
            // A failed HRESULT is treated the same as composition being disabled.
            if (Win32API.DwmIsCompositionEnabled(out dwmEnabled) != 0)
            {
                return false;
            }

            return dwmEnabled;
        }
    }
}
