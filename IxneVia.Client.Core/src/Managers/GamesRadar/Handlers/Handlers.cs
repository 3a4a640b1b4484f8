/*
 * Holds the five scorers that the games radar sums for each new process; each returns 1 on its
 * first match and 0 otherwise. They look at different signals: where the executable runs from,
 * which parent process launched it, which modules it loaded, the Unreal shipping file-name suffix
 * and known cheat-engine modules. The module, launcher-name and cheat checks take their pattern
 * lists from GamesRadarConfig, so a missing list turns that check off. Several of them catch their
 * own lookup errors and score 0 rather than throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.BL;
using IxneVia.Client.BL.OverlayAdapters;
using IxneVia.Client.BL.Managers.Games;
using IxneVia.Client.Core.RemoteConfiguration;
using System.Diagnostics;

namespace IxneVia.Client.Core.Managers.GamesRadar.Handlers
{
    sealed class SteamFolderHandler : IGamesRadarProcessHandler
    {
        private List<string> _steamFolders;
        /// <summary>
        /// Built lazily on first use from the known Steam library paths, with forward slashes
        /// turned into backslashes so the comparison uses backslash separators; the list is then
        /// reused for every later process.
        /// </summary>
        private List<string> GetStreamFolders
        {
            get
            {
                if (_steamFolders != null)
                    return _steamFolders;

                var folders = new List<string>();
                foreach (var folder in GameInjectionScoringHelper.PossibleSteamLibraries)
                {
                    folders.Add(folder.Replace('/','\\'));
                }

                _steamFolders = folders;
                return _steamFolders;
            }
        }

        public int ScoreProcess(OWProcessInfo info, GamesRadarConfig config, ILogger logger)
        {
            try
            {
                foreach (var folder in this.GetStreamFolders)
                {
                    // A case-insensitive substring test on info.Name, so any name containing a
                    // library folder counts, however deep the executable lies under it.
                    if (info.Name.IndexOf(folder, StringComparison.OrdinalIgnoreCase) != -1)
                    {
                        logger.LogVerboseFormat("Process |{0}:{1}| running from steam folder", info.ID, info.Name);
                        return 1;
                    }
                }
            }
            catch (Exception e)
            {
                // A failure while testing is logged and scores 0 instead of reaching the radar.
                logger.LogVerboseFormatEx(e, "Process |{0}:{1}| testing steam folder error", info.ID, info.Name);
            }

            return 0;
        }
    }
    sealed class LauncherHandler : IGamesRadarProcessHandler
    {
        public int ScoreProcess(OWProcessInfo info, GamesRadarConfig config, ILogger logger)
        {
            var score = 0;
            // ParentPID is an array of parent process ids; without it there is nothing to score.
            if (info.ParentPID == null)
                return score;

            var ppidLength = info.ParentPID.Length;
            for (var index = 0; index < ppidLength; index++)
            {
                var ppid = info.ParentPID[index];
                // A zero id ends the list, so entries after it are ignored. Example: {1234, 0,
                // 999} checks only 1234.
                if (ppid == 0)
                    break;

                // Launchers the games manager already knows are tried first; any hit adds 1 and
                // stops the walk, so this handler never returns more than 1.
                var launcher = LoginSession.Instance.GamesManager.GetLauncher(ppid);
                if (launcher != null)
                {
                    logger.LogVerboseFormat("Process |{0}:{1}| has known launcher: {2}", info.ID, info.Name, launcher.title);
                    score += 1;
                    break;
                }
                else
                {
                    if (config.Launchers != null)
                    {
                        // Only when the config has launchers, the parent's live process name is
                        // read, lower-cased, and looked up in LauncherSet; a parent that has
                        // exited gives an empty name and no match.
                        var lancherName = GetProccessNameById((int)ppid);
                        if (!string.IsNullOrEmpty(lancherName))
                        {
                            if (config.LauncherSet.Contains(lancherName))
                            {
                                logger.LogVerbose($"Process |{info.ID}:{info.Name}| has match launcher: {lancherName}");
                                score += 1;
                                break;
                            }
                        }
                    }
                }
            }

            return score;
        }

        private string GetProccessNameById(int ppid)
        {
            try
            {
                // GetProcessById throws when no process has that id; the catch turns that and any
                // other error into an empty name.
                using (var proccess = Process.GetProcessById(ppid))
                {
                    if (proccess == null)
                        return string.Empty;

                    return proccess.ProcessName.ToLower();
                }
            }
            catch
            {
                return string.Empty;
            }
        }
    }

    sealed class KnownMoudlesHandler : IGamesRadarProcessHandler
    {
        public int ScoreProcess(OWProcessInfo info, GamesRadarConfig config, ILogger logger)
        {
            if (config.Engines == null)
                return 0;
            if (info.Modules == null)
                return 0;
            // Modules is one ';'-separated string of loaded module names.
            var modules = info.Modules.Split(new char[] {';'});
            if (modules == null)
                return 0;
            if (modules.Length == 0)
                return 0;

            foreach (var engine in config.Engines)
            {
                // Each engine entry is a '*'-separated list of patterns, and it matches only when
                // every pattern is found, case-insensitively, inside some module, not necessarily
                // the same one. Example: "unity*mono" against "UnityPlayer.dll;mono-2.0.dll"
                // counts 2 of 2 and scores 1.
                var delimitier = engine.Split(new char[] {'*'});
                var matches = 0;
                foreach (var pattern in delimitier)
                {
                    if (!string.IsNullOrEmpty(modules.FirstOrDefault(x => x.IndexOf(pattern, StringComparison.OrdinalIgnoreCase) >= 0)))
                        matches += 1;
                }

                // The first fully matching engine entry scores 1; later entries are not checked.
                if (matches == delimitier.Length)
                    return 1;
            }

            return 0;
        }
    }

    sealed class GameEngineHandler : IGamesRadarProcessHandler
    {
        public int ScoreProcess(OWProcessInfo info, GamesRadarConfig config, ILogger logger)
        {
            // File names with the Unreal shipping suffix, such as "MyGame-Win64-Shipping.exe",
            // score 1 whatever their case.
            if (info.FileName.IndexOf("-win64-shipping.exe", StringComparison.CurrentCultureIgnoreCase) >= 0)
            {
                logger.LogVerbose($"Process |{info.ID}:{info.Name}| detect as Unreal 64 process");
                return 1;                
            }

            if (info.FileName.IndexOf("-win32-shipping.exe", StringComparison.CurrentCultureIgnoreCase) >= 0)
            {
                logger.LogVerbose($"Process |{info.ID}:{info.Name}| detect as Unreal 32 process");
                return 1;
            }

            return 0;
        }
    }

    sealed class CheatenginsHandler : IGamesRadarProcessHandler
    {
        public int ScoreProcess(OWProcessInfo info, GamesRadarConfig config, ILogger logger)
        {
            try
            {
                if (config.CheatEngines == null)
                    return 0;

                foreach (var modulePattern in config.CheatEngines)
                {
                    // Unlike the engine check, each pattern is searched in the raw Modules string,
                    // so a match may span a ';' boundary; a null Modules throws and the catch
                    // below yields 0.
                    if (info.Modules.IndexOf(modulePattern, StringComparison.OrdinalIgnoreCase) != -1)
                    {
                        logger.LogVerbose($"Process |{info.ID}:{info.Name}| detect cheat engine |{modulePattern}|");
                        return 1;
                    }
                }
            }
            catch { }

            return 0;
        }
    }
}
