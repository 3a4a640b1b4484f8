/*
 * Tracks user activity for analytics: it listens to game start and stop, widget visibility and
 * shutdown events, keeps persisted activity timestamps and state in SettingsBL, and reports
 * counters through IxneviaService. StartListening wires the handlers and starts a timer whose
 * OnTimer sends a ConnectedUser counter when the day has changed, and
 * SendAnalyticsCounterAsyncResultCB reschedules that timer for a retry or for the normal cadence.
 * Visibility changes feed UserWasActive, which runs the session counter, the activity-state
 * progression and the daily and monthly publish checks. They also feed accumulateVisibility, which
 * sums the seconds widgets are visible. On shutdown, ixneviaShutsDown makes one last
 * connected-user attempt, stops the timer, sends the visible-time total as an AppTime counter and
 * removes the five handlers it added.
 */
using IxneVia.BL.Interfaces.Games;
using IxneVia.BL.Interfaces.ODKv2;
using IxneVia.Client.API;
using IxneVia.Client.BL.Framework.Logging;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.GAuditing;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using IxneVia.Client.CommonUtils.SharedFramework;
using TelviZa;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Media;

namespace IxneVia.Client.BL.Managers
{
	/// <summary>
	/// Timer, game and visibility state live on the instance, while activity state and publish
	/// timestamps live in the static SettingsBL settings.
	/// </summary>
	public class ActiveUserManager
	{
		private static readonly ILogger s_Logger = LogHelper.GetLogger(false);
		/// <summary>
		/// Normal connected-user cadence of 1,800,000 ms, restored after each successful send.
		/// </summary>
		const int kConnectedUserInterval = 30 * 60 * 1000;  // 30 minute		
		/// <summary>
		/// Retry delay used after the first failed send in a row.
		/// </summary>
		const int kConnectedUserRetryInterval = 30 * 1000;  // 30 second 
	    /// <summary>
	    /// Retry delay used for the second and every later consecutive failure, until a success.
	    /// </summary>
	    const int kConnectedUserRetry2Interval = 60 * 60 * 1000;  // 1 hour 
        /// <summary>
        /// Fallback for the SessionEndIdleMin system parameter: the idle gap in minutes after which
        /// the next activity starts a new session.
        /// </summary>
        public const int k_SessionEndIdleMinDefault = 120;
		/// <summary>
		/// Fallback for SessionResetIdleDay: the idle days after which the promo-layer session
		/// counter is reset.
		/// </summary>
		public const int k_SessionResetIdleDayDefault = 14;
		/// <summary>
		/// Fallback for SessionXforPromotionLayer, the value written into the session counter on an
		/// idle reset.
		/// </summary>
		public const int k_PromoLayerMessageEachXSessionDefault = 2;

		private ExtendedTimer m_ConnectedUserTimer;
		/// <summary>
		/// Consecutive failed connected-user sends. It is zero after any success and chooses
		/// between the 30 s and 1 h retry delays.
		/// </summary>
		private uint _failuerCounter = 0;
		/// <summary>
		/// Time of the last successful connected-user send. MinValue means nothing has been sent in
		/// this run, which forces a send.
		/// </summary>
		private DateTime _connectedUserSentTimestap = DateTime.MinValue;

		public ActiveUserManager()
		{
		}

		public void StartListening()
		{
			try
			{
				// These subscriptions are removed again by ixneviaShutsDown. Calling
				// StartListening twice would subscribe each handler twice.
				LoginSession.Instance.GamesManager.GameExecuted += new Action<GameInfo>(gamesManager_GameExecuted);
				LoginSession.Instance.GamesManager.GameTerminated += new Action<GameInfo>(gamesManager_GameTerminated);
				LoginSession.Instance.WindowsManagerBL.WidgetVisiblitiyChanged += windowsManagerBL_WidgetVisiblitiyChanged;
				LoginSession.Instance.WindowsManagerBL.BrowserWidgetIsVisibleChanged +=
					windowsManagerBL_WidgetVisiblitiyChanged;
				LoginSession.Instance.IxneviaShutsDown += ixneviaShutsDown;

				// If any subscription above throws, the timer is never created and the error is
				// only logged.
				StartConnectedUserTimer();
			}
			catch (Exception ex)
			{
				s_Logger.LogError("Failed to start ConnectedUserTimer - are we shutting down? ", ex);
			}
		}

