using IxneVia.Client.BL;
using Xunit;

namespace IxneVia.Tests.BL.Managers
{
    public class LoginSessionTests
    {
        [Fact]
        public void InitializeSignalsEachStageOnceAndInOrder()
        {
            Assert.True(LoginSession.Instance.Initialize());
            Assert.True(LoginSession.Instance.Initialize());

            Assert.Equal(new[] { "initialized", "extensions", "done" }, SessionStages.Raised);
            Assert.NotNull(LoginSession.Instance.ActionsManager);
            Assert.NotNull(LoginSession.Instance.SettingsManager);
            Assert.NotNull(LoginSession.Instance.BuddiesManager);
            Assert.NotNull(LoginSession.Instance.InternetConnectionManager);
            Assert.NotNull(LoginSession.Instance.GamesManager);
        }
    }
}
