using IxneVia.Client.BL;
using IxneVia.Client.Core.Managers;
using Xunit;

namespace IxneVia.Tests.Start
{
    // J1/J2: the start hands its command line to the application center before the business layer
    // starts; the switches reach the session's flags, and a switch that takes a value takes the
    // next token, whatever it is.
    public class StartCommandLineTests
    {
        [Fact]
        public void TheStartsSwitchesReachTheSessionsFlags_AndAValueSwitchTakesTheNextToken()
        {
            try
            {
                AppCenter.ApplyCommandLine(new[] { "NO_OVERLAY", "-installapp", "-silent", "-frominstaller" });

                Assert.True(LoginSession.CommandLineArgumentOverlayDisabled);
                Assert.Equal("-silent", LoginSession.CommandLineArgumentInstallAddIn);
                Assert.False(LoginSession.CommandLineArgumentStartSilent);
                Assert.True(LoginSession.CommandLineArgumentLaunchedFromInstaller);
            }
            finally
            {
                LoginSession.CommandLineArgumentOverlayDisabled = false;
                LoginSession.CommandLineArgumentInstallAddIn = null;
                LoginSession.CommandLineArgumentStartSilent = false;
                LoginSession.CommandLineArgumentLaunchedFromInstaller = false;
            }
        }
    }
}
