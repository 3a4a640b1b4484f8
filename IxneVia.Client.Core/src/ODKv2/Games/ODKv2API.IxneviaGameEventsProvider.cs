/*
 * Publishes game events and info from a provider app for the game currently running, through
 * GameEventsBus, and tracks feature lists. Info is kept in a static map keyed by app UID, so all
 * provider instances of one app share a single InfoMap. Dispose drops that entry once no running
 * extension with the UID remains. Supported features are one list per instance, stored under
 * kDummyId and settable only from the main window. Required features are kept per consumer app
 * uid; SetRequiredFeatures returns the supported subset of each request and raises
 * onRequiredFeaturesChanged to the page whenever the union of all requests changes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Documents;
using Newtonsoft.Json.Linq;
using IxneVia.BL.Interfaces.Games;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.ODKv2.Games.Events.EventsBus;
using ODKv2API;
using Ixnevia.Cef.Browser.Views;
using Ixnevia.Extensions;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.Core.Windows;

namespace IxneVia.Client.Core.ODKv2.Games
{
    public class IxneviaGameEventsProvider : ODKv2APILocalHelper, IIxneviaGameEventsProvider, IGameEventsProducer
    {
        /// <summary>
        /// Every supported-features list of this instance is stored under this single key.
        /// </summary>
        private const int kDummyId = 1;

        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);
        /// <summary>
        /// True when UID equals a fixed app id; updateInfo then files this app's info under a
        /// different fixed id instead of its own UID.
        /// </summary>
        private bool _isEventSimulator;

        /// <summary>
        /// Static and shared by every instance; each access locks on this dictionary.
        /// </summary>
        private static readonly Dictionary<string, InfoMap> s_InfoPerApp = new Dictionary<string, InfoMap>();

        private ConcurrentDictionary<int, List<string>> _supportedFeatures = new ConcurrentDictionary<int, List<string>>();
        /// <summary>
        /// Created lazily by SetRequiredFeatures; maps a requesting app uid to the features it
        /// asked for.
        /// </summary>
        private Dictionary<string, List<string>> _requiredFeaturesByApp;

        /// <summary>
        /// The empty default handler means the delegate is never null.
        /// </summary>
        public event EventHandler onRequiredFeaturesChanged = (a, b) => { };

        private readonly ExtensionGameEventsProvider _thisGEP;
        private readonly IExtensionDataService extensionsService;

        protected override string Name => "provider";

        public IxneviaGameEventsProvider(IWebBrowser i_BrowserView, IExtension extension, ODKv2APILocalHelper parent)
            : base(i_BrowserView, extension, parent)
        {
            _isEventSimulator = UID == "<EVENT_TESTER_APP_UID>";
            _thisGEP = extension as ExtensionGameEventsProvider;
            extensionsService = LoginSession.Instance.ExtensionDataManager;
        }

        /// <summary>
        /// Stored info is removed only when no running extension still has this UID, so one app's
        /// other open providers keep it. Errors are logged and never rethrown.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                // remove the provider info if the app doesn't have any other opened providers
                if (AppCenter.Instance.ExtensionManager.GetRunningExtensions().Any((x) =>
                    ((IInternalExtensionData)x.ExtensionData).UID == UID))
                {
                    base.Dispose();
                    return;
                }

                lock (s_InfoPerApp)
                {
                    s_InfoPerApp.Remove(UID);
                }
            }
            catch (Exception ex)
            {
                s_Logger.LogError("Failed to dispose provider", ex);
            }

            // The base dispose runs on every path: the early return calls it before leaving, and
            // the catch falls through to this line.
            base.Dispose();
        }

        /// <summary>
        /// Has no callback: when no game is running it only logs and returns, and exceptions are
        /// only logged. The target class id is taken from the game currently running.
        /// </summary>
        public void triggerEvent(string i_Feature, string i_Name, object i_Data = null)
        {
            try
            {
                if (!IxneviaGameEvents.GetGameInfoOrAbort(out GameInfo gameInfo))
                {
                    s_Logger.LogWarning("Won't trigger event - not in a game.");
                    return;
                }

                GameEventsBus.Instance.TriggerEvent(this, gameInfo.GetGameClassId(),
                    new GameEventsMetaData(i_Feature, i_Name, i_Data));
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("Failed to trigger event: " + i_Feature + "." + i_Name, ex);
            }
        }

        /// <summary>
        /// The whole update, including the bus call, runs under the s_InfoPerApp lock, so
        /// concurrent updates from any instance are applied and forwarded one at a time. A null
        /// change or no running game returns silently.
        /// </summary>
        public void updateInfo(OdkV2GameEventsInfo i_InfoChange)
        {
            try
            {
                lock (s_InfoPerApp)
                {
                    if (!IxneviaGameEvents.GetGameInfoOrAbort(out GameInfo gameInfo))
                    {
                        return;
                    }

                    if (i_InfoChange == null)
                    {
                        return;
                    }

                    var uid = _isEventSimulator ? "<EVENT_BENCHMARKING_APP_UID>" : UID;

                    // Missing app and category entries are created on demand. For example,
                    // category "match", key "score" and value "3" leave
                    // s_InfoPerApp[uid]["match"]["score"] == "3", replacing any earlier value.
                    if (!s_InfoPerApp.ContainsKey(uid))
                    {
                        s_InfoPerApp.Add(uid, new InfoMap());
                    }

                    OdkV2GameEventsInfo info = i_InfoChange;
                    if (!s_InfoPerApp[uid].ContainsKey(info.category))
                    {
                        s_InfoPerApp[uid].Add(info.category,
                            new Dictionary<string, string>());
                    }

                    s_InfoPerApp[uid][info.category].Remove(info.key);
                    s_InfoPerApp[uid][info.category][info.key] = info.value;

                    // The bus receives the raw change, not the merged map.
                    GameEventsBus.Instance.UpdateInfo(this, gameInfo.GetGameClassId(), i_InfoChange);
                }
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("Failed to update info " + i_InfoChange + ".", ex);
            }
        }

        public void setSupportedFeatures(string[] i_Features, JSFunctionDescriptor i_Callback)
        {
            // Only queues the work on the GUI thread; the result and any error reach the caller
            // through the callback inside setSupportedFeaturesImpl.
            RunOnGUI.RunGUIAsync(() => { setSupportedFeaturesImpl(i_Features, i_Callback); },
                System.Windows.Threading.DispatcherPriority.Normal, false);
        }

        /// <summary>
        /// Stores an empty list, so SupportedFeaturesSet then returns false and
        /// GetSupportedFeatures returns an empty list rather than null.
        /// </summary>
        public void resetSupportedFeatures()
        {
            _supportedFeatures[kDummyId] = new List<string>();
        }

        /// <summary>
        /// True only when a non-empty list has been stored.
        /// </summary>
        public bool SupportedFeaturesSet()
        {
            lock (this)
            {
                if (!_supportedFeatures.ContainsKey(kDummyId))
                {
                    return false;
                }

                return _supportedFeatures[kDummyId].Any();
            }
        }

        public void hasRequestedGameEventsConsumer(JSFunctionDescriptor<HasRequestedGameEventsResult> callback)
        {
            hasRequestedGameEventsConsumer(null, callback);
        }

        /// <summary>
        /// The game id comes from options, or else from the game currently running; having neither
        /// is reported as success with no consumers. An app counts as a consumer only if it is an
        /// enabled App-type user-installed extension whose GameEvents list contains the id. Results
        /// are keyed by UID and map to the display name. Exceptions are reported as Success =
        /// false.
        /// </summary>
        public void hasRequestedGameEventsConsumer(RequestedGameEventOptions options,
            JSFunctionDescriptor<HasRequestedGameEventsResult> callback)
        {
            RunOnGUI.RunGUIAsyncWithError(() =>
            {
                var gameId = options?.gameId ?? RunningGameInfoTracker.Instance.RunningGameInfo?.classId;

                if (!gameId.HasValue)
                {
                    callback?.Invoke(new HasRequestedGameEventsResult()
                        { Success = true, HasConsumers = false, Error = "no running game" });
                    return;
                }

                var extensions = extensionsService.GetUserInstalledExtensions();
                var consumers = new Dictionary<string, string>();
                foreach (var extension in extensions.Where(x => x.Type == ExtensionType.App && x.IsEnabled))
                {
                    if (extension.Data is WebAppSettings appSettings && appSettings.GameEvents?.Contains(gameId.Value) ==
                        true)
                    {
                        consumers[((IInternalExtensionData)extension).UID] = extension.DisplayName;
                    }
                }

                callback?.Invoke(new HasRequestedGameEventsResult()
                    { Success = true, HasConsumers = consumers.Count() > 0, Consumers = consumers });
            }, (error) =>
            {
                callback?.Invoke(new HasRequestedGameEventsResult()
                    { Success = false, HasConsumers = false, Error = error.Message });
            });
        }

        /// <summary>
        /// Holds lock(this), like the other feature methods. The main-window test compares browser
        /// object references. Exceptions are sent back through the backwards-compatible error
        /// response.
        /// </summary>
        private void setSupportedFeaturesImpl(string[] i_Features, JSFunctionDescriptor i_Callback)
        {
            try
            {
                lock (this)
                {
                    if (_thisGEP == null)
                    {
                        i_Callback?.Invoke(
                            JSFunctionDescriptor.CreateBackwardsCompatibleErrorResponse(
                                "Unknown error - could not find provider."));
                        s_Logger.LogWarning("Won't set supported features - couldn't find provider.");
                        return;
                    }

                    if (_thisGEP.WindowHost.GetMainWindow().Browser.WebBrowser !=
                        BrowserView)
                    {
                        i_Callback?.Invoke(
                            JSFunctionDescriptor.CreateBackwardsCompatibleErrorResponse(
                                "SetSupportedFeatures is supported only on main window."));
                        s_Logger.LogWarning("Won't set supported features - must set on main window.");
                        return;
                    }

                    if (i_Features == null || !i_Features.Any())
                    {
                        i_Callback?.Invoke(new {success = true, msg = "success"});
                        s_Logger.LogInfo("setSupportedFeatures - Success - no features");
                        // An empty list is stored rather than the key being removed, which keeps
                        // SupportedFeaturesSet false while GetSupportedFeatures returns a list.
                        _supportedFeatures[kDummyId] = new List<string>();
                        return;
                    }

                    _supportedFeatures[kDummyId] = i_Features.ToList();
                    s_Logger.LogInfo("setSupportedFeatures - Success - " + String.Join(", ", i_Features));
                    i_Callback?.Invoke(new {success = true, msg = "success"});
                }
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("Failed to set supported features.", ex);
                i_Callback?.Invoke(JSFunctionDescriptor.CreateBackwardsCompatibleErrorResponse(ex.Message));
            }
        }

        /// <summary>
        /// Reads the entry under this instance's own UID, never the replacement id used by
        /// updateInfo. Returns null when nothing is stored or no game is running; otherwise returns
        /// a new InfoMap built from the stored one.
        /// </summary>
        public InfoMap GetInfo()
        {
            lock (s_InfoPerApp)
            {
                if (!s_InfoPerApp.ContainsKey(UID))
                {
                    return null;
                }

                if (!IxneviaGameEvents.GetGameInfoOrAbort(out GameInfo gameInfo))
                {
                    return null;
                }

                return new InfoMap(s_InfoPerApp[UID]);
            }
        }

        /// <summary>
        /// Returns the stored list instance itself, or null when features were never set or reset.
        /// </summary>
        public List<string> GetSupportedFeatures()
        {
            lock (this)
            {
                if (!_supportedFeatures.ContainsKey(kDummyId))
                {
                    return null;
                }

                return _supportedFeatures[kDummyId];
            }
        }

        /// <summary>
        /// Records what app i_Uid requires and returns the supported subset, or null when supported
        /// features were never set or an exception occurs. The union from before the update is
        /// compared with the union after it, and the event fires only when they differ as sets. For
        /// example, with supported {a,b} and no earlier requests, app X asking for [b,c] returns
        /// [b], and the union goes from {} to {b,c}, so the event fires with {b,c}. The same
        /// request again returns [b] and fires nothing.
        /// </summary>
        public string[] SetRequiredFeatures(string i_Uid, string[] i_Features)
        {
            try
            {
                lock (this)
                {
                    // A null request is treated as an empty one, so an app can clear its
                    // requirements.
                    if (i_Features == null)
                    {
                        i_Features = new List<string>().ToArray();
                    }

                    var o_SupportedFeaturesMap = !_supportedFeatures.ContainsKey(kDummyId)
                        ? null
                        : _supportedFeatures[kDummyId].Intersect(i_Features).ToArray();

                    var currentFeatures = CalcRequiredFeatures();
                    if (_requiredFeaturesByApp == null)
                    {
                        _requiredFeaturesByApp = new Dictionary<string, List<string>>();
                    }

                    if (!_requiredFeaturesByApp.ContainsKey(i_Uid))
                    {
                        _requiredFeaturesByApp.Add(i_Uid, new List<string>());
                    }

                    if (!AreListsIdentical(_requiredFeaturesByApp[i_Uid], i_Features.ToList()))
                    {
                        _requiredFeaturesByApp[i_Uid] = new List<string>(i_Features);

                        var newFeatures = CalcRequiredFeatures();
                        if (!AreListsIdentical(currentFeatures.ToList(), newFeatures.ToList()))
                        {
                            InvokeEvent(nameof(onRequiredFeaturesChanged),
                                new { features = newFeatures }, "");
                        }
                    }

                    return o_SupportedFeaturesMap;
                }
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("Failed to set supported features.", ex);
            }

            return null;
        }

        /// <summary>
        /// Compares the lists as sets, ignoring order and duplicates; for example, ["a","a"] and
        /// ["a"] are identical.
        /// </summary>
        private static bool AreListsIdentical(ICollection<string> i_First, ICollection<string> i_Second)
        {
            return i_First.All(x => i_Second.Contains(x)) && i_Second.All(x => i_First.Contains(x));
        }

        /// <summary>
        /// The union of every app's required features; it is empty when nothing has been requested.
        /// Locking this again inside SetRequiredFeatures is allowed because the same thread already
        /// holds the lock.
        /// </summary>
        private HashSet<string> CalcRequiredFeatures()
        {
            lock (this)
            {
                var features = new HashSet<string>();
                if (_requiredFeaturesByApp == null)
                    return features;

                foreach (var featureSet in _requiredFeaturesByApp.Values)
                {
                    foreach (var feature in featureSet)
                    {
                        features.Add(feature);
                    }
                }

                return features;
            }
        }

        /// <summary>
        /// Removes this app's shared info entry. Any exception is swallowed, so callers never see a
        /// failure.
        /// </summary>
        public void RemoveEventsInfo()
        {
            try
            {
                lock (s_InfoPerApp)
                {
                    if (!s_InfoPerApp.ContainsKey(UID))
                    {
                        return;
                    }

                    lock (s_InfoPerApp)
                    {
                        s_InfoPerApp.Remove(UID);
                    }
                }
            }
            catch
            {
            }
        }

        public string UniqueId => UID;
    }
}
