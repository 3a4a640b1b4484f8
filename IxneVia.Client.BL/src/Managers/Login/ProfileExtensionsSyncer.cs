/*
 * Keeps the store server's record of the user's installed apps current by posting the installed
 * extension UIDs, and can read that record back. Start sets up a 24-hour SleepAwareTimer and
 * subscribes to the extension manager's events; the initial load, new installations, removals and
 * timer ticks all call TriggerSync. TriggerSync sets a pending flag, and ProcessPendingSyncsAsync
 * drains it with a single worker, so bursts of triggers become back-to-back posts rather than
 * parallel ones. Requests get their authorisation value from GetToken, since this class is passed
 * to each RestApiRequest as its delegate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Ixnevia.Extensions;
using IxneVia.Client.BL.ODKv2.Managers.DataManager;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.Utils;
using IxneVia.Client.CommonUtils.Web.RestApi;

namespace IxneVia.Client.BL.Managers.Login
{
    internal class ProfileExtensionsSyncer : IDisposable, IRestApiRequestDelegate
    {
        private static readonly ILogger _logger = LogHelper.GetLogger(false);
        private const string kSyncUserAppsPath = "users/apps/sync";
        private const string kFetchUserAppsPath = "users/apps";
        private const string kStoreApiServerBaseFallback = "https://api.appstore.example/";
        private static readonly TimeSpan kSyncInterval = TimeSpan.FromHours(24);
        private readonly global::Ixnevia.Login.ILoginService _loginService;
        private SleepAwareTimer _syncTimer;
        /// <summary>
        /// 1 while a worker is draining pending syncs, 0 otherwise.
        /// </summary>
        private int _running;
        /// <summary>
        /// 1 when a post has been requested but not yet started.
        /// </summary>
        private int _pendingSync;

        public ProfileExtensionsSyncer(global::Ixnevia.Login.ILoginService loginService)
        {
            _loginService = loginService;
        }

        public void Start()
        {
            // Locking on the instance serialises Start and Dispose. Calling Start again disposes
            // the previous timer before creating a new one.
            lock (this)
            {
                _syncTimer?.Dispose();
                // The first tick comes after a full interval; the start-up sync comes from the
                // load handler instead.
                _syncTimer = new SleepAwareTimer(OnTick, null, kSyncInterval, kSyncInterval);

                var extensionDataManager = LoginSession.Instance.ExtensionDataManager;
                if (extensionDataManager != null)
                {
                    // Removing before adding keeps a single subscription across repeated Start
                    // calls.
                    extensionDataManager.ExtensionRemoved -= OnExtensionRemoved;
                    extensionDataManager.ExtensionRemoved += OnExtensionRemoved;

                    // If the manager has already loaded, the handler is called directly instead of
                    // waiting for Loaded.
                    if (extensionDataManager.IsLoaded)
                    {
                        OnExtensionsInitiallyLoaded(extensionDataManager, EventArgs.Empty);
                    }
                    else
                    {
                        extensionDataManager.Loaded -= OnExtensionsInitiallyLoaded;
                        extensionDataManager.Loaded += OnExtensionsInitiallyLoaded;
                    }
                }
            }
        }

        public void Dispose()
        {
            lock (this)
            {
                _syncTimer?.Dispose();
                _syncTimer = null;

                var extensionDataManager = LoginSession.Instance.ExtensionDataManager;
                if (extensionDataManager != null)
                {
                    extensionDataManager.Loaded -= OnExtensionsInitiallyLoaded;
                    extensionDataManager.ExtensionLoaded -= OnExtensionLoaded;
                    extensionDataManager.ExtensionRemoved -= OnExtensionRemoved;
                }
            }
        }

        public async Task PostInstalledExtensionsAsync()
        {
            try
            {
                // Without a token nothing is posted.
                if (string.IsNullOrEmpty(_loginService?.EncodedToken))
                {
                    return;
                }

                var apiServerBase = LoginSession.Instance.IxneviaService?.API?.StoreAPIServerBaseURL;
                if (string.IsNullOrEmpty(apiServerBase))
                {
                    apiServerBase = kStoreApiServerBaseFallback;
                }

                var fullPath = apiServerBase.TrimEnd('/') + "/" + kSyncUserAppsPath;
                var request = new RestApiRequest(this);
                // A missing manager or list gives an empty array, so an empty uids list is posted.
                var uids = LoginSession.Instance.ExtensionDataManager?.GetUserInstalledExtensions()?
                    .Select(ext => ((IInternalExtensionData)ext).UID)
                    .Where(uid => !string.IsNullOrEmpty(uid))
                    .ToArray() ?? Array.Empty<string>();
                var body = JsonConvert.SerializeObject(new { muid = MuidHelper.MUIDV2, uids = uids, machine_name = Environment.MachineName });
                // The result's Key carries the status; FetchUserAppsAsync reads the response body
                // from Value.
                var result = await request.PostAsync(fullPath, body);

                if (!result.Key.Success)
                {
                    _logger.LogWarning("ProfileExtensionsSyncer post failed (status: {0}, error: {1})", result.Key.StatusCode, result.Key.ErrorCode);
                    return;
                }

                _logger.LogInfo("ProfileExtensionsSyncer posted {0} apps", uids.Length);
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("ProfileExtensionsSyncer post error", ex);
            }
        }

        public async Task<IReadOnlyList<string>> FetchInstalledAppUidsAsync()
        {
            var response = await FetchUserAppsAsync().ConfigureAwait(false);
            // The keys of Apps are taken as app UIDs; a null response gives an empty array.
            return response?.Apps?.Keys?.Where(uid => !string.IsNullOrEmpty(uid)).ToArray() ?? Array.Empty<string>();
        }

        /// <summary>
        /// Returns null when there is no token, the request fails, or an exception is thrown.
        /// </summary>
        public async Task<UserAppsResponse> FetchUserAppsAsync()
        {
            try
            {
                if (string.IsNullOrEmpty(_loginService?.EncodedToken))
                {
                    return null;
                }

                var apiServerBase = LoginSession.Instance.IxneviaService?.API?.StoreAPIServerBaseURL;
                if (string.IsNullOrEmpty(apiServerBase))
                {
                    apiServerBase = kStoreApiServerBaseFallback;
                }

                var fullPath = apiServerBase.TrimEnd('/') + "/" + kFetchUserAppsPath;
                var request = new RestApiRequest(this);
                var result = await request.GetAsync(fullPath);

                if (!result.Key.Success)
                {
                    _logger.LogWarning("ProfileExtensionsSyncer fetch failed (status: {0}, error: {1})", result.Key.StatusCode, result.Key.ErrorCode);
                    return null;
                }

                var response = JsonConvert.DeserializeObject<UserAppsResponse>(result.Value);
                _logger.LogInfo("ProfileExtensionsSyncer fetched {0} apps", response?.Apps?.Count ?? 0);
                return response;
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("ProfileExtensionsSyncer fetch error", ex);
                return null;
            }
        }

        private void TriggerSync()
        {
            // Several triggers before the worker clears the flag collapse into one post.
            Interlocked.Exchange(ref _pendingSync, 1);
            // The task is not awaited; its errors are caught and logged inside.
            _ = ProcessPendingSyncsAsync();
        }

        private async Task ProcessPendingSyncsAsync()
        {
            // Only one worker runs at a time; a second caller returns and leaves its flag for the
            // running worker.
            if (Interlocked.CompareExchange(ref _running, 1, 0) != 0)
            {
                return;
            }

            do
            {
                try
                {
                    // The flag is cleared before each post, so a trigger that arrives during a
                    // post causes one more pass.
                    while (Interlocked.Exchange(ref _pendingSync, 0) == 1)
                    {
                        await PostInstalledExtensionsAsync().ConfigureAwait(false);
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogErrorEx("ProcessPendingSyncsAsync error", ex);
                }

                // The gate is released before the recheck. A trigger landing after the last
                // Exchange but before this write found _running at 1 and returned, so only this
                // recheck notices it.
                Volatile.Write(ref _running, 0);

                // If work is pending again, the loop condition tries to reacquire the gate; if
                // another caller took it first, this worker exits.
                if (Volatile.Read(ref _pendingSync) == 0)
                {
                    break;
                }
            }
            while (Interlocked.CompareExchange(ref _running, 1, 0) == 0);
        }

        private void OnTick(object state)
        {
            try
            {
                TriggerSync();
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("ProfileExtensionsSyncer tick error", ex);
            }
        }

        private void OnExtensionsInitiallyLoaded(object sender, EventArgs e)
        {
            try
            {
                if (sender is ExtensionDataManager extensionsManager)
                {
                    // Loaded is detached so the initial sync runs once; ExtensionLoaded is
                    // attached only from this point on.
                    extensionsManager.Loaded -= OnExtensionsInitiallyLoaded;
                    extensionsManager.ExtensionLoaded -= OnExtensionLoaded;
                    extensionsManager.ExtensionLoaded += OnExtensionLoaded;
                }

                _logger.LogInfo("ExtensionDataManager loaded, triggering startup sync");
                TriggerSync();
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("OnExtensionsInitiallyLoaded error", ex);
            }
        }

        private void OnExtensionLoaded(object sender, ExtensionLoadedEventArgs e)
        {
            try
            {
                _logger.LogInfo("Extension installed, triggering sync: {0}", e.ExtensionData?.UID);

                // Every load is logged, but only new installations trigger a sync.
                if (e.IsNewInstallation)
                {
                    TriggerSync();
                }
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("OnExtensionLoaded error", ex);
            }
        }

        private void OnExtensionRemoved(object sender, ExtensionRemovedEventArgs e)
        {
            try
            {
                _logger.LogInfo("Extension removed, triggering sync: {0}", e.ExtensionData?.UID);
                TriggerSync();
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("OnExtensionRemoved error", ex);
            }
        }

        /// <summary>
        /// Supplies the request authorisation as "Bearer " plus the encoded token, or null when
        /// there is no token.
        /// </summary>
        public string GetToken()
        {
            var encodedToken = _loginService?.EncodedToken;
            return !string.IsNullOrEmpty(encodedToken) ? "Bearer " + encodedToken : null;
        }

        public void Disconnect()
        {
        }

    }

    /// <summary>
    /// Server reply for the users/apps fetch; FetchInstalledAppUidsAsync uses the Apps keys as app
    /// UIDs.
    /// </summary>
    public class UserAppsResponse
    {
        [JsonProperty("apps")]
        public Dictionary<string, List<string>> Apps { get; set; }

        [JsonProperty("machines")]
        public Dictionary<string, string> Machines { get; set; }
    }
}
