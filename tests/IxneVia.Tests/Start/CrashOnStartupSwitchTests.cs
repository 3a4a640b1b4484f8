using IxneVia.Client.Core.Managers;
using Xunit;

namespace IxneVia.Tests.Start
{
    // J1/J2: the start applies its command line before the application center's managers exist;
    // the switch that makes the start crash once the dock is up (to test the crash handling)
    // still reaches the application center.
    public class CrashOnStartupSwitchTests
    {
        [Fact]
        public void CrashOnStartup_ReachesTheApplicationCenter_BeforeItIsCreated()
        {
            try
            {
                AppCenter.ApplyCommandLine(new[] { "-crash-on-startup" });

                Assert.True(AppCenter.Instance.SimulateCrashOnStartup);
                Assert.Null(AppCenter.Instance.ExtensionManager);
            }
            finally
            {
                if (AppCenter.Instance != null)
                {
                    AppCenter.Instance.SimulateCrashOnStartup = false;
                }
            }
        }
    }
}
