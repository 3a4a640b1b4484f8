/*
 * Bridges native game-event channels to web-app extensions: each instance serves one app and
 * subscribes it to shared GameEventsConsumer objects, keyed by game class id or by an explicit
 * channel id. Consumers are kept in a static table that maps each consumer to the set of instances
 * listening to it, so several apps share one native connection. The static handlers for native
 * callbacks turn info updates and events into JSON and fan them out through InvokeForAppsAndClean.
 * Consumers are created once a data listener is added or a channel is set, and released when the
 * game or launcher ends or the instance is disposed. The class also exposes getInfo and
 * setRequiredFeatures, which talk to a running game-events-provider extension and fall back to the
 * native consumer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using IxneVia.BL.Interfaces.Games;
using IxneVia.BL.Interfaces.OWCommandLine;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.BL.GameEventsSDK;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.Core.ODKv2.Games.Events.EventsBus;
using IxneVia.Client.Core.ServerActions;
using Ixnevia.Cef.Browser.Views;
using Ixnevia.Extensions;

namespace IxneVia.Client.Core.ODKv2.Games
{
    /// <summary>
    /// One instance per app and browser view; instance state is guarded by _sync, while the
    /// consumer table shared by all instances is guarded by locking s_Consumers itself.
    /// </summary>
    public class IxneviaGameEvents : ODKv2APILocalHelper, ODKv2API.IIxneviaGameEvents
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger();
        /// <summary>
        /// The public events start with empty delegates, so their invocation lists are never null.
        /// </summary>
        public event EventHandler onError = delegate { };
        public event EventHandler onConnected = delegate { };
        public event EventHandler onInfoUpdates = delegate { };
        public event EventHandler onInfoUpdates2 = delegate { };
        public event EventHandler onNewEvents = delegate { };
        /// <summary>
        /// Left null unless the constructor decides this app acts as a provider.
        /// </summary>
        public ODKv2API.IIxneviaGameEventsProvider provider { get; private set; }
        /// <summary>
        /// Filled by a successful setRequiredFeatures; InvokeForAppsAndClean uses it to filter
        /// provider-named events, and while it is null those events are skipped for this app.
        /// </summary>
        public List<string> SupportedFeatures { get; private set; }

        /// <summary>
        /// Ties a channel id to the process that owns it, so termination handlers can find the
        /// consumer by process id.
        /// </summary>
        private class ChannelConsumer
        {
            public uint ChannelId;
            public int ProcessId;
            public GameEventsConsumer Consumer;
        }

        /// <summary>
        /// Consumer keyed by the current game's class id, created from GamesManagerOnGameExecuted.
        /// </summary>
        private GameEventsConsumer m_Consumer;
        private List<ChannelConsumer> _channelConsummers;
        /// <summary>
        /// Guards against adding the GamesManager handlers twice for this instance.
        /// </summary>
        private bool m_RegisteredToEvents;
        /// <summary>
        /// Last time the "features not set" warning was logged; it limits that warning to once a
        /// minute.
        /// </summary>
        private DateTime m_LastLog = DateTime.MinValue;
        private object _sync = new object();
        /// <summary>
        /// Set once a provider accepts a feature list; Dispose checks it.
        /// </summary>
        private bool m_EverRequestedFeatures;
        /// <summary>
        /// The static native-callback handlers are attached once per process, not once per
        /// instance.
        /// </summary>
        private static bool s_RegisteredToGlobalEvents;

        // ReSharper disable once RedundantDelegateCreation
        public IxneviaGameEvents(IWebBrowser browserView, IExtension extension, bool isGameEventsProvider, ODKv2APILocalHelper parent)
            : base(browserView, extension, parent, null)
        {
            // A provider facade is created when the caller marks this app as a provider or its UID
            // is on the whitelist; the null-conditional lets a null extension fall through to the
            // whitelist check.
            if (isGameEventsProvider || ProvidersExtensionsWhitelist.IsWhitelisted(extension?.UID))
            {
                provider = new IxneviaGameEventsProvider(browserView, extension, this);
            }
        }

        /// <summary>
        /// Maps each live consumer to the apps listening to it; a consumer is shared by GameId, and
        /// it is disposed when its set empties through DisposeConsumer.
        /// </summary>
        private static readonly Dictionary<GameEventsConsumer, HashSet<IxneviaGameEvents>> s_Consumers = new Dictionary<GameEventsConsumer, HashSet<IxneviaGameEvents>>();

        private static object sGlobalSync = new object();

        /// <summary>
        /// Throttles the "did not find consumers" log in InvokeForAppsAndClean to once every five
        /// seconds.
        /// </summary>
        private static Stopwatch _didNotFindConsumerThrottling = new Stopwatch();

        private static void RegisterToGlobalEvents()
        {
            lock (sGlobalSync)
            {
                // The check and the flag are both under sGlobalSync, so concurrent first callers
                // attach each static handler only once.
                if (s_RegisteredToGlobalEvents)
                {
                    return;
                }

                GameEventsConsumer.OnInfoDbUpdates += ConsumerOnOnInfoDbUpdatesEvent;
                GameEventsConsumer.OnNewEvents += ConsumerOnOnNewEvents;
                GameEventsConsumer.OnUnexpectedShutdown += ConsumerOnOnUnexpectedShutdown;
                GameEventsConsumer.OnDisconnected += ConsumerOnDisconnected;
                GameEventsConsumer.OnConnected += ConsumerOnConnected;
                s_RegisteredToGlobalEvents = true;
            }
        }

        private void RegisterToEvents()
        {
            // No lock here; callers reach this from under _sync or from the
            // ShouldCreateChannelConsumers setter.
            if (m_RegisteredToEvents)
            {
                return;
            }

            m_RegisteredToEvents = true;
            LoginSession.Instance.GamesManager.GameExecuted += GamesManagerOnGameExecuted;
            LoginSession.Instance.GamesManager.GameTerminated += GamesManagerOnGameTerminated;
            LoginSession.Instance.GamesManager.LauncherExecuted += GamesManagerOnLauncherExecuted;
            LoginSession.Instance.GamesManager.LauncherTerminated += GamesManagerOnLauncherTerminated;
        }

        /// <summary>
        /// Registers a channel and its process for this app and makes sure a consumer exists for
        /// it; a channel of 0 turns channel consumers off instead.
        /// </summary>
        public void SetChannelId(uint channel, int proccesId)
        {
            lock (_sync)
            {
                // This early-exit block is entered only for channel 0 or for a channel this app
                // already tracks; it returns only if a shared consumer with that GameId already
                // exists.
                if (channel == 0 || _channelConsummers?.FirstOrDefault(x => x.ChannelId == channel) != null)
                {
                    if (channel <= 0)
                    {
                        // Passing 0 switches channel consumers off; DisposeConsumer relies on this
                        // by calling SetChannelId(0, 0).
                        ShouldCreateChannelConsumers = false;
                    }

                    lock (s_Consumers)
                    {
                        if (s_Consumers.Keys.FirstOrDefault(x => x.GameId == channel) != null)
                        {
                            return;
                        }
                    }
                }

                // Channel 0 never creates an entry, whether or not the lookup above returned.
                if (channel == 0)
                {
                    return;
                }

                _channelConsummers = _channelConsummers ?? new List<ChannelConsumer>();

                // An existing entry is updated in place, so calling again with a new process id
                // (for example the same channel after a relaunch) rebinds it without adding a
                // duplicate.
                var currConsumer = _channelConsummers.FirstOrDefault(x => x.ChannelId == channel);
                if (currConsumer != null)
                {
                    currConsumer.ChannelId = channel;
                    currConsumer.ProcessId = proccesId;
                }
                else
                {
                    currConsumer = new ChannelConsumer
                                   {
                                       ChannelId = channel,
                                       ProcessId = proccesId
                                   };

                    _channelConsummers.Add(currConsumer);
                }

                // Setting the property first also registers the global and per-instance handlers,
                // so the field is true by the next check and a consumer is requested for every
                // nonzero channel that gets this far.
                ShouldCreateChannelConsumers = true;
                if (m_ShouldCreateChannelConsumers)
                {
                    // The consumer is bound by ref into the entry's field, so the shared consumer
                    // or the new one is stored directly on the entry.
                    SetConsumer(ref currConsumer.Consumer, currConsumer.ChannelId, proccesId);
                }
            }
        }

        private bool m_ShouldCreateConsumers;

        /// <summary>
        /// Turned on by the first data listener; turning it on also attaches the handlers and
        /// catches up with a game that is already running.
        /// </summary>
        private bool ShouldCreateConsumers
        {
            get => m_ShouldCreateConsumers;
            set
            {
                lock (_sync)
                {
                    // Only a real change schedules the background work; setting the same value
                    // again does nothing.
                    if (m_ShouldCreateConsumers == value)
                    {
                        return;
                    }

                    m_ShouldCreateConsumers = value;
                }

                // run in separate thread to prevent deadlocks and race conditions
                // ReSharper disable once UnusedVariable
                var task = new Action(() =>
                {
                    try
                    {
                        lock (_sync)
                        {
                            RegisterToGlobalEvents();
                            RegisterToEvents();
                            // The field is read again inside the lock because it may have changed
                            // between the setter and the time the queued work runs.
                            if (m_ShouldCreateConsumers)
                            {
                                // We need to notify game already started
                                var currGameInfo = LoginSession.Instance.GamesManager.GetCurrentlyPlayedGame();
                                if (currGameInfo != null)
                                {
                                    GamesManagerOnGameExecuted(currGameInfo);
                                    // Replays the game-start path for a game already running, then
                                    // makes sure the matching provider extensions are running.
                                    IxneviaGameEvents.LaunchGameEventsProviders(currGameInfo);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        s_Logger.LogErrorEx(DisplayName + " - " + BrowserView?.WindowName + ": create consumers error", e);
                    }
                }).BeginInvoke(null, null);
            }
        }

        /// <summary>
        /// Posts to the GUI thread and starts every enabled, installed provider extension that
        /// lists the current game's class id and is not yet running.
        /// </summary>
        private static void LaunchGameEventsProviders(GameInfo i_CurrGameInfo)
        {
            RunOnGUI.RunGUIAsyncWithError(() =>
            {
                try
                {
                    var extensions = LoginSession.Instance.ExtensionDataManager.GetExtensions()
                                                 .Where(x => x.Type == ExtensionType.GameEventsProvider
                                                        && x.IsEnabled
                                                        && x.IsInstalled
                                                        && (x.Data as GameEventsProviderSettings)?.SupportedGames.Contains(i_CurrGameInfo.GetGameClassId()) == true);

                    foreach (var extData in extensions)
                    {
                        var extensionInfo = AppCenter.Instance.ExtensionManager.GetExtension(extData.UID);
                        if (extensionInfo != null && !extensionInfo.IsRunning)
                        {
                            // ReSharper disable once ObjectCreationAsStatement
                            new ActionLaunchExtension()
                            {
                                UID = extData.UID
                            }.Execute(LaunchAppParameters.OriginCaller.GEP.GameEvents, null);
                        }
                    }
                }
                catch (Exception e)
                {
                    s_Logger.LogWarningEx("Failed to launch game event providers: ", e);
                }
            }, DispatcherPriority.Normal, false);
        }

        private bool m_ShouldCreateChannelConsumers;

        /// <summary>
        /// Whether per-channel consumers should be created; changing it attaches the handlers
        /// before the new value is stored.
        /// </summary>
        public bool ShouldCreateChannelConsumers
        {
            get => m_ShouldCreateChannelConsumers;
            set
            {
                // Only a change takes effect, so repeated sets of the same value skip handler
                // registration.
                if (m_ShouldCreateChannelConsumers == value)
                {
                    return;
                }

                RegisterToGlobalEvents();
                RegisterToEvents();
                m_ShouldCreateChannelConsumers = value;
            }
        }

        /// <summary>
        /// Namespace name this helper is exposed under to the web app.
        /// </summary>
        protected override string Name => "events";

        public override void Dispose()
        {
            if (m_EverRequestedFeatures)
            {
                setRequiredFeatures(null, null);
            }

            // Detaches from GamesManager before releasing consumers, so a late game event cannot
            // recreate one during teardown.
            LoginSession.Instance.GamesManager.GameExecuted -= GamesManagerOnGameExecuted;
            LoginSession.Instance.GamesManager.GameTerminated -= GamesManagerOnGameTerminated;
            LoginSession.Instance.GamesManager.LauncherExecuted -= GamesManagerOnLauncherExecuted;
            LoginSession.Instance.GamesManager.LauncherTerminated -= GamesManagerOnLauncherTerminated;
            DisposeConsumer(ref m_Consumer);

            // Iterates a copy because DisposeConsumer calls SetChannelId, which can touch the same
            // list.
            _channelConsummers?.ToList().ForEach(c =>
            {
                DisposeConsumer(ref c.Consumer);
            });
            _channelConsummers?.Clear();

            (provider as IxneviaGameEventsProvider)?.Dispose();
        }

        /// <summary>
        /// Returns true and the current game when one is being played, otherwise false with cgi
        /// null.
        /// </summary>
        public static bool GetGameInfoOrAbort(out GameInfo cgi)
        {
            cgi = LoginSession.Instance.GamesManager.GetCurrentlyPlayedGame();
            if (cgi == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// True if any enabled provider extension, running or not, lists the game's class id.
        /// </summary>
        private bool IsProviderInstalledAndEnabled(GameInfo i_GameInfo)
        {
            return LoginSession.Instance.ExtensionDataManager.GetExtensions().Any(x => x.Type == ExtensionType.GameEventsProvider && x.IsEnabled
                                                                                                                                       && (x.Data as GameEventsProviderSettings).SupportedGames.Contains(i_GameInfo.GetGameClassId()));
        }

        /// <summary>
        /// True only if a provider extension supporting the game's class id is running right now.
        /// </summary>
        private bool isProviderReady(GameInfo i_GameInfo)
        {
            return AppCenter.Instance.ExtensionManager.GetRunningExtensions().Any(x => x.ExtensionData.Type == ExtensionType.GameEventsProvider
                                                                                       && (x.ExtensionData.Data as GameEventsProviderSettings).SupportedGames.Contains(i_GameInfo.GetGameClassId()));
        }

        /// <summary>
        /// Asks the first running provider for this game for its supported features; on any failure
        /// it reports the error through the callback and returns null.
        /// </summary>
        private List<string> getSupportedFeatures(GameInfo gameInfo, ODKv2API.JSFunctionDescriptor callback, string logPrefix = "")
        {
            var extensionInfo = AppCenter.Instance.ExtensionManager.GetRunningExtensions()
                                         .FirstOrDefault(x => x.ExtensionData.Type == ExtensionType.GameEventsProvider && (x.ExtensionData.Data as GameEventsProviderSettings)
                                                                  .SupportedGames.Contains(gameInfo.GetGameClassId()));
            var gepExtension = extensionInfo as ExtensionGameEventsProvider;

            if (gepExtension == null)
            {
                s_Logger.LogWarning(logPrefix + "getSupportedFeatures - Couldn't find a running provider.");
                callback?.Invoke(ODKv2API.JSFunctionDescriptor.CreateBackwardsCompatibleErrorResponse("Couldn't find a running provider."));
                return null;
            }

            // The arguments -1 and false are passed as they are to the provider's
            // GetSupportedFeatures.
            var res = gepExtension.GetSupportedFeatures(-1, false);
            if (res == null)
            {
                // With calls every few seconds and the provider still empty, the warning is
                // written at most once per minute, while the callback gets the error every time.
                if ((DateTime.Now - m_LastLog).TotalMinutes > 1)
                {
                    s_Logger.LogWarning(logPrefix + "getSupportedFeatures - Provider did not set features yet.");
                    m_LastLog = DateTime.Now;
                }

                callback?.Invoke(ODKv2API.JSFunctionDescriptor.CreateBackwardsCompatibleErrorResponse("Provider did not set features yet."));
            }

            return res;
        }

        /// <summary>
        /// Sends this app's required feature list to the running provider and reports the accepted
        /// subset; the checks run in order: in a game, provider enabled, provider running, provider
        /// found, features published.
        /// </summary>
        public void setRequiredFeatures(string[] features, ODKv2API.JSFunctionDescriptor callback)
        {
            // No callback means nothing to report to, so the method does nothing at all.
            if (callback == null)
            {
                return;
            }

            // Runs under _sync, so it is serialized with the consumer setup and teardown of this
            // instance.
            lock (_sync)
            {
                if (LogHelper.LogVerboseEnabled)
                {
                    s_Logger.LogVerbose($"setRequiredFeatures for app {UID} with features {(features == null ? null : string.Join(", ", features))}");
                }

                try
                {
                    if (!GetGameInfoOrAbort(out var cgi))
                    {
                        if (s_Logger.LogVerboseEnabled)
                        {
                            s_Logger.LogVerbose("setRequiredFeatures - Not in a game");
                        }

                        callback?.Invoke(ODKv2API.JSFunctionDescriptor.CreateBackwardsCompatibleErrorResponse("Not in a game."));
                        return;
                    }

                    if (!IsProviderInstalledAndEnabled(cgi))
                    {
                        if (s_Logger.LogVerboseEnabled)
                        {
                            s_Logger.LogVerbose("setRequiredFeatures - Provider is not available.");
                        }

                        callback?.Invoke(ODKv2API.JSFunctionDescriptor.CreateBackwardsCompatibleErrorResponse("Provider is not available."));
                        return;
                    }

                    if (!isProviderReady(cgi))
                    {
                        if (s_Logger.LogVerboseEnabled)
                        {
                            s_Logger.LogVerbose("setRequiredFeatures - Provider is not ready.");
                        }

                        callback?.Invoke(ODKv2API.JSFunctionDescriptor.CreateBackwardsCompatibleErrorResponse("Provider is not ready."));
                        return;
                    }

                    string logPrefix = $"setRequiredFeatures [{UID + "-" + BrowserView?.WindowName}]:";
                    var extensionInfo = AppCenter.Instance.ExtensionManager.GetRunningExtensions()
                                                 .FirstOrDefault(x => x.ExtensionData.Type == ExtensionType.GameEventsProvider && (x.ExtensionData.Data as GameEventsProviderSettings)
                                                                          .SupportedGames.Contains(cgi.GetGameClassId()));
                    var gepExtension = extensionInfo as ExtensionGameEventsProvider;

                    if (gepExtension == null)
                    {
                        s_Logger.LogWarning("setRequiredFeatures - Couldn't find a running provider.");
                        callback?.Invoke(ODKv2API.JSFunctionDescriptor.CreateBackwardsCompatibleErrorResponse("Couldn't find a running provider."));
                        return;
                    }

                    // When the provider has not published features yet, getSupportedFeatures has
                    // already sent the error to the callback; the request is still forwarded so
                    // the provider knows it, but no success is reported.
                    if (getSupportedFeatures(cgi, callback, logPrefix) == null)
                    {
                        gepExtension?.SetRequiredFeatures(UID, features);
                        return;
                    }

                    // The provider returns the features it actually grants, which may differ from
                    // the requested list.
                    var actualFeatures = gepExtension.SetRequiredFeatures(UID, features);

                    if (actualFeatures == null)
                    {
                        s_Logger.LogWarning($"setRequiredFeatures [{UID}] - Provider did not set supported features.");
                        callback.Invoke(ODKv2API.JSFunctionDescriptor.CreateBackwardsCompatibleErrorResponse("Provider did not set supported features."));
                    }
                    else
                    {
                        m_EverRequestedFeatures = true;
                        // Stored as a copy; this list decides which provider events
                        // InvokeForAppsAndClean delivers to this app.
                        SupportedFeatures = actualFeatures.ToList();
                        s_Logger.LogInfo($"setRequiredFeatures [{UID + "-" + BrowserView?.WindowName}] [features: {(features != null ? string.Join(", ", features) : "Empty")}] - Successfully set required features - {(actualFeatures != null ? string.Join(", ", actualFeatures) : "Empty")} ");

                        callback?.Invoke(new { success = true, status = "success", supportedFeatures = actualFeatures });
                    }
                }
                catch (Exception e)
                {
                    s_Logger.LogWarningEx($"setRequiredFeatures [{UID}] error", e);
                    callback?.Invoke(ODKv2API.JSFunctionDescriptor.CreateBackwardsCompatibleErrorResponse(e.Message));
                }
            }
        }

        /// <summary>
        /// Fired by GamesManager on game start and also replayed by the ShouldCreateConsumers task;
        /// it creates the class-id consumer and then the channel consumers.
        /// </summary>
        private void GamesManagerOnGameExecuted(GameInfo i_GameInfo)
        {
            if (ShouldCreateConsumers)
            {
                RegisterToGlobalEvents();
                var isProvider = WebAppExtension.ExtensionData.Type == ExtensionType.GameEventsProvider;
                // If the manifest does not ask for this game, the method returns here and channel
                // consumers are not set up on this path either.
                if (!EnsureRequiresEventForGame(i_GameInfo))
                {
                    // Provider apps are skipped silently, since they are not expected to declare
                    // game events.
                    if (!isProvider)
                    {
                        s_Logger.LogInfo(this.UID + " - " + Name + "-" + BrowserView?.WindowName + ": Skip register GEP consumer (missing manifest flag?) for game: " + i_GameInfo?.GameTitle);
                    }

                    return;
                }

                // The class id is used as the consumer id, cast to uint.
                SetConsumer(ref m_Consumer, (uint)i_GameInfo.GetGameClassId());
            }

            SetChannelConsumers();
        }

        /// <summary>
        /// True only when the app's settings are WebAppSettings with a non-null GameEvents list
        /// that contains the game's class id.
        /// </summary>
        private bool EnsureRequiresEventForGame(GameInfo i_GameInfo)
        {
            if (!(Extension.Data.Data is WebAppSettings appSettings))
            {
                return false;
            }

            if (appSettings.GameEvents == null)
            {
                return false;
            }

            if (appSettings.GameEvents != null && !appSettings.GameEvents.Contains(i_GameInfo.GetGameClassId()))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Binds a consumer for every channel this app registered, but only while a game or
        /// launcher is running and channel consumers are on.
        /// </summary>
        private void SetChannelConsumers()
        {
            if (LoginSession.Instance.GamesManager.GetCurrentlyPlayedGame() == null
                && !LoginSession.Instance.GamesManager.HasRunningLanchers)
            {
                return;
            }

            if (!ShouldCreateChannelConsumers)
            {
                return;
            }

            _channelConsummers?.ToList().ForEach(x =>
            {
                // Called without a process id, so any consumer created here is initialized with
                // process id 0.
                SetConsumer(ref x.Consumer, x.ChannelId);
            });
        }

        /// <summary>
        /// Points r_TargetConsumer at the shared consumer for i_ConsumerId, creating and
        /// registering one if none exists, and adds this app to its listener set.
        /// </summary>
        private void SetConsumer(ref GameEventsConsumer r_TargetConsumer, uint i_ConsumerId, int i_processId = 0)
        {
            GameEventsConsumer consumer;
            lock (s_Consumers)
            {
                // Consumers are matched by GameId alone, so a class-id consumer and a channel
                // consumer with the same number are one object.
                consumer = s_Consumers.Keys.FirstOrDefault(x => x.GameId == i_ConsumerId);
                if (consumer != null)
                {
                    // Already bound to the shared consumer, so nothing is added and the listener
                    // set stays as it is.
                    if (consumer == r_TargetConsumer)
                    {
                        s_Logger.LogInfo("Consumer already created.");
                        return;
                    }

                    r_TargetConsumer = consumer;
                    s_Consumers[r_TargetConsumer].Add(this);
                }
                else if (r_TargetConsumer != null)
                {
                    s_Consumers.Add(r_TargetConsumer, new HashSet<IxneviaGameEvents> { this });
                }

                if (r_TargetConsumer == null)
                {
                    r_TargetConsumer = new GameEventsConsumer();
                    s_Consumers.Add(r_TargetConsumer, new HashSet<IxneviaGameEvents> { this });
                }
            }

            // Init runs outside the lock and only when no shared consumer was found; a second app
            // asking for the same id reuses the first app's consumer without calling Init.
            if (consumer == null)
            {
                var rc = r_TargetConsumer.Init(i_ConsumerId, i_processId);
                s_Logger.LogInfo("Game events consumer initialized for game class id" + $" {i_ConsumerId}: {rc}");
            }
            else
            {
                s_Logger.LogInfo("Using existing game events consumer initialized for game class id " + i_ConsumerId);
            }
        }

        /// <summary>
        /// On game exit it releases the class-id consumer if it matches the game's native id, and
        /// any channel consumers bound to the exited process.
        /// </summary>
        private void GamesManagerOnGameTerminated(GameInfo i_GameInfo)
        {
            try
            {
                // Values are read now, on the calling thread, so the queued GUI work does not
                // depend on the GameInfo object later.
                var pid = i_GameInfo.ProcessID;
                var nativeId = i_GameInfo.NativeID;

                RunOnGUI.RunGUIAsyncWithError(() =>
                {
                    lock (_sync)
                    {
                        if (m_Consumer == null)
                        {
                            // Only an empty, non-null list ends the work early; a null list goes
                            // on, and the later null-conditional calls then do nothing.
                            if (_channelConsummers?.Count == 0)
                            {
                                return;
                            }
                        }

                        // The class-id consumer is matched against NativeID here, while the
                        // launcher handler compares it with classId.
                        if (m_Consumer?.GameId == nativeId)
                        {
                            DisposeConsumer(ref m_Consumer);
                            m_Consumer = null;
                            s_Logger.LogInfo($"game terminated, reset consumer '{AppName}' ({ParentWindow?.WindowName})");
                        }

                        _channelConsummers?.ToList().ForEach(c =>
                        {
                            if (c.ProcessId == pid)
                            {
                                DisposeConsumer(ref c.Consumer);
                            }
                        });

                        // Drops the entries whose consumer was released and also any entry whose
                        // consumer was never created, whatever its process id.
                        _channelConsummers?.RemoveAll(x => x.Consumer == null);
                    }
                }, error =>
                {
                    s_Logger.LogErrorEx("Error (async) GamesManagerOnGameTerminated ", error);
                }, DispatcherPriority.Normal);
            }
            catch (Exception e)
            {
                s_Logger.LogErrorEx("Error GamesManagerOnGameTerminated ", e);
            }
        }

        /// <summary>
        /// Same cleanup as GamesManagerOnGameTerminated, but keyed by the launcher's class id and
        /// process id, and done on the calling thread instead of the GUI thread.
        /// </summary>
        private void GamesManagerOnLauncherTerminated(LauncherInfo obj)
        {
            lock (_sync)
            {
                if (m_Consumer == null)
                {
                    if (_channelConsummers?.Count == 0)
                    {
                        return;
                    }
                }

                if (m_Consumer == null)
                {
                    if (_channelConsummers?.Count == 0)
                    {
                        return;
                    }
                }

                if (m_Consumer?.GameId == obj.classId)
                {
                    DisposeConsumer(ref m_Consumer);
                }

                _channelConsummers?.ToList().ForEach(x =>
                {
                    if (x.ProcessId == obj.processId)
                    {
                        DisposeConsumer(ref x.Consumer);
                    }
                });

                // An entry stays in the list if DisposeConsumer found no table row for its
                // consumer, because that path returns before the reference is cleared.
                _channelConsummers?.RemoveAll(x => x.Consumer == null);
            }
        }

        private void GamesManagerOnLauncherExecuted(LauncherInfo obj)
        {
        }

        /// <summary>
        /// Returns the current game info through the callback, taken from one provider extension
        /// looked up by fixed UID, or from the native consumer as a fallback.
        /// </summary>
        public void getInfo(ODKv2API.JSFunctionDescriptor callback)
        {
            if (callback == null)
            {
                return;
            }

            if (!GetGameInfoOrAbort(out var gameInfo))
            {
                callback?.Invoke(ODKv2API.JSFunctionDescriptor.CreateBackwardsCompatibleErrorResponse("Not in a game."));
                return;
            }

            // Calls from other threads are moved to the UI dispatcher and start over there, so the
            // not-in-a-game check runs again on that thread.
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.BeginInvoke((Action)(() => { this.getInfo(callback); }));
                return;
            }

            try
            {
                var providerExtensionInfo = AppCenter.Instance.ExtensionManager.GetExtension("ggfmakpbllghoepnmfelddbminamnbmfelbahfdp");
                // The settings are cast directly, so an extension whose data is of another type
                // throws, and the catch below reports "internal error".
                var providerExtensionData = providerExtensionInfo != null && providerExtensionInfo.IsRunning ? (GameEventsProviderSettings)providerExtensionInfo.ExtensionData.Data : null;
                ExtensionGameEventsProvider gepExtension = null;

                if (providerExtensionData != null && providerExtensionData.SupportedGames.Contains(gameInfo.GetGameClassId()))
                {
                    gepExtension = (ExtensionGameEventsProvider)providerExtensionInfo;
                }

                var res = gepExtension?.GetInfo();
                // Reads as "no provider, or the provider has nothing while a native consumer
                // exists"; in both cases the native consumer answers if there is one, otherwise
                // the call fails as not available.
                if (gepExtension == null || (res == null || !res.Any()) && m_Consumer != null)
                {
                    if (m_Consumer != null)
                    {
                        this.getInfoNative(callback);
                        return;
                    }

                    callback?.Invoke(ODKv2API.JSFunctionDescriptor.CreateBackwardsCompatibleErrorResponse("Provider is not available."));
                    return;
                }

                // Reached only with a provider present, no data and no native consumer: the call
                // succeeds with res null instead of failing.
                if (res == null || !res.Any())
                {
                    res = null;
                    callback?.Invoke(new { success = true, status = "success", res });
                    return;
                }

                // Copies the provider's category-to-key/value dictionaries into nested JSON; for
                // example {match: {score: "3"}} becomes {"match":{"score":"3"}}.
                var map = new JObject();
                foreach (var category in res)
                {
                    var mapForCategory = new JObject();
                    foreach (var item in category.Value)
                    {
                        mapForCategory[item.Key] = item.Value;
                    }

                    map[category.Key] = mapForCategory;
                }

                callback?.Invoke(new { success = true, status = "success", res = map });
            }
            catch (Exception e)
            {
                s_Logger.LogError("getInfo error " + UID, e);
                callback?.Invoke(ODKv2API.JSFunctionDescriptor.CreateBackwardsCompatibleErrorResponse("internal error"));
            }
        }

        /// <summary>
        /// Builds the info snapshot from the class-id consumer, grouping updates by category the
        /// same way as the provider path.
        /// </summary>
        private void getInfoNative(ODKv2API.JSFunctionDescriptor callback)
        {
            if (callback == null)
            {
                return;
            }

            if (m_Consumer == null)
            {
                callback?.Invoke(ODKv2API.JSFunctionDescriptor.CreateBackwardsCompatibleErrorResponse("Provider is not available."));
                return;
            }

            if (!m_Consumer.GetInfo(out var updates))
            {
                callback?.Invoke(ODKv2API.JSFunctionDescriptor.CreateBackwardsCompatibleErrorResponse("Fail retrieve data."));
                return;
            }

            var map = new JObject();
            foreach (var update in updates)
            {
                // A category object is created the first time the category appears, and later
                // updates of that category are added into it.
                var mapForCategory = map[update.Category] as JObject;
                if (mapForCategory == null)
                {
                    mapForCategory = new JObject();
                    map[update.Category] = mapForCategory;
                }

                try
                {
                    // Values that parse as JSON objects are nested as objects; null or empty
                    // values stay as strings.
                    mapForCategory[update.Key] = string.IsNullOrEmpty(update.Utf8Value) ? (JToken)update.Utf8Value : JObject.Parse(update.Utf8Value);
                }
                catch
                {
                    // Anything JObject.Parse rejects, such as "42", a JSON array or plain text, is
                    // kept as the raw string.
                    mapForCategory[update.Key] = update.Utf8Value;
                }
            }

            callback?.Invoke(new { success = true, status = "success", res = map });
        }

        /// <summary>
        /// The first listener for one of the three data events switches consumer creation on;
        /// onError and onConnected listeners do not, and removing listeners never switches it off.
        /// </summary>
        protected override void OnEventListenerAdded(string eventName)
        {
            if (!ShouldCreateConsumers)
            {
                if (eventName == "onInfoUpdates" || eventName == "onNewEvents" || eventName == "onInfoUpdates2")
                {
                    ShouldCreateConsumers = true;
                }
            }

            s_Logger.LogInfo("Game event listener added '" + eventName + "' [" + DisplayName + "," + BrowserView?.WindowName + "]");

            base.OnEventListenerAdded(eventName);
        }

        protected override void OnEventListenerRemoved(string eventName)
        {
            base.OnEventListenerRemoved(eventName);
            s_Logger.LogInfo("Game event listener removed '" + eventName + "' [" + DisplayName + "," + BrowserView?.WindowName + "]");
        }

        /// <summary>
        /// Delivers an event to every app listening to the consumer whose GameId matches; apps
        /// whose delivery throws are removed from every listener set.
        /// </summary>
        public static void InvokeForAppsAndClean(int i_GameId, string i_EventName, object i_EventData, string i_GameEventsProviderEventName = null, string i_InitiatingAppId = null)
        {
            try
            {
                lock (s_Consumers)
                {
                    var consumerKV = s_Consumers.FirstOrDefault(x => x.Key.GameId == i_GameId);
                    if (consumerKV.Key == null)
                    {
                        // With misses at 0 s, 2 s and 6 s, the first starts the stopwatch and
                        // logs, the second is silent, and the third restarts the stopwatch and
                        // logs again.
                        if (!_didNotFindConsumerThrottling.IsRunning)
                        {
                            _didNotFindConsumerThrottling.Start();
                        }
                        else
                        {
                            if (_didNotFindConsumerThrottling.ElapsedMilliseconds < 5000)
                            {
                                return;
                            }

                            _didNotFindConsumerThrottling.Restart();
                        }

                        s_Logger.LogInfo("Did not find consumers for " + i_GameId);

                        return;
                    }

                    // Iterates a copy of the set because failing apps are removed from the live
                    // sets inside the loop.
                    foreach (var app in consumerKV.Value.ToList())
                    {
                        var deadApps = new List<IxneviaGameEvents>();

                        try
                        {
                            // Events tagged with a provider event name reach only apps whose
                            // SupportedFeatures include it; untagged events reach every app.
                            if (string.IsNullOrEmpty(i_GameEventsProviderEventName) || app.SupportedFeatures?.Contains(i_GameEventsProviderEventName) == true)
                            {
                                // The app that caused the event, if one is given, does not get its
                                // own event back.
                                if (string.IsNullOrEmpty(i_InitiatingAppId) || app.Extension?.UID != i_InitiatingAppId)
                                {
                                    app.InvokeEvent(i_EventName, i_EventData, "");
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            s_Logger.LogErrorEx("remove dead consumer: " + app.DisplayName + "-" + app.BrowserView?.WindowName, e);
                            deadApps.Add(app);
                        }

                        // Dead apps are removed from every consumer they listen to; a consumer
                        // left with no listeners is removed from the table here without being
                        // disposed.
                        var deadConsumers = new List<GameEventsConsumer>();
                        foreach (var deadApp in deadApps)
                        {
                            foreach (var kv in s_Consumers.Where(x => x.Value.Contains(deadApp)))
                            {
                                kv.Value.Remove(deadApp);
                                if (!kv.Value.Any())
                                {
                                    deadConsumers.Add(kv.Key);
                                }
                            }
                        }

                        foreach (var deadConsumer in deadConsumers)
                        {
                            s_Consumers.Remove(deadConsumer);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                s_Logger.LogError("Error on invoke SDK event for apps: ", e);
            }
        }

        /// <summary>
        /// Disposes the native consumer for the channel, sends onError to its apps, then drops it
        /// from the table.
        /// </summary>
        private static void ConsumerOnOnUnexpectedShutdown(int i_GameId)
        {
            try
            {
                s_Logger.LogError($"Game events consumer unexpected shutdown: {i_GameId}.");
                lock (s_Consumers)
                {
                    // Called on the dictionary, FirstOrDefault returns a KeyValuePair, so the
                    // null-conditional turns it into a nullable pair and a miss gives a default
                    // pair with a null Key.
                    var consumerKV = s_Consumers?.FirstOrDefault(x => x.Key.GameId == i_GameId);
                    consumerKV?.Key?.Dispose(false);

                    // The table entry is removed only after this, because InvokeForAppsAndClean
                    // finds the listening apps through it; the lock on s_Consumers is re-entrant,
                    // so taking it again inside this call does not block.
                    InvokeForAppsAndClean(i_GameId, "onError", new { gameId = i_GameId, error = "channel disconnected." });

                    if (consumerKV?.Key != null)
                    {
                        s_Consumers?.Remove(consumerKV?.Key);
                    }
                }
            }
            catch (Exception e)
            {
                s_Logger.LogError("Error on ConsumerOnOnUnexpectedShutdown: ", e);
            }
        }

        /// <summary>
        /// Waits 2.5 seconds on the thread pool, then treats the disconnect as an unexpected
        /// shutdown only if a game is still being played; if the game ended in that time, nothing
        /// is reported.
        /// </summary>
        private static void ConsumerOnDisconnected(int channelId)
        {
            Task.Delay(2500).ContinueWith(t =>
            {
                try
                {
                    if (LoginSession.Instance?.GamesManager?.GetCurrentlyPlayedGame() == null)
                    {
                        return;
                    }

                    ConsumerOnOnUnexpectedShutdown(channelId);
                }
                catch (Exception e)
                {
                    s_Logger.LogErrorEx($"Error on ConsumerOnDisconnected: {channelId} ", e);
                }
            });
        }

        /// <summary>
        /// The onConnected notification is sent only while a game is being played.
        /// </summary>
        private static void ConsumerOnConnected(int channelId)
        {
            try
            {
                if (LoginSession.Instance?.GamesManager?.GetCurrentlyPlayedGame() == null)
                {
                    return;
                }

                InvokeForAppsAndClean(channelId, "onConnected", new { channelId = channelId });
            }
            catch (Exception e)
            {
                s_Logger.LogErrorEx($"Error on ConsumerOnConnected: {channelId} ", e);
            }
        }

        /// <summary>
        /// Each native event goes to the in-process event bus one by one, and all of them reach
        /// apps as one onNewEvents array; if one event throws, the earlier ones have already
        /// reached the bus, but no app gets the batch.
        /// </summary>
        private static void ConsumerOnOnNewEvents(int channelId, OwGameEventsWrapper.OwGameEvent[] i_Events)
        {
            try
            {
                var jarr = new JArray();
                foreach (var ev in i_Events)
                {
                    if (IxneviaCommandLine.ForCurrentProcess.LogNativeGameEventsSDK)
                    {
                        s_Logger.LogInfo($"Game Event '{channelId}': {ev.Name} - {ev.Data}");
                    }

                    GameEventsBus.Instance.TriggerNativeEvent(channelId, ev.Name, ev.Data);

                    JObject newEvent = new JObject();
                    newEvent["name"] = ev.Name;
                    newEvent["data"] = ev.Data;
                    newEvent["channelId"] = channelId;
                    jarr.Add(newEvent);
                }

                InvokeForAppsAndClean(channelId, "onNewEvents", new { events = jarr });
            }
            catch (Exception e)
            {
                s_Logger.LogError("Error in receiving new events: ", e);
            }
        }

        /// <summary>
        /// Sends each info update to the event bus, then notifies apps twice: onInfoUpdates gets a
        /// flat array of updates, and onInfoUpdates2 gets the same data nested by category.
        /// </summary>
        private static void ConsumerOnOnInfoDbUpdatesEvent(int channelId, OwGameEventsWrapper.OwInfoDbUpdate[] i_Updates)
        {
            try
            {
                var jarr = new JArray();
                foreach (var update in i_Updates)
                {
                    if (IxneviaCommandLine.ForCurrentProcess.LogNativeGameEventsSDK)
                    {
                        s_Logger.LogInfo($"update info '{channelId}': {update.Category} - {update.Key} - {update.Utf8Value}");
                    }

                    JObject newUpdate = new JObject();
                    newUpdate["channelId"] = channelId;
                    newUpdate["category"] = update.Category;
                    newUpdate["key"] = update.Key;
                    newUpdate["value"] = update.Utf8Value;
                    newUpdate["valueLength"] = update.ValueLength;
                    jarr.Add(newUpdate);

                    // The category is used both as the category and as the feature name of the bus
                    // entry.
                    GameEventsBus.Instance.UpdateInfoNative(channelId, new ODKv2API.OdkV2GameEventsInfo()
                                                                       {
                                                                           category = update.Category,
                                                                           feature = update.Category,
                                                                           key = update.Key,
                                                                           value = update.Utf8Value
                                                                       });
                }

                InvokeForAppsAndClean(channelId, "onInfoUpdates", new { info = jarr });

                // For updates (match, score, "3") and (match, kills, "5") on channel 7 this builds
                // {"channelId":7,"match":{"score":"3","kills":"5"}}; a repeated key in one batch
                // keeps its last value.
                JObject obj = new JObject();
                obj["channelId"] = channelId;
                foreach (var update in i_Updates)
                {
                    JObject temp = new JObject();
                    temp[update.Key] = update.Utf8Value;
                    JToken categoryToken = obj[update.Category];
                    if (categoryToken != null)
                    {
                        categoryToken[update.Key] = update.Utf8Value;
                    }
                    else
                    {
                        obj[update.Category] = temp;
                    }
                }

                InvokeForAppsAndClean(channelId, "onInfoUpdates2", new { info = obj });
            }
            catch (Exception e)
            {
                s_Logger.LogError("Error in receiving new info: ", e);
            }
        }

        /// <summary>
        /// Removes this app from the consumer's listener set and disposes the consumer when no
        /// listeners remain; the caller's reference is cleared only when the consumer was found in
        /// the table.
        /// </summary>
        private void DisposeConsumer(ref GameEventsConsumer r_Consumer)
        {
            try
            {
                if (r_Consumer == null || r_Consumer == null)
                {
                    return;
                }

                // Passing channel 0 switches ShouldCreateChannelConsumers off, so every release
                // also stops channel consumers from being created until SetChannelId is called
                // with a real channel.
                SetChannelId(0, 0);

                lock (s_Consumers)
                {
                    HashSet<IxneviaGameEvents> apps;
                    if (!s_Consumers.TryGetValue(r_Consumer, out apps) || apps == null)
                    {
                        return;
                    }

                    s_Logger.LogInfo("'" + DisplayName + "-" + BrowserView?.WindowName + "':" + $" remove GameEvents consumer {r_Consumer.GameId}");

                    apps.Remove(this);
                    // A consumer other apps still listen to stays alive; this app only drops its
                    // own reference.
                    if (!apps.Any())
                    {
                        s_Consumers.Remove(r_Consumer);
                        r_Consumer.Dispose();
                    }

                    r_Consumer = null;
                }
            }
            catch (Exception e)
            {
                s_Logger.LogErrorEx("DisposeConsumer error", e);
            }
        }
    }
}