		private void StartConnectedUserTimer()
		{
			// Non-reentrant, so a slow tick cannot overlap the next one. OnTimer runs once every
			// IntervalMilli.
			m_ConnectedUserTimer = new ExtendedTimer
			{
				AllowReentrant = false,
				IntervalMilli = kConnectedUserInterval,
				OnTimer = OnTimer
			};

			m_ConnectedUserTimer.StartNow();

		}



		private void OnTimer(object i_Sender, EventArgs i_E)
		{
			try
			{
                // Sends only when the day-of-month differs from that of the last success, or when
                // nothing was sent yet. For example, after a send on day 5 at 09:00, a tick on day
                // 5 at 18:00 is skipped and a tick on day 6 at 00:10 sends.
                if (DateTime.Now.Day != _connectedUserSentTimestap.Day || _connectedUserSentTimestap == DateTime.MinValue)
                {

                    string channel = string.Empty;
                    try
                    {
                        // A missing session, or a property that throws, leaves the channel as an
                        // empty string.
                        channel = ClientIxneviaInfo.CurrentSession?.Channel ?? "";
                    }
                    catch
                    {
                        //ignore
                    }
                    var loggedIn = LoginSession.Instance?.NewLoginService?.LoggedIn ?? false;
                    // Both helpers return a JSON array string, or an empty string on null or on
                    // any exception.
                    var gids = GetInstalledGames();
                    var apps = GetInstalledExtensions();
                    var param = new Dictionary<string, string>()
                    {
                        {"OWChannel",channel},
                        {"OWVersion",LoginSession.CurrentVersion},
                        {"InstalledApps",apps},
                        {"LoggedIn",loggedIn.ToString()},
                        {"GIds",gids},
                    };

                    // When the async call returns false, the callback is run here directly with
                    // failure so the retry schedule still applies. Otherwise the service passes
                    // the result to the callback.
                    if (!LoginSession.Instance.IxneviaService.SendAnalyticsCounterAsync(eIxneviaAnalytics.ConnectedUser, SendAnalyticsCounterAsyncResultCB, param))
                    {
                        SendAnalyticsCounterAsyncResultCB(false);
                    }
                }

			}
			catch (Exception ex)
			{
				// Exceptions are logged and swallowed, and the timer keeps its current interval.
				s_Logger.LogErrorEx("Failed in ConnectedUserTimer - are we shutting down?", ex);
			}

		}

