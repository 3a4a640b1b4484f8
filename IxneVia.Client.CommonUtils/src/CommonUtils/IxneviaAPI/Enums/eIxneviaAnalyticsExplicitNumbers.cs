/*
 * Defines the numbered list of analytics event identifiers that the client reports, from user
 * activity and installer steps to crashes, consent screens and extension health. Every member has
 * an explicit integer value, and the values run from 0 to 260 with no gaps or duplicates. Some
 * members carry a RequiredPrivacy attribute naming a privacy mode. This file does not show how
 * that attribute is read. The Privacy namespace is imported only so the attribute and the
 * PrivacyMode values can be written without qualification.
 */
namespace IxneVia.Client.CommonUtils.IxneviaAPI.Enums
{
    using IxneVia.Client.CommonUtils.IxneviaAPI.Privacy;

    /// <summary>
    /// The underlying type is int, the C# default. A cast from an int outside 0–260 still produces
    /// a value of this type, but Enum.IsDefined returns false for it and ToString returns the
    /// number instead of a name.
    /// </summary>
    public enum eIxneviaAnalytics
    {
        /// <summary>
        /// NewUser is 0, so default(eIxneviaAnalytics) and any field of this type that is never
        /// assigned read as NewUser. Because each value is written out, moving a line does not
        /// change any number, but changing a number changes what every stored or transmitted value
        /// means.
        /// </summary>
        NewUser = 0,
        UserLoggedIn = 1,
        DailyActiveUser = 2,
        MonthlyActiveUser = 3,
        /// <summary>
        /// Many metrics come in Day/Month/Total groups. Here the period is a suffix, as in
        /// UniqueDailyActiveUser_Day; further down it is an infix, as in UniqueDailyVideoCreated
        /// and UniqueMonthlyVideoCreated. Both spellings stay as they are, because Enum.ToString
        /// and Enum.Parse use the exact member name.
        /// </summary>
        UniqueDailyActiveUser_Day = 4,
        UniqueDailyActiveUser_Month = 5,
        UniqueDailyActiveUser_Total = 6,
        DailyGameActiveUser = 7,
        MonthlyGameActiveUser = 8,
        DailyGameNonActiveUser = 9,
        ScreenShotCreated = 10,
        VideoCreated = 11,
        InGameWidgetsVisibilityTime = 12,
        WidgetsVisibilityTime = 13,
        UniqueGameStarted_Day = 14,
        UniqueGameStarted_Month = 15,
        UniqueGameStarted_Total = 16,
        GameStarted = 17,
        UniqueGameStarted = 18,
        /// <summary>
        /// ConnectedUser is the first member with a RequiredPrivacy attribute, set to
        /// PrivacyMode.Essential. Members without the attribute have no privacy mode attached at
        /// this level.
        /// </summary>
        [RequiredPrivacy(PrivacyMode.Essential)]
        ConnectedUser = 19,
        UniqueConnectedUser_Day = 20,
        UniqueConnectedUser_Month = 21,
        UniqueConnectedUser_Total = 22,
        GamePlayTime = 23,
        /// <summary>
        /// The installer events at 24–69 split into two naming styles. Values 24–38 use PascalCase
        /// and values 39–69 use lowercase with underscores. The two blocks 34–38 and 39–43 have
        /// parallel names but separate numbers, so each keeps its own identity.
        /// </summary>
        Installer_Launched = 24,
        Silent_Installer_Launched = 25,
        Manual_Installer_Launched = 26,
        TeamSpeak_Installer_Launched = 27,
        Silent_Installed_Successfully = 28,
        Manual_Installed_Successfully = 29,
        TeamSpeak_Installed_Successfully = 30,
        Silent_Installer_Launch_Clicked = 31,
        Manual_Installer_Launch_Clicked = 32,
        TeamSpeak_Installer_Launch_Clicked = 33,
        InstallerMissingNet45_Silent = 34,
        InstallerMissingNet45_NonSilent = 35,
        InstallerUserDeclinedNet45 = 36,
        InstallerNet45InstalledSuccessfully = 37,
        InstallerNet45InstallFailed = 38,
        /// <summary>
        /// From here on, snake_case names sit beside older PascalCase ones. Renaming a member
        /// leaves its number unchanged, but it changes the text any name-based conversion produces
        /// or accepts.
        /// </summary>
        installer_missing_dotnet_silent = 39,
        installer_missing_dotnet_nonsilent = 40,
        installer_user_declined_donet = 41,
        installer_dotnet_installed_successfully = 42,
        installer_dotnet_install_failed = 43,
        installer_settings_click = 44,
        installer_install_click = 45,
        installer_thank_you_page_open = 46,
        installer_exit_click = 47,
        installer_exit_approved = 48,
        installer_cancel_before_download = 49,
        installer_cancel_during_download = 50,
        installer_download_speed = 51,
        installer_next_click = 52,
        installer_webbrowser_init = 53,
        installer_language_change = 54,
        installer_error_message = 55,
        installer_url_param = 56,
        installer_cri = 57,
        installer_cri_impression = 58,
        installer_cri_already_installed_skipped = 59,
        installer_cri_skipped = 60,
        installer_cri_clicked = 61,
        installer_cri_install_started = 62,
        installer_cri_install_failed = 63,
        installer_error_contact = 64,
        installer_error_message_link_click = 65,
        installer_windows_insider_failure = 66,
        installer_failed_to_load_thank_you_page = 67,
        installer_slow_download_detected = 68,
        installer_ado_status = 69,
        /// <summary>
        /// Values 70–97 cover the first-run and welcome screens. Not every screen has every
        /// outcome: Welcome1Games has Show, Negative and Timeout with no Positive, and Welcome2Apps
        /// has only Show and Negative.
        /// </summary>
        FirstRun = 70,
        Welcome1GamesShow = 71,
        Welcome1GamesNegative = 72,
        Welcome1GamesTimeout = 73,
        Welcome1AppsShow = 74,
        Welcome1AppsPositive = 75,
        Welcome1AppsNegative = 76,
        Welcome1AppsTimeout = 77,
        Welcome1TeamSpeakShow = 78,
        Welcome1TeamSpeakPositive = 79,
        Welcome1TeamSpeakNegative = 80,
        Welcome1TeamSpeakTimeout = 81,
        Welcome2GamesShow = 82,
        Welcome2GamesNegative = 83,
        Welcome2GamesTimeout = 84,
        Welcome2AppsShow = 85,
        Welcome2AppsNegative = 86,
        Welcome2TeamSpeakShow = 87,
        Welcome2TeamSpeakPositive = 88,
        Welcome2TeamSpeakNegative = 89,
        Welcome2TeamSpeakTimeout = 90,
        Welcome3GamesShow = 91,
        Welcome3GamesPositive = 92,
        Welcome3GamesNegative = 93,
        Welcome3AppsShow = 94,
        Welcome3AppsPositive = 95,
        Welcome3AppsNegative = 96,
        SeeWelcomeMessage = 97,
        OpenWidgetBank = 98,
        OpenAppstore = 99,
        OpenGameStore = 100,
        PlayedSupGameUsedIxnevia = 101,
        PlayedSupGameDidntUserIxnevia = 102,
        PlayedUnsupGame = 103,
        UniqueMonthlyVideoCreated = 104,
        UniqueTotalVideoCreated = 105,
        UniqueDailyScreenShotCreated = 106,
        UniqueMonthlyScreenShotCreated = 107,
        UniqueTotalScreenShotCreated = 108,
        ScreenShotShared = 109,
        /// <summary>
        /// The app install, silent install, update and uninstall events at 110, 111, 112 and 119
        /// are Essential. Their Unique Daily, Monthly and Total companions have no attribute.
        /// </summary>
        [RequiredPrivacy(PrivacyMode.Essential)]
        InstalledApp = 110,
        [RequiredPrivacy(PrivacyMode.Essential)]
        InstalledAppSilently = 111,
        [RequiredPrivacy(PrivacyMode.Essential)]
        UpdatedApp = 112,
        UniqueDailyInstalledApp = 113,
        UniqueMonthlyInstalledApp = 114,
        UniqueTotalInstalledApp = 115,
        UniqueDailyOpenAppStore = 116,
        UniqueMonthlyOpenAppStore = 117,
        UniqueTotalOpenAppStore = 118,
        [RequiredPrivacy(PrivacyMode.Essential)]
        UninstalledApp = 119,
        UniqueDailyUninstalledApp = 120,
        UniqueMonthlyUninstalledApp = 121,
        UniqueTotalUninstalledApp = 122,
        OpenedApp = 123,
        UniqueDailyOpenedApp = 124,
        UniqueMonthlyOpenedApp = 125,
        UniqueTotalOpenedApp = 126,
        BrowserSession = 127,
        /// <summary>
        /// browser_session_length at 128 is the only snake_case name in the browser block; the
        /// members around it are PascalCase. Its position in the list, not its spelling, decides
        /// its number.
        /// </summary>
        browser_session_length = 128,
        UniqueDailyBrowserSession = 129,
        UniqueMonthlyBrowserSession = 130,
        UniqueTotalBrowserSession = 131,
        UniqueMonthlyBrowserSearch = 132,
        UniqueTotalBrowserSearch = 133,
        UniqueDailyBrowserSearch = 134,
        WindowOpened = 135,
        UniqueDailyWindowOpened = 136,
        UniqueMonthlyWindowOpened = 137,
        UniqueTotalWindowOpened = 138,
        InGameResolutionChange = 139,
        InGameWidgetVisiblity = 140,
        InGameWidgetOpen = 141,
        UniqueDailyInGameWidgetOpen = 142,
        Tray_Icon_DoubleClick = 143,
        Tray_ContextMenu_Open = 144,
        Tray_ContextMenuItem_LaunchRecentGame = 145,
        Tray_ContextMenuItem_LaunchDockApp = 146,
        Tray_ContextMenuItem_Settings = 147,
        Tray_ContextMenuItem_ShowDock = 148,
        Tray_ContextMenuItem_HideDock = 149,
        Tray_ContextMenuItem_CheckForUpdates = 150,
        Tray_ContextMenuItem_Support = 151,
        Tray_ContextMenuItem_Store = 152,
        Tray_ContextMenuItem_ExitIxnevia = 153,
        Notification_Closed = 154,
        Notification_EnterReplyMode = 155,
        Notification_ExitReplyMode = 156,
        /// <summary>
        /// UnhandledCrash at 157 is followed by its Daily, Monthly and Total companions at 158–160,
        /// in the same pattern as the other Unique groups.
        /// </summary>
        UnhandledCrash = 157,
        UniqueDailyUnhandledCrash = 158,
        UniqueMonthlyUnhandledCrash = 159,
        UniqueTotalUnhandledCrash = 160,
        UpdateClickedLaunch = 161,
        UpdateClickedDownload = 162,
        WelcomeNotification_EverSeen = 163,
        WelcomeNotification_DontShowThis_EverClicked = 164,
        Recording_Start = 165,
        Streaming_SHT_Error = 166,
        Streaming_Error = 167,
        streaming_error_captured = 168,
        streaming_replay_capture_error = 169,
        streaming_replay_timeout_warning = 170,
        UsingFPS = 171,
        UniqueUsingFPS_Day = 172,
        UniqueUsingFPS_Month = 173,
        UniqueUsingFPS_Total = 174,
        PreBundledAppDownloadFailed = 175,
        GameListDownloadFailed = 176,
        CoffeeTime = 177,
        CoffeeTimeSilent = 178,
        [RequiredPrivacy(PrivacyMode.Essential)]
        ExtensionCrashed = 179,
        dpi_awareness_mismatch = 180,
        oopifs_crash = 181,
        fps_mechanism_stop = 182,
        ixnevia_user_open = 183,
        ixnevia_init = 184,
        gamessettings_permissions = 185,
        gamessettings_overlay = 186,
        gamessettings_fps = 187,
        game_launched = 188,
        /// <summary>
        /// social_share_failed is the only member marked PrivacyMode.Usage; every other attributed
        /// member uses PrivacyMode.Essential. Its neighbours social_share_success and
        /// social_upload_failed carry no attribute.
        /// </summary>
        [RequiredPrivacy(PrivacyMode.Usage)]
        social_share_failed = 189,
        social_share_success = 190,
        social_share_view_post_click = 191,
        social_upload_failed = 192,
        api_quota_exceeded = 193,
        unsupported_32bit_message = 194,
        unauthorized_app_message = 195,
        token_expired_new_login = 196,
        /// <summary>
        /// From app_health_state at 197 through app_heartbeat at 200, four consecutive members are
        /// Essential, including the GDPR notification and consent events.
        /// </summary>
        [RequiredPrivacy(PrivacyMode.Essential)]
        app_health_state = 197,
        [RequiredPrivacy(PrivacyMode.Essential)]
        gdpr_notification_pop = 198,
        [RequiredPrivacy(PrivacyMode.Essential)]
        gdpr_consent = 199,
        [RequiredPrivacy(PrivacyMode.Essential)]
        app_heartbeat = 200,
        extension_tray_selection = 201,
        extension_tray_clicked = 202,
        extension_tray_doubleclicked = 203,
        performance_monitor_missing_data = 204,
        performance_monitor_data_limit = 205,
        match_end = 206,
        game_process_detected = 207,
        /// <summary>
        /// cmp_view_manage, cmp_click_manage and cmp_turn_off (208–210) are Essential, as is
        /// cmp_click_privacy_manage at 221. cmp_purposes_management and cmp_accept_install_click
        /// (234–235) have no attribute.
        /// </summary>
        [RequiredPrivacy(PrivacyMode.Essential)]
        cmp_view_manage = 208,
        [RequiredPrivacy(PrivacyMode.Essential)]
        cmp_click_manage = 209,
        [RequiredPrivacy(PrivacyMode.Essential)]
        cmp_turn_off = 210,
        gpu_process_crashed = 211,
        ow_setting_auto_hotkey_unassigned = 212,
        extract_update_extension_error = 213,
        refer_friend_main = 214,
        refer_friend_inviter = 215,
        refer_friend_install = 216,
        refer_friend_qualified = 217,
        /// <summary>
        /// The run from ow_settings_alter_account at 218 to subscription_finished_successfully at
        /// 223 is the longest block of consecutive Essential members in the list.
        /// </summary>
        [RequiredPrivacy(PrivacyMode.Essential)]
        ow_settings_alter_account = 218,
        [RequiredPrivacy(PrivacyMode.Essential)]
        ow_settings_opt_out_data = 219,
        [RequiredPrivacy(PrivacyMode.Essential)]
        game_not_injected = 220,
        [RequiredPrivacy(PrivacyMode.Essential)]
        cmp_click_privacy_manage = 221,
        [RequiredPrivacy(PrivacyMode.Essential)]
        subscription_view = 222,
        [RequiredPrivacy(PrivacyMode.Essential)]
        subscription_finished_successfully = 223,
        setup_info_error = 224,
        leveldb_corruption = 225,
        ext_validation_load_error = 226,
        ext_validation_update_error = 227,
        ext_validation_runs_error = 228,
        ext_validation_load_res_error = 229,
        ext_validation_extract_error = 230,
        /// <summary>
        /// The misspelling in highlight_session_summery and ext_highlight_session_summery is part
        /// of the member names themselves, so name-based lookups need that exact spelling.
        /// </summary>
        highlight_session_summery = 231,
        ext_highlight_session_summery = 232,
        unhandled_exception_error_msg = 233,
        cmp_purposes_management = 234,
        cmp_accept_install_click = 235,
        ixnevia_not_defined_error = 236,
        /// <summary>
        /// The oopo_* events (237–242) follow a sequence of injection requested, rejected and
        /// error, then game-process crash, process crash and recover, each with its own number.
        /// </summary>
        oopo_injection_requested = 237,
        oopo_injection_rejected = 238,
        oopo_injection_error = 239,
        oopo_game_process_crash = 240,
        oopo_process_crash = 241,
        oopo_process_recover = 242,
        windows_insider_block_message = 243,
        close_ow_with_app_config = 244,
        updater_service_error = 245,
        fail_to_start_helper_process = 246,
        app_logs_uploaded = 247,
        owads_domain_filtering = 248,
        /// <summary>
        /// app_pulse at 249 is the last member with a privacy attribute; none of the members after
        /// it have one.
        /// </summary>
        [RequiredPrivacy(PrivacyMode.Essential)]
        app_pulse = 249,
        hashed_e_candidate = 250,
        extension_recovery = 251,
        overlay_coexistence = 252,
        client_download_data_file_error = 253,
        ow_sub_info = 254,
        fail_to_start_browser_process = 255,
        helper_elevation_blocked_by_admin_protection = 256,
        running_elevated_under_admin_protection = 257,
        pinned_content_delivery = 258,
        content_integrity_failure = 259,
        /// <summary>
        /// blocker_detected holds the highest value, 260. A new member that takes 261 extends the
        /// sequence without touching any existing number, whereas reusing a lower number would make
        /// two names share one value.
        /// </summary>
        blocker_detected = 260,
    }
}
