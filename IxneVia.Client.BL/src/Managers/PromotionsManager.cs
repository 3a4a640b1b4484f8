/*
 * Keeps a list of promotion messages for the UI and keeps it in step with the server through a
 * staged sync that a polling timer starts. Each stage runs as a sync action on m_Actions (the
 * `_OMT` methods call CheckSync first), takes what it needs from m_Cache, and hands a blocking
 * server query to an async action, which queues the next stage back as a sync action: changed
 * campaigns, then campaigns, then messages per campaign, then storing results, saving the cache
 * and rebuilding m_Messages. Game-termination and tracking events are queued the same way to mark
 * update conditions as met. UI calls report display, view, trigger, reaction and close to
 * analytics and the cache. PromotionsMessage turns message data into display and action info.
 */
using System;
using IxneVia.BL.Interfaces.Games;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

using IxneVia.BL.Interfaces.Synchronization;
using IxneVia.Client.API;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.IxneviaAdapter;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;

using IxneVia.BL.Interfaces.Enums;

using Framework = IxneVia.Client.BL.Framework;
using GAuditing = IxneVia.Client.CommonUtils.GAuditing;

using Newtonsoft.Json;
using IxneVia.Client.BL.Framework.Logging;

namespace IxneVia.Client.BL.Managers
{
	#region Public Classes

	public class PromotionsManager
	{
		#region Constants

		/// <summary>
		/// 86,400 seconds; used only as the fallback passed to GetSystemParam when no check
		/// interval is configured.
		/// </summary>
		private const int c_DefaultPromotionsCheckInterval = 60 * 60 * 24; // Once a day

		#endregion Constants
		#region Members

		readonly IxneviaService m_Service;
		/// <summary>
		/// GetMessages hands out copies of this list; updateMessages replaces its contents and
		/// NotifyMessageClosed removes from it.
		/// </summary>
		List<PromotionsMessage> m_Messages = new List<PromotionsMessage>();
		PromotionsCachingManager m_Cache;
		/// <summary>
		/// Serializes the manager's work: sync actions hold cache and list changes, and async
		/// actions hold the blocking server calls.
		/// </summary>
		ActionQueue m_Actions;
		ExtendedTimer m_PollingTimer;

		#endregion Members

		#region Ctor

		public PromotionsManager(IxneviaService i_Service, ISynchronizationContext i_SyncContext)
		{
			m_Service = i_Service;

			m_Cache = new PromotionsCachingManager();
			m_Actions = new ActionQueue(i_SyncContext, typeof(PromotionsManager).Name, false);
			// Exceptions not handled inside queued actions reach this handler, which only logs
			// them.
			m_Actions.ThreadDispatcherUnhandledException += m_Actions_ThreadDispatcherUnhandledException;

			// Worked example: a configured 3600 gives IntervalMilli 3,600,000; the 86,400 fallback
			// gives 86,400,000, which still fits in an int.
			int seconds = LoginSession.Instance.GetSystemParam(
				eSystemParamTypeInt.PromotionsCheckIntervalInSec,
				c_DefaultPromotionsCheckInterval);

			m_PollingTimer = new ExtendedTimer
			{
				AllowReentrant = false,
				IntervalMilli = (int)TimeSpan.FromSeconds(seconds).TotalMilliseconds,
			};
			m_PollingTimer.OnTimer = m_PollingTimer_Tick;
			// The first sync starts one minute after construction; later ticks follow
			// IntervalMilli.
			m_PollingTimer.StartIn((int)TimeSpan.FromMinutes(1).TotalMilliseconds);
		}

		#endregion Ctor

		#region Public Methods

		//This function used to initialize the promotions manager.
		public void Initialize()
		{
			// Both handlers only queue work onto m_Actions, so the condition updates run on the
			// manager thread.
			LoginSession.Instance.GamesManager.AnyGameTerminated += GamesManager_AnyGameTerminated;
			LoginSession.Instance.IxneviaTracking.TrackEventAccured += IxneviaTracking_TrackEventAccured;
			// Fills the list from cached data, so messages are there before the first server sync
			// finishes.
			updateMessagesFromCache();
		}



		//This function will return all the new messages that are collected by the manager. each promotion message will
		//containuing some info as text, images and etc.
		public PromotionsMessage[] GetMessages()
		{
			// A copy, so callers cannot change the manager's list; later removals do not alter
			// arrays already returned.
			return m_Messages.ToArray();
		}


