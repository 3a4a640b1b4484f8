using IxneVia.Client.CommonUtils.IxneviaAPI.Privacy;

namespace IxneVia.Client.CommonUtils.IxneviaAPI.Enums
{
    /// <summary>
    /// Members have no explicit values, so each one's number is its position counting from zero.
    /// For example, NewUser is 0, UserLoggedIn is 1 and DailyActiveUser is 2. Inserting, removing
    /// or reordering any member shifts the number of every member after it.
    /// </summary>
    public enum eIxneviaAnalytics
    {
		//Ixnevia Infra EVENTS   
		NewUser,  // --> TAKE FROM INITTRACKER
		UserLoggedIn,	// --> TAKE FROM INITTRACKER - caution- logged in only in clients that has the function InvokeCustomEvent
		DailyActiveUser,	// --> TAKE FROM HEARTBEAT TRACKER -
		MonthlyActiveUser,
		UniqueDailyActiveUser_Day,
		UniqueDailyActiveUser_Month,
		UniqueDailyActiveUser_Total,
		DailyGameActiveUser,	// --> TAKE FROM HEARTBEAT TRACKER
		MonthlyGameActiveUser,
		DailyGameNonActiveUser,

		//tracking user clcicks
		ScreenShotCreated,
		VideoCreated,
		InGameWidgetsVisibilityTime, //take the hole visibility Time of ingame widgets 
		WidgetsVisibilityTime, //take the hole visibility Time of ingame widgets  
		UniqueGameStarted_Day,
		UniqueGameStarted_Month,
		UniqueGameStarted_Total,
		GameStarted,
		UniqueGameStarted,
		/// <summary>
		/// A RequiredPrivacy attribute applies only to the one member directly beneath it. Members
		/// written without the attribute carry no privacy tag at all.
		/// </summary>
		[RequiredPrivacy(PrivacyMode.Essential)]
		ConnectedUser,

		/// <summary>
		/// ConnectedUser above is tagged Essential, but these per-day, per-month and total counters
		/// have no tag of their own.
		/// </summary>
		UniqueConnectedUser_Day,
		UniqueConnectedUser_Month,
		UniqueConnectedUser_Total,

		GamePlayTime,
		Installer_Launched,
		Silent_Installer_Launched,
		Manual_Installer_Launched,
		TeamSpeak_Installer_Launched,
		Silent_Installed_Successfully,
		Manual_Installed_Successfully,
		TeamSpeak_Installed_Successfully,

		Silent_Installer_Launch_Clicked,
		Manual_Installer_Launch_Clicked,
		TeamSpeak_Installer_Launch_Clicked,	
		
		/// <summary>
		/// These Net45 members and the installer_missing_dotnet group below are separate members
		/// with their own numbers, so events recorded under one name never count toward the other.
		/// </summary>
		InstallerMissingNet45_Silent,
		InstallerMissingNet45_NonSilent,
		InstallerUserDeclinedNet45,
		InstallerNet45InstalledSuccessfully,
		InstallerNet45InstallFailed,

		installer_missing_dotnet_silent, // window opens and starts installing the framework
		installer_missing_dotnet_nonsilent, // window opens an prombts to install
		installer_user_declined_donet, // user clicks no
		installer_dotnet_installed_successfully,
		installer_dotnet_install_failed,

		installer_settings_click,
		installer_install_click,
		installer_thank_you_page_open,
		installer_exit_click,
		installer_exit_approved,
		installer_cancel_before_download,
		installer_cancel_during_download,
		installer_download_speed,
		installer_next_click, //generic
		installer_webbrowser_init, //when start webbrowser download - use for avarage measurement
		installer_language_change,
		installer_error_message,
		installer_url_param,
		installer_cri,//ad impression
		installer_cri_impression,//ad impression
		installer_cri_already_installed_skipped,//Creative is marked as already installed and skipped
		installer_cri_skipped,//no creative
		installer_cri_clicked,//ad ckick
		installer_cri_install_started,
		installer_cri_install_failed,
		installer_error_contact,
		installer_error_message_link_click,
		installer_windows_insider_failure, // used for statistics
		installer_failed_to_load_thank_you_page, // when the x-ixnevia-app scheme is blocked
		installer_slow_download_detected, // comming from downloader when the download % dropped to less than 5 KB/s
		installer_ado_status, // app download ADO
		installer_import_cookies,//notify that cookies were imported

