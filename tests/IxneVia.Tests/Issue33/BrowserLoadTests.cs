using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;
using Ixnevia.Cef;
using Ixnevia.Cef.Browser;
using Ixnevia.Cef.Browser.Handlers;
using Ixnevia.Cef.Browser.Views;
using IxneVia.Client.Core.Web;
using IxneVia.Client.Core.Web.CEF;
using IxneVia.Tests.Cef;
using Xilium.CefGlue;
using Xunit;
using LocalHttpServer = IxneVia.Tests.Social.LocalHttpServer;

namespace IxneVia.Tests.Issue33
{
    /// <summary>
    /// J31/J33: the program's browser view (with its client IxneviaCefClient) loads the address it is
    /// created with, an app page and a web page alike: the address reaches the view and the load ends
    /// with the page's status; a web page that redirects ends at its target's address. The engine
    /// makes that load on its UI thread. (The program's load handler hands its calls to the view's
    /// dispatcher with a BeginInvoke that Mono's dispatcher lacks, so here the handler is given the
    /// engine UI thread's own dispatcher, and its load ends are watched from a subclass.)
    /// </summary>
    [Collection("CefRuntime")]
    public class BrowserLoadTests
    {
        private sealed class Loads : IxneviaCefLoadHandlerBase
        {
            public readonly List<string> Ends = new List<string>();

            public Loads(IxneviaBasicCefClient client) : base(client, EngineUiDispatcher()) { }

            protected override void OnLoadEnd(CefBrowser browser, CefFrame frame, int httpStatusCode)
            {
                Ends.Add(frame.Url + " " + httpStatusCode);
                base.OnLoadEnd(browser, frame, httpStatusCode);
            }
        }

        private sealed class ProgramClient : IxneviaCefClient
        {
            public readonly Loads Loads;
            public ProgramClient(IWebBrowser view) : base(view) { Loads = new Loads(this); }
            protected override CefLoadHandler GetLoadHandler() => Loads;
        }

        private sealed class ProgramView : TestView
        {
            protected override CefClient CreateCefClient() => new ProgramClient(WebBrowser);
        }

        private static Dispatcher EngineUiDispatcher()
        {
            Dispatcher ui = null;
            var got = new ManualResetEventSlim();
            CefUtils.RunTaskOnThread(CefThreadId.UI, _ => { ui = Dispatcher.CurrentDispatcher; got.Set(); });
            Assert.True(got.Wait(10000));
            return ui;
        }

        private static List<string> Ends(WebBrowser web) => ((ProgramClient)web.Client).Loads.Ends;

        [Fact]
        public void AViewCreatedWithAnAppPageOrAWebPage_LoadsIt()
        {
            CefRuntime.Load();
            CefRuntime.Initialize(new CefMainArgs(new string[0]), new CefSettings(), new IxneviaBrowserApp(), IntPtr.Zero);
            try
            {
                using (var server = new LocalHttpServer(r => Tuple.Create(200, "<html></html>")))
                {
                    string app = "ixnevia-extension://no-such-app/index.html";
                    string page = server.BaseAddress + "/page.html";
                    var appView = TestView.Create(app, new ProgramView());
                    var pageView = TestView.Create(page, new ProgramView());

                    // No app of that id is installed: the app's file handler answers 404.
                    Assert.Equal(app, appView.HostCurrentUrl);
                    Assert.Equal(new[] { app + " 404" }, Ends(appView));
                    Assert.Equal(page, pageView.HostCurrentUrl);
                    Assert.Equal(new[] { page + " 200" }, Ends(pageView));
                }
            }
            finally
            {
                CefRuntime.Shutdown();
                CefRuntime.ClearSchemeHandlerFactories();
            }
        }

        [Fact]
        public void AWebPageThatRedirects_EndsAtItsTarget()
        {
            using (var server = new LocalHttpServer(r => r.PathAndQuery == "/redir" ? Tuple.Create(302, "") : Tuple.Create(200, "<html></html>")))
            {
                server.Location = r => r.PathAndQuery == "/redir" ? server.BaseAddress + "/target" : null;

                var web = TestView.Create(server.BaseAddress + "/redir", new ProgramView());

                Assert.Equal(server.BaseAddress + "/target", web.HostCurrentUrl);
                Assert.Equal(new[] { server.BaseAddress + "/target 200" }, Ends(web));
            }
        }
    }
}
