/*
 * Abstract base for an account service that handles sign-in, sign-out, stored credentials and
 * share retries, leaving the network-specific work to subclass hooks. SignIn loads the stored
 * username, password and token (decrypting the last two) and passes them to doConnect. After a
 * login succeeds, a subclass calls successfullConnection, which encrypts and saves the temporarily
 * held credentials and turns on auto login. SignOut reverses this by blanking the stored secrets,
 * disconnecting and raising AccountSignedOut. A share that failed because the service was
 * disconnected is queued and a login started, and PerformShareRetries later replays the queue.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.EventArgs.Social;
using IxneVia.Client.BL.BaseAdapters;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.IxneviaAdapter;
using Ixnevia.Social.Common;
using Ixnevia.Social.Common.Share;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.CommonUtils.Utils;
using IxneVia.BL.Interfaces.Services;

namespace IxneVia.Client.BL.BaseAdapters
{
    public abstract class AccountServiceBase : IAccountService
    {
        /// <summary>
        /// Exposed to the assembly through Actions, and CheckSync relies on it.
        /// </summary>
        protected ActionQueue m_Actions;
        private ICSModel m_Model;
        private string m_ServiceName;
        private eAccountServiceFlags m_Flags;
        /// <summary>
        /// Public field that also backs the IMServiceFeatures property, so either can change the
        /// value.
        /// </summary>
        public eIMServiceFeatures m_IMServiceFeatures;

        protected bool _isDisabled;

        private const string k_Username = "Username";
        private const string k_Password = "Password";
        private const string k_Token = "Token";
        /// <summary>
        /// Credentials held by temporarilyStoreCredentials until a connection succeeds. SignIn
        /// resets them to null so that an ordinary stored-credential sign-in saves nothing again.
        /// </summary>
        private Dictionary<string, string> m_TempCredentials;

        private void init(string i_ServiceName)
        {
            m_ServiceName = i_ServiceName;
        }

        /// <summary>
        /// Shares waiting for a login to finish. PerformShareRetries empties this queue under a
        /// lock on the queue itself.
        /// </summary>
        protected Queue<ShareHandlerBase> _shareRetriesAwaitingLogin = new Queue<ShareHandlerBase>();

        public AccountServiceBase()
        {
            // With no name given, the service name is the runtime class name, so each subclass
            // gets its own settings key.
            init(GetType().Name);
        }
        public AccountServiceBase(string i_ServiceName)
        {
            init(i_ServiceName);
        }

        public ICSModel Model
        {
            get { return m_Model; }
            protected set { m_Model = value; }
        }
        public string ServiceName { get { return m_ServiceName; } }
        /// <summary>
        /// Strips every "Service" from the name, so "ChatService" becomes "Chat".
        /// </summary>
        public virtual string PrettyServiceName { get { return m_ServiceName.Replace("Service", ""); } }
        public eAccountServiceFlags Flags
        {
            get { return m_Flags; }
            protected set { m_Flags = value; }
        }

        public eIMServiceFeatures IMServiceFeatures
        {
            get { return m_IMServiceFeatures; }
            set { m_IMServiceFeatures = value; }
        }

        public virtual eSocialNetwork SocialNetwork { get { return eSocialNetwork.Unknown; } }

        /// <summary>Throws unless called on the thread of the service's action queue.</summary>
        public void CheckSync()
        {
            m_Actions.CheckSync();
        }

        public bool IsDisabled
        {
            get { return _isDisabled; }
            set { _isDisabled = value; }
        }

        /// <summary>
        /// Returns the logged-in account ID, or an empty string when the model, user or ID is null.
        /// </summary>
        public virtual string GetNetworkUsername()
        {
            if (Model != null && Model.LoggedInUser != null && Model.LoggedInUser.AccountID != null) {
                return Model.LoggedInUser.AccountID;
            }

            return String.Empty;
        }

        public void SignIn()
        {
            // A subclass can block sign-in by overriding CanSignIn, and then nothing is loaded or
            // connected.
            if (!CanSignIn()) {
                return;
            }

            m_TempCredentials = null;

            Dictionary<string, string> credentials = loadCredentials();

            doConnect(credentials);
        }

        public virtual bool CanSignIn()
        {
            return true;
        }
        
        public event EventHandler AccountSignedOut;

        /// <summary>
        /// Clears the stored secrets and auto login before disconnecting, so the next start does
        /// not sign in again, and only after that raises AccountSignedOut. Disconnect, by contrast,
        /// keeps the stored credentials.
        /// </summary>
        public void SignOut()
        {
            removeAutoLoginFromSettings();
            doDisconnect();

            if (AccountSignedOut != null) {
                AccountSignedOut(this, EventArgs.Empty);
            }
        }

        public virtual void ShareRetry(object context)
        {
            ShareHandlerBase shareHandlerBase = context as ShareHandlerBase;
            if (shareHandlerBase == null) {
                s_Logger.LogError("Failed to cast context!");
                return;
            }

            // Only a Disconnected error leads to a new login. Any other error is retried straight
            // away through PerformSingleShareRetry, which in this class only logs a warning.
            if (shareHandlerBase.LastError == ApiStatus.Error.Disconnected) {
                _shareRetriesAwaitingLogin.Enqueue(shareHandlerBase);
                PerformUserLogin();
            } else {
                PerformSingleShareRetry(shareHandlerBase);
            }
        }

        /// <summary>
        /// Signs in again with the stored credentials; services with their own login override it.
        /// </summary>
        public virtual bool PerformUserLogin()
        {
            if (!CanSignIn())
            {
                return false;
            }
            SignIn();
            return true;
        }

        /// <summary>
        /// Services that share through share handlers override this; the others have no share to
        /// retry.
        /// </summary>
        protected virtual void PerformSingleShareRetry(ShareHandlerBase context)
        {
            s_Logger.LogWarning("{0} cannot retry a share", ServiceName);
        }
        /// <summary>
        /// Copies the queue and clears it inside the lock, then runs the retries outside it. A
        /// share that fails again and is queued while the retries run waits for the next call.
        /// </summary>
        protected void PerformShareRetries()
        {
            ShareHandlerBase[] share = null;
            lock (_shareRetriesAwaitingLogin)
            {
                if (_shareRetriesAwaitingLogin.Count <= 0)
                    return;

                share = new ShareHandlerBase[_shareRetriesAwaitingLogin.Count];
                _shareRetriesAwaitingLogin.CopyTo(share, 0);
                _shareRetriesAwaitingLogin.Clear();
            }

            if (share == null)
                return;

            foreach (var shareContext in share)
            {
                PerformSingleShareRetry(shareContext);
            }
        }

        /// <summary>
        /// Sends the success analytics first, with game ID -1 when the context is missing or of
        /// another type, and then opens the shared Uri with the default handler. Each step catches
        /// its own exceptions, so an analytics failure does not stop the link from opening.
        /// </summary>
        public virtual void ShareSuccessAction(object context)
        {
            SocialShareSuccessContextBase successContext = null;
            try
            {
                successContext = context as SocialShareSuccessContextBase;
                LoginSession.Instance.IxneviaService.SendAnalyticsCounterAsync(
                 eIxneviaAnalytics.ShareSocialSuccess,
                 (int)SocialNetwork,
                 null,
                 new AnalyticsCounterOverrides { gameId = successContext != null ? successContext.Params.GameClassId : -1 });
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("Analytics error", ex);
            }

            try
            {
                if (successContext == null)
                {
                    s_Logger.LogError("ShareSuccessAction error - no context?");
                    return;
                }

                if (successContext.Params.Uri == null)
                {
                    s_Logger.LogError("ShareSuccessAction error - no Uri?");
                    return;
                }

                Process.Start(successContext.Params.Uri.AbsoluteUri);
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("ShareSuccessAction error", ex);
            }
        }

        /// <summary>
        /// Throws if the dictionary has no Username key. loadCredentials and
        /// temporarilyStoreCredentials both always add that key.
        /// </summary>
        protected string UsernameFromCredentials(Dictionary<string, string> i_Credentials)
        {
            return i_Credentials[k_Username];
        }

        /// <summary>
        /// Returns "" when the key is missing, which happens when the service has no password
        /// setting or the password was empty.
        /// </summary>
        protected string PasswordFromCredentials(Dictionary<string, string> i_Credentials)
        {
            if (i_Credentials.ContainsKey(k_Password))
                return i_Credentials[k_Password];

            return "";
        }

        protected string TokenFromCredentials(Dictionary<string, string> i_Credentials)
        {
            if (i_Credentials.ContainsKey(k_Token))
                return i_Credentials[k_Token];

            return "";
        }

        /// <summary>
        /// Null means the service stores no password. Every method here then skips the password
        /// entirely.
        /// </summary>
        protected virtual SettingsProperty<string> getPasswordSettings()
        {
            return null;
        }

        protected virtual SettingsProperty<string> getTokenSettings()
        {
            return null;
        }

        /// <summary>
        /// With i_OnlyIfAutoLogin true, returns an empty string unless the manager marks this
        /// service for auto connect. With false, it reads the stored username in any case.
        /// </summary>
        public virtual string TryGetAutoLoginUserNameFromStoredCredentials(bool i_OnlyIfAutoLogin = true)
        {
            string username = string.Empty;

            if (!i_OnlyIfAutoLogin || LoginSession.Instance.AccountServiceManager.IsAutoConnectToService(ServiceName))
            {
                Dictionary<string, string> credentials = loadCredentials();
                username = UsernameFromCredentials(credentials);
            }

            return username;
        }

        public virtual string TryGetAutoLoginPasswordFromStoredCredentials(bool i_OnlyIfAutoLogin = true)
        {
            string password = string.Empty;

            if (!i_OnlyIfAutoLogin || LoginSession.Instance.AccountServiceManager.IsAutoConnectToService(ServiceName))
            {
                Dictionary<string, string> credentials = loadCredentials();
                password = PasswordFromCredentials(credentials);
            }

            return password;
        }

        /// <summary>
        /// The username is always added. The password and token keys are added only when their
        /// settings properties exist, and an empty stored value becomes "" without being decrypted.
        /// If decryption throws, the error is logged and the caller gets whatever was added before
        /// the failure, so at least the username.
        /// </summary>
        protected Dictionary<string, string> loadCredentials()
        {
            var credentials = new Dictionary<string, string>();
            credentials.Add(k_Username, AccountServiceManager.GetIMServiceLoginUser(ServiceName));

            try
            {
                if (getPasswordSettings() != null)
                {
                    string pass = getPasswordSettings().Value;
                    if (!string.IsNullOrEmpty(pass))
                        pass = IxneVia.Client.CommonUtils.DESHelper.Decrypt(pass);
                    else
                        pass = "";

                    credentials.Add(k_Password, pass);
                }

                if (getTokenSettings() != null)
                {
                    string encryptedToken = getTokenSettings().Value;
                    string token;
                    if (!string.IsNullOrEmpty(encryptedToken))
                        token = IxneVia.Client.CommonUtils.DESHelper.Decrypt(encryptedToken);
                    else
                        token = "";

                    credentials.Add(k_Token, token);
                }
            }
            catch (Exception e)
            {
                s_Logger.HandleCatch(e, "Failed to load credentials");
            }

            return credentials;
        }

        /// <summary>
        /// Does nothing unless temporarilyStoreCredentials ran after the last SignIn. It passes
        /// null for a password or token the service does not store, and the overload then skips
        /// writing that setting.
        /// </summary>
        protected virtual void successfullConnection()
        {
            if (m_TempCredentials != null)
            {
                successfullConnection(
                    UsernameFromCredentials(m_TempCredentials),
                    getPasswordSettings() == null ? null : PasswordFromCredentials(m_TempCredentials),
                    getTokenSettings() == null ? null : TokenFromCredentials(m_TempCredentials));
            }
        }

        /// <summary>
        /// Only non-empty values are encrypted and saved, so a login with just a token leaves the
        /// stored password unchanged. Auto login is switched on in every case.
        /// </summary>
        protected virtual void successfullConnection(string i_Username, string i_Password, string i_Token)
        {
            if (!string.IsNullOrEmpty(i_Password))
            {
                getPasswordSettings().Value = IxneVia.Client.CommonUtils.DESHelper.Encrypt(i_Password);
            }

            if (!string.IsNullOrEmpty(i_Token))
            {
                getTokenSettings().Value = IxneVia.Client.CommonUtils.DESHelper.Encrypt(i_Token);
            }

            AccountServiceManager.SetIMServiceAutoLoginTrue(ServiceName, i_Username, true);
        }

        /// <summary>
        /// Empty passwords and tokens are left out, so the getters later return "" for them.
        /// </summary>
        protected void temporarilyStoreCredentials(string i_Username, string i_Password, string i_Token)
        {
            m_TempCredentials = new Dictionary<string, string>();
            m_TempCredentials.Add(k_Username, i_Username);

            if (!string.IsNullOrEmpty(i_Password))
                m_TempCredentials.Add(k_Password, i_Password);
            
            if (!string.IsNullOrEmpty(i_Token))
                m_TempCredentials.Add(k_Token, i_Token);
        }

        /// <summary>
        /// Hook that subclasses override to start the network login. Here it does nothing.
        /// </summary>
        protected virtual void doConnect(Dictionary<string, string> i_Credentials)
        {
        }

        protected virtual void doDisconnect()
        {
        }

        public void Disconnect()
        {
            doDisconnect();
        }

        protected virtual void removeAutoLoginFromSettings()
        {
            // Services without the HasCredentials flag keep their settings and their auto-login
            // state.
            if ((Flags & eAccountServiceFlags.HasCredentials) == eAccountServiceFlags.HasCredentials)
            {
                if (getPasswordSettings() != null)
                {
                    getPasswordSettings().Value = "";
                }

                if (getTokenSettings() != null)
                {
                    getTokenSettings().Value = "";
                }

                AccountServiceManager.SetIMServiceAutoLoginFalse(ServiceName);
            }
        }

        protected void SendAnalyticsCounter(eIxneviaAnalytics eIxneviaAnalytics, int? gameId, Dictionary<string, string> extras = null)
        {
            // Empty keys are cleared from extras before sending. Exceptions from the send are
            // logged and swallowed.
            extras = DictionaryUtils.ClearEmptyKeys(extras);

            try
            {
                LoginSession.Instance.IxneviaService.SendAnalyticsCounterAsync(eIxneviaAnalytics, (int)SocialNetwork, extras, new AnalyticsCounterOverrides { gameId = gameId });
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("", ex);
            }
        }

        protected void TriggerLoggedInState(bool loggedIn)
        {
            // Chooses OnUserLoggedIn or OnUserLoggedOut and copies the handler into a local before
            // the null check and the call.
            var evt = loggedIn ? OnUserLoggedIn : OnUserLoggedOut;
            if (evt != null)
                evt();
        }

        protected void TriggerShareSucceeded(ShareSucceededEventArgs args)
        {
            if (OnShareSucceeded != null)
                OnShareSucceeded(this, args);
        }

        internal ActionQueue Actions
        {
            get { return m_Actions; }
        }

        protected void TriggerShareFailed(ShareFailedEventArgs args)
        {
            if (OnShareFailed != null)
                OnShareFailed(this, args);
        }

        protected void TriggerShareUploadStarted(ShareUploadEventArgs args)
        {
            if (OnShareUploadStarted != null)
                OnShareUploadStarted(this, args);
        }

        public event Action OnUserLoggedIn;
        public event Action OnUserLoggedOut;
        public event EventHandler<ShareUploadEventArgs> OnShareUploadStarted;
        public event EventHandler<ShareFailedEventArgs> OnShareFailed;
        public event EventHandler<ShareSucceededEventArgs> OnShareSucceeded;

        private static readonly ILogger s_Logger = LogHelper.GetLogger();
    }
}
