using System;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework.Settings;
using Xunit;

namespace IxneVia.Tests.BL.Managers
{
    /// <summary>The apps' capture settings hear when the user moves the capture folder.</summary>
    public class CaptureFolderTests
    {
        [Fact]
        public void MovingTheVideoFolderIsToldOnce()
        {
            Assert.True(LoginSession.Instance.Initialize());
            int told = 0;
            LoginSession.Instance.SettingsManager.CaptureFolderChanged += args => told++;
            var folder = SettingsBL.StaticGeneral.Folders_VideoCapturesFolder;
            string moved = folder.Value + Guid.NewGuid().ToString("N");

            // The settings window sets it on the client's UI thread.
            LoginSession.Instance.SyncContext.Post(_ => { folder.Value = moved; folder.Value = moved; }, null);
            SessionQueues.Drain();
            Assert.Equal(1, told);
        }
    }
}
