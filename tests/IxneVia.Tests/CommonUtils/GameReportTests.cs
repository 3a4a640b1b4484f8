using System;
using System.Collections.Generic;
using System.Linq;
using IxneVia.Client.CommonUtils.Utils;
using Xunit;

namespace IxneVia.Tests.CommonUtils
{
    public class GameReportTests
    {
        [Fact]
        public void MinecraftSourcesFollowTheGameDirOfTheCommandLine()
        {
            var context = new GameReportContext(MinecraftReportSources.kClassId, @"C:\mc\javaw.exe",
                "javaw.exe --gameDir \"D:\\inst\\\" -cp x", 42, expand: p => p.Replace("%APPDATA%", @"C:\A"));

            List<GameLogSource> sources = GameReportSources.Resolve(context);

            Assert.Equal(@"C:\A\.minecraft\crash-reports", sources[0].Folder);
            Assert.Contains(sources, s => s.Folder == @"D:\inst\crash-reports" && s.Pattern == "*.txt");
            Assert.Contains(sources, s => s.Folder == @"D:\inst" && s.Pattern == "hs_err_pid42.log");
            Assert.DoesNotContain(sources, s => s.Folder == @"C:\A\.minecraft" && s.Pattern == "hs_err_pid42.log");
            Assert.Empty(GameReportSources.Resolve(null));
        }

        [Fact]
        public void ReportFilesAreTakenByPriorityThenNewestWithinTheBudget()
        {
            DateTime now = DateTime.UtcNow;
            var dump = new GameReportFile("d", @"Game\Dumps\a.dmp", 50, now, GameReportFiles.Priority.Dump);
            var oldLog = new GameReportFile("o", @"Game\x\old.log", 40, now.AddHours(-1), GameReportFiles.Priority.GameLog);
            var newLog = new GameReportFile("n", @"Game\x\new.log", 40, now, GameReportFiles.Priority.GameLog);
            var client = new GameReportFile("c", "client.log", 10, now.AddDays(-1), GameReportFiles.Priority.ClientLog);
            var sameName = new GameReportFile("c2", "CLIENT.log", 1, now, GameReportFiles.Priority.Dump);

            List<GameReportFile> taken = GameReportFiles.SelectWithinBudget(new[] { dump, oldLog, newLog, client, sameName, null }, 60, out List<GameReportFile> skipped);

            Assert.Equal(new[] { client, newLog }, taken);
            Assert.Equal(new[] { oldLog, dump }, skipped);
            Assert.False(GameReportFiles.ShouldCollect("a.dmp", 10, false));
            Assert.False(GameReportFiles.ShouldCollect("x.exe", 10, true));
            Assert.True(GameReportFiles.IsTooBig("a.log", GameReportFiles.kMaxLogFileBytes + 1, false));
        }
    }
}