		//This function used to tell the manager that the message's bubbicon is shown. the function will pass the created PromotionsMessages.
		public void NotifyMessageBubbliconShowen(PromotionsMessage i_Message)
		{
			LogInfo("Message '{0}' Displayed the bubblicon", i_Message.Id);

			// The analytics below run once per message object; repeat calls only log.
			if (!i_Message.DisplayedBubblicon)
			{
				LogInfo("Message '{0}' Displayed the bubblicon for the first time", i_Message.Id);

				i_Message.DisplayedBubblicon = true;

				// Each event is counted twice: under a per-message name such as
				// "m1_DisplayBubblicon" and under the shared name alone.
				GAnalyticsAuditerHelper.AuditEvent(i_Message.Campaign.CampaignId, i_Message.Id + "_" + k_DisplayedBubbliconAnalyticName, 1, GAuditing.eEventCategories.Advertisments);
				GAnalyticsAuditerHelper.AuditEvent(i_Message.Campaign.CampaignId, k_DisplayedBubbliconAnalyticName, 1, GAuditing.eEventCategories.Advertisments);

				var jsonObject = new JavaScriptObject();
				jsonObject.Add("CampaignId", i_Message.Campaign.CampaignId);
				jsonObject.Add("Group_Id", i_Message.Group_Id);
				jsonObject.Add("MessageId", i_Message.Id);
				jsonObject.Add("Action", k_DisplayedBubbliconAnalyticName);
				LoginSession.Instance.IxneviaTracking.TrackEvent(eIxneviaTracking.promo_analytics_event, 1, JavaScriptConvert.SerializeObject(jsonObject), null);

				LoginSession.Instance.IxneviaService.SendPromotionAnalyticsCounterAsync(
					k_DisplayedBubbliconAnalyticName,
					i_Message.Campaign.CampaignId,
					i_Message.Group_Id,
					i_Message.Id);
				// CreateMessage copies DisplayedBubblicon from the message data, so this cache
				// mark is what can carry the flag into messages rebuilt later.
				m_Cache.MarkAsDisplayedBubblicon(i_Message.Id);
			}
		}


		//This function used to tell the manager what trigger occured for a certian message.
		public void NotifyMessageTrigger(PromotionsMessage i_Message, string i_Trigger)
		{
			LogInfo("Message trigger '{0}' occured for message '{1}'", i_Trigger, i_Message.Id);

			notifyMessageAnalytic(
				i_Message.Campaign.CampaignId,
				i_Message.Group_Id,
				i_Message.Id,
				i_Trigger);
		}
	

		// This function used to tell the manager that a message is closed. 
		public void NotifyMessageClosed(PromotionsMessage i_Message)
		{
			LogInfo("Message '{0}' is closing", i_Message.Id);
			// A message without a UniqueID is not added to the stored set of shown ids.
			if (!string.IsNullOrEmpty(i_Message.UniqueID))
			{
				SettingsBL.StaticCache.UniqueMessageIdsShowen.Value.Add(i_Message.UniqueID);
				SettingsBL.StaticCache.SaveAsync();
			}
			// Removal matches by reference. If the list was rebuilt after the caller got this
			// message, nothing is removed, but the cache is still marked as seen.
			m_Messages.Remove(i_Message);
			m_Cache.MarkMessageAsSeen(i_Message.Id);
		}


		//This function used to tell the manager that the message got the possitive reaction.	
		public void NotifyMessagePositiveAction(PromotionsMessage i_Message, int i_IntervalSeconds)
		{
			LogInfo("Positive action occured for message '{0}' after {1} seconds", i_Message.Id, i_IntervalSeconds);

			// The reported interval is capped at 120 seconds, so 300 is sent as 120. Values of 120
			// or less pass through unchanged.
			if (i_IntervalSeconds > 120)
			{
				i_IntervalSeconds = 120;
			}

			notifyMessageAnalytic(
				i_Message.Campaign.CampaignId,
				i_Message.Group_Id,
				i_Message.Id,
				"Positive",
				i_IntervalSeconds);
		}


