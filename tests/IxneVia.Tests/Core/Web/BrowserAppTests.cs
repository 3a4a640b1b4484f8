using System;
using IxneVia.Client.Core.Web.CEF;
using IxneVia.Tests.Cef;
using Xilium.CefGlue;
using Xunit;

namespace IxneVia.Tests.Core.Web
{
    // J91: when CEF starts with the client's browser app (as AppCenter starts it), the program's
    // schemes get their handler factories: a program page may open folder links (a web page may
    // not: NavigationTests); a TeamSpeak server link is handled from any page.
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
    }
}
