using IxneVia.Client.BL;
using IxneVia.Client.Core.Managers;
using Xunit;

namespace IxneVia.Tests.Start
{
    // The start hands its command line to the application center before the business layer
    // starts; the switches reach the session's flags and the application center, there from now on
    // (the switch that makes the start crash once the dock is up, to test the crash handling). A
    // switch that takes a value takes the next token, whatever it is, and none when it is the last;
    // an unknown one is skipped, and the later passes match in any case.
    public class StartCommandLineTests
    {
        [Fact]
        public void TheStartsSwitchesReachTheSessionsFlagsAndTheApplicationCenter_BeforeItIsCreated()
        {
            try
            {
                AppCenter.ApplyCommandLine(new[] { "NO_OVERLAY", "-installapp", "-silent", "-unknown", "-crash-on-startup", "-FORCEOVERLAY", "Game.EXE", "-launchapp" });

                Assert.True(LoginSession.CommandLineArgumentOverlayDisabled);
                Assert.Equal("-silent", LoginSession.CommandLineArgumentInstallAddIn);
                Assert.False(LoginSession.CommandLineArgumentStartSilent);
                Assert.Equal("game.exe", LoginSession.CommandLineArgumentOverlayProcess);
                Assert.Null(LoginSession.CommandLineArgumentLaunchAppData);
                Assert.True(AppCenter.Instance.SimulateCrashOnStartup);
                Assert.Null(AppCenter.Instance.ExtensionManager);
            }
            finally
            {
                LoginSession.CommandLineArgumentOverlayDisabled = false;
                LoginSession.CommandLineArgumentInstallAddIn = null;
                LoginSession.CommandLineArgumentStartSilent = false;
                LoginSession.CommandLineArgumentOverlayProcess = null;
                AppCenter.Instance.SimulateCrashOnStartup = false;
            }
        }
    }
}
