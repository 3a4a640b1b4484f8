using IxneVia.BL.Interfaces.ODKv2;
using Ixnevia.Cef;
using Xilium.CefGlue;
using Xunit;

namespace IxneVia.Tests.Cef
{
    // The pages an app lets call it ("externally connectable") are opened to the given origin;
    // "*." opens the domain's subdomains too.
    [Collection("CefRuntime")]
    public class CefUtilsTests
    {
        private class Connectable : IExternallyConnectable
        {
            public string[] Matches { get; set; }
        }

        [Fact]
        public void ExternallyConnectablePagesAreOpenedToTheOriginWithSubdomainsOnlyForAStar()
        {
            const string origin = "https://cors.origin.test";
            CefUtils.AddExternallyConnectables(origin, new Connectable { Matches = new[] { "https://*.partner.test", "https://exact.test" } });
            CefUtils.AddExternallyConnectables(origin, null);

            Assert.True(CefRuntime.IsCrossOriginWhitelisted(origin, "https", "partner.test"));
            Assert.True(CefRuntime.IsCrossOriginWhitelisted(origin, "https", "video.partner.test"));
            Assert.True(CefRuntime.IsCrossOriginWhitelisted(origin, "https", "exact.test"));
            Assert.False(CefRuntime.IsCrossOriginWhitelisted(origin, "https", "sub.exact.test"));
            Assert.False(CefRuntime.IsCrossOriginWhitelisted(origin, "http", "exact.test"));
        }
    }
}
