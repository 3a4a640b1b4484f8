/*
 * Holds the fixed app id constants and sorts ids into component, built-in and self-uninstall-only
 * sets. The static constructor fills the component set with thirteen of the constants and the
 * built-in set with four, lower-casing each; many constants belong to neither set. The lookup
 * methods lower-case the given id before checking membership, so an id written in any letter case
 * matches. Nothing in this class adds to the sets after the static constructor, so the
 * classification stays fixed for the process.
 */
using System.Collections.Generic;

namespace Ixnevia.Extensions
{
    public static class Extensions
    {
        /// <summary>
        /// Each id constant is already written in lower case; only those added in the static
        /// constructor affect IsComponent or IsBuiltIn, and the rest serve only as named values.
        /// </summary>
        public const string kGEPUid = "ggfmakpbllghoepnmfelddbminamnbmfelbahfdp";
        public const string kLEPUid = "ecbhmmfmjonpojpbedhhhbjanafifbbcjofikdim";
        public const string kEGSUid = "nafihghfcpikebhfhdhljejkcifgbdahdhngepfb";
        public const string kAchievementRewards = "cmhjmacifnhhboffmobjofpejedkbnfolcgijhpc";
        public const string kTwitchUid = "oepmnephgakhodlemnladfmcnhfhbfdnbgolmcok";
        public const string kRHUDUid = "hffhbjnafafjnehejohpkfhjdenpifhihebpkhni";
        public const string kTeamSpeakSettingsUid = "lmkhofgknaclgcdplfkgcahdkdmomimaoklioonf";
        public const string kLogitechNotificationsAppUid = "ppaiglgpibpkjlhehhniafinfcghpfifimollnio";
        public const string kIxnevia = "ixnevia";
        public const string kExclusiveModeBackgroundAppId = "pmecpbelmicelkhhcdlonffhgoclgcdbfgmdfhag";
        public const string kGameSettingsExplorer = "ljleaikfgnejkbjbigcdehloimljemnhehlfkebg";
        public const string kIxneviaSupportApp = "piodpklmkmghphlgebfnglkcgfmgddmbdgomgfao";
        public const string kIxneviaSupportWidget = "geajlfbgmkaklkojofefpgnnjcceibhakfjhfefk";
        public const string kIxneviaRemoteConfigurations = "ppagiehdogdjlomggmoejfamedbjggdggnjbilhe";
        public const string kIxneviaPrivacyControlPanelApp = "phjnjeaegllnfpojmpfepdhpdcpfoepebcniidjp";
        public const string kIxneviaSettingsAppUid = "bebanicmemnmpcomjjlnjkeionhgkkdgfdocgdam";
        public const string kIxneviaNotificationsUid = "oldfhfbggeglgjgenidckaneodejpjkaggklojma";
        public const string kGPOUid = "cccgaknkmciakiacadiefgpmbcgboopeohekmigg";
        public const string kEventsSimulatorUid = "nhmkaollkcmjiecdnnjmgfifjgkfegkljnjjbipp";
        public const string kStoreUid = "ojgnfnbjckbpfaciphphehonokbggjhpnnoafack";
        public const string kOWOBSUid = "ncfplpkmiejjaklknfnkgcpapnhkggmlcppckhcb";
        public const string kReferAFriendUid = "midihkloolidnegokmecmcdepinaidpmbpgpncek";
        public const string kStanza = "abjicpckdpkadpjphboblngcmnbdjbgefpjflpja";

        /// <summary>
        /// A group name rather than an app id, unlike the constants around it.
        /// </summary>
        public const string kDefaultExtensionsGroupTeamSpeak = "teamspeak";
        public const string kTeamSpeakUid = "jnabojaampcpfclojlbildognlnebnhfhibiielh";
        public const string kCalculatorUid = "locaglkdehlbijgkcmejdmjbdhibknmknnkknfcf";
        public const string kAlarmClockUid = "pgohpgeckmkcnmnkpjgdjdlhmefopdopnhcnllfe";
        public const string kFacebookWebAppUid = "hpdhmnlhpopmgnelabncfdcdjmheadngeamapkhd";
        public const string kTwitterUid = "nmnhbcdlaikhhplofmnadgjhokliacnpcpmjbhbj";
        public const string kEightTracksUid = "cikmooajmbkmclnjlcphoekbdoloeaaoojimoflf";
        public const string kVideoCaptureUid = "lnhebboianabbebhnpoodokcdcnmikacoeijpjfe";
        public const string kMusicPlayerUid = "lmmeghkppjekmhehmfdigfjaagnoolikgicaodim";
        public const string kOldMusicPlayerUid = "hbldcjbmnmmlfdcmnelgpfgbhjfchkfbpbjiifjp";
        public const string kNotepadUid = "nhgemogbdkljmfkhmghfikljihjkdeogjiadmhmb";
        public const string kGmailUid = "iighjfalpgednmflhnefmogncmaafgaddchbadgn";
        public const string kGooglePlusUid = "gphodffjnplojfigjjffnbbpjpcpdpfiimfpfacl";
        public const string kYouTubeUid = "mdelnbcocknmpmhnljfbkacgamflhbiihkoloocd";
        public const string kYahooMessengerUid = "emokficlajnchpkacabnhhjldoakmbdabppoeeme";
        public const string kBrowserUid = "jgbnfkaeklillfmfafgkodhlcnfdgkmjmjngaaof";
        public const string kIrcUid = "faaocmciajgmffjehabepkbpagpcfchnabibcnof";
        public const string kGTalkUid = "ddldopbhkfcfooplfhjfcppflnfanaedbmkpkhni";
        public const string kFacebookChatUid = "nbgfnielhmlfehfboehhchaboejhgdkcjmkmomhm";
        public const string kSteamUid = "cmaoeodhdocfndbegdhigemkmcccnampbieccfak";
        public const string kRaptrChatUid = "odhebjkekfihlkefmelbfbkaifhmnllaaddjblmp";
        public const string kIxneviaChatUid = "lbelkhgffoedffcamifhhgglceiibjdddpbbgcnj";
        public const string kIxneviaAppstoreDockButtonUid = "aikamiijfggkimenlkhgnkpmofhimhnakmippaco";
        public const string kGameSummaryLauncherUid = "flkgdpkkjcoapbgmgpidhepajgkhckpgpibmlclb";

