using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Threading;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.Framework.Settings;
using IxneVia.Client.BL.ObjectModel;
using IxneVia.Client.BL.Utils;
using IxneVia.Client.CommonUtils.SharedFramework;
using TelviZa;

namespace IxneVia.Client.BL.Framework.Settings;

/// <summary>
/// The client's general settings (SettingsPageGeneral.xml): folders, dock, partner, promotion
/// counters, activity state and the flags of the settings window's pages.
/// </summary>
public class SettingsPageGeneral : SettingsPage
{
	private NotifiableSettingsProperty<eIndicationPosition> m_BenchmarksSettingsPage_FPSMonitorOnScreenLocation = new NotifiableSettingsProperty<eIndicationPosition>(eIndicationPosition.TopRightCorner);
	private NotifiableSettingsProperty<bool> m_BenchmarksSettingsPage_IsFPSMonitorEnabled = new NotifiableSettingsProperty<bool>(false);
	private NotifiableSettingsProperty<string> m_ClientUICulture = new NotifiableSettingsProperty<string>("");
	private NotifiableSettingsProperty<int> m_CynoZaCachedUserID = new NotifiableSettingsProperty<int>(0);
	private NotifiableSettingsProperty<DateTime> m_DailyActiveUser_LastTimePublished = new NotifiableSettingsProperty<DateTime>(DateTime.MinValue);
	private NotifiableSettingsProperty<DateTime> m_DailyInGameActiveUser_LastTimePublished = new NotifiableSettingsProperty<DateTime>(DateTime.MinValue);
	private NotifiableSettingsProperty<DateTime> m_DailyInGameNotActiveUser_LastTimePublished = new NotifiableSettingsProperty<DateTime>(DateTime.MinValue);
	private NotifiableSettingsProperty<bool> m_DisableAds = new NotifiableSettingsProperty<bool>(false);
	private NotifiableSettingsProperty<string> m_Folders_GamesFolder = new NotifiableSettingsProperty<string>("");
	private NotifiableSettingsProperty<string> m_Folders_MusicFolder = new NotifiableSettingsProperty<string>("");
	private NotifiableSettingsProperty<string> m_Folders_ScreenCapturesFolder = new NotifiableSettingsProperty<string>("");
	private NotifiableSettingsProperty<string> m_Folders_VideoCapturesFolder = new NotifiableSettingsProperty<string>("");
	private NotifiableSettingsProperty<bool> m_Funnel_OpenAppstorePublished = new NotifiableSettingsProperty<bool>(false);
	private NotifiableSettingsProperty<bool> m_Funnel_OpenGamesStorePublished = new NotifiableSettingsProperty<bool>(false);
	private NotifiableSettingsProperty<List<string>> m_GamesShortcutInDock = new NotifiableSettingsProperty<List<string>>(new List<string>());
	private NotifiableSettingsProperty<string> m_GeneralPostsIxneviaPostFix = new NotifiableSettingsProperty<string>("");
	private NotifiableSettingsProperty<StringCollection> m_IMServiceSelectorsCheckedStates = new NotifiableSettingsProperty<StringCollection>(new StringCollection());
	private NotifiableSettingsProperty<List<InstalledGameInfo>> m_InstalledGames = new NotifiableSettingsProperty<List<InstalledGameInfo>>(new List<InstalledGameInfo>());
	private NotifiableSettingsProperty<List<string>> m_ItemsRemovedFromDock = new NotifiableSettingsProperty<List<string>>(new List<string>());
	private NotifiableSettingsProperty<string> m_IxneviaReleaseNotesLink = new NotifiableSettingsProperty<string>("");
	private NotifiableSettingsProperty<string> m_LastMusicPlayer = new NotifiableSettingsProperty<string>(null);
	private NotifiableSettingsProperty<string> m_LastRunnableVersion = new NotifiableSettingsProperty<string>("0.0.0");
	private NotifiableSettingsProperty<bool> m_MigratedSocialInformation = new NotifiableSettingsProperty<bool>(false);
	private NotifiableSettingsProperty<DateTime> m_MonthlyActiveUser_LastTimePublished = new NotifiableSettingsProperty<DateTime>(DateTime.MinValue);
	private NotifiableSettingsProperty<DateTime> m_MonthlyInGameActiveUser_LastTimePublished = new NotifiableSettingsProperty<DateTime>(DateTime.MinValue);
	private NotifiableSettingsProperty<double> m_MusicPlayer_Volume = new NotifiableSettingsProperty<double>(0.5);
	private NotifiableSettingsProperty<ListSortDirection> m_MyGamesLastColumnSortDirection = new NotifiableSettingsProperty<ListSortDirection>(ListSortDirection.Ascending);
	private NotifiableSettingsProperty<string> m_MyGamesLastColumnToSortBy = new NotifiableSettingsProperty<string>("");
	private NotifiableSettingsProperty<List<string>> m_MyPackages = new NotifiableSettingsProperty<List<string>>(new List<string>());
	private NotifiableSettingsProperty<List<NewsletterData>> m_NewsletterSettingsData = new NotifiableSettingsProperty<List<NewsletterData>>(new List<NewsletterData>());
	private NotifiableSettingsProperty<int> m_NoBubliconCountROMBuyCashPromotion = new NotifiableSettingsProperty<int>(0);
	private NotifiableSettingsProperty<bool> m_NotificationsSettingsPage_PlayBubliconSound = new NotifiableSettingsProperty<bool>(true);
	private NotifiableSettingsProperty<string> m_OW_Name = new NotifiableSettingsProperty<string>("");
	private NotifiableSettingsProperty<int> m_Partner_ID = new NotifiableSettingsProperty<int>(0);
	private NotifiableSettingsProperty<int> m_PromoLayer_GamesPlayedSeensLastWindowPromo = new NotifiableSettingsProperty<int>(0);
	private NotifiableSettingsProperty<DateTime> m_PromoLayer_LastMessageHandlingTime = new NotifiableSettingsProperty<DateTime>(DateTime.MinValue);
	private NotifiableSettingsProperty<DateTime> m_PromoLayer_LastSessionStartTime = new NotifiableSettingsProperty<DateTime>(DateTime.MinValue);
	private NotifiableSettingsProperty<int> m_PromoLayer_SessionsSinceLastPromoLayer = new NotifiableSettingsProperty<int>(0);
	private NotifiableSettingsProperty<bool> m_PromoLayer_ShouldResetUnseen = new NotifiableSettingsProperty<bool>(false);
	private NotifiableSettingsProperty<int> m_PromoLayer_WindowsOpeningSeensLastPromo = new NotifiableSettingsProperty<int>(0);
	private NotifiableSettingsProperty<string> m_SelectedSkinAppId = new NotifiableSettingsProperty<string>("");
	private NotifiableSettingsProperty<string> m_SelectedTeamSpeakSkinAppId = new NotifiableSettingsProperty<string>("");
	private NotifiableSettingsProperty<bool> m_ShouldConfigureVideoRecordingAudioDevice = new NotifiableSettingsProperty<bool>(true);
	private NotifiableSettingsProperty<bool> m_SkypeSettingsPage_ConnectOnStartup = new NotifiableSettingsProperty<bool>(false);
	private NotifiableSettingsProperty<bool> m_Skype_Attachment_Approved = new NotifiableSettingsProperty<bool>(false);
	private NotifiableSettingsProperty<bool> m_TeamSpeak_AreNotificationsEnabled = new NotifiableSettingsProperty<bool>(true);
	private NotifiableSettingsProperty<eUserActivityState> m_UserActivityState = new NotifiableSettingsProperty<eUserActivityState>(eUserActivityState.Zombie);
	private NotifiableSettingsProperty<DateTime> m_UserActivityState_FirstTimeUsedAWidget = new NotifiableSettingsProperty<DateTime>(DateTime.MinValue);
	private NotifiableSettingsProperty<List<UsingIxneviaData>> m_UsingIxneviaSettingsData = new NotifiableSettingsProperty<List<UsingIxneviaData>>(new List<UsingIxneviaData>());
	private NotifiableSettingsProperty<string> m_VersionBeforeUpdate = new NotifiableSettingsProperty<string>("");
	private NotifiableSettingsProperty<bool> m_VideoSettingsPage_CompatibilityMode = new NotifiableSettingsProperty<bool>(false);
	private NotifiableSettingsProperty<int> m_VideoSettingsPage_MaxVideoKbps = new NotifiableSettingsProperty<int>(8000);
	private NotifiableSettingsProperty<bool> m_VideoSettingsPage_RecordActiveGame = new NotifiableSettingsProperty<bool>(true);
	private NotifiableSettingsProperty<string> m_VideoSettingsPage_SelectedEncoderName = new NotifiableSettingsProperty<string>("X264");
	private NotifiableSettingsProperty<int> m_VideoSettingsPage_SelectedVideoFrameRate = new NotifiableSettingsProperty<int>(-1);
	private NotifiableSettingsProperty<bool> m_ViewedMMORPGFreeGames = new NotifiableSettingsProperty<bool>(false);
	private NotifiableSettingsProperty<bool> m_ViewedROMBuyCashPromotion = new NotifiableSettingsProperty<bool>(false);
	private NotifiableSettingsProperty<bool> m_WasDockEverIntroduced = new NotifiableSettingsProperty<bool>(false);
	private NotifiableSettingsProperty<bool> m_WasTCEverDisplayedIngame = new NotifiableSettingsProperty<bool>(false);

