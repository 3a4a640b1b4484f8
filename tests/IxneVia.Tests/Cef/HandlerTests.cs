using System.Collections.Generic;
using Ixnevia.Cef.Browser;
using Ixnevia.Cef.Browser.Handlers;
using Ixnevia.Cef.Browser.Views;
using IxneVia.Client.CommonUtils.Logging;
using Xilium.CefGlue;
using Xunit;

namespace IxneVia.Tests.Cef
{
    // The browser's handler calls reach the view that owns the browser, and only that view.
    [Collection("CefRuntime")]
    public class HandlerTests
    {
        private class DisplayProbe : IxneviaBasicCefDisplayHandler
        {
            public DisplayProbe(IBrowserViewProvider client) : base(client) { }
            public bool Console(CefBrowser browser, CefLogSeverity level, string text) => OnConsoleMessage(browser, level, text, "app.js", 12);
        }

        [Fact]
        public void ConsoleMessagesReachTheOwningView()
        {
            var web = TestView.Create("ixnevia-extension://handlers/index.html");
            var other = TestView.Create("ixnevia-extension://other/index.html");
            var display = new DisplayProbe(new IxneviaBasicCefClient(web));
            var messages = new List<ConsolMessageEventArgs>();
            web.ConsoleMessage += (s, e) => messages.Add(e);
            other.ConsoleMessage += (s, e) => messages.Add(e);
            var browser = web.Host.GetBrowser();

            Assert.True(display.Console(browser, CefLogSeverity.Warning, "careful"));
            Assert.True(display.Console(browser, CefLogSeverity.Fatal, "fatal"));
            Assert.True(display.Console(other.Host.GetBrowser(), CefLogSeverity.Error, "not mine"));

            Assert.Equal(2, messages.Count);
            Assert.Equal(LoggerSeverity.Warning, messages[0].Severity);
            Assert.Equal("careful", messages[0].Message);
            Assert.Equal(12, messages[0].Line);
            Assert.Equal(LoggerSeverity.None, messages[1].Severity);
        }

        private class RequestProbe : IxneviaBasicCefRequestHandler
        {
            public RequestProbe(IxneviaBasicCefClient client) : base(client) { }
            public void Terminated(CefBrowser browser, CefTerminationStatus status) => OnRenderProcessTerminated(browser, status, 1, "crash");
        }

        [Fact]
        public void AfterItsRendererDiesAViewNoLongerNavigates()
        {
            const string url = "ixnevia-extension://crash/index.html";
            var web = TestView.Create(url);
            var browser = web.Host.GetBrowser();
            var handler = new RequestProbe(new IxneviaBasicCefClient(web));

            handler.Terminated(browser, CefTerminationStatus.ProcessCrashed);
            web.Navigate("ixnevia-extension://crash/other.html");

            Assert.True(web.IsTerminated);
            Assert.Equal(url, browser.GetMainFrame().Url);
        }
    }
}
