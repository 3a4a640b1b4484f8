/*
 * Keeps a name-keyed registry of account services and reads and writes their login, auto-login,
 * token and status-line values in the account settings store. The constructor registers the
 * TeamSpeak service and then the video-dependent ones, each built with this manager, the server
 * service and the sync context. A service whose constructor throws is logged and left out, so the
 * others still load. Settings keys are a prefix plus either the ServiceName or the runtime type
 * name, depending on the method, and writes are followed by SaveAsync, in some methods only on
 * request. AutoConnectToServices signs in each registered service that has auto-login on in
 * settings and is flagged Connectable.
 */
using IxneVia.BL.Interfaces;
using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.Services;
using IxneVia.BL.Interfaces.Services.Settings;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.BL.Interfaces.Synchronization;
using IxneVia.BL.Interfaces.Games;
using IxneVia.Client.BL.BaseAdapters;
using IxneVia.Client.BL.Managers.Core;
using IxneVia.Client.BL.PurplizerAdapters;
using IxneVia.Client.BL.TeamSpeakAdapters;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.SharedFramework;
using Ixnevia.Social.Discord;
using Ixnevia.Social.Gfycat;
using Ixnevia.Social.Reddit;
using Ixnevia.Social.Twitter;
using Ixnevia.Social.YouTube;
using Ixnevia.Video;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxneVia.Client.BL.Managers
{
    public class AccountServiceManager : ISocialSettingsService
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);
        /// <summary>
        /// Handed to every service built here, so all of them share one synchronization context.
        /// </summary>
        private readonly ISynchronizationContext m_SyncContext;

        private readonly IIxneviaServerService _ixneviaService;
        private readonly IWindowsManagerBL _windowsManager;
        /// <summary>
        /// Supplies SocialNotificationPoster to the video-dependent services; the TeamSpeak service
        /// gets only the server service and the sync context.
        /// </summary>
        private readonly ICoreServicesProvider _coreServicesProvider;
        
        private void AddService(IAccountService i_Service)
        {
            // Dictionary.Add throws on a duplicate ServiceName. Each caller runs inside a try, so
            // a duplicate is logged, and the first service with that name stays registered.
            AccountServices.Add(i_Service.ServiceName, i_Service);
        }

        /// <summary>
        /// Filled only through AddService, keyed by each service's ServiceName.
        /// </summary>
        public Dictionary<string, IAccountService> AccountServices { get; } = new Dictionary<string, IAccountService>();

        public AccountServiceManager(ISynchronizationContext i_SyncContext, IIxneviaServerService ixneviaService,
            IWindowsManagerBL windowsManager, ICoreServicesProvider coreServicesProvider, 
            IVideoService videoService)
        {
            m_SyncContext = i_SyncContext;

            _ixneviaService = ixneviaService;
            _windowsManager = windowsManager; 
            _coreServicesProvider = coreServicesProvider;

            // TeamSpeak is registered first and has no video dependency; a failure in either step
            // is caught inside it, so the constructor itself does not throw for a bad service.
            LoadTeamSpeakService();
            LoadVideoDependentServices(videoService);
        }


        /// <summary>
        /// Returns the same dictionary instance as AccountServices, not a copy.
        /// </summary>
        public Dictionary<string, IAccountService> Services => AccountServices;
        public IAccountService this[string i_Name]
        {
            // An unknown name yields null instead of a KeyNotFoundException.
            get { return (AccountServices.ContainsKey(i_Name)) ? AccountServices[i_Name] : null; }
        }

        private void LoadTeamSpeakService()
        {
            try
            {
                var teamSpeakService = new TeamSpeakService(this, _ixneviaService, m_SyncContext);
                AddService(teamSpeakService);
            }
            catch (Exception e)
            {
                s_Logger.LogError("Failed to load teamspeak service: ", e);
            }
        }

        /// <summary>
        /// Each service is built in its own try block, so one failing constructor does not stop the
        /// rest. Calling this again finds the names already registered, so each Add throws and is
        /// logged while the existing services stay.
        /// </summary>
        public void LoadVideoDependentServices(IVideoService videoService)
        {
            try
            {
                var twitterService = new TwitterService(this, _ixneviaService, m_SyncContext, _windowsManager,
                    videoService, _coreServicesProvider.SocialNotificationPoster);
                AddService(twitterService);
            }
            catch (Exception e)
            {
                s_Logger.LogError("Failed to load twitter service: ", e);
            }

            try
            {
                var discordService = new DiscordService(this, _ixneviaService, m_SyncContext, _windowsManager,
                                        videoService, _coreServicesProvider.SocialNotificationPoster);
                AddService(discordService);
            }
            catch (Exception e)
            {
                s_Logger.LogError("Failed to load Discord service: ", e);
            }

            try
            {
                var gfycatService = new GfycatService(this, _ixneviaService, m_SyncContext, _windowsManager,
                                        videoService, _coreServicesProvider.SocialNotificationPoster);
                AddService(gfycatService);
            }
            catch (Exception e)
            {
                s_Logger.LogError("Failed to load Gfycat service: ", e);
            }

            try
            {
                var youtubeService = new YouTubeService(this, _ixneviaService, m_SyncContext,
                    videoService, _coreServicesProvider.SocialNotificationPoster);
                AddService(youtubeService);
            }
            catch (Exception e)
            {
                s_Logger.LogErrorEx("Failed to load YouTube service: ", e);
            }

            try
            {
                var redditService = new RedditService(this, m_SyncContext, _ixneviaService,
                                        _windowsManager, videoService, _coreServicesProvider.SocialNotificationPoster);
                AddService(redditService);
            }
            catch (Exception e)
            {
                s_Logger.LogErrorEx("Failed to load Reddit service: ", e);
            }
        }

        public void SetEncryptedAccessToken<T>(T service, string token) where T : IAccountService
        {
            // The key comes from the runtime type name with "Service" removed, e.g. TwitterService
            // gives "Credentials_TwitterEncryptedAccessToken"; the getter below builds the same
            // key.
            string encryptedTokenKey = "Credentials_" + StripServiceFromName(service) + "EncryptedAccessToken";
            SettingsProperty<string> accessTokenProp = SettingsBL.StaticAccounts.GetProperty<string>(encryptedTokenKey);

            accessTokenProp.Value = token;

            SettingsBL.StaticAccounts.SaveAsync();
        }

        public string GetEncryptedAccessToken<T>(T service) where T : IAccountService
        {
            string encryptedTokenKey = "Credentials_" + StripServiceFromName(service) + "EncryptedAccessToken";
            return (string)SettingsBL.StaticAccounts.GetProperty<string>(encryptedTokenKey);
        }

        public string GetEncryptedPassword<T>(T service) where T : IAccountService
        {
            return null;
        }

        public void SetEncrytedPassword<T>(T service, string password) where T : IAccountService
        {
        }

        public void SetServiceAutoLogin<T>(T service, bool login, string username = null) where T : IAccountService
        {
            // The username is written only when enabling; turning auto-login off keeps the last
            // stored user.
            if (login)
            {
                s_Logger.LogVerbose(
                    "SetServiceAutoLogin: " + $"name: {service.GetType().Name}, login: {login} account: {username}");
                // These keys use the runtime type name (e.g. "LoginUser_TwitterService"), while
                // the static IM methods below build keys from a service name passed in.
                var userProp = SettingsBL.StaticAccounts.GetProperty<string>(string.Format("LoginUser_{0}", service.GetType().Name));
                if (userProp != null)
                {
                    userProp.Value = username;
                }
            }

            // The flag is written for both true and false; if the property is missing nothing
            // changes, but the store is still saved.
            var prop = SettingsBL.StaticAccounts.GetProperty<bool>("AutoLogin_" + service.GetType().Name);
            if (prop != null)
            {
                prop.Value = login;
            }

            SettingsBL.StaticAccounts.SaveAsync();
        }

        public string GetServiceLoginUser<T>(T service) where T : IAccountService
        {
            var prop = SettingsBL.StaticAccounts.GetProperty<string>("LoginUser_" + service.GetType().Name);
            // A missing property gives an empty string, not null.
            return (prop != null) ? prop.Value : string.Empty;
        }

        internal static bool ServiceHasAutoLoginInSettings(string i_ServiceName)
        {
            SettingsProperty<bool> prop = SettingsBL.StaticAccounts.GetProperty<bool>("AutoLogin_" + i_ServiceName);
            // A missing property counts as auto-login off.
            return prop == null ? false : prop.Value;
        }

        public bool IsAutoConnectToService(string serviceName)
        {
            bool isService = false;
            if (AccountServices.ContainsKey(serviceName))
            {
                // All three must hold: the name is registered, the "AutoLogin_" + name setting is
                // true, and the Connectable bit is set in Flags. A registered service with
                // auto-login on but no Connectable bit returns false.
                isService = ServiceHasAutoLoginInSettings(serviceName) &&
                            (AccountServices[serviceName].Flags & eAccountServiceFlags.Connectable) != 0;
            }

            return isService;
        }

        public void AutoConnectToServices()
        {
            // Sign-ins run one after another inside this loop, in the dictionary's enumeration
            // order.
            foreach (string srvKey in AccountServices.Keys)
            {
                if (IsAutoConnectToService(srvKey))
                {
                    AccountServices[srvKey].SignIn();
                }
            }
        }

        /// <summary>
        /// Whether the user has approved the privacy terms that signing in to an outside service
        /// rests on: the terms the current user acknowledged (UserConsentManager).
        /// </summary>
        public bool IsExternalServicePrivacyUserApproved(string i_ServiceName)
        {
            return LoginSession.Instance.UserConsentManager?.IsCurrentUserAcknowledged() ?? false;
        }

        public bool IsExternalServicePrivacyUserApproved(IAccountService i_Service)
        {
            // A null service passes a null name, which the overload above does not read, so the
            // result still depends only on the current user's consent.
            return IsExternalServicePrivacyUserApproved(i_Service?.ServiceName);
        }

        /// <summary>The plain mood text last set on the service, kept in the account settings.</summary>
        public static string GetIMServiceStatusLine(string i_ServiceName)
        {
            var prop = SettingsBL.StaticAccounts.GetProperty<string>("StatusLine_" + i_ServiceName);
            return prop?.Value ?? string.Empty;
        }

        public static void SetIMServiceStatusLine(string i_ServiceName, string i_StatusLine)
        {
            // Nothing is saved when the property does not exist.
            var prop = SettingsBL.StaticAccounts.GetProperty<string>("StatusLine_" + i_ServiceName);
            if (prop != null)
            {
                prop.Value = i_StatusLine;
                SettingsBL.StaticAccounts.SaveAsync();
            }
        }

        /// <summary>The user last signed in to the service, kept under "LoginUser_" + ServiceName.</summary>
        public static string GetIMServiceLoginUser(string i_ServiceName)
        {
            var prop = SettingsBL.StaticAccounts.GetProperty<string>("LoginUser_" + i_ServiceName);
            return prop?.Value ?? string.Empty;
        }

        /// <summary>Stores the signed-in user and turns on auto-login (the flag ServiceHasAutoLoginInSettings reads).</summary>
        public static void SetIMServiceAutoLoginTrue(string i_ServiceName, string i_Username, bool i_Save)
        {
            // The user is written before the flag, so a single save at the end of
            // setIMServiceAutoLogin covers both; with i_Save false both stay unsaved.
            var userProp = SettingsBL.StaticAccounts.GetProperty<string>("LoginUser_" + i_ServiceName);
            if (userProp != null)
            {
                userProp.Value = i_Username;
            }

            setIMServiceAutoLogin(i_ServiceName, true, i_Save);
        }

        /// <summary>Turns auto-login off; the last user stays stored.</summary>
        public static void SetIMServiceAutoLoginFalse(string i_ServiceName)
        {
            // Always saves, and leaves "LoginUser_" + name untouched.
            setIMServiceAutoLogin(i_ServiceName, false, true);
        }

        private static void setIMServiceAutoLogin(string i_ServiceName, bool i_AutoLogin, bool i_Save)
        {
            var prop = SettingsBL.StaticAccounts.GetProperty<bool>("AutoLogin_" + i_ServiceName);
            if (prop != null)
            {
                prop.Value = i_AutoLogin;
            }

            // With i_Save false the change stays only in the settings object until some later
            // save.
            if (i_Save)
            {
                SettingsBL.StaticAccounts.SaveAsync();
            }
        }

        public static void ResetIMServiceStatusLine(string i_ServiceName)
        {
            // Stores an empty string and saves, provided the property exists.
            SetIMServiceStatusLine(i_ServiceName, string.Empty);
        }

        /// <summary>Shows the game being played in the mood text of each chat service.</summary>
        public void PublishPlayingGameInMoodTexts(GameInfo i_Game)
        {
            // Only services deriving from BuddiesAndChatServiceBase are touched; the game's Label
            // is passed as the text.
            foreach (BuddiesAndChatServiceBase service in AccountServices.Values.OfType<BuddiesAndChatServiceBase>())
            {
                service.SetCurrentlyPlayedGame(i_Game.Label);
            }
        }

        public void ResetPlayingGameInMoodTexts()
        {
            // Undoes PublishPlayingGameInMoodTexts for the same set of services.
            foreach (BuddiesAndChatServiceBase service in AccountServices.Values.OfType<BuddiesAndChatServiceBase>())
            {
                service.ResetCurrentlyPlayedGame();
            }
        }

        /// <summary>
        /// Sets each chat service's saved mood text again, so that the "using" promotion the user
        /// chose per service is added or removed.
        /// </summary>
        /// <summary>The messengers whose mood text can carry the promo: those that take a mood text (the IM helper's networks).</summary>
        public IEnumerable<IAccountService> GetAllIMServicesSupportingMoodTextPromo()
        {
            // ToList takes a snapshot, so later registrations do not show up in a result already
            // returned.
            return AccountServices.Values.OfType<PurplizerServiceBase>().ToList();
        }

        public void SyncMoodTextUsingIxneviaInServices()
        {
            foreach (PurplizerServiceBase service in AccountServices.Values.OfType<PurplizerServiceBase>())
            {
                // Re-applies the status line stored under "StatusLine_" + ServiceName; a service
                // with nothing stored gets an empty string.
                service.SetMoodText(GetIMServiceStatusLine(service.ServiceName), false);
            }
        }

        private string StripServiceFromName<T>(T service) where T : IAccountService
        {
            // Replace removes every occurrence of "Service" in the type name, e.g.
            // "TwitterService" becomes "Twitter".
            return service.GetType().Name.Replace("Service", string.Empty);
        }
    }
}