		//This function used to tell the manager that the message got the negative reaction (i.e. the user got bored, or not interested.
		public void NotifyMessageNegativeAction(PromotionsMessage i_Message, int i_IntervalSeconds)
		{
			LogInfo("Negative action occured for message '{0}' after {1} seconds", i_Message.Id, i_IntervalSeconds);

			// Same cap as the positive action: anything over 120 seconds is sent as 120.
			if (i_IntervalSeconds> 120)
			{
				i_IntervalSeconds = 120;
			}

			notifyMessageAnalytic(
				i_Message.Campaign.CampaignId,
				i_Message.Group_Id,
				i_Message.Id,
				"Negative",
				i_IntervalSeconds);
		}


		//This function used to tell the manager that the message is viewed by the user.
		public void NotifyMessageViewed(PromotionsMessage i_Message)
		{
			LogInfo("Message '{0}' viewed", i_Message.Id);

			notifyMessageAnalytic(
				i_Message.Campaign.CampaignId,
				i_Message.Group_Id,
				i_Message.Id,
				"Viewed");
		}

		#endregion Public Methods

		#region Server call

		// This function can only be called from the manager thread.
		void updateMessages(IEnumerable<Pair<PromotionsCampaignCacheData, PromotionsMessageData>> i_Messages)
		{
			// Rebuilds the list from scratch. A message whose creation throws is logged and left
			// out, and the rest are still added. MessagesChanged fires even when the result is
			// empty.
			m_Messages.Clear();
			foreach (var messageInfo in i_Messages)
			{
				try
				{
					m_Messages.Add(
						PromotionsMessage.CreateMessage(messageInfo.A.Campaign, messageInfo.B));
				}
				catch (Exception ex)
				{
					s_Logger.LogError("Error in creating message: " + ex.ToString(), new object[0]);
				}
			}

			onMessagesChanged();
		}

		// This function can only be called from the manager thread.
		void updateMessagesFromCache()
		{
			updateMessages(m_Cache.GetMessages());
		}



		void m_PollingTimer_Tick(object sender, EventArgs e)
		{
			// The tick only queues the first sync stage, so the sync itself runs on the manager
			// thread.
			m_Actions.RegisterSyncAction(() => startServerSync_OMT());
		}

		/// <summary>
		/// Builds "genre:count" pairs joined by commas, with the trailing comma trimmed. For
		/// example, {Puzzle:30, Action:5} gives "Puzzle:30,Action:5". The result is empty when
		/// genre tracking is unset or no genres are counted.
		/// </summary>
		string getGenreStringSync()
		{
			m_Actions.CheckSync();
			if (SettingsBL.StaticStats.GameSubGenreTracking.Value == null)
			{
				return "";
			}
			var builder = new StringBuilder();
			IDictionary<string, int> genresCountsInMinutes = LoginSession.Instance.GamesManager.GetGameGenresCounts();
			foreach (var genre in genresCountsInMinutes.Keys)
			{
				builder.Append(genre);
				builder.Append(":");
				builder.Append(genresCountsInMinutes[genre]);
				builder.Append(",");
			}

			if (builder.Length > 0)
			{
				builder.Remove(builder.Length - 1, 1);
			}
			return builder.ToString();
		}

		#endregion Server call

		#region Sync logic

		void startServerSync_OMT()
		{
			m_Actions.CheckSync();

			// A one-time reset: while the flag is set, stored campaigns keep only viewed messages.
			// The flag is then cleared and saved, so the reset does not repeat on later syncs.
			if (SettingsBL.StaticGeneral.PromoLayer_ShouldResetUnseen.Value &&
				SettingsBL.StaticCache.PromotionsData != null &&
				SettingsBL.StaticCache.PromotionsData.Value != null)
			{
				foreach (var camp in SettingsBL.StaticCache.PromotionsData.Value)
				{
					camp.Messages = camp.Messages.Where(x => x.Viewed).ToArray();
				}
				SettingsBL.StaticCache.SaveSync();

				SettingsBL.StaticGeneral.PromoLayer_ShouldResetUnseen.Value = false;
				SettingsBL.StaticGeneral.SaveSync();
			}

			string[] campaignIds;
			string[] campaignVersions;
			// These arrays are taken on the manager thread, and the async action below uses only
			// them.
			m_Cache.GetCampaignIdsAndVersions(out campaignIds, out campaignVersions);
			
			m_Actions.RegisterAsyncAction(() =>
				{
					LogInfo(
						"Calling QueryChangedCampaignsBlocking with '{0}'",
						string.Join(", ", campaignIds));
					var changedCampaigns = m_Service.QueryChangedCampaignsBlocking(
						campaignIds,
						campaignVersions);
					LogInfo(
						"Result from QueryChangedCampaignsBlocking contains '{0}'",
						string.Join(", ", changedCampaigns));

					// Passes the server result back to the manager thread for the next stage.
					m_Actions.RegisterSyncAction(() => removedChangedAndGetCampaignsStatus_OMT(changedCampaigns));
				},
				true);
		}

