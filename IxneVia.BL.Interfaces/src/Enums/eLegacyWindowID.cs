/*
 * Gives each legacy window a fixed integer identifier, running from 0 to 50 with no gaps or
 * repeats. Every member sets its value explicitly, so moving lines around changes no number, but
 * editing a value does.
 */
namespace IxneVia.BL.Interfaces.Enums
{
    /// <summary>
    /// Values are explicit and contiguous from 0 to 39. Renumbering changes what any stored or
    /// exchanged integer refers to. New entries belong after 39.
    /// </summary>
    public enum eLegacyWindowID
    {
        WindowBugReport                                         = 0,
        WindowCrashMessage                                      = 1,
        /// <summary>
        /// Message box windows take 2 through 17. The generic Confirm, Alert and Prompt boxes sit
        /// at 13 to 15, among the boxes tied to one situation.
        /// </summary>
        WindowMessageBox_OverlayInActive                        = 2,
        WindowMessageBox_FolderPickerUnauthorizedAccess         = 3,
        WindowMessageBox_TestingPlatformMessage                 = 4,
        WindowMessageBox_BlacklistWhileInjection                = 5,
        WindowMessageBox_HotKeyChangeWhileInjection             = 6,
        WindowMessageBox_ForcedUpdateMessage                    = 7,
        WindowMessageBox_AppCannotBeInstalledOnCurrentVersion   = 8,
        WindowMessageBox_LaunchingGameWhileInGame               = 9,
        WindowMessageBox_UnsupportedOS                          = 10,
        WindowMessageBox_CertificateError                       = 11,
        WindowMessageBox_MemoryLeakRestart                      = 12,
        WindowMessageBox_Confirm                                = 13,
        WindowMessageBox_Alert                                  = 14,
        WindowMessageBox_Prompt                                 = 15,
        WindowMessageBox_InjectionFailureHooksReboot            = 16,
        WindowMessageBox_ChangeChannelName                      = 17,
        /// <summary>
        /// Web app windows come in two runs, 18 to 21 here and 32 to 38 further down, so one range
        /// check cannot select them all.
        /// </summary>
        WindowWebAppGeneric_FacebookWebapp                      = 18,
        WindowWebAppGeneric_Gmail                               = 19,
        WindowWebAppGeneric_Twitter                             = 20,
        WindowWebAppGeneric_YouTube                             = 21,
        WindowAddGame                                           = 22,
        WindowAdKnowledge                                       = 23,
        WindowLogin_GoogleLogin                                 = 24,
        /// <summary>
        /// Authorization windows fill the block from 25 to 31 without a break.
        /// </summary>
        WindowAuthorization_Facebook                            = 25,
        WindowAuthorization_Discord                             = 26,
        WindowAuthorization_Gfycat                              = 27,
        WindowAuthorization_Twitter                             = 28,
        WindowAuthorization_VKontakte                           = 29,
        WindowAuthorization_YouTube                             = 30,
        WindowAuthorization_Reddit                              = 31,
        WindowWebAppGeneric_Popup                               = 32,
        WindowWebAppGeneric_8Tracks                             = 33,
        WindowWebAppGeneric_Notepad                             = 34,
        WindowWebAppGeneric_Calculator                          = 35,
        WindowWebAppGeneric_IRC                                 = 36,
        WindowWebAppGeneric_GooglePlus                          = 37,
        WindowWebAppGeneric_IWolfEditProfile                    = 38,
		WindowWatermark											= 39,
        /// <summary>
        /// Entries from 40 onward come after the watermark at 39.
        /// </summary>
        AuthWindow                                              = 40,
        /// <summary>
        /// eGfycatLogin (41) and GfycatLogin (46) are separate values, not aliases, so a switch can
        /// hold a case for each.
        /// </summary>
        eGfycatLogin                                            = 41,
        /// <summary>
        /// Discord_Auth_Window is 42 and WindowAuthorization_Discord is 26, so the two never
        /// compare equal.
        /// </summary>
        Discord_Auth_Window                                     = 42,
        YouTubeConnect                                          = 43,
        AppStoreNotificationWindow                              = 44,
        /// <summary>
        /// VKontakteAuthorization (45) and YouTubeConnect (43) likewise differ from the
        /// Authorization entries at 29 and 30.
        /// </summary>
        VKontakteAuthorization                                  = 45,
        GfycatLogin                                             = 46,
        MessageWindow                                           = 47,
        MessageWindowWithCapability                             = 48,
        scxAMS                                                  = 49,
        /// <summary>
        /// This is the highest value, 50, so the next entry would take 51 to keep the run without
        /// gaps.
        /// </summary>
        scxIxneviaTips                                          = 50
    }


}
