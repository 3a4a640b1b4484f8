using IxneVia.Client.Core.Web.CEF;
using Xilium.CefGlue;
using Xunit;

namespace IxneVia.Tests.Core.Web
{
    // ixnevia:// responses: the URL's host picks the program's handler; an icon that cannot
    // be read is answered with the default game icon, and a host no handler serves is aborted.
    [Collection("CefRuntime")]
    public class IxneviaSchemeResourceTests
    {
        private class Resources : IxneviaCefResourceHandler
        {
            public Resources() : base(0) { }

            public CefResponse Answer(string url)
            {
                var request = CefRequest.Create();
                request.Url = url;
                Open(request, out _, new CefCallback());
                var response = CefResponse.Create();
                GetResponseHeaders(response, out _, out _);
                return response;
            }
        }

        [Fact]
        public void AnUnreadableIcon_GetsTheDefaultIcon_AndAnUnknownHostIsAborted()
        {
            var icon = new Resources().Answer("ixnevia://extract-icon/no-such-program.exe");
            Assert.Equal(CefErrorCode.None, icon.Error);
            Assert.Equal("image/png", icon.MimeType);

            Assert.Equal(CefErrorCode.Aborted, new Resources().Answer("ixnevia://no-such-host/page.html").Error);
        }

        [Fact]
        public void TheStoreIconOfAnAppNotListed_IsTheDefaultIcon()
        {
            Assert.Equal(200, new Resources().Answer("ixnevia://store-resources/app/no-such-app/icon.png").Status);
        }
    }
}
