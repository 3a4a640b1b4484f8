using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;
using Ixnevia.Cef;
using Ixnevia.Cef.Browser;
using Ixnevia.Cef.Browser.Handlers;
using Ixnevia.Cef.Browser.Views;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.Core.ODKv2;
using IxneVia.Client.Core.Web;
using IxneVia.Client.Core.Web.CEF;
using IxneVia.Tests.Cef;
using IxneVia.Tests.CommonUtils;
using Xilium.CefGlue;
using Xunit;
using SocialHttpServer = IxneVia.Tests.Social.LocalHttpServer;

namespace IxneVia.Tests.Core.Web
{
    // A page that the program's browser view (its client IxneviaCefClient, as the
    // program's browser control makes it) navigates to goes through the program's handlers: the
    // request handler may cancel it, its address reaches the app API's watch, and the load ends
    // with the status that the scheme handler or the web server answers, or in the load error. A
    // view created with an address loads it (the engine makes that load on its UI thread), and a
    // web page that redirects ends at its target's address.
    // (Mono's dispatcher lacks the Invoke that raises the view's load events, so the program's
    // load handler is watched from a subclass; for the engine UI thread's loads it is given that
    // thread's own dispatcher, since it hands calls from another thread on with a BeginInvoke
    // that Mono's dispatcher lacks too.)
    [Collection("CefRuntime")]
    public class NavigationTests
    {
        private sealed class Loads : IxneviaCefLoadHandlerBase
        {
            public readonly List<int> Ends = new List<int>();
            public readonly List<string> EndUrls = new List<string>();

            public Loads(IxneviaBasicCefClient client, Dispatcher dispatcher) : base(client, dispatcher) { }

            protected override void OnLoadEndBase(CefBrowser browser, CefFrame frame, int httpStatusCode)
            {
                Ends.Add(httpStatusCode);
                EndUrls.Add(frame.Url);
                base.OnLoadEndBase(browser, frame, httpStatusCode);
            }

            protected override void OnLoadError(CefBrowser browser, CefFrame frame, CefErrorCode errorCode, string errorText, string failedUrl)
            {
                Ends.Add((int)errorCode);
                base.OnLoadError(browser, frame, errorCode, errorText, failedUrl);
            }
        }

        private sealed class ProgramClient : IxneviaCefClient
        {
            public readonly Loads Loads;
            public ProgramClient(IWebBrowser view, Dispatcher dispatcher) : base(view) { Loads = new Loads(this, dispatcher); }
            protected override CefLoadHandler GetLoadHandler() => Loads;
        }

        private sealed class ProgramView : TestView
        {
            private readonly Dispatcher m_Dispatcher;
            public ProgramView(Dispatcher dispatcher = null) { m_Dispatcher = dispatcher; }
            protected override CefClient CreateCefClient() => new ProgramClient(WebBrowser, m_Dispatcher ?? Dispatcher.CurrentDispatcher);
        }

        private static List<int> Ends(WebBrowser web) => ((ProgramClient)web.Client).Loads.Ends;
        private static List<string> EndUrls(WebBrowser web) => ((ProgramClient)web.Client).Loads.EndUrls;

        private static Dispatcher EngineUiDispatcher()
        {
            Dispatcher ui = null;
            var got = new ManualResetEventSlim();
            CefUtils.RunTaskOnThread(CefThreadId.UI, _ => { ui = Dispatcher.CurrentDispatcher; got.Set(); });
            Assert.True(got.Wait(10000));
            return ui;
        }

        private sealed class App : Extension
        {
            public App() : base(new ExtensionData { UID = "navapp" }) { }
            public override void Close() { }
            public override bool IsRunning => true;
            internal override bool IsVisible => true;
        }

        private static void StartCef()
        {
            CefRuntime.Load();
            CefRuntime.Initialize(new CefMainArgs(new string[0]), new CefSettings(), new IxneviaBrowserApp(), IntPtr.Zero);
        }

        private static void StopCef()
        {
            CefRuntime.Shutdown();
            CefRuntime.ClearSchemeHandlerFactories();
        }

