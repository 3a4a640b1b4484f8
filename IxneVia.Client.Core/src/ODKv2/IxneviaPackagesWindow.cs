/*
 * Keeps a single desktop window for the ixnevia packages page. Show reuses an open window;
 * otherwise it creates one hosted by a dummy extension, creates an IxneviaApiContainer with no
 * extension so the container picks a host from navigation, and links the dummy to both. Window
 * state changes are forwarded to the page as onStateChanged events. After monitor or
 * minimize/maximize changes, the window is re-centred when less than 400 by 400 pixels of it show
 * on any screen. Closing clears the window and disposes the container, so the next Show builds
 * both anew.
 */
using System.Linq;
using Ixnevia.Cef.Browser.Views;
using Ixnevia.Cef.Browser.Views.Controls;
using IxneVia.Client.BL;
using IxneVia.Client.Core.ODKv2.Windowing;
using IxneVia.Client.Core.Managers;
using Ixnevia.Extensions;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.BL.Interfaces.ODKv2;
using IxneVia.Client.BL.Framework;
using System;
using System.Windows;
using IxneVia.Client.Core.Windows;
using WindowsForms = System.Windows.Forms;

namespace IxneVia.Client.Core.ODKv2
{
    public class IxneviaPackagesWindow
    {
        /// <summary>
        /// Lazy defers creation until Instance is first read and builds exactly one instance.
        /// </summary>
        private static readonly Lazy<IxneviaPackagesWindow> _instance = new Lazy<IxneviaPackagesWindow>(() => new IxneviaPackagesWindow());

        private const string kPackagesDesktopQueryParam = "window=true";

        private IODKWindow packageWindow;
        private IxneviaApiContainer apiController;

        public static IxneviaPackagesWindow Instance => _instance.Value;

        public static bool IsIxneviaPackagesWindowUrl(string url)
        {
            if(string.IsNullOrEmpty(url))
                return false;
            if (!url.StartsWith("ixnevia://packages", StringComparison.OrdinalIgnoreCase))
                return false;
            var uri = new Uri(url);
            return uri.Query.Contains(kPackagesDesktopQueryParam);
        }

        public void Show(string url = null)
        {
            if (packageWindow != null)
            {
                packageWindow.ShowWindow();
                return;
            }
            // A new dummy host is created every time no window is open.
            var ext = new PackagesPageHostDummy();


            // CreateWindow must run first, because the container is built from
            // packageWindow.Browser.
            CreateWindow(ext, url);
            apiController = new IxneviaApiContainer(packageWindow.Browser, null);
            ext.Init(packageWindow, apiController);

            packageWindow.ShowWindow();
        }

        private void CreateWindow(PackagesPageHostDummy dummyExt, string url = null)
        {
            var workingAreaRectForm = WindowsForms.Screen.PrimaryScreen.WorkingArea;

            // CenterWindow runs while packageWindow is still null, so it only computes the
            // starting rectangle and moves nothing.
            packageWindow = ODKWindowFactory.CreateWindow(dummyExt,
                new CreateWindowData
                {
                    url = url ?? "ixnevia://packages?window=true",
                    DesktopOnly = true,
                    DesktopAsNativeWindow = true,
                    isResizable = true,
                    showInTaskBar = true,
                    title = "Ixnevia Packages",
                    windowId = "Window_Extension_IxneviaPackages",
                    defaultRect = CenterWindow(),
                    minSize = new System.Windows.Size(600, 400)
                }, true);

            packageWindow.Closed += OnWindowClosed;
            packageWindow.WindowStateChanged += WindowStateChanged;
            packageWindow.MonitorPropertyChanged += MonitorPropertyChanged;
        }

