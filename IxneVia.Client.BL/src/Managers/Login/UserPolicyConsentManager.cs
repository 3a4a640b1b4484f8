/*
 * Keeps a per-user record of when the privacy terms were acknowledged and reports each new entry
 * as an analytics counter. The record is a JSON dictionary in generic settings that maps each
 * username to a Unix timestamp. The constructor subscribes to login and logout notifications, and
 * five seconds later adds an entry for the current user if there is none. When the logged-in user
 * changes, an existing timestamp is copied from the previous username to the new one. Usernames
 * come from the login service profile, or from the OW_Name setting as a fallback; if neither is
 * available, recording waits for OW_Name to change. ResourcesAwaitingInit counts work still
 * waiting on that.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Newtonsoft.Json;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using IxneVia.Client.CommonUtils.SharedFramework;

namespace IxneVia.Client.BL.Managers.Login
{
	public class UserPolicyConsentManager
	{
		private static readonly ILogger _logger = LogHelper.GetLogger();

		/// <summary>
		/// Goes up while a consent write is parked waiting for OW_Name to change, and down once
		/// that write runs.
		/// </summary>
		public int ResourcesAwaitingInit { get; private set; }

		public UserPolicyConsentManager()
		{
			ResourcesAwaitingInit = 0;
			// If subscribing throws, the subscription is tried once more after 2.5 seconds on a
			// background continuation.
			try
			{
				// Note: LoginSession.Instance.NewLoginService may or may not be loaded at this point
				LoginSession.Instance.NewLoginService.LogActionPerformed += NewLoginService_LogActionPerformed;
			}
			catch (Exception e)
			{
				ResourcesAwaitingInit++; // Marking this as awaiting, even though it'll be loaded very soon

				_logger.LogErrorEx("Failed to subscribe to |LoginActionPerformed|", e);
				Task.Delay(2500).ContinueWith((task) =>
				{
					LoginSession.Instance.NewLoginService.LogActionPerformed += NewLoginService_LogActionPerformed;
				});

				ResourcesAwaitingInit--;
			}

			// The delayed check runs as a continuation task; AcknowledgePolicyTermsIfNeeded
			// catches its own exceptions.
			Task.Delay(5000).ContinueWith((t) => AcknowledgePolicyTermsIfNeeded());
		}

		/// <summary>
		/// Adds an entry with the current time only when the current user has none yet.
		/// </summary>
		private void AcknowledgePolicyTermsIfNeeded()
		{
			try
			{
				if (IsCurrentUserAcknowledged()) return;

				_logger.LogInfo("acknowledge terms consent time");
				PerformCurrentUserAcknowledgedPolicy();
			}
			catch (Exception e)
			{
				_logger.LogErrorEx("Failed to check consent or acknowledge terms", e);
			}
		}

		/*
		 * Returns the time in Unix format that this user has acknowledged the service's PPAToC agreement.
		 * Returns -1 if fails to get the timestamp
		 */
		public int GetCurrentUserAcknowledgedTimestamp()
		{
			// The lookup uses the same name that GetUsernameOrOWName picks, so the result depends
			// on which name source is available when it is called.
			try
			{
				Dictionary<string, int> acknowledgedUsers = LoginSession.Instance.SettingsManager.GenericSettings.Get<Dictionary<string, int>>(GenericSettingKeys.GdprAcknowledged);
				if (acknowledgedUsers == null)
					return -1; // Failed to get the list of acknowledged users, so we can't tell

				string username = GetUsernameOrOWName();
				if (!acknowledgedUsers.ContainsKey(username))
					return -1; // Actually, current user hasn't acknowledged anything...
				return acknowledgedUsers[username];
			}
			catch (Exception e)
			{
				_logger.LogErrorEx("Could not fetch user consent timestamp", e);
				return -1;
			}
		}

		/// <summary>
		/// Only checks that the username key exists; the stored timestamp is not examined. Every
		/// failure returns false.
		/// </summary>
		public bool IsCurrentUserAcknowledged()
		{
			try
			{
				var acknowledgedUsers = LoginSession.Instance.SettingsManager.GenericSettings.Get<Dictionary<string, int>>(GenericSettingKeys.GdprAcknowledged);

				if (acknowledgedUsers == null)
				{
					_logger.LogError("Could not fetch consenting users dictionary");
					return false;
				}

				string username = GetUsernameOrOWName();
				if (!acknowledgedUsers.ContainsKey(username))
				{
					_logger.LogInfo("Current user has not yet consented");
					return false;
				}

				_logger.LogInfo("Current user has already consented to terms");
				return true;
			}
			catch (Exception e)
			{
				_logger.LogErrorEx("Failed to check if user has already acknowledgedthe terms.", e);
				return false;
			}
		}

		/// <summary>
		/// Runs under a lock on this instance. A consentTime of 0 returns immediately, null uses
		/// the current UTC time, and any other value is stored as given.
		/// </summary>
		public void PerformCurrentUserAcknowledgedPolicy(int? consentTime = null)
		{
			lock (this)
			{
				if (consentTime != null && consentTime == 0) // Invalid time, pass null to generate a new timestamp
					return;
			
				string username = GetUsernameOrOWName();
				if (string.IsNullOrEmpty(username))
				{
					ResourcesAwaitingInit++;
					_logger.LogInfo("OW name not yet initialized when trying to|PerformCurrentUserAcknowledgedPolicy|, waiting for PropertyChanged");

					// No point in continuing if user name wasn't sent... we'll just wait for our value to change
					PropertyChangedEventHandler handler = null;
					// The handler unsubscribes itself before retrying, so it fires only once. The
					// retry takes the lock again, and if the name is still empty it parks another
					// handler.
					handler = (sender, e) =>
					{
						SettingsBL.StaticGeneral.OW_Name.PropertyChanged -= handler;
						PerformCurrentUserAcknowledgedPolicy(consentTime);
						ResourcesAwaitingInit--;
					};
					SettingsBL.StaticGeneral.OW_Name.PropertyChanged += handler;
				
					return;
				}

				_logger.LogInfo("Reporting user consent if not already consented...");

				try
				{
					// Timestamps are stored as int seconds.
					var currentTime = consentTime ?? DateHelper.ConvertToUnixTimestamp(DateTime.UtcNow);
					var acknowledgedUsers = LoginSession.Instance.SettingsManager.GenericSettings.Get<Dictionary<string, int>>(GenericSettingKeys.GdprAcknowledged);
					acknowledgedUsers = acknowledgedUsers ?? new Dictionary<string, int>();
					// An existing entry is never overwritten; the first recorded time is kept and
					// nothing is reported again.
					if (acknowledgedUsers.ContainsKey(username))
					{
						_logger.LogWarning("duplicate GDPR user entry:" + username);
						return;
					}
					acknowledgedUsers.Add(username, currentTime);

					// The whole dictionary is serialized and written back before the server
					// report. Both steps sit in one try, so a failed write also skips the report.
					LoginSession.Instance.SettingsManager.GenericSettings.Put(GenericSettingKeys.GdprAcknowledged,
						JsonConvert.SerializeObject(acknowledgedUsers));
					ReportTermsAcceptedToServer(currentTime);
					_logger.LogInfo("Successfully added and reported user consent");
				}
				catch (Exception e)
				{
					_logger.LogErrorEx("Failure in |PerformCurrentUserAcknowledgedPolicy|", e);
				}
			}
		}

		public void ReportTermsAcceptedToServer(int timestamp)
		{
			// The uid sent is the OW_Name value, even when the consent entry was keyed by the
			// profile username.
			LoginSession.Instance.IxneviaService.SendAnalyticsCounterAsync(eIxneviaAnalytics.Privacy_Consented_Version3, 1, new Dictionary<string, string>
			{
				["uid"] = SettingsBL.StaticGeneral.OW_Name.Value,
				["timestamp"] = timestamp.ToString()
			});
		}

		/// <summary>
		/// If loggedOutUser is given, consent is copied from that user to the OW_Name user. If it
		/// is null, consent is copied from the OW_Name user to the name from GetUsernameOrOWName.
		/// </summary>
		private void NewLoginService_LogActionPerformed(string loggedOutUser)
		{
			_logger.LogInfo("User has logged in or out, checking consent...");
			var currentUsername = SettingsBL.StaticGeneral.OW_Name.Value;
			var username = loggedOutUser ?? GetUsernameOrOWName();
			
			try
			{
				var acknowledgedUsers = LoginSession.Instance.SettingsManager.GenericSettings.Get<Dictionary<string, int>>(GenericSettingKeys.GdprAcknowledged);
				if (acknowledgedUsers == null)
				{
					_logger.LogWarning("Could not find consent dictionary in settings");
					return;
				}

				// Example: loggedOutUser "x" with OW_Name "y" gives new "y" and old "x". Null with
				// profile name "z" and OW_Name "y" gives new "z" and old "y".
				string newUsername = loggedOutUser != null ? currentUsername : username;
				string oldUsername = loggedOutUser != null ? username : currentUsername;
				
				// Nothing is copied if the new user already has an entry or the old user has none.
				// When the dictionary itself is missing, this method does not create it, unlike
				// PerformCurrentUserAcknowledgedPolicy.
				if (acknowledgedUsers.ContainsKey(newUsername))
				{
					_logger.LogInfo($"User {newUsername} has already consented");
					return;
				}

				if (!acknowledgedUsers.TryGetValue(oldUsername, out var userConsentTimestamp))
				{
					_logger.LogWarning($"Previous username {oldUsername} does not contain consent data");
					return;
				}
				
				_logger.LogInfo("Adding user's consent.");
				// The copied entry keeps the old user's timestamp, and that same timestamp is
				// reported.
				acknowledgedUsers.Add(newUsername, userConsentTimestamp);
				LoginSession.Instance.SettingsManager.GenericSettings.Put(GenericSettingKeys.GdprAcknowledged, JsonConvert.SerializeObject(acknowledgedUsers));
				ReportTermsAcceptedToServer(userConsentTimestamp);
			}
			catch (Exception e)
			{
				_logger.LogErrorEx("Failed to add and/or report new consenting user", e);
			}
		}
		
		/// <summary>
		/// The profile username is used first. OW_Name is used only when that is null or empty, and
		/// the result can still be empty.
		/// </summary>
		private string GetUsernameOrOWName()
		{
			var username = LoginSession.Instance.NewLoginService.UserProfile.Username;
			if (string.IsNullOrEmpty(username))
				username = SettingsBL.StaticGeneral.OW_Name.Value; // ow_name setting not set yet...
			return username;
		}
	}
}
