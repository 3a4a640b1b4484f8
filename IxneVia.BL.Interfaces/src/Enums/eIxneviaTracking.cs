namespace IxneVia.Client.CommonUtils.IxneviaAPI.Enums
{
	/// <summary>
	///Note:  These numbers can't be changed once the service works live
	///       Must be unique!!!
	/// </summary>
	public enum eIxneviaTracking
	{
		/// <summary>
		/// Codes 1 and 2 stand apart from the 1000 range. Within 1000–1032, 1003, 1007 and 1008
		/// have no member.
		/// </summary>
		Timed_GamePlayed = 1,
		VideoRecorded = 2,
		Count_CheckedInToGame = 1000,
		BeginGamePlay = 1001,
		WindowOpened = 1002,
		AppStoreShowen = 1004,
		GameStoreShowen = 1005,
		MyGamesShown = 1006,
		ScreenShotTaken = 1009,
		AppInstalled = 1010,
		AppUnInstalled = 1011,
		GameInstalled = 1012,
		GameLaunched = 1013,
		SessionStarted = 1014,
		PromotionInformation = 1015,
		TeamSpeakOpen = 1016,
		TeamSpeakFullTS = 1017,
		TeamSpeakOpenChannel = 1018,
		TeamSpeakNotificationsChange = 1019,
		UnInstall = 1020,
		RegisterSuccessfully = 1021,
		IWolfRegisterSuccessfully = 1022,
		Crash = 1023,
		Login = 1024,
		ActiveUser = 1025,
		GameActiveUser = 1026,
		ScreenShotShared = 1027,
		VideoShared = 1028,
		WelcomeShowen = 1029,
		WelcomeResponse = 1030,
		SeeWelcomeMessage = 1031,
		TCUsage = 1032,
		Persist_FirstPersistentStat = 2000,
		Application_StartStreaming_Compatibility_Mode = 1033,
		PackageUpdateDiffApplied = 1034,
		PackageUpdateDiffDownloadError = 1035,
		PackageUpdateDiffDownloadStart = 1036,
		TimCounter = 1037,
		UserApp_Crashed = 1038,
		WC_DownloadID = 1039,
		promo_analytics_event = 1040
	}
}
