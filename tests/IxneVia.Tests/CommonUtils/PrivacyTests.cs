using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using IxneVia.Client.CommonUtils.IxneviaAPI.Privacy;
using IxneVia.Client.CommonUtils.Utils.Privacy;
using Xunit;

namespace IxneVia.Tests.CommonUtils
{
    public class PrivacyTests
    {
        [Fact]
        public void AnEventIsSentOnlyUnderThePrivacyChoiceItRequires()
        {
            PrivacyHelper.SetUserPrivacyMode(PrivacyMode.None);
            Assert.True(AnalyticsPrivacyHelper.AnalyticPermittedInPrivacyMode(eIxneviaAnalytics.ConnectedUser, true));
            Assert.False(AnalyticsPrivacyHelper.AnalyticPermittedInPrivacyMode(eIxneviaAnalytics.GamePlayTime, true));
            Assert.False(PrivacyHelper.ModeAllowed(PrivacyMode.Usage | PrivacyMode.Performance));

            PrivacyHelper.SetUserPrivacyMode(PrivacyMode.Usage);
            Assert.True(AnalyticsPrivacyHelper.AnalyticPermittedInPrivacyMode(eIxneviaAnalytics.GamePlayTime, true));
            Assert.False(PrivacyHelper.ModeAllowed(PrivacyMode.extension_crash, true));
        }
    }
}
