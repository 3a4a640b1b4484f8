/*
 * Turns WPF keyboard and text events into CEF key events for a browser host. HandleKeyPress maps a
 * WPF key to a Windows virtual-key code and a key-down or key-up message code. HandleTextInput
 * sends each typed character as a character message, and both methods funnel into SendKeyEvent.
 * SendKeyEvent builds the CefKeyEvent, takes its modifiers from live Win32 key state through
 * GetCefKeyboardModifiers, and adjusts keypad and AltGr flags for characters. GetMouseModifiers
 * and GetKeyboardModifiers separately report the current mouse-button and modifier state as seen
 * by WPF.
 */
using System.Reflection;
using System.Windows.Input;
using Xilium.CefGlue;
using System;
using System.Runtime.InteropServices;

namespace Ixnevia.Cef.Browser.Views.Controls.WPF
{
    internal static class WpfKeyboardHandler
    {
        /// <summary>
        /// Win32 window message codes. SendKeyEvent compares against them to choose the CEF event
        /// type and the system-key flag.
        /// </summary>
        private const int WM_SYSCHAR = 0x0106;
        private const int WM_SYSKEYDOWN = 0x0104;
        private const int WM_SYSKEYUP = 0x0105;
        private const int WM_KEYDOWN = 0x0100;
        private const int WM_KEYUP = 0x0101;
        private const int WM_CHAR = 0x0102;

        /// <summary>
        /// KF_EXTENDED is the extended-key bit in the high word of a key message's lParam. The VK_
        /// values are Win32 virtual-key codes, compared against GetKeyState results and wParam.
        /// </summary>
        private const int KF_EXTENDED = 0x0100;
        private const int VK_SHIFT = 0x10;
        private const int VK_CONTROL = 0x11;
        private const int VK_MENU = 0x12;
        private const int VK_LSHIFT = 0xA0;
        private const int VK_RSHIFT = 0xA1;
        private const int VK_LCONTROL = 0xA2;
        private const int VK_RCONTROL = 0xA3;
        private const int VK_LMENU = 0xA4;
        private const int VK_RMENU = 0xA5;
        private const int VK_NUMLOCK = 0x90;
        private const int VK_CAPITAL = 0x14;

        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern short GetKeyState(int vKey);

        [DllImport("User32.dll")]
        public static extern IntPtr GetKeyboardLayout(int idThread);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern short VkKeyScanEx(int ch, IntPtr dwhkl);

        private static bool IsKeyDown(int wparam)
        {
            // The high bit of GetKeyState's result is set while the key is held down.
            return ((GetKeyState(wparam) & 0x8000) != 0);
        }

        public static void HandleKeyPress(CefBrowserHost browser, KeyEventArgs e, int lParam = 0, bool isDown = false)
        {
            Key key;
            // WPF reports Key.System and puts the real key in SystemKey when Alt is involved, so
            // SystemKey is used whenever it is set.
            if (e.SystemKey != Key.None)
            {
                key = e.SystemKey;
            }
            else
            {
                key = e.Key;
            }

            if (browser != null)
            {
                int virtualKey = 0;

                // Left and right modifier keys collapse to the generic VK codes.
                // GetCefKeyboardModifiers later recovers the side from live key state.
                switch (key)
                {
                case Key.LeftAlt:
                case Key.RightAlt:
                    virtualKey = VK_MENU;
                    break;
                case Key.LeftCtrl:
                case Key.RightCtrl:
                    virtualKey = VK_CONTROL;
                    break;
                case Key.LeftShift:
                case Key.RightShift:
                    virtualKey = VK_SHIFT;
                    break;
                default:
                    virtualKey = KeyInterop.VirtualKeyFromKey(key);
                    break;
                }

                int windowsKeyCode;
                // The isDown argument lets callers force a key-down even for a key-up event. Keys
                // reported through SystemKey use the SYS message variants.
                if (e.IsDown || isDown)
                {
                    windowsKeyCode = e.SystemKey != Key.None ? WM_SYSKEYDOWN : WM_KEYDOWN;
                }
                else
                {
                    windowsKeyCode = e.SystemKey != Key.None ? WM_SYSKEYUP : WM_KEYUP;
                }

                SendKeyEvent(browser, windowsKeyCode, virtualKey, lParam, e);
            }

            // This runs even without a browser. Navigation keys, and Ctrl+A with Control as the
            // only modifier, are marked handled so WPF stops routing them, for example Tab moving
            // focus. Ctrl+Shift+A is left unhandled.
            switch (key)
            {
                case Key.Tab:
                case Key.Home:
                case Key.End:
                case Key.Up:
                case Key.Down:
                case Key.Left:
                case Key.Right:
                    e.Handled = true;
                    break;

                case Key.A:
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                    {
                        e.Handled = true;
                    }
                    break;
            }
        }

