using System;
using System.Drawing;
using System.IO;
using Microsoft.Win32;
using IxneVia.BL.Interfaces;
using IxneVia.BL.Interfaces.Services;
using IxneVia.Client.BL.Framework.Settings;
using TelviZa;

namespace IxneVia.Client.BL.Managers
{
    /// <summary>
    /// The client's settings service: the generic key/value settings, the client's configuration
    /// and names, the partner, the user's activity state for the other programs of the product,
    /// and the installed Flash player.
    /// </summary>
    public partial class SettingsManager : ISettingsService
    {
        private const string k_ProductRegistryKey = @"Software\Ixnevia";
        private const string k_UserStateRegistryValue = "UserActivityState";
        private const string k_FlashPlayerRegistryKey = @"SOFTWARE\Macromedia\FlashPlayer";
        private const string k_FlashPlayerVersionRegistryValue = "CurrentVersion";
        private const int k_MinimumFlashPlayerMajorVersion = 10;

        private readonly Lazy<GenericSettingManager> m_GenericSettings = new Lazy<GenericSettingManager>(() => new GenericSettingManager());

        public SettingsManager()
        {
            string productName = Ixnevia.Client.VersionNumber.PRODUCT_NAME;
            IxneviaConfiguration = new IxneviaConfiguration
            {
                PartnerID = "0",
                PartnerName = productName,
                ClientName = productName,
                ClientNameDefinitized = productName,
                ClientNameShort = productName,
                ClientNameOneWordName = productName,
                ClientNameOneWordClient = productName + " client"
            };
            ReCheckFlashVersionFromRegistry();
            followCaptureFolders();
        }

        public IGenericSettingManager GenericSettings => m_GenericSettings.Value;

        public IxneviaConfiguration IxneviaConfiguration { get; private set; }

        public string ClientNameDefinitizedInBeginingOfSentence => IxneviaConfiguration.ClientNameDefinitized;

        public string ClientNameDefinitizedInMiddleOfSentence => IxneviaConfiguration.ClientNameDefinitized;

        /// <summary>When the client's settings were first written on this machine.</summary>
        public DateTime RegistrationDate
        {
            get
            {
                return Directory.Exists(IxneviaSettingsFolder) ? Directory.GetCreationTime(IxneviaSettingsFolder) : DateTime.Now;
            }
        }

        /// <summary>The horizontal DPI of the primary screen.</summary>
        public float MainWindowDPI
        {
            get
            {
                using (Graphics screen = Graphics.FromHwnd(IntPtr.Zero))
                {
                    return screen.DpiX;
                }
            }
        }

        /// <summary>
        /// Writes the user's activity state where the product's other programs read it.
        /// </summary>
        public void SetUserStateInRegistry(eUserActivityState i_State)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(k_ProductRegistryKey))
            {
                key.SetValue(k_UserStateRegistryValue, i_State.ToString());
            }
        }

        #region Flash player

        /// <summary>The installed Flash player's version ("32,0,0,465"), empty when none is found.</summary>
        public string InstalledFlashPlayerVersion { get; private set; } = string.Empty;

        public string InstalledFlashPlayerMajorVersion
        {
            get { return InstalledFlashPlayerVersion.Split(',', '.')[0]; }
        }

        /// <summary>True while no Flash player of the required version is installed.</summary>
        public bool ShouldCheckForFlash => !IsFlashPlayerVersionStandsForPrerequsite();

        public void ReCheckFlashVersionFromRegistry()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(k_FlashPlayerRegistryKey))
            {
                InstalledFlashPlayerVersion = key?.GetValue(k_FlashPlayerVersionRegistryValue) as string ?? string.Empty;
            }
        }

        public bool IsFlashPlayerVersionStandsForPrerequsite()
        {
            int major;
            return int.TryParse(InstalledFlashPlayerMajorVersion, out major) && major >= k_MinimumFlashPlayerMajorVersion;
        }

        #endregion
    }
}