	public NotifiableSettingsProperty<eIndicationPosition> BenchmarksSettingsPage_FPSMonitorOnScreenLocation
	{
		get { return m_BenchmarksSettingsPage_FPSMonitorOnScreenLocation; }
	}

	public NotifiableSettingsProperty<bool> BenchmarksSettingsPage_IsFPSMonitorEnabled
	{
		get { return m_BenchmarksSettingsPage_IsFPSMonitorEnabled; }
	}

	public NotifiableSettingsProperty<string> ClientUICulture
	{
		get { return m_ClientUICulture; }
	}

	public NotifiableSettingsProperty<int> CynoZaCachedUserID
	{
		get { return m_CynoZaCachedUserID; }
	}

	public NotifiableSettingsProperty<DateTime> DailyActiveUser_LastTimePublished
	{
		get { return m_DailyActiveUser_LastTimePublished; }
	}

	public NotifiableSettingsProperty<DateTime> DailyInGameActiveUser_LastTimePublished
	{
		get { return m_DailyInGameActiveUser_LastTimePublished; }
	}

	public NotifiableSettingsProperty<DateTime> DailyInGameNotActiveUser_LastTimePublished
	{
		get { return m_DailyInGameNotActiveUser_LastTimePublished; }
	}

	public NotifiableSettingsProperty<bool> DisableAds
	{
		get { return m_DisableAds; }
	}