		FirstRun,
		Welcome1GamesShow,
		Welcome1GamesNegative,
		Welcome1GamesTimeout,
		Welcome1AppsShow,
		Welcome1AppsPositive,
		Welcome1AppsNegative,
		Welcome1AppsTimeout,
		Welcome1TeamSpeakShow,
		Welcome1TeamSpeakPositive,
		Welcome1TeamSpeakNegative,
		Welcome1TeamSpeakTimeout,
		Welcome2GamesShow,
		Welcome2GamesNegative,
		Welcome2GamesTimeout,
		Welcome2AppsShow,
		Welcome2AppsNegative,
		Welcome2TeamSpeakShow,
		Welcome2TeamSpeakPositive,
		Welcome2TeamSpeakNegative,
		Welcome2TeamSpeakTimeout,
		Welcome3GamesShow,
		Welcome3GamesPositive,
		Welcome3GamesNegative,
		Welcome3AppsShow,
		Welcome3AppsPositive,
		Welcome3AppsNegative,
		
		SeeWelcomeMessage,	//Click on "see welcome message from settings" 
		OpenWidgetBank,		//Click on "open widget bank" from settings
		OpenAppstore,		//id - Click open app store from Main / Settings  - “open app store”
		OpenGameStore,		//id - Click open app store from Main / Settings  - “open app store”

		PlayedSupGameUsedIxnevia,		// login / playedSup games <under max resolution> / UserDidntUseIxnevia / showedYoutube / userPlayedSupGames <under max resolution> / GameStarted / playing unsup game.
		PlayedSupGameDidntUserIxnevia,
		PlayedUnsupGame,

		UniqueMonthlyVideoCreated,
		UniqueTotalVideoCreated,
		UniqueDailyScreenShotCreated,
		UniqueMonthlyScreenShotCreated,
		UniqueTotalScreenShotCreated,
		ScreenShotShared,

		//Apps and widgets info
		[RequiredPrivacy(PrivacyMode.Essential)]
		InstalledApp, // APP Property: AppUid - To make an overall measue of the installation success ratio (by app), user, OS,, CPU etc.
		/// <summary>
		/// Each of InstalledApp, InstalledAppSilently and UpdatedApp needs its own attribute line,
		/// because a tag never spreads to the next member.
		/// </summary>
		[RequiredPrivacy(PrivacyMode.Essential)]
		InstalledAppSilently, //WIDGET Property:AppUid - AUID
		[RequiredPrivacy(PrivacyMode.Essential)]
		UpdatedApp, //WIDGET Property:AppUid - AUID
		/// <summary>
		/// The Unique installed-app counters are untagged even though InstalledApp is tagged
		/// Essential.
		/// </summary>
		UniqueDailyInstalledApp,
		UniqueMonthlyInstalledApp,
		UniqueTotalInstalledApp,
		UniqueDailyOpenAppStore,
		UniqueMonthlyOpenAppStore,
		UniqueTotalOpenAppStore,
		[RequiredPrivacy(PrivacyMode.Essential)]
		UninstalledApp,	 //WIDGET Property:AppUid - AUID
		/// <summary>
		/// UninstalledApp above is tagged Essential, and these Unique uninstall counters are not.
		/// </summary>
		UniqueDailyUninstalledApp,
		UniqueMonthlyUninstalledApp,
		UniqueTotalUninstalledApp,

