using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace IxneVia.Client.CommonUtils.SharedFramework.DefaultBrowser
{
    /// <summary>
    /// A web browser installed on this machine.
    /// </summary>
    public class BrowserInfo
    {
        public string browserName { get; set; }

        /// <summary>The file name of its process, e.g. "chrome.exe".</summary>
        public string identificationProcessName { get; set; }

        /// <summary>Chromium browsers can open a page as an app window.</summary>
        public bool supportOpenAsApp { get; set; }

        public string ExecutablePath { get; set; }

        internal bool IsFirefox => string.Equals(identificationProcessName, "firefox.exe", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Finds the user's default browser (the http URL association) or a browser that is running.
    /// </summary>
    public static class BrowserLookup
    {
        private static readonly Dictionary<string, string> k_KnownBrowsers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "chrome.exe", "Google Chrome" },
            { "msedge.exe", "Microsoft Edge" },
            { "brave.exe", "Brave" },
            { "opera.exe", "Opera" },
            { "vivaldi.exe", "Vivaldi" },
            { "firefox.exe", "Mozilla Firefox" },
        };

        private const string k_UserChoiceKey = @"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice";

        /// <summary>
        /// The browser the user chose for http links; null when none is registered, or, with
        /// i_RequireExecutable, when its executable is missing.
        /// </summary>
        public static BrowserInfo GetRegisteredDefault(bool i_RequireExecutable)
        {
            try
            {
                string progId;
                using (RegistryKey choice = Registry.CurrentUser.OpenSubKey(k_UserChoiceKey, false))
                {
                    progId = choice?.GetValue("ProgId") as string;
                }
                if (string.IsNullOrEmpty(progId))
                {
                    return null;
                }

                string command;
                using (RegistryKey open = Registry.ClassesRoot.OpenSubKey(progId + @"\shell\open\command", false))
                {
                    command = open?.GetValue(null) as string;
                }
                string executable = ExecutableOf(command);
                if (string.IsNullOrEmpty(executable) || (i_RequireExecutable && !File.Exists(executable)))
                {
                    return null;
                }
                return Create(executable);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// A known browser that is running now, or null.
        /// </summary>
        public static BrowserInfo GetActive()
        {
            foreach (string processName in k_KnownBrowsers.Keys)
            {
                Process[] processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(processName));
                try
                {
                    foreach (Process process in processes)
                    {
                        try
                        {
                            return Create(process.MainModule.FileName);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                finally
                {
                    foreach (Process process in processes)
                    {
                        process.Dispose();
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The executable of a shell open command: the quoted first part, or what comes before
        /// the first space.
        /// </summary>
        internal static string ExecutableOf(string i_Command)
        {
            if (string.IsNullOrWhiteSpace(i_Command))
            {
                return null;
            }
            string command = i_Command.Trim();
            if (command.StartsWith("\""))
            {
                int end = command.IndexOf('"', 1);
                return end > 1 ? command.Substring(1, end - 1) : null;
            }
            int space = command.IndexOf(' ');
            return space > 0 ? command.Substring(0, space) : command;
        }

        private static BrowserInfo Create(string i_Executable)
        {
            string fileName = Path.GetFileName(i_Executable);
            string name;
            if (!k_KnownBrowsers.TryGetValue(fileName, out name))
            {
                name = Path.GetFileNameWithoutExtension(fileName);
            }
            return new BrowserInfo
            {
                browserName = name,
                identificationProcessName = fileName,
                supportOpenAsApp = k_KnownBrowsers.ContainsKey(fileName) && !string.Equals(fileName, "firefox.exe", StringComparison.OrdinalIgnoreCase),
                ExecutablePath = i_Executable
            };
        }
    }

    /// <summary>
    /// Opens a URL in a given browser.
    /// </summary>
    public static class BrowserLauncher
    {
        /// <summary>
        /// Starts the browser with the URL (in a new window when asked, with any extra
        /// arguments); false when it cannot be started or the URL cannot be passed safely.
        /// </summary>
        public static bool Launch(string i_Url, BrowserInfo i_Browser, bool i_NewWindow, IEnumerable<string> i_ExtraArguments)
        {
            if (i_Browser == null || string.IsNullOrEmpty(i_Browser.ExecutablePath) || string.IsNullOrEmpty(i_Url) || i_Url.Contains("\""))
            {
                return false;
            }

            var arguments = new List<string>(i_ExtraArguments ?? Enumerable.Empty<string>());
            if (i_NewWindow)
            {
                arguments.Add(i_Browser.IsFirefox ? "-new-window" : "--new-window");
            }
            arguments.Add("\"" + i_Url + "\"");
            try
            {
                using (Process.Start(new ProcessStartInfo(i_Browser.ExecutablePath, string.Join(" ", arguments)) { UseShellExecute = false }))
                {
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
