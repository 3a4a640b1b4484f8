/*
 * Holds the account state of one settings page: encrypted credential strings, auto-login flags,
 * remembered user names, chat status lines and a few markers. Each value is a
 * NotifiableSettingsProperty created once with a default and exposed through a getter with no
 * setter. Strings start empty and flags start false, so a fresh page reports no stored secret and
 * no automatic sign-in. The class adds no methods, and its constructor only hands the Dispatcher
 * and AppSettingsBase to SettingsPage, so any loading, saving or change handling comes from the
 * base and property types. Two declaration styles appear, a private field with an
 * expression-bodied getter and a get-only auto-property, and callers see the same result from
 * both.
 */
using System.Windows.Threading;
using IxneVia.BL.Interfaces.Framework.Settings;
using IxneVia.Client.CommonUtils.SharedFramework;

namespace IxneVia.Client.BL.Framework.Settings;

public class SettingsPageAccounts : SettingsPage
{
	/// <summary>
	/// Starts false on a fresh page, and nothing in this class sets it, so a true value can only
	/// come from code outside the class.
	/// </summary>
	private NotifiableSettingsProperty<bool> m_ReceivedCredentialsFromOldServer = new NotifiableSettingsProperty<bool>(defaultValue: false);

	/// <summary>
	/// Every Credentials_ string starts empty, and empty is its value until something is stored.
	/// The class only holds the stored text and does no encryption or decryption itself.
	/// </summary>
	private NotifiableSettingsProperty<string> m_Credentials_RedditEncryptedAccessToken = new NotifiableSettingsProperty<string>("");

	private NotifiableSettingsProperty<string> m_Credentials_YouTubeEncryptedAccessToken = new NotifiableSettingsProperty<string>("");

	private NotifiableSettingsProperty<string> m_Credentials_TwitterEncryptedAccessToken = new NotifiableSettingsProperty<string>("");

	private NotifiableSettingsProperty<string> m_Credentials_SteamEncyptedPassword = new NotifiableSettingsProperty<string>("");

	private NotifiableSettingsProperty<string> m_Credentials_GoogleEncryptedPassword = new NotifiableSettingsProperty<string>("");

	/// <summary>
	/// Facebook keeps two independent strings, a token and a password. Nothing here keeps them
	/// consistent, so clearing one leaves the other as it was.
	/// </summary>
	private NotifiableSettingsProperty<string> m_Credentials_FacebookEncryptedNewAccessToken = new NotifiableSettingsProperty<string>("");

	private NotifiableSettingsProperty<string> m_Credentials_FacebookEncryptedPassword = new NotifiableSettingsProperty<string>("");

	private NotifiableSettingsProperty<string> m_Credentials_DiscordEncryptedAccessToken = new NotifiableSettingsProperty<string>("");

	private NotifiableSettingsProperty<string> m_Credentials_GfycatEncryptedAccessToken = new NotifiableSettingsProperty<string>("");

	private NotifiableSettingsProperty<string> m_Credentials_vKontakteEncryptedAccessToken = new NotifiableSettingsProperty<string>("");

	/// <summary>
	/// The field is m_CredentialsIxneviaDev while the public getter is Credentials_IxneviaDev.
	/// Unlike its neighbours, it is a bool rather than a string.
	/// </summary>
	private NotifiableSettingsProperty<bool> m_CredentialsIxneviaDev = new NotifiableSettingsProperty<bool>(defaultValue: false);

	/// <summary>
	/// All auto-login choices default to off. Not every service with a token here has an auto-login
	/// flag; the IM helper's networks have theirs below.
	/// </summary>
	private NotifiableSettingsProperty<bool> m_AutoLogin_TwitterService = new NotifiableSettingsProperty<bool>(defaultValue: false);

	private NotifiableSettingsProperty<bool> m_AutoLogin_SteamService = new NotifiableSettingsProperty<bool>(defaultValue: false);

	private NotifiableSettingsProperty<bool> m_AutoLogin_GoogleService = new NotifiableSettingsProperty<bool>(defaultValue: false);