		private string GetInstalledExtensions()
		{
			try
			{
				// Keeps only extensions that are installed, enabled and launchable, have a dock
				// button and are not unpacked, and collects their UIDs. A null manager or a null
				// list makes apps null.
				var apps = LoginSession.Instance.ExtensionDataManager?.GetExtensions()?.Where(x => x.HasDockButton && x.IsEnabled && x.IsInstalled && x.IsLaunchable && !x.IsUnpacked)?.Select(x => x.UID)?.ToArray();
				if (apps == null)
					return string.Empty;

				// TypeNameHandling.None keeps type metadata out of the output, so the result is a
				// plain JSON array of the UIDs.
				var jsonSerializerSettings = new Newtonsoft.Json.JsonSerializerSettings { TypeNameHandling = Newtonsoft.Json.TypeNameHandling.None };

				return Newtonsoft.Json.JsonConvert.SerializeObject(apps, jsonSerializerSettings);
			}
			catch
			{

			}
			return string.Empty;

		}
		private string GetInstalledGames()
		{
			try
			{
				var actualGames = LoginSession.Instance.GamesManager.Settings.GetAllGames();
				if (actualGames == null)
					return String.Empty;

				// Only detected games are kept, and a detected game with no gameInfo contributes
				// ClassId 0. For example, detected games with class id 7 and with no info give
				// [7,0].
				var gids = actualGames.Where(game => (game!=null && (game.meta?.WasGameDetected ??false)==true )).Select(x => (x.gameInfo?.ClassId ?? 0)).ToArray();
				if (gids == null)
					return string.Empty;

				var jsonSerializerSettings = new Newtonsoft.Json.JsonSerializerSettings { TypeNameHandling = Newtonsoft.Json.TypeNameHandling.None };

				return Newtonsoft.Json.JsonConvert.SerializeObject(gids, jsonSerializerSettings);
			}
			catch
			{

			}
			return string.Empty;
		}
		/// <summary>
		/// Handles the result of the connected-user send and is also called directly on an
		/// immediate failure. It stops the timer, picks the next interval and restarts the timer.
		/// </summary>
		private void SendAnalyticsCounterAsyncResultCB(bool sucess)
		{
			try
			{
				if (sucess)
				{
					// Resets the failure streak, so a later failure goes back to the short 30 s
					// retry.
					_failuerCounter = 0;
					s_Logger.LogInfo("ConnectedUser has been sent successfully");
				}

				// The timer is null only when StartListening threw before reaching
				// StartConnectedUserTimer.
				if (m_ConnectedUserTimer == null)
				{
					s_Logger.LogWarning("ConnectedUser timer disposed");
					return;
				}

				// in any case - stop the timer
				m_ConnectedUserTimer.Stop();

				// adjust for success\problem
				if (!sucess)
				{
					// Trace: the first failure (counter 0) gives 30 s with no warning and counter
					// 1. The second gives 1 h, logs 3600 seconds and sets counter 2. Each later
					// failure stays at 1 h.
					var newIntervalMilli = _failuerCounter > 0 ? kConnectedUserRetry2Interval : kConnectedUserRetryInterval;

					// log only on repeated failures
					if (_failuerCounter > 0) s_Logger.LogWarning("Failed sending - try again in {0} second", TimeSpan.FromMilliseconds(newIntervalMilli).TotalSeconds);

					// set next - retry
					m_ConnectedUserTimer.IntervalMilli = newIntervalMilli;

					// increment number of failures (until success)
					_failuerCounter += 1;
				}
				else
				{
					// set to normal operation
					m_ConnectedUserTimer.IntervalMilli = kConnectedUserInterval;

					// update timestamp
					_connectedUserSentTimestap = DateTime.Now;
				}

				// start the timer for purposes of next call
				m_ConnectedUserTimer.StartIn(-1);
			}
			catch (Exception ex)
			{
				s_Logger.LogErrorEx("Failed in ConnectedUser result - are we shutting down? (3) ", ex);
			}
		}


		private void stopConnectedUsertimer()
		{
			// Expects the timer to exist. It is called only from the shutdown handler.
			m_ConnectedUserTimer.Stop();
			m_ConnectedUserTimer.Dispose();
		}

		private void ixneviaShutsDown(object sender, EventArgs e)
		{
			// One last connected-user attempt runs before the timer stops, subject to the same day
			// check.
			OnTimer(null, EventArgs.Empty);
			stopConnectedUsertimer();
			// Closes any open game and visibility span, then sends the accumulated AppTime total.
			shutdownProcessing();
			// Removes exactly the handlers StartListening added.
			LoginSession.Instance.IxneviaShutsDown -= ixneviaShutsDown;
			LoginSession.Instance.GamesManager.GameExecuted -= gamesManager_GameExecuted;
			LoginSession.Instance.GamesManager.GameTerminated -= gamesManager_GameTerminated;
			LoginSession.Instance.WindowsManagerBL.WidgetVisiblitiyChanged -= windowsManagerBL_WidgetVisiblitiyChanged;
			LoginSession.Instance.WindowsManagerBL.BrowserWidgetIsVisibleChanged -=
				windowsManagerBL_WidgetVisiblitiyChanged;
		}


