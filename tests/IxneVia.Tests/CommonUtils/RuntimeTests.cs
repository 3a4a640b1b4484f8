using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.CommonUtils.Utils;
using IxneVia.Client.CommonUtils.WareDetection;
using Xunit;

namespace IxneVia.Tests.CommonUtils
{
    [Collection("CommonUtils threads")]
    public class RuntimeTests
    {
        private class Shared
        {
            private Shared() { }
        }

        public class PublicOnly
        {
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct Header
        {
            public int Magic;
            public short Version;
            public long Size;
        }

        private static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "ixnevia-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void AWorkerQueueRunsTasksInOrderOnItsThreadAndGoesOnAfterAFailure()
        {
            var queue = new WorkerQueue(true);
            var ran = new List<string>();
            var failures = new List<Exception>();
            var done = new ManualResetEvent(false);
            bool sameThread = false;
            queue.TaskException += (task, ex) => failures.Add(ex);

            queue.AddTask(state => ran.Add((string)state), "a");
            queue.AddTask(state => throw new InvalidOperationException("b"));
            queue.AddTask(state => { sameThread = queue.IsCurrentContextRunningInSameThreadAsAction; ran.Add("c"); done.Set(); });

            Assert.True(done.WaitOne(5000));
            queue.Close();
            Assert.Equal(new[] { "a", "c" }, ran);
            Assert.Equal("b", failures.Single().Message);
            Assert.True(sameThread);
            Assert.False(queue.IsCurrentContextRunningInSameThreadAsAction);
        }

        [Fact]
        public void ATimerWithoutReentryDropsTicksWhileItsHandlerRuns()
        {
            int running = 0, overlaps = 0, ticks = 0;
            using (var timer = new ExtendedTimer { IntervalMilli = 10, AllowReentrant = false })
            {
                timer.OnTimer = (s, e) =>
                {
                    if (Interlocked.Increment(ref running) > 1) Interlocked.Increment(ref overlaps);
                    Interlocked.Increment(ref ticks);
                    Thread.Sleep(50);
                    Interlocked.Decrement(ref running);
                };
                timer.StartNow();
                for (int i = 0; i < 300 && Volatile.Read(ref ticks) < 3; i++) Thread.Sleep(10);
                timer.Stop();
                Thread.Sleep(100);
            }
            Assert.True(ticks >= 3);
            Assert.Equal(0, overlaps);
        }

        [Fact]
        public void SingletonsAndKillRecords()
        {
            Assert.Same(Singleton<Shared>.Instance, Singleton<Shared>.Instance);
            Assert.Throws<SingletonException>(() => Singleton<PublicOnly>.Instance);

            ProcessKillRegistry.RecordKill(0, "x");
            Assert.Null(ProcessKillRegistry.GetKiller(0));
            ProcessKillRegistry.RecordKill(4242, null);
            ProcessKillRegistry.RecordKill(4242, "watchdog");
            Assert.Equal("watchdog", ProcessKillRegistry.GetKiller(4242).Source);
            Assert.Null(ProcessKillRegistry.GetKiller(4243));
        }

        [Fact]
        public void TheReplayQuotaDeletesTheOldestSessionsFirst()
        {
            string root = NewFolder();
            string game = Path.Combine(root, "Game");
            string[] sessions = { "Game_01-01-2030_1-00-00-000", "Game_01-02-2030_1-00-00", "Game_01-03-2030_1-00-00-000" };
            foreach (string session in sessions)
            {
                Directory.CreateDirectory(Path.Combine(game, session));
                File.WriteAllBytes(Path.Combine(game, session, "clip.mp4"), new byte[1000]);
            }
            Directory.CreateDirectory(Path.Combine(root, "keep"));
            File.WriteAllBytes(Path.Combine(root, "keep", "big.mp4"), new byte[5000]);

            var supplier = new IxneviaMediaDirectorySupplier(root);
            Assert.Equal(new[] { "big.mp4", sessions[0], sessions[1], sessions[2] }, supplier.GetSupply().Values.Select(v => Path.GetFileName(v.FullPath)).ToArray());

            var quota = new DirectoryQuotaHelper(supplier, 1500, new[] { "keep" }, false);
            string newest = Path.Combine(game, sessions[2], "clip.mp4");
            quota.OnFileCreated(newest);

            Assert.False(Directory.Exists(Path.Combine(game, sessions[0])));
            Assert.False(Directory.Exists(Path.Combine(game, sessions[1])));
            Assert.True(File.Exists(newest));
            Assert.True(File.Exists(Path.Combine(root, "keep", "big.mp4")));
            Assert.Equal(2, supplier.GetSupply().Count);
            Assert.Equal(DateTime.MinValue, MediaSessionUtils.ParseSessionFolderDateTime(new DirectoryInfo(Path.Combine(game, "Game_13-01-2030_1-00-00"))));
        }