        /// <summary>
        /// Sizes are converted by the DPI scale, but Left and Top are added unscaled. On a
        /// 1920x1040 area at (0,0) with scale 1.0, the size is 1440x780 and the position is
        /// (240,130).
        /// </summary>
        private Rect CenterWindow(Size? size = null)
        {
            var workingArea = WindowsForms.Screen.PrimaryScreen.WorkingArea;
            Size windowSize = size ?? new System.Windows.Size(workingArea.Width  * 0.75 / DPIHelper.DpiScale,
                     workingArea.Height * 0.75 / DPIHelper.DpiScale);

            var workingWidth  = workingArea.Width / DPIHelper.DpiScale;
            var workingHeight = workingArea.Height / DPIHelper.DpiScale;

            var windowX = ((workingWidth  -  windowSize.Width) /2) + workingArea.Left;
            var windowY = ((workingHeight - windowSize.Height) /2) + workingArea.Top;

            // Once the window exists, the same computation also resizes and moves it.
            if (packageWindow != null)
            {
                packageWindow.WindowSize = windowSize; // keep with window size
                packageWindow.WindowPosition = new Point(windowX, windowY);
            }

            return new Rect(new Point(windowX, windowY), windowSize);
        }

        private void MonitorPropertyChanged(object sender, MonitorPropertyChangedEventsArgs e)
        {
            // Minimized windows are not repositioned.
            if (packageWindow.WindowState == WindowState.Minimized)
                return;       


            // The visibility check is queued on the GUI dispatcher instead of running inside the
            // event.
            RunOnGUI.RunGUIAsyncWithError(() =>
            {
                EnsureSomePartVisible(400);
            }, System.Windows.Threading.DispatcherPriority.Normal, true);
        }

        private void WindowStateChanged(object sender, WindowStateChangedEventArgs args)
        {
            // Carries both the converted legacy states and lowercase names of the new state
            // values.
            var windowChangedEventArgs = new WindowChangedEventArgs
            {
                Name = packageWindow.WindowName,
                Id = packageWindow.WindowID,
                NewState = ExtensionWebAppUtils.ConvertToOldState(args.State),
                PreviousState = ExtensionWebAppUtils.ConvertToOldState(args.Prev),

                NewStateEx = args.State.ToString().ToLower(),
                PreviousStateEx = args.Prev.ToString().ToLower(),
                AppId = packageWindow.Extension.UID,
            };

            ExtensionWindowHost.InvokeWindowEvent(packageWindow, "onStateChanged", windowChangedEventArgs, true);
            // After minimize or maximize, the visibility check is queued the same way as for
            // monitor changes.
            if (args.State == IxneVia.Client.Core.Windows.eOWWindowState.Minimized ||
                args.State == IxneVia.Client.Core.Windows.eOWWindowState.Maximized)
                RunOnGUI.RunGUIAsyncWithError(() =>
                {
                    EnsureSomePartVisible(400);
                }, System.Windows.Threading.DispatcherPriority.Normal, true);
        }

        private void EnsureSomePartVisible(int minVisiblePixels = 400)
        {
            // Bounds come only from a WinForms Form; any other window type is left untouched.
            if (packageWindow == null || !(packageWindow is WindowsForms.Form form))
                return;

            var windowBounds = form.Bounds;

            var screens = WindowsForms.Screen.AllScreens;
            var visibleOnAnyScreen = screens.Any(screen =>
            {
                var intersection = System.Drawing.Rectangle.Intersect(windowBounds, screen.WorkingArea);
                // Both dimensions must reach the minimum on one screen. An 800x600 window at
                // x=-500 on a single 1920x1040 screen overlaps only 300 pixels wide, so it is
                // re-centred.
                return intersection.Width >= minVisiblePixels && intersection.Height >= minVisiblePixels;
            });

            if (visibleOnAnyScreen)
                return;

            // Re-centring keeps the current size instead of the 75% default.
            CenterWindow(packageWindow.WindowSize);
        }

        private void OnWindowClosed(object sender, EventArgs e)
        {
            // Clearing the field lets the next Show create a fresh window and container.
            packageWindow = null;
            apiController.Dispose();
            apiController = null;
        }
    }
}