		/// <summary>
		/// Game reported by the last GameExecuted event. It is null when no game is running.
		/// </summary>
		GameInfo m_LastGameExecuted;
		/// <summary>
		/// Set once any widget activity happens while that game runs. When the game stops, it
		/// decides whether the in-game inactive timestamp is recorded.
		/// </summary>
		bool m_UserWasActiveDuringGame = false;

		/// <summary>
		/// Sum of closed visibility spans in seconds for this run, sent as AppTime at shutdown.
		/// </summary>
		double m_TotalWidgetVisibilitySeconds;
		/// <summary>
		/// Start of the open visibility span, or null when no span is open.
		/// </summary>
		TimingToken m_LastVisibilityStarted;

		public bool IsUserCurrentlyActive
		{
			get
			{
				//This method checks to see if the last time the person was active is within the bounds we had set previously during a session
				//For example, if it has already been more than 120 minutes this would be false.
				DateTime lastSessionOpened = SettingsBL.StaticGeneral.PromoLayer_LastSessionStartTime.Value;
                // The session start time is rewritten on every activity. This property is
                // therefore true while the last activity is within SessionEndIdleMin minutes, 120
                // by default.
                int sessionEndIdleMin = LoginSession.Instance.GetSystemParam(eSystemParamTypeInt.SessionEndIdleMin, k_SessionEndIdleMinDefault);

				if ((DateTime.Now - lastSessionOpened) > TimeSpan.FromMinutes(sessionEndIdleMin))
					return false;

				return true;
			}
		}

		private void gamesManager_GameExecuted(GameInfo i_GameInfo)
		{
			m_LastGameExecuted = i_GameInfo;
			m_UserWasActiveDuringGame = false;
			// A widget or browser widget already showing when the game starts counts as in-game
			// activity at once.
			if (LoginSession.Instance.WindowsManagerBL.m_WidgetVisibility != eWidgetVisibility.None ||
				LoginSession.Instance.WindowsManagerBL.BrowserWidgetIsVisible)
				userWasActiveInGame();
		}

		private void gamesManager_GameTerminated(GameInfo i_GameInfo)
		{
			// Passing true reopens a visibility span right after closing it. The time so far is
			// banked and counting continues if widgets are still showing.
			gameStopped(true);
		}

		private void gameStopped(bool i_TurnVisibilityOn)
		{
			// No widget activity between game start and stop records the in-game inactive
			// timestamp instead.
			if (!m_UserWasActiveDuringGame)
				userWasInactiveInGame();

			//We're assuming that if the games has closed then showing the app is no longer relevant, so turn off visibility (even if app was opened)
			accumulateVisibility(false);

			m_LastGameExecuted = null;
			m_UserWasActiveDuringGame = false;

			//Making sure visibility doesn't get stale.
			if (i_TurnVisibilityOn)
				accumulateVisibility(true);
		}

		private void shutdownProcessing()
		{
			// A game still running at shutdown is closed without reopening a span (false), so the
			// total is final. Otherwise only the open span is closed.
			if (m_LastGameExecuted != null)
				gameStopped(false);
			else accumulateVisibility(false);

			//fire the auditing
			LoginSession.Instance.IxneviaService.SendAnalyticsCounterSync(eIxneviaAnalytics.AppTime, m_TotalWidgetVisibilitySeconds, true);
			s_Logger.LogInfo("Firing total app time (sec) event: " + m_TotalWidgetVisibilitySeconds.ToString());

		}

		private void windowsManagerBL_WidgetVisiblitiyChanged(object sender, EventArgs e)
		{
			// Any visibility other than None, or a visible browser widget, counts as user
			// activity.
			if(LoginSession.Instance.WindowsManagerBL.WidgetVisiblitiy != eWidgetVisibility.None ||
				LoginSession.Instance.WindowsManagerBL.BrowserWidgetIsVisible)
				UserWasActive();

			// Only Some, or a visible browser widget, opens a span, and every other state closes
			// it. Non-None states other than Some therefore count as activity but not as visible
			// time.
			if (LoginSession.Instance.WindowsManagerBL.WidgetVisiblitiy == eWidgetVisibility.Some || LoginSession.Instance.WindowsManagerBL.BrowserWidgetIsVisible)
				accumulateVisibility(true);
			else accumulateVisibility(false);
		}

