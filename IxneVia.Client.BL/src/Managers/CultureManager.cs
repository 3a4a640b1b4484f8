/*
 * Chooses and tracks the UI culture of the application's dispatcher thread. The constructor stores
 * the language list and runs initCulture. That method applies any first-run XML choice to the
 * settings, records the system culture and builds a culture from the saved ClientUICulture
 * setting, falling back to English. It then normalizes and saves that setting, applies the culture
 * and subscribes to later changes of the setting. The static UICulture setter writes to the
 * dispatcher thread and raises UICultureChanged when the value differs.
 */
namespace IxneVia.Client.BL.Managers
{
    using IxneVia.Client.BL.Framework.Logging;
    using IxneVia.Client.BL.Framework.Settings;
    using IxneVia.Client.CommonUtils;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.IO;
    using System.Threading;
    using System.Windows;
    using System.Xml.Serialization;

    public class CultureManager
    {
        private static readonly CommonUtils.Logging.ILogger s_Logger = CommonUtils.Logging.LogHelper.GetLogger();

        /// <summary>
        /// Names in this set are stored in the setting in full; any other culture is reduced to its
        /// two-letter code, so "zh-TW" stays while "en-US" becomes "en".
        /// </summary>
        public HashSet<string> k4LetterWhiteList = new HashSet<string> { "zh-TW" };

        /// <summary>
        /// A null or empty partner list falls back to k_AvailableLanguages.
        /// </summary>
        public CultureManager(string i_PartnerLocalizationLanguages)
        {
            if (!string.IsNullOrEmpty(i_PartnerLocalizationLanguages))
            {
                AvailableLanguages = i_PartnerLocalizationLanguages;
            }
            else
            {
                AvailableLanguages = k_AvailableLanguages;
            }
            initCulture();
        }

        public const string k_AvailableLanguages = "en, ru, de";
        public string AvailableLanguages { get; set; }
        public List<CultureInfo> m_AvailableCultures;
        public List<CultureInfo> AvailableCultures
        {
            get
            {
                // The list is built on the first read and cached, so later changes to
                // AvailableLanguages are not reflected. "en, ru, de" is split on commas and
                // trimmed to en, ru and de; a name CultureInfo rejects throws out of this getter.
                if (m_AvailableCultures == null)
                {
                    m_AvailableCultures = new List<CultureInfo>();
                    foreach (string cultureName in AvailableLanguages.Split(','))
                    {
                        CultureInfo cultureInfo = new CultureInfo(cultureName.Trim());
                        m_AvailableCultures.Add(cultureInfo);
                    }
                }

                return m_AvailableCultures;
            }
        }

        private void initCulture()
        {
            try
            {
                // Runs first so that a first-run language is already in ClientUICulture when it is
                // read below.
                SetFirstRunLanguage();

                // Read before UICulture is assigned, so this is the culture the dispatcher thread
                // started with.
                SystemUICulture = Application.Current.Dispatcher.Thread.CurrentUICulture;
                s_Logger.LogInfo("System UI Culture ISO: " + SystemUICulture.TwoLetterISOLanguageName);
                SystemInfoProvider.ApplicationCultureInfo = Application.Current.Dispatcher.Thread.CurrentUICulture;

                // English stays if the setting is empty or CultureInfo rejects it; the inner catch
                // logs and carries on.
                CultureInfo cultureInfo = EnglishCulture;

                try
                {
                    if (!string.IsNullOrEmpty(SettingsBL.StaticGeneral.ClientUICulture))
                    {
                        cultureInfo = new CultureInfo(SettingsBL.StaticGeneral.ClientUICulture);
                    }
                }
                catch (Exception ex)
                {
                    s_Logger.HandleCatch(ex, string.Format("Culture Manager - Unable to set UI Culture from setting: {0} - using default", SettingsBL.StaticGeneral.ClientUICulture));
                }

                if (k4LetterWhiteList.Contains(cultureInfo.Name) == false)
                { 
                    SettingsBL.StaticGeneral.ClientUICulture.Value = cultureInfo.TwoLetterISOLanguageName;
                }

                // Not awaited, so the save may finish after this method returns.
                SettingsBL.StaticGeneral.SaveAsync();

                UICulture = cultureInfo;

                // Subscribed after the setting was normalized above, so that write does not reach
                // the handler.
                SettingsBL.StaticGeneral.ClientUICulture.PropertyChanged += ClientUICulture_PropertyChanged;

                s_Logger.LogInfo("Application culture: " + cultureInfo.TwoLetterISOLanguageName);
            }
            catch (Exception ex)
            {
                s_Logger.HandleCatch(ex, "Culture Manager - Unable to set UI Culture for language: " + SettingsBL.StaticGeneral.ClientUICulture);
            }
        }

        /// <summary>
        /// Rebuilds the culture from the setting on any property change; an empty value is ignored,
        /// and an invalid name is swallowed, leaving the previous culture.
        /// </summary>
        private void ClientUICulture_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(SettingsBL.StaticGeneral.ClientUICulture))
                    return;

                UICulture = new CultureInfo(SettingsBL.StaticGeneral.ClientUICulture);
            }
            catch
            {
            }
        }

        /// <summary>
        /// The FirstRun.xml file is removed after its language and ad choice are applied, so they
        /// are applied only on the first start.
        /// </summary>
        private static void SetFirstRunLanguage()
        {
            string firstRunPath = Path.Combine(SettingsManager.IxneviaAppDataFolder, "FirstRun.xml");
            if (File.Exists(firstRunPath) == false)
                return;

            try
            {
                CommonUtils.FirstRun.FirstRunData firstRunData;
                var firstRunXmlSerializer = new XmlSerializer(typeof(CommonUtils.FirstRun.FirstRunData));
                using (var firstRunStream = new FileStream(firstRunPath, FileMode.Open))
                {
                    firstRunData = (CommonUtils.FirstRun.FirstRunData)firstRunXmlSerializer.Deserialize(firstRunStream);
                }

                // If reading or deserializing fails, control jumps to the catch before the delete,
                // so the file remains and is tried again on the next start.
                SettingsBL.StaticGeneral.ClientUICulture.Value = firstRunData.Language;
                SettingsBL.StaticGeneral.DisableAds.Value = firstRunData.NoAds;

                SettingsBL.StaticGeneral.SaveAsync();

                File.Delete(firstRunPath);
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("Failed to set first run language", ex);
            }
        }

        internal static CultureInfo EnglishCulture = new CultureInfo("en");
        public static CultureInfo SystemUICulture { get; set; } 
        
        public static CultureInfo UICulture
        {
            // The getter reads the calling thread while the setter writes the dispatcher thread;
            // the two agree only when called on the dispatcher thread.
            get { return Thread.CurrentThread.CurrentUICulture; }

            set
            {
                if (value == null)
                    return;

                // CultureInfo has no == overload, so this compares references and a newly built
                // CultureInfo with the same name still counts as a change.
                if (Application.Current.Dispatcher.Thread.CurrentUICulture == value)
                    return;

                Application.Current.Dispatcher.Thread.CurrentUICulture = value;
                UICultureChanged?.Invoke(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raised with a null sender, since the property is static.
        /// </summary>
        public static EventHandler UICultureChanged;

        public static void ForceCulture()
        {
            try
            {
                // Acts only when the current culture is the invariant one, whose name is empty.
                if (UICulture.Name != "")
                    return;
                UICulture = new CultureInfo(SettingsBL.StaticGeneral.ClientUICulture);
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("Error setting UI culture: ", ex);
            }
        }

    }
}
