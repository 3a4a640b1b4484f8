using System;
using System.Collections.Generic;
using System.Linq;
using IxneVia.Client.CommonUtils.Utils;
using IxneVia.Client.Core.Capture.Replays.Highlights.Configuration;
using IxneVia.Client.Core.Capture.Replays.Highlights.GameEventsHandlers;
using IxneVia.Client.Core.ODKv2.Games.Events.EventsBus;
using Ixnevia.ODK.Common.ODKv2API.Streaming;

namespace IxneVia.Client.Core.Capture.Replays.Highlights
{
    /// <summary>
    /// Records highlights: while consumers are on, it hears the game events, has the game's handler
    /// pick the highlights the configuration (highlights.json) names, and for each consumer that
    /// asked for that highlight cuts a replay from the replay stream and hands it the file.
    /// </summary>
    public sealed class HighlightsService : IGameEventsConsumer, IGameEventsHandlerDelegate
    {
        private static readonly Lazy<HighlightsService> s_Instance = new Lazy<HighlightsService>(() => new HighlightsService());
        private static readonly HighlightsLogger s_Logger = HighlightsLogger.Instance;

        private readonly object _sync = new object();
        private readonly Dictionary<IHighlightsConsumer, HashSet<string>> _consumers = new Dictionary<IHighlightsConsumer, HashSet<string>>();
        private Configuration.Configuration _configuration;
        private int _gameId;
        private IGameEventsHandler _handler;
        private string _matchId;

        public static HighlightsService Instance => s_Instance.Value;

        private HighlightsService()
        {
        }

        /// <summary>
        /// The consumer gets the highlights named in requiredHighlights. errorCode is read by the
        /// caller only when this throws.
        /// </summary>
        public void TurnOn(IHighlightsConsumer consumer, HashSet<string> requiredHighlights, out CaptureErrorCode errorCode)
        {
            errorCode = CaptureErrorCode.ControllerInternalError;
            lock (_sync)
            {
                _configuration = _configuration ?? Configuration.Configuration.LoadConfigration();
                if (_configuration == null)
                    s_Logger.Warn("no highlights configuration: '" + consumer.ID + "' gets no highlights");

                if (_consumers.Count == 0)
                    GameEventsBus.Instance.Register(this);
                _consumers[consumer] = requiredHighlights;
            }
        }

        public void TurnOff(IHighlightsConsumer consumer)
        {
            lock (_sync)
            {
                if (!_consumers.Remove(consumer))
                    return;
                if (_consumers.Count == 0)
                    GameEventsBus.Instance.Unregister(this);
            }

            consumer.SessionEnded();
        }

        #region IGameEventsConsumer

        public void OnEvent(int game_id, GameEventsMetaData data)
        {
            var handler = HandlerOf(game_id, false);
            handler?.OnEvent(data, this);
        }

        public void OnInfo(int game_id, ODKv2API.OdkV2GameEventsInfo metaData)
        {
            var handler = HandlerOf(game_id, false);
            handler?.OnInfo(metaData, this);
        }

        /// <summary>A native game's event is configured under its name (as feature and name).</summary>
        public void OnNativeEvent(int game_id, string name, string data)
        {
            var handler = HandlerOf(game_id, true);
            handler?.OnEvent(new GameEventsMetaData(name, name, data), this);
        }

        public void OnNativeInfo(int game_id, ODKv2API.OdkV2GameEventsInfo metaData)
        {
            var handler = HandlerOf(game_id, true);
            handler?.OnInfo(metaData, this);
        }

        /// <summary>
        /// The handler of the game, made when its first event comes; null while no consumer is on,
        /// for a game the configuration does not name, or for events of the other kind (native or not).
        /// </summary>
        private IGameEventsHandler HandlerOf(int gameId, bool native)
        {
            lock (_sync)
            {
                if (_consumers.Count == 0)
                    return null;

                if (gameId != _gameId)
                {
                    _gameId = gameId;
                    _matchId = null;
                    GameConfig config = null;
                    _configuration?.Games?.TryGetValue(gameId, out config);
                    HighlightData = config;
                    _handler = config == null ? null
                        : config.IsNative ? new NativeGemeEventsHandler()
                        : gameId == LeagueOfLegendsReportSources.kClassId ? new LOLHandler()
                        : (IGameEventsHandler)new DefaultHandler();
                }

                return HighlightData?.IsNative == native ? _handler : null;
            }
        }

        #endregion

        #region IGameEventsHandlerDelegate

        public GameConfig HighlightData { get; private set; }

        public bool HasMatchData => _matchId != null;

        public bool IsActive
        {
            get { lock (_sync) return _consumers.Count > 0; }
        }

        public void OnMatchStarted(string value)
        {
            s_Logger.InfoFormat("match started: {0}", value);
            _matchId = value;
        }

        public void OnMatchEnded(string value = "")
        {
            s_Logger.InfoFormat("match ended: {0}", _matchId);
            _matchId = null;
        }

        /// <summary>Cuts the highlight's replay for each consumer on that asked for it.</summary>
        public void OnGameHighlight(HighlightTriggeredData hightlightData)
        {
            s_Logger.InfoFormat("highlight: {0}", hightlightData);
            var timing = hightlightData.RecordingTiming;
            if (timing == null)
                return;

            List<IHighlightsConsumer> consumers;
            lock (_sync)
            {
                consumers = _consumers.Where(x => x.Value.Contains(hightlightData.FeatureName)).Select(x => x.Key).ToList();
            }

            foreach (var consumer in consumers)
            {
                var controller = consumer.ReplayController;
                if (!Service.Instance.IsControllerRunning(controller))
                    continue;

                string error = string.Empty;
                CaptureErrorCode? errorCode = null;
                if (!consumer.GenerateHighlightFileName(out string filePath, out string thumbnailFolder, out string replayId, ref error, ref errorCode))
                {
                    s_Logger.Warn("highlight file of '" + consumer.ID + "': " + error);
                    continue;
                }

                var data = Service.NewReplayData(controller, filePath, replayId, thumbnailFolder, timing.Past, timing.Future);
                if (!Service.Instance.Cut(data, timing.Past, timing.Future, (success, cutError) =>
                    {
                        if (success)
                            consumer.NotifyReplayHighlightEvent(data, hightlightData);
                        else
                            s_Logger.Warn("highlight replay of '" + consumer.ID + "' failed: " + cutError);
                    }, ref error))
                {
                    s_Logger.Warn("highlight replay of '" + consumer.ID + "' did not start: " + error);
                }
            }
        }

        #endregion
    }
}
