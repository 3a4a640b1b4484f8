/*
 * Hosts a hidden, windowless CEF browser as a WPF element that occupies a single
 * device-independent pixel, renders at one frame per second on a transparent background, and opens
 * no popups or view painter. A static probe sets the DPI scale once, and every instance uses it.
 * Callers construct a subclass, call Init to create the browser through CreateBrowser, and listen
 * to OnClose. Close only raises OnClose and does not tear the view down. Dispose clears the client
 * and drops all OnClose subscribers.
 */
using System.IO;
using System.Windows;
using Xilium.CefGlue;
using System;
using Grid = System.Windows.Controls.Grid;
using System.Windows.Controls;
using System.Drawing;
using System.Windows.Forms;
using Screen = System.Windows.Forms.Screen;
using Size = System.Windows.Size;
using Application = System.Windows.Application;

namespace Ixnevia.Cef.Browser.Views.Controls.WPF
{
    public abstract class BackgroundView : WpfBrowserView
    {
        private bool _init = false;
        public event EventHandler OnClose;

        /// <summary>
        /// Shared by all instances and set once by the static constructor. Both probe branches and
        /// the catch assign it, so ScaleFactor can safely read .Value.
        /// </summary>
        static double? kMainWindowScale;

        static void SetApplicationDpi()
        {
            var source = Application.Current.MainWindow != null ? PresentationSource.FromVisual(Application.Current.MainWindow) : null;
            // Prefers the main window's device transform, for example M11 = 1.25 at 120 DPI.
            // Without a main window or presentation source it falls back to the desktop DPI, for
            // example DpiX 144 / 96 = 1.5.
            if (source != null)
            {
                kMainWindowScale = source.CompositionTarget.TransformToDevice.M11;
            }
            else
            {
                using (var g = Graphics.FromHwnd(IntPtr.Zero))
                {
                    kMainWindowScale = g.DpiX / 96.0f;
                }
            }
        }

        static BackgroundView()
        {
            try
            {
                if (!kMainWindowScale.HasValue)
                {
                    SetApplicationDpi();
                }
            }
            catch
            {
                // Any exception while probing, such as there being no current Application, leaves
                // the scale at 1.
                kMainWindowScale = 1;
            }
        }

        protected override IWebBrowser CreatePopupWindow(string url, CefPopupFeatures popupFeatures)
        {
            return null;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            // Always reports a 1x1 size, whatever bounds are offered, so the hidden view claims
            // almost no layout space.
            return new Size(1, 1);
        }

        protected override ViewPainter CreateViewPainter()
        {
            return null;
        }

        public void Init()
        {
            if (_init)
            {
                return;
            }

            // _init is set only after CreateBrowser returns, so if CreateBrowser throws, the flag
            // stays false and Init can be called again.
            CreateBrowser();

            _init = true;
        }

        public override double ScaleFactor
        {
            get
            {
                return kMainWindowScale.Value;
            }
        }

        public override void Close()
        {
            OnClose?.Invoke(this, EventArgs.Empty);
        }

        protected override void CreateBrowser()
        {
            CefWindowInfo wi = CefWindowInfo.Create();
            // Shared textures are used when requested by this view or forced globally, but the
            // global disable setting always overrides both.
            var sharedTextureEnabled = (EnableSharedTexture || IxneVia.BL.Interfaces.CEF.CefGlobalFlags.ForceOSRAcceleration) && !CefGlobalSetting.SharedTextureDisabled;

            // Windowless rendering is configured only when there is no parent window; otherwise wi
            // keeps the values CefWindowInfo.Create gave it.
            if (ParentWindow == null)
            {
                wi.SetAsWindowless(IntPtr.Zero, false);
                wi.SharedTextureEnabled = sharedTextureEnabled;
                wi.ExternalBeginFrameEnabled = false;
            }

            // The software compositor is forced only when GPU composition is off and shared
            // textures are not in use.
            wi.ForceSoftwareCompositor = _webView.DisableGPUComposition && !sharedTextureEnabled;

            CefBrowserSettings settings = new CefBrowserSettings
            {
                WindowlessFrameRate = 1,
                BackgroundColor = new CefColor(0, 0, 0, 0)
            };

            // An existing client is kept, so a client assigned before Init is reused rather than
            // replaced.
            if (_webView.Client == null)
            {
                _webView.Client = CreateCefClient();
            }

            _webView.IsBackgroundPage = true;
            _webView.BackgroundOptimization = false;

            _webView.Init(StartUrl, wi, settings);
        }

        protected override void Dispose(bool disposing)
        {
            if (_webView != null && _webView.Client is IxneviaBasicCefClient)
            {
                (_webView.Client as IxneviaBasicCefClient).Clear(disposing);
            }

            // Clearing the event here means subscribers are no longer reachable through this view
            // after disposal.
            OnClose = null;
            base.Dispose(disposing);
        }

        public override Screen GetScreen()
        {
            return null;
        }
    }
}
