/*
 * Works out whether the game described by a GameInfo is installed, and whether a running process
 * belongs to it, by reading folder paths out of registry values and checking them on disk. The
 * public entry points first expand the launcher key, where a leading HKEY_ANY becomes one
 * HKEY_CURRENT_USER form and one HKEY_LOCAL_MACHINE form. They pair each expanded key with each
 * detect-dir key and call a per-pair worker until one of them reports a match. Registry reads go
 * through GameInjectionScoringHelper.GetRegKeyValueSafe. Steam paths are also checked against
 * GameInjectionScoringHelper.PossibleSteamLibraries. DoGameInfoProcessTestF also marks the
 * GameInfo it is given as a Steam game when the registry path contains "steam".
 */
using System.IO;
using System.Collections.Generic;
using System.Linq;
using IxneVia.BL.Interfaces.Games;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.Utils;
using System.ServiceProcess;

namespace IxneVia.Client.BL.Managers.Games
{
    using System;

    /// <summary>
    /// Holds no state of its own beyond the logger; everything comes from the GameInfo and keys
    /// passed in, and the only write back is GameInfo.IsSteamGame.
    /// </summary>
    internal static class GameDetectionHelper
    {
        static readonly ILogger s_Logger = LogHelper.GetLogger(false);

        /// <summary>
        /// A launcher key that starts with this token means "look in either hive";
        /// ParseLauncherDirectoryRegistryKey swaps it for the two concrete hive names.
        /// </summary>
        const string kSreachAnyHKEYTokken = "HKEY_ANY";

