using IxneVia.Client.Core.Web.CEF;
using Xilium.CefGlue;
using Xunit;

namespace IxneVia.Tests.Core.Web
{
    // Pages' links of the special schemes (steam:, mailto:, ...) go to the system; file and
    // network-share addresses never do.
    [Collection("CefRuntime")]
    public class SpecialSchemeTests
    {
        private class Handler : IxneviaSpecialSchemeHandler
        {
            public bool Opens(string url, out bool handled)
            {
                var request = CefRequest.Create();
                request.Url = url;
                return Open(request, out handled, new CefCallback());
            }
        }

        [Fact]
        public void FileAndShareAddresses_AreRefused_AndTheRequestEnds()
        {
            var handler = new Handler();

            Assert.False(handler.Opens("file:///nonexistent-folder/tool.exe", out bool fileHandled));
            Assert.True(fileHandled);
            Assert.False(handler.Opens(@"\\server\share\tool.exe", out _));
            Assert.False(handler.Opens("not an address", out _));
        }
    }
}
