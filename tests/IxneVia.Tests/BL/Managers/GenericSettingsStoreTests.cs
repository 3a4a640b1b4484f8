using System;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Managers;
using Xunit;

namespace IxneVia.Tests.BL.Managers
{
    /// <summary>An app's install channel and the session's other generic settings share one store.</summary>
    public class GenericSettingsStoreTests
    {
        [Fact]
        public void AnAppsChannelIsStillThereAtTheNextStartAfterAnotherSettingIsWritten()
        {
            Assert.True(LoginSession.Instance.Initialize());
            string uid = "chan" + Guid.NewGuid().ToString("N");

            LoginSession.Instance.NewSettingManager.SetExtensionSettings(uid, new GeneralExtensionSettings { AppChannel = "beta" });
            Assert.True(LoginSession.Instance.SettingsManager.GenericSettings.Put("tests.later", uid));

            // The next start reads the settings database afresh.
            Assert.Equal("beta", new GenericSettingManager().GetExtensionChannel(uid));
        }
    }
}
