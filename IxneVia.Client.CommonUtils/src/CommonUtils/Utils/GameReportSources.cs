using System;
using System.Collections.Generic;
using System.Linq;

namespace IxneVia.Client.CommonUtils.Utils
{
    /// <summary>
    /// Where a game keeps the logs that explain why it died.
    /// </summary>
    public abstract class GameReportSourceProvider
    {
        /// <summary>
        /// The game's class ids. A game can carry more than one, so this never assumes a single
        /// number.
        /// </summary>
        public abstract IReadOnlyList<int> ClassIds { get; }

        /// <summary>
        /// Everything the game keeps that explains a death.
        /// </summary>
        public abstract IEnumerable<GameLogSource> GetSources(GameReportContext context);

        /// <summary>
        /// True only when the session is known to have closed cleanly.
        /// The caller keeps its own exit reason when this returns false.
        /// </summary>
        public virtual bool ExitedCleanly(GameReportContext context, DateTime sessionStartUtc)
        {
            // Report nothing as clean by default, so a provider that cannot read its game's log
            // never hides a crash.
            return false;
        }

        /// <summary>
        /// The Logs and Crashes folders under an Unreal Engine game's Saved folder, both searched
        /// recursively. Dumps are allowed from Crashes.
        /// </summary>
        protected static IEnumerable<GameLogSource> UnrealEngineSaved(string labelPrefix, string savedFolder)
        {
            // Folders are joined with a backslash, so savedFolder must not end in one, or the
            // later duplicate check will not match the two spellings.
            yield return new GameLogSource(labelPrefix + "-logs", savedFolder + "\\Logs", "*") { Recursive = true };
            yield return new GameLogSource(labelPrefix + "-crashes", savedFolder + "\\Crashes", "*")
                { Recursive = true, AllowDumps = true };
        }
    }

    /// <summary>
    /// Every game the client knows how to read, with where they keep their logs.
    ///
    /// A game is matched by its class id.
    /// </summary>
    public static class GameReportSources
    {
        /// <summary>
        /// Windows Error Reporting shortens the application name to 16 characters.
        /// </summary>
        public const int kWerAppNameLength = 16;

        // The out of process overlay host.
        private const string kOverlayExe = "ow-overlay.exe";

        /// <summary>
        /// The order here matters: when two providers claim the same class id, the earlier one owns
        /// it.
        /// </summary>
        private static readonly GameReportSourceProvider[] kGames =
        {
            new MinecraftReportSources(),
            new ValorantReportSources(),
            new LeagueOfLegendsReportSources(),
            new RiotGamesReportSources(),
        };

        // Keyed by class id. A game may carry more than one class, and every one of
        // them needs to map to the same provider.
        private static readonly Dictionary<int, GameReportSourceProvider> kGamesByClassId = buildIndex(kGames);

        /// <summary>
        /// Every game the client knows how to read.
        /// </summary>
        public static IReadOnlyList<GameReportSourceProvider> Games { get { return kGames; } }

        /// <summary>
        /// The provider for a class id, or null when the client has none for it.
        /// </summary>
        public static GameReportSourceProvider FindGame(int classId)
        {
            GameReportSourceProvider game;
            return kGamesByClassId.TryGetValue(classId, out game) ? game : null;
        }

