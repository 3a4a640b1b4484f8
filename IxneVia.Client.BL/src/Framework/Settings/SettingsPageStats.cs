/*
 * Holds the usage-statistics state of one settings page: UniqueStatsInfo markers, per-game and
 * per-widget lists, welcome-notification flags and last-send dates. Each value is a
 * NotifiableSettingsProperty built once with a default and exposed without a setter. Markers start
 * as UniqueStatsInfo instances with null timestamps and a false flag, lists start empty, dates
 * start at DateTime.MinValue, and UniqueCheckedIn starts null. The list elements are the small
 * records GameSubGenreTrack, GameLowFpsIndication and WidgetToLastUniqueVisibleTime. The
 * constructor only forwards the Dispatcher and AppSettingsBase to SettingsPage.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Threading;
using IxneVia.BL.Interfaces.Framework.Settings;
using IxneVia.Client.CommonUtils.SharedFramework;

namespace IxneVia.Client.BL.Framework.Settings;

public class SettingsPageStats : SettingsPage
{
	/// <summary>
	/// This is the only property on the page whose default is null rather than a new object, so
	/// readers must test for null before enumerating it.
	/// </summary>
	private NotifiableSettingsProperty<StringCollection> m_UniqueCheckedIn = new NotifiableSettingsProperty<StringCollection>(null);

	/// <summary>
	/// Each marker gets its own new UniqueStatsInfo, so changing one default instance leaves other
	/// markers and other pages untouched. A fresh instance compares as "::False" through
	/// UniqueStatsInfo.toCompareString.
	/// </summary>
	private NotifiableSettingsProperty<UniqueStatsInfo> m_UniqueUserDailyActiveUser = new NotifiableSettingsProperty<UniqueStatsInfo>(new UniqueStatsInfo());

	private NotifiableSettingsProperty<UniqueStatsInfo> m_UniqueUserGameStarted = new NotifiableSettingsProperty<UniqueStatsInfo>(new UniqueStatsInfo());

	private NotifiableSettingsProperty<UniqueStatsInfo> m_UniqueUserConnectedUser = new NotifiableSettingsProperty<UniqueStatsInfo>(new UniqueStatsInfo());

	private NotifiableSettingsProperty<UniqueStatsInfo> m_UsingFPS = new NotifiableSettingsProperty<UniqueStatsInfo>(new UniqueStatsInfo());

	private NotifiableSettingsProperty<UniqueStatsInfo> m_UniqueVideoCreated = new NotifiableSettingsProperty<UniqueStatsInfo>(new UniqueStatsInfo());

	private NotifiableSettingsProperty<UniqueStatsInfo> m_UniqueVideoShared = new NotifiableSettingsProperty<UniqueStatsInfo>(new UniqueStatsInfo());

	private NotifiableSettingsProperty<UniqueStatsInfo> m_UniqueScreenShotShared = new NotifiableSettingsProperty<UniqueStatsInfo>(new UniqueStatsInfo());

	private NotifiableSettingsProperty<UniqueStatsInfo> m_UniqueChatSessionFacebook = new NotifiableSettingsProperty<UniqueStatsInfo>(new UniqueStatsInfo());

	private NotifiableSettingsProperty<UniqueStatsInfo> m_UniqueChatSessionYahoo = new NotifiableSettingsProperty<UniqueStatsInfo>(new UniqueStatsInfo());

	/// <summary>
	/// Starts as an empty list owned by this page instance. Nothing here prevents two entries with
	/// the same WidgetId.
	/// </summary>
	private NotifiableSettingsProperty<List<WidgetToLastUniqueVisibleTime>> m_UniqueWidgetsOpenTimes = new NotifiableSettingsProperty<List<WidgetToLastUniqueVisibleTime>>(new List<WidgetToLastUniqueVisibleTime>());

	/// <summary>
	/// Each entry holds one sub-genre and a minute total, and repeats of the same sub-genre name
	/// are not prevented here.
	/// </summary>
	private NotifiableSettingsProperty<List<GameSubGenreTrack>> m_GameSubGenreTracking = new NotifiableSettingsProperty<List<GameSubGenreTrack>>(new List<GameSubGenreTrack>());

	private NotifiableSettingsProperty<UniqueStatsInfo> m_UniqueUnhandledCrash = new NotifiableSettingsProperty<UniqueStatsInfo>(new UniqueStatsInfo());

	private NotifiableSettingsProperty<bool> m_WasWelcomeNotificationEverSeen = new NotifiableSettingsProperty<bool>(defaultValue: false);

	/// <summary>
	/// Independent of WasWelcomeNotificationEverSeen; both start false and nothing here sets one
	/// from the other.
	/// </summary>
	private NotifiableSettingsProperty<bool> m_WasWelcomeNotificationDontShowThisEverClicked = new NotifiableSettingsProperty<bool>(defaultValue: false);

	private NotifiableSettingsProperty<List<string>> m_ProcessStartedSentAnalytics = new NotifiableSettingsProperty<List<string>>(new List<string>());

	/// <summary>
	/// DateTime.MinValue is earlier than every other DateTime, so any comparison against a real
	/// current time finds this default older.
	/// </summary>
	private NotifiableSettingsProperty<DateTime> m_ProcessStartedSendDate = new NotifiableSettingsProperty<DateTime>(DateTime.MinValue);

	private NotifiableSettingsProperty<DateTime> m_SystemInfoSendDate = new NotifiableSettingsProperty<DateTime>(DateTime.MinValue);

	/// <summary>
	/// The property shares its name with its element type. In a type position inside this class,
	/// GameLowFpsIndication still names the class, while in an expression it resolves to this
	/// property.
	/// </summary>
	private NotifiableSettingsProperty<List<GameLowFpsIndication>> m_GameLowFpsIndication = new NotifiableSettingsProperty<List<GameLowFpsIndication>>(new List<GameLowFpsIndication>());

	/// <summary>
	/// Each game-id list sits beside a marker of the same name without the GamesList suffix. They
	/// are separate properties, and nothing here keeps them in step.
	/// </summary>
	private NotifiableSettingsProperty<List<int>> m_UniqueSettingsOverlayGamesList = new NotifiableSettingsProperty<List<int>>(new List<int>());

	private NotifiableSettingsProperty<UniqueStatsInfo> m_UniqueSettingsOverlay = new NotifiableSettingsProperty<UniqueStatsInfo>(new UniqueStatsInfo());

	private NotifiableSettingsProperty<List<int>> m_UniqueSettingsFPSGamesList = new NotifiableSettingsProperty<List<int>>(new List<int>());

	private NotifiableSettingsProperty<UniqueStatsInfo> m_UniqueSettingsFPS = new NotifiableSettingsProperty<UniqueStatsInfo>(new UniqueStatsInfo());

	/// <summary>
	/// Each getter returns the object made by its field initializer, so all callers share one
	/// instance per page, and no setter can replace it.
	/// </summary>
	public NotifiableSettingsProperty<StringCollection> UniqueCheckedIn => m_UniqueCheckedIn;

	public NotifiableSettingsProperty<UniqueStatsInfo> UniqueUserDailyActiveUser => m_UniqueUserDailyActiveUser;

	public NotifiableSettingsProperty<UniqueStatsInfo> UniqueUserGameStarted => m_UniqueUserGameStarted;

	public NotifiableSettingsProperty<UniqueStatsInfo> UniqueUserConnectedUser => m_UniqueUserConnectedUser;

	public NotifiableSettingsProperty<UniqueStatsInfo> UsingFPS => m_UsingFPS;

	public NotifiableSettingsProperty<UniqueStatsInfo> UniqueVideoCreated => m_UniqueVideoCreated;

	public NotifiableSettingsProperty<UniqueStatsInfo> UniqueVideoShared => m_UniqueVideoShared;

	public NotifiableSettingsProperty<UniqueStatsInfo> UniqueScreenShotShared => m_UniqueScreenShotShared;

	public NotifiableSettingsProperty<UniqueStatsInfo> UniqueChatSessionFacebook => m_UniqueChatSessionFacebook;

	public NotifiableSettingsProperty<UniqueStatsInfo> UniqueChatSessionYahoo => m_UniqueChatSessionYahoo;

	public NotifiableSettingsProperty<List<WidgetToLastUniqueVisibleTime>> UniqueWidgetsOpenTimes => m_UniqueWidgetsOpenTimes;

	public NotifiableSettingsProperty<List<GameSubGenreTrack>> GameSubGenreTracking => m_GameSubGenreTracking;

	public NotifiableSettingsProperty<UniqueStatsInfo> UniqueUnhandledCrash => m_UniqueUnhandledCrash;

	public NotifiableSettingsProperty<bool> WasWelcomeNotificationEverSeen => m_WasWelcomeNotificationEverSeen;

	public NotifiableSettingsProperty<bool> WasWelcomeNotificationDontShowThisEverClicked => m_WasWelcomeNotificationDontShowThisEverClicked;

	public NotifiableSettingsProperty<List<string>> ProcessStartedSentAnalytics => m_ProcessStartedSentAnalytics;

	public NotifiableSettingsProperty<DateTime> ProcessStartedSendDate => m_ProcessStartedSendDate;

	public NotifiableSettingsProperty<DateTime> SystemInfoSendDate => m_SystemInfoSendDate;

	public NotifiableSettingsProperty<List<GameLowFpsIndication>> GameLowFpsIndication => m_GameLowFpsIndication;

	public NotifiableSettingsProperty<List<int>> UniqueSettingsOverlayGamesList => m_UniqueSettingsOverlayGamesList;

	public NotifiableSettingsProperty<UniqueStatsInfo> UniqueSettingsOverlay => m_UniqueSettingsOverlay;

	public NotifiableSettingsProperty<List<int>> UniqueSettingsFPSGamesList => m_UniqueSettingsFPSGamesList;

	public NotifiableSettingsProperty<UniqueStatsInfo> UniqueSettingsFPS => m_UniqueSettingsFPS;

	/// <summary>
	/// The page adds no logic of its own; the base class receives the dispatcher and the settings
	/// store.
	/// </summary>
	/// <summary>
	/// The unique-user markers of the chat networks, the browser search and the app store.
	/// </summary>
	public NotifiableSettingsProperty<UniqueStatsInfo> UniqueChatSessionGTalk { get; } = new NotifiableSettingsProperty<UniqueStatsInfo>(new UniqueStatsInfo());

	public NotifiableSettingsProperty<UniqueStatsInfo> UniqueChatSessionIWolf { get; } = new NotifiableSettingsProperty<UniqueStatsInfo>(new UniqueStatsInfo());

	public NotifiableSettingsProperty<UniqueStatsInfo> UniqueChatSessionRaptr { get; } = new NotifiableSettingsProperty<UniqueStatsInfo>(new UniqueStatsInfo());

	public NotifiableSettingsProperty<UniqueStatsInfo> UniqueChatSessionSteam { get; } = new NotifiableSettingsProperty<UniqueStatsInfo>(new UniqueStatsInfo());

	public NotifiableSettingsProperty<UniqueStatsInfo> UniqueChatSessionXFire { get; } = new NotifiableSettingsProperty<UniqueStatsInfo>(new UniqueStatsInfo());

	public NotifiableSettingsProperty<UniqueStatsInfo> UniqueBrowserSearch { get; } = new NotifiableSettingsProperty<UniqueStatsInfo>(new UniqueStatsInfo());

	public NotifiableSettingsProperty<UniqueStatsInfo> UniqueOpenAppStore { get; } = new NotifiableSettingsProperty<UniqueStatsInfo>(new UniqueStatsInfo());

	/// <summary>
	/// Forwards both arguments to SettingsPage and does nothing else. The initializers above have
	/// already run, so every property exists before the base constructor body executes.
	/// </summary>
	public SettingsPageStats(Dispatcher i_Dispatcher, AppSettingsBase i_AppSettingsBase)
		: base(i_Dispatcher, i_AppSettingsBase)
	{
	}
}