		public void UserWasActive()
		{
			// Testing switch that plays an audible beep on every activity.
			if (SettingsBL.StaticTesting.BeepOnUserWasActive.Value)
				SystemSounds.Beep.Play();

			// The session and publish checks run first, then the activity-state progression, then
			// the in-game check.
			userWasActive();
			updateUserActivityState();

			//inner game activity checker
			if (m_LastGameExecuted != null)
				userWasActiveInGame();
		}


		/// <summary>
		/// Updates the promo-layer session counter from the gap since the last recorded activity,
		/// then stamps now as the new start.
		/// </summary>
		private void SessionTrigger()
		{
			DateTime lastSessionOpened = SettingsBL.StaticGeneral.PromoLayer_LastSessionStartTime.Value;
            int sessionResetIdleDay = LoginSession.Instance.GetSystemParam(eSystemParamTypeInt.SessionResetIdleDay, k_SessionResetIdleDayDefault);
            int sessionEndIdleMin = LoginSession.Instance.GetSystemParam(eSystemParamTypeInt.SessionEndIdleMin, k_SessionEndIdleMinDefault);
            int sessionXforPromotionLayer = LoginSession.Instance.GetSystemParam(eSystemParamTypeInt.SessionXforPromotionLayer, k_PromoLayerMessageEachXSessionDefault);

			// Measured from the last activity, because the end of this method overwrites the start
			// time on every call. The "session start" is therefore really the time of the last activity.
			TimeSpan timespan = DateTime.Now - lastSessionOpened;



			// Example with the defaults: a 15-day gap sets the counter to 2 here. Because 15 days
			// also exceeds 120 minutes, the block below then raises it to 3.
			if (timespan.TotalDays >= sessionResetIdleDay)
			{
				SettingsBL.StaticGeneral.PromoLayer_SessionsSinceLastPromoLayer.Value = sessionXforPromotionLayer;
			}

			//trigger start new session
			if (timespan > TimeSpan.FromMinutes(sessionEndIdleMin))
			{
				// -1 is lifted to 0 before counting, so the first new session yields 1.
				if (SettingsBL.StaticGeneral.PromoLayer_SessionsSinceLastPromoLayer.Value == -1)
				{
					SettingsBL.StaticGeneral.PromoLayer_SessionsSinceLastPromoLayer.Value = 0;
				}
				SettingsBL.StaticGeneral.PromoLayer_SessionsSinceLastPromoLayer.Value += 1;
			}

			SettingsBL.StaticGeneral.PromoLayer_LastSessionStartTime.Value = DateTime.Now;
		}