		OpenedApp,
		UniqueDailyOpenedApp,
		UniqueMonthlyOpenedApp,
		UniqueTotalOpenedApp,

		//Browser
		BrowserSession,
		browser_session_length,
		UniqueDailyBrowserSession,
		UniqueMonthlyBrowserSession,
		UniqueTotalBrowserSession,
		UniqueMonthlyBrowserSearch,
		UniqueTotalBrowserSearch,
		UniqueDailyBrowserSearch,

		WindowOpened,
		UniqueDailyWindowOpened,
		UniqueMonthlyWindowOpened,
		UniqueTotalWindowOpened,

		InGameResolutionChange,
		InGameWidgetVisiblity,
		InGameWidgetOpen,
		UniqueDailyInGameWidgetOpen,
		//Tray
		Tray_Icon_DoubleClick,
		Tray_ContextMenu_Open,
		Tray_ContextMenuItem_LaunchRecentGame,
		Tray_ContextMenuItem_LaunchDockApp,
		Tray_ContextMenuItem_Settings,
		Tray_ContextMenuItem_ShowDock,
		Tray_ContextMenuItem_HideDock,
		Tray_ContextMenuItem_CheckForUpdates,
		Tray_ContextMenuItem_Support,
		Tray_ContextMenuItem_Store,
		Tray_ContextMenuItem_ExitIxnevia,

		//Notifications
		Notification_Closed,
		Notification_EnterReplyMode,
		Notification_ExitReplyMode,

		//Errors
		UnhandledCrash,
		UniqueDailyUnhandledCrash,
		UniqueMonthlyUnhandledCrash,
		UniqueTotalUnhandledCrash,
		UpdateClickedLaunch,
		UpdateClickedDownload,
		WelcomeNotification_EverSeen,
		WelcomeNotification_DontShowThis_EverClicked,

		//Live Streaming
		Recording_Start,
		Streaming_SHT_Error,
		Streaming_Error,
		streaming_error_captured,
		streaming_replay_capture_error,
		streaming_replay_timeout_warning,

		//sport
		UsingFPS,
		UniqueUsingFPS_Day,
		UniqueUsingFPS_Month,
		UniqueUsingFPS_Total,

		//download Failed
		PreBundledAppDownloadFailed,
		GameListDownloadFailed,
		CoffeeTime,
		CoffeeTimeSilent,
		[RequiredPrivacy(PrivacyMode.Essential)]
		ExtensionCrashed,

		//Win rendering mods
		dpi_awareness_mismatch,
		oopifs_crash,

		//fps 
		fps_mechanism_stop,
		ixnevia_user_open,
		ixnevia_init,

		//game settings
		gamessettings_permissions,
		gamessettings_overlay,
		gamessettings_fps,

		//company games launch
		game_launched,
		//error share
		[RequiredPrivacy(PrivacyMode.Usage)]
		social_share_failed,
		/// <summary>
		/// The Usage tag ends at social_share_failed. social_share_success and the members after it
		/// in this group are untagged.
		/// </summary>
		social_share_success,
		social_share_view_post_click,
		social_upload_failed,
		api_quota_exceeded,
		unsupported_32bit_message,        //win7 32bit OS not supporting extensions  
		unauthorized_app_message,         //used for black listing apps by OW
		token_expired_new_login,
		/// <summary>
		/// app_health_state, gdpr_notification_pop, gdpr_consent and app_heartbeat are each tagged
		/// Essential, one attribute per member.
		/// </summary>
		[RequiredPrivacy(PrivacyMode.Essential)]
		app_health_state,
		[RequiredPrivacy(PrivacyMode.Essential)]
		gdpr_notification_pop,
		[RequiredPrivacy(PrivacyMode.Essential)]
		gdpr_consent,
		[RequiredPrivacy(PrivacyMode.Essential)]
		app_heartbeat,

		//tray setting click

		extension_tray_selection,
		extension_tray_clicked,
		extension_tray_doubleclicked,

