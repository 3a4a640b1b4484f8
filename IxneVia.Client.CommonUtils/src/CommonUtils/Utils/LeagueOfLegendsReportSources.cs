using System;
using System.Collections.Generic;
using System.IO;

namespace IxneVia.Client.CommonUtils.Utils
{
    /// <summary>
    /// League of Legends, its PBE split and its launcher.
    /// </summary>
    public sealed class LeagueOfLegendsReportSources : GameReportSourceProvider
    {
        /// <summary>
        /// Every id here maps to this provider, and the launcher id is excluded from the clean-exit
        /// check below.
        /// </summary>
        public override IReadOnlyList<int> ClassIds { get; } = new [] { kClassId, kPbeClassId, kLauncherClassId };

        public const int kClassId = 5426;
        public const int kPbeClassId = 22848;

        public const int kLauncherClassId = 10902;

        /// <summary>
        /// The install folder used when none can be derived from the executable path.
        /// </summary>
        public const string kDefaultInstall = @"C:\Riot Games\League of Legends";

        /// <summary>
        /// The line a renderer log ends with when the game closed cleanly.
        /// </summary>
        public const string kRendererClosed = "r3dRenderLayer::Close() exit";

        public override IEnumerable<GameLogSource> GetSources(GameReportContext context)
        {
            // Dumps are allowed because crash dumps are written under the game's Logs folder.
            yield return new GameLogSource("league-logs", GetInstallFolder(context.ExePath) + "\\Logs", "*") { Recursive = true, AllowDumps = true };
            yield return RiotGamesReportSources.RiotClientLogs();
        }

        /// <summary>
        /// Clean only when this launch's renderer log ends with <see cref="kRendererClosed"/>.
        /// The launcher is never counted as clean.
        /// </summary>
        public override bool ExitedCleanly(GameReportContext context, DateTime sessionStartUtc)
        {
            // Without an executable path the install folder would be the default, which may belong
            // to a different install, so such a session is never counted as clean.
            if (context.ClassId == kLauncherClassId || string.IsNullOrEmpty(context.ExePath))
                return false;

            var log = SessionLog.Find(GetInstallFolder(context.ExePath) + "\\Logs\\GameLogs", "*_r3dlog.txt", sessionStartUtc);
            // The marker only needs to appear within the last 4 KiB, not on the very last line.
            return log != null && SessionLog.EndsWith(log, kRendererClosed);
        }

        /// <summary>
        /// The install folder derived from the executable's path: its folder, or the one above when
        /// that is 'Game'. <see cref="kDefaultInstall"/> when it cannot be derived.
        /// </summary>
        public static string GetInstallFolder(string exePath)
        {
            if (string.IsNullOrEmpty(exePath))
                return kDefaultInstall;

            try
            {
                // Example: "C:\Riot Games\League of Legends\Game\League of Legends.exe" gives
                // "C:\Riot Games\League of Legends".
                var folder = Path.GetDirectoryName(exePath);
                if (string.IsNullOrEmpty(folder))
                    return kDefaultInstall;

                // The executables live in 'Game'; Logs is in the folder above.
                if (string.Equals(Path.GetFileName(folder), "Game", StringComparison.OrdinalIgnoreCase))
                    folder = Path.GetDirectoryName(folder);

                return string.IsNullOrEmpty(folder) ? kDefaultInstall : folder;
            }
            catch (ArgumentException)
            {
                // Path.GetDirectoryName throws ArgumentException for invalid path characters on
                // .NET Framework.
                return kDefaultInstall;
            }
        }
    }
}
