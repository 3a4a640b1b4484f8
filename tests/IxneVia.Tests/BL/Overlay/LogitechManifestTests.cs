using IxneVia.BL.Interfaces.ODKv2;
using IxneVia.Client.BL.ODKAdapters;
using Newtonsoft.Json;
using Xunit;

namespace IxneVia.Tests.BL.Overlay
{
    /// <summary>The Logitech section of an app's manifest.</summary>
    public class LogitechManifestTests
    {
        [Fact]
        public void RequiredDevicesAndLighting_AreDetailedByName()
        {
            var data = JsonConvert.DeserializeObject<LogitechData>(
                "{\"minimal_lgs_version\":\"8.96.88\",\"arx\":{\"app_folder\":\"arx\"},\"led\":{\"required_devices\":[2],\"required_lighting_types\":[2,4]}}");

            Assert.Equal(new System.Version(8, 96, 88), data.MinimalLgsVersion);
            Assert.Equal("arx", data.ArxData.AppFolder);
            var device = Assert.Single(data.LedData.RequiredDevicesDetails);
            Assert.Equal(LogitechDevice.Keyboard, device.Key);
            Assert.Equal("Keyboard", device.Value);
            Assert.Equal(new[] { "RGB", "PerkeyRGB" }, System.Array.ConvertAll(data.LedData.RequiredLightingDetails, d => d.Value));
            Assert.Equal(LogitechDeviceLightingType.PerkeyRGB, data.LedData.RequiredLightingDetails[1].Key);
        }

        [Fact]
        public void LedWithoutLists_GivesEmptyDetails_AndAManifestWithoutMinimalVersionIsRefused()
        {
            var led = new LogitechLedData();

            Assert.Empty(led.RequiredDevicesDetails);
            Assert.Empty(led.RequiredLightingDetails);
            Assert.Throws<JsonSerializationException>(() => JsonConvert.DeserializeObject<LogitechData>("{\"led\":{}}"));
        }
    }
}
