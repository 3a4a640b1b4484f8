using IxneVia.BL.Interfaces.OWCommandLine;
using Xunit;

namespace IxneVia.Tests.Start
{
    // The start's and a second instance's command line as the model reads it: the old
    // single-dash switches (a restart's -wait_for_exit) count as the new ones, an unknown switch is
    // skipped, and a value switch takes the next token.
    public class CommandLineModelTests
    {
        [Fact]
        public void OldSingleDashSwitchesAreRead_AndUnknownOnesSkipped()
        {
            CommandLineModel model = CommandLineModel.Parse(new[] { "-wait_for_exit", "-no-such-switch", "-LaunchApp", "abc", "--silent" });

            Assert.True(model.IsWaitingExit);
            Assert.Equal("abc", model.Launchapp);
            Assert.True(model.IsSlient);
            Assert.False(model.UninstallAllAppsWithWindow);
        }

        [Fact]
        public void TwoSwitchesGivenTheSameValueBothGetIt()
        {
            CommandLineModel model = CommandLineModel.Parse(new[] { "-heartbeat-timer", "30", "-cs-sync-internal", "30", "-launchapp", "abc" });

            Assert.Equal(30, model.HeartBeatTimerOveride);
            Assert.Equal(30, model.CSSyncInternalOverride);
            Assert.Equal("abc", model.Launchapp);
        }
    }
}
