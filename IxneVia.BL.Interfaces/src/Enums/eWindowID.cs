/*
 * Gives every window and dialog the client can open a numeric id, and lists the maximize states a
 * window can be in. Each id has an explicit integer, so a value stays fixed however the entries
 * are ordered. Several later names are aliases that share a value with an earlier id rather than
 * naming new windows. Because aliases share values, a switch over eWindowID cannot list both names
 * of one pair as case labels, and a dictionary keyed by this enum treats both names as one key.
 */
namespace IxneVia.BL.Interfaces.Enums
{
    public enum eWindowID
    {
        /// <summary>
        /// None is 0, so an unassigned eWindowID field or default(eWindowID) reads as None rather
        /// than as any real window.
        /// </summary>
        None = 0,
        WindowBugReport = 1,
        WindowCrashMessage = 2,

        /// <summary>
        /// Ids 3 through 24 are message boxes tied to one situation each; the generic Confirm,
        /// Alert and Prompt kinds follow at 25 to 27.
        /// </summary>
        WindowMessageBox_OverlayInActive = 3,
        WindowMessageBox_FolderPickerUnauthorizedAccess = 4,
        WindowMessageBox_FacebookCantConnectInGame = 5,
        WindowMessageBox_SkypeCantCallMoreThanFourBuddies = 6,
        WindowMessageBox_WebCamAuthorizationRequest = 7,
        WindowMessageBox_ExternalServicePrivacyMessage = 8,
        WindowMessageBox_InvalidDPIMessage = 9,
        WindowMessageBox_Youtubecrash = 10,
        WindowMessageBox_AdminiPrivilegesMessage = 11,
        WindowMessageBox_TestingPlatformMessage = 12,
        WindowMessageBox_BlacklistWhileInjection = 13,
        WindowMessageBox_HotKeyChangeWhileInjection = 14,
        WindowMessageBox_MusicPlayerWMPTooOldMessage = 15,
        WindowMessageBox_ForcedUpdateMessage = 16,
        WindowMessageBox_AppCannotBeInstalledOnCurrentVersion = 17,
        WindowMessageBox_LaunchingGameWhileInGame = 18,
        WindowMessageBox_UnsupportedOS = 19,
        WindowMessageBox_LaunchingGameIndication = 20,
        WindowMessageBox_CertificateError = 21,
        WindowMessageBox_MemoryLeakRestart = 22,
        WindowMessageBox_TouchControl_GameLaunchError = 23,
        WindowMessageBox_TouchControl_TrialTimeOver = 24,

        WindowMessageBox_Confirm = 25,
        WindowMessageBox_Alert = 26,
        WindowMessageBox_Prompt = 27,