	private NotifiableSettingsProperty<bool> m_AutoLogin_FacebookService = new NotifiableSettingsProperty<bool>(defaultValue: false);

	private NotifiableSettingsProperty<bool> m_AutoLogin_VKontakteService = new NotifiableSettingsProperty<bool>(defaultValue: false);

	private NotifiableSettingsProperty<bool> m_AutoLogin_DiscordService = new NotifiableSettingsProperty<bool>(defaultValue: false);

	private NotifiableSettingsProperty<bool> m_AutoLogin_GfycatService = new NotifiableSettingsProperty<bool>(defaultValue: false);

	private NotifiableSettingsProperty<bool> m_AutoLogin_YouTubeService = new NotifiableSettingsProperty<bool>(defaultValue: false);

	private NotifiableSettingsProperty<bool> m_AutoLogin_RedditService = new NotifiableSettingsProperty<bool>(defaultValue: false);

	/// <summary>
	/// There are fewer login-user strings than service auto-login flags: Discord, Gfycat, YouTube
	/// and Reddit have an AutoLogin_ flag but no LoginUser_ string. Code pairing the two therefore
	/// cannot assume every service has both.
	/// </summary>
	private NotifiableSettingsProperty<string> m_LoginUser_SteamService = new NotifiableSettingsProperty<string>("");

	private NotifiableSettingsProperty<string> m_LoginUser_TwitterService = new NotifiableSettingsProperty<string>("");

	private NotifiableSettingsProperty<string> m_LoginUser_GoogleService = new NotifiableSettingsProperty<string>("");

	private NotifiableSettingsProperty<string> m_LoginUser_FacebookService = new NotifiableSettingsProperty<string>("");

	private NotifiableSettingsProperty<string> m_LoginUser_VKontakteService = new NotifiableSettingsProperty<string>("");

	private NotifiableSettingsProperty<string> m_LoginUser_YahooMessengerService = new NotifiableSettingsProperty<string>("");

	/// <summary>
	/// Initialised with string.Empty rather than the literal "", which is the same value, so this
	/// default matches the others.
	/// </summary>
	private NotifiableSettingsProperty<string> m_SteamService_AuthrizationCode = new NotifiableSettingsProperty<string>(string.Empty);

	/// <summary>
	/// Starts empty like the user names. Its name ties it to no single service in this class.
	/// </summary>
	private NotifiableSettingsProperty<string> m_LoginUser_ClientToken = new NotifiableSettingsProperty<string>("");

	/// <summary>
	/// Each getter returns the one object created by the field initializer, so every caller and
	/// binding refers to the same instance, and there is no setter to swap it.
	/// </summary>
	public NotifiableSettingsProperty<bool> ReceivedCredentialsFromOldServer => m_ReceivedCredentialsFromOldServer;

	public NotifiableSettingsProperty<string> Credentials_RedditEncryptedAccessToken => m_Credentials_RedditEncryptedAccessToken;

	public NotifiableSettingsProperty<string> Credentials_YouTubeEncryptedAccessToken => m_Credentials_YouTubeEncryptedAccessToken;

	public NotifiableSettingsProperty<string> Credentials_TwitterEncryptedAccessToken => m_Credentials_TwitterEncryptedAccessToken;

	public NotifiableSettingsProperty<string> Credentials_SteamEncyptedPassword => m_Credentials_SteamEncyptedPassword;

	public NotifiableSettingsProperty<string> Credentials_GoogleEncryptedPassword => m_Credentials_GoogleEncryptedPassword;

	public NotifiableSettingsProperty<string> Credentials_FacebookEncryptedNewAccessToken => m_Credentials_FacebookEncryptedNewAccessToken;

	public NotifiableSettingsProperty<string> Credentials_FacebookEncryptedPassword => m_Credentials_FacebookEncryptedPassword;

	public NotifiableSettingsProperty<string> Credentials_DiscordEncryptedAccessToken => m_Credentials_DiscordEncryptedAccessToken;

	public NotifiableSettingsProperty<string> Credentials_GfycatEncryptedAccessToken => m_Credentials_GfycatEncryptedAccessToken;