        public static void HandleTextInput(CefBrowserHost browser, TextCompositionEventArgs e, int lParam = 0)
        {
            if (browser == null)
            {
                return;
            }

            // Each UTF-16 code unit is sent as its own character event, so a surrogate pair
            // becomes two events. An empty string sends nothing but still marks the event handled.
            for (var i = 0; i < e.Text.Length; i++)
            {
                SendKeyEvent(browser, WM_CHAR, e.Text[i], lParam);
            }

            e.Handled = true;
        }

        public static CefEventFlags GetMouseModifiers()
        {
            // Combines the pressed mouse buttons, with XButton1 as Back and XButton2 as Forward,
            // with the keyboard flags from GetKeyboardModifiers.
            CefEventFlags modifiers = CefEventFlags.None;
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                modifiers |= CefEventFlags.LeftMouseButton;
            }

            if (Mouse.MiddleButton == MouseButtonState.Pressed)
            {
                modifiers |= CefEventFlags.MiddleMouseButton;
            }

            if (Mouse.RightButton == MouseButtonState.Pressed)
            {
                modifiers |= CefEventFlags.RightMouseButton;
            }

            if (Mouse.XButton1 == MouseButtonState.Pressed)
            {
                modifiers |= CefEventFlags.BackButton;
            }

            if (Mouse.XButton2 == MouseButtonState.Pressed)
            {
                modifiers |= CefEventFlags.ForwardButton;
            }

            modifiers |= GetKeyboardModifiers();

            return modifiers;
        }

        public static CefEventFlags GetKeyboardModifiers()
        {
            CefEventFlags modifiers = CefEventFlags.None;
            // Reads WPF's keyboard state rather than Win32's. Each pressed side key adds IsLeft or
            // IsRight, so holding both Ctrl keys sets both flags.
            if ((Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt)
            {
                modifiers |= CefEventFlags.AltDown;
            }

            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                modifiers |= CefEventFlags.ControlDown;
            }

            if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
            {
                modifiers |= CefEventFlags.ShiftDown;
            }

            if (Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                modifiers |= CefEventFlags.IsLeft | CefEventFlags.ControlDown;
            }

            if (Keyboard.IsKeyDown(Key.RightCtrl))
            {
                modifiers |= CefEventFlags.IsRight | CefEventFlags.ControlDown;
            }

            if (Keyboard.IsKeyDown(Key.LeftShift))
            {
                modifiers |= CefEventFlags.IsLeft | CefEventFlags.ShiftDown;
            }

            if (Keyboard.IsKeyDown(Key.RightShift))
            {
                modifiers |= CefEventFlags.IsRight | CefEventFlags.ShiftDown;
            }

            if (Keyboard.IsKeyDown(Key.LeftAlt))
            {
                modifiers |= CefEventFlags.IsLeft | CefEventFlags.AltDown;
            }

            if (Keyboard.IsKeyDown(Key.RightAlt))
            {
                modifiers |= CefEventFlags.IsRight | CefEventFlags.AltDown;
            }

            return modifiers;
        }

        internal static void SendKeyEvent(CefBrowserHost browser, int message, int wParam, int lParam, KeyEventArgs keyArgs = null)
        {
            var keyEvent = new CefKeyEvent();
            keyEvent.WindowsKeyCode = wParam;
            // lParam is passed through unchanged as the native key code; HandleKeyPress and
            // HandleTextInput default it to 0.
            keyEvent.NativeKeyCode = lParam;
            keyEvent.IsSystemKey = message == WM_SYSCHAR || message == WM_SYSKEYDOWN || message == WM_SYSKEYUP;
            // Modifiers come from Win32 key state at the moment of sending, not from the WPF
            // event, except for the extended-key checks.
            keyEvent.Modifiers = GetCefKeyboardModifiers(wParam, lParam, keyArgs);

            if (message == WM_KEYDOWN || message == WM_SYSKEYDOWN)
            {
                // Key down
                keyEvent.EventType = CefKeyEventType.RawKeyDown;
            }
            else if (message == WM_KEYUP || message == WM_SYSKEYUP)
            {
                // Key up
                keyEvent.EventType = CefKeyEventType.KeyUp;
            }
            else
            {
                // This sends character events, such as _
                keyEvent.EventType = CefKeyEventType.Char;

                // Character codes can equal numpad key codes, so only Return keeps the keypad flag.
                if (wParam != 13)
                {
                    keyEvent.Modifiers &= ~CefEventFlags.IsKeyPad;
                }

                // set AltGr state (Used International Keyboard Layouts.)
                if (IsKeyDown(VK_RMENU))
                {
                    IntPtr hkl = GetKeyboardLayout(0);
                    short vkkey = VkKeyScanEx(wParam, hkl);
                    if (((vkkey >> 8) & 0xff) == 6)
                    {
                        keyEvent.Modifiers &= ~(CefEventFlags.ControlDown | CefEventFlags.AltDown);
                        keyEvent.Modifiers |= CefEventFlags.AltGrDown;
                    }
                }
            }

            // Send the event
            browser.SendKeyEvent(keyEvent);
        }

