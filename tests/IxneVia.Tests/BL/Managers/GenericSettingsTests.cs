using System.Collections.Generic;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Managers.Login;
using IxneVia.Client.BL.Managers.Settings.Experiments;
using Xunit;

namespace IxneVia.Tests.BL.Managers
{
    /// <summary>The session's generic settings store (a local database) and the stores built on it.</summary>
    public class GenericSettingsTests
    {
        public GenericSettingsTests()
        {
            Assert.True(LoginSession.Instance.Initialize());
        }

        [Fact]
        public void LoginTokenAndExperimentsRoundTripThroughTheSessionStore()
        {
            Assert.True(LoginSettings.SetToken("token-61"));
            Assert.True(LoginSettings.GetToken(out string token));
            Assert.Equal("token-61", token);

            Assert.True(ExperimentsSetting.SetABTestingParamters(new Dictionary<string, string> { { "dock", "b" } }));
            Assert.Equal("b", ExperimentsSetting.GetExperimentValue("dock"));
            Assert.False(ExperimentsSetting.HasExperimentKey("store"));
        }

        [Fact]
        public void AValueThatIsNoJsonReadsAsMissing()
        {
            var settings = LoginSession.Instance.SettingsManager.GenericSettings;
            Assert.True(settings.Put("tests.broken", "{not json"));

            Assert.Null(settings.Get<Dictionary<string, string>>("tests.broken"));
            Assert.Equal("{not json", settings.Get<string>("tests.broken"));

            Assert.True(settings.Delete("tests.broken"));
            Assert.Null(settings.Get("tests.broken"));
        }
    }
}