		//performance monitor
		performance_monitor_missing_data,
		performance_monitor_data_limit,

		match_end,
		game_process_detected,

		/// <summary>
		/// The cmp view, click and turn-off members are each tagged separately. A blank line
		/// between members does not change which member an attribute applies to.
		/// </summary>
		[RequiredPrivacy(PrivacyMode.Essential)]
		cmp_view_manage,

		[RequiredPrivacy(PrivacyMode.Essential)]
		cmp_click_manage,

		[RequiredPrivacy(PrivacyMode.Essential)]
		cmp_turn_off,

		/// <summary>
		/// gpu_process_crashed follows cmp_turn_off but has no tag.
		/// </summary>
		gpu_process_crashed,

		//settings item auto
		ow_setting_auto_hotkey_unassigned,
		extract_update_extension_error,

		//refer a friends
		refer_friend_main,
		refer_friend_inviter,
		refer_friend_install,
		refer_friend_qualified,

		//Settings
		[RequiredPrivacy(PrivacyMode.Essential)]
		ow_settings_alter_account,
		[RequiredPrivacy(PrivacyMode.Essential)]
		ow_settings_opt_out_data,

		//essential event for ow_ args behavior per game
		[RequiredPrivacy(PrivacyMode.Essential)]
		game_not_injected,

		/// <summary>
		/// cmp_click_privacy_manage is tagged Essential. cmp_purposes_management and
		/// cmp_accept_install_click further down carry no tag.
		/// </summary>
		[RequiredPrivacy(PrivacyMode.Essential)]
		cmp_click_privacy_manage,

		[RequiredPrivacy(PrivacyMode.Essential)]
		subscription_view,

		[RequiredPrivacy(PrivacyMode.Essential)]
		subscription_finished_successfully,

		/// <summary>
		/// The subscription members above are tagged Essential. From here on, only app_pulse has a
		/// tag.
		/// </summary>
		setup_info_error,
		leveldb_corruption,

		ext_validation_load_error,
		ext_validation_update_error,
		ext_validation_runs_error,
		ext_validation_load_res_error,
		ext_validation_extract_error,

		highlight_session_summery,
		ext_highlight_session_summery,

		unhandled_exception_error_msg,       //for populating error msg for part analysis

		cmp_purposes_management,			// In the new GDPR CMP View , which is by purposes and not by features
		cmp_accept_install_click,			// In the new GDPR CMP View , when the user pressed on the install (accept) button

		//general
		ixnevia_not_defined_error,

		//oopo
		oopo_injection_requested,
		oopo_injection_rejected,
		oopo_injection_error,
		oopo_game_process_crash,
		oopo_process_crash,
		oopo_process_recover,
		
        //windows insider
        windows_insider_block_message, //for windows insider
        close_ow_with_app_config, //adding try to catch and if error close the ow
		updater_service_error,
		fail_to_start_helper_process,

		app_logs_uploaded,
		owads_domain_filtering, //adblock domain detection
		/// <summary>
		/// app_pulse is the last tagged member. Everything after it is untagged.
		/// </summary>
		[RequiredPrivacy(PrivacyMode.Essential)]
		app_pulse,
		
		hashed_e_candidate,
		extension_recovery,
		overlay_coexistence,
		client_download_data_file_error,
		ow_sub_info,


		fail_to_start_browser_process,
		helper_elevation_blocked_by_admin_protection,
        running_elevated_under_admin_protection,
        pinned_content_delivery,
        content_integrity_failure,
        /// <summary>
        /// Members are added only at the end of the enum: that is the only change that leaves
        /// every existing number as it is.
        /// </summary>
        blocker_detected,

