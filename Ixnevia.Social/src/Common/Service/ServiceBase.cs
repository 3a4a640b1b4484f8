/*
 * Shared base for account services that sign in to a social network, persist credentials and
 * report analytics. SignIn checks CanSignIn, loads the stored username, password and token through
 * the settings service, and passes them to the subclass's doConnect. successfullConnection stores
 * the encrypted password and token and turns on auto-login; SignOut undoes that, calls
 * doDisconnect and raises AccountSignedOut. Stored secrets pass through DESHelper in both
 * directions, and an empty string stands for a cleared value. ShareSuccessAction records analytics
 * for a completed share and opens the shared link, and TriggerLoggedInState lets subclasses raise
 * the logged-in or logged-out event.
 */
using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.BL.Interfaces.Enums;
using System.Collections.Generic;
using IxneVia.BL.Interfaces.Services;
using IxneVia.BL.Interfaces.Services.Settings;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.SharedFramework;
using Ixnevia.Notifications;
using System;
using IxneVia.BL.Interfaces.Games;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using IxneVia.Client.CommonUtils.Utils;
using Ixnevia.Social.Common.Share;

namespace Ixnevia.Social.Common.Service
{
    public abstract class ServiceBase : IAccountService
    {
        protected static readonly ILogger s_Logger = LogHelper.GetLogger();

        /// <summary>
        /// Set by subclasses; CheckSync dereferences it, so it must be assigned before that call.
        /// </summary>
        protected ActionQueue m_Actions;
        protected readonly ISocialSettingsService _settingsService;
        private readonly IIxneviaServerService _serverService;
        protected readonly ISocialNotificationPoster _notificationPoster;

        public eIMServiceFeatures m_IMServiceFeatures;
        protected bool _isDisabled;

        internal ActionQueue Actions => m_Actions;

        private void Init(string i_ServiceName)
        {
            ServiceName = i_ServiceName;
        }

        /// <summary>
        /// Uses the runtime type name, so a subclass DemoService is named DemoService, which
        /// PrettyServiceName then shortens.
        /// </summary>
        public ServiceBase(ISocialSettingsService settingsService, IIxneviaServerService serverService, ISocialNotificationPoster notificationPoster = null)
        {
            _settingsService = settingsService;
            _serverService = serverService;
            _notificationPoster = notificationPoster;
            Init(GetType().Name);
        }

        /// <summary>
        /// Sets only the name; the settings, server and notification services stay null, so members
        /// that use them need the other constructor.
        /// </summary>
        public ServiceBase(string i_ServiceName)
        {
            Init(i_ServiceName);
        }

        public ICSModel Model { get; protected set; }

        public string ServiceName { get; private set; }

        /// <summary>
        /// Removes every occurrence of Service, so DemoService gives Demo.
        /// </summary>
        public virtual string PrettyServiceName => ServiceName.Replace("Service", "");

        public eAccountServiceFlags Flags { get; protected set; }

        public eIMServiceFeatures IMServiceFeatures
        {
            get => m_IMServiceFeatures;
            set => m_IMServiceFeatures = value;
        }

        public virtual eSocialNetwork SocialNetwork => eSocialNetwork.None;

        public void CheckSync()
        {
            m_Actions.CheckSync();
        }

        public bool IsDisabled
        {
            get => _isDisabled;
            set => _isDisabled = value;
        }

        /// <summary>
        /// Keys of the dictionary built by LoadCredentials and read by the FromCredentials helpers.
        /// </summary>
        private const string k_Username = "Username";
        private const string k_Password = "Password";
        private const string k_Token = "Token";

        public event Action OnUserLoggedIn;
        public event Action OnUserLoggedOut;

        public abstract bool PerformUserLogin();

        protected abstract void PerformSingleShareRetry(ShareHandlerBase context);
        
        public void SignIn()
        {
            if (!CanSignIn())
            {
                return;
            }

            // Credentials may be partial if decryption failed; doConnect receives whatever was
            // loaded.
            var credentials = LoadCredentials();

            doConnect(credentials);
        }

        public virtual bool CanSignIn()
        {
            return true;
        }

        public event EventHandler AccountSignedOut;
        
        public void SignOut()
        {
            // Stored credentials are cleared first and the subclass disconnects second; listeners
            // hear AccountSignedOut only after both.
            removeAutoLoginFromSettings();

            doDisconnect();

            AccountSignedOut?.Invoke(this, EventArgs.Empty);
        }

        public virtual void ShareSuccessAction(object context)
        {
            SocialShareSuccessContextBase shareSuccessContext = null;
            try
            {
                shareSuccessContext = context as SocialShareSuccessContextBase;
                // A missing or wrong-typed context sends -1 as the game id. Analytics failures are
                // logged and do not stop the link from opening below.
                _serverService.SendAnalyticsCounterAsync(eIxneviaAnalytics.GBShareActionComplete, (int) SocialNetwork, null, new AnalyticsCounterOverrides { gameId = shareSuccessContext?.Params.GameClassId ?? -1 });
            }
            catch (Exception e)
            {
                s_Logger.LogErrorEx("Analytics error", e);
            }

            try
            {
                if (shareSuccessContext == null)
                {
                    s_Logger.LogError("ShareSuccessAction error - no context?");
                    return;
                }

                if (shareSuccessContext.Params.Uri == null)
                {
                    s_Logger.LogError("ShareSuccessAction error - no Uri?");
                    return;
                }
                
                // Opens the shared link by starting a process with its absolute URI; any failure
                // is logged.
                System.Diagnostics.Process.Start(shareSuccessContext.Params.Uri.AbsoluteUri);
            }
            catch (Exception e)
            {
                s_Logger.LogErrorEx("ShareSuccessAction error", e);
            }
        }

