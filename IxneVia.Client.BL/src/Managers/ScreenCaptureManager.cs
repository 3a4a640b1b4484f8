/*
 * Turns the Screen_Shot hotkey into a ScreenCaptureExecuted event. The constructor subscribes to
 * the session's key binding manager, the finalizer unsubscribes, and the handler filters hotkeys
 * by name.
 */
using System;
using IxneVia.Client.BL.ObjectModel;
using System.Windows;
using System.Drawing.Imaging;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.BL.Managers
{
    public class ScreenCaptureManager
    {
        #region Events

        public event EventHandler ScreenCaptureExecuted;
        private void onScreenCaptureExecuted(EventArgs e)
        {
            if (ScreenCaptureExecuted != null)
            {
                ScreenCaptureExecuted(this, e);
            }
        }
        #endregion // (Events)

        #region Constractor & destructor

        public ScreenCaptureManager()
        {
            LoginSession.Instance.KeyBindingManager.HotKeyPressed += KeyBindingManager_HotKeyPressed;
        }

        ~ScreenCaptureManager()
        {
            LoginSession.Instance.KeyBindingManager.HotKeyPressed -= KeyBindingManager_HotKeyPressed;
        }

        #endregion // (Constractor & destructor)

        #region Events

        void KeyBindingManager_HotKeyPressed(object sender, IxneviaHotKeyEventArgs e)
        {
            // The name match is exact and case-sensitive; any other hotkey is ignored.
            if (e.IxneviaHotKey.Name == "Screen_Shot")
            {
                onScreenCaptureExecuted(EventArgs.Empty);
            }
        }

        #endregion // (Events)
    }
}