		void removedChangedAndGetCampaignsStatus_OMT(string[] i_ChangedCampaigns)
		{
			m_Actions.CheckSync();

			// Changed campaigns leave the cache, so they are not in the ignore list and can be
			// fetched again. Every campaign still cached is sent as one to skip.
			m_Cache.RemoveCampaignsThatChanged(i_ChangedCampaigns);
			var idsToIgnore = m_Cache.GetCampaignsToIgnore().Select(camp => camp.Campaign.CampaignId).ToArray();
			// The genre string is computed here because getGenreStringSync requires the manager
			// thread; the async action only captures the string.
			var genresCount = getGenreStringSync();
			m_Actions.RegisterAsyncAction(
				() =>
					{
						LogInfo(
							"Calling QueryCampaignsBlocking with '{0}'",
							string.Join(", ", idsToIgnore));
						var campaigns = m_Service.QueryCampaignsBlocking(
							idsToIgnore, genresCount);
						LogInfo(
							"Result from QueryCampaignsBlocking contains {0} items",
							campaigns.Length);

						m_Actions.RegisterSyncAction(() => handleReceivedCampaigns_OMT(campaigns, idsToIgnore));
					},
				true);
		}

		void handleReceivedCampaigns_OMT(
			PromotionsCampaignData[] i_Campaigns,
			string[] i_CampaignsToIgnore)
		{
			m_Actions.CheckSync();

			m_Cache.UpdateCampaigns(i_Campaigns, i_CampaignsToIgnore);
			// Snapshot of campaign id to message data, read here so the async action does not
			// touch the cache.
			var campMessages = m_Cache.GetCampaignsMessages();
			var genresCount = getGenreStringSync();

			m_Actions.RegisterAsyncAction(
				() =>
					{
						var resultMessages = new Dictionary<string, PromotionsMessageData[]>();
						var ignoredMessages = new Dictionary<string, string[]>();
						foreach (var campKeyValue in campMessages)
						{
							var camp = campKeyValue.Key;
							var msgs = campKeyValue.Value;
							// A message is skipped if it passes its filter, or if it fails its
							// filter but still has an unmet update condition. The messages
							// re-queried are failing ones with no conditions or with all
							// conditions met.
							var msgsToIgnore = msgs
								.Where(msg => msg.PassesFilter ||
									(!msg.PassesFilter && msg.UpdateConditions != null && msg.UpdateConditions.Count(cond => !cond.ConditionMet) > 0))
								.Select(msg => msg.GroupMessageId)
								.ToArray();

							ignoredMessages.Add(camp, msgsToIgnore);
							// Queries when at least one message is not skipped, or when the
							// campaign has no messages yet. Example: A passes, B fails with an
							// unmet condition and C fails with all conditions met, so [A,B] is
							// skipped and 2 < 3 triggers a query.
							if (msgsToIgnore.Length < msgs.Length || msgs.Length == 0)
							{
								LogInfo(
									"Calling QueryMessagesBlocking with '{0}'",
									string.Join(", ", msgsToIgnore));
								var messages = m_Service.QueryMessagesBlocking(
									camp, msgsToIgnore, genresCount);
								LogInfo(
									"Result from QueryMessagesBlocking contains {0} items",
									messages.Length);

								resultMessages.Add(camp, messages);
							}
						}

						m_Actions.RegisterSyncAction(() => handleReceivedMessages_OMT(
							resultMessages,
							ignoredMessages));
					},
				true);
		}

