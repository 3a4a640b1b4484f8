using IxneVia.Client.BL;
using IxneVia.Client.Core.Managers;
using Xunit;

namespace IxneVia.Tests.Core.Managers
{
    // J2: the command line applied to the session's switches.
    public class CommandLineTests
    {
        [Fact]
        public void Switches_AreSet_AndAFlagsValueIsNotReadAsAFlag()
        {
            LoginSession.CommandLineArgumentStartSilent = false;
            LoginSession.CommandLineArgumentLaunchAppData = null;

            CommandLineParser.ApplyCommandLineArguments(new[] { "-launchapp", "-silent", "-unknown", "-FORCEOVERLAY", "Game.EXE" });

            Assert.Equal("-silent", LoginSession.CommandLineArgumentLaunchAppData.appId);
            Assert.False(LoginSession.CommandLineArgumentStartSilent);
            Assert.Equal("game.exe", LoginSession.CommandLineArgumentOverlayProcess);
        }

        [Fact]
        public void AFlagWithoutItsValue_IsIgnored()
        {
            LoginSession.CommandLineArgumentLaunchAppData = null;

            Assert.Equal(1, CommandLineParser.ApplyCommandLineArgument(new[] { "-launchapp" }, 0));
            Assert.Null(LoginSession.CommandLineArgumentLaunchAppData);
        }
    }
}
