using Ixnevia.Cef.Browser;
using Ixnevia.Cef.Browser.Views;
using Xilium.CefGlue;
using Xunit;

namespace IxneVia.Tests.Cef
{
    // A client cleared with its view gives the engine its no-focus handler, so the dead
    // client cannot take focus from another client's browser.
    [Collection("CefRuntime")]
    public class FocusHandlerTests
    {
        private class ClientProbe : IxneviaBasicCefClient
        {
            public ClientProbe(IWebBrowser view) : base(view) { }
            public CefFocusHandler Focus => GetFocusHandler();
        }

        [Fact]
        public void AClientClearedWithItsViewHandsTheEngineTheNoFocusHandler()
        {
            var client = new ClientProbe(TestView.Create("ixnevia-extension://focus/index.html"));
            Assert.Null(client.Focus);

            client.Clear(true);

            Assert.IsType<NoFocusHandler>(client.Focus);
        }
    }
}