		void handleReceivedMessages_OMT(
			Dictionary<string, PromotionsMessageData[]> i_ResultMessages,
			Dictionary<string, string[]> i_MessagesToIgnore)
		{
			m_Actions.CheckSync();

			// Loops over every campaign from the previous stage. Campaigns that were not queried
			// have no result, so UpdateMessages receives null for them.
			foreach (var campKeyValue in i_MessagesToIgnore)
			{
				PromotionsMessageData[] resultMessages = null;
				i_ResultMessages.TryGetValue(campKeyValue.Key, out resultMessages);
				m_Cache.UpdateMessages(campKeyValue.Key, resultMessages, campKeyValue.Value);

				// Notify all new messages from this back-end
				if (resultMessages != null)
				{
					foreach (var msg in resultMessages)
					{
						// Only received messages that pass their filter are reported as Qualified.
						if (msg.PassesFilter)
						{
							notifyMessageQualified(
								campKeyValue.Key,
								msg);
						}
					}
				}
			}

			// Saves once after all campaigns are updated, then rebuilds the UI list and raises
			// MessagesChanged.
			m_Cache.Save();

			updateMessagesFromCache();
		}

		/// <summary>
		/// Handles a finished game. An unmet condition is met if it targets any game or this game's
		/// class id. Otherwise, with no genre set, it is met once TimePassSecs have passed since
		/// ReceivedTimestamp. With a genre set, it is met once that genre's play minutes ×60 reach
		/// GenreTimestampSec + TimePassSecs. Example: 1200 + 600 &lt;= 30 × 60 is met.
		/// </summary>
		void updateConditions_OMT(GameInfo i_GameInfo)
		{
			m_Actions.CheckSync();
			bool save = false;
			IDictionary<string, int> gameGenresCounts = LoginSession.Instance.GamesManager.GetGameGenresCounts();
			IEnumerable<PromotionsUpdateCondition> conds = m_Cache.GetAllConditions();
			foreach (var condition in conds)
			{
				if (!condition.ConditionMet)
				{
					if (condition.PlayAnyGame || condition.PlayGameX == i_GameInfo.GetGameClassId())
					{
						condition.ConditionMet = true;
						save = true;
					}
					else if (condition.MorePlayTimeForGenre == null && condition.ReceivedTimestamp.AddSeconds(condition.TimePassSecs) <= DateTime.Now)
					{
						condition.ConditionMet = true;
						save = true;
					}
					else if (condition.MorePlayTimeForGenre != null && gameGenresCounts != null)
					{
						foreach (var genre in gameGenresCounts.Keys)
						{
							if (genre == condition.MorePlayTimeForGenre && 
								(condition.GenreTimestampSec + condition.TimePassSecs) <= (gameGenresCounts[genre] * 60))
							{
								condition.ConditionMet = true;
								save = true;
							}
						}
					}
				}
			}
			// The cache is written only if at least one condition changed.
			if (save)
			{
				m_Cache.Save();
			}
		}

		void updateConditionsAfterTracking_OMT(eIxneviaTracking i_TrackKind, double i_Value, string i_Extra)
		{
			m_Actions.CheckSync();
			bool save = false;
			IEnumerable<PromotionsUpdateCondition> conds = m_Cache.GetAllConditions();
			foreach (var condition in conds)
			{
				// A tracking condition is met when the event kind matches and the condition has no
				// Extra or an equal Extra.
				if (condition.UpdateConditionType == eUpdateConditionType.TrackingEvent && (int)i_TrackKind == condition.TrackKind)
				{
					if (condition.Extra == null || i_Extra == condition.Extra)
					{
						condition.ConditionMet = true;
						save = true;
					}
				}
				// TimeFromLastDisplay conditions are checked on any tracking event, whatever its
				// kind. They are met once ReceivedTimestamp plus InTime seconds is strictly in the
				// past.
				if (condition.UpdateConditionType == eUpdateConditionType.TimeFromLastDisplay && condition.ReceivedTimestamp.AddSeconds(condition.InTime) < DateTime.Now)
				{
					condition.ConditionMet = true;
					save = true;
				}
			}
			if (save)
			{
				m_Cache.Save();
			}
		}

		#endregion Sync logic

		#region Events

		void GamesManager_AnyGameTerminated(GameInfo i_GameInfo)
		{
			// These handlers can be called from other threads, so they only queue the work for the
			// manager thread.
			m_Actions.RegisterSyncAction(() => { updateConditions_OMT(i_GameInfo); });
		}

