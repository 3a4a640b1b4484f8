/*
 * Lets a provider app report launcher events and info on behalf of a launcher class id, and passes
 * them on to LauncherEventsBus. The constructor registers with the bus. It then finds the
 * provider's extension and works out which launcher class ids the manifest targets; Dispose
 * unregisters. setSupportedFeatures stores a feature list per launcher, but only for targeted
 * launchers and only from the main window. triggerEvent and updateInfo first require the launcher
 * or its associated game to be running, then wrap the input as JSON and push it to the bus.
 * updateInfo also builds up a per-launcher InfoMap, which AppendInfo later merges into a caller's
 * map.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using IxneVia.BL.Interfaces.Games;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.ODKv2.Games.Launchers.EventsBus;
using Ixnevia.Cef.Browser.Views;
using Ixnevia.Extensions;
using ODKv2API;
using ODKv2API.Launchers;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.Core.Windows;

namespace IxneVia.Client.Core.ODKv2.Games.Launchers
{
    public class IxneviaLauncherEventsProvider : ODKv2APILocalHelper, IIxneviaLauncherEventsProvider, ILauncherEventsProducer
    {
        // logger
        private static readonly ILogger _logger = LogHelper.GetLogger(false);
        /// <summary>
        /// Keyed by launcher class id. It is written on the GUI thread by setSupportedFeatures and
        /// read by GetSupportedFeatures from any thread, which is why it is a concurrent
        /// dictionary.
        /// </summary>
        private ConcurrentDictionary<int, List<string>> _supportedFeatures = new ConcurrentDictionary<int, List<string>>();
        /// <summary>
        /// A plain dictionary, so every access locks on the dictionary itself (see
        /// UpdatePerLauncherInfoMap and AppendInfo).
        /// </summary>
        private Dictionary<int, InfoMap> _perLauncherInfoMap = new Dictionary<int, InfoMap>();

        private readonly ExtensionGameEventsProvider _providerExtension;
        /// <summary>
        /// Null when the extension, its settings or any launcher-type supported game is missing;
        /// setSupportedFeatures then rejects every launcher id.
        /// </summary>
        private readonly int[] _targetedLaunchers;

        private static readonly string kErrorLauncherGameNotRunning = "launcher/associated game not running";

        private static readonly string kFieldLauncherClassId = "launcherClassId";
        private static readonly string kFieldFeature = "feature";

        protected override string Name => "provider";

        public IxneviaLauncherEventsProvider(IWebBrowser browserView, IExtension extension, ODKv2APILocalHelper parent) : base(browserView, extension, parent)
        {
            // Registration happens before the extension lookup can fail, so the Unregister in
            // Dispose always has a matching Register.
            LauncherEventsBus.Instance.Register(this);
            _providerExtension = AppCenter.Instance.ExtensionManager.GetExtension(UID) as ExtensionGameEventsProvider;

            if( _providerExtension == null )
            {
                _logger.LogError( "Failed to find provider's extension object" );
                return;
            }

            // Only reached when the extension was found; otherwise the readonly field stays null.
            _targetedLaunchers = ExtractTargetedLaunchers();
        }

        public override void Dispose()
        {
            LauncherEventsBus.Instance.Unregister( this );
        }

        /// <summary>
        /// The checks run in order on the GUI thread: extension present, id targeted, caller is the
        /// main window. Any exception goes to the error lambda, which reports failure through the
        /// callback. An empty or null list is stored as an empty list, not removed, so
        /// GetSupportedFeatures can tell "set to nothing" (empty list) apart from "never set"
        /// (null).
        /// </summary>
        public void setSupportedFeatures(int launcherClassId, string[] features, JSFunctionDescriptor callback)
        {
            RunOnGUI.RunGUIAsyncWithError(
                () =>
                {
                    if (_providerExtension == null)
                    {
                        callback?.Invoke( new
                        {
                            success = false,
                            status = ODKv2API.Constants.kStatusError,
                            msg     = "could not find provider"
                        } );
                        return;
                    }

                    // A null target list fails this check, just as an id missing from the list
                    // does.
                    if (_targetedLaunchers == null || !Array.Exists(_targetedLaunchers, id => id == launcherClassId))
                    {
                        callback?.Invoke( new
                        {
                            success = false,
                            status = ODKv2API.Constants.kStatusError,
                            msg = "launcherClassId not found in the provider's manifest.json"
                        } );
                        return;
                    }

                    if (!_providerExtension.IsMainWindowOdk(this))
                    {
                        _logger.LogWarning("setSupportedFeatures - must set on main window.");
                        callback?.Invoke(new { success = false, status = ODKv2API.Constants.kStatusError, msg = "Supported only on main window." });
                        return;
                    }

                    if (features == null || features.Length == 0)
                    {
                        _logger.LogInfo("setSupportedFeatures - Success - no features");
                        callback?.Invoke(new { success = true, status = ODKv2API.Constants.kStatusSuccess });
                        _supportedFeatures[launcherClassId] = new List<string>();
                        return;
                    }

                    // Replaces any earlier list for this launcher rather than merging with it.
                    _supportedFeatures[launcherClassId] = features.ToList();
                    _logger.LogInfo("setSupportedFeatures - Success - " + String.Join(", ", features));
                    callback?.Invoke( new { success = true, status = ODKv2API.Constants.kStatusSuccess } );
                    return;
                },
                ex =>
                {
                    _logger.LogErrorEx($"setSupportedFeatures {AppName} error ", ex );
                    callback?.Invoke(new { success = false, status = ODKv2API.Constants.kStatusError, msg = ex.Message });
                    return;
                });
        }

        /// <summary>
        /// A call while neither the launcher nor its associated game runs is answered with
        /// kErrorLauncherGameNotRunning and nothing reaches the bus.
        /// </summary>
        public void triggerEvent(int launcherClassId, string feature, string name, object data, JSFunctionDescriptor callback)
        {
            try
            {
                if (!LauncherOrAssociatedGameRunning(launcherClassId))
                {
                    _logger.LogWarning($"Not in game ({launcherClassId})");

                    ODKv2API.CallbackUtils.SafeInvokeCallback(callback,
                        new
                        {
                            success = false,
                            status = ODKv2API.Constants.kStatusError,
                            msg = kErrorLauncherGameNotRunning
                        });
                    return;
                }

                JObject eventData = new JObject();
                eventData[kFieldLauncherClassId] = launcherClassId;
                eventData[kFieldFeature] = feature;
                eventData["name"] = name;
                // Data is passed on as its ToString() text, so a null payload becomes an empty
                // string.
                eventData["data"] = data == null ? "" : data.ToString();

                // The bus receives a one-element array under "events". For example, id 10, feature
                // "f", name "n" and null data give
                // {events:[{launcherClassId:10,feature:"f",name:"n",data:""}]}.
                JArray resultData = new JArray();
                resultData.Add(eventData);

                LauncherEventsBus.Instance.TriggerEvent(this, new LauncherEventsMetaData(launcherClassId, feature), new { events = resultData });

                ODKv2API.CallbackUtils.SafeInvokeCallback(callback, new { success = true, status = ODKv2API.Constants.kStatusSuccess });
            }
            catch( Exception ex )
            {
                _logger.LogErrorEx($"launcher event error {feature}.{name}", ex );
                callback?.Invoke( new { success = false, status = ODKv2API.Constants.kStatusError, msg = ex.Message } );
            }
        }

        /// <summary>
        /// Stores the change in the per-launcher map first, then sends only this single change to
        /// the bus.
        /// </summary>
        public void updateInfo(int launcherClassId, OdkV2GameEventsInfo info, JSFunctionDescriptor callback)
        {
            try
            {
                if (!LauncherOrAssociatedGameRunning(launcherClassId))
                {
                    _logger.LogWarning($"Not in game ({launcherClassId})");

                    ODKv2API.CallbackUtils.SafeInvokeCallback(callback,
                        new
                        {
                            success = false,
                            status = ODKv2API.Constants.kStatusError,
                            msg = kErrorLauncherGameNotRunning
                        });
                    return;
                }

                UpdatePerLauncherInfoMap(launcherClassId, info);

                // Builds the shape {launcherClassId, feature, info:{category:{key:value}}}. For
                // example, category "match", key "score" and value "3" give
                // info:{match:{score:"3"}}.
                JObject infoData = new JObject();
                infoData[kFieldLauncherClassId] = launcherClassId;
                infoData[kFieldFeature] = info.feature;

                JObject valueInfoValue = new JObject();
                valueInfoValue[info.key] = info.value;

                JObject valueInfo = new JObject();
                valueInfo[info.category] = valueInfoValue;

                infoData["info"] = valueInfo;

                LauncherEventsBus.Instance.UpdateInfo(this, new LauncherEventsMetaData(launcherClassId, info.feature), infoData);
                ODKv2API.CallbackUtils.SafeInvokeCallback(callback, new { success = true, status = ODKv2API.Constants.kStatusSuccess });
            }
            catch( Exception ex )
            {
                _logger.LogErrorEx($"launcher updateInfo error {info.feature}", ex );
                callback?.Invoke( new { success = false, status = ODKv2API.Constants.kStatusError, msg = ex.Message } );
            }
        }

        public string UniqueId => UID;

        /// <summary>
        /// Returns null for a launcher whose features were never set.
        /// </summary>
        internal List<string> GetSupportedFeatures(int launcherClassId)
        {
            _supportedFeatures.TryGetValue(launcherClassId, out var features);
            return features;
        }

        /// <summary>
        /// True if either check passes, so events are accepted while only the associated game runs.
        /// </summary>
        internal static bool LauncherOrAssociatedGameRunning(int launcherClassId)
        {
            return IsLauncherRunning(launcherClassId) || IsAssociatedGameRunning(launcherClassId);
        }

        internal static bool IsLauncherRunning(int launcherClassId)
        {
            // A null list of running launchers counts as not running.
            var launcherInfos = LoginSession.Instance.GamesManager.GetRunningLaunchers();
            if (launcherInfos == null)
                return false;

            return launcherInfos.Any(x => x.classId == launcherClassId);
        }

        /// <summary>
        /// Looks up the launcher's GameInfo and compares its LauncherGameClassId with the class id
        /// of the game being played. For example, with launcher 100 linked to game 200, this is
        /// true while game 200 is played. When no game is played, the null-conditional yields null,
        /// which never equals an int.
        /// </summary>
        internal static bool IsAssociatedGameRunning(int launcherClassId)
        {
            GameInfo launcherInfo = LoginSession.Instance.GamesManager.GetFirstGameInfoByClassId(launcherClassId);

            if (launcherInfo == null)
            {
                return false;
            }

            GameInfo runningGameInfo = LoginSession.Instance.GamesManager.GetCurrentlyPlayedGame();
            return runningGameInfo?.GetGameClassId() == launcherInfo.LauncherGameClassId;
        }

        /// <summary>
        /// Returns null, never an empty array, when the extension, its settings, its supported
        /// games or any launcher-type game among them is missing.
        /// </summary>
        private int[] ExtractTargetedLaunchers()
        {
            if (_providerExtension == null)
            {
                return null;
            }

            var providerSettings = _providerExtension.ExtensionData.Data as GameEventsProviderSettings;

            if (providerSettings == null)
            {
                return null;
            }

            if (providerSettings.SupportedGames.Count <= 0)
            {
                return null;
            }

            List<GameInfo> launcherGames = new List<GameInfo>();

            foreach (var gameId in providerSettings.SupportedGames)
            {
                GameInfo game = LoginSession.Instance.GamesManager.GetFirstGameInfoByClassId(gameId);

                // Ids with no known GameInfo are skipped by the null-conditional, and so are
                // non-launcher games.
                if (game?.Type == eProcessType.Launcher)
                {
                    launcherGames.Add(game);
                }
            }

            if (launcherGames.Count <= 0)
            {
                return null;
            }

            return launcherGames.ConvertAll(x => x.GetGameClassId()).ToArray();
        }

        /// <summary>
        /// The first info for a launcher creates its map from that info; later ones are applied
        /// with Update.
        /// </summary>
        private void UpdatePerLauncherInfoMap(int launcherClassId, OdkV2GameEventsInfo info)
        {
            lock (_perLauncherInfoMap)
            {
                if (!_perLauncherInfoMap.ContainsKey(launcherClassId))
                {
                    _perLauncherInfoMap[launcherClassId] = new InfoMap(info);
                    return;
                }
                _perLauncherInfoMap[launcherClassId].Update(info);
            }
        }

        /// <summary>
        /// Merges this provider's stored info for launcherId into the caller's infoMap under the
        /// same lock. It does nothing when this provider never sent info for that launcher.
        /// </summary>
        public void AppendInfo(int launcherId, InfoMap infoMap)
        {
            lock (_perLauncherInfoMap)
            {
                if (!_perLauncherInfoMap.ContainsKey(launcherId))
                    return;

                infoMap.Append(_perLauncherInfoMap[launcherId]);
            }
        }
    }
}
