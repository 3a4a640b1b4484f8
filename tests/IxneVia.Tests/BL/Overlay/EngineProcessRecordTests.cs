using IxneVia.Client.BL.OverlayAdapters;
using OWServerCLIWrapper;
using Xunit;

namespace IxneVia.Tests.BL.Overlay
{
    /// <summary>A process as the overlay engine reports it, turned into the client's record.</summary>
    public class EngineProcessRecordTests
    {
        [Fact]
        public void EngineProcess_KeepsItsPathAndTakesTheLowerCasedFileName()
        {
            var reported = new ProcessInfo
            {
                ProcessName = "C:/Games/Raid/Game.EXE",
                ProcessCommandLine = "\"Game.EXE\" -windowed",
                ProcessID = 4242,
                IsAdmin = true,
                ParentProcessTree = new uint[] { 1, 7 },
                WindowHandle = 99,
            };

            OWProcessInfo record = reported.ToOWProcessInfo();

            Assert.Equal("C:/Games/Raid/Game.EXE", record.Name);
            Assert.Equal("game.exe", record.FileName);
            Assert.Equal("\"Game.EXE\" -windowed", record.CommandLine);
            Assert.Equal(4242u, record.ID);
            Assert.True(record.IsAdmin);
            Assert.Equal(new uint[] { 1, 7 }, record.ParentPID);
            Assert.Equal(99, record.Window.ToInt64());
        }

        [Fact]
        public void DevicePathThatNoDriveHolds_StaysAsReported()
        {
            var reported = new ProcessInfo { ProcessName = @"\Device\HarddiskVolume77\game.exe", ProcessCommandLine = "x" };

            OWProcessInfo record = reported.ToOWProcessInfo();

            Assert.Equal(@"\Device\HarddiskVolume77\game.exe", record.Name);
        }
    }
}
