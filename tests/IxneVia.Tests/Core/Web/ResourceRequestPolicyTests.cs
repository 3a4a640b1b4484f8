using IxneVia.Client.Core.Web;
using IxneVia.Tests.Cef;
using Xilium.CefGlue;
using Xunit;

namespace IxneVia.Tests.Core.Web
{
    // Request policy: a web page in the client's browser may not load files from the disk,
    // while its network resources load.
    [Collection("CefRuntime")]
    public class ResourceRequestPolicyTests
    {
        private class Requests : IxneviaResourceRequestHandler
        {
            public Requests(IxneviaCefClient client) : base(client, false, null, null) { }

            public CefReturnValue Load(CefBrowser browser, string url)
            {
                var request = CefRequest.Create();
                request.Url = url;
                request.ResourceType = CefResourceType.Image;
                return OnBeforeResourceLoad(browser, browser.GetMainFrame(), request, new CefCallback());
            }
        }

        [Fact]
        public void AWebPagesDiskFiles_AreCancelled_AndItsNetworkResourcesLoad()
        {
            var web = TestView.Create("https://www.example.com/");
            var requests = new Requests(new IxneviaCefClient(web));
            var browser = web.Host.GetBrowser();

            Assert.Equal(CefReturnValue.Cancel, requests.Load(browser, "file:///C:/Users/me/secret.png"));
            Assert.Equal(CefReturnValue.Continue, requests.Load(browser, "https://cdn.example.com/logo.png"));
        }
    }
}