        /// <summary>
        /// Numbering resumes at 28 with another situation-specific box placed after the generic
        /// kinds, so up to 150 the ids follow the order of appearance, not grouping by prefix.
        /// </summary>
        WindowMessageBox_InjectionFailureHooksReboot = 28,
        /// <summary>
        /// From 29 on, most ids carry the WindowWebAppGeneric_ prefix, with other windows mixed in:
        /// 37, 42, 72, 73, 82 and 83, the login ids 94 to 96 and the authorization ids 100 to 102.
        /// </summary>
        WindowWebAppGeneric_AeriaAPRecharge = 29,
        WindowWebAppGeneric_AeriaEarnAPs = 30,
        WindowWebAppGeneric_AeriaFacebook = 31,
        WindowWebAppGeneric_AeriaItemMall = 32,
        WindowWebAppGeneric_AeriaSupport = 33,
        WindowWebAppGeneric_CABAL = 34,
        WindowWebAppGeneric_CABALCash = 35,
        WindowWebAppGeneric_FacebookWebapp = 36,
        WindowGameCrush = 37,
        WindowWebAppGeneric_eGAM3Rs = 38,
        WindowWebAppGeneric_GamesCoIl = 39,
        WindowWebAppGeneric_GameSpot = 40,
        WindowWebAppGeneric_Gmail = 41,
        WindowCynoZaForums = 42,
        WindowWebAppGeneric_CynoZa = 43,
        WindowWebAppGeneric_IGN = 44,
        WindowWebAppGeneric_Meebo = 45,
        WindowWebAppGeneric_MmoBomb = 46,
        WindowWebAppGeneric_MmoCrunch = 47,
        WindowWebAppGeneric_MMORPG = 48,
        WindowWebAppGeneric_MySpace = 49,
        WindowWebAppGeneric_NTreevRecharge = 50,
        WindowWebAppGeneric_NTreevSupport = 51,
        WindowWebAppGeneric_Orkut = 52,
        WindowWebAppGeneric_Outspark = 53,
        WindowWebAppGeneric_RoMEUCashShop = 54,
        WindowWebAppGeneric_RoMEUDatabase = 55,
        WindowWebAppGeneric_RoMEUForum = 56,
        WindowWebAppGeneric_RoMEUSupport = 57,
        WindowWebAppGeneric_RoMEUWebsite = 58,
        WindowWebAppGeneric_RoMUSCashShop = 59,
        WindowWebAppGeneric_RoMUSDatabase = 60,
        WindowWebAppGeneric_RoMUSForum = 61,
        WindowWebAppGeneric_RoMUSSupport = 62,
        WindowWebAppGeneric_RoMUSWebsite = 63,
        WindowWebAppGeneric_TGN = 64,
        WindowWebAppGeneric_Twitter = 65,
        WindowWebAppGeneric_WorldOfTanksEUSupprt = 66,
        WindowWebAppGeneric_WorldOfTanksEUTankopedia = 67,
        WindowWebAppGeneric_WorldOfTanksRUSupprt = 68,
        WindowWebAppGeneric_WorldOfTanksRUTankopedia = 69,
        WindowWebAppGeneric_WorldOfTanksUSSupprt = 70,
        WindowWebAppGeneric_WorldOfTanksUSTankopedia = 71,
        WindowYouTube = 72,
        WindowAddGame = 73,
        WindowWebAppGeneric_YahooMail = 74,
        WindowWebAppGeneric_NuuvemShop = 75,
        WindowWebAppGeneric_RoMRUCashShop = 76,
        WindowWebAppGeneric_RoMRUSupport = 77,
        WindowWebAppGeneric_RoMRUForum = 78,
        WindowWebAppGeneric_RoMRUWebsite = 79,
        WindowWebAppGeneric_RoMRUFacebook = 80,
        WindowWebAppGeneric_RoMRUVkontakte = 81,
        WindowMMORPGFreeGames = 82,
        WindowAdKnowledge = 83,
        WindowWebAppGeneric_InfernumToken = 84,
        WindowWebAppGeneric_InfernumWebsite = 85,
        WindowWebAppGeneric_InfernumForum = 86,
        WindowWebAppGeneric_SkyrimForum = 87,
        WindowWebAppGeneric_WebzenWebsite = 88,
        WindowWebAppGeneric_WebzenACWebsite = 89,
        WindowWebAppGeneric_WebzenWCoins = 90,
        WindowWebAppGeneric_AliveInGamesWebsite = 91,
        WindowWebAppGeneric_AliveInGamesForum = 92,
        WindowWebAppGeneric_AliveInGamesFacebook = 93,
        WindowLogin_GoogleLogin = 94,
        WindowLogin_MMORPGLogin = 95,
        WindowLogin_EnjinLogin = 96,
        WindowWebAppGeneric_MicroVoltsWebsite = 97,
        WindowWebAppGeneric_MicroVoltsClubHouse = 98,
        WindowWebAppGeneric_MicroVoltsShop = 99,
        WindowAuthorization_Facebook = 100,
        WindowAuthorization_VKontakte = 101,
        WindowAuthorization_Neoseeker = 102,
        WindowWebAppGeneric_Popup = 103,
        WindowWebAppGeneric_8Tracks = 104,
        WindowWebAppGeneric_Notepad = 105,
        WindowWebAppGeneric_Calculator = 106,
        WindowWebAppGeneric_IRC = 107,
        WindowWebAppGeneric_Grooveshark = 108,
        WindowWebAppGeneric_FaceOfMankindForum = 109,
        WindowWebAppGeneric_FaceOfMankindMarketplace = 110,
        WindowWebAppGeneric_FaceOfMankindSupport = 111,
        WindowWebAppGeneric_EGCabalWebsite = 112,
        WindowWebAppGeneric_EGCabalForum = 113,
        WindowWebAppGeneric_EGCabalShop = 114,
        WindowWebAppGeneric_GooglePlus = 115,
        WindowWebAppGeneric_Audition2Cash = 116,
        WindowWebAppGeneric_Audition2Support = 117,
        WindowWebAppGeneric_Audition2Forum = 118,
        WindowWebAppGeneric_Audition2Website = 119,
        WindowWebAppGeneric_Audition2VKontakte = 120,
        WindowWebAppGeneric_Audition2TV = 121,
        WindowWebAppGeneric_Audition2Facebook = 122,
        WindowWebAppGeneric_IWolfEditProfile = 123,
        WindowWebAppGeneric_IWolfSignatureAdmin = 124,
        WindowWebAppGeneric_MGTWebsite = 125,
        WindowWebAppGeneric_MGTForum = 126,
        WindowWebAppGeneric_MGTFacebook = 127,
        WindowWebAppGeneric_AsiaSoftVietnam9D = 128,
        WindowWebAppGeneric_AsiaSoftVietnamBBS = 129,
        WindowWebAppGeneric_AsiaSoftVietnamRefillCenter = 130,
        WindowWebAppGeneric_AsiaSoftVietnam9DFacebook = 131,
        WindowWebAppGeneric_AsiaSoftVietnamSupport = 132,
        WindowWebAppGeneric_AsiaSoftVietnamLiveSupport = 133,
        WindowWebAppGeneric_AsiaSoftThailandPlayPark = 134,
        WindowWebAppGeneric_AsiaSoftThailandBBS = 135,
        WindowWebAppGeneric_AsiaSoftThailandRefillCenter = 136,
        WindowWebAppGeneric_AsiaSoftThailandFacebook = 137,
        WindowWebAppGeneric_AsiaSoftThailandRadio = 138,
        WindowWebAppGeneric_AsiaSoftThailandLiveSupport = 139,
        WindowWebAppGeneric_AsiaSoftSGMLPlayPark = 140,
        WindowWebAppGeneric_AsiaSoftSGMLForums = 141,
        WindowWebAppGeneric_AsiaSoftSGMLRefillCenter = 142,
        WindowWebAppGeneric_AsiaSoftSGMLFacebook = 143,
        WindowWebAppGeneric_AsiaSoftSGMLSupport = 144,
        WindowWebAppGeneric_ClansterNetWebsite = 145,
        WindowWebAppGeneric_NeoseekerHelpApp = 146,
        WindowWebAppGeneric_NeoseekerForumsApp = 147,
        WindowWebAppGeneric_NeoseekerProfileApp = 148,
        WindowWebAppGeneric_NeoseekerWebsite = 149,
        /// <summary>
        /// The highest value is 164; code that sizes a table or checks a range by the largest id
        /// must follow any new entry.
        /// </summary>
        WindowWatermark = 150,

