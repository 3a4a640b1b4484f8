using Ixnevia.Cef.Browser;
using Ixnevia.Cef.Browser.Handlers;
using Ixnevia.Cef.Browser.Views;
using Xilium.CefGlue;
using Xunit;

namespace IxneVia.Tests.Cef
{
    // A popup that a page opens as a tab or url goes into an app view when the
    // client makes one, and is rendered in software at 60 frames per second either way.
    [Collection("CefRuntime")]
    public class PopupTests
    {
        private class LifeSpanProbe : IxneviaBasicCefLifeSpanHandler
        {
            public IWebBrowser AppView;

            public LifeSpanProbe(IBrowserViewProvider client) : base(client) { }

            protected override IWebBrowser OpenURL(string url, bool isBeckgournd, bool createdByCef = true)
                => url.Contains("app") ? AppView : null;

            public CefClient Popup(CefBrowser opener, string url, CefWindowInfo windowInfo, CefBrowserSettings settings, CefClient client)
            {
                CefDictionaryValue extraInfo = null;
                bool noJavascriptAccess = false;
                Assert.False(OnBeforePopup(opener, opener.GetMainFrame(), 1, url, "", CefWindowOpenDisposition.NewForegroundTab, true,
                    new CefPopupFeatures(), windowInfo, ref client, settings, ref extraInfo, ref noJavascriptAccess));
                return client;
            }
        }

        [Fact]
        public void ATabPopupGoesIntoTheAppViewTheClientMakesElseKeepsTheEnginesClient()
        {
            var opener = TestView.Create("ixnevia-extension://opener/index.html");
            var appView = TestView.Create("ixnevia-extension://app/index.html");
            var handler = new LifeSpanProbe(new IxneviaBasicCefClient(opener)) { AppView = appView };
            var engineClient = new IxneviaBasicCefClient(opener);

            var windowInfo = CefWindowInfo.Create();
            var settings = new CefBrowserSettings();
            Assert.Same(appView.Client, handler.Popup(opener.Host.GetBrowser(), "https://app.example.test/", windowInfo, settings, engineClient));
            Assert.True(windowInfo.WindowlessRenderingEnabled);
            Assert.True(windowInfo.ForceSoftwareCompositor);
            Assert.Equal(60, settings.WindowlessFrameRate);

            windowInfo = CefWindowInfo.Create();
            Assert.Same(engineClient, handler.Popup(opener.Host.GetBrowser(), "https://elsewhere.example.test/", windowInfo, new CefBrowserSettings(), engineClient));
            Assert.False(windowInfo.WindowlessRenderingEnabled);
            Assert.True(windowInfo.ForceSoftwareCompositor);
        }
    }
}