	public NotifiableSettingsProperty<string> Folders_GamesFolder
	{
		get { return m_Folders_GamesFolder; }
	}

	public NotifiableSettingsProperty<string> Folders_MusicFolder
	{
		get { return m_Folders_MusicFolder; }
	}

	public NotifiableSettingsProperty<string> Folders_ScreenCapturesFolder
	{
		get { return m_Folders_ScreenCapturesFolder; }
	}

	public NotifiableSettingsProperty<string> Folders_VideoCapturesFolder
	{
		get { return m_Folders_VideoCapturesFolder; }
	}

	public NotifiableSettingsProperty<bool> Funnel_OpenAppstorePublished
	{
		get { return m_Funnel_OpenAppstorePublished; }
	}

	public NotifiableSettingsProperty<bool> Funnel_OpenGamesStorePublished
	{
		get { return m_Funnel_OpenGamesStorePublished; }
	}

	public NotifiableSettingsProperty<List<string>> GamesShortcutInDock
	{
		get { return m_GamesShortcutInDock; }
	}

	public NotifiableSettingsProperty<string> GeneralPostsIxneviaPostFix
	{
		get { return m_GeneralPostsIxneviaPostFix; }
	}

	public NotifiableSettingsProperty<StringCollection> IMServiceSelectorsCheckedStates
	{
		get { return m_IMServiceSelectorsCheckedStates; }
	}