        [Fact]
        public void EpicInstallsAreReadFromItsInstallationsFileAndManifests()
        {
            string folder = NewFolder();
            string dat = Path.Combine(folder, "LauncherInstalled.dat");
            File.WriteAllLines(dat, new[]
            {
                "{\"version\": 1}",
                "",
                "not json",
                "{\"installationId\":\"i1\",\"itemId\":\"old\",\"dir\":\"C:\\\\old\"}",
                "{\"installationId\":\"i1\",\"itemId\":\"game\",\"dir\":\"C:\\\\Games\\\\G\",\"launchExecutable\":\"G.exe\"}",
                "{\"installationId\":\"i2\",\"itemId\":\"nodir\"}",
            });
            EpicInstall install = EpicInstallsReader.ReadInstallationsFile(dat).Single();
            Assert.Equal("game", install.CatalogItemId);
            Assert.Equal(@"C:\Games\G", install.InstallFolder);
            Assert.Equal("G.exe", install.LaunchExecutable);

            File.WriteAllText(Path.Combine(folder, "a.item"), "{\"CatalogItemId\":\"m\",\"InstallLocation\":\"D:\\\\M\",\"LaunchExecutable\":\"m.exe\"}");
            File.WriteAllText(Path.Combine(folder, "b.item"), "{broken");
            Assert.Equal(new[] { "m" }, EpicInstallsReader.ReadManifestsFolder(folder).Select(i => i.CatalogItemId));
        }

        [Fact]
        public void StructuresRoundTripThroughAStreamInTheirUnmanagedLayout()
        {
            var stream = new MemoryStream();
            StructUtils.WriteStructure(stream, new Header { Magic = 0x4F57, Version = 2, Size = 1L << 40 });
            Assert.Equal(14, stream.Length);
            stream.Position = 0;
            Header read = StructUtils.ReadStructure<Header>(stream);
            Assert.Equal(0x4F57, read.Magic);
            Assert.Equal(2, read.Version);
            Assert.Equal(1L << 40, read.Size);
        }

        [Fact]
        public void ASleepAwareTimerFiresOnceOrByItsPeriodUntilDisposed()
        {
            int once = 0, periodic = 0;
            var onceTimer = new SleepAwareTimer(state => Interlocked.Increment(ref once), null, TimeSpan.FromMilliseconds(30), TimeSpan.Zero);
            var periodicTimer = new SleepAwareTimer(state => Interlocked.Increment(ref periodic), null, TimeSpan.Zero, TimeSpan.FromMilliseconds(20));
            TimingToken start = new TimingManager().CurrentTime;
            for (int i = 0; i < 300 && Volatile.Read(ref periodic) < 3; i++) Thread.Sleep(10);
            Thread.Sleep(100);
            periodicTimer.Dispose();
            Thread.Sleep(30);
            int afterDispose = Volatile.Read(ref periodic);
            Thread.Sleep(100);

            Assert.Equal(1, once);
            Assert.True(afterDispose >= 3);
            Assert.Equal(afterDispose, periodic);
            Assert.True(new TimingManager().CurrentTime - start >= TimeSpan.FromMilliseconds(200));
            onceTimer.Dispose();
        }
    }
}