        protected string UsernameFromCredentials(Dictionary<string, string> i_Credentials)
        {
            // Throws KeyNotFoundException if the key is absent; dictionaries from LoadCredentials
            // always contain it.
            return i_Credentials[k_Username];
        }

        /// <summary>
        /// Returns an empty string when no password was loaded, so callers need not check for the
        /// key.
        /// </summary>
        protected string PasswordFromCredentials(Dictionary<string, string> i_Credentials)
        {
            if (i_Credentials.ContainsKey(k_Password))
                return i_Credentials[k_Password];
            return "";
        }

        /// <summary>
        /// Same empty-string fallback as the password helper.
        /// </summary>
        protected string TokenFromCredentials(Dictionary<string, string> i_Credentials)
        {
            if (i_Credentials.ContainsKey(k_Token))
                return i_Credentials[k_Token];
            return "";
        }

        protected string GetEncryptedToken()
        {
            return _settingsService.GetEncryptedAccessToken(this);
        }

        protected void SetEncryptedToken(string token)
        {
            _settingsService.SetEncryptedAccessToken(this, token);
        }

        protected string GetEncryptedPassword()
        {
            return _settingsService.GetEncryptedPassword(this);
        }

        protected void SetEncryptedPassword(string password)
        {
            _settingsService.SetEncrytedPassword(this, password);
        }

        /// <summary>
        /// Username is always set. The password and token keys are added only when the stored value
        /// is non-null, and a value is decrypted unless it is empty. For example, a stored empty
        /// password gives Password="", while a stored null gives no key. A decryption exception is
        /// logged, and the entries added so far are returned.
        /// </summary>
        protected Dictionary<string, string> LoadCredentials()
        {
            Dictionary<string, string> credentials = new Dictionary<string, string>();

            credentials[k_Username] = _settingsService.GetServiceLoginUser(this);

            try
            {
                string encryptedPassword = GetEncryptedPassword();
                if (encryptedPassword != null)
                {
                    encryptedPassword = (encryptedPassword != string.Empty) ? DESHelper.Decrypt(encryptedPassword) : string.Empty;
                    credentials[k_Password] = encryptedPassword;
                }

                string encryptedToken = GetEncryptedToken();
                if (GetEncryptedToken() != null)
                {
                    encryptedToken = (encryptedToken != string.Empty) ? DESHelper.Decrypt(encryptedToken) : string.Empty;
                    credentials[k_Token] = encryptedToken;
                }
                    
            }
            catch (Exception e)
            {
                s_Logger.HandleCatch(e, "Failed to load credentials");
            }

            return credentials;
        }

        /// <summary>
        /// Empty values are not written, so a login that supplies only a token leaves the stored
        /// password untouched; auto-login is enabled for the username in every case.
        /// </summary>
        protected virtual void successfullConnection(string i_Username, string i_Password, string i_Token)
        {
            if (!string.IsNullOrEmpty(i_Password))
            {
                SetEncryptedPassword(DESHelper.Encrypt(i_Password));
            }
            if (!string.IsNullOrEmpty(i_Token))
            {
                SetEncryptedToken(DESHelper.Encrypt(i_Token));
            }
            _settingsService.SetServiceAutoLogin(this, true, i_Username);
        }

        /// <summary>
        /// No-op hooks; subclasses supply the actual connect and disconnect.
        /// </summary>
        protected virtual void doConnect(Dictionary<string, string> i_Credentials) { }

        protected virtual void doDisconnect() { }

        public void Disconnect()
        {
            doDisconnect();
        }

        /// <summary>
        /// Acts only when Flags includes AutoLogin: it blanks any stored password and token with
        /// empty strings and turns auto-login off.
        /// </summary>
        protected virtual void removeAutoLoginFromSettings()
        {
            if ((Flags & eAccountServiceFlags.AutoLogin) != 0)
            {
                if (GetEncryptedPassword() != null)
                {
                    SetEncryptedPassword(string.Empty);
                }

                if (GetEncryptedToken() != null)
                {
                    SetEncryptedToken(string.Empty);
                }
                
                _settingsService.SetServiceAutoLogin(this, false, null);
            }
        }

        protected void SendAnalyticsCounter(eIxneviaAnalytics eIxneviaAnalytics, int? gameId, Dictionary<string, string> extras = null)
        {
            // Exceptions thrown synchronously by the send call are logged rather than propagated.
            extras = DictionaryUtils.ClearEmptyKeys(extras);
            try
            {
                _serverService.SendAnalyticsCounterAsync(eIxneviaAnalytics, (int) SocialNetwork, extras, new AnalyticsCounterOverrides { gameId = gameId });
            }
            catch (Exception e)
            {
                s_Logger.LogErrorEx("", e);
            }
        }

        protected void TriggerLoggedInState(bool loggedIn)
        {
            // Captures the chosen delegate once, so the null check and the invoke use the same
            // subscriber list.
            var handler = loggedIn ? OnUserLoggedIn : OnUserLoggedOut;
            handler?.Invoke();
        }
    }
}