	public NotifiableSettingsProperty<string> Credentials_vKontakteEncryptedAccessToken => m_Credentials_vKontakteEncryptedAccessToken;

	public NotifiableSettingsProperty<bool> Credentials_IxneviaDev => m_CredentialsIxneviaDev;

	public NotifiableSettingsProperty<bool> AutoLogin_TwitterService => m_AutoLogin_TwitterService;

	public NotifiableSettingsProperty<bool> AutoLogin_SteamService => m_AutoLogin_SteamService;

	public NotifiableSettingsProperty<bool> AutoLogin_GoogleService => m_AutoLogin_GoogleService;

	public NotifiableSettingsProperty<bool> AutoLogin_FacebookService => m_AutoLogin_FacebookService;

	public NotifiableSettingsProperty<bool> AutoLogin_VKontakteService => m_AutoLogin_VKontakteService;

	public NotifiableSettingsProperty<bool> AutoLogin_DiscordService => m_AutoLogin_DiscordService;

	public NotifiableSettingsProperty<bool> AutoLogin_GfycatService => m_AutoLogin_GfycatService;

	public NotifiableSettingsProperty<bool> AutoLogin_YouTubeService => m_AutoLogin_YouTubeService;

	public NotifiableSettingsProperty<bool> AutoLogin_RedditService => m_AutoLogin_RedditService;

	public NotifiableSettingsProperty<string> LoginUser_SteamService => m_LoginUser_SteamService;

	public NotifiableSettingsProperty<string> LoginUser_TwitterService => m_LoginUser_TwitterService;

	public NotifiableSettingsProperty<string> LoginUser_GoogleService => m_LoginUser_GoogleService;

	public NotifiableSettingsProperty<string> LoginUser_FacebookService => m_LoginUser_FacebookService;

	public NotifiableSettingsProperty<string> LoginUser_VKontakteService => m_LoginUser_VKontakteService;

	public NotifiableSettingsProperty<string> LoginUser_YahooMessengerService => m_LoginUser_YahooMessengerService;

	public NotifiableSettingsProperty<string> SteamService_AuthrizationCode => m_SteamService_AuthrizationCode;

	public NotifiableSettingsProperty<string> LoginUser_ClientToken => m_LoginUser_ClientToken;

	/// <summary>
	/// The saved passwords and sign-in state of the chat networks and of the MMORPG site, stored
	/// like those above.
	/// </summary>
	public NotifiableSettingsProperty<string> Credentials_MMORPGEncyptedPassword { get; } = new NotifiableSettingsProperty<string>("");

	/// <summary>
	/// Chat passwords exist for GTalk, RaptrChat, XFire, YahooMessenger and IxneviaChat, but none
	/// is named for FacebookChat. MMORPG has a password here but no user, status or auto-login
	/// entry.
	/// </summary>
	public NotifiableSettingsProperty<string> Credentials_GTalkEncryptedPassword { get; } = new NotifiableSettingsProperty<string>("");

	public NotifiableSettingsProperty<string> Credentials_RaptrChatEncryptedPassword { get; } = new NotifiableSettingsProperty<string>("");

	public NotifiableSettingsProperty<string> Credentials_XFireEncryptedPassword { get; } = new NotifiableSettingsProperty<string>("");

	public NotifiableSettingsProperty<string> Credentials_YahooMessengerEncryptedPassword { get; } = new NotifiableSettingsProperty<string>("");

	public NotifiableSettingsProperty<string> Credentials_IxneviaChatEncryptedPassword { get; } = new NotifiableSettingsProperty<string>("");

	public NotifiableSettingsProperty<bool> AutoLogin_IxneviaChatService { get; } = new NotifiableSettingsProperty<bool>(defaultValue: false);

	/// <summary>
	/// This is separate from AutoLogin_IxneviaChatService. Both start false and nothing here ties
	/// them together, so a true auto-login flag can coexist with a recorded sign-out.
	/// </summary>
	public NotifiableSettingsProperty<bool> DidSignOut_IxneviaChatService { get; } = new NotifiableSettingsProperty<bool>(defaultValue: false);