        /// <summary>
        /// Attempts to convert the current modifier key state from a windows message "MOD_" flags.
        /// </summary>
        /// <param name="wparam">The wparam which holds the currently pressed key.</param>
        /// <param name="lparam">the lparam used to determine extended keys.</param>
        /// <returns>A CefEventFlags representing the alt ctrl and shift keys.</returns>
        private static CefEventFlags GetCefKeyboardModifiers(int wparam, int lparam, KeyEventArgs keyArgs = null)
        {
            CefEventFlags modifiers = CefEventFlags.None;
            if (IsKeyDown(VK_SHIFT))
            {
                modifiers |= CefEventFlags.ShiftDown;
            }

            if (IsKeyDown(VK_CONTROL))
            {
                modifiers |= CefEventFlags.ControlDown;
            }

            if (IsKeyDown(VK_MENU))
            {
                modifiers |= CefEventFlags.AltDown;
            }

            // Low bit set from GetKeyState indicates "toggled".
            if ((GetKeyState(VK_NUMLOCK) & 1) != 0)
            {
                modifiers |= CefEventFlags.NumLockOn;
            }

            if ((GetKeyState(VK_CAPITAL) & 1) != 0)
            {
                modifiers |= CefEventFlags.CapsLockOn;
            }

            // wparam is a virtual-key code for key events but a character code for WM_CHAR, which
            // is why SendKeyEvent removes IsKeyPad from characters afterwards.
            switch (wparam)
        {
            case 13: // Return
                // Return counts as keypad Enter when it is extended, according to either the WPF
                // event or the extended bit of lParam. For example, 0x011C0001 >> 16 = 0x011C, and
                // 0x011C & 0x100 is nonzero.
                if (keyArgs != null && keyArgs.IsExtendedKey() || (lparam >> 16 & KF_EXTENDED) != 0)
                {
                    modifiers |= CefEventFlags.IsKeyPad;
                }
                break;

            case 33: // Prior
            case 34: // Next
            case 35: // End
            case 36: // Home
            case 37: // Left
            case 38: // Up
            case 39: // Right
            case 40: // Down
            case 45: // Insert
            case 46: // Delete
                // Non-extended navigation keys come from the numeric keypad. Without keyArgs no
                // keypad flag is set, because lParam is not checked for these keys.
                if (keyArgs != null && !keyArgs.IsExtendedKey())
                {
                    modifiers |= CefEventFlags.IsKeyPad;
                }
                break;

            case 12: // Clear
            case 96: // NumPad0
            case 97: // NumPad1
            case 98: // NumPad2
            case 99: // NumPad3
            case 100: // NumPad4
            case 101: // NumPad5
            case 102: // NumPad6
            case 103: // NumPad7
            case 104: // NumPad8
            case 105: // NumPad9
            case 106: // Multiply
            case 107: // Add
            case 109: // Subtract
            case 110: // Decimal
            case 111: // Divide
            case VK_NUMLOCK:
                modifiers |= CefEventFlags.IsKeyPad;
                break;

            // HandleKeyPress sends VK_SHIFT, VK_CONTROL or VK_MENU for either side, so the side is
            // read back from the left and right key state; if both are held, left wins.
            case VK_SHIFT:
                if (IsKeyDown(VK_LSHIFT))
                {
                    modifiers |= CefEventFlags.IsLeft;
                }
                else if (IsKeyDown(VK_RSHIFT))
                {
                    modifiers |= CefEventFlags.IsRight;
                }

                break;

            case VK_CONTROL:
                if (IsKeyDown(VK_LCONTROL))
                {
                    modifiers |= CefEventFlags.IsLeft;
                }
                else if (IsKeyDown(VK_RCONTROL))
                {
                    modifiers |= CefEventFlags.IsRight;
                }

                break;

            case VK_MENU: // Alt
                if (IsKeyDown(VK_LMENU))
                {
                    modifiers |= CefEventFlags.IsLeft;
                }
                else if (IsKeyDown(VK_RMENU))
                {
                    modifiers |= CefEventFlags.IsRight;
                }
                break;

            case 91: // LWin
                modifiers |= CefEventFlags.IsLeft;
                break;

            case 92: // RWin
                modifiers |= CefEventFlags.IsRight;
                break;
            };
            return modifiers;
        }

        public static bool IsExtendedKey(this KeyEventArgs arg)
        {
            // Reads KeyEventArgs' non-public IsExtendedKey property through reflection, because it
            // is not exposed publicly.
            return (bool)typeof(KeyEventArgs).InvokeMember("IsExtendedKey",
                                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetProperty, null, arg, null);
        }
    }
}