        /// <summary>
        /// True when the session closed cleanly. Never throws: this only ever decides whether
        /// to keep the reason the caller already has, so a session worth reporting is never lost here.
        /// </summary>
        public static bool ExitedCleanly(GameReportContext context, DateTime sessionStartUtc)
        {
            try
            {
                var game = context == null ? null : FindGame(context.ClassId);
                // A missing context or an unknown class id counts as not clean.
                return game != null && game.ExitedCleanly(context, sessionStartUtc);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Every source the crashed game may have left something in, with its tokens expanded, in the
        /// order the collector should file the logs.
        /// </summary>
        public static List<GameLogSource> Resolve(GameReportContext context)
        {
            var sources = new List<GameLogSource>();
            if (context == null)
                return sources;

            var game = FindGame(context.ClassId);
            // Game sources come before the common ones, so the game's own logs are filed first and
            // a common source equal to one of them is dropped.
            var candidates = game == null
                ? CommonSources(context)
                : game.GetSources(context).Concat(CommonSources(context));

            foreach (var source in candidates)
            {
                if (source == null || string.IsNullOrEmpty(source.Folder))
                    continue;

                // The duplicate check runs on the expanded folder, so two tokens that expand to
                // the same path count as one source.
                var expanded = source.WithFolder(context.Expand(source.Folder));
                // The check is quadratic in the number of sources; for the few each game gives
                // this stays small. The earlier of two equal sources is kept.
                if (sources.Any(existing => sameFiles(existing, expanded)))
                    continue;

                sources.Add(expanded);
            }

            return sources;
        }

        /// <summary>
        /// Process dumps and the error-reporting record. They look the same whatever the game leaves
        /// behind, so every game carries this set and adds its own on top.
        /// </summary>
        public static IEnumerable<GameLogSource> CommonSources(GameReportContext context)
        {
            // Without an executable name there is nothing to match dumps or reports against, so no
            // common source is given.
            var name = context.ExeFile;
            if (string.IsNullOrEmpty(name))
                yield break;

            // The dump named for this process id is preferred over any other dump of the same executable.
            var pidDump = name + "." + context.ProcessId + ".dmp";

            yield return new GameLogSource("CrashDumps", "%LOCALAPPDATA%\\CrashDumps", name + ".*.dmp")
                { Kind = GameLogSourceKind.Dumps, PreferredFile = pidDump };
            yield return new GameLogSource("IxneviaCrashDumps", "%LOCALAPPDATA%\\Ixnevia\\CrashDumps",
                    name + ".*.dmp")
                { Kind = GameLogSourceKind.Dumps, PreferredFile = pidDump };

            // A game hosted out of process (OOPO) dies in the overlay host, so its dumps are taken too.
            if (context.IsOOPO)
            {
                // This shares the label and folder of the source above but not its pattern, so the
                // duplicate check keeps both.
                yield return new GameLogSource("IxneviaCrashDumps", "%LOCALAPPDATA%\\Ixnevia\\CrashDumps",
                        kOverlayExe + ".*.dmp")
                    { Kind = GameLogSourceKind.Dumps };
            }

            yield return new GameLogSource("WER", "%PROGRAMDATA%\\Microsoft\\Windows\\WER\\ReportArchive",
                    "Report.wer")
                { Kind = GameLogSourceKind.Dumps, SubfolderPattern = WerReportFolderPattern(name) };
        }

        /// <summary>
        /// The pattern of the folder Windows Error Reporting files a crash of the executable in,
        /// with the application name cut to <see cref="kWerAppNameLength"/> characters.
        /// Null when there is no executable name.
        /// </summary>
        public static string WerReportFolderPattern(string exeFile)
        {
            if (string.IsNullOrEmpty(exeFile))
                return null;

            // Example: "VALORANT-Win64-Shipping.exe" gives "AppCrash_VALORANT-Win64-Sh_*".
            var app = exeFile.Length > kWerAppNameLength
                ? exeFile.Substring(0, kWerAppNameLength)
                : exeFile;

            return "AppCrash_" + app + "_*";
        }

        private static Dictionary<int, GameReportSourceProvider> buildIndex(IEnumerable<GameReportSourceProvider> games)
        {
            var index = new Dictionary<int, GameReportSourceProvider>();
            foreach (var game in games)
            {
                foreach (var id in game.ClassIds)
                {
                    // The first provider to claim an id keeps it; later claims are ignored instead
                    // of throwing.
                    if (!index.ContainsKey(id))
                        index[id] = game;
                }
            }
            return index;
        }

        private static bool sameFiles(GameLogSource a, GameLogSource b)
        {
            // Folders compare without case and without a trailing backslash, treating '/' as '\';
            // a missing subfolder pattern equals an empty one.
            return string.Equals(normalize(a.Folder), normalize(b.Folder), StringComparison.OrdinalIgnoreCase)
                   && string.Equals(a.SubfolderPattern ?? "", b.SubfolderPattern ?? "", StringComparison.OrdinalIgnoreCase)
                   && string.Equals(a.Pattern, b.Pattern, StringComparison.OrdinalIgnoreCase);
        }

        private static string normalize(string folder)
        {
            return (folder ?? string.Empty).Replace('/', '\\').TrimEnd('\\');
        }
    }
}