	public NotifiableSettingsProperty<List<InstalledGameInfo>> InstalledGames
	{
		get { return m_InstalledGames; }
	}

	public NotifiableSettingsProperty<List<string>> ItemsRemovedFromDock
	{
		get { return m_ItemsRemovedFromDock; }
	}

	public NotifiableSettingsProperty<string> IxneviaReleaseNotesLink
	{
		get { return m_IxneviaReleaseNotesLink; }
	}

	public NotifiableSettingsProperty<string> LastMusicPlayer
	{
		get { return m_LastMusicPlayer; }
	}

	public NotifiableSettingsProperty<string> LastRunnableVersion
	{
		get { return m_LastRunnableVersion; }
	}

	public NotifiableSettingsProperty<bool> MigratedSocialInformation
	{
		get { return m_MigratedSocialInformation; }
	}

	public NotifiableSettingsProperty<DateTime> MonthlyActiveUser_LastTimePublished
	{
		get { return m_MonthlyActiveUser_LastTimePublished; }
	}

	public NotifiableSettingsProperty<DateTime> MonthlyInGameActiveUser_LastTimePublished
	{
		get { return m_MonthlyInGameActiveUser_LastTimePublished; }
	}

	public NotifiableSettingsProperty<double> MusicPlayer_Volume
	{
		get { return m_MusicPlayer_Volume; }
	}

	public NotifiableSettingsProperty<ListSortDirection> MyGamesLastColumnSortDirection
	{
		get { return m_MyGamesLastColumnSortDirection; }
	}

	public NotifiableSettingsProperty<string> MyGamesLastColumnToSortBy
	{
		get { return m_MyGamesLastColumnToSortBy; }
	}

	public NotifiableSettingsProperty<List<string>> MyPackages
	{
		get { return m_MyPackages; }
	}

	public NotifiableSettingsProperty<List<NewsletterData>> NewsletterSettingsData
	{
		get { return m_NewsletterSettingsData; }
	}

	public NotifiableSettingsProperty<int> NoBubliconCountROMBuyCashPromotion
	{
		get { return m_NoBubliconCountROMBuyCashPromotion; }
	}

	public NotifiableSettingsProperty<bool> NotificationsSettingsPage_PlayBubliconSound
	{
		get { return m_NotificationsSettingsPage_PlayBubliconSound; }
	}

	public NotifiableSettingsProperty<string> OW_Name
	{
		get { return m_OW_Name; }
	}

	public NotifiableSettingsProperty<int> Partner_ID
	{
		get { return m_Partner_ID; }
	}

	public NotifiableSettingsProperty<int> PromoLayer_GamesPlayedSeensLastWindowPromo
	{
		get { return m_PromoLayer_GamesPlayedSeensLastWindowPromo; }
	}

	public NotifiableSettingsProperty<DateTime> PromoLayer_LastMessageHandlingTime
	{
		get { return m_PromoLayer_LastMessageHandlingTime; }
	}

	public NotifiableSettingsProperty<DateTime> PromoLayer_LastSessionStartTime
	{
		get { return m_PromoLayer_LastSessionStartTime; }
	}

	public NotifiableSettingsProperty<int> PromoLayer_SessionsSinceLastPromoLayer
	{
		get { return m_PromoLayer_SessionsSinceLastPromoLayer; }
	}

	public NotifiableSettingsProperty<bool> PromoLayer_ShouldResetUnseen
	{
		get { return m_PromoLayer_ShouldResetUnseen; }
	}

	public NotifiableSettingsProperty<int> PromoLayer_WindowsOpeningSeensLastPromo
	{
		get { return m_PromoLayer_WindowsOpeningSeensLastPromo; }
	}

