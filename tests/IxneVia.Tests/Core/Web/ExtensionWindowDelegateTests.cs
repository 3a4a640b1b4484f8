using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.Core.ODKv2;
using IxneVia.Client.Core.Web;
using IxneVia.Tests.Cef;
using Xunit;

namespace IxneVia.Tests.Core.Web
{
    // An app window's request policy for an unpacked app under development: its start page
    // loads from the developer's own machine, only that page and only from a local address, and
    // only navigations to that address pass the top-window block.
    [Collection("CefRuntime")]
    public class ExtensionWindowDelegateTests
    {
        private const string kStartUrl = "ixnevia-extension://devapp/index.html";

        private sealed class App : Extension
        {
            public App(ExtensionData data) : base(data) { }
            public override void Close() { }
            public override bool IsRunning => true;
            internal override bool IsVisible => true;
        }

        private static CefExtensionWindowDelegate Window(bool unpacked, string debugUrl)
        {
            var view = new TestView();
            view.Web.StartUrl = kStartUrl;
            return new CefExtensionWindowDelegate(view, new App(new ExtensionData { UID = "devapp", IsUnpacked = unpacked }), debugUrl);
        }

        [Fact]
        public void AnUnpackedAppsStartPage_GoesToItsLocalDebugAddress_AndOnlyThatPage()
        {
            var window = Window(true, "localhost:8080/index.html");

            Assert.True(window.HandleResponse(kStartUrl, out var redirect));
            Assert.Equal("http://localhost:8080/index.html", redirect);
            Assert.False(window.HandleResponse("ixnevia-extension://devapp/other.html", out redirect));
            Assert.Null(redirect);
            Assert.True(window.UnBlockRequest("http://localhost:8080/index.html?reload=1"));
            Assert.False(window.UnBlockRequest("https://www.example.com/"));
        }

        [Fact]
        public void APackedApp_OrADebugAddressOnAnotherMachine_IsNotRedirected()
        {
            Assert.False(Window(false, "localhost:8080").HandleResponse(kStartUrl, out _));
            Assert.False(Window(false, "localhost:8080").UnBlockRequest("http://localhost:8080/"));
            Assert.False(Window(true, "https://debug.example.com/").HandleResponse(kStartUrl, out var redirect));
            Assert.Null(redirect);
        }
    }
}
