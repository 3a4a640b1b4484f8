using Xunit;

namespace IxneVia.Tests.Cef
{
    // A browser view remembers what is asked of it before its browser exists, then drives the browser.
    [Collection("CefRuntime")]
    public class BrowserViewTests
    {
        [Fact]
        public void BeforeCreationTheViewKeepsTheUrlAndMuteAfterwardsItDrivesTheBrowser()
        {
            var view = new TestView();
            var web = view.Web;
            web.Navigate("  ixnevia-extension://viewapp/start.html");
            Assert.Equal("ixnevia-extension://viewapp/start.html", web.StartUrl);
            Assert.Equal(web.StartUrl, view.StartUrl);
            Assert.False(web.SetMute(true));
            Assert.True(web.IsMuted);

            web = TestView.Create("ixnevia-extension://viewapp/start.html");
            string began = null;
            web.BeganNavigation += url => began = url;
            web.Navigate("ixnevia-extension://viewapp/next.html");
            Assert.Equal("ixnevia-extension://viewapp/next.html", web.Host.GetBrowser().GetMainFrame().Url);
            Assert.Equal("ixnevia-extension://viewapp/next.html", began);

            web.Zoom(1.5);
            Assert.Equal(1.5, web.Host.GetZoomLevel());
            Assert.True(web.SetMute(true));
            Assert.True(web.Host.IsAudioMuted);
        }

        [Fact]
        public void AViewStartedWithNoUrlOpensABlankPage()
        {
            var web = TestView.Create(null);
            Assert.Equal("about:blank", web.StartUrl);
            Assert.Equal("about:blank", web.Host.GetBrowser().GetMainFrame().Url);
        }
    }
}