        // Names the built-in apps and windows use: the same windows as the ids above.
        Calculator = WindowWebAppGeneric_Calculator,
        /// <summary>
        /// Each alias here equals an existing id; for example EightTracks is 104, the same as
        /// WindowWebAppGeneric_8Tracks. Enum.GetValues returns such a value once per name, and
        /// ToString on 104 may give either name, so code that prints or parses ids must not depend
        /// on which name appears.
        /// </summary>
        EightTracks = WindowWebAppGeneric_8Tracks,
        Facebook = WindowWebAppGeneric_FacebookWebapp,
        GooglePlus = WindowWebAppGeneric_GooglePlus,
        IRC = WindowWebAppGeneric_IRC,
        Main_WebApp_Gmail = WindowWebAppGeneric_Gmail,
        Main_WebApp_YouTube = WindowYouTube,
        MessageBoxAppCannotBeInstalled = WindowMessageBox_AppCannotBeInstalledOnCurrentVersion,
        Notepad = WindowWebAppGeneric_Notepad,
        twitter = WindowWebAppGeneric_Twitter,
        WindowAccountLoginGoogle = WindowLogin_GoogleLogin,
        /// <summary>
        /// WindowGameMMORPGLogin and WindowLoginMMORPG both equal WindowLogin_MMORPGLogin (95), so
        /// three names map to the same window.
        /// </summary>
        WindowGameMMORPGLogin = WindowLogin_MMORPGLogin,
        WindowLoginMMORPG = WindowLogin_MMORPGLogin,

        /// <summary>
        /// New ids continue at 151, one past WindowWatermark (150). WindowID_Common_MessageBox on
        /// the next line aliases this value, so 151 has two names.
        /// </summary>
        WindowID_MessagesBox = 151,
        WindowID_Common_MessageBox = WindowID_MessagesBox,
        MainBrowser = 152,
        Settings = 153,
        ProfileManagment = 154,
        Signature = 155,
        WindowLogin = 156,
        IxneviaChatAccountSite = 157,
        FacebookBrowser = 158,
        RiftPlanarCharge_Enhanced = 159,
        RoM_CashBuy_CynoZa = 160,
        WildStar_Promotion = 161,
        WindowROMShopPromotion = 162,
        WindowRoMBuyCashPromotion = 163,
        WindowRoMBuyCashPromotionUK = 164,
    }

    /// <summary>
    /// Three window size states with values 0, 1 and 2. None is 0, so a window whose state was
    /// never set reads as None.
    /// </summary>
    public enum eWindowMaximizeState
    {
        None,
        SemiMaximized,
        FullyMaximized
    }
}