		void IxneviaTracking_TrackEventAccured(eIxneviaTracking i_TrackKind, double i_Value, string i_Extra)
		{
			m_Actions.RegisterSyncAction(() => { updateConditionsAfterTracking_OMT(i_TrackKind, i_Value, i_Extra); });
		}
		#endregion Events

		#region Analytics

		private static readonly ILogger s_Logger = LogHelper.GetLogger(false);

		void m_Actions_ThreadDispatcherUnhandledException(object sender, ActionQueueUnhandledExceptionEventArgs e)
		{
			LogInfo("Error occured: " + e.Exception.ToLongString(), new object[0]);
		}

		public static void LogInfo(string i_Message, params object[] i_Args)
		{
			s_Logger.LogInfo(
				i_Message,
				i_Args);
		}

		public static void LogVerbose(string i_Message, params object[] i_Args)
		{
			s_Logger.LogVerbose(
				i_Message,
				i_Args);
		}

		/// <summary>
		/// Sends one action for a message to three places: two analytics events (per-message and
		/// shared name), the server counter (with the value only when one is given), and a tracking
		/// event carrying a JSON object with campaign, group, message and action.
		/// </summary>
		void notifyMessageAnalytic(
			string i_CampaignId,
			string i_GroupId,
			string i_MessageId,
			string i_Anlytic,
			int? i_Value = null)
		{
			GAnalyticsAuditerHelper.AuditEvent(i_CampaignId, i_MessageId + "_" + i_Anlytic, i_Value, GAuditing.eEventCategories.Advertisments);
			GAnalyticsAuditerHelper.AuditEvent(i_CampaignId, i_Anlytic, i_Value, GAuditing.eEventCategories.Advertisments);

			if (i_Value.HasValue)
			{
				LoginSession.Instance.IxneviaService.SendPromotionAnalyticsCounterAsync(i_Anlytic, i_CampaignId, i_GroupId, i_MessageId, i_Value.Value);
			}
			else
			{
				LoginSession.Instance.IxneviaService.SendPromotionAnalyticsCounterAsync(i_Anlytic, i_CampaignId, i_GroupId, i_MessageId);
			}
			var jsonObject = new JavaScriptObject();
			jsonObject.Add("CampaignId", i_CampaignId);
			jsonObject.Add("Group_Id", i_GroupId);
			jsonObject.Add("MessageId", i_MessageId);
			jsonObject.Add("Action", i_Anlytic);
			LoginSession.Instance.IxneviaTracking.TrackEvent(eIxneviaTracking.promo_analytics_event, 1, JavaScriptConvert.SerializeObject(jsonObject), null);
		}

		void notifyMessageQualified(
			string i_CampaignId,
			PromotionsMessageData i_Message)
		{
			LogInfo("Message '{0}' qualifies for view", i_Message.MessageId);

			// The data's GroupMessageId is reported as the group id.
			notifyMessageAnalytic(
				i_CampaignId,
				i_Message.GroupMessageId,
				i_Message.MessageId,
				"Qualified");
		}

		/// <summary>
		/// One action name shared by the analytics events, the tracking JSON and the server counter
		/// for bubblicon display.
		/// </summary>
		const string k_DisplayedBubbliconAnalyticName = "DisplayBubblicon";

		#endregion Analytics

		public event EventHandler MessagesChanged;

		/// <summary>
		/// Raised from updateMessages, on whichever thread called it.
		/// </summary>
		void onMessagesChanged()
		{
			if (MessagesChanged != null)
			{
				MessagesChanged(this, EventArgs.Empty);
			}
		}

	}

	public class PromotionsMessage
	{
		#region Consts
		private const string s_MessageType = "Type";
		#endregion Consts

		#region Members

		private readonly JavaScriptObject m_MessageInfo;
		private readonly string m_Id;
		private readonly string m_GroupId;
		private readonly PromotionsCampaignData m_Campaign;
		private readonly string m_UniqueID;
		#endregion Members

		#region C'tor

