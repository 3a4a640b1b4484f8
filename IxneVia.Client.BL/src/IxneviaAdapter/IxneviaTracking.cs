/*
 * Listens to the games manager to keep a table of games reported as playing, keyed by native id,
 * and to time the most recently executed game from launch to termination. When that game ends,
 * TrackPlayGame collects in-game activity, resolution, APM and the running web-app extensions, and
 * sends them with the played minutes as an analytics counter. It then adds those minutes to
 * per-genre totals in the saved static stats. Initialize must run before any of this happens and
 * Unregister undoes it, while shutdown flushes batched events. The TrackEvent overloads insert
 * stats and re-raise each event through TrackEventAccured.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using Newtonsoft.Json;
using Ixnevia.Extensions;
using IxneVia.BL.Interfaces;
using IxneVia.BL.Interfaces.Games;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.API;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using IxneVia.Client.CommonUtils.SharedFramework;
using System.Text.RegularExpressions;

namespace IxneVia.Client.BL.IxneviaAdapter
{
    public class IxneviaTracking : IIxneviaTrackingService
    {
        /// <summary>
        /// Games reported as playing, keyed by NativeID; a later report for the same id replaces
        /// the stored GameInfo. Adding and removing lock on the dictionary itself.
        /// </summary>
        private Dictionary<int, GameInfo> m_TrackedGames = new Dictionary<int, GameInfo>();

        private readonly static ILogger s_Logger = LogHelper.GetLogger(false);

        private IxneviaService m_Service;

        /// <summary>
        /// Start time and game of the most recent GameExecuted; both are cleared together once that
        /// game's termination has been tracked.
        /// </summary>
        private TimingToken m_LastGameStart;
        private GameInfo m_LastGame;

        public IxneviaTracking(IxneviaService i_Service)
        {
            m_Service = i_Service;
        }

        public event Action<eIxneviaTracking, double, string> TrackEventAccured;
        
        /// <summary>
        /// Returns a new list, so later changes to the table do not show up in it.
        /// </summary>
        public List<GameInfo> GetTrackGames()
        {
            return m_TrackedGames.Values.ToList();
        }

        /// <summary>
        /// Subscribes to the games manager and to the shutdown event of LoginSession.Instance; each
        /// call adds another set of subscriptions, so pair every call with one Unregister.
        /// </summary>
        public void Initialize()
        {
            var gamesService = LoginSession.Instance.GamesManager;
            gamesService.AnyGameIsPlaying += GamesManager_AnyGameIsPlaying;
            gamesService.AnyGameTerminated += GamesManager_AnyGameTerminated;
            gamesService.GameExecuted += GamesManager_GameExecuted;
            gamesService.GameTerminated += GamesManager_GameTerminated;

            LoginSession.Instance.IxneviaShuttingDown += this.OnShutDown;
        }

        public void Unregister()
        {
            var gamesService = LoginSession.Instance.GamesManager;
            gamesService.AnyGameIsPlaying -= GamesManager_AnyGameIsPlaying;
            gamesService.AnyGameTerminated -= GamesManager_AnyGameTerminated;
            gamesService.GameExecuted -= GamesManager_GameExecuted;
            gamesService.GameTerminated -= GamesManager_GameTerminated;

            LoginSession.Instance.IxneviaShuttingDown -= this.OnShutDown;
        }

        private void GamesManager_AnyGameTerminated(GameInfo game)
        {
            lock (m_TrackedGames)
            {
                // Remove returns false without throwing when the id is not in the table.
                m_TrackedGames.Remove(game.NativeID);
            }
        }

        private void GamesManager_GameTerminated(GameInfo game)
        {
            if (game == null)
                return;

            // Only the game last passed to GamesManager_GameExecuted is timed; a termination for
            // any other id, or one arriving after the state was cleared, is logged and ignored.
            if (m_LastGame == null || m_LastGameStart == null || m_LastGame.NativeID != game.NativeID)
            {
                if (LogHelper.LogVerboseEnabled)
                    s_Logger.LogVerboseFormat("Terminating a game that wasn't started: {0}", game.GameTitle);
                return;
            }

            TimingToken endOfPlayTime = LoginSession.Instance.TimingManager.CurrentTime;
            // Play time is the difference between two TimingToken values taken from the timing
            // manager.
            TimeSpan playedTimeSpan = endOfPlayTime - m_LastGameStart;

            // Errors while tracking are logged instead of thrown, so the reset below always runs.
            try
            {
                TrackPlayGame(m_LastGame, playedTimeSpan);
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("Error while tracking game Playtime", ex);
            }

            // Clearing these means a second termination of the same game is ignored.
            m_LastGame = null;
            m_LastGameStart = null;
            CurrentGameSessionId = null;
        }

        private void GamesManager_GameExecuted(GameInfo game)
        {
            // Each launch gets a fresh 32-hex-digit session id; launching another game before the
            // first ends overwrites the game and its start time.
            CurrentGameSessionId = Guid.NewGuid().ToString("N");

            m_LastGame = game;
            m_LastGameStart = LoginSession.Instance.TimingManager.CurrentTime;
        }

        private void GamesManager_AnyGameIsPlaying(GameInfo game, bool overlayDisabled)
        {
            AddTrackedGame(game);
        }

        private void AddTrackedGame(GameInfo gameInfo)
        {
            if (gameInfo == null)
                return;

            lock (m_TrackedGames)
            {
                // An existing entry is overwritten with the newer GameInfo, because Add would
                // throw on a duplicate key.
                if (m_TrackedGames.ContainsKey(gameInfo.NativeID))
                {
                    m_TrackedGames[gameInfo.NativeID] = gameInfo;
                    return;
                }

                m_TrackedGames.Add(gameInfo.NativeID, gameInfo);
            }
        }

        public void TrackPlayGame(GameInfo i_Game, TimeSpan i_Length)
        {
            double inGameTime;
            bool hasLiveActivityData;

            // Fetches the session's activity object, plus whether live data exists and the in-game
            // time, which the warning below formats as minutes.
            object inGameActivity = LoginSession.Instance.InGameActivityManager.GetSessionInGameActivity(
                out hasLiveActivityData,
                out inGameTime);

            if (inGameActivity == null || !hasLiveActivityData)
            {
                string timeMessage = string.Format("Not eligable for activity information - played only {0:0.##} mins.", inGameTime);
                // The reason depends on the flag: with live data but a null object it says
                // activity is unavailable, otherwise it reports the played time.
                s_Logger.LogWarning(string.Format("Activity information is not available for game {0}. Reason: {1}", i_Game.GameTitle, hasLiveActivityData ? "Activity information unavailable." : timeMessage));
            }
            else
            {
                s_Logger.LogInfo("Sending activity information for game " + i_Game.GameTitle);
            }

            string gameActivity = inGameActivity == null
                ? null
                : JsonConvert.SerializeObject(inGameActivity);
            if (gameActivity != null)
            {
                Regex.Replace(gameActivity, @"(""(?:[^""\\]|\\.)*"")|\s+", "$1");
            }

            var gameActivityInfo = new Dictionary<string, string>();

            // Resolution keys are added only when the game recorded them.
            if (i_Game.FirstGameResolutionHeight.HasValue)
            {
                gameActivityInfo["GameHeight"] = i_Game.FirstGameResolutionHeight.Value.ToString();
            }
            if (i_Game.FirstGameResolutionWidth.HasValue)
            {
                gameActivityInfo["GameWidth"] = i_Game.FirstGameResolutionWidth.Value.ToString();
            }

            if (inGameActivity != null)
            {
                try
                {
                    // The APM value is parsed as a double and truncated to an integer, so "87.6"
                    // becomes "87"; any exception while reading or parsing it is swallowed, and
                    // GameApm is then left out.
                    object apmObject = inGameActivity.GetProperty("apm");
                    if (apmObject != null)
                    {
                        gameActivityInfo["GameApm"] = ((int)double.Parse(apmObject.ToString())).ToString();
                    }
                }
                catch { }
            }

            // Played minutes, floored at zero; for example, 12 minutes 30 seconds gives 12.5.
            double valueToSend = Math.Max(0, i_Length.TotalMinutes);

            // Running extensions that are web apps are split into those that target this game and
            // those that do not, and each group is sent as a JSON array of UIDs.
            var playingHostedApps = LoginSession.Instance.ExtensionsService.GetRunningExtensions().Where(x => x.Data.IsWebApp);

            string[] supported = playingHostedApps.Where(x => x.Data.DoesExtensionTargetGame(i_Game.NativeID)).Select(x => x.UID).ToArray();
            string[] nonSupported = playingHostedApps.Where(x => !x.Data.DoesExtensionTargetGame(i_Game.NativeID)).Select(x => x.UID).ToArray();

            // Joining a one-element array yields just that JSON text.
            gameActivityInfo.Add("supportedApps", string.Join(" ", new[] { JsonConvert.SerializeObject(supported) }));
            gameActivityInfo.Add("nonSupportedApps", string.Join(" ", new[] { JsonConvert.SerializeObject(nonSupported) }));

            // The counter carries the minutes as its value and the dictionary built above as its
            // extra data.
            m_Service.SendAnalyticsCounterWithGameAsync(
                eIxneviaAnalytics.PlaySessionGameInGameTime,
                i_Game,
                valueToSend,
                gameActivityInfo);

            if (valueToSend < 0)
            {
                return;
            }

            // The entry holding the genres has the class id with the digit 1 appended, so class 42
            // looks up 421; if the text does not parse, TryParse leaves the id at 0.
            int gameClassId = i_Game.GetGameClassId();
            int gameNativeId;
            int.TryParse(gameClassId.ToString() + "1", out gameNativeId);

            GameInfo agg = LoginSession.Instance.GamesManager.GetGameInfoByID(gameNativeId);
            // Without that entry or its genre text, no genre totals are updated.
            if (agg == null || string.IsNullOrEmpty(agg.GameGenres))
                return;

            // Genres are space-separated names, and a name that repeats in the text is counted
            // once per occurrence.
            string[] genres = agg.GameGenres.Split(' ');

            foreach (var genreName in genres)
            {
                // Each genre gets the minutes truncated to whole minutes, so 12.5 adds 12; a genre
                // not seen before gets a new entry starting at that amount.
                var subGenre = SettingsBL.StaticStats.GameSubGenreTracking.Value.FirstOrDefault(track => track.GameSubGenre == genreName);

                if (subGenre == null)
                {
                    subGenre = new GameSubGenreTrack
                    {
                        GameSubGenre = genreName,
                        TotalMinutes = (int)valueToSend
                    };
                    SettingsBL.StaticStats.GameSubGenreTracking.Value.Add(subGenre);
                }
                else
                {
                    subGenre.TotalMinutes += (int)valueToSend;
                }
            }

            // Totals are saved once, after all genres have been updated.
            SettingsBL.StaticStats.SaveAsync();
        }

        public void TrackEvent(eIxneviaTracking i_FeatureType, double i_Value, string i_Extra, GameInfo i_Game = null, bool i_InsertStats = false)
        {
            // Stats insertion is started before handlers are notified.
            m_Service.InsertStatsAsync(i_FeatureType, i_Extra);

            // Copying the delegate first means that a handler removed after the null check cannot
            // lead to a null invocation.
            var e = TrackEventAccured;
            if (e != null)
            {
                e(i_FeatureType, i_Value, i_Extra);
            }
        }

        /// <summary>Tracks an event whose data goes, as JSON, in the extra.</summary>
        public void TrackEvent(eIxneviaTracking i_FeatureType, Newtonsoft.Json.Linq.JObject i_Data)
        {
            TrackEvent(i_FeatureType, 0, i_Data.ToString(Formatting.None));
        }

        /// <summary>
        /// Counts a check-in to the game; the game's id goes as the extra.
        /// </summary>
        public void TrackChecking(GameInfo i_Game)
        {
            // A null game sends a null extra.
            TrackEvent(eIxneviaTracking.Count_CheckedInToGame, 1, i_Game != null ? i_Game.NativeID.ToString() : null, i_Game);
        }

        public void TrackStats(eIxneviaTracking i_EventType, string i_Extra = null)
        {
            // Unlike TrackEvent, this does not raise TrackEventAccured.
            m_Service.InsertStatsAsync(i_EventType, i_Extra);
        }

        public void FlushBatchedEvents()
        {
            // Also called from OnShutDown when the application shuts down.
            IxneviaAPI.Tracking.FlushBatchedEvents();
        }

        /*
			 * The purpose of this is that once a day, this "counter event" will count once per unique user,
			 * and flip another event based on monthly unique users.
			 * The current timestamps are saved in the UniqueStatsInfo object when one is given.
			 */
        public void SendUniquTrackingCounterAsync(eIxneviaTracking i_UniqueDailyActiveUserDay,
                                                       eIxneviaTracking i_UniqueDailyActiveUserMonth,
                                                       string i_MonthTimestamp,
                                                       string i_DayTimestamp,
                                                       UniqueStatsInfo io_Info = null)
        {
            string currentMonthTimestamp, currentDayTimestamp;
            // Timestamps are built from UTC as Year_Month and Year_Month_Day with no zero padding,
            // and they are compared as text with values stored earlier in the same format.
            currentMonthTimestamp = DateTime.UtcNow.Year + "_" + DateTime.UtcNow.Month;
            currentDayTimestamp = currentMonthTimestamp + "_" + DateTime.UtcNow.Day;

            // When given, io_Info is set to the current timestamps and its TotalsFlag is set; the
            // comparisons below still use the caller's i_ values, so those are expected to be the
            // previously stored ones.
            if (io_Info != null)
            {
                if (!io_Info.TotalsFlag)
                {
                    io_Info.TotalsFlag = true;
                }

                if (currentMonthTimestamp != io_Info.MonthTimestamp)
                {
                    io_Info.MonthTimestamp = currentMonthTimestamp;
                }

                if (currentDayTimestamp != io_Info.DayTimestamp)
                {
                    io_Info.DayTimestamp = currentDayTimestamp;
                }
            }

            // An event is sent for each period whose timestamp differs from the caller's: a new
            // month sends both events, while a new day in the same month sends only the daily one.
            if (currentMonthTimestamp != i_MonthTimestamp)
            {
                this.TrackEvent(i_UniqueDailyActiveUserMonth, 0, null);
            }

            if (currentDayTimestamp != i_DayTimestamp)
            {
                this.TrackEvent(i_UniqueDailyActiveUserDay, 0, null);
            }
        }


        private void OnShutDown(object sender, IxneviaShutdownEventArgs e)
        {
            this.FlushBatchedEvents();
        }

        /// <summary>
        /// Set at each game launch and cleared when that game's termination is tracked; it is null
        /// before any launch.
        /// </summary>
        public string CurrentGameSessionId { get; private set; }
    }
}
