using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.Core.Capture;
using Xunit;

namespace IxneVia.Tests.Core.Capture
{
    /// <summary>Without the app's own choice, a capture leaves out the client's windows when the recorder's setting does.</summary>
    public class ClientWindowsCaptureTests
    {
        [Fact]
        public void TheRecorderSettingDecidesWhetherTheClientsWindowsAreLeftOut()
        {
            var video = new ODKv2API.ReplayVideoOptions();
            try
            {
                MediaManager.RecordIxneviaWindows = eRecordIxneviaWindowsOptions.NoWindows;
                Assert.True(video.IsOOPOIxneviaWindowCaptureDisabled());

                MediaManager.RecordIxneviaWindows = eRecordIxneviaWindowsOptions.AllWindows;
                Assert.False(video.IsOOPOIxneviaWindowCaptureDisabled());
            }
            finally
            {
                MediaManager.RecordIxneviaWindows = eRecordIxneviaWindowsOptions.NoWindows;
            }
        }
    }
}
