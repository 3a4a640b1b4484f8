/*
 * Checks whether GPU-accelerated off-screen rendering of the embedded Chromium browser works, and
 * disables shared textures through CefGlobalSetting when it does not. RunTest is gated by a global
 * flag and schedules RunTestUI on the GUI thread. RunTestUI builds a tiny hidden window that loads
 * a test page, then races its first render event against a timer. That render event either fails
 * the test at once or cuts the timer to two seconds. The timer tick then checks the view's
 * accelerated flag and samples the rendered pixels.
 */
using IxneVia.BL.Interfaces.CEF;
using Ixnevia.Cef.Browser.Views;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.BL.OverlayAdapters;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.ODKv2;
using IxneVia.Client.Core.UserControls;
using IxneVia.Client.Core.ViewModels;
using IxneVia.Client.Core.Windows;
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace IxneVia.Client.Core.CEF
{
    class CefOSRAceelrateTester
    {
        /// <summary>
        /// Custom-scheme address of the page loaded for the test.
        /// </summary>
        private const string kTestPageURL = "ixnevia://accelerate-test";

        private static readonly ILogger _logger = LogHelper.GetLogger(false);

        public static void RunTest()
        {
            if (!CefGlobalFlags.RunGPUOSRRenderTest)
            {
                _logger.LogInfo("Skip GPU OSR render test");
                return;
            }

            // An exception while building or showing the test window counts as a failure and
            // disables shared textures.
            RunOnGUI.RunGUIAsync(() =>
                {
                    try
                    {
                        RunTestUI();
                    }
                    catch (Exception ex)
                    {
                        _logger.LogErrorEx("OSR Accelerate test error", ex);
                        Ixnevia.Cef.CefGlobalSetting.DisableSharedTexture("OSR Accelerate test error");
                    }
                }, DispatcherPriority.Normal, false);
        }

        /// <summary>
        /// Shared by the timer tick and the render handler so they cannot interleave while
        /// stopping, restarting or disposing the timer.
        /// </summary>
        static object _sync = new object();

        private static void RunTestUI()
        {
            WindowODKGeneric owWindow = CreateOSRWindow();
            var browserControl = owWindow.Browser;

            owWindow.Browser.WebBrowser.FailedLoading += (s, e) =>
            {
                _logger.LogError("Fail to OST TEST Page");
            };

            // A Windows Forms timer raises Tick through the message loop of the thread that
            // started it, here the GUI thread, so the handler can touch the window directly.
            System.Windows.Forms.Timer testUITimer = new System.Windows.Forms.Timer()
            {
                Interval = 10000 // should render within 10 seconds
            };

            // Runs either 10 seconds after start with no render event, or 2 seconds after an
            // accelerated one. Both the view's accelerated flag and the pixel sample must pass;
            // otherwise shared textures are disabled with a reason naming the failed check.
            testUITimer.Tick += (s, e) =>
            {
                lock (_sync)
                {
                    testUITimer.Stop();

                    try
                    {
                        if (!browserControl.WebBrowser.IsAccelerateOSRView)
                        {
                            Ixnevia.Cef.CefGlobalSetting.DisableSharedTexture("OSR TEST FAILUER (NO PAINT)");
                            return;
                        }

                        if (!TestViewRenderPixel(owWindow.Browser as UIElement))
                        {
                            Ixnevia.Cef.CefGlobalSetting.DisableSharedTexture("OSR TEST FAILUER (PIXEL)");
                            return;
                        }

                        _logger.LogInfo("=== OSR GPU ACCELERATION IS SUPPORTED ===");
                    }
                    catch
                    {

                    }
                    finally
                    {
                        // The timer is disposed and the window closed whatever the outcome, so the
                        // tick acts only once.
                        testUITimer.Dispose();

                        try
                        {
                            owWindow.Close();
                        }
                        catch
                        {
                        }
                    }
                }
            };

            // Declared before it is assigned so the lambda can unsubscribe itself, making the
            // handler run for the first render event only.
            EventHandler<OSRRenderEventArgs> onRender = null;
            onRender = (s, e) =>
            {
                lock (_sync)
                {
                    try
                    {
                        ((IOSRBrowserControl)browserControl).OSRRender -= onRender;

                        // A non-accelerated first frame fails the test immediately. The window
                        // close is posted to the GUI thread, and the timer keeps running until its
                        // tick disposes it.
                        if (!e.Accelerated)
                        {
                            Ixnevia.Cef.CefGlobalSetting.DisableSharedTexture("OSR TEST FAILUER (NO PAINT)");
                            RunOnGUI.RunGUIAsync(() =>
                            {
                                try
                                {
                                    owWindow.Close();
                                }
                                catch
                                {

                                }
                            }, DispatcherPriority.Normal, false);
                            return;
                        }

                        // Stops the 10-second wait right away; the restart with the shorter
                        // interval is posted because the timer belongs to the GUI thread.
                        testUITimer.Stop();

                        RunOnGUI.RunGUIAsync(() =>
                        {
                            testUITimer.Interval = 2000; // give it two seconds to actually paint
                            testUITimer.Start();

                        }, DispatcherPriority.Normal, false);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogErrorEx("OnRender test error", ex);
                    }
                }
            };
            ((IOSRBrowserControl)browserControl).OSRRender += onRender;

            // After Show the window is moved to -10000, -10000, matching the default rect from
            // CreateOSRWindow, so the 50 by 50 window renders far outside the usual desktop area.
            owWindow.Show();

            owWindow.Left = -10000;
            owWindow.Top = -10000;

            testUITimer.Start();
        }

        /// <summary>
        /// Builds a borderless, non-activating window with no taskbar entry, holding a transparent
        /// browser with shared textures enabled so the test runs on the accelerated path. The size
        /// is pinned at 50 by 50: the widget min and max sizes, the size constraints and the
        /// default rect all agree.
        /// </summary>
        private static WindowODKGeneric CreateOSRWindow()
        {
            const string modelId = "dummy_for_test";
            WindowODKGeneric window = new WindowODKGeneric(modelId)
            {
                WindowStyle = WindowStyle.None,
                ShowActivated = false,
                ShowInTaskbar = false,
            };

            UserControlBrowserWithPreloader content = new UserControlBrowserWithPreloader()
            {
                IsTransparent = true
            };

            content.Browser.StartUrl = kTestPageURL;

            ((WindowODKGenericViewModel)window.BaseWindowVM).WindowStyle = "StyleWindowTransparent";
            content.Browser.UseTransparency = true;
            content.Browser.EnableSharedTexture = true;

            window.RootContent = content;

            var widgetPropirties = new WidgetProperties()
            {
                sizeMax = new oSize() { Width = 50, Height = 50 },
                sizeMin = new oSize() { Width = 50, Height = 50 },
                style = eWidgetStyle.Windowed
            };

            window.ViewModel.OdkWindowProperties.SetDefaultWindowRect(new Rect(-10000, -10000, 50, 50));
            window.ViewModel.OdkWindowProperties.SetSizeConstraintsProperties(50, 50, 50, 50, false, false);
            window.ViewModel.OdkWindowProperties.WidgetProperties = widgetPropirties;

            return window;
        }

        /// <summary>
        /// Paints the element through a VisualBrush into a 96 dpi RenderTargetBitmap and
        /// BMP-encodes it in memory. It passes once more than 100 bytes of the whole encoded file
        /// are non-zero. Any exception is logged and yields false.
        /// </summary>
        private static bool TestViewRenderPixel(UIElement element)
        {
            try
            {
                Size size = element.RenderSize;
                var rect = new Rect(size);

                var dv = new DrawingVisual();
                using (DrawingContext ctx = dv.RenderOpen())
                {
                    ctx.DrawRectangle(new VisualBrush(element), null, rect);
                }

                // The cast truncates fractional sizes, so a width of 50.6 becomes 50.
                var rtb = new RenderTargetBitmap((int)size.Width, (int)size.Height,
                    96, // WPFs standard dpi
                    96,
                    PixelFormats.Default);

                rtb.Render(dv);

                // Writes an optional copy named osr_pixel_test.bmp into the app data Log folder. A
                // write failure is only logged and does not change the result.
                if (CefGlobalFlags.WriteOSRPixelTestToFile)
                {
                    try
                    {
                        BmpBitmapEncoder bmpTestEncoder = new BmpBitmapEncoder();
                        bmpTestEncoder.Frames.Add(BitmapFrame.Create(rtb));
                        using (Stream stm = File.OpenWrite(Path.Combine(HelperCommonConfiguration.IxneviaAppDataFolder, "Log", "osr_pixel_test.bmp")))
                        {
                            bmpTestEncoder.Save(stm);
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogErrorEx("error write osr pixel test to file",ex);
                    }
                }


                var bmp = new BmpBitmapEncoder();
                bmp.Frames.Add(BitmapFrame.Create(rtb));

                using (var ms = new MemoryStream())
                {
                    bmp.Save(ms);
                    var buffer = ms.ToArray();

                    int cnt = 0;
                    foreach (var b in buffer)
                    {
                        if (b != 0)
                        {
                            if (++cnt > 100)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("OSR accelerated pixel test error", ex);
            }

            return false;
        }
    }
}
