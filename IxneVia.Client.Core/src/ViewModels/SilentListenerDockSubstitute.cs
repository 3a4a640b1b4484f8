/*
 * Keeps a hidden native window open so the process can receive Windows messages and pass each one
 * to CommonWindowsManager.HandleWindowMessage. Start creates a borderless, transparent 1x1 window
 * kept out of the taskbar, shows it to get its HwndSource, applies AllowDockMessagesFiltersHelper
 * to its handle and hooks wndProc; calls made while a window is stored return at once. wndProc
 * forwards WM_COPYDATA synchronously and queues all other messages on the dispatcher. Stop removes
 * the hook, closes the window and clears the field so Start can run again.
 */
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.Helpers;
using IxneVia.Client.Core.Managers;
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

namespace IxneVia.Client.Core.ViewModels
{
    public static class SilentListenerDockSubstitute
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);

        private static Window s_SilentListenerDockSubstituteWindow;

        public static bool IsWindowRunning => s_SilentListenerDockSubstituteWindow != null;

        public static Window SilentListenerDockSubstituteWindow => s_SilentListenerDockSubstituteWindow;

        private static HwndSource s_HwndSource;

        public static void Start()
        {
            try
            {
                if (IsWindowRunning)
                {
                    return;
                }

                s_SilentListenerDockSubstituteWindow = new Window()
                {
                    Title = "Ixnevia Quick Launcher",
                    ShowInTaskbar = false,
                    WindowStyle = WindowStyle.None,

                    // Adding these settings so that if in the future we decide to use this window again we can see it instead of having an empty small window
                    Background = null,
                    Width = 1,
                    Height = 1,
                    AllowsTransparency = true
                };

                s_SilentListenerDockSubstituteWindow.Loaded += (sender, e) =>
                {
                    // Remove window from taskbar
                    CommonWindowsManager.RemoveWindowFromTaskBarAndAltTab(s_SilentListenerDockSubstituteWindow);
                };
                s_SilentListenerDockSubstituteWindow.Show();

                // Show must come first, because a window's PresentationSource exists only after
                // its native handle has been created.
                s_HwndSource = PresentationSource.FromVisual(s_SilentListenerDockSubstituteWindow) as HwndSource;
                AllowDockMessagesFiltersHelper.Apply(s_HwndSource.Handle);

                if (s_HwndSource != null)
                {
                    s_HwndSource.AddHook(new HwndSourceHook(wndProc));
                }
                else
                {
                    s_Logger.LogError("SilentListenerDockSubstitute.s_HwndSource is null when trying to add hook");
                }
            }
            catch (Exception e)
            {
                s_Logger.LogError("Error in SilentListenerDockSubstitute.Start: ", e);
            }
        }

        public static void Stop()
        {
            if (!IsWindowRunning)
            {
                return;
            }

            if (s_HwndSource != null)
            {
                // A new delegate over the same static method compares equal to the one added in
                // Start, so this removes that hook.
                s_HwndSource.RemoveHook(new HwndSourceHook(wndProc));
            }
            else
            {
                s_Logger.LogError("SilentListenerDockSubstitute.s_HwndSource is null when trying to remove hook");
            }

            try
            {
                s_SilentListenerDockSubstituteWindow.Close();
            }
            catch
            {
                // Swallow
            }
            finally
            {
                // Cleared in finally so IsWindowRunning turns false even when Close throws,
                // letting a later Start build a fresh window.
                s_SilentListenerDockSubstituteWindow = null;
            }
        }

        private static IntPtr wndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            const int WM_COPYDATA = 74;

            // The data that WM_COPYDATA points to is valid only while the sender waits for this
            // call to return, so a queued handler could not safely read it.
            if (msg == WM_COPYDATA)
            {
                // Handle it synchronously! Don't post it to the dispatcher, otherwise it might be handled
                // once a dock manager with which we didn't find a plugin
                CommonWindowsManager.HandleWindowMessage(hwnd, msg, wParam, lParam);
            }
            else
            {
                // Queued on the dispatcher of the thread running the hook, so the handler runs
                // after wndProc returns and uses the captured wParam and lParam values.
                Dispatcher.CurrentDispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        CommonWindowsManager.HandleWindowMessage(hwnd, msg, wParam, lParam);
                    })
                );
            }

            // handled stays false and zero is returned, so default window processing still runs
            // for every message.
            return IntPtr.Zero;
        }
    }
}
