using IxneVia.BL.Interfaces.ODKv2;
using IxneVia.BL.Interfaces.Service;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.CommonUtils.IxneviaAPI.DTOs.Marketplace;
using IxneVia.Client.Core.ODKv2;
using Ixnevia.Extensions;
using Newtonsoft.Json;
using Xunit;

namespace IxneVia.Tests.Interfaces
{
    /// <summary>
    /// Enums that alias a value under a second name: what the store and the apps are handed
    /// carries the value's first name, whichever name the code set it by.
    /// </summary>
    public class EnumNamesTests
    {
        [Fact]
        public void TheStoreAndAppsGetTheFirstNameOfAnAliasedValue()
        {
            var redeemed = new RedeemAppResult { Status = eRedeemResultStatus.EverythingIsOK };
            Assert.Contains("\"Status\":\"RedeemedSuccefully\"", JsonConvert.SerializeObject(redeemed));

            var targeting = new GameTargetingData { Type = GameTargetingData.eGameTargetingType.DedicatedApp };
            Assert.Contains("\"type\":\"dedicated\"", JsonConvert.SerializeObject(targeting));

            var version = new System.Version(1, 0);
            var meta = new ExtensionMetadata { Name = "n", Author = "a", Description = "d", Version = version, MinimumIxneviaVersion = version };
            var app = new ExtensionData { UID = "names", Type = ExtensionType.App, Metadata = meta };
            Assert.Contains("\"type\":\"WebApp\"", JsonConvert.SerializeObject(IxneviaExtensions.convertExtension(app, null)));
        }
    }
}
