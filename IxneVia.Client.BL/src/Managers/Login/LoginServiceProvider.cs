/*
 * Tracks whether the login server is reachable and runs the client's login lifecycle: password,
 * session, token and social-network logins, logout, token renewal and user-profile fetching.
 * LoginConnectivityHelper is a static poller that calls the login endpoint on a timer and reports
 * availability through an event. LoginService queues almost all of its work on an ActionQueue and
 * keeps one current login object in _login, plus pending social logins keyed by network. The login
 * objects report back through OnLoggedIn, OnTokenRenew and OnDisconnected, which set the token and
 * connection status and start renewal. Logout undoes all of this, and the stored token in
 * LoginSettings lets the next start resume the session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Ixnevia.Login;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.Synchronization;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.Managers.Login.Ixnevia;
using IxneVia.Client.BL.Managers.Login.Social;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.CommonUtils.Utils;
using IxneVia.BL.Interfaces;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.CommonUtils.Web;
using Ixnevia.Login.Logic;
using Ixnevia.Login.Model;
using Ixnevia.Social.Common.Login;

namespace IxneVia.Client.BL.Managers.Login
{
    public static class LoginConnectivityHelper
    {
        private static readonly ILogger _logger = LogHelper.GetLogger();
        /// <summary>
        /// Polled with a plain GET; only the returned status code is examined, never the body.
        /// </summary>
        private static readonly string kLoginEndpoint = "https://api.login-host.example/users/Login";
        /// <summary>
        /// Both the first delay and the repeat period of the timer; set only by
        /// StartCheckConnectivity.
        /// </summary>
        private static TimeSpan _retryTime;

        private static System.Net.Http.HttpClient _client;
        private static SleepAwareTimer _loginCheckTimer;

        // Provide login availability event
        public static event System.Action<bool> LoginAvailabilityChanged;

        /// <summary>
        /// Needs to be called before any check, because it creates the HttpClient that
        /// CheckConnectivity uses. It runs one check right away, and the timer repeats it every
        /// retryMinutes. For example, the default of 5 gives a 300-second period, which the timer
        /// start logs as 300.
        /// </summary>
        public static void StartCheckConnectivity(int retryMinutes = 5)
        {
            _retryTime = new TimeSpan(0, retryMinutes, 0);
            // A 5-second timeout keeps an unreachable host from holding a check for long. A
            // timeout surfaces as an exception, which CheckConnectivity logs and counts as
            // unavailable.
            _client = new System.Net.Http.HttpClient()
            {
                Timeout = new TimeSpan(0, 0, 5)
            };
            StartLoginCheckTimer();
            // The returned task is not awaited, so StartCheckConnectivity returns before this
            // first check finishes.
            CheckConnectivity();
        }

        /// <summary>
        /// Disposes the timer and the client and sets both to null, so StartCheckConnectivity can
        /// build fresh ones later.
        /// </summary>
        public static void Stop()
        {
            _loginCheckTimer?.Dispose();
            _loginCheckTimer = null;

            _client?.Dispose();
            _client = null;
        }

        private static void StartLoginCheckTimer()
        {
            _loginCheckTimer = new SleepAwareTimer(a =>
            {
                // The timer callback can still run after Stop has nulled the field; this check
                // skips the request in that case.
                if (_loginCheckTimer == null)
                {
                    // In case the timer was stopped
                    return;
                }

                CheckConnectivity();
            }, null, _retryTime, _retryTime);

            _logger.LogInfo("Checking connectivity in {0} seconds", _retryTime.TotalSeconds);
        }

        /// <summary>
        /// Only an HTTP 200 raises LoginAvailabilityChanged, and always with true. Any other
        /// status, or any exception (including a timeout), returns false without raising the event.
        /// </summary>
        private static async Task<bool> CheckConnectivity()
        {
            try
            {
                var result = await _client.SendAsync(new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, kLoginEndpoint));
                if (result.StatusCode == HttpStatusCode.OK)
                {
                    LoginAvailabilityChanged?.Invoke(true);
                    return true;
                }
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Failed to check connectivity", e);
            }

            return false;
        }       
    }

    public class LoginService : global::Ixnevia.Login.ILoginService
    {
        private readonly ILogger _logger = LogHelper.GetLogger();

        #region Fileds

        /// <summary>
        /// Holds at most one pending social login per network while a login is in progress. It is
        /// locked on itself by every method that touches it, and it is emptied once any login
        /// succeeds.
        /// </summary>
        private Dictionary<IxneVia.BL.Interfaces.Enums.eSocialNetwork, SocialLogin> _activeSocialLogins = new Dictionary<IxneVia.BL.Interfaces.Enums.eSocialNetwork, SocialLogin>();

        #endregion

        #region Constructor

        /// <summary>
        /// UpdateOldSettings has to run before Initialize, because Initialize reads the developer
        /// flag that UpdateOldSettings may set.
        /// </summary>
        public LoginService(ISynchronizationContext syncContext)
        {
            // Public operations hand their bodies to this queue rather than doing the work on the
            // caller's thread; exceptions escaping a queued action are only logged as critical.
            m_Actions = new IxneVia.Client.CommonUtils.SharedFramework.ActionQueue(syncContext, "LoginService");
            m_Actions.ThreadDispatcherUnhandledException += (sender, args) =>
            {
                _logger.LogCriticalEx("Login service Unhandled exception occurred", args.Exception);
            };

            UpdateOldSettings();
            Initialize();
        }

        #endregion
        #region Ixnevia login action

        /// <summary>
        /// login to the server
        /// </summary>
        public void PerformSocialLogin(IxneVia.BL.Interfaces.Enums.eSocialNetwork network, Action<SocialLoginResult> callback)
        {
            // CreateSocialLogin runs inside the queued action and may answer the callback itself;
            // in that case it returns null and nothing more happens here.
            m_Actions.RegisterAsyncAction(() =>
            {
                var login = CreateSocialLogin(network, callback);
                if (login == null)
                {
                    // result is reported to the caller from CreateLoginObject, in case no login object has been created
                    return;
                }
                login.Perform().ContinueWith(task =>
                {
                    // A failed social login is unsubscribed, removed from the pending set and
                    // disposed. The callback still gets the failed result. A success is handled by
                    // OnLoggedIn before this continuation.
                    if (!task.Result.Success)
                    {
                        ClearSocialLogin(login);
                    }

                    callback.Invoke(task.Result);
                });
            });
        }

        /// <summary>
        /// login to the server
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        public void PerformIxneviaLogin(string username, string password, object extra, Action<IxneviaLoginResult> callback)
        {
            m_Actions.RegisterAsyncAction(() =>
            {
                // The status is checked inside the queued action, so a logout or login queued
                // earlier has already run by the time this check happens.
                if (ConnectionStatus == IxneVia.BL.Interfaces.Enums.eCSConnectionStatus.online)
                {
                    callback.Invoke(new IxneviaLoginResult(false, eIxneviaLoginError.AlreadyConnected));
                    return;
                }

                // Creating the object resets any existing login object, so this call replaces an
                // earlier session rather than running next to it.
                IxneviaLogin login = CreateIxneviaLoginObject();
                ConnectionStatus = IxneVia.BL.Interfaces.Enums.eCSConnectionStatus.connecting;
                login.Perform(username, password, extra).ContinueWith(task =>
                {
                    if (!task.Result.Success)
                    {
                        // Logout(false) keeps saved user data but resets the login object and the
                        // status back to offline. The callback below is invoked with the failed
                        // result either way.
                        Logout(false);
                    }
                        callback.Invoke(task.Result);
                }).Wait();
            });
        }

        public void PerformSessionLogin(string UID, string token, Action<IxneviaLoginResult> callback)
        {
            m_Actions.RegisterAsyncAction(() =>
            {
                var login = CreateIxneviaLoginObject();
                if (login == null)
                {
                    return;
                }

                // This continuation is not waited on, so the queued action ends before the session
                // login completes. The connection status is left unchanged here until OnLoggedIn
                // sets it to online.
                login.Perform(UID, token).ContinueWith((task) =>
                {
                    callback.Invoke(task.Result);
                });
            });
        }

        /// <summary>
        /// Setting a valid token into the login service. Results with user login
        /// </summary>
        /// <param name="encodedToken"></param>
        public void SetToken(string encodedToken, Action<IxneviaUserProfile> callback)
        {
            m_Actions.RegisterAsyncAction(() =>
            {
                // A token is accepted only while fully offline, so it cannot overwrite an active,
                // connecting or disconnecting session.
                if (string.IsNullOrEmpty(encodedToken) || ConnectionStatus != IxneVia.BL.Interfaces.Enums.eCSConnectionStatus.offline)
                {
                    _logger.LogError("Token is either empty or an attempt to set token when not offline has been made");
                    callback.Invoke(null);
                    return;
                }
                ConnectionStatus = IxneVia.BL.Interfaces.Enums.eCSConnectionStatus.connecting;

                // Connect returns a bool. On success, _token is expected to have been set by
                // OnLoggedIn during the connect, since that handler is what assigns it.
                CreateIxneviaLoginObject().Connect(encodedToken).ContinueWith(task =>
                 {
                     if (!task.Result)
                     {
                        _logger.LogError("Token is invalid. Could not log user in");
                        // An invalid token is treated like a user logout, which also clears the
                        // token saved in LoginSettings.
                        Logout(true);
                        callback.Invoke(null);
                        return;
                     }

                     // Connect reported success but no OnLoggedIn assigned a token, so the service
                     // cannot act as logged in and logs out.
                     if (_token == null)
                     {
                         _logger.LogError("null Token. log out");
                         Logout(false);
                         callback.Invoke(null);
                         return;
                     }

                    // GetCurrentUser queues the profile fetch, so the callback is answered in a
                    // later queued action, not inside this continuation.
                    GetCurrentUser(callback);
                     
                 }).Wait();
            });
        }

        /// <summary>
        /// gets the user details from the connected user
        /// </summary>
        public void GetCurrentUser(Action<IxneviaUserProfile> callback = null)
        {
            // Checked before queueing, so with no token the callback is answered at once on the
            // caller's thread with null.
            if (_token == null)
            {
                callback?.Invoke(null);
                return;
            }

            m_Actions.RegisterAsyncAction(() =>
            {
                // With no reset, FetchUserProfile returns without a network call when a native
                // profile is already cached, so the callback may get the cached profile.
                var task = FetchUserProfile();
                task.Wait();
                callback?.Invoke(UserProfile);
            });
        }

        public void RefreshUserProfile(Action<IxneviaUserProfile> callback = null)
        {
            m_Actions.RegisterAsyncAction(() =>
            {
                // Forces a fresh GetUser call even when a profile is cached. The callback gets
                // UserProfile whether or not the fetch succeeded.
                var task = FetchUserProfile(true);
                task.Wait();
                callback?.Invoke(UserProfile);
            });
        }

        /// <summary>
        /// login to the server
        /// </summary>
        /// <param name="userOrEmail"></param>
        /// <param name="password"></param>
        public void Login(string userOrEmail, string password)
        {
            m_Actions.RegisterAsyncAction(() =>
            {
                // Runs only from a clean state: no token and fully offline. Otherwise the request
                // is dropped without any notice.
                if (_token != null || ConnectionStatus != IxneVia.BL.Interfaces.Enums.eCSConnectionStatus.offline)
                {
                    return;
                }
                CreateIxneviaLoginObject().Perform(userOrEmail, password).ContinueWith(t =>
                {
                    if (!t.Result.Success)
                    {
                        // Only an InternalServerError failure logs out as by-user, which also runs
                        // UserProfile.Logout. Every other failure logs out with byUser false.
                        Logout(t.Result.ErrorCode == eIxneviaLoginError.InternalServerError);
                    }
                }).Wait();
            });
        }

        /// <summary>
        /// login to the server
        /// </summary>
        public void Login()
        {
            // Reconnects using the token that Initialize loaded or that a previous login left
            // behind. It does nothing unless offline with a token.
            m_Actions.RegisterAsyncAction(() =>
            {
                if (ConnectionStatus != IxneVia.BL.Interfaces.Enums.eCSConnectionStatus.offline)
                {
                    return;
                }
                if (_token == null)
                {
                    return;
                }

                CreateIxneviaLoginObject().Connect(_token.EncodedToken).Wait();
                // Runs after the connect has finished, so a successful reconnect can also trigger
                // the once-a-day renewal.
                RenewTokenDaily();
            });
        }

        /// <summary>
        /// logout from the server (and also from the client)
        /// </summary>
        /// <param name="byUser">should we clear saved username + password + end all problematic stuff</param>
        public void Logout(bool byUser, Action<string> callback = null)
        {
            m_Actions.RegisterAsyncAction(() =>
                {
                    // The username is captured before the profile is changed, so the event and the
                    // callback get the name of the user who was logged out.
                    var user = UserProfile != null ? UserProfile.Username : string.Empty;
                    try
                    {
                        if (_token != null)
                        {
                            _logger.LogInfo($"logou out user (${byUser})");
                        }
                        // The status passes through disconnecting to offline, so
                        // ConnectionStatusChanged fires twice when starting from online.
                        ConnectionStatus = IxneVia.BL.Interfaces.Enums.eCSConnectionStatus.disconnecting;

                        _profileExtensionsSyncer?.Dispose();
                        _profileExtensionsSyncer = null;

                        _token = null;
                        // Unsubscribes before calling the old object's Logout, so any events it
                        // raises while shutting down never reach this service.
                        ResetLoginObject();
                        ClearAllSocialLogins();
                        if (UserProfile != null)
                        {
                            UserProfile.UpdateToken(null);
                        }
                        // Clears the persisted token, so the next start's Initialize finds an
                        // empty string and stays logged out.
                        LoginSettings.SetToken(string.Empty);
                        // Only a user-requested logout calls UserProfile.Logout. Logouts caused by
                        // failures or invalid tokens keep whatever that call would clear.
                        if (byUser && UserProfile != null)
                        {
                            UserProfile.Logout();
                        }
                        ConnectionStatus = IxneVia.BL.Interfaces.Enums.eCSConnectionStatus.offline;
                        // LogActionPerformed carries the username on logout; OnLoggedIn raises the
                        // same event with null.
                        LogActionPerformed?.Invoke(user);
                    }
                    finally
                    {
                        // The callback always runs, even if a cleanup step above throws.
                        callback?.Invoke(user);
                    }

                });
        }

        public void CancelAccountDeletion(Action<CancelAccountDeletionResult> callback)
        {
            m_Actions.RegisterAsyncAction(() =>
                {
                    // Needs both an online status and a live login object; the suspension flag
                    // comes from the user profile.
                    if (ConnectionStatus != IxneVia.BL.Interfaces.Enums.eCSConnectionStatus.online || _login == null)
                    {
                        callback.Invoke(new CancelAccountDeletionResult(false, eCancelAccountDeletionError.NotConnected));
                        return;
                    }

                    if (!UserProfile.Suspended)
                    {
                        callback.Invoke(new CancelAccountDeletionResult(false, eCancelAccountDeletionError.UserNotSuspended));
                        return;
                    }

                    _login.CancelAccountDeletion().ContinueWith(task =>
                    {
                        if (task.Result.Success)
                        {
                            _logger.LogInfo("success canceling account deletion, renewing");
                            // After a successful cancellation the token is renewed through the
                            // queue, so the token's suspended flag can refresh. The argument is
                            // ignored by DoRenewAsync.
                            DoRenewAsync(null);
                        }
                        callback?.Invoke(task.Result);
                    }).Wait();
                });
        }

        /// <summary>
        /// Not queued. It uses whichever login object is current at the moment of the call and
        /// returns null when there is none.
        /// </summary>
        public async Task<string> GenerateShortLivedToken(string uid)
        {
            if (_login == null)
            {
                return null;
            }

            return await _login.GenerateShortLivedToken(uid);
        }

        private void Initialize()
        {
            bool isDeveloper = false;
            // The developer flag is read before the token so it can still be passed to the profile
            // when no token is stored.
            LoginSettings.GetIsDeveloper(out isDeveloper);
            try
            {
                string enctoken = null;
                // Returning early inside the try still runs the finally, so UserProfile is always
                // created, at worst with a null token.
                if (!LoginSettings.GetToken(out enctoken))
                {
                    return;
                }
                if (string.IsNullOrEmpty(enctoken))
                {
                    return;
                }

                try
                {
                    // A token that cannot be decoded leaves _token null and is only logged; the
                    // stored string stays in settings.
                    _token = IxneviaToken.Decode(enctoken);
                }
                catch (Exception e)
                {
                    _logger.LogErrorEx("Failed to decode token", e);
                    return;
                }

                // An expired stored token queues a by-user logout and drops the developer flag for
                // the profile built in the finally.
                if (_token.Expired)
                {
                    _logger.LogInfo("token expired, logout..");
                    isDeveloper = false;
                    _token = null;
                    Logout(true);

                    // The expiry is reported to analytics only once the login session has
                    // initialized; the handler removes itself after the first call.
                    LoginSession.Instance.LoginSessionInitialized += Instance_LoginSessionInitialized;
                }
            }
            finally
            {
                UserProfile = new IxneviaUserProfile(_token, isDeveloper);
            }
        }

        private void UpdateOldSettings()
        {
            // Copies this account setting into LoginSettings' developer flag. It only ever sets
            // true; it never clears the flag.
            if (SettingsBL.StaticAccounts.Credentials_IxneviaDev.Value)
            {
                LoginSettings.SetDeveloper(true);
            }
        }

        #endregion

        #region renew token

        /// <summary>
        /// Created lazily and shared for the lifetime of the service, so the TokenInvalidated
        /// handler is attached only once.
        /// </summary>
        private TokenRenewalManager<IxneviaToken> _tokenRenewal;

        /// <summary>
        /// get the current instance of the renewal timer
        /// we have only one for all types
        /// </summary>
        /// <returns></returns>
        private TokenRenewalManager<IxneviaToken> GetRenewalTimer()
        {
            if (_tokenRenewal == null)
            {

                // The manager's renewal callback is DoRenewAsync, so timed renewals go through the
                // action queue like every other operation.
                _tokenRenewal = new TokenRenewalManager<IxneviaToken>("loginService", DoRenewAsync);
                _tokenRenewal.TokenInvalidated += () =>
                {
                    _logger?.LogWarning("Renewal Invalid token, logout..");
                    Logout(false);
                };

            }
            return _tokenRenewal;
        }



        #endregion

        #region Properties
        /// <summary>
        /// The queue created in the constructor; every queued public operation runs through it.
        /// </summary>
        ActionQueue m_Actions;

        /// <summary>
        /// The one current login object, either an IxneviaLogin or the social login that won. It is
        /// replaced or cleared only under lock(this).
        /// </summary>
        private LoginBase _login;

        /// <summary>
        /// the connection status of the service
        /// </summary>
        private IxneVia.BL.Interfaces.Enums.eCSConnectionStatus _status = IxneVia.BL.Interfaces.Enums.eCSConnectionStatus.offline;
        public IxneVia.BL.Interfaces.Enums.eCSConnectionStatus ConnectionStatus
        {
            get
            {
                return _status;
            }
            // Setting the same value again does nothing. A real change is logged and raises
            // ConnectionStatusChanged with the new status first and the previous status second.
            private set
            {
                if (value == _status)
                {
                    return;
                }

                var previousStatus = _status;
                _status = value;

                _logger.LogInfo("Login state changed |{0}| -> |{1}|", previousStatus, _status);

                ConnectionStatusChanged?.Invoke(_status, previousStatus);             
            }
        }

        /// <summary>
        /// Assigned in Initialize, OnLoggedIn and OnTokenRenew, and nulled by Logout or an expired
        /// stored token.
        /// </summary>
        private IxneviaToken _token = null;

        public IxneviaToken Token
        {
            get
            {
                return _token;
            }
        }

        public string EncodedToken
        {
            get
            {
                // Returns an empty string, never null, when there is no token.
                return _token?.EncodedToken ?? string.Empty;
            }
        }

        public IxneviaUserProfile UserProfile { get; private set; } = null;

        // Fetch User's extensions from Profile and returns their UIDs
        private ProfileExtensionsSyncer _profileExtensionsSyncer;
        /// <summary>
        /// Before login or after logout there is no syncer, so this returns an already-completed
        /// empty list rather than null.
        /// </summary>
        public Task<IReadOnlyList<string>> FetchProfileExtensionsAsync()
        {
            return _profileExtensionsSyncer?.FetchInstalledAppUidsAsync() ?? Task.FromResult(Array.Empty<string>() as IReadOnlyList<string>);
        }


        public string Username
        {
            get
            {
                return UserProfile?.Username;
            }
        }

        public string UserEmail
        {
            get
            {
                return UserProfile.Email;
            }
        }

        public bool LoggedIn
        {
            get
            {
                // A developer profile counts as logged in even when the status is not online.
                return ConnectionStatus == IxneVia.BL.Interfaces.Enums.eCSConnectionStatus.online || UserProfile.Developer;
            }
        }

        public bool IsDeveloper
        {
            get
            {
                return UserProfile != null
                    && UserProfile.Developer;
            }
        }

        // Determines whether the user account was created with social network or not
        public bool IsSocailLogin
        {
            get
            {
                // True either when the token's scope marks it as a social login or when the
                // current login object is a SocialLogin.
                return (_token != null && _token.Scope == IxneviaToken.eScope.SocialLogin) 
                    || _login is SocialLogin;
            }
        }

        public event Action<IxneviaUserProfile> UserProfileChanged;

        #endregion

        #region Event
        public event Action<string> LogActionPerformed;
        public event Action<IxneVia.BL.Interfaces.Enums.eSocialNetwork, string> LoginConnectionError;
        public event Action<IxneVia.BL.Interfaces.Enums.eCSConnectionStatus, IxneVia.BL.Interfaces.Enums.eCSConnectionStatus> ConnectionStatusChanged;
        #endregion

        #region Private Methods

        /// <summary>
        /// Every login object, Ixnevia or social, reports success here. The token is stored and the
        /// status set to online before GetCurrentUser runs, because GetCurrentUser gives up when
        /// _token is null. The renewal timer and a fresh ProfileExtensionsSyncer start only for the
        /// login that HandleNewLoginSession accepts.
        /// </summary>
        private void OnLoggedIn(object sender, LoginEventsArgs args)
        {
            var login = sender as LoginBase;
            if (!HandleNewLoginSession(login))
            {
                return;
            }

            UserProfile.UpdateTokenAndProfile(args.Token, args.Profile);
            UpdatePersistentUserInfo(args.Profile);


            _token = args.Token;
            ConnectionStatus = IxneVia.BL.Interfaces.Enums.eCSConnectionStatus.online;

            _logger.LogInfo("logged in to Ixnevia " + args.Token.Id);
            LogActionPerformed?.Invoke(null);
            GetRenewalTimer().StartRenewTimer(_token);

            GetCurrentUser();

            _profileExtensionsSyncer?.Dispose();
            _profileExtensionsSyncer = new ProfileExtensionsSyncer(this);
            _profileExtensionsSyncer.Start();
        }
        /// <summary>
        /// The first login to report in is adopted when no object is current. A different object
        /// arriving after that is disposed and rejected, so only one session wins. On acceptance,
        /// every other pending social login is dropped.
        /// </summary>
        private bool HandleNewLoginSession(LoginBase newLogin)
        {
            // The lock is on this instance, the same object CreateIxneviaLoginObject and
            // ResetLoginObject lock.
            lock (this)
            {
                if (_login == null)
                {
                    _login = newLogin;
                    _logger.LogInfo("new login session " + newLogin);
                }
                else if (_login != newLogin)
                {
                    _logger.LogWarning("multiple log, ignore login  " + newLogin);
                    newLogin.Dispose();
                    // The as-cast yields null for a non-social login, and ClearSocialLogin then
                    // returns without doing anything.
                    ClearSocialLogin(newLogin as SocialLogin);
                    return false;
                }

                ClearAllSocialLogins();
                return true;
            }
        }

        private void OnTokenRenew(object sender, LoginEventsArgs args)
        {
            _logger.LogInfo("Ixnevia login token renew!");

            // Both flags are compared against the profile before the token is replaced, because
            // UpdateToken below overwrites them.
            var verificationChanged = UserProfile.Unverified != args.Token.Unverified;
            var newSuspended = UserProfile.Suspended != args.Token.Suspended;

            _token = args.Token;

            UserProfile.UpdateToken(args.Token);

            // Each renewed token re-arms the renewal timer from that token.
            GetRenewalTimer()?.StartRenewTimer(_token);

            if (verificationChanged || newSuspended)
            {
                _logger.LogInfo("User updated({0}): verified ({1}) suspended({2})", args.Token.Id, verificationChanged, newSuspended);
                // The refetch is started without waiting, so this handler returns before the
                // profile is updated.
                FetchUserProfile(true);
            }
        }

        private void OnDisconnected(object sender, DisconnectedEventsArgs args)
        {
            var login = sender as LoginBase;
            // A sender that is not the current login is a pending or rejected social login, so
            // only it is dropped. The session itself stays.
            if (login != _login)
            {
                _logger.LogWarning("Social Login disconnected: " + args.Error);
                ClearSocialLogin(login as SocialLogin);
                if (ConnectionStatus != IxneVia.BL.Interfaces.Enums.eCSConnectionStatus.online)
                {
                    // only notify as error if login was successful and we were not connected afterwards
                    NotifyConnectionLoginError(login, args.Error);
                }
                return;
            }

            _logger.LogWarning("User Disconnected from server... logout");
            // Losing the server connection on the current login is handled as a by-user logout,
            // which also clears the saved token.
            Logout(true);
        }

        private void NotifyConnectionLoginError(LoginBase login, string error)
        {
            var handler = LoginConnectionError;
            if (handler != null)
            {
                // Non-social logins are reported with the enum's default network value.
                IxneVia.BL.Interfaces.Enums.eSocialNetwork network = default(IxneVia.BL.Interfaces.Enums.eSocialNetwork);
                if (login is SocialLogin)
                {
                    network = ((SocialLogin)login).Network;
                }
                LoginConnectionError?.Invoke(network, error);
            }
        }

        private void NotifyTokenExpired()
        {
            LoginSession.Instance.IxneviaService.SendAnalyticsCounterAsync(eIxneviaAnalytics.token_expired, 1);
        }

        #endregion

        #region Login Method Calls

        /// <summary>
        /// Always builds a new IxneviaLogin and makes it current, after resetting any existing one.
        /// Because C# locks are re-entrant, the nested ResetLoginObject can take the same lock.
        /// </summary>
        private IxneVia.Client.BL.Managers.Login.Ixnevia.IxneviaLogin CreateIxneviaLoginObject()
        {
            lock (this)
            {
                if (_login != null)
                {
                    _logger.LogWarning("Override existing login object!");
                }
                ResetLoginObject();
                _login = new IxneVia.Client.BL.Managers.Login.Ixnevia.IxneviaLogin();
                _login.OnLoggedIn += OnLoggedIn;
                _login.TokenRenew += OnTokenRenew;
                _login.Disconnected += OnDisconnected;

                return _login as IxneviaLogin;
            }
        }

        private SocialLogin CreateSocialLogin(IxneVia.BL.Interfaces.Enums.eSocialNetwork network, Action<SocialLoginResult> callback)
        {
            lock (_activeSocialLogins)
            {
                // Identify wheather client doesn't needs to initiate new Login
                if (ConnectionStatus == IxneVia.BL.Interfaces.Enums.eCSConnectionStatus.online)
                {
                    callback.Invoke(new SocialLoginResult(false, eSocialLoginError.AlreadyConnected));
                    return null;
                }
                else if (ConnectionStatus == IxneVia.BL.Interfaces.Enums.eCSConnectionStatus.connecting)
                {
                    // In case logit to another service we cancel the first and pefrom login again
                    if (_activeSocialLogins.ContainsKey(network)) 
                    {                        
                        // While connecting, a second request for a network that already has a
                        // pending login re-runs that login's user step with true. Its result goes
                        // to this callback, and no new object is created.
                        _activeSocialLogins[network].PerformUserLogin(true)
                        .ContinueWith(task =>
                        {
                            callback.Invoke(task.Result);
                        });
                        return null;
                    }
                }

                // Add New Login
                SocialLogin login = new SocialLogin(network);
                login.OnLoggedIn += OnLoggedIn;
                login.Disconnected += OnDisconnected;
                login.TokenRenew += OnTokenRenew;
                // Outside that connecting case, the indexer assignment replaces any entry for the
                // same network.
                _activeSocialLogins[network] = login;
                return login;
            }
        }

        private void ClearSocialLogin(SocialLogin login)
        {
            if (login == null)
            {
                return;
            }

            lock (_activeSocialLogins)
            {
                // Removes whichever entry is stored under this login's network. Then the handlers
                // are detached and the login is disposed.
                if (_activeSocialLogins.ContainsKey(login.Network))
                {
                    _activeSocialLogins.Remove(login.Network);
                }

                login.OnLoggedIn -= OnLoggedIn;
                login.Disconnected -= OnDisconnected;
                login.TokenRenew -= OnTokenRenew;

                login.Dispose();
            }
        }

        // After successfull login, we need to stop inititing other social networks
        private void ClearAllSocialLogins()
        {
            lock (_activeSocialLogins)
            {
                // Pending logins are disposed except the one that became _login, which stays alive
                // as the session. The dictionary is emptied in both cases.
                foreach (var login in _activeSocialLogins.Values)
                {
                    if (login != _login)
                    {
                        login.OnLoggedIn -= OnLoggedIn;
                        login.Disconnected -= OnDisconnected;
                        login.TokenRenew -= OnTokenRenew;
                        login.Dispose();
                    }
                }

                _activeSocialLogins.Clear();
            }
        }

        /// <summary>
        /// Detaches the handlers before calling Logout on the old object and then nulls _login.
        /// Does nothing when no object is current.
        /// </summary>
        private void ResetLoginObject()
        {
            lock (this)
            {
                if (_login == null)
                {
                    return;
                }
                _logger.LogInfo("reset login session: " + _login);
                _login.OnLoggedIn -= OnLoggedIn;
                _login.TokenRenew -= OnTokenRenew;
                _login.Disconnected -= OnDisconnected;
                _login.Logout();
                _login = null;
            }
        }

        /// <summary>
        /// Returns false with no token or no login object. With a cached native profile and no
        /// reset, it returns true without a network call. Otherwise it calls GetUser and applies
        /// the result.
        /// </summary>
        private async Task<bool> FetchUserProfile(bool reset = false)
        {
            if (_token == null || _login == null)
            {
                return false;
            }

            // Return success only if there is a token and previous GetUser has succeeded while not resetting
            if (UserProfile.Native != null && !reset)
            {
                return true;
            }

            var wasProfileNull = UserProfile.Native == null;

            var result = await _login.GetUser(_token, wasProfileNull);

            // On a refresh, a null result keeps the existing profile. For example, with reset
            // true, a cached profile and GetUser returning null, nothing is updated, the listeners
            // are still notified and the method returns true.
            if(wasProfileNull || result != null) // WasProfileNull is required since result may be null in two cases: 1. Exception 2. Still not having a profile
            {
                UserProfile.UpdateNativeProfile(result);
                UpdatePersistentUserInfo(UserProfile.Native);
            }         

            // Only a first fetch that still yields no profile returns false, and then listeners
            // are not notified.
            if (UserProfile.Native == null && wasProfileNull)
            {
                return false;
            }

            NotifyUserProfileChanged();
            return true;
        }


        #endregion
        #region Renew Token

        private void RenewTokenDaily()
        {
            try
            {
                if (_token == null)
                {
                    return;
                }

                // The baseline is the token's issue time. LoginSettings may replace it through the
                // ref argument with the last stored renewal time.
                var previousRenewTimeStamp = _token.IssuedAt.ToUniversalTime();
                LoginSettings.GetTokenRenewTimeStampUTC(ref previousRenewTimeStamp);
                // Renews once more than 24 hours have passed. For example, a last renewal at 08:00
                // and a check at 09:00 the next day gives 25 hours, so DoRenew runs. Any exception
                // is only logged.
                if ((DateTime.UtcNow - previousRenewTimeStamp).TotalHours > 24)
                {
                    _logger.LogInfo("time to renew...");
                    DoRenew();
                }
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Daily renew error", e);
            }
        }

        /// <summary>
        /// The token argument is ignored. The queued DoRenew always renews the current _token.
        /// </summary>
        private void DoRenewAsync(IxneviaToken token)
        {
            m_Actions.RegisterAsyncAction(() => DoRenew());
        }

        private void DoRenew()
        {
            if (_login == null)
            {
                _logger.LogError("no login object to renew!");
                return;
            }

            // Waited on, so the queued action holds until the outcome has been handled.
            _login.RenewToken(_token).ContinueWith(task =>
            {
                try
                {
                    if (task.Result.Success)
                    {
                        _logger.LogInfo("token renew success!");


                        // This timestamp is the one RenewTokenDaily reads as its baseline. _token
                        // itself is replaced in OnTokenRenew, not here.
                        LoginSettings.SetTokenRenewTimeStamp(DateTime.UtcNow);
                        return;
                    }

                    if (task.Result.ErrorCode.HasValue)
                    {
                        switch (task.Result.ErrorCode.Value)
                        {
                            case eTokenRenewError.TokenNotValid:
                                _logger.LogError("Renew token failure! token is not valid any more, disconnecting");
                                // A token the server rejects ends the session as if the user
                                // logged out, including clearing the saved token.
                                Logout(true);
                                break;
                            case eTokenRenewError.NetworkError:
                                _logger.LogWarning("Renew token network error, retrying");
                                // A network failure re-arms the renewal timer with the current
                                // token rather than retrying at once.
                                GetRenewalTimer()?.StartRenewTimer(_token);
                                break;
                            case eTokenRenewError.InternalError:
                                // An internal error, or a failure with no error code, is only
                                // logged; the token and the session are left as they are.
                                _logger.LogCritical("Renew token Unknown error error");
                                break;
                        }
                    }
                }
                catch (Exception e)
                {
                    _logger.LogErrorEx("new callback error", e);
                }

            }).Wait();
        }

        #endregion

        private static readonly string kEditProfileBaseUrl = "https://www.profile-host.example/pages/client/edit-profile.html";

        /// <summary>
        /// Reads the token from the LoginSession singleton's service rather than this instance's
        /// field. It returns null when there is no token, when the token has expired or when
        /// building the URL throws.
        /// </summary>
        public string GetUpdateProfileUrl()
        {
            try
            {
                var token = LoginSession.Instance.NewLoginService.Token;
                if (token == null || token.Expired)
                {
                    return null;
                }

                // The user id goes in the query string and the encoded token goes after the '#'.
                var url = $"{kEditProfileBaseUrl}?Username={token.Id}#Key={token.EncodedToken}";
                url = addTestingVarIfNeeded(url);
                return url;
            }
            catch (Exception e)
            {
                _logger.LogError("Failed to get Update Profile url: ", e);
                return null;
            }      
        }

        /// <summary>
        /// Appends a testing flag only when the service has testing enabled. For example, "x?a=1"
        /// becomes "x?a=1&amp;Testing=true" and "x" becomes "x?Testing=true".
        /// </summary>
        private string addTestingVarIfNeeded(string retval)
        {
            if (LoginSession.Instance.IxneviaService.TestingEnabled)
            {
                if (retval.Contains("?"))
                {
                    retval += $"&Testing=true";
                }
                else
                {
                    retval += $"?Testing=true";
                }
            }
            return retval;
        }

        /// <summary>
        /// Registered only by Initialize when the stored token has expired. It unsubscribes first
        /// so the analytics counter is sent at most once, and a failure there is only warned.
        /// </summary>
        private void Instance_LoginSessionInitialized(object sender, EventArgs e)
        {
            try
            {
                LoginSession.Instance.LoginSessionInitialized -= Instance_LoginSessionInitialized;

                NotifyTokenExpired();
            }
            catch (Exception ex)
            {
                _logger.LogWarningEx("failed to send token expired tracking", ex);
            }
        }

        /// <summary>
        /// A null profile is ignored; otherwise the profile's username is passed with a null first
        /// argument.
        /// </summary>
        private void UpdatePersistentUserInfo(global::Ixnevia.Login.Model.UserProfile profile)
        {
            if (profile == null)
            {
                return;
            }
            LoginSession.Instance.UpdatesServiceManager.UpdateUserInfo(null, profile.Username);
        }

        /// <summary>
        /// Raises UserProfileChanged with the current profile object; FetchUserProfile calls it
        /// after each successful fetch.
        /// </summary>
        private void NotifyUserProfileChanged()
        {
            UserProfileChanged?.Invoke(UserProfile);
        }
    }
}