		/// <summary>
		/// Builds a message through the JSON-object constructor. A missing "Type", "DisplayInfo" or
		/// "ActionInfo" entry throws, and updateMessages catches it and skips that message.
		/// </summary>
		public static PromotionsMessage CreateMessage(
			PromotionsCampaignData i_Campaign,
			PromotionsMessageData i_MessageData)
		{
			string messageType = i_MessageData.MessageInfo[s_MessageType].ToString();
			return new PromotionsMessage(
				i_Campaign,
				i_MessageData.GroupMessageId,
				i_MessageData.MessageId,
				i_MessageData.Priority,
				i_MessageData.DisplayedBubblicon,
				i_MessageData.MessageInfo);
		}

		/// <summary>
		/// Takes already-built display and action arrays. m_MessageInfo stays null on this path.
		/// </summary>
		public PromotionsMessage(
			PromotionsCampaignData i_Campaign,
			string i_Group_Id,
			string i_Id,
			int i_Priority,
			bool i_DisplayedBubblicon,
			string i_UniqueId,
			PromotionsMessageDisplayInfo[] i_DisplayInfo,
			PromotionsMessageActionInfo[] i_ActionInfo)
		{
			this.DisplayedBubblicon = i_DisplayedBubblicon;
			m_Campaign = i_Campaign;
			m_GroupId = i_Group_Id;
			m_Id = i_Id;
			m_UniqueID = i_UniqueId;
			this.Priority = i_Priority;
			this.DisplayInfo = i_DisplayInfo;
			this.ActionInfo = i_ActionInfo;
		}

		/// <summary>
		/// Parses the JSON text first. The cast fails if the text is not a JSON object.
		/// </summary>
		public PromotionsMessage(
			PromotionsCampaignData i_Campaign,
			string i_Group_Id,
			string i_Id,
			int i_Priority,
			bool i_DisplayedBubblicon,
			string i_JsonMessageInfo)
			: this(i_Campaign,
			i_Group_Id,
			i_Id,
			i_Priority,
			i_DisplayedBubblicon,
			(JavaScriptObject)JavaScriptConvert.DeserializeObject(i_JsonMessageInfo))
		{
		}

		/// <summary>
		/// Requires "DisplayInfo" and "ActionInfo" arrays in the object, while "UniqueID" is
		/// optional and stays null when absent. Array items that are not objects are passed to the
		/// element constructors as null.
		/// </summary>
		public PromotionsMessage(
			PromotionsCampaignData i_Campaign,
			string i_Group_Id,
			string i_Id,
			int i_Priority,
			bool i_DisplayedBubblicon,
			JavaScriptObject i_MessageInfo)
		{
			this.DisplayedBubblicon = i_DisplayedBubblicon;
			m_Campaign = i_Campaign;
			m_GroupId = i_Group_Id;
			m_Id = i_Id;
			m_MessageInfo = i_MessageInfo;
			m_UniqueID = null;
			if (i_MessageInfo.ContainsKey("UniqueID"))
			{
				m_UniqueID = i_MessageInfo["UniqueID"].ToString();
			}

			this.Priority = i_Priority;
			// Seriallize DisplayInfo
			this.DisplayInfo =
				((JavaScriptArray)i_MessageInfo["DisplayInfo"]).Select(item => new PromotionsMessageDisplayInfo(item as JavaScriptObject)).ToArray();

			// Seriallize ActionInfo
			this.ActionInfo =
				((JavaScriptArray)i_MessageInfo["ActionInfo"]).Select(item => new PromotionsMessageActionInfo(item as JavaScriptObject)).ToArray();
		}

		#endregion C'tor

		#region Properties
		public string UniqueID
		{
			get
			{
				return m_UniqueID;
			}
		}
		public PromotionsCampaignData Campaign
		{
			get
			{
				return m_Campaign;
			}
		}
		public string Id
		{
			get
			{
				return m_Id;
			}
		}

		public string Group_Id
		{
			get
			{
				return m_GroupId;
			}
		}
		public ePromoLayerPromoType PromotionType { get; private set; }
		public int Priority { get; private set; }
		public PromotionsMessageDisplayInfo[] DisplayInfo { get; private set; }
		public PromotionsMessageActionInfo[] ActionInfo { get; private set; }
		/// <summary>
		/// Settable so NotifyMessageBubbliconShowen can flag the message after reporting the first
		/// display.
		/// </summary>
		public bool DisplayedBubblicon { get; set; }
		#endregion Properties
	}
	#endregion Public Classes
}
