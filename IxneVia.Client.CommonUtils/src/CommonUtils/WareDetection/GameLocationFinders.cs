using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using IxneVia.Client.CommonUtils.Logging;
using Microsoft.Win32;

namespace IxneVia.Client.CommonUtils.WareDetection
{
    public class Game
    {
        public int Id { get; set; }
    }

    public enum GameDetectionHintType
    {
        EpicId,
        SteamId
    }

    /// <summary>
    /// The store's own id for a game: Epic's catalog item id or Steam's app id.
    /// </summary>
    public class GameDetectionHint
    {
        public string HintKey { get; set; }
        public GameDetectionHintType HintType { get; set; }
    }

    /// <summary>
    /// Finds where a game store installed a game, and the game's executable there.
    /// </summary>
    public interface IGameLocationFinder
    {
        bool Find(Game i_Game, GameDetectionHint i_Hint, string i_GameTitle, out string o_GameProcessPath);
    }

    /// <summary>
    /// Epic Games Store: the installations file and the per-game manifests, matched by catalog
    /// item id; the executable is the one Epic launches.
    /// </summary>
    public class EpicGameHintDiscoverer : IGameLocationFinder
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);
        private readonly string m_InstallationsFile;
        private readonly string m_ManifestsFolder;

        public EpicGameHintDiscoverer()
            : this(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Epic\UnrealEngineLauncher\LauncherInstalled.dat"),
                   Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Epic\EpicGamesLauncher\Data\Manifests"))
        {
        }

        public EpicGameHintDiscoverer(string i_InstallationsFile, string i_ManifestsFolder)
        {
            m_InstallationsFile = i_InstallationsFile;
            m_ManifestsFolder = i_ManifestsFolder;
        }

        public bool Find(Game i_Game, GameDetectionHint i_Hint, string i_GameTitle, out string o_GameProcessPath)
        {
            o_GameProcessPath = string.Empty;
            var installs = new List<EpicInstall>();
            try
            {
                if (File.Exists(m_InstallationsFile))
                {
                    installs.AddRange(EpicInstallsReader.ReadInstallationsFile(m_InstallationsFile));
                }
                if (Directory.Exists(m_ManifestsFolder))
                {
                    installs.AddRange(EpicInstallsReader.ReadManifestsFolder(m_ManifestsFolder));
                }
            }
            catch (Exception e)
            {
                s_Logger.LogWarningEx("Failed to read the Epic installations", e);
            }

            foreach (var install in installs.Where(i => string.Equals(i.CatalogItemId, i_Hint?.HintKey, StringComparison.OrdinalIgnoreCase)))
            {
                if (string.IsNullOrEmpty(install.LaunchExecutable))
                {
                    continue;
                }
                string path = Path.Combine(install.InstallFolder, install.LaunchExecutable);
                if (File.Exists(path))
                {
                    o_GameProcessPath = path;
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Steam: the app's manifest (appmanifest_ID.acf) in any Steam library gives its install
    /// folder; the executable there is the one named like the game's title, or the only one.
    /// </summary>
    public class SteamGameHintDiscoverer : IGameLocationFinder
    {
        private static readonly Regex s_VdfPair = new Regex("^\\s*\"([^\"]+)\"\\s+\"((?:[^\"\\\\]|\\\\.)*)\"", RegexOptions.Multiline);
        private readonly string m_SteamFolder;

        public SteamGameHintDiscoverer()
            : this((Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\Valve\Steam", "SteamPath", null) as string)?.Trim('"'))
        {
        }

        public SteamGameHintDiscoverer(string i_SteamFolder)
        {
            m_SteamFolder = i_SteamFolder;
        }

        public bool Find(Game i_Game, GameDetectionHint i_Hint, string i_GameTitle, out string o_GameProcessPath)
        {
            o_GameProcessPath = string.Empty;
            foreach (string library in libraries())
            {
                string manifest = Path.Combine(library, "steamapps", "appmanifest_" + i_Hint?.HintKey + ".acf");
                if (!File.Exists(manifest))
                {
                    continue;
                }
                string installDir = readPairs(manifest).Where(p => p.Key == "installdir").Select(p => p.Value).FirstOrDefault();
                string folder = string.IsNullOrEmpty(installDir) ? null : Path.Combine(library, "steamapps", "common", installDir);
                if (folder == null || !Directory.Exists(folder))
                {
                    continue;
                }
                string exe = pickExecutable(folder, i_GameTitle);
                if (exe != null)
                {
                    o_GameProcessPath = exe;
                    return true;
                }
            }
            return false;
        }

        private IEnumerable<string> libraries()
        {
            if (string.IsNullOrEmpty(m_SteamFolder) || !Directory.Exists(m_SteamFolder))
            {
                return new string[0];
            }
            var result = new List<string> { m_SteamFolder };
            string folders = Path.Combine(m_SteamFolder, "steamapps", "libraryfolders.vdf");
            if (File.Exists(folders))
            {
                // Old files list "1" "D:\\Games", newer ones "path" "D:\\Games" under each entry.
                foreach (var pair in readPairs(folders))
                {
                    if ((pair.Key == "path" || pair.Key.All(char.IsDigit)) && Directory.Exists(pair.Value) && !result.Contains(pair.Value))
                    {
                        result.Add(pair.Value);
                    }
                }
            }
            return result;
        }

        private static IEnumerable<KeyValuePair<string, string>> readPairs(string i_VdfFile)
        {
            return s_VdfPair.Matches(File.ReadAllText(i_VdfFile)).Cast<Match>()
                .Select(m => new KeyValuePair<string, string>(m.Groups[1].Value, m.Groups[2].Value.Replace("\\\\", "\\")));
        }

        private static string pickExecutable(string i_Folder, string i_GameTitle)
        {
            string[] exes = Directory.GetFiles(i_Folder, "*.exe", SearchOption.TopDirectoryOnly);
            if (exes.Length == 0)
            {
                exes = Directory.GetDirectories(i_Folder).SelectMany(d => Directory.GetFiles(d, "*.exe", SearchOption.TopDirectoryOnly)).ToArray();
            }
            string title = letters(i_GameTitle);
            string named = exes.FirstOrDefault(e => title.Length > 0 && letters(Path.GetFileNameWithoutExtension(e)) == title);
            if (named != null)
            {
                return named;
            }
            return exes.Length == 1 ? exes[0] : null;
        }

        private static string letters(string i_Text)
        {
            return new string((i_Text ?? string.Empty).Where(char.IsLetterOrDigit).Select(char.ToLowerInvariant).ToArray());
        }
    }
}