		private void updateUserActivityState()
		{
			// State progression: None becomes Interested on the first activity. Interested becomes
			// WeeklyActive after more than 7 days since first widget use. WeeklyActive or
			// ZombiePastActive becomes MonthlyActive after more than 30 days. Each change is saved
			// and passed to SetUserStateInRegistry.
			if (SettingsBL.StaticGeneral.UserActivityState.Value == eUserActivityState.None)
			{
				//first user initial state
				SettingsBL.StaticGeneral.UserActivityState.Value = eUserActivityState.Interested;
				// This first-use time is the base for both later thresholds and is set only here.
				SettingsBL.StaticGeneral.UserActivityState_FirstTimeUsedAWidget.Value = DateTime.Now;
				SettingsBL.StaticGeneral.SaveAsync();

				LoginSession.Instance.SettingsManager.SetUserStateInRegistry(SettingsBL.StaticGeneral.UserActivityState.Value);
			}
			else if (SettingsBL.StaticGeneral.UserActivityState.Value == eUserActivityState.Interested)
			{
				//If it's been 7 days i'm considering the user an active weekly user
				if (DateTime.Now - SettingsBL.StaticGeneral.UserActivityState_FirstTimeUsedAWidget.Value > TimeSpan.FromDays(7))
				{
					SettingsBL.StaticGeneral.UserActivityState.Value = eUserActivityState.WeeklyActive;
					SettingsBL.StaticGeneral.SaveAsync();
					LoginSession.Instance.SettingsManager.SetUserStateInRegistry(SettingsBL.StaticGeneral.UserActivityState.Value);
				}
			}
			else if (SettingsBL.StaticGeneral.UserActivityState.Value == eUserActivityState.WeeklyActive ||
					SettingsBL.StaticGeneral.UserActivityState.Value == eUserActivityState.ZombiePastActive)
			{
				//If it's been more than 30 days this user is moved to lower monthly status
				if (DateTime.Now - SettingsBL.StaticGeneral.UserActivityState_FirstTimeUsedAWidget.Value > TimeSpan.FromDays(30))
				{
					SettingsBL.StaticGeneral.UserActivityState.Value = eUserActivityState.MonthlyActive;
					SettingsBL.StaticGeneral.SaveAsync();
					LoginSession.Instance.SettingsManager.SetUserStateInRegistry(SettingsBL.StaticGeneral.UserActivityState.Value);
				}
			}
		}

		public void DowngradeUserActivityStatusIfNeeded()
		{
			// Not called inside this class. Only this method sets ZombiePastActive, and it does so
			// when the last monthly publish is more than 59 days old.
			if (SettingsBL.StaticGeneral.UserActivityState.Value == eUserActivityState.WeeklyActive ||
					SettingsBL.StaticGeneral.UserActivityState.Value == eUserActivityState.MonthlyActive)
			{
				if (DateTime.Now - SettingsBL.StaticGeneral.MonthlyActiveUser_LastTimePublished.Value > TimeSpan.FromDays(59))
				{
					SettingsBL.StaticGeneral.UserActivityState.Value = eUserActivityState.ZombiePastActive;
					SettingsBL.StaticGeneral.SaveAsync();
					LoginSession.Instance.SettingsManager.SetUserStateInRegistry(SettingsBL.StaticGeneral.UserActivityState.Value);
				}
			}
		}

		public bool WasActiveInThePastMonth()
		{
			// True while the last daily-active publish is less than 30 days old.
			return DateTime.Now - SettingsBL.StaticGeneral.DailyActiveUser_LastTimePublished.Value < TimeSpan.FromDays(30);
		}

		private void userWasActive()
		{
			// The unique daily stats are snapshotted before SessionTrigger, so they are saved only
			// if their compare string changed.
			var previousCompareString = UniqueStatsInfo.toCompareString(SettingsBL.StaticStats.UniqueUserDailyActiveUser);

			SessionTrigger();

			if (previousCompareString != UniqueStatsInfo.toCompareString(SettingsBL.StaticStats.UniqueUserDailyActiveUser))
				SettingsBL.StaticStats.SaveAsync();

			try
			{
				// Any failure here, such as a missing current session, is ignored.
				ClientIxneviaInfo.CurrentSession.LastUserActiveTime = DateTime.Now;
			}
			catch
			{
				//ignore                
			}
			// The daily and monthly events each fire at most once per window, measured from the
			// last publish rather than from calendar days. A publish at 10:00 allows the next
			// daily event only after 10:00 the following day.
			if (DateTime.Now - SettingsBL.StaticGeneral.DailyActiveUser_LastTimePublished.Value > TimeSpan.FromDays(1))
			{
				auditDailyActiveUserEvent();
				SettingsBL.StaticGeneral.DailyActiveUser_LastTimePublished.Value = DateTime.Now;
				SettingsBL.StaticGeneral.SaveAsync();
			}

			if (DateTime.Now - SettingsBL.StaticGeneral.MonthlyActiveUser_LastTimePublished.Value > TimeSpan.FromDays(30))
			{
				LoginSession.Instance.IxneviaService.SendAnalyticsCounterAsync(eIxneviaAnalytics.MonthlyActiveUser, 1);
				SettingsBL.StaticGeneral.MonthlyActiveUser_LastTimePublished.Value = DateTime.Now;
				SettingsBL.StaticGeneral.SaveAsync();

				s_Logger.LogInfo("Firing monthly  active user auditing event");
			}
		}