	/// <summary>
	/// Another independent flag for the chat service, off by default and set only by outside code.
	/// </summary>
	public NotifiableSettingsProperty<bool> UpdateAllSocialInformation_IxneviaChatService { get; } = new NotifiableSettingsProperty<bool>(defaultValue: false);

	public NotifiableSettingsProperty<string> LoginUser_IxneviaChatService { get; } = new NotifiableSettingsProperty<string>("");

	/// <summary>
	/// Stored independently of LoginUser_IxneviaChatService, so setting one does not update the
	/// other, and both start empty.
	/// </summary>
	public NotifiableSettingsProperty<string> LoginUsernameOrEmail_IxneviaChatService { get; } = new NotifiableSettingsProperty<string>("");

	/// <summary>
	/// The plain mood text last set on each network of the IM helper, restored when it signs in
	/// again (AccountServiceManager.GetIMServiceStatusLine reads "StatusLine_" + ServiceName).
	/// </summary>
	public NotifiableSettingsProperty<string> StatusLine_IxneviaChatService { get; } = new NotifiableSettingsProperty<string>("");

	/// <summary>
	/// Each name must stay exactly "StatusLine_" followed by the network's ServiceName; otherwise
	/// the name built for the lookup would no longer match this property.
	/// </summary>
	public NotifiableSettingsProperty<string> StatusLine_FacebookChatService { get; } = new NotifiableSettingsProperty<string>("");

	public NotifiableSettingsProperty<string> StatusLine_GTalkService { get; } = new NotifiableSettingsProperty<string>("");

	public NotifiableSettingsProperty<string> StatusLine_YahooMessengerService { get; } = new NotifiableSettingsProperty<string>("");

	public NotifiableSettingsProperty<string> StatusLine_XFireService { get; } = new NotifiableSettingsProperty<string>("");

	public NotifiableSettingsProperty<string> StatusLine_RaptrChatService { get; } = new NotifiableSettingsProperty<string>("");

	/// <summary>
	/// The user each network of the IM helper signed in with and its auto sign-in
	/// (AccountServiceManager reads "LoginUser_" and "AutoLogin_" + ServiceName); Yahoo's user stands above.
	/// </summary>
	public NotifiableSettingsProperty<string> LoginUser_FacebookChatService { get; } = new NotifiableSettingsProperty<string>("");

	public NotifiableSettingsProperty<string> LoginUser_GTalkService { get; } = new NotifiableSettingsProperty<string>("");

	public NotifiableSettingsProperty<string> LoginUser_XFireService { get; } = new NotifiableSettingsProperty<string>("");

	public NotifiableSettingsProperty<string> LoginUser_RaptrChatService { get; } = new NotifiableSettingsProperty<string>("");

	/// <summary>
	/// Together with AutoLogin_IxneviaChatService above, every network that has a StatusLine_
	/// property also has an AutoLogin_ flag and a LoginUser_ string, so lookups built from
	/// ServiceName find all three.
	/// </summary>
	public NotifiableSettingsProperty<bool> AutoLogin_FacebookChatService { get; } = new NotifiableSettingsProperty<bool>(defaultValue: false);

	public NotifiableSettingsProperty<bool> AutoLogin_GTalkService { get; } = new NotifiableSettingsProperty<bool>(defaultValue: false);

	public NotifiableSettingsProperty<bool> AutoLogin_YahooMessengerService { get; } = new NotifiableSettingsProperty<bool>(defaultValue: false);

	public NotifiableSettingsProperty<bool> AutoLogin_XFireService { get; } = new NotifiableSettingsProperty<bool>(defaultValue: false);

	public NotifiableSettingsProperty<bool> AutoLogin_RaptrChatService { get; } = new NotifiableSettingsProperty<bool>(defaultValue: false);

	/// <summary>
	/// Passes both arguments straight to SettingsPage and adds no setup. C# runs field and
	/// auto-property initializers before the base constructor, so every property object already
	/// exists when SettingsPage's constructor runs.
	/// </summary>
	public SettingsPageAccounts(Dispatcher i_Dispatcher, AppSettingsBase i_AppSettingsBase)
		: base(i_Dispatcher, i_AppSettingsBase)
	{
	}
}
