using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Threading;
using IxneVia.BL.Interfaces.Games;
using IxneVia.Client.BL;
using Microsoft.CSharp;
using Xunit;

namespace IxneVia.Tests.BL.Managers
{
    /// <summary>
    /// Short-lived processes while the session's overlay service watches processes leave
    /// the client running, and a known game's process that starts after them is still played.
    /// The test host keeps running past an unhandled exception on another thread (its config sets
    /// the legacy policy), where the program ends: the session runs in a child process of its own,
    /// started through a small launcher.
    /// </summary>
    public class ProcessStormTests
    {
        private const string kLauncher = @"static class Launcher { static void Main(string[] a) {
            System.Type.GetType(a[0], true).GetMethod(a[1]).Invoke(null, new object[] { a[2] });
            System.Environment.Exit(0); } }";

        [Fact]
        public void AStormOfShortLivedProcesses_LeavesTheClientRunning_AndAGameIsStillPlayed()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string exe = Path.Combine(folder, "stormgame.exe");
            File.Copy("/bin/sleep", exe);
            string launcher = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MethodLauncher.exe");
            try
            {
                var compiled = new CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters { GenerateExecutable = true, OutputAssembly = launcher }, kLauncher);
                Assert.False(compiled.Errors.HasErrors);
                var start = new ProcessStartInfo("mono", string.Join(" ", "\"" + launcher + "\"", "\"" + typeof(ProcessStormTests).AssemblyQualifiedName + "\"", nameof(PlayAfterStorm), "\"" + exe + "\""))
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                };
                using (var client = Process.Start(start))
                {
                    var output = client.StandardError.ReadToEndAsync();
                    client.StandardOutput.ReadToEndAsync();
                    bool ended = client.WaitForExit(60000);
                    if (!ended)
                        client.Kill();
                    // A process the child was starting as it ended may keep its output open.
                    Assert.True(ended && client.ExitCode == 0, "exit " + (ended ? client.ExitCode.ToString() : "none") + ": " + (output.Wait(5000) ? output.Result : ""));
                }
            }
            finally
            {
                Directory.Delete(folder, true);
                File.Delete(launcher);
            }
        }

        /// <summary>In the child: the session starts as in the test host, up to 2000 processes of ~20 ms each run for up to 5 s (several turns of the watch), then the game starts and is played.</summary>
        public static void PlayAfterStorm(string gameExe)
        {
            SessionStages.Record();
            Assert.True(LoginSession.Instance.Initialize());
            var games = LoginSession.Instance.GamesManager;
            var played = new ManualResetEventSlim();
            games.GameIsBeingPlayed += g => { if (g.ID == 3310) played.Set(); };
            games.SetGameList(new[] { new GameInfo { ID = 3310, GameTitle = "Storm", ProcessNames = new[] { "stormgame.exe" }, InjectionDecision = eGamelistInjectionDecision.Supported } });
            var until = DateTime.UtcNow.AddSeconds(5);
            for (int i = 0; i < 2000 && DateTime.UtcNow < until; i++)
            {
                using (var p = Process.Start(new ProcessStartInfo("sh", "-c 'sleep 0.02'") { UseShellExecute = false }))
                {
                }
            }
            using (var game = Process.Start(gameExe, "60"))
            {
                try
                {
                    Assert.True(played.Wait(10000));
                    Assert.Equal(3310, games.GetCurrentlyPlayedGame()?.ID);
                }
                finally
                {
                    game.Kill();
                }
            }
        }
    }
}
