using System;
using System.IO;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.ObjectModel;
using Newtonsoft.Json.Linq;
using Xunit;

namespace IxneVia.Tests.BL.Managers
{
    /// <summary>The gallery lists the client's screenshots: those in its folder at first use, then each the engine reports taken.</summary>
    public class ScreenshotsGalleryTests
    {
        [Fact]
        public void AScreenshotInTheFolderIsListedAtFirstUse_AndACaptureTheEngineReportsIsAdded()
        {
            Assert.True(LoginSession.Instance.Initialize());
            var setting = SettingsBL.StaticGeneral.Folders_ScreenCapturesFolder;
            string previous = setting.Value;
            string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string folder = Path.Combine(root, "Ixnevia");
            Directory.CreateDirectory(folder);
            string earlier = Path.Combine(folder, "Desktop 1.png");
            string taken = Path.Combine(folder, "Desktop 2.png");
            File.WriteAllBytes(earlier, new byte[0]);
            File.WriteAllBytes(Path.Combine(folder, "notes.txt"), new byte[0]);
            setting.Value = root;
            try
            {
                var screenshots = (BOCDictionary<string, SCapture>)LoginSession.Instance.MediaManager.Screenshots;
                Assert.Equal(new[] { earlier }, screenshots.Keys);

                File.WriteAllBytes(taken, new byte[0]);
                LoginSession.Instance.OverlayService.HandleServerEvent(new JObject
                {
                    ["class"] = "Overlay", ["event"] = "capture_ready",
                    ["arguments"] = new JObject { ["file"] = taken, ["success"] = true },
                }.ToString());
                Assert.True(screenshots.ContainsKey(taken));
                Assert.Equal(2, screenshots.Count);
            }
            finally
            {
                setting.Value = previous;
                Directory.Delete(root, true);
            }
        }
    }
}
