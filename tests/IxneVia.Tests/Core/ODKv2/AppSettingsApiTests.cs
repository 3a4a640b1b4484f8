using IxneVia.Client.BL;
using IxneVia.Tests.Cef;
using Xunit;

namespace IxneVia.Tests.Core.ODKv2
{
    // The internal settings API stores an app's settings and gives them back.
    public class AppSettingsApiTests
    {
        [Fact]
        public void AnAppsChannelSetThroughTheApiIsReadBack()
        {
            Assert.True(LoginSession.Instance.Initialize());
            var api = new global::ODKv2.Internal.IxneviaInternalSettingsExtensions(new TestView().WebBrowser, null, null);

            var stored = new RecordedCallback<global::ODKv2API.JSFunctionBaseResult>();
            api.set("settingsapp", new GeneralExtensionSettings { AppChannel = "beta" }, stored);
            Assert.True(stored.Result.Success);

            var read = new RecordedCallback<global::ODKv2API.Internal.GetExtensionSettingsResult>();
            api.get("settingsapp", read);
            Assert.True(read.Result.Success);
            Assert.Equal("beta", read.Result.Settings.AppChannel);
            Assert.Equal("beta", LoginSession.Instance.NewSettingManager.GetExtensionChannel("settingsapp"));
        }
    }
}