	public NotifiableSettingsProperty<string> SelectedSkinAppId
	{
		get { return m_SelectedSkinAppId; }
	}

	public NotifiableSettingsProperty<string> SelectedTeamSpeakSkinAppId
	{
		get { return m_SelectedTeamSpeakSkinAppId; }
	}

	public NotifiableSettingsProperty<bool> ShouldConfigureVideoRecordingAudioDevice
	{
		get { return m_ShouldConfigureVideoRecordingAudioDevice; }
	}

	public NotifiableSettingsProperty<bool> SkypeSettingsPage_ConnectOnStartup
	{
		get { return m_SkypeSettingsPage_ConnectOnStartup; }
	}

	public NotifiableSettingsProperty<bool> Skype_Attachment_Approved
	{
		get { return m_Skype_Attachment_Approved; }
	}

	public NotifiableSettingsProperty<bool> TeamSpeak_AreNotificationsEnabled
	{
		get { return m_TeamSpeak_AreNotificationsEnabled; }
	}

	public NotifiableSettingsProperty<eUserActivityState> UserActivityState
	{
		get { return m_UserActivityState; }
	}

	public NotifiableSettingsProperty<DateTime> UserActivityState_FirstTimeUsedAWidget
	{
		get { return m_UserActivityState_FirstTimeUsedAWidget; }
	}

	public NotifiableSettingsProperty<List<UsingIxneviaData>> UsingIxneviaSettingsData
	{
		get { return m_UsingIxneviaSettingsData; }
	}

	public NotifiableSettingsProperty<string> VersionBeforeUpdate
	{
		get { return m_VersionBeforeUpdate; }
	}

	public NotifiableSettingsProperty<bool> VideoSettingsPage_CompatibilityMode
	{
		get { return m_VideoSettingsPage_CompatibilityMode; }
	}

	public NotifiableSettingsProperty<int> VideoSettingsPage_MaxVideoKbps
	{
		get { return m_VideoSettingsPage_MaxVideoKbps; }
	}

	public NotifiableSettingsProperty<bool> VideoSettingsPage_RecordActiveGame
	{
		get { return m_VideoSettingsPage_RecordActiveGame; }
	}

	/// <summary>The recorder's encoder (an EncoderConfig.eEncoderName); x264, the one it records with.</summary>
	public NotifiableSettingsProperty<string> VideoSettingsPage_SelectedEncoderName
	{
		get { return m_VideoSettingsPage_SelectedEncoderName; }
	}

	public NotifiableSettingsProperty<int> VideoSettingsPage_SelectedVideoFrameRate
	{
		get { return m_VideoSettingsPage_SelectedVideoFrameRate; }
	}

	public NotifiableSettingsProperty<bool> ViewedMMORPGFreeGames
	{
		get { return m_ViewedMMORPGFreeGames; }
	}

	public NotifiableSettingsProperty<bool> ViewedROMBuyCashPromotion
	{
		get { return m_ViewedROMBuyCashPromotion; }
	}

	public NotifiableSettingsProperty<bool> WasDockEverIntroduced
	{
		get { return m_WasDockEverIntroduced; }
	}

	public NotifiableSettingsProperty<bool> WasTCEverDisplayedIngame
	{
		get { return m_WasTCEverDisplayedIngame; }
	}

	public SettingsPageGeneral(Dispatcher i_Dispatcher, AppSettingsBase i_AppSettingsBase)
		: base(i_Dispatcher, i_AppSettingsBase)
	{
	}

	/// <summary>
	/// Takes the partner the installer wrote to the registry: the user's key first, then the
	/// machine's.
	/// </summary>
	public void InitPartnerID()
	{
		int partnerId = PartnersHelper.FetchPartnerIdFromRegistry();
		if (partnerId <= 0)
		{
			partnerId = PartnersHelper.FetchPartnerIdFromLocalMachineRegistry();
		}
		Partner_ID.Value = partnerId;
	}
}