        /// <summary>
        /// Tries every pair of expanded launcher key and detect-dir key and returns true with the
        /// outputs of the first pair DoIsGameInstalled accepts; e.g. "HKEY_ANY\Software\G\Dir" with
        /// two DetectDirKeys makes up to 2 × 2 = 4 attempts, current-user ones first.
        /// </summary>
        public static bool IsGameInstalled(GameInfo gameInfo, string launhcerGameKey, out string o_GameLauncherPath, out string o_GameLauncherParams, out string o_GameProcessPath)
        {
            // Out parameters must be set before any return, including the catch; each
            // DoIsGameInstalled call resets them again, so on false they hold what the last
            // attempt left, which can be a launcher path without a process path.
            o_GameProcessPath = o_GameLauncherParams = o_GameLauncherPath = string.Empty;

            try
            {
                // An empty key gives a single empty entry, so the loop still runs once;
                // DoIsGameInstalled then finds no launcher directory and fails.
                var launhcerGameKeys = ParseLauncherDirectoryRegistryKey(launhcerGameKey);
                // Never empty: holds one empty entry when the game has no detect-dir keys, so the
                // process folder falls back to the launcher directory.
                var gameInfoDetectDirlist = GetGameInfoDetectDirlist(gameInfo);

                foreach (var lak in launhcerGameKeys)
                {
                    foreach (var dir in gameInfoDetectDirlist)
                    {
                        if (DoIsGameInstalled(gameInfo, lak, dir, out o_GameLauncherPath, out o_GameLauncherParams, out o_GameProcessPath))
                            return true;
                    }
                }
            }
            catch
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Leaves the search to GameDiscoverer, whose constructor fills the process path through
        /// its out parameter; any exception it throws becomes false.
        /// </summary>
        public static bool IsInstalledByGameStore(GameInfo gameInfo, out string o_GameProcessPath)
        {
            o_GameProcessPath = string.Empty;

            try
            {
                GameDiscoverer gameDiscoverer = new GameDiscoverer(gameInfo,out o_GameProcessPath);
                return gameDiscoverer.Found;
            }
            catch (Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// Reads the launcher directory from the launcher key's value and the process folder from
        /// the detect-dir key's value, using the launcher directory when the latter is missing. A
        /// launcher directory that exists, directly or as the parent of the value, is required. The
        /// first LuancherNames entry found there fills the launcher outputs, but true is returned
        /// only when one of ProcessNames resolves to an existing file.
        /// </summary>
        private static bool DoIsGameInstalled(GameInfo gameInfo, string launhcerGameKey, string detectDirKey, out string o_GameLauncherPath, out string o_GameLauncherParams, out string o_GameProcessPath)
        {
            o_GameProcessPath = o_GameLauncherParams = o_GameLauncherPath = string.Empty;
            string ls_Base64 = "";
            String launcherDirectory = string.Empty;

            try
            {
                if (!string.IsNullOrEmpty(launhcerGameKey))
                {
                    // The key is split like a file path:
                    // "HKEY_LOCAL_MACHINE\Software\G\InstallDir" gives registry key
                    // "HKEY_LOCAL_MACHINE\Software\G" and value name "InstallDir".
                    String ls_RegPath = Path.GetDirectoryName(launhcerGameKey);
                    String ls_RegKeyName = Path.GetFileName(launhcerGameKey);

#pragma warning disable S1481 // Unused local variables should be removed
                    // The "as String" cast turns a non-string registry value into null, which is
                    // then treated like a missing value.
                    ls_Base64 = GameInjectionScoringHelper.GetRegKeyValueSafe(ls_RegPath, ls_RegKeyName) as String;


#pragma warning restore S1481 // Unused local variables should be removed

                    if (!string.IsNullOrEmpty(ls_Base64))
                    {
                        // Strips surrounding double quotes, e.g. "\"C:\Games\G\"" becomes
                        // C:\Games\G, so the Directory.Exists and Path calls below see a plain
                        // path.
                        launcherDirectory = ls_Base64.Trim(new char[] { '"' });
                    }

                }

                String ls_PaTH = string.Empty;


                if (!string.IsNullOrEmpty(detectDirKey))
                {
                    String ls_RegPath = Path.GetDirectoryName(detectDirKey);
                    String ls_RegKeyName = Path.GetFileName(detectDirKey);


                    // ls_Base64 is reused here; the launcher value was already copied into
                    // launcherDirectory, so overwriting it is harmless.
                    ls_Base64 = GameInjectionScoringHelper.GetRegKeyValueSafe(ls_RegPath, ls_RegKeyName) as String;
                    if (!string.IsNullOrEmpty(ls_Base64))
                    {
                        ls_PaTH = ls_Base64.Trim(new char[] { '"' });
                    }
                }

                if (string.IsNullOrEmpty(ls_PaTH))
                    ls_PaTH = launcherDirectory;

                if (LogHelper.LogVerboseEnabled)
                {
                    s_Logger.LogVerboseFormat("launcherDirectory: {0} \n processDirectory: {1}", launcherDirectory, ls_PaTH);
                }

                // A detect-dir value alone is never enough: without a launcher directory the
                // method fails even if the process folder is known.
                if (string.IsNullOrEmpty(launcherDirectory)  || string.IsNullOrEmpty(ls_PaTH))
                    return false;
                // The value may name the launcher file rather than its folder, e.g.
                // C:\Games\G\launch.exe, so its parent C:\Games\G is tried instead.
                if (!Directory.Exists(launcherDirectory))
                {
                    try
                    {
                        // If GetDirectoryName throws, the value stays unchanged and the existence
                        // check below rejects it.
                        launcherDirectory = Path.GetDirectoryName(launcherDirectory);

                    }
                    catch (Exception exc)
                    {
                        if (LogHelper.LogVerboseEnabled)
                        {
                            s_Logger.LogVerboseFormatEx(exc, "Unable to GetDirectoryName for: {0} ", launcherDirectory);
                        }
                    }

                }
                if (LogHelper.LogVerboseEnabled)
                {
                    s_Logger.LogVerboseFormat("launcherDirectory after fixing: {0}", launcherDirectory);
                }
                if (!Directory.Exists(launcherDirectory))
                {
                    if (LogHelper.LogVerboseEnabled)
                    {
                        s_Logger.LogVerboseFormat("Unable to locate launcher directory: {0}",  launcherDirectory);
                    }
                    return false;
                }

                bool luncherFound = false;

                // The first existing launcher name wins; when none exists the launcher outputs
                // stay empty but the process search still goes on.
                if (gameInfo.LuancherNames != null)
                {
                    foreach (string luncherName in gameInfo.LuancherNames)
                    {
                        string path = Path.Combine(launcherDirectory, luncherName);
                        if (File.Exists(path))
                        {
                            o_GameLauncherPath = path;
                            o_GameLauncherParams = gameInfo.LaunchParams;
                            luncherFound = true;
                            break;
                        }
                    }
                }
                if (LogHelper.LogVerboseEnabled)
                {
                    if (!luncherFound)
                        s_Logger.LogVerboseFormat("No Luncher found! {0}", gameInfo.LuancherNames);

                    s_Logger.LogVerboseFormat("launcherFound: {0}", o_GameLauncherPath);
                }

                // Without process names nothing can confirm the install, so the result is false
                // even when a launcher was found and its outputs were already set.
                if ((gameInfo?.ProcessNames == null) || (gameInfo.ProcessNames.Length == 0))
                {
                    // nothing to do
                    return false;
                }

                // As with the launcher value, a process value naming a file is replaced by its
                // parent folder.
                if (!Directory.Exists(ls_PaTH))
                {
                    ls_PaTH = Path.GetDirectoryName(ls_PaTH);
                }

                try
                {
                    foreach (string processName in gameInfo.ProcessNames)
                    {
                        String potentialProcessName = "";

                        // An asterisk marks a version-numbered subfolder, e.g.
                        // "Game\*\Bin\game.exe" is looked up under every folder inside
                        // ls_PaTH\Game.
                        if (processName.Contains("*"))
                        {
                            potentialProcessName = findProcessInPathContaintingAsterix(ls_PaTH, processName);
                        }
                        else
                        {
                            potentialProcessName = Path.Combine(ls_PaTH, processName);
                        }                            

                        if (LogHelper.LogVerboseEnabled)
                        {
                            s_Logger.LogVerboseFormat("Searching for process in:{0}", potentialProcessName);
                        }

                        // Second try with only the file name directly in the process folder, e.g.
                        // "Bin\game.exe" becomes ls_PaTH\game.exe; this also catches the empty
                        // result of the asterisk search.
                        if (!File.Exists(potentialProcessName))
                        {
                            string processFileOnly = Path.GetFileName(processName);
                            potentialProcessName = Path.Combine(ls_PaTH, processFileOnly);
                            if (LogHelper.LogVerboseEnabled)
                            {
                                s_Logger.LogVerboseFormat("Searching for process in: {0}", potentialProcessName);
                            }
                        }

						// For now only steam support!
                        if (!File.Exists(potentialProcessName))
                        {
                            // The Steam library search runs only when the path built so far
                            // contains "steam" in any case, which in practice means the registry
                            // folder sits under a Steam install.
                            if (potentialProcessName.ToLower().Contains("steam"))
                            {
                                potentialProcessName = FindInSteamLibraries(processName, potentialProcessName);
                            }
                        }

                        // The first process name that resolves to an existing file wins; the
                        // remaining names are not tried.
                        if (File.Exists(potentialProcessName))
                        {
                            o_GameProcessPath = potentialProcessName;                            
                            if (LogHelper.LogVerboseEnabled)
                            {
                                s_Logger.LogVerboseFormat("Process found in:{0}", potentialProcessName);
                            }

                            return true;

                        }
                    }
                }
                catch (Exception)
                {
                    // Any exception ends the whole name loop, and the method falls through to
                    // return false.
                    if (LogHelper.LogVerboseEnabled)
                    {
                        s_Logger.LogVerboseFormat("Unable to locate game process for: {0}", gameInfo.GameTitle);

                    }
                }

            }
            catch (Exception exc)
            {
                if (LogHelper.LogVerboseEnabled)
                {
                    s_Logger.LogVerboseFormatEx(exc, "Unable to detect installed game - {0}}", gameInfo.GameTitle);

                }
            }

            return false;
        }

        /// <summary>
        /// looking for exe in all the subfolders of a specific path.
        /// game version subfolders.
        /// </summary>
        /// <param name="path">the path that contains the game folder</param>
        /// <param name="processName">process name containing an asterisk</param>
        private static String findProcessInPathContaintingAsterix(String path, String processName)
        {
            String processPath = String.Empty;
            // For "Game\*\Bin\game.exe" this gives dirs[0] = "Game\" and dirs[1] =
            // "\Bin\game.exe"; text after a second asterisk is ignored, and a name without one
            // returns empty.
            String[] dirs = processName.Split(new[] { '*' });  // split to exe directory sub folder and game folder version sub folder
            String exeDir = dirs[0];

            String processNoDir = string.Empty;
            if (dirs.Length > 1)
            {
                processNoDir = dirs[1];

                String gamePath = Path.Combine(path, exeDir);
                if (!Directory.Exists(gamePath))
                {
                    return processPath;
                }

                foreach (var gameVersionDir in Directory.GetDirectories(gamePath))
                {
                    // Cuts the remainder down to its folder, so "\Bin\game.exe" becomes "\Bin".
                    if(processNoDir.ToLower().Contains("exe"))
                        processNoDir = Path.GetDirectoryName(processNoDir);

                    // Plain concatenation because the remainder starts with a backslash;
                    // Path.Combine would treat "\Bin" as rooted and drop the version folder. E.g.
                    // "C:\G\Game\1.2" + "\Bin" gives "C:\G\Game\1.2\Bin".
                    String fullPath = gameVersionDir + processNoDir.ToString();  //subProcessPath has \ at the beginning
                    if (Directory.Exists(fullPath))
                    {
                        if (LogHelper.LogVerboseEnabled)
                        {
                            s_Logger.LogVerboseFormat("Found path: {0}", fullPath);
                        }

                        // The file name comes from the whole pattern, so the example yields
                        // C:\G\Game\1.2\Bin\game.exe; the first version folder holding it ends the
                        // loop.
                        String potentialProcessName = Path.Combine(fullPath, Path.GetFileName(processName));

                        if (File.Exists(potentialProcessName))
                        {
                            processPath = potentialProcessName;
                            break;
                        }
                        else
                        {
                            if (LogHelper.LogVerboseEnabled)
                            {
                                s_Logger.LogVerboseFormat("potentialProcessName: {0}", potentialProcessName);
                            }

                        }

                    }

                }
            }
            // Empty when no version folder holds the file; the caller's File.Exists check then
            // fails and it falls back to the bare file name.
            return processPath;
        }

        /// <summary>
        /// Tries the name under each known Steam library in order and returns the first existing
        /// match; when none exists the caller's path comes back unchanged.
        /// </summary>
        private static string FindInSteamLibraries(string processName, string processPath)
        {
            foreach (var lib in GameInjectionScoringHelper.PossibleSteamLibraries)
            {
                // The asterisk is replaced by the Steam "common" folder, e.g. "*\Game\game.exe"
                // under library L becomes L\common\Game\game.exe.
                var candidatePath = Path.Combine(lib, processName.Replace("*", "common"));
                if (File.Exists(candidatePath))
                {
                    processPath = candidatePath;
                    break;
                }
            }
            return processPath;
        }


        /// <summary>
        /// True when the launcher path read from the registry, or its parent, equals the running
        /// launcher's folder lowercased. The comparison ignores case on both sides.
        /// </summary>
        public static bool GameInfoProcessTestE(GameInfo gameInfo, string processLocation, ProcessNotificationInfo currentProcessLauncherInfo, string launhcerGameKey)
        {
            // Check if process directory paths are the same?
            bool processFound = false;

            try
            {
                // Expanded as in IsGameInstalled, so with HKEY_ANY the current-user value is
                // compared first.
                var launhcerGameKeys = ParseLauncherDirectoryRegistryKey(launhcerGameKey);
                foreach (var lak in launhcerGameKeys)
                {
                    String launcherOrProcessPath = String.Empty;
                    if (!string.IsNullOrEmpty(lak))
                    {
                        // The last backslash-separated segment is the value name and the rest is
                        // the key, e.g. "HKEY_CURRENT_USER\Software\L\Path" reads value "Path"
                        // under "...\L"; a key with no backslash gives an empty value name.
                        String dirKey = Path.GetDirectoryName(FileUtils.RemoveInvalidPrefix(lak));
                        var splitedLauncherGameKey = lak.Split(new[] { '\\' });
                        var valueName = splitedLauncherGameKey.Length > 1 ? splitedLauncherGameKey[splitedLauncherGameKey.Length - 1] : "";

                        launcherOrProcessPath = FileUtils.RemoveInvalidPrefix(GameInjectionScoringHelper.GetRegKeyValueSafe(dirKey, valueName) as String);
                    }

                    // Needs both a registry value and a running-launcher record; otherwise this
                    // key is skipped.
                    if (!string.IsNullOrEmpty(launcherOrProcessPath) && currentProcessLauncherInfo != null)
                    {
                        if (LogHelper.LogVerboseEnabled)
                        {
                            s_Logger.LogVerboseFormat(
                            "Checking LauncherDirectoryRegistryKey for game: {0} ({1}) Folder from registry:\n {2} - Launcher location from registry\n {3}- Launcher process location",
                            gameInfo.GameTitle,
                            gameInfo.ID,
                              Path.GetFullPath(launcherOrProcessPath),
                            currentProcessLauncherInfo.Folder.ToLower());
                        }

                        // The first comparison matches when the value names the launcher file and
                        // the second when the value is the folder itself.
                        if (string.Equals(Path.GetDirectoryName(launcherOrProcessPath), currentProcessLauncherInfo.Folder.ToLower(), StringComparison.OrdinalIgnoreCase) || string.Equals(Path.GetFullPath(launcherOrProcessPath), currentProcessLauncherInfo.Folder.ToLower(), StringComparison.OrdinalIgnoreCase))
                        {
                            return true;
                        }
                    }
                }

            }
            catch (Exception exc)
            {
                s_Logger.LogVerboseFormatEx(exc, "Unable to check of installed folder at registry for registry key: {0}", gameInfo.LauncherDirectoryRegistryKey);
            }


            // Reached only when no expanded key matched or an exception was logged, so the result
            // is false.
            return processFound;
        }


        /// <summary>
        /// Turns a launcher key into the list of concrete keys to try: e.g.
        /// "HKEY_ANY\Software\G\Dir" becomes "HKEY_CURRENT_USER\Software\G\Dir" then
        /// "HKEY_LOCAL_MACHINE\Software\G\Dir". Other keys come back unchanged in a one-element
        /// array. The prefix test is case-sensitive.
        /// </summary>
        private static String[] ParseLauncherDirectoryRegistryKey(string launhcerGameKey)
        {
            if (String.IsNullOrEmpty(launhcerGameKey))
            {
                // A single empty entry instead of an empty array keeps callers' loops running
                // once.
                return new String[] { string.Empty };
            }

            if (!launhcerGameKey.StartsWith(kSreachAnyHKEYTokken))
            {
                return new String[] { launhcerGameKey };
            }

            // The remainder keeps its leading backslash, so the hive names are joined without
            // adding a separator.
            String registryPath = launhcerGameKey.Substring(kSreachAnyHKEYTokken.Length, launhcerGameKey.Length - kSreachAnyHKEYTokken.Length);
            return new String[] { "HKEY_CURRENT_USER" + registryPath, "HKEY_LOCAL_MACHINE" + registryPath };
        }

        /// <summary>
        /// Same key pairing as IsGameInstalled, but checks a running process path against the
        /// registry folders through DoGameInfoProcessTestF; processLocation is taken as the
        /// executable's path, and its folder is what is compared.
        /// </summary>
        public static bool GameInfoProcessTestF(GameInfo gameInfo, string processLocation, string launhcerGameKey)
        {
            try
            {
                var launhcerGameKeys = ParseLauncherDirectoryRegistryKey(launhcerGameKey);
                List<String> gameInfoDetectDirlist = GetGameInfoDetectDirlist(gameInfo);

                foreach (var lak in launhcerGameKeys)
                {
                    foreach (var dir in gameInfoDetectDirlist)
                    {
                        if (DoGameInfoProcessTestF(gameInfo, dir, processLocation, lak))
                            return true;
                    }
                }
            }
            catch
            {
                return false;
            }


            return false;
        }

        /// <summary>
        /// Collects DetectDirKeys first, then the single DetectDirKey, keeping duplicates. It never
        /// returns an empty list: if gameInfo is null, the exception is caught and the finally
        /// block adds the empty entry to the same list object being returned.
        /// </summary>
        private static List<String> GetGameInfoDetectDirlist(GameInfo gameInfo)
        {
            List<string> list = new List<String>();
            try
            {
                if (gameInfo.DetectDirKeys != null && gameInfo.DetectDirKeys.Length > 0)
                    list.AddRange(gameInfo.DetectDirKeys);
                if (!string.IsNullOrEmpty(gameInfo.DetectDirKey))
                    list.Add(gameInfo.DetectDirKey);
                if (list.Count == 0)
                    list.Add(string.Empty);
                return list;
            }
            catch
            {
                return list;
            }
            finally
            {
                if (list.Count == 0)
                    list.Add(string.Empty);
            }
        }

        /// <summary>
        /// Sets processFound through up to two separate checks: a Steam or plain-folder comparison
        /// built from the registry path, then a final detect-dir check that can only turn it true.
        /// Any exception keeps whatever was found before it.
        /// </summary>
        private static bool DoGameInfoProcessTestF(GameInfo gameInfo, string detectedDirKey, string processLocation, string launhcerGameKey)
        {
            bool processFound = false;

            try
            {
                String launcherOrProcessPath = String.Empty;
                String processFragmentDirectory = string.Empty;
                if (!string.IsNullOrEmpty(launhcerGameKey))
                {
                    var parentDir = Path.GetDirectoryName(FileUtils.RemoveInvalidPrefix(launhcerGameKey));
                    if (!string.IsNullOrEmpty(parentDir))
                    {
                        String[] steamRegistryValueNameArray = launhcerGameKey.Split(new[] { '\\' });
                        var steamRegistryValueName = steamRegistryValueNameArray.Length > 1 ? steamRegistryValueNameArray[steamRegistryValueNameArray.Length - 1] : "";

                        // The launcher key's value, kept in case there is no detect-dir key to
                        // read from.
                        processFragmentDirectory = GameInjectionScoringHelper.GetRegKeyValueSafe(parentDir, steamRegistryValueName) as String;
                    }
                }

                if (!string.IsNullOrEmpty(detectedDirKey))
                {
                    var parentDir = Path.GetDirectoryName(detectedDirKey);
                    if (!string.IsNullOrEmpty(parentDir))
                    {
                        String[] steamRegistryValueNameArray = detectedDirKey.Split(new[] { '\\' });
                        var steamRegistryValueName = steamRegistryValueNameArray.Length > 1 ? steamRegistryValueNameArray[steamRegistryValueNameArray.Length - 1] : "";


                        launcherOrProcessPath = GameInjectionScoringHelper.GetRegKeyValueSafe(parentDir, steamRegistryValueName) as String;
                    }
                }
                else
                {
                    // Only a missing detect-dir key brings in the launcher value; a detect-dir key
                    // whose value is empty leaves the path empty and skips the comparisons below.
                    launcherOrProcessPath = processFragmentDirectory; //just use the location found at the registry file
                }

                if (!string.IsNullOrEmpty(launcherOrProcessPath) && !string.IsNullOrEmpty(launhcerGameKey))
                {

                    // Lowercased so the "steam" test and the later string comparisons against the
                    // lowercased process folder ignore case.
                    launcherOrProcessPath = FileUtils.RemoveInvalidPrefix(launcherOrProcessPath.ToLower());
                    if (launcherOrProcessPath.Contains("steam"))
                    {
                        //Regular process location: C:\Program Files (x86)\Steam\SteamApps\common\ARK\ShooterGame\Binaries\Win64 ...contains steam directory
                        gameInfo.IsSteamGame = true;
                        // The Steam search ignores launcherOrProcessPath and tests the library
                        // folders instead; IsSteamGame stays set on the shared GameInfo whatever
                        // it returns.
                        processFound = searchSteamRegistryRecord(gameInfo, processLocation);                        
                    }
                    else
                    {
                        if (s_Logger.LogVerboseEnabled)
                        {
                            s_Logger.LogVerboseFormat(
                            "Checking LauncherDirectoryRegistryKey for game: {0} ({1}) Folder from registry:\n {2} - Registry location \n {3} - Process location",
                            gameInfo.GameTitle,
                            gameInfo.ID,
                            Path.GetFullPath(FileUtils.RemoveInvalidPrefix(launcherOrProcessPath)),
                            Path.GetDirectoryName(FileUtils.RemoveInvalidPrefix(processLocation)).ToLower());
                        }

                        // LuancherNames is used only when ProcessNames is null; an empty
                        // ProcessNames array means no names are checked.
                        string[] proccessNames = gameInfo.ProcessNames ?? gameInfo.LuancherNames;
                        if (proccessNames != null && proccessNames.Length > 0)
                        {
                            string pLocationDir = Path.GetDirectoryName(processLocation).ToLower();
                            foreach (string pName in proccessNames)
                            {
                                // A name with a subfolder is placed under the registry folder,
                                // e.g. "c:\games\g" with "bin\g.exe" must give process folder
                                // "c:\games\g\bin".
                                if (pName.Contains('\\'))
                                {
                                    // "subdir\processname"
                                    if (Path.GetDirectoryName(Path.Combine(launcherOrProcessPath, pName)).ToLower() == pLocationDir)
                                    {
                                        processFound = true;
                                        break;
                                    }
                                }
                                else if (
                                    Path.GetDirectoryName(launcherOrProcessPath) == pLocationDir ||
                                    Path.GetFullPath(launcherOrProcessPath).ToLower() == pLocationDir
                                )
                                {
                                    processFound = true;
                                }
                            }
                        }
                    }
                }

                if (!string.IsNullOrEmpty(detectedDirKey))
                {
                    var parentDir = Path.GetDirectoryName(detectedDirKey);

                    // Reads the launcher key's value name under the detect-dir key's registry key,
                    // e.g. detect "HKEY_LOCAL_MACHINE\Software\G\Dir" with launcher "...\L\Exe"
                    // reads value "Exe" under "HKEY_LOCAL_MACHINE\Software\G".
                    if (launhcerGameKey != null)
                    {
                        var splitedLauncherGameKeys = launhcerGameKey.Split(new[] { '\\' });
                        var valueName = splitedLauncherGameKeys.Length > 1 ? splitedLauncherGameKeys[splitedLauncherGameKeys.Length - 1] : "";

                        var gameDirectoryPath = GameInjectionScoringHelper.GetRegKeyValueSafe(parentDir, valueName) as String;
                        // Matches when the folder of that value equals the process folder, both
                        // compared lowercased.
                        if (!string.IsNullOrEmpty(gameDirectoryPath) && Path.GetDirectoryName(gameDirectoryPath).ToLower() == Path.GetDirectoryName(processLocation.ToLower()))
                        {
                            processFound = true;
                        }
                    }

                }

            }
            catch (Exception exc)
            {
                if (LogHelper.LogVerboseEnabled)
                {
                    s_Logger.LogVerboseFormatEx(exc, "Unable to check of installed folder at registry for registry key: {0}", launhcerGameKey);
                }
            }

            return processFound;
        }

        /// <summary>
        /// For each process name such as "common\Game*\Bin\game.exe", checks every Steam library:
        /// it compares the process path with L\common\Game itself when that is a file, or with
        /// S\Bin\game.exe for each subfolder S of it. All comparisons are lowercased string
        /// equality. A null ProcessNames throws out of this method into the caller's catch.
        /// </summary>
        private static bool searchSteamRegistryRecord(GameInfo i_GameInfo, string i_ProcessLocation)
        {

            // Because the comparisons below are plain string equality, "C:\Steam\.\game.exe" is
            // reduced to "C:\Steam\game.exe" first.
            i_ProcessLocation = i_ProcessLocation.Replace("\\.\\", "\\");  // steam_api drm injection issue
            bool processFound = false;

            foreach (var processNameFromGenClass in i_GameInfo.ProcessNames)
            {
                try
                {
                    String[] dirs = processNameFromGenClass.Split(new[] { '*' });// split to steam dir first part and game path in the steam libary folder.

                    String steamGameDirName = dirs[0];  // first part is the game folder that steam installs games in
                    String processNoDir = string.Empty;
                    if (dirs.Length > 1)
                    {
                        // Drops the separator after the asterisk, so "\Bin\game.exe" becomes
                        // "Bin\game.exe"; a name ending in '*' makes Substring throw, which the
                        // catch below logs before moving to the next name.
                        processNoDir = dirs[1].Substring(1); // exe path without libaray path and steam game path
                    }
                    foreach (var libraryDirectory in GameInjectionScoringHelper.PossibleSteamLibraries)
                    {
                        String combined = Path.Combine(libraryDirectory, steamGameDirName);
                        if (LogHelper.LogVerboseEnabled)
                        {
                            s_Logger.LogVerboseFormat(
                            "Checking LauncherDirectoryRegistryKey for steam game: {0} ({1}) Folder of steam: {2}",
                            i_GameInfo.GameTitle,
                            i_GameInfo.ID, combined);

                        }
                        // If the path is the EXE file itself...
                        if (File.Exists(combined) &&
                            combined.ToLower() == i_ProcessLocation.ToLower())
                        {
                            processFound = true;
                            break;
                        }

                        // Else, check all the sub folders...
                        if (Directory.Exists(combined))
                        {
                            String[] subDirectories = Directory.GetDirectories(combined);

                            foreach (String directory in subDirectories)
                            {
                                try
                                {
                                    // Forward slashes become backslashes so the string comparison
                                    // lines up with Windows-style process paths.
                                    String process = directory.Replace("/", "\\");
                                    if (LogHelper.LogVerboseEnabled)
                                    {
                                        s_Logger.LogVerboseFormat(
                                            "{0}{1} From registry \n {2} - Process location",
                                            process,
                                            processNoDir,
                                            i_ProcessLocation);
                                    }
                                    if (Path.Combine(process, processNoDir).ToLower() == i_ProcessLocation.ToLower())
                                    {
                                        processFound = true;
                                        break;
                                    }
                                }
                                catch (Exception exc)
                                {
                                    s_Logger.LogWarning("Error while trying to find game process: ", exc);
                                }
                            }

                            // The two checks below carry a match out of the library loop and then
                            // the name loop.
                            if (processFound)
                                break;
                        }
                    }
                    if (processFound)
                        break;
                }
                catch (Exception exc)
                {
                    s_Logger.LogWarning("Error while trying to find game process: ", exc);
                }
            }
            return processFound;
        }
    }
}
