using System;
using System.Linq;
using System.Windows.Input;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.Commands;
using IxneVia.Client.BL;
using System.IO;
using IxneVia.Client.BL.Framework.Settings;
using Microsoft.Win32;
using System.Diagnostics;
using IxneVia.Client.CommonUtils;

namespace IxneVia.Client.Core.ViewModels
{
    /// <summary>
    /// Checks whether Ventrilo is running and which bitness it has, and shows a message when it
    /// cannot be used in game.
    /// </summary>
    public class WindowVentriloViewModel : BaseWindowViewModel
    {
        //-----------Members

	    public const string k_VentriloProcessName = "Ventrilo.exe";

        /// <summary>
        /// Set by executeStartupLogic on each call; Running or NotRunning are the only values
        /// checkIfVentriloIsRunning produces.
        /// </summary>
        private eProcessExecutionStatus VentriloProcessExecutionStatus 
        {
            get;
            set;
        }

        /// <summary>
        /// Only assigned when a Ventrilo process is found, so it keeps its previous value when none
        /// is running.
        /// </summary>
        private CommonUtils.OSInfoHelper.eProcessBitMode VentriloProcessBitMode
        {
            get;
            set;
        }

        //The directory of ventrilo.exe is stored on windows registry. 
        //We try to find it on a couple of possible locations
        public static readonly string[] r_PotentialDirectoryRegistryKeys = new string[] 
        {
            k_VentriloDirectoryRegistryKeyMain,
            k_VentriloDirectoryRegistryKeySecondary32,
            k_VentriloDirectoryRegistryKeySecondary64
        };

        /// <summary>
        /// Each key is split by findRegistryDirectoryValue into a hive prefix, a subkey path and a
        /// final value name taken from the last segment.
        /// </summary>
        public const string k_VentriloDirectoryRegistryKeyMain = "HKEY_CLASSES_ROOT\\Ventrilo\\shell\\open\\command";
        public const string k_VentriloDirectoryRegistryKeySecondary64 = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Installer\\UserData\\S-1-5-18\\Components\\B3DF972357F2C56459F09295837E4FD6\\AC982987A37F61A43A13454D89EC60F9";
        public const string k_VentriloDirectoryRegistryKeySecondary32 = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Installer\\UserData\\S-1-5-21-3818666802-3731338115-3918666997-1000\\Components\\7E759879E6F242F41A91B17DFD5FB6FB\\BB6F3BEED8135EC489F91819CFFB5B87";

        /// <summary>
        /// Window name passed to the overlay service when a 32-bit Ventrilo is accepted.
        /// </summary>
        public string k_VentriloMainWindowName = "Ventrilo";

        private string m_WindowTitle;
        private static readonly ILogger s_Logger = LogHelper.GetLogger();
        private ICommand m_CloseCommand;

        //-----------Ctor
        public WindowVentriloViewModel()
            : base("WindowVentrilo")
        {
        }

        //-----------Methods
        public bool executeStartupLogic(string i_windowTitle)
        {
            // Stays false unless a running 32-bit Ventrilo is found; every other outcome only
            // shows a message.
            bool voiceServiceStatus = false;
            m_WindowTitle = i_windowTitle;
            // The process check also fills VentriloProcessBitMode, so it must run before the
            // bitness branches below.
            VentriloProcessExecutionStatus = checkIfVentriloIsRunning();

            if (this.VentriloProcessExecutionStatus == eProcessExecutionStatus.Running)
            {
                if (VentriloProcessBitMode == CommonUtils.OSInfoHelper.eProcessBitMode.BIT_32)
                {
                    voiceServiceStatus = true;  //voice service is on
                    LoginSession.Instance.OverlayService.Control3rdPartyApp(this.k_VentriloMainWindowName, BL.OverlayAdapters.eTPAppAction.Done);
                }
                else if (VentriloProcessBitMode == CommonUtils.OSInfoHelper.eProcessBitMode.BIT_64)
                {
                    this.openVentrilo64BitMsgWindow();
                }
                else if (VentriloProcessBitMode == CommonUtils.OSInfoHelper.eProcessBitMode.UNKNOWN)
                {
                    this.openVentriloVersionUnknownMsgWindow();
                }
            }
            else if (this.VentriloProcessExecutionStatus == eProcessExecutionStatus.NotRunning)
            {
                this.openVentriloNotRunningMsgWindow();
            }

            return voiceServiceStatus;
        }

        private void openVentriloNotRunningMsgWindow()
        {
            string upperMessage = "Ventrilo is not running";
            string mainMessage = string.Format("To use Ventrilo in game with {0}, "
                + "please launch Ventrilo first", LoginSession.Instance.SettingsManager.IxneviaConfiguration.ClientName);

            openMsgWindow(upperMessage, mainMessage);
        }