        [Fact]
        public void AnIxneviaPage_ReachesTheAppApiWatch_AndAnAppPageEndsWithItsSchemeHandlersStatus()
        {
            StartCef();
            try
            {
                var view = new ProgramView();
                var web = TestView.Create("ixnevia://extract-icon/start.exe", view);
                var api = new IxneviaApiContainer(view, null);
                api.InitODK(null, web.StartUrl, null);

                web.Navigate("ixnevia://packages?window=true");
                Assert.True(api.HasInternalApi);

                // No app of that id is installed: the app's file handler answers 404.
                Ends(web).Clear();
                web.Navigate("ixnevia-extension://no-such-app/index.html");
                Assert.Equal(new[] { 404 }, Ends(web));
                Assert.Equal("ixnevia-extension://no-such-app/index.html", web.HostCurrentUrl);
            }
            finally
            {
                StopCef();
            }
        }

        [Fact]
        public void ADiskFileInAnAppsView_IsCancelled_AndAFolderLinkFromAWebPage_IsRefused()
        {
            StartCef();
            try
            {
                var app = TestView.Create("ixnevia-extension://navapp/index.html", new ProgramView());
                app.Extension = new App();
                var web = TestView.Create("https://www.example.com/", new ProgramView());

                app.Navigate("file:///C:/Users/me/secret.html");
                web.Navigate("folder://C/Games");

                Assert.Equal(new[] { (int)CefErrorCode.Aborted }, Ends(app));
                Assert.Null(app.HostCurrentUrl);
                Assert.Equal(new[] { (int)CefErrorCode.Failed }, Ends(web));
            }
            finally
            {
                StopCef();
            }
        }

        [Fact]
        public void AWebPage_EndsWithTheStatusItsServerAnswers_OrInTheLoadErrorWhenNoneAnswers()
        {
            using (var server = new LocalHttpServer())
            {
                server.Answers["/page.html"] = Tuple.Create(200, "<html></html>");
                var web = TestView.Create(server.BaseUrl, new ProgramView());

                web.Navigate(server.BaseUrl + "page.html");
                web.Navigate(server.BaseUrl + "missing.html");
                web.Navigate("http://localhost:" + LocalHttpServer.FreePort() + "/");

                Assert.Equal(new[] { 200, 404, (int)CefErrorCode.Failed }, Ends(web));
            }
        }

        [Fact]
        public void AViewCreatedWithAnAppPageOrAWebPage_LoadsIt()
        {
            StartCef();
            try
            {
                using (var server = new SocialHttpServer(r => Tuple.Create(200, "<html></html>")))
                {
                    string app = "ixnevia-extension://no-such-app/index.html";
                    string page = server.BaseAddress + "/page.html";
                    var appView = TestView.Create(app, new ProgramView(EngineUiDispatcher()));
                    var pageView = TestView.Create(page, new ProgramView(EngineUiDispatcher()));

                    // No app of that id is installed: the app's file handler answers 404.
                    Assert.Equal(app, appView.HostCurrentUrl);
                    Assert.Equal(new[] { 404 }, Ends(appView));
                    Assert.Equal(new[] { app }, EndUrls(appView));
                    Assert.Equal(page, pageView.HostCurrentUrl);
                    Assert.Equal(new[] { 200 }, Ends(pageView));
                    Assert.Equal(new[] { page }, EndUrls(pageView));
                }
            }
            finally
            {
                StopCef();
            }
        }

        [Fact]
        public void AWebPageThatRedirects_EndsAtItsTarget()
        {
            using (var server = new SocialHttpServer(r => r.PathAndQuery == "/redir" ? Tuple.Create(302, "") : Tuple.Create(200, "<html></html>")))
            {
                server.Location = r => r.PathAndQuery == "/redir" ? server.BaseAddress + "/target" : null;

                var web = TestView.Create(server.BaseAddress + "/redir", new ProgramView(EngineUiDispatcher()));

                Assert.Equal(server.BaseAddress + "/target", web.HostCurrentUrl);
                Assert.Equal(new[] { 200 }, Ends(web));
                Assert.Equal(new[] { server.BaseAddress + "/target" }, EndUrls(web));
            }
        }
    }
}
