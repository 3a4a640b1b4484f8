using System;
using System.IO;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.Core.ODKv2.Utils;
using Xunit;

namespace IxneVia.Tests.Core.ODKv2
{
    // An app names a capture by its media address; it is read from the captures folder only.
    public class MediaFileParamTests
    {
        [Fact]
        public void MediaAddress_IsTheCaptureFile_AndCannotLeaveTheFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "videos-" + Guid.NewGuid().ToString("N"));
            string previous = SettingsBL.StaticGeneral.Folders_VideoCapturesFolder.Value;
            SettingsBL.StaticGeneral.Folders_VideoCapturesFolder.Value = folder;
            try
            {
                FileInfo file = FileParamUtils.ExtractFileInfo("ixnevia://media/videos/My Game/clip 1.mp4");

                Assert.Equal(Path.Combine(folder, "My Game", "clip 1.mp4"), file.FullName);
                Assert.Null(FileParamUtils.ExtractFileInfo("ixnevia://media/videos/../../secret.txt"));
                Assert.Null(FileParamUtils.ExtractFileInfo("ixnevia://media/unknown/clip.mp4"));
            }
            finally
            {
                SettingsBL.StaticGeneral.Folders_VideoCapturesFolder.Value = previous;
            }
        }
    }
}
