using System;
using System.IO;
using System.Windows.Threading;
using Ixnevia.Cef.Browser;
using Ixnevia.Cef.Browser.Handlers;
using IxneVia.Client.CommonUtils.Logging;
using Xilium.CefGlue;
using Xunit;

namespace IxneVia.Tests.Cef
{
    // An app's main page that starts loading is written to the client's log.
    [Collection("CefRuntime")]
    public class LoadStartLogTests
    {
        private class LoadProbe : IxneviaCefLoadHandlerBase
        {
            public LoadProbe(IxneviaBasicCefClient client) : base(client, Dispatcher.CurrentDispatcher) { }
            public void Start(CefBrowser browser) => OnLoadStart(browser, browser.GetMainFrame(), CefTransitionType.Link);
        }

        [Fact]
        public void AnAppPageThatStartsLoadingIsLogged()
        {
            if (!LogHelper.LoggerReady)
                LogHelper.InitLogger(Path.Combine(Path.GetTempPath(), "ixnevia-log-" + Guid.NewGuid().ToString("N")), "Client", null, true);
            const string url = "ixnevia-extension://loadlog/index.html";
            var web = TestView.Create(url);

            new LoadProbe(new IxneviaBasicCefClient(web)).Start(web.Host.GetBrowser());
            LogHelper.GetLogger("LoadStartLogTests").Flush();

            using (var reader = new StreamReader(new FileStream(LogHelper.LogFileLocation, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
                Assert.Contains("begin loading: " + url, reader.ReadToEnd());
        }
    }
}
