using System;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.Core.ODKv2;
using IxneVia.Client.Core.Web;
using IxneVia.Client.Core.Web.CEF;
using IxneVia.Tests.Cef;
using Xilium.CefGlue;
using Xunit;

namespace IxneVia.Tests.Core.Web
{
    // When CEF starts with the client's browser app (as AppCenter starts it), the program's
    // schemes get their handler factories: a program page may open folder links (a web page may
    // not: NavigationTests); a TeamSpeak server link is handled from any page. In an app's view, a
    // page of a site that the app's manifest lets call it ("externally connectable") reaches the
    // app's files, and a page of another site does not.
    [Collection("CefRuntime")]
    public class BrowserAppTests
    {
        private static CefRequest Request(string url)
        {
            var request = CefRequest.Create();
            request.Url = url;
            return request;
        }

        private static CefResourceHandler Open(string pageUrl, string url)
        {
            var browser = TestView.Create(pageUrl).Host.GetBrowser();
            return CefRuntime.CreateResourceHandler(browser, browser.GetMainFrame(), Request(url));
        }

        private sealed class AppView : TestView
        {
            protected override CefClient CreateCefClient() => new IxneviaCefClient(WebBrowser);
        }

        // A view of an app whose manifest lets pages of the given origins call it, showing a page.
        private static CefResourceHandler OpenFromApp(string connectable, string pageUrl, string url)
        {
            var web = TestView.Create(pageUrl, new AppView());
            var settings = Newtonsoft.Json.JsonConvert.DeserializeObject<WebAppSettings>("{\"externally_connectable\":{\"matches\":[\"" + connectable + "\"]}}");
            web.Extension = new ExtensionWebApp(null, null, new ExtensionData { UID = "partnerapp", Data = settings }, true);
            var browser = web.Host.GetBrowser();
            return CefRuntime.CreateResourceHandler(browser, browser.GetMainFrame(), Request(url));
        }

        [Fact]
        public void StartingCefWithTheBrowserApp_RegistersTheSchemes_AndOnlyProgramPagesReachThem()
        {
            CefRuntime.Load();
            CefRuntime.Initialize(new CefMainArgs(new string[0]), new CefSettings(), new IxneviaBrowserApp(), IntPtr.Zero);
            try
            {
                Assert.IsType<IxneviaFolderCefResourceHandler>(Open("ixnevia://app/index.html", "folder://C/Games"));
                Assert.IsType<IxneviaTeamSpeak3SchemeHandler>(Open("https://www.example.com/", "ts3server://voice.example.com"));
            }
            finally
            {
                CefRuntime.Shutdown();
                CefRuntime.ClearSchemeHandlerFactories();
            }
        }

        [Fact]
        public void AnAppsExternallyConnectableSite_ReachesItsFiles_AndAnotherSiteDoesNot()
        {
            CefRuntime.Load();
            CefRuntime.Initialize(new CefMainArgs(new string[0]), new CefSettings(), new IxneviaBrowserApp(), IntPtr.Zero);
            try
            {
                Assert.NotNull(OpenFromApp("https://*.partner.co", "https://www.partner.co/index.html", "ixnevia-fs://C/Games/a.png"));
                Assert.Null(OpenFromApp("https://*.partner.co", "https://www.partner.com/index.html", "ixnevia-fs://C/Games/a.png"));
            }
            finally
            {
                CefRuntime.Shutdown();
                CefRuntime.ClearSchemeHandlerFactories();
            }
        }
    }
}
