using IxneVia.Client.Core.Web;
using Xilium.CefGlue;
using Xunit;

namespace IxneVia.Tests.Core.Web
{
    [Collection("CefRuntime")]
    public class CorsPolicyTests
    {
        [Fact]
        public void ProgramOrigins_MayReachTheAllowListedHosts_AndNoOthers()
        {
            IxneviaGlobalCORSPolicy.RegisterIxneviaGlobalExternallyConnectable();

            Assert.True(CefRuntime.IsCrossOriginWhitelisted("https://www.ixnevia.com", "https", "c.amazon-adsystem.com"));
            Assert.True(CefRuntime.IsCrossOriginWhitelisted("https://content.ixnevia.com", "https", "api.ixnevia.io"));
            Assert.True(CefRuntime.IsCrossOriginWhitelisted("https://www.ixnevia.io", "http", "analyticsnew.ixnevia.com"));
            Assert.False(CefRuntime.IsCrossOriginWhitelisted("https://www.ixnevia.com", "http", "tracking.ixnevia.com"));
            Assert.False(CefRuntime.IsCrossOriginWhitelisted("https://www.ixnevia.com", "https", "evil.example.com"));
            Assert.False(CefRuntime.IsCrossOriginWhitelisted("https://www.example.com", "https", "c.amazon-adsystem.com"));
        }

        [Fact]
        public void RemoteConfiguredOrigins_AreAddedForTheProgramOrigins()
        {
            IxneviaGlobalCORSPolicy.RegisterIxneviaGlobalExternallyConnectable(new[] { "https://*.partner-cdn.net" });
            IxneviaGlobalCORSPolicy.RegisterIxneviaGlobalExternallyConnectable((string[])null);

            Assert.True(CefRuntime.IsCrossOriginWhitelisted("https://content.ixnevia.com", "https", "img.partner-cdn.net"));
            Assert.False(CefRuntime.IsCrossOriginWhitelisted("https://content.ixnevia.com", "http", "img.partner-cdn.net"));
        }
    }
}