		private void userWasActiveInGame()
		{
			m_UserWasActiveDuringGame = true;
			// The daily in-game check only stamps the time, saves and logs. The monthly check also
			// sends a counter.
			if (DateTime.Now - SettingsBL.StaticGeneral.DailyInGameActiveUser_LastTimePublished.Value > TimeSpan.FromDays(1))
			{
				SettingsBL.StaticGeneral.DailyInGameActiveUser_LastTimePublished.Value = DateTime.Now;
				SettingsBL.StaticGeneral.SaveAsync();
				s_Logger.LogInfo("Firing daily in game active user auditing event");
			}
			if (DateTime.Now - SettingsBL.StaticGeneral.MonthlyInGameActiveUser_LastTimePublished.Value > TimeSpan.FromDays(30))
			{
				LoginSession.Instance.IxneviaService.SendAnalyticsCounterAsync(eIxneviaAnalytics.MonthlyInGameActiveUser, 1);
				SettingsBL.StaticGeneral.MonthlyInGameActiveUser_LastTimePublished.Value = DateTime.Now;
				SettingsBL.StaticGeneral.SaveAsync();
				s_Logger.LogInfo("Firing monthly in game active user auditing event");
			}
		}

		private void userWasInactiveInGame()
		{
			// Same 1-day window as the daily in-game active check, but it only stamps the time,
			// saves and logs.
			if (DateTime.Now - SettingsBL.StaticGeneral.DailyInGameNotActiveUser_LastTimePublished.Value > TimeSpan.FromDays(1))
			{
				SettingsBL.StaticGeneral.DailyInGameNotActiveUser_LastTimePublished.Value = DateTime.Now;
				SettingsBL.StaticGeneral.SaveAsync();
				s_Logger.LogInfo("Firing daily non game active user auditing event");
			}
		}

		/// <summary>
		/// A span opens only when none is open and closes only when one is. For example, a span
		/// opened at 100 s and closed at 160 s adds 60, and repeated calls in the same direction
		/// change nothing.
		/// </summary>
		private void accumulateVisibility(bool i_IsVisible)
		{
			if (i_IsVisible)
			{
				if (m_LastVisibilityStarted == null)
					m_LastVisibilityStarted = LoginSession.Instance.TimingManager.CurrentTime;
			}
			else
			{
				if (m_LastVisibilityStarted != null)
					m_TotalWidgetVisibilitySeconds += (LoginSession.Instance.TimingManager.CurrentTime - m_LastVisibilityStarted).TotalSeconds;

				m_LastVisibilityStarted = null;
			}
		}

		private void auditDailyActiveUserEvent()
		{
			//fire the auditing
			var registrationDate = LoginSession.Instance.SettingsManager.RegistrationDate;
			// The label comes from weekOfYearDate, which gives "-" for an unset registration date.
			GAnalyticsAuditerHelper.AuditEvent("Daily Active User", weekOfYearDate(registrationDate), eEventCategories.ActiveUser);

			s_Logger.LogInfo("Active User Requisite Fulfilled for day: " + DateTime.Now.Day.ToString() + ", Firing active user auditing event, Week of registration: " + weekOfYearDate(registrationDate));
			LoginSession.Instance.IxneviaService.SendAnalyticsCounterAsync(eIxneviaAnalytics.DailyActiveUser, 1);
		}

		private string weekOfYearDate(DateTime i_DateTime)
		{
			string result = "-";
			// A MinValue date is treated as unknown. Any other date gives its year and
			// DateHelper's week number, joined by a dash.
			if (i_DateTime != DateTime.MinValue)
				result = "Week of registration - " + i_DateTime.Year.ToString() + "-" + DateHelper.WeekOfYear(i_DateTime).ToString();

			return result;
		}
	}
}
