/*
 * Scores each managed game against a newly seen process and returns one matching game and its
 * injection decision. GetProcessScore runs a set of weighted tests for each game under the _sync
 * lock. It then drops doubtful candidates, picks the top score, and rejects ties between games
 * whose settings differ. DetectedProcesses is shared static state: the launcher-recency test reads
 * it, and the lookup and removal helpers query and update it. The same lock also guards the cached
 * Steam library list, which is rebuilt from the registry and libraryfolders.vdf at most every ten
 * seconds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using IxneVia.BL.Interfaces;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.Games;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Kernel32;

namespace IxneVia.Client.BL.Managers.Games
{
    public sealed class GameInjectionScoringHelper
    {
        #region Private Members

        private const string kRegexPrefix = "regex:"; // The token indicating a regex query should be used
        /// <summary>
        /// Returned by HandleConditionalFlag when a mandatory condition is configured but absent or
        /// unmatched. For example, a game matched only by its launcher name (1 point) that fails a
        /// mandatory path drops to 0 and is not kept as a candidate.
        /// </summary>
        private const int kCommandLineNotMatchPoints = -1;

        private static readonly ILogger s_Logger = LogHelper.GetLogger();
        /// <summary>
        /// GetProcessScore lowercases the process name before the lookup, so entries here must be
        /// lowercase. A listed process is never scored and always gets NonInjectable.
        /// </summary>
        private static readonly HashSet<string> r_BlackListProcesses = new HashSet<string>()
        {
            "launcher.exe",
        };

        /// <summary>
        /// Shared history of seen processes. The launcher test walks it by index from the end and
        /// compares LaunchedTime and Name. It is settable and not locked here, so every reader
        /// checks it for null.
        /// </summary>
        internal static IList<ProcessNotificationInfo> DetectedProcesses { get; set; } = new List<ProcessNotificationInfo>();

        /// <summary>
        /// Held while scoring games, while searching games by ID and while refreshing the Steam
        /// library cache.
        /// </summary>
        private static object _sync = new object();
        /// <summary>
        /// 40 minutes, i.e. 2,400,000 ms. A launcher seen within this window before the process
        /// counts as launching it.
        /// </summary>
        private const int k_ProcessLaunchAfterLauncherDelayInMilli = 40 * 60 * 1000;
        /// <summary>
        /// Holds at most the first three dotted parts of the client version and is compared with a
        /// game's SupportedVersion. It stays empty if the static constructor fails.
        /// </summary>
        private static string _shortVersion = string.Empty;
        /// <summary>
        /// Starting at MinValue makes the first read of PossibleSteamLibraries always fetch.
        /// </summary>
        private static DateTime s_TimeFetchedSteamLibraries = DateTime.MinValue;
        private static List<string> s_PossibleSteamLibraries;
        #endregion Private Members
        static GameInjectionScoringHelper()
        {
            try
            {
                var versionPieces = VersionHelper.CurrentVersion.Split('.');
                if (versionPieces.Length >= 3)
                {
                    _shortVersion = versionPieces[0] + "." + versionPieces[1] + "." + versionPieces[2];
                }
                else if (versionPieces.Length == 2)
                {
                    _shortVersion = versionPieces[0] + "." + versionPieces[1];
                }
                else
                {
                    _shortVersion = versionPieces[0];
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Returns the first entry with this process ID. When a name is given it must also match,
        /// ignoring case, which guards against a reused ID. Returns null when the list is null or
        /// nothing matches.
        /// </summary>
        public static ProcessNotificationInfo GetDetectionByProcecssId(uint id,string proccesName)
        {
            if (DetectedProcesses == null)
            {
                return null;
            }

            return DetectedProcesses?.FirstOrDefault(x => x.ProcessID == id && (string.IsNullOrEmpty(proccesName) || x.Name.Equals(proccesName,StringComparison.OrdinalIgnoreCase)));
        }

        internal static void RemoveDetectedProcess(uint id)
        {
            // Looks up by ID only, so the first entry with that ID is removed whatever its name,
            // and only that one.
            var item = GetDetectionByProcecssId(id, null);
            if (item == null)
            {
                return;
            }
            DetectedProcesses.Remove(item);
        }

        public static eInjectionDecision GetProcessScore(BOCDictionary<GameInfo> ManagedGames, Dictionary<GameInfo, int> potentialGamesFound, ProcessNotificationInfo processNotificationInfo, TimingToken currentTimeToken, out GameInfo resMatchedGame)
        {
            resMatchedGame = null;
            var result = eInjectionDecision.NonInjectable;
            ProcessNotificationInfo currentProcessLauncherInfo = null;
            // The lowercase copy is used only for the blacklist. Every later comparison uses the
            // original name.
            var currentProcessName = processNotificationInfo.Name.ToLower();
            if (r_BlackListProcesses.Contains(currentProcessName))
            {
                return result;
            }
            if (LogHelper.LogVerboseEnabled)
            {
                LogVerbose("(1,2) Searching for: " + processNotificationInfo.Name + " In launchers and processes list:");
            }

            lock (_sync)
            {
                foreach (var gameInfo in ManagedGames)
                {
                    var currentScore = 0;

                    if (GameInfoProcessTest_ProcessNameFoundInLaunchersList(gameInfo, processNotificationInfo))
                    {  // (1)
                        currentScore++;
                    }

                    if (GameInfoProcessTest_ProcessNameFoundInProcessesList(gameInfo, processNotificationInfo))
                    {  // (2)
                        currentScore += 2;
                    }

                    // Games that matched neither name list keep 0, skip the remaining tests and
                    // are not added.
                    if (currentScore > 0)
                    {
                        // The out value is reset for each game and passed to the launcher-folder
                        // test below, so that test sees only this game's launcher.
                        if (GameInfoProcessTest_LauncherExecutedRecently(gameInfo, currentTimeToken, out currentProcessLauncherInfo))
                        {  // (3)
                            currentScore += 4;
                        }

                        if (GameInfoProcessTest_InstallHintFoundInProcessFolder(gameInfo, processNotificationInfo))
                        { // (4)
                            currentScore += 8;
                        }

                        if (GameInfoProcessTest_LauncherFolderMatchesGameInfoLauncherFolderFromRegistry(gameInfo, processNotificationInfo.ProcessFullPath, currentProcessLauncherInfo))
                        { // (5)
                            currentScore += 16;
                        }

                        if (GameInfoProcessTest_ProcessFolderMatchesGameInfoFolderFromRegistry(gameInfo, processNotificationInfo.ProcessFullPath))
                        { // (6)
                            currentScore += 32;
                        }

                        if (GameInfoProcessTest_ProcessCommandLineMatchesGameInfo(gameInfo, processNotificationInfo))
                        {  // (7)
                            currentScore += 64;
                        }

                        // The mandatory tests can subtract. A process-name match (2) that fails a
                        // mandatory path (-1) still scores 1 and is kept. A launcher-only match
                        // (1) with the same failure scores 0 and is not.
                        currentScore += MandatoryCommandLineTest(gameInfo, processNotificationInfo, 64);

                        currentScore += MandatoryPathTest(gameInfo, processNotificationInfo, 64);

                        // Window text is never mandatory. It adds 64, or 66 when the whole title
                        // equals the configured text, and otherwise adds 0.
                        currentScore += MandatoryWindowText(gameInfo, processNotificationInfo, 64);

                        if (GameInfoProcessTest_OOPOverlay(gameInfo, processNotificationInfo))
                        {
                            currentScore++;
                        }
                    }

                    if (currentScore > 0)
                    {
                        potentialGamesFound.Add(gameInfo, currentScore);
                    }
                }
            } // lock

            if (potentialGamesFound.Count > 0)
            {
                // Walks backward by index so the current entry can be removed during the walk.
                for (var i = potentialGamesFound.Count - 1; i >= 0; i--)
                {
                    var kvp = potentialGamesFound.ElementAt(i);

                    var game = kvp.Key;
                    // For HackGame entries the log line is written only while no process of the
                    // same name is in DetectedProcesses.
                    if (game.Type != eProcessType.HackGame || DetectedProcesses.Count(p => p.Name == processNotificationInfo.Name) == 0)   // Don't logspam about hack games.
                    {
                        LogInfo("Potential game found: " + game.ID + " - " + game.GameTitle + " - Decision: " + game.InjectionDecision + " - Score: " + potentialGamesFound[game]);
                    }

                    // After all of the "expensive" logic is done, decide if we're in doubt the detection is correct and exclude a potential result.
                    if (game.GenericProcessName && potentialGamesFound[game] <= 8)
                    {
                        // A generic process name needs more than 8 points. For example, a
                        // process-name match plus an install hint (2 + 8 = 10) stays, while a name
                        // match plus a recent launcher (2 + 4 = 6) is dropped.
                        potentialGamesFound.Remove(game);
                        if (LogHelper.LogVerboseEnabled)
                        {
                            LogVerbose("Removing potential game: " + game.ID + " - Because of a generic process file name and a low score.");
                        }
                    }
                }
            }

            GameInfo matchedGame = null;

            // A single candidate wins outright, but it still gets NonInjectable if the OS or
            // client-version checks reject it.
            if (potentialGamesFound.Count == 1)
            {
                matchedGame = potentialGamesFound.Keys.ElementAt(0);

                if (!currentOSSupportsMatchedGame(matchedGame) || !IsGameSupportedOnCurrentVersion(matchedGame))
                {
                    result = eInjectionDecision.NonInjectable;
                }
                else
                {
                    result = (eInjectionDecision)matchedGame.InjectionDecision;
                }
            }
            else if (potentialGamesFound.Count > 1)
            {
                // Get the one with the highest score
                var candidatesByScore = potentialGamesFound.OrderByDescending(entry => entry.Value);

                // Scores are sorted high to low and every kept score is above 0, so the first pair
                // always sets the winner. Lower scores that follow match neither branch and are
                // ignored.
                var highScore = 0;
                foreach (var pair in candidatesByScore)
                {
                    // Only the first, top-scoring pair enters this branch. Its OS and version
                    // support decide the result.
                    if (pair.Value > highScore)
                    {
                        highScore = pair.Value;
                        matchedGame = pair.Key;
                        if (currentOSSupportsMatchedGame(pair.Key) && IsGameSupportedOnCurrentVersion(matchedGame))
                        {
                            result = (eInjectionDecision)matchedGame.InjectionDecision;
                        }
                        else
                        {
                            result = eInjectionDecision.NonInjectable;
                        }
                    }
                    else if (pair.Value == highScore && !isHavingTheSameTweeks(matchedGame, pair.Key))
                    {
                        // 2 matching games with the same score abort.
                        result = eInjectionDecision.NonInjectable;
                        // A tie is checked only against the current winner. Equal-scoring games
                        // with identical settings are accepted, and the first in order stays the
                        // match.
                        LogInfo("Found 2 or more games with the same score and different tweeks, rejecting this process\n\n");
                        matchedGame = null;
                        break;
                    }
                }
            }

            resMatchedGame = matchedGame;
            return result;
        }

        /// <summary>
        /// Runs only for games that list no process names but do list launchers. It compares the
        /// file-name part of each launcher entry with the process name, ignoring case. For example,
        /// "bin\Launch.exe" matches "launch.exe".
        /// </summary>
        private static bool GameInfoProcessTest_ProcessNameFoundInLaunchersList(GameInfo i_GameInfo, ProcessNotificationInfo i_ProcessInfo)
        {
            var processNameFoundInLaunchersList = false;

            if ((i_GameInfo.ProcessNames == null || i_GameInfo.ProcessNames.Length == 0)
                && i_GameInfo.LuancherNames != null && i_GameInfo.LuancherNames.Length != 0)
            {
                foreach (var launcherName in i_GameInfo.LuancherNames)
                {
                    if (Path.GetFileName(launcherName).Equals(i_ProcessInfo.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        if (LogHelper.LogVerboseEnabled)
                        {
                            LogVerbose("Found a matching launcher for game: {0} ({1})", i_GameInfo.GameTitle, i_GameInfo.ID);
                        }
                        processNameFoundInLaunchersList = true;
                    }
                }
            }
            return processNameFoundInLaunchersList;
        }

        /// <summary>
        /// Each entry is first compared as a file name, ignoring case, and an exact match stops the
        /// loop. If Path.GetFileName throws for an entry, a warning is logged and the regex check
        /// still runs for it.
        /// </summary>
        private static bool GameInfoProcessTest_ProcessNameFoundInProcessesList(GameInfo i_GameInfo, ProcessNotificationInfo i_ProcessInfo)
        {
            var processNameFoundInProcessList = false;

            // (2) Process name in the processes names list or match a regex
            if (i_GameInfo.ProcessNames == null) return processNameFoundInProcessList;

            foreach (var processName in i_GameInfo.ProcessNames)
            {
                try
                {
                    if (Path.GetFileName(processName).Equals(i_ProcessInfo.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        processNameFoundInProcessList = true;
                        LogVerbose("Found a matching process for game: {0} ({1})", i_GameInfo.GameTitle, i_GameInfo.ID);
                        break;
                    }
                }
                catch (Exception ex)
                {
                    s_Logger.LogWarningEx($"Error parsing game [{i_GameInfo.ID}] process name:{processName}", ex);
                }

                var regexPattern = string.Empty;

                try
                {
                    // Entries without the "regex:" prefix go no further than the file-name
                    // comparison.
                    if (!processName.StartsWith(kRegexPrefix)) continue;

                    // Takes the text after the first "regex:" and before any second one. It is
                    // wrapped in a group and matched case-sensitively and unanchored, so
                    // "regex:game\d" matches "mygame2_x64.exe".
                    regexPattern = processName.Split(new[] {kRegexPrefix}, StringSplitOptions.None)[1];
                    var m = Regex.Match(i_ProcessInfo.Name, $"({regexPattern})");
                    // A successful regex does not break the loop, so later entries are still
                    // tried. The result stays true.
                    if (!m.Success) continue;

                    processNameFoundInProcessList = true;
                    if (LogHelper.LogVerboseEnabled)
                    {
                        LogVerbose("Found a matching process regex for game: {0} ({1})", i_GameInfo.GameTitle, i_GameInfo.ID);
                    }
                }
                catch (Exception ex)
                {
                    if (LogHelper.LogVerboseEnabled)
                    {
                        LogVerbose("Regex error a matching process regex for game: {0} ({1}) ex: {2}", i_ProcessInfo.Name, regexPattern, ex.Message);
                    }
                }
            }
            return processNameFoundInProcessList;
        }

        /// <summary>
        /// InstallHint holds semicolon-separated paths relative to the process folder. For example,
        /// "data\main.pak;bin\core.dll" with folder C:\G checks C:\G\data\main.pak first and
        /// returns true at the first file that exists. An error on one part is logged and the next
        /// part is tried.
        /// </summary>
        private static bool GameInfoProcessTest_InstallHintFoundInProcessFolder(GameInfo i_GameInfo, ProcessNotificationInfo i_ProcessInfo)
        {
            var installHintFileFound = false;
            if (string.IsNullOrEmpty(i_GameInfo.InstallHint))
            {
                return installHintFileFound;
            }
            foreach (var installHintPart in i_GameInfo.InstallHint.Split(';'))
            {
                var filePath = Path.Combine(i_ProcessInfo.Folder, installHintPart);
                if (LogHelper.LogVerboseEnabled)
                {
                    s_Logger.LogVerboseFormat("(3) Searching for InstallHint file: {0} in process folder: {1}", filePath, i_ProcessInfo.Folder);
                }
                try
                {
                    // Paths with a wildcard are only logged and never count as found, since
                    // File.Exists does not expand patterns.
                    if (filePath.Contains("*"))
                    {
                        if (LogHelper.LogVerboseEnabled)
                        {
                            s_Logger.LogVerboseFormat("Install hint file contains * - {0}", filePath);
                        }
                    }
                    else
                    {
                        if (File.Exists(filePath))
                        {
                            if (LogHelper.LogVerboseEnabled)
                            {
                                s_Logger.LogVerboseFormat("Found InstallHint file: {0} in process folder: {1}", filePath, i_ProcessInfo.Folder);
                            }
                            return true;
                        }
                    }
                }
                catch (Exception e)
                {
                    if (LogHelper.LogVerboseEnabled)
                    {
                        s_Logger.LogVerboseFormatEx(e, "Unable to check of install hint file is located at:  {0}", i_ProcessInfo.Folder);
                    }
                }
            }

            return installHintFileFound;
        }

        /// <summary>
        /// Looks for a launcher seen within the last 40 minutes, starting from the end of
        /// DetectedProcesses. The first hit is returned through the out parameter for the
        /// launcher-folder test. Names are compared exactly and case-sensitively, unlike the
        /// case-insensitive file-name comparison in the launcher-list test. An exception is logged
        /// and leaves the result false.
        /// </summary>
        private static bool GameInfoProcessTest_LauncherExecutedRecently(GameInfo i_GameInfo, TimingToken currentTimeToken, out ProcessNotificationInfo o_CurrentProcessLauncherInfo)
        {
            var launcherManagerProcessFoundInChain = false;
            o_CurrentProcessLauncherInfo = null;
            if (i_GameInfo.LuancherNames == null)
            {
                return false;
            }

            if (DetectedProcesses == null)
            {
                return false;
            }

            try
            {
                if (LogHelper.LogVerboseEnabled)
                {
                    LogVerbose("Searching for previously launched launcher in the last " + k_ProcessLaunchAfterLauncherDelayInMilli / 1000 + " Seconds");
                }

                // (3) Check if recently was launched one of the launchers defined for that game
                for (var i = DetectedProcesses.Count - 1; i >= 0; i--)
                {
                    // For example, a launcher seen 30 minutes earlier is 1,800,000 ms old, under
                    // the 2,400,000 ms limit, so it is checked.
                    var timeSpan = (currentTimeToken - DetectedProcesses[i].LaunchedTime);

                    if (timeSpan.TotalMilliseconds > k_ProcessLaunchAfterLauncherDelayInMilli)
                        continue;

                    foreach (var s in i_GameInfo.LuancherNames)
                    {
                        if (!s.Equals(DetectedProcesses[i].Name)) continue;

                        if (LogHelper.LogVerboseEnabled)
                        {
                            LogVerbose("Previously launched launcher found for this process, Launcher name: " + s + " Launched " + timeSpan.TotalSeconds + " seconds ago");
                        }
                        launcherManagerProcessFoundInChain = true;
                        o_CurrentProcessLauncherInfo = DetectedProcesses[i];
                        break;
                    }

                    if (launcherManagerProcessFoundInChain)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("Launcher detection error." + i_GameInfo.NativeID, ex);
            }

            return launcherManagerProcessFoundInChain;
        }

        /// <summary>
        /// Passes the single launcher key first, then each key of LauncherDirectoryRegistryKeys, to
        /// GameDetectionHelper.GameInfoProcessTestE along with the process path and the launcher
        /// found earlier. It stops at the first true. An exception is logged and returns false.
        /// </summary>
        private static bool GameInfoProcessTest_LauncherFolderMatchesGameInfoLauncherFolderFromRegistry(GameInfo i_GameInfo, string i_ProcessLocation, ProcessNotificationInfo i_CurrentProcessLauncherInfo)
        {
            var result = false;
            try
            {
                if (GameDetectionHelper.GameInfoProcessTestE(i_GameInfo, i_ProcessLocation, i_CurrentProcessLauncherInfo, i_GameInfo.LauncherDirectoryRegistryKey))
                {
                    return true;
                }

                if (i_GameInfo.LauncherDirectoryRegistryKeys != null)
                {
                    for (var i = 0; i < i_GameInfo.LauncherDirectoryRegistryKeys.Length && result == false; i++)
                    {
                        result = GameDetectionHelper.GameInfoProcessTestE(i_GameInfo, i_ProcessLocation, i_CurrentProcessLauncherInfo, i_GameInfo.LauncherDirectoryRegistryKeys[i]);
                    }
                }
            }
            catch (Exception exception)
            {
                LogVerbose("Unable to check of installed folder at registry for registry key: " + i_GameInfo.LauncherDirectoryRegistryKey + "Exception: ", exception);
            }

            return result;
        }

        /// <summary>
        /// Same key order and stopping rule as the launcher-folder test, but calls
        /// GameDetectionHelper.GameInfoProcessTestF without launcher info. It also reads the
        /// launcher key fields.
        /// </summary>
        private static bool GameInfoProcessTest_ProcessFolderMatchesGameInfoFolderFromRegistry(GameInfo i_GameInfo, string i_ProcessLocation)
        {
            var result = false;

            try
            {
                if (GameDetectionHelper.GameInfoProcessTestF(i_GameInfo, i_ProcessLocation, i_GameInfo.LauncherDirectoryRegistryKey))
                {
                    return true;
                }

                if (i_GameInfo.LauncherDirectoryRegistryKeys != null)
                {
                    for (var i = 0; i < i_GameInfo.LauncherDirectoryRegistryKeys.Length && result == false; i++)
                    {
                        result = GameDetectionHelper.GameInfoProcessTestF(i_GameInfo, i_ProcessLocation, i_GameInfo.LauncherDirectoryRegistryKeys[i]);
                    }
                }
            }
            catch (Exception exception)
            {
                LogVerbose("Unable to check of installed folder at registry for registry key: " + i_GameInfo.LauncherDirectoryRegistryKey + "Exception: ", exception);
            }
            return result;
        }

        /// <summary>
        /// Checks for a case-insensitive substring. For example, "-mode Arena" is found in "x.exe
        /// -MODE arena -w". The single CommandLine is tried first, then any entry of CommandLines.
        /// </summary>
        private static bool GameInfoProcessTest_ProcessCommandLineMatchesGameInfo(GameInfo gameInfo, ProcessNotificationInfo processInfo)
        {
            if (processInfo.CommandLine == null)
            {
                return false;
            }

            if (gameInfo.CommandLine == null && gameInfo.CommandLines == null)
            {
                return false;
            }

            var result = false;

            if (gameInfo.CommandLine != null)
                result = processInfo.CommandLine.IndexOf(gameInfo.CommandLine, StringComparison.OrdinalIgnoreCase) >= 0;

            if (!result && gameInfo.CommandLines != null)
                result = gameInfo.CommandLines.FirstOrDefault(x => processInfo.CommandLine.IndexOf(x, StringComparison.OrdinalIgnoreCase) >= 0) != null;

            return result;
        }

        /// <summary>
        /// Mandatory check: returns 0 if no ConditionalPath is set, +points on a match, and -1 if
        /// the path is missing or does not match.
        /// </summary>
        private static int MandatoryPathTest(GameInfo gameInfo, ProcessNotificationInfo processInfo, int points)
        {
            return HandleConditionalFlag(gameInfo.ConditionalPath, "ConditionalPath", processInfo?.ProcessFullPath, points);
        }

        /// <summary>
        /// Same as MandatoryPathTest but for ConditionalCommandLine against the process command
        /// line.
        /// </summary>
        private static int MandatoryCommandLineTest(GameInfo gameInfo, ProcessNotificationInfo processInfo, int points)
        {
            return HandleConditionalFlag(gameInfo.ConditionalCommandLine, "ConditionalCommandLine", processInfo?.CommandLine, points);
        }

        /// <summary>
        /// Fetches the title once and stores it on processInfo. Later games scored for the same
        /// process reuse it, and a stored non-null empty title is not fetched again. The fetch can
        /// block for seconds while GetProcessScore holds _sync.
        /// </summary>
        private static int MandatoryWindowText(GameInfo gameInfo, ProcessNotificationInfo processInfo, int points)
        {
            if (string.IsNullOrEmpty(gameInfo.WindowText) || IntPtr.Zero == processInfo.Window)
            {
                return 0;
            }

            try
            {
                if (processInfo.WindowText == null)
                {
                    processInfo.WindowText = GetWindowTextWithTimeoutWithRetry(processInfo);
                    if (string.IsNullOrEmpty(processInfo.WindowText))
                    {
                        s_Logger.LogWarning($"Cant retrieve window text for process {processInfo.ProcessID}");
                    }
                    else
                    {
                        s_Logger.LogInfo($"process '{processInfo.ProcessID}' detected window name is '{processInfo.WindowText}'");
                    }
                }

                if (string.IsNullOrEmpty(processInfo.WindowText))
                {
                    return 0;
                }

                return HandleConditionalFlag(gameInfo.WindowText, "WindowText", processInfo.WindowText, points, false, true);
            }
            catch (Exception ex)
            {
                s_Logger.LogWarningEx($"Cant retrieve window text for process {processInfo.ProcessID}", ex);
            }
            return 0;
        }

        /// <summary>
        /// Makes one attempt, then up to six more, each after a 2-second sleep, and stops early
        /// when the window no longer maps to a thread. Worst case is about 7 × 1 s timeouts plus 12
        /// s of sleep, roughly 19 s, on the calling thread.
        /// </summary>
        public static string GetWindowTextWithTimeoutWithRetry(ProcessNotificationInfo info, uint timeoutMs = 1000, int retryTimeout = 2000, int retries = 6)
        {
            if (info.Window == IntPtr.Zero)
            {
                s_Logger.LogInfo($"missing window handle for window text detection [pid: {info.ProcessID}]");
                return string.Empty;
            }
            string windowText = WindowTextHelper.GetWindowTextWithTimeout(info.Window, timeoutMs);
            if (!string.IsNullOrEmpty(windowText))
            {
                return windowText;
            }
            s_Logger.LogInfo($"Add DIT for window text detection [pid: {info.ProcessID}]");
            for (int i = 0; i < retries; i++)
            {
                System.Threading.Thread.Sleep(retryTimeout);
                windowText = WindowTextHelper.GetWindowTextWithTimeout(info.Window, timeoutMs);
                if (!string.IsNullOrEmpty(windowText))
                {
                    return windowText;
                }
                // GetWindowThreadProcessId returns 0 for a window that no longer exists, so
                // further retries are skipped.
                if (Kernel32Wrapper.GetWindowThreadProcessId(info.Window, out _) == 0)
                {
                    s_Logger.LogWarning($"process window detection is no longer valid [pid: {info.ProcessID}]");
                    return windowText;
                }
            }
            return windowText;
        }



        /// <summary>
        /// Returns 0 when no flag is configured. An empty search text gives -1 when mandatory, else
        /// 0. "regex:" values are matched unanchored and case-sensitively. Plain values score
        /// points+2 on an exact case-insensitive match when asked, and points on a substring.
        /// Everything else, including exceptions, gives -1 when mandatory, else 0. For example,
        /// window text "Arena" scores 66 against the title "arena" and 64 against "Arena - Lobby".
        /// </summary>
        private static int HandleConditionalFlag(string flagValue, string flagName, string search, int points, bool mandatory = true, bool addAddtionalPointsIfExact = false)
        {
            if (string.IsNullOrEmpty(flagValue))
            {
                return 0;
            }

            try
            {
                if (string.IsNullOrEmpty(search))
                {
                    return mandatory == true ? kCommandLineNotMatchPoints : 0;
                }

                if (flagValue.StartsWith(kRegexPrefix))
                {
                    var regexPattern = flagValue.Split(new[] { kRegexPrefix }, StringSplitOptions.None)[1];
                    var m = Regex.Match(search, $"{regexPattern}");
                    if (m.Success)
                    {
                        return points;
                    }
                }
                else
                {
                    if (addAddtionalPointsIfExact && search.Equals(flagValue, StringComparison.OrdinalIgnoreCase))
                    {
                        return points + 2;
                    }

                    if (search.IndexOf(flagValue, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        return points;
                    }
                }
            }
            catch (Exception arg)
            {
                s_Logger.LogErrorEx("Conditional command line " + flagName + " ", arg);
            }
            if (!mandatory)
            {
                return 0;
            }
            return kCommandLineNotMatchPoints;
        }


        /// <summary>
        /// Two games count as alike when control modes, cursor mode, renderers, injection decision
        /// and elevation are equal, and so is the support flag for this machine's OS. An OS version
        /// outside these branches always gives false, so equal top scores are then rejected.
        /// </summary>
        private static bool isHavingTheSameTweeks(GameInfo i_MatchedGame, GameInfo i_GameInfo)
        {
            var result = false;

            if (i_MatchedGame.ControlModes == i_GameInfo.ControlModes &&
                i_MatchedGame.CursorMode == i_GameInfo.CursorMode &&
                i_MatchedGame.GameRenderers == i_GameInfo.GameRenderers &&
                i_MatchedGame.InjectionDecision == i_GameInfo.InjectionDecision &&
                i_MatchedGame.RunElevated == i_GameInfo.RunElevated)
            {
                if ((OSInfoHelper.MachineOSVersion == OSInfoHelper.eOSVersion.Windows10OrNewer ||
                        OSInfoHelper.MachineOSVersion == OSInfoHelper.eOSVersion.Windows8IUp)
                    && i_MatchedGame.Win10Support == i_GameInfo.Win10Support)
                {
                    result = true;
                }
                else if (OSInfoHelper.MachineOSVersion == OSInfoHelper.eOSVersion.Windows7Up &&
                         i_MatchedGame.Win7Support == i_GameInfo.Win7Support)
                {
                    result = true;
                }
                else if (OSInfoHelper.MachineOSVersion == OSInfoHelper.eOSVersion.Windows8Up &&
                         i_MatchedGame.Win8Support == i_GameInfo.Win8Support)
                {
                    result = true;
                }
                else if (OSInfoHelper.MachineOSVersion == OSInfoHelper.eOSVersion.WindowsXPUp &&
                         i_MatchedGame.XPSupport == i_GameInfo.XPSupport)
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// A game without SupportedVersion is always allowed. Otherwise it is allowed only when
        /// VersionUtil.Compare(SupportedVersion, _shortVersion) is at most zero.
        /// </summary>
        public static bool IsGameSupportedOnCurrentVersion(GameInfo i_Info)
        {
            if (string.IsNullOrEmpty(i_Info.SupportedVersion))
            {
                return true;
            }

            var res = VersionUtil.Compare(i_Info.SupportedVersion, _shortVersion) <= 0;
            if (!res)
            {
                s_Logger.LogInfo("The game is not supported for this version of Ixnevia");
            }

            return res;
        }

        /// <summary>
        /// Linear search under _sync. Returns null for a null collection, a missing ID or any
        /// exception.
        /// </summary>
        public static GameInfo GetGameInfoByID(BOCDictionary<GameInfo> ManagedGames, int i_GameID)
        {
            try
            {
                if (ManagedGames == null)
                {
                    return null;
                }

                lock (_sync)
                {
                    return (from gameInfo in ManagedGames
                            where gameInfo.ID == i_GameID
                            select gameInfo).FirstOrDefault();
                }
            }
            catch (Exception e)
            {
                s_Logger.LogErrorEx("GetGameInfoByID error: " + i_GameID, e);
                return null;
            }
        }

        /// <summary>
        /// A SupportedScheme, when set, decides alone and skips the per-OS flags and
        /// UnsupportedScheme. Otherwise a NotSupported flag for the current OS rejects the game,
        /// and Windows8IUp uses the Windows 10 flag. An OS version not listed stays supported. A
        /// match against UnsupportedScheme then rejects it.
        /// </summary>
        private static bool currentOSSupportsMatchedGame(GameInfo i_MatchedGame)
        {
            var supportsOS = true;

            if (!string.IsNullOrEmpty(i_MatchedGame.SupportedScheme))
            {
                var schemeSupported = OSInfoHelper.IsMatchingOSSchemeList(i_MatchedGame.SupportedScheme);
                LogInfo(i_MatchedGame.GameTitle + " Is " + (schemeSupported ? "supported" : "NOT supported") + " by scheme: " + i_MatchedGame.SupportedScheme);
                return schemeSupported;
            }

            switch (OSInfoHelper.MachineOSVersion)
            {
                case OSInfoHelper.eOSVersion.WindowsXPUp:
                    if (i_MatchedGame.XPSupport == eGameConfigurations_OSSupport.NotSupported)
                    {
                        LogInfo(i_MatchedGame.GameTitle + " Is not supported on Windows XP");
                        supportsOS = false;
                    }
                    break;

                case OSInfoHelper.eOSVersion.Windows7Up:
                    if (i_MatchedGame.Win7Support == eGameConfigurations_OSSupport.NotSupported)
                    {
                        LogInfo(i_MatchedGame.GameTitle + " Is not supported on Windows Windows 7");
                        supportsOS = false;
                    }
                    break;

                case OSInfoHelper.eOSVersion.Windows8Up:
                    if (i_MatchedGame.Win8Support == eGameConfigurations_OSSupport.NotSupported)
                    {
                        LogInfo(i_MatchedGame.GameTitle + " Is not supported on Windows Windows 8");
                        supportsOS = false;
                    }
                    break;

                case OSInfoHelper.eOSVersion.Windows10OrNewer:
                case OSInfoHelper.eOSVersion.Windows8IUp:
                    if (i_MatchedGame.Win10Support == eGameConfigurations_OSSupport.NotSupported)
                    {
                        LogInfo(i_MatchedGame.GameTitle + " Is not supported on Windows Windows 10");
                        supportsOS = false;
                    }
                    break;
            }

            if (!supportsOS || string.IsNullOrEmpty(i_MatchedGame.UnsupportedScheme)) return supportsOS;

            if (!OSInfoHelper.IsMatchingOSSchemeList(i_MatchedGame.UnsupportedScheme)) return supportsOS;

            LogInfo(i_MatchedGame.GameTitle + " Is not supported by scheme: " + i_MatchedGame.UnsupportedScheme);
            return false;
        }

        #region Logger

        /// <summary>
        /// Skips logging when no logger was obtained.
        /// </summary>
        private static void LogInfo(string i_Message, params object[] i_Args)
        {
            if (s_Logger == null)
            {
                return;
            }
            s_Logger.LogInfo(i_Message, i_Args);
        }

        /// <summary>
        /// Also skips when verbose logging is off, so callers may pass arguments without checking
        /// first.
        /// </summary>
        private static void LogVerbose(string i_Message, params object[] i_Args)
        {
            if (s_Logger == null || s_Logger.LogVerboseEnabled == false)
            {
                return;
            }
            s_Logger.LogVerbose(i_Message, i_Args);
        }

        /// <summary>
        /// Reads the value directly, and falls back to the Wow6432Node path when the read returns
        /// null or throws.
        /// </summary>
        internal static object GetRegKeyValueSafe(string registryKey, string registryValue)
        {
            try
            {
                var currRegKeyVal = Registry.GetValue(registryKey, registryValue, null);
                if (currRegKeyVal != null)
                {
                    return currRegKeyVal;
                }

                return GetRegKeyValueSafeWow64(registryKey, registryValue);
            }
            catch
            {
                return GetRegKeyValueSafeWow64(registryKey, registryValue);
            }
        }

        /// <summary>
        /// Only keys containing HKEY_LOCAL_MACHINE\SOFTWARE\ in that exact casing are redirected.
        /// For example, HKEY_LOCAL_MACHINE\SOFTWARE\Vendor\App becomes
        /// HKEY_LOCAL_MACHINE\Software\Wow6432Node\Vendor\App. Any other key or error gives null.
        /// </summary>
        private static object GetRegKeyValueSafeWow64(string registryKey, string registryValue)
        {
            try
            {
                var registryKeyStart = @"HKEY_LOCAL_MACHINE\SOFTWARE\";
                if (!registryKey.Contains(registryKeyStart))
                {
                    return null;
                }
                var registryKeyWow64 = registryKey.Replace(@"HKEY_LOCAL_MACHINE\SOFTWARE\", @"HKEY_LOCAL_MACHINE\Software\Wow6432Node\");
                var currRegKeyVal = Registry.GetValue(registryKeyWow64, registryValue, null);
                return currRegKeyVal;
            }
            catch
            {
                return null;
            }
        }

        #endregion Logger

        private static bool GameInfoProcessTest_OOPOverlay(GameInfo gameInfo, ProcessNotificationInfo processNotificationInfo)
        {
            // If the game is out of process and the helper has detected a potential helper
            return gameInfo.OOPO && processNotificationInfo.HelperDetection;
        }

        /// <summary>
        /// Rebuilds the list when the last fetch was at least 10 seconds ago and returns the cached
        /// list itself, so callers share one instance. A null cache gives a new empty list.
        /// </summary>
        public static List<string> PossibleSteamLibraries
        {
            get
            {
                lock (_sync)
                {
                    if ((DateTime.Now - s_TimeFetchedSteamLibraries).TotalSeconds >= 10)
                    {
                        s_TimeFetchedSteamLibraries = DateTime.Now;
                        s_PossibleSteamLibraries = GetAllPossibleSteamLibraries();
                    }
                }

                if (s_PossibleSteamLibraries == null)
                {
                    return new List<string>();
                }
                return s_PossibleSteamLibraries;
            }
        }

        /// <summary>
        /// Takes SteamPath from HKCU, trims quotes and adds it if the folder exists. It then scans
        /// steamapps\libraryfolders.vdf and adds each existing folder not already listed. A missing
        /// root or file ends the scan early, and any exception gives an empty list.
        /// </summary>
        private static List<string> GetAllPossibleSteamLibraries()
        {
            try
            {
                var result = new List<string>();

                string path = null;
                // Registry.GetValue returns the given default only when the key exists but the
                // value does not. A missing key gives null and ends the scan.
                var steamRegistryPath = Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\Valve\Steam", "SteamPath", @"c:\program files (x86)\steam") as string;
                if (steamRegistryPath != null)
                {
                    path = steamRegistryPath.Trim('\"');
                }

                if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
                {
                    return result;
                }

                result.Add(path);

                var oldFile = Path.Combine(path, @"steamapps" + Path.DirectorySeparatorChar + "libraryfolders.vdf");
                if (!File.Exists(oldFile))
                {
                    return result;
                }

                foreach (var lineInFile in File.ReadAllLines(oldFile))
                {
                    // A line such as a tab, "1", two tabs and then "D:\\Games\\Steam" in quotes
                    // splits at the double tab. Cleaning the second piece yields D:\Games\Steam.
                    var lineSplit = lineInFile.Split(new[] { "\t\t" }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var split in lineSplit)
                    {
                        // Strips quotes, braces, tabs and newlines and collapses doubled
                        // backslashes. Only pieces that then name an existing directory are kept,
                        // and the duplicate check is case-sensitive.
                        var splitCopy = split.Replace("\"", "").Replace("}", "").Replace("\n", "").Replace("\t", "").Replace("\\\\", "\\");
                        if (Directory.Exists(splitCopy) && !result.Contains(splitCopy))
                        {
                            result.Add(splitCopy);
                        }
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                s_Logger.LogError("Error while trying to get stream libraries: ", ex);
                return new List<string>();
            }
        }

    }
}
