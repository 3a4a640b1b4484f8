/*
 * Hosts an invisible, layered, non-activating Win32 popup window for an off-screen-rendered
 * browser view and reports what happens to it to the owning OSRBrowserViewBase. The owner drives
 * the window through SetVisibility, SetSize, SetBounds and UpdateResizeable. WndProc turns native
 * traffic back into owner callbacks: move and size requests, focus changes, hit tests, and mouse
 * input that arrives as WM_USER-offset copies of ordinary mouse messages. Keyboard messages go to
 * the browser host through WpfKeyboardHandler. Three registered window messages let a sender set
 * position, size or both directly, and HitTest finds resize edges from the owner's ControlSize.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using IxneVia.Client.CommonUtils.Logging;
using System.Windows.Input;
using Ixnevia.Cef.Browser.Views.Controls.WPF;

namespace Ixnevia.Cef.Browser.Views.Controls.OSR
{
    internal sealed class OSRNativeWindow : NativeWindow, IDisposable
    {
        #region DLLImports

        const int WS_POPUP = unchecked((int)0x80000000L);
        const int WS_THICKFRAME = 0x00040000;
        const int WS_EX_LAYERED = 0x00080000;
        const int WS_EX_TRANSPARENT = 0x00000020;
        const int WS_EX_TOOLWINDOW = 0x00000080;

        const uint SWP_NOSIZE = 0x0001;
        const uint SWP_NOMOVE = 0x0002;
        const uint SWP_NOZORDER = 0x0004;
        const uint SWP_NOACTIVATE = 0x10;
        const int WM_USER = 0x0400;
        const int WM_KEYFIRST = 0x0100;
        const int WM_KEYLAST = 0x0109;
        const int WM_SYSKEYDOWN = 0x0104;
        const int WM_SYSDEADCHAR = 0x0107;
        const int WM_CHAR = 0x0102;
        const int WM_WINDOWPOSCHANGING = 0x0046;

        const int WM_MOUSEMOVE = 0x0200;
        const int WM_LBUTTONDOWN = 0x0201;
        const int WM_LBUTTONUP = 0x0202;
        const int WM_RBUTTONDOWN = 0x0204;
        const int WM_RBUTTONUP = 0x0205;
        const int WM_MBUTTONDOWN = 0x0207;
        const int WM_MBUTTONUP = 0x0208;
        const int WM_MOUSEWHEEL = 0x020A;
        const int WM_XBUTTONDOWN = 0x020B;
        const int WM_XBUTTONUP = 0x020C;
        const int WM_XBUTTONDBLCLK = 0x020D;

        /// <summary>
        /// Field order and sizes must match the native WINDOWPOS, because WndProc reads this struct
        /// from LParam and writes it back in place.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WINDOWPOS
        {
            public IntPtr hwnd;
            public IntPtr hwndInsertAfter;
            public int x;
            public int y;
            public int cx;
            public int cy;
            public uint flags;
        }

        [DllImport("user32.dll")]
        private static extern short GetAsyncKeyState(int vKey);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SetLayeredWindowAttributes(IntPtr hwnd, uint crKey, byte bAlpha, uint dwFlags);

        private const uint LWA_ALPHA = 0x00000002;
        private const int SW_HIDE = 0;
        private const int SW_SHOWNOACTIVATE = 4;

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        private const int VK_LBUTTON = 0x1;
        private const string CaptionPrefix = "owingameosr_";

        #endregion // DLLImports

        private readonly OSRBrowserViewBase _owner;
        private static readonly ILogger _logger = LogHelper.GetLogger();

        /// <summary>
        /// Message IDs are assigned at run time by registering the names below, so they are
        /// compared with if statements in WndProc rather than used as switch cases.
        /// </summary>
        private static readonly uint kOverlaySetWindowPosMessage;
        private static readonly uint kOverlaySetWindowSizeMessage;
        private static readonly uint kOverlaySetWindowSizeAndPosMessage;

        static OSRNativeWindow()
        {
            kOverlaySetWindowPosMessage = Win32API.RegisterWindowMessage("OVERLAY_SET_WINDOW_POSITION_MESSAGE");
            kOverlaySetWindowSizeMessage = Win32API.RegisterWindowMessage("OVERLAY_SET_WINDOW_SIZE_MESSAGE");
            kOverlaySetWindowSizeAndPosMessage = Win32API.RegisterWindowMessage("OVERLAY_SET_WINDOW_POS_SIZE_MESSAGE");
        }

        public OSRNativeWindow(OSRBrowserViewBase owner)
        {
            if (owner == null)
                throw new ArgumentNullException(nameof(owner));

            _owner = owner;
            var resize = _owner.IsResizeable;

            var size = owner.ControlSize;

            // The window starts at the origin, has no parent and is at least 1x1 pixel even when
            // ControlSize is zero. Its style always includes WS_THICKFRAME; UpdateResizeable later
            // adds or removes it to match the owner's IsResizeable.
            CreateHandle(new CreateParams
            {
                Caption = CaptionPrefix + owner.DisplayName,
                Style = WS_POPUP | WS_THICKFRAME,
                ExStyle = WS_EX_LAYERED | WS_EX_TRANSPARENT | WS_EX_TOOLWINDOW,
                X = 0,
                Y = 0,
                Width = Math.Max(1, (int)size.Width),
                Height = Math.Max(1, (int)size.Height),
                Parent = IntPtr.Zero,
            });

            // With LWA_ALPHA and an alpha of 0, the layered window is drawn fully transparent, and
            // WS_EX_TRANSPARENT lets mouse input pass through it.
            SetLayeredWindowAttributes(Handle, 0x00, 0, LWA_ALPHA);

            Win32API.SetAsOSRWindow(Handle);
            Win32API.SetProp(Handle, "owosr.ingameonly", new IntPtr(1));
            Win32API.SetProp(Handle, "owosr.dpiunaware", new IntPtr(1));

            // Shown without activation, so creating the window does not take focus from the
            // current foreground window.
            ShowWindow(Handle, SW_SHOWNOACTIVATE);
        }

        public void SetVisibility(bool visible)
        {
            ShowWindow(Handle, visible ? SW_SHOWNOACTIVATE : SW_HIDE);
        }

        public void SetSize(int width, int height)
        {
            // Width and height are raised to at least 1. Position and Z-order are kept, and the
            // window is not activated.
            SetWindowPos(Handle, IntPtr.Zero, 0, 0, Math.Max(1, width), Math.Max(1, height), SWP_NOMOVE | SWP_NOZORDER | SWP_NOACTIVATE);
        }

        public void SetBounds(int x, int y, int width, int height)
        {
            // Same clamping as SetSize, but the position is also applied.
            SetWindowPos(Handle, IntPtr.Zero, x, y, Math.Max(1, width), Math.Max(1, height), SWP_NOZORDER | SWP_NOACTIVATE);
        }

        public void UpdateResizeable()
        {
            try
            {
                // Reads the current style bits and toggles only WS_THICKFRAME. Any failure is
                // logged rather than thrown.
                var windowLong = Win32API.GetWindowLong(Handle, Win32API.GWL_STYLE).ToInt32();
                if (_owner.IsResizeable)
                {
                    windowLong = windowLong | WS_THICKFRAME;
                }
                else
                {
                    windowLong = windowLong & ~WS_THICKFRAME;
                }

                Win32API.SetWindowLong(new HandleRef(this, Handle), Win32API.GWL_STYLE, (IntPtr)windowLong);
            }
            catch (Exception e)
            {
                _logger?.LogErrorEx($"UpdateResizeable error {Handle} ", e);
            }
        }

        public static bool IsLeftButtonDown()
        {
            // GetAsyncKeyState sets the high bit (0x8000) while the key is down at the moment of
            // the call.
            return (GetAsyncKeyState(VK_LBUTTON) & 0x8000) != 0;
        }

        /// <summary>
        /// Cases that return early skip base.WndProc, so their m.Result is the final answer. All
        /// other messages, including keyboard ones and those whose handling threw, still reach
        /// base.WndProc.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            try
            {

                var msg = m.Msg;
                switch (msg)
                {
                    // Prevent size/position change - CEF will call us back with new size
                    case WM_WINDOWPOSCHANGING:
                        try
                        {
                            var pos = (WINDOWPOS)Marshal.PtrToStructure(m.LParam, typeof(WINDOWPOS));
                            // A move request is passed to the owner as coordinates, and the window
                            // itself stays where it is.
                            if ((pos.flags & SWP_NOMOVE) == 0) // We wants to change position
                            {
                                _owner.OnWindowMoved(pos.x, pos.y);
                                pos.x = 0;
                                pos.y = 0;
                            }

                            if ((pos.flags & SWP_NOSIZE) == 0) // We wants to change size
                            {
                                _owner.OnWindowSizedChanged(pos.cx, pos.cy);
                            }

                            // Forcing both flags cancels the native move and resize. Writing the
                            // struct back to LParam is what makes the change take effect.
                            pos.flags |= SWP_NOMOVE | SWP_NOSIZE;

                            Marshal.StructureToPtr(pos, m.LParam, false);

                        }
                        catch { }
                        break;

                    // The low and high words of LParam are signed 16-bit coordinates, so positions
                    // left of or above the origin come out negative.
                    case Win32API.WM_NCHITTEST:
                        {
                            const int shift = 0;
                            var x = (short)(m.LParam.ToInt32() & 0xffff);
                            var y = (short)((m.LParam.ToInt32() >> 16) & 0xffff);
                            m.Result = (IntPtr)HitTest(x - shift, y - shift);
                        }
                        return;
                    case Win32API.WM_SETFOCUS:
                        _owner.OnWindowFocusChanged(true);
                        break;
                    case Win32API.WM_KILLFOCUS:
                        _owner.OnWindowFocusChanged(false);
                        break;
                    default:
                        break;
                }

                // Registered message IDs are at or above WM_USER, so they must be tested before
                // the WM_USER branch, or HandleWMUserMessage would take them.
                if (m.Msg == kOverlaySetWindowPosMessage)
                {
                    // WParam carries x and LParam carries y, each as a full value rather than
                    // packed words.
                    var x = (int)m.WParam.ToInt64();
                    var y = (int)m.LParam.ToInt64();
                    _owner.OnWindowMoved(x, y);
                    return;
                }

                if (m.Msg == kOverlaySetWindowSizeMessage)
                {
                    var x = (int)m.WParam.ToInt64();
                    var y = (int)m.LParam.ToInt64();
                    _owner.OnWindowSizedChanged(x, y);
                    return;
                }

                if (m.Msg == kOverlaySetWindowSizeAndPosMessage)
                {
                    // Both values are packed as two signed words. For example, LParam 0x00C80064
                    // gives x 100 and y 200, and WParam 0x01E00280 gives width 640 and height 480.
                    var x = (int)(short)(m.LParam.ToInt32() & 0xffff);
                    var y = (int)(short)((m.LParam.ToInt32() >> 16) & 0xffff);
                    var width = (int)(short)(m.WParam.ToInt32() & 0xffff);
                    var height = (int)(short)((m.WParam.ToInt32() >> 16) & 0xffff);
                    // The size is reported before the position.
                    _owner.OnWindowSizedChanged(width, height);
                    _owner.OnWindowMoved(x, y);
                    return;
                }

                // Any other message at or above WM_USER is treated as a relayed message. Its
                // m.Result is left as set there, and base.WndProc is skipped.
                if (m.Msg >= WM_USER)
                {
                    HandleWMUserMessage(ref m);
                    return;
                }

                // The keyboard message is forwarded to the browser and still goes to base.WndProc
                // afterwards.
                if ((m.Msg >= WM_KEYFIRST && m.Msg <= WM_KEYLAST) || (m.Msg >= WM_SYSKEYDOWN && m.Msg <= WM_SYSDEADCHAR) || (m.Msg == WM_CHAR))
                {
                    HandleKeyboradMessage(ref m);
                }
            }
            catch (Exception unhandledError)
            {
                // Errors are only logged, and the message still falls through to base.WndProc.
                _logger?.LogErrorEx($"OSRNativeWindow.WndProc {m.Msg} ", unhandledError);
            }

            base.WndProc(ref m);
        }

        private void HandleKeyboradMessage(ref Message m)
        {
            // Does nothing while the owner has no browser or host.
            var host = _owner?.WebBrowser?.Host;
            if (host == null)
                return;

            WpfKeyboardHandler.SendKeyEvent(host, m.Msg, (int)m.WParam.ToInt64(), (int)m.LParam.ToInt64());
        }

        private void HandleWMUserMessage(ref Message m)
        {
            // Subtracting WM_USER recovers the relayed message number, for example 0x0601 - 0x0400
            // = 0x0201, which is WM_LBUTTONDOWN.
            var i = m.Msg - WM_USER;
            int x;
            int y;
            switch (i)
            {
                case Win32API.WM_NCHITTEST:
                    x = (short)(m.LParam.ToInt32() & 0xffff);
                    y = (short)((m.LParam.ToInt32() >> 16) & 0xffff);
                    // The caller returns right after this method, so this hit-test result is not
                    // replaced by base.WndProc.
                    m.Result = (IntPtr)HitTest(x, y);
                    break;

                default:
                    // Coordinates are signed words of LParam, for example 0x0014FFF6 gives x -10
                    // and y 20. Messages in this range without a case below, such as
                    // double-clicks, are ignored.
                    if (i >= WM_MOUSEMOVE && i <= WM_XBUTTONDBLCLK)
                    {
                        x = (short)(m.LParam.ToInt32() & 0xffff);
                        y = (short)((m.LParam.ToInt32() >> 16) & 0xffff);

                        switch (i)
                        {
                            case WM_MOUSEMOVE:
                                _owner.OnMouseMoveEvent(x, y);
                                break;

                            case WM_LBUTTONDOWN:
                                // Only a left press moves keyboard focus to this window, which in
                                // turn raises WM_SETFOCUS and the owner's focus callback.
                                Win32API.SetFocus(this.Handle);
                                _owner.OnMouseClickEvent(x, y, System.Windows.Input.MouseButton.Left, false);
                                break;

                            case WM_RBUTTONDOWN:
                                _owner.OnMouseClickEvent(x, y, System.Windows.Input.MouseButton.Right, false);
                                break;

                            case WM_MBUTTONDOWN:
                                _owner.OnMouseClickEvent(x, y, System.Windows.Input.MouseButton.Middle, false);
                                break;
                            case WM_XBUTTONDOWN:
                                var button = GetXButtonWParam(m.WParam);
                                _owner.OnMouseClickEvent(x, y, button, false);
                                break;

                            case WM_LBUTTONUP:
                                _owner.OnMouseClickEvent(x, y, System.Windows.Input.MouseButton.Left, true);
                                break;

                            case WM_RBUTTONUP:
                                _owner.OnMouseClickEvent(x, y, System.Windows.Input.MouseButton.Right, true);
                                break;

                            case WM_MBUTTONUP:
                                _owner.OnMouseClickEvent(x, y, System.Windows.Input.MouseButton.Middle, true);
                                break;

                            case WM_XBUTTONUP:
                                var releasedButton = GetXButtonWParam(m.WParam);
                                _owner.OnMouseClickEvent(x, y, releasedButton, true);
                                break;

                            case WM_MOUSEWHEEL:
                                // The wheel delta is the signed high word of WParam. For example,
                                // 0xFF880000 gives -120, one notch toward the user.
                                var delta = unchecked((short)((m.WParam.ToInt64() >> 16) & 0xffff));
                                _owner.OnMouseWheelEvent(x, y, delta);
                                break;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Marks an 8-pixel band along each edge as a resize handle, and checks corners before
        /// edges. With ControlSize 300x200, point (295,3) is both right (295 &gt;= 292) and top (3
        /// &lt; 8), so it returns HTTOPRIGHT. Point (100,100) returns HTCLIENT.
        /// </summary>
        private Win32API.WindowNCHandles HitTest(int x, int y)
        {
            const int resizeBorderThickness = 8;

            var size = _owner.ControlSize;

            var left = x < resizeBorderThickness;
            var right = x >= size.Width - resizeBorderThickness;
            var top = y < resizeBorderThickness;
            var bottom = y >= size.Height - resizeBorderThickness;

            if (top && left)
                return Win32API.WindowNCHandles.HTTOPLEFT;

            if (top && right)
                return Win32API.WindowNCHandles.HTTOPRIGHT;

            if (bottom && left)
                return Win32API.WindowNCHandles.HTBOTTOMLEFT;

            if (bottom && right)
                return Win32API.WindowNCHandles.HTBOTTOMRIGHT;

            if (left)
                return Win32API.WindowNCHandles.HTLEFT;

            if (right)
                return Win32API.WindowNCHandles.HTRIGHT;

            if (top)
                return Win32API.WindowNCHandles.HTTOP;

            if (bottom)
                return Win32API.WindowNCHandles.HTBOTTOM;

            return Win32API.WindowNCHandles.HTCLIENT;
        }

        private static MouseButton GetXButtonWParam(IntPtr wParam)
        {
            // The high word of WParam names the X button. A value of 1 maps to XButton1, and any
            // other value maps to XButton2.
            var fwButton = unchecked((ushort)((long)wParam >> 16 & 0xffff));
            return fwButton == 1 /*XBUTTON1*/ ? MouseButton.XButton1 : MouseButton.XButton2;
        }

        #region IDisposable

        private bool _disposed;

        public void Dispose()
        {
            // Repeated calls do nothing. The native handle is destroyed only if one exists.
            if (_disposed)
                return;

            _disposed = true;

            if (this.Handle != IntPtr.Zero)
                this.DestroyHandle();

            GC.SuppressFinalize(this);
        }

        #endregion // IDisposable
    }
}