        private void openVentrilo64BitMsgWindow()
        {
            string upperMessage = "Ventrilo 64-bit version detected";
            string mainMessage = string.Format("To use Ventrilo in game with {0}, "
                + "please use Ventrilo 32-bit version",
                LoginSession.Instance.SettingsManager.IxneviaConfiguration.ClientName);

            openMsgWindow(upperMessage, mainMessage);
        }

        private void openVentriloVersionUnknownMsgWindow()
        {
            string upperMessage = "Ventrilo version not supported";
            string mainMessage = string.Format("{0} is unable to support this version of Ventrilo",
                LoginSession.Instance.SettingsManager.IxneviaConfiguration.ClientName);

            openMsgWindow(upperMessage, mainMessage);
        }

        /// <summary>
        /// Currently does nothing, so the three message methods above show no window.
        /// </summary>
        private void openMsgWindow(string i_UpperMessage, string i_MainMessage)
        {
        }

        private eProcessExecutionStatus checkIfVentriloIsRunning()
        {
            eProcessExecutionStatus ventriloStatues = eProcessExecutionStatus.NotRunning;

            // GetProcessesByName expects the name without ".exe", so "Ventrilo.exe" becomes
            // "Ventrilo".
            string ventProcessNameNoExe = Path.GetFileNameWithoutExtension(WindowVentriloViewModel.k_VentriloProcessName);

            var ventriloProcess = Process.GetProcessesByName(ventProcessNameNoExe);
            bool ventriloIsRunning = ventriloProcess.Count() != 0;

            if (ventriloIsRunning)
            {
                // With several Ventrilo processes, only the first returned one decides the
                // bitness.
                VentriloProcessBitMode = BL.Utils.BLOSInfoHelper.IsWin64Process(ventriloProcess[0]);
                ventriloStatues = eProcessExecutionStatus.Running;
            }

            return ventriloStatues;
        }

        /// <summary>
        /// Returns null when the hive is neither HKEY_CLASSES_ROOT nor HKEY_LOCAL_MACHINE, the
        /// subkey is missing, or the value is absent.
        /// </summary>
        private static string findRegistryDirectoryValue(string i_DirectroyRegistryKey)
        {
            string directroyValue = null;
            RegistryKey subKey = null;

            string keyPrefix = getRegistryKeyPrefix(i_DirectroyRegistryKey);
            // The +1 skips the backslash after the hive name, so the subkey path is relative to
            // that hive.
            string keyTrimmedFromPrefix = i_DirectroyRegistryKey.Substring(keyPrefix.Length + 1);
            string subValueKey = Path.GetDirectoryName(keyTrimmedFromPrefix);
            // Taken from the full key, not the trimmed one; the result is the same last segment
            // either way.
            string valueKey = Path.GetFileName(i_DirectroyRegistryKey);

            if (keyPrefix.Equals("HKEY_CLASSES_ROOT"))
            {
                subKey = Registry.ClassesRoot.OpenSubKey(subValueKey, false);
            }
            else if (keyPrefix.Equals("HKEY_LOCAL_MACHINE"))
            {
                subKey = Registry.LocalMachine.OpenSubKey(subValueKey, false);
            }

            object value = null;
            if (subKey != null)
            {
                value = subKey.GetValue(valueKey);
            }

            if (value != null)
            {
                directroyValue = value.ToString();
            }

            // Logged on every lookup, including failures, where the value is shown as "NULL".
            s_Logger.LogInfo("Looking for registry key: {0}, KeyPrefix: {1}, TrimmedKey: {2}, SubValueKey: {3}, ValueKey: {4}, Value: {5}\n"
             , i_DirectroyRegistryKey, keyPrefix, keyTrimmedFromPrefix, subValueKey, valueKey, value != null ? value.ToString() : "NULL");

            return directroyValue;
        }

        private static string getRegistryKeyPrefix(string i_DirectroyRegistryKey)
        {
            string keyPrefix = null;
            string[] pathSections = i_DirectroyRegistryKey.Split('\\');

            // Split always yields at least one element, so for a string without backslashes the
            // whole string is the prefix.
            if (pathSections != null && pathSections.Count() >= 1)
            {
                keyPrefix = pathSections[0];
            }

            return keyPrefix;
        }

        #region The methods below are handling events from the view
        //Command
        public ICommand CloseCommand
        {
            get
            {
                if (m_CloseCommand == null)
                    m_CloseCommand = new RelayCommand(
                        param => this.CloseExecuted(),
                        param => this.CloseCanExecute);

                return m_CloseCommand;
            }
        }

        private bool CloseCanExecute
        {
            get { return true; }
        }

        //-----------Methods
        private void CloseExecuted()
        {
            // Null until executeStartupLogic has run, in which case closing asks the overlay for
            // nothing.
            if (m_WindowTitle != null)
            {
                LoginSession.Instance.OverlayService.Control3rdPartyApp(m_WindowTitle, BL.OverlayAdapters.eTPAppAction.Close);
            }
        }
        #endregion
    }
}
