using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.CommonUtils;
using Newtonsoft.Json;
using Xunit;

namespace IxneVia.Tests.Core.Managers
{
    // A web store install link (-parameters "ixnevia://install/<app>?...") hands its campaign
    // fields to the app's settings and the user's e-mail hashes to the session.
    public class InstallLinkTests
    {
        [Fact]
        public void EmailHashesComeFromTheLink_AndAreNotKeptWithTheCampaignFields()
        {
            URLParams link = URLParams.GetParamsFromQueryString("utm_source=store&SHA256=AB12&md5=");

            var hashes = EmailHasher.GetHashesObject(link.HashParams);
            Assert.Equal("ab12", hashes.SHA256);
            Assert.Null(hashes.MD5);
            Assert.DoesNotContain("ab12", JsonConvert.SerializeObject(link), System.StringComparison.OrdinalIgnoreCase);

            Assert.Null(EmailHasher.GetHashesObject(URLParams.GetParamsFromQueryString("utm_source=store").HashParams));
        }
    }
}
