using System;
using TelviZa;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework.Settings;
using Xunit;

namespace IxneVia.Tests.BL.Managers
{
    /// <summary>The user's activity state, moved on by the session's user-activity manager as the user uses the client.</summary>
    public class UserActivityTests
    {
        [Fact]
        public void ActivityMakesTheUserInterested_ThenWeeklyAfterAWeek_AndTwoQuietMonthsMakeAPastUser()
        {
            Assert.True(LoginSession.Instance.Initialize());
            var general = SettingsBL.StaticGeneral;
            var users = LoginSession.Instance.ActiveUserManager;
            general.UserActivityState.Value = eUserActivityState.None;

            users.UserWasActive();
            Assert.Equal(eUserActivityState.Interested, general.UserActivityState.Value);

            users.UserWasActive();
            Assert.Equal(eUserActivityState.Interested, general.UserActivityState.Value);
            general.UserActivityState_FirstTimeUsedAWidget.Value = DateTime.Now.AddDays(-8);
            users.UserWasActive();
            Assert.Equal(eUserActivityState.WeeklyActive, general.UserActivityState.Value);

            general.MonthlyActiveUser_LastTimePublished.Value = DateTime.Now.AddDays(-60);
            users.DowngradeUserActivityStatusIfNeeded();
            Assert.Equal(eUserActivityState.ZombiePastActive, general.UserActivityState.Value);
        }
    }
}