        // Events the client reports from its chat, sharing, store, app and overlay code.
        AppTime,
        C110_AppInstalled,
        C119_AppUninstalled,
        CampaignParticipationCompleted,
        CampaignReferralRequested,
        CampaignsPublicTokenAdded,
        ChatSession,
        ChatStartSessionYahoo,
        CrashOnGameInjectail,
        DPIAwareness,
        DiscordShareFailed,
        DiscordShareSucceeded,
        ExtensionRecovery,
        ExtensionThatCrashedSincePreviousSessions,
        GBShareActionComplete,
        GTalkChatSession,
        GTalkUniqueUsersUsingChatPerMonth,
        GTalkUniqueUsersUsingChatPerWeek,
        GTalkUniqueUsersUsingChatToday,
        GamesRadar_ProcessDetected,
        GeneralEvent_Reddit_RateLimitReached,
        GfycatShareFailure,
        GfycatShareSuccess,
        IXNEVIA_SERVICE_CANNOT_START,
        IntelUploadFailed,
        IntelUploaded,
        MinutedSinceStartOfDayOfUniqueSearchMade,
        MinutedSinceStartOfTheMonthOfUniqueSearchMade,
        MissingHWPerformanceData,
        MonthlyInGameActiveUser,
        NumberOfSearchesMade,
        NumberOfUniqueSearchesMade,
        OOPOCrashEvent,
        OOPOGameCrashError,
        OOPORecovered,
        OOPORejected,
        OOPORequested,
        OOPOStartError,
        OpenAppsStore,
        OpenGamesStore,
        OpenedAppStoreV2,
        OtherChatSession,
        OtherUniqueUsersUsingChatPerMonth,
        OtherUniqueUsersUsingChatPerWeek,
        OtherUniqueUsersUsingChatToday,
        OverlayCoexistence,
        PlaySessionGameInGameTime,
        Privacy_Consented_Version3,
        RECORD_ERROR,
        RateLimitReached,
        SDKIxneviaServicesSocialShareStatus,
        SDKIxneviaServicesVideoUploadStatus,
        ScreenShotShareClickUserVK,
        ScreenShotShareClickVK,
        ScreenShotShareVK,
        ScreenShotVK,
        ShareScreenShotLink,
        ShareSocialSuccess,
        ShareVideoClickUserVK,
        ShareVideoClickVK,
        ShareVideoLink,
        ShareVideoVK,
        SocialGfycatErrorCounter,
        SocialGfycatReturnBackToGame,
        SocialSharingFailed,
        SocialSharingSuccess,
        StartChatSession,
        Stats_UniqueOpenAppStore1Day,
        Stats_UniqueOpenAppStore30Days,
        Stats_UniqueOpenAppStore7Days,
        SteamUniqueActionLocalIndex,
        SteamUniqueChats,
        SteamUniqueHashKey,
        SteamUniqueUserLocalIndex,
        StorageKeySizeLimitExceeded,
        TotalChatSessionStarted,
        UnassignedHotkeysCount,
        UniqueChatSessionYahoo,
        UniqueUsersUsingChatPerMonth,
        UniqueUsersUsingChatPerWeek,
        UniqueUsersUsingChatToday,
        Unique_Video_Upload_SUCCESS_Daily,
        Unique_Video_Upload_SUCCESS_Monthly,
        Unique_Video_Upload_SUCCESS_Weekly,
        VIDEO_ERROR_DETAILED,
        VK,
        Video_Upload_SUCCESS,
        XFireChatSession,
        XFireUniqueUsersUsingChatPerMonth,
        XFireUniqueUsersUsingChatPerWeek,
        XFireUniqueUsersUsingChatToday,
        YOUTUBE_QUOTA_LIMIT,
        YT_Video_Upload_SUCCESS,
        YouTubeFailed,
        YouTubeSuccess,
        _TrayCustomMenuMouseClick,
        _TrayDoubleMouseClick,
        _TrayMouseClick,
        chat_session_facebook,
        chat_session_facebook_unique_first_stage,
        chat_session_facebook_unique_second_stage,
        chat_session_facebook_unique_third_stage,
        extension_highlight_recording_session,
        token_expired,
        video_compatibility_mode
	}
}