        public const string kOPKCachedFileName = "app.opk";
        
        /// <summary>
        /// Component ids, stored lower-cased and filled only by the static constructor.
        /// </summary>
        private static HashSet<string> _components = new HashSet<string>();
        /// <summary>
        /// Built-in app ids, stored lower-cased in the same way.
        /// </summary>
        private static HashSet<string> _builtInApps = new HashSet<string>();

        public static bool IsComponent(string extensionId)
        {
            // The id is lower-cased before lookup, so "ABC" and "abc" find the same entry; a null
            // id throws NullReferenceException from ToLower, because no null check is made here.
            return _components.Contains(extensionId.ToLower());
        }

        public static bool IsBuiltIn(string extensionId)
        {
            // Same rule as IsComponent: matching ignores the input's letter case and a null id
            // throws. A component id returns false here, because the two sets as filled share no
            // id.
            return _builtInApps.Contains(extensionId.ToLower());
        }

        /// <summary>
        /// Returns the set itself rather than a copy, yielding the four lower-cased built-in ids.
        /// </summary>
        public static IEnumerable<string> BuiltInAppIds => _builtInApps;

        /// <summary>
        /// Apps that may only be uninstalled by themselves (they approve their own removal). No
        /// app id is listed here yet, so the set is empty until one is added.
        /// </summary>
        private static HashSet<string> _selfUninstallApps = new HashSet<string>();

        /// <summary>
        /// Also the set itself, so it yields exactly what IsSelfUninstallOnly checks against.
        /// </summary>
        public static IEnumerable<string> SelfUninstallAppIds => _selfUninstallApps;

        /// <summary>
        /// Compared lower-cased like IsComponent; a null or empty id is not self-uninstalling.
        /// </summary>
        public static bool IsSelfUninstallOnly(this string extensionId)
        {
            // Declared as an extension method, so it can be called as id.IsSelfUninstallOnly().
            // The null check runs before ToLower, so a null id returns false here instead of
            // throwing as it does in the two lookups above.
            return !string.IsNullOrEmpty(extensionId) && _selfUninstallApps.Contains(extensionId.ToLower());
        }

        /// <summary>
        /// Runs once, before the first use of any static member. Calling ToLower keeps the stored
        /// entries in the same form the lookups produce, even if a constant were written with
        /// capitals.
        /// </summary>
        static Extensions()
        {
            _components.Add(kGEPUid.ToLower());
            _components.Add(kLEPUid.ToLower());
            _components.Add(kAchievementRewards.ToLower());
            _components.Add(kExclusiveModeBackgroundAppId.ToLower());
            _components.Add(kIxneviaAppstoreDockButtonUid.ToLower());
            _components.Add(kIxneviaSettingsAppUid.ToLower());
            _components.Add(kIxneviaRemoteConfigurations.ToLower());
            _components.Add(kIxneviaNotificationsUid.ToLower());
            _components.Add(kReferAFriendUid.ToLower());
            _components.Add(kGPOUid.ToLower());
            _components.Add(kLogitechNotificationsAppUid.ToLower());
            _components.Add(kMusicPlayerUid.ToLower());
            _components.Add(kTeamSpeakSettingsUid.ToLower());
            
            // Built-in ids are kept apart from components; an id added to both sets would answer
            // true to both lookups.
            _builtInApps.Add(kTeamSpeakUid.ToLower());
            _builtInApps.Add(kVideoCaptureUid.ToLower());
            _builtInApps.Add(kBrowserUid.ToLower());
            _builtInApps.Add(kTwitchUid.ToLower());
        }
    }
}
