using System;
using System.Linq;
using System.ComponentModel;
using IxneVia.BL.Interfaces.ODKv2;

namespace IxneVia.BL.Interfaces.Enums
{
	/// <summary>
	/// Only Unknown is pinned to -1; the rest count on from 0, so NeverBeenFriend = 0 and Friend =
	/// 3. An unset field holds NeverBeenFriend, not Unknown.
	/// </summary>
	public enum eBuddyStatus
	{
		Unknown = -1,
		NeverBeenFriend,
		DeletedFriend,
		PendingAuthorization,
		Friend,
		Accepted = Friend
	}

	/// <summary>
	/// Unknown is -1, so an unset field holds Sending (0), not Unknown.
	/// </summary>
	public enum eChatMessageStatus
	{
		Unknown = -1,
		Sending,
		Sent,
		Received,
		Read,
		Typing = 4,
		Pending = Sending,
		Succeeded = Sent,
		ReceivedAndRead = Read,
		cmsSeen = Read
	}

	/// <summary>
	/// Failure bits can be OR-ed together, e.g. InvalidUsername | InvalidPassword = 40. Other is 0
	/// and cannot be found by masking, so compare it for equality. Bit 128 has no member, and
	/// Passed sits at 256.
	/// </summary>
	[Flags]
	public enum eClientRegistrationResult
	{
		Other = 0,
		RetypePasswordFailure = 1,
		InvalidEmailAddress = 2,
		EulaNotAgreed = 4,
		InvalidUsername = 8,
		InvalidUsernameLength = 16, // 0x00000010
		InvalidPassword = 32, // 0x00000020
		InvalidPasswordLength = 64, // 0x00000040
		Passed = 256 // 0x00000100
	}

	/// <summary>
	/// Settings combine by OR, e.g. ShowInSettings | AutoConnect = 3.
	/// </summary>
	[Flags]
	public enum eAccountServiceFlags
	{
		None = 0,
		ShowInSettings = 1,
		AutoConnect = 2,
		HashedPassword = 4,
		AutoLogin = 8,
		SupportsReconnection = 16,
		AllowLogin = 32,
		AllowLogout = 64,
		SupportsShareOnFinish = 128,
		SupportsIxneviaReplays = 256,
		HasCredentials = 512,
		AllowAuditing = 1024,
		ChatRooms = 2048,
		Connectable = 4096,
		IsUsingBackupQueue = 8192,
		IsUsingShareQueue = 16384,
		Postable = 32768,
		Publisher = 65536,
		SelfAuthentication = 131072,
		Share = 262144,
		StoreCredentials = 524288,
		SupportMood = 1048576,
		ViewBuddies = 2097152,
		allowBuddylistManagement = 4194304,
		supportsPassword = 8388608,
		HashPassword = HashedPassword,
		Login = AllowLogin,
		PostingAllowed = Postable,
		SupportAutoLogin = AutoLogin,
		SupportLogin = AllowLogin
	}

	/// <summary>
	/// Features combine by OR, e.g. SingleChat | GroupChat = 17.
	/// </summary>
	[Flags]
	public enum eIMServiceFeatures
	{
		None = 0,
		SingleChat = 1,
		Avatar = 2,
		MoodText = 4,
		MoodTextPromo = 8,
		GroupChat = 16,
		OnlineStatus = 32,
		CurrentyPlaying = 64,
		AddContacts = 128,
		ChatHistory = 256,
		ChatMiniConversationWindow = 512,
		ChatNotifications = 1024,
		ChatSignIn = 2048,
		PromoteIxnevia = 4096,
		SetMessage = 8192,
		ShowOnlineStatusWhileInTitleOnlyMode = 16384,
		autoLogin = 32768,
		proposeNewAccountCreation = 65536,
		BuddyIcons = Avatar,
		SupportsBuddiesAvatars = Avatar,
		SetStatus = OnlineStatus,
		SetStatusMessage = MoodText,
		moodText = MoodText,
		SupportsGroupChat = GroupChat,
		SupportsGroupChats = GroupChat
	}

	/// <summary>
	/// Values are implicit, from Skype = 0 to IxneviaChat = 8. Inserting a member renumbers every
	/// later one.
	/// </summary>
	public enum eIMServiceID
	{
		Skype,
		Steam,
		Facebook,
		XFire,
		GTalk,
		RaptrChat,
		YahooMessenger,
		Enjin,
		IxneviaChat,
		MultiIMService = 9,
		Ixnevia = IxneviaChat,
		ImIxnevia = IxneviaChat,
		Raptr = RaptrChat,
		Xfire = XFire,
		Yahoo = YahooMessenger,
		YahooMsgr = YahooMessenger,
		FBMsgr = Facebook
	}

	/// <summary>
	/// Unknown is 0, so it is what an unset field holds.
	/// </summary>
	public enum eOnlineStatus
	{
		Unknown,
		Offline,
		Online,
		Away,
		DepractedNotAvailable,
		DoNotDisturb,
		InGame,
		Busy = 7,
		Mobile = 8,
		Available = Online,
		AvailableMobile = Mobile,
		ONLINE = Online,
		OFFLINE = Offline,
		SkypeOffline = Offline,
		SteamOffline = Offline,
		Playing = InGame,
		SteamIamInGame = InGame
	}

	public enum ePurplizerServiceState
	{
		None,
		Connecting,
		Connected,
		FailedLogin,
		ConnectionException,
		Disconnecting,
		Disconnected,
		Error,
		LoggedIn = 8,
		LoggedOut,
		LoggedOutNormally,
		Registered,
		BillboardsAndStatsConnectedOnly,
		CredentialsAreInvalid,
		FirstConnectionAttempt,
		IdleNotLoggedIn,
		NoConnection,
		Offline,
		PurplizerDisconnected,
		PurplizerReady,
		ServerConnectionLost,
		UnstableConnection,
		UserNameRequired,
		UNDEFINED = None,
		AuthenticationFailed = FailedLogin,
		LoginFailed = FailedLogin
	}

	/// <summary>
	/// No member is 0, so an unset value has no name. Total is its own bit (1024), not the OR of
	/// the groups, which would be 31.
	/// </summary>
	[Flags]
	public enum eBubbliconGroups
	{
		ChatMessages = 1,
		SystemMessages = 2,
		FriendshipRequests = 4,
		NewsletterMessages = 8,
		IxneviaChatDockButtonMessages = 16,
		ChatRooms = 32,
		Fixed = 64,
		GuidanceLayers = 128,
		CynoZa = 256,
		PromoDockButtonsBubblicons = 512,
		Total = 1024,
		IMServicesBubblicons = 2048,
		Newsletter = NewsletterMessages
	}

	/// <summary>
	/// A bubblicon is something that's not many users know about.
	/// It allows the user to know that something important is going on, but doesn't require his attention or interupt what he's doing.
	/// The user needs to read and eventualy handle these bubblicons as they infrom the user of important event or information.
	/// <para/>
	/// A lot of information may reach the user from many different sources (in the case of Ixnevia, Facebook and Skype for example).
	/// <para/>
	/// This enum encapsulates all the major sources a message (and bubblicon) may reach the user from.
	/// </summary>
	public enum eBubbliconServiceID
	{
		/// <summary>
		/// Conversation between u. USer/user or User/group
		/// </summary>
		ChatMessages_Skype,
		/// <summary>
		/// Diglog and chat messages, from our hosted webservers
		/// </summary>
		ChatMessages_Steam,
		/// <summary>
		/// Diglog and chat messages, from our hosted webservers
		/// </summary>
		ChatMessages_XFire,
		/// <summary>
		/// Diglog and chat messages, from our hosted webservers
		/// </summary>
		ChatMessages_GTalk,
		/// <summary>
		/// Diglog and chat messages, when and if we get any from Facebook
		/// </summary>
		ChatMessages_Facebook,
		/// <summary>
		/// Diglog and chat messages, when and if we get any from Yahoo
		/// </summary>
		ChatMessages_YahooMessenger,
		/// <summary>
		/// Diglog and chat messages, from our hosted webservers and XMPP
		/// </summary>
		ChatMessages_Raptr,
		/// <summary>
		/// Diglog and chat messages, from our hosted webservers, Ixnevia-to-Ixnevia
		/// </summary>
		ChatMessages_Ixnevia,
		/// <summary>
		/// Ixnevia generated messages, can be silent installation notifications and ads
		/// </summary>
		FriendshipRequests_Ixnevia,
		IxneviaChatDockButtonMessages,
		/// <summary>
		/// Ixnevia generated messages, can be ad and other online content notifications
		/// </summary>
		SystemMessages_Ovewolf,
		/// <summary>
		/// MMO Square messages and notifications
		/// </summary>
		SystemMessages_MMORPG,
		SystemMessages_ROM,
		SystemMessages_AdKnowledge_CynoZa,
		/// <summary>
		/// newsletters and other messages from our mailing lists when and if they exist
		/// </summary>
		NewsletterMessages_CABAL,
		/// <summary>
		/// newsletters and other messages from our mailing lists when and if they exist
		/// </summary>
		NewsletterMessages_RoM,
		/// <summary>
		/// newsletters and other messages from our mailing lists when and if they exist.
		/// </summary>
		NewsletterMessages_WoT,
		NewsletterMessages_Webzen,
		NewsletterMessages_Aeria,
		Contacts = 19,
		ImIxnevia,
		IxneviaSignupGuidanceLayer,
		Level,
		MMORPGFreeGamesBubblicon,
		Mail,
		ROMBuyCashPromotion,
		VentriloChats,
		VideoOffers,
		VoiceMessages,
		Xp,
		FriendRequests,
		SkypeChats
	}

	public enum eMediaType
	{
		Video,
		Screenshot,
		Image = Screenshot
	}

	public enum eCaptureState
	{
		NoImage,
		CapturingImage,
		ImageCaptured,
		CaptureFailed,
		CapturingOriginalOverlay = 4,
		Idle = NoImage,
		Capturing = CapturingImage,
		CaptureReady = ImageCaptured
	}

	/// <summary>
	/// Names are lowercase extensions without the dot, so ToString() of mp4 gives "mp4". asf
	/// through wmv (0–15) are video extensions, bmp through xbm (16–25) are image extensions, and
	/// unknown is 26.
	/// </summary>
	public enum eFileType
	{
		asf,
		avi,
		flv,
		m4v,
		mkv,
		mov,
		mp4,
		mpe,
		mpeg,
		mpeg4,
		mpg,
		nsv,
		ogm,
		qt,
		vob,
		wmv,
		bmp,
		gif,
		jpg,
		png,
		psd,
		tiff,
		jp2,
		iff,
		wbmp,
		xbm,
		unknown
	}

	/// <summary>
	/// The different possible states of the Overapps IxneviaService.
	/// <para/>
	/// Affected by: The message server connectivity availability
	/// </summary>
	public enum eIxneviaServiceState
	{
		/// <summary>
		/// The service was just created. Nothing has been done yet.
		/// </summary>
		None,
		/// <summary>
		/// The phase of trying to register a new user.
		/// If the user registered successfuly, the service will change state back to Connecting and continue the process to login the user.
		/// Otherwise, it will stay here until exiting, because you can't retry registration.
		/// </summary>
		Registering,
		/// <summary>
		/// The phase of trying to connect to the server and login the user with his credentials.
		/// If the credentials are wrong, the state will go to Disconnected.
		/// If the credentials are correct and the login successful, it will change to Connected.
		/// </summary>
		Connecting,
		/// <summary>
		/// The service has successfuly logged on the user and is constantly monitoring the connection stability.
		/// If the connection fails somehow or the server forces the user out, it will change state to Disconnected.
		/// </summary>
		Connected,
		/// <summary>
		/// The service has initialized the user disconnection, and is maintaining the connection until it's closed. No user activity should be permitted.
		/// </summary>
		Disconnecting,
		/// <summary>
		/// The service has an offline copy of the last succesfull login from the last time you were logged in.
		/// It will retry to login automatically to the server. If succeeds, it will change state to Connected.
		/// </summary>
		Disconnected,
		UserDoesNotExist,
		LoginFailure,
		Error,
		DisconnectedFromService
	}

	public enum eTrayIconConfiguration
	{
		Default,
		ForceUpdate
	}

	public enum eButtonsIsDefaultMode
	{
		LeftButton,
		RightButton,
		None
	}

	/// <summary>
	/// Numbering starts at 1, so 0, the value of an unset field, has no name.
	/// </summary>
	public enum eDockButtonPositionState
	{
		DockRegularLeft = 1,
		DockRegularRight = 2,
		DockRegularTop = 3,
		DockExpanded = 4,
		WidgetsBank = 5,
		CasualLeftVertical = 6,
		Top = 7
	}

	/// <summary>
	/// The five positions run 1 to 5 from Top to Bottom. 0 has no name.
	/// </summary>
	public enum eDockButtonPositionInDockFiveState
	{
		Top = 1,
		Upper = 2,
		Center = 3,
		Lower = 4,
		Bottom = 5,
		BottomLeft = 6,
		BottomRight = 7
	}

	public enum eDockDockingState
	{
		Left,
		Right,
		Top
	}

	public enum eDockMouseOperatingMode
	{
		MouseOver,
		Click
	}

	public enum eChatRoomUIStatus
	{
		Hidden,
		Visible,
		Active
	}

	/// <summary>
	/// Only some values are pinned: Unplaced = 0, Routing = 1, 2 has no member, Failed = 3, Ringing
	/// = 4, InProgress = 5, and 6 has no member. Finished = 7 and the rest count on to RemoteHold =
	/// 13.
	/// </summary>
	public enum eVoiceCallStatus
	{
		Unknown = -1,
		Unplaced,
		Routing,
		Failed = 3,
		Ringing,
		InProgress,
		Finished = 7,
		Missed,
		Refused,
		Busy,
		Cancelled,
		LocalHold,
		RemoteHold,
		Calling = 14,
		Connecting = 15,
		CallSent = 16
	}

	public enum eCallEventType
	{
		Unkonwn = 0,
		IncomingGroupCall = 1,
		IncomingGroupCallAnswered = 2,
		IncomingGroupCallCancelled = 3,
		IncomingCall = 4,
		IncomingCallAnswered = 5,
		IncomingCallCancelled = 6,
		CallResuming = 7,
		CallOnHold = 8,
		CallFailed = 9,
		CallConnecting = 10,
		CallInProgress = 11,
		CallInProgressTerminated = 12,
		Added = 13,
		CallHangUp = 14,
		Ended = 15,
		Incoming = 16,
		IncomingCallDeclined = 17,
		IncomingP2P = 18,
		JoinedConference = 19,
		JoinedP2P = 20,
		MissedConference = 21,
		MissedP2P = 22,
		OutgoingStarted = 23,
		Removed = 24,
		AudioStatus = 25,
		CallEndedByLocal = 26,
		CallEndedByRemote = 27,
		CallNotEstablishedByRemote = 28,
		CallQualityChanged = 29,
		CallStarted = 30,
		CallStatus = 31,
		CapturingJoined = 32,
		CapturingLeaved = 33,
		GameCrushJoined = 34,
		GameCrushLeaved = 35,
		LocalScreenshareReady = 36,
		MemberChanged = 37,
		MemberVideoChanged = 38,
		Members = 39,
		MissedCall = 40,
		NumMembers = 41,
		ParticipantJoinedCallFromAnotherEndpoint = 42,
		QualityStat = 43,
		RingTone = 44,
		ScreenShare = 45,
		ShareVideoQualityChanged = 46,
		TransferTarget = 47,
		Default = Unkonwn,
		Connecting = CallConnecting,
		CanceledIncomingCall = IncomingCallCancelled,
		IncomingCallGroupAnswered = IncomingGroupCallAnswered
	}

	public enum eInstallState
	{
		NotInstalled,
		Installing,
		Installed,
		Removing,
		Removed,
		Updating,
		Hidden = 6,
		InIdleTimeInstall = 7,
		UpdateAvailable = 8,
		AboutToBeRemoved = 9,
		Uninstalled = Removed,
		Uninstalling = Removing,
		eInstallState_Installed = 10,
		eInstallState_NotInstalled = 11,
		eInstallState_ProcessingInstall = 12,
		eInstallState_ProcessingUninstall = 13,
		eInstallState_Uninstalled = 14
	}

	public enum ePromoLayerDisplayTriggerType
	{
		None,
		InGame,
		Const_WhenNoGameIsPlaying = 2,
		Const_WhenGameIsPlaying = InGame
	}

	public enum eGuidanceLayerHintID
	{
		DockCustomize = 0,
		MusicPlayerInitialShow = 1
	}

	/// <summary>
	/// The composites are Apps = 3, Games = 12, Post = 21 and Engagmenet = 42; TeamSpeak has none.
	/// A value equal to a composite prints as its name, so Apps_Engagement |
	/// Apps_PostSilentInstallation prints "Apps". To test membership use (value &amp; Post) != 0;
	/// equality with Post matches only when all three bits are set.
	/// </summary>
	[Flags]
	public enum eGuidanceNotificationType
	{
		None = 0,
		Apps_PostSilentInstallation = 1,
		Apps_Engagement = 2,
		Games_PostSilentInstallation = 4,
		Games_Engagement = 8,
		TeamSpeak_PostSilentInstallation = 16,
		TeamSpeak_Engagement = 32,
		Apps = Apps_Engagement | Apps_PostSilentInstallation,
		Games = Games_Engagement | Games_PostSilentInstallation,
		Post = Apps_PostSilentInstallation | Games_PostSilentInstallation | TeamSpeak_PostSilentInstallation,
		Engagmenet = Apps_Engagement | Games_Engagement | TeamSpeak_Engagement
	}

	public enum ePromoLayerMessageStatus
	{
		DownloadingRelatedContent,
		ReadyToDisplayBubblicon,
		ReadyForDisplay,
		CurrentlyDisplayed,
		Obsolete,
		Closed = 5,
		PendingPreCache = DownloadingRelatedContent,
		ReadyForDisplayWithBubbliconPendingDisplay = ReadyToDisplayBubblicon,
		Displayed = CurrentlyDisplayed
	}

	public enum ePromoLayerPromoType
	{
		BrowserGame
	}

	public enum ePromoLayerViewTargetType
	{
		None,
		InWindow_Large,
		InWindow_Small,
		InWindow_Specific,
		InWindow_All,
		internal_window,
		WindowPromotions,
		AppStore,
		Const_WindowBackground,
		Const_ToolTip,
		Const_WindowDock
	}

	public enum eViewLoginState
	{
		ReadyForInput,
		InProgress,
		Error_WrongCredentials,
		Error_GeneralLoginFailure,
		Success,
		Ixnevia_ServiceUnavailable,
		Steam_AuthorizationRequired,
		Steam_AuthorizationFailed,
		Steam_AlreadyLoggedInElsewhere,
		Steam_ServiceUnavailable,
		Google_WrongCredentilsOrNoYouTubeAccount,
		AccountAuthorized,
		Authorizing,
		ConnectingToIxneviaChat,
		ConnectionError,
		ConnectionToNetworkLost,
		EnteringLoginCredentials,
		FaultyUserNameOrPassword,
		FeedsList,
		FirstView,
		InLoggingProcess,
		InvalidCMSUserCode,
		InvalidLogin,
		InvalidSteamAuthorizationCode,
		InvalidUserNameOrPassword,
		InvalidUsernameOrPasswordMessage,
		LoggedIn,
		LoggedOut,
		LogoutSuccesful,
		NoIxneviaConnectionMessage,
		NotLoggedIn,
		PreloaderOrNoPosts,
		ReadyForNewInput,
		ServiceDown,
		ServiceUp,
		StartLogin,
		SteamIsRunning,
		TryingFirstConnection,
		TryingReconnect,
		UnexpectedIxneviaChatErrorMessage,
		UserNotAuthorized
	}

	public enum eViewStates
	{
		Login,
		Signup,
		Loading,
		Operational,
		UsingIxneviaPromo,
		Other,
		AccountLogIn,
		AttachingToService,
		BuddyList,
		Connected,
		Disconnected,
		EditOrDisplay,
		IMView,
		LoginViewState,
		NormalView,
		OnlyDisplay,
		PromoSwitching,
		PromoView,
		ViewingState
	}

	/// <summary>
	/// Starting (6) and Stopping (7) come after Failed, so numeric order does not follow the
	/// recording sequence. Do not compare these values with &lt; or &gt;.
	/// </summary>
	public enum eClientRecorderStatus
	{
		Idle,
		Start,
		Pause,
		Resume,
		Stopped,
		Failed,
		Starting,
		Stopping
	}

	public enum eClientEncoderStatus
	{
		Idle,
		Start,
		InProgress,
		Finished,
		Stopped,
		Failed
	}

	public enum eProgressState
	{
		Idle = 0,
		InProgress = 1,
		CompletedSuccesfully = 2,
		Failed = 3,
		Preparing = 4,
		New = Idle,
		Downloading = InProgress,
		OnProgress = InProgress,
		Complete = CompletedSuccesfully,
		Completed = CompletedSuccesfully
	}

	public enum eCSConnectionStatus
	{
		Unknown = 0,
		Offline = 1,
		Connecting = 2,
		Online = 3,
		Disconnecting = 4,
		connectedWithMapping = 5,
		// Other names the social services use for the same states.
		Connected = Online,
		connected = Online,
		Disconnected = Offline,
		NotConnected = Offline,
		ConnectingLogin = Connecting,
		ValidatingCredentials = Connecting,
		online = Online,
		offline = Offline,
		connecting = Connecting,
		disconnecting = Disconnecting,
		CONNECTED = Online,
		DISCONNECTED = Offline,
		DISCONNECTING = Disconnecting,
		ConnectedAsGuest = 6,
		Connection = 7,
		ConnectionError = 8,
		Reconnecting = 9,
		Loading = 10,
		CONNECTION_STATUS_CONNECTED = Online,
		NoConnection = Offline
	}

	public enum eGroupType
	{
		Unknown = -1,
		CustomGroup = 0,
		AllUsers = 1,
		AllFriends = 2,
		SkypeFriends = 3,
		SkypeOutFriends = 4,
		OnlineFriends = 5,
		PendingAuthorizationFriends = 6,
		RecentlyContactedUsers = 7,
		UsersWaitingMyAuthorization = 8,
		UsersAuthorizedByMe = 9,
		UsersBlockedByMe = 10,
		UngroupedFriends = 11,
		SharedGroup = 12,
		ProposedSharedGroup = 13
	}

	public enum eUploadingPictureStatus
	{
		Idle,
		UploadingPicture,
		ConnectionLost,
		None = Idle,
		Uploading = UploadingPicture
	}

	public enum eSteamServiceState
	{
		None,
		Initializing,
		Initialized,
		Connecting,
		Connected,
		HasLoginKey,
		FailedLogin,
		AuthorizationRequired,
		AuthorizationFailed,
		AlreadyLoggedInElseWhere,
		Disconnecting,
		Disconnected,
		Error,
		LoggedIn = 13,
		LoggingIn = 14,
		Failed = 15,
		WaitingForIMLogin = 16,
		InvalidSmsCode = 17,
		SteamIsRunning = 18,
		ReconnectingFromInternetLoss = 19,
		ConnectionToNetworkLost = 20,
		InvalidUsernameOrPassword = FailedLogin,
		FaultyUserNameOrPassword = FailedLogin,
		InvalidAuthorization = AuthorizationFailed,
		InvalidAuthorizationCode = AuthorizationFailed,
		Unauthorized = AuthorizationRequired,
		UsedFromOtherLocation = AlreadyLoggedInElseWhere,
		LoginStarted = Connecting,
		LoginInProgress = LoggingIn,
		LoggingOff = Disconnecting,
		Offline = Disconnected
	}

	public enum eGoogleServiceState
	{
		None,
		Connecting,
		Connected,
		ConnectingError,
		ConnectingError_InvalidCredentials,
		Disconnecting,
		Disconnected,
		Error,
		NetworkError = 8,
		Authorizing = 9,
		NotAuthorized = 10,
		PartialPrivacyPolicyApproval = 11,
		Init = None,
		NotBeenTried = None,
		ConnectionEstablished = Connected,
		AccountAuthorized = Connected,
		ConnectionFailed = ConnectingError,
		InvalidCreditianls = ConnectingError_InvalidCredentials,
		InvalidUserNameOrPassword = ConnectingError_InvalidCredentials
	}

	public enum eTwitterServiceState
	{
		None,
		Connecting,
		Connected,
		Disconnecting,
		Disconnected,
		Error
	}

	/// <summary>
	/// Bit 1 has no member, and NoOneLikeThisFeed is 0, so it cannot be found by masking.
	/// </summary>
	[Flags]
	public enum eFacebookFeedLikesState
	{
		NoOneLikeThisFeed = 0,
		LoggedInUserLike = 2,
		CloseFriendLikesIt = 4,
		MultipleFriendsLikesIt = 8,
		PeopleYouDontKnowLike = 16,
		Default = NoOneLikeThisFeed,
		YouLike = LoggedInUserLike,
		FriendLike = CloseFriendLikesIt,
		YouAndFriendLike = LoggedInUserLike | CloseFriendLikesIt,
		YouAndPeopleYouDontKnowLike = LoggedInUserLike | PeopleYouDontKnowLike,
		FriendAndPeopleYouDontKnowLike = CloseFriendLikesIt | PeopleYouDontKnowLike,
		YouAndFriendAndPeopleYouDontKnowLike = LoggedInUserLike | CloseFriendLikesIt | PeopleYouDontKnowLike
	}

	public enum eUserStatus
	{
		Unknown = -1,
		Offline = 0,
		Online = 1,
		Away = 2,
		NotAvailable = 3,
		DoNotDisturb = 4,
		Invisible = 5,
		LoggedOut = 6,
		SkypeMe = 7
	}

	/// <summary>
	/// Idle is 0, and Talking | Muted = 3.
	/// </summary>
	[Flags]
	public enum eCallableStatuses
	{
		Idle = 0,
		Talking = 1,
		Muted = 2,
		Hearing = 4,
		TalkingPTT = 8
	}

	/// <summary>
	/// NotAvailable is 0, and Available | Transmitting = 3.
	/// </summary>
	[Flags]
	public enum eWebCamStatuses
	{
		NotAvailable = 0,
		Available = 1,
		Transmitting = 2,
		None = NotAvailable
	}

	/// <summary>
	/// The attach values lie below 10, with 5–7 and 9 unassigned. The client states run from 10 to
	/// 15.
	/// </summary>
	public enum eClientAttachmentStatus
	{
		AttachUnknown = -1,
		AttachSuccess = 0,
		AttachPendingAuthorization = 1,
		AttachRefused = 2,
		AttachNotAvailable = 3,
		AttachAvailable = 4,
		AttachDisconnected = 8,
		ClientNotInstalled = 10,
		ClientInstalled = 11,
		ClientNotRunning = 12,
		ClientLoading = 13,
		ClientRunning = 14,
		ClientVersionTooOld = 15,
		Attaching = 16,
		NOT_AVAILABLE = 17,
		Not_Attached = 18,
		Reattach = 19,
		Disable = 20,
		NONE = AttachUnknown,
		Unknown = AttachUnknown,
		Attached = AttachSuccess,
		Detached = AttachDisconnected,
		Attach_Not_Available = AttachNotAvailable,
		AttachUnavailable = AttachNotAvailable,
		Not_Running = ClientNotRunning,
		AttachLoading = ClientLoading,
		VERSION_MISMATCH = ClientVersionTooOld,
		SkypeVersionTooOld = ClientVersionTooOld
	}

	public enum eTeamSpeakAccountChannelStatus
	{
		EnteredChannel = 0,
		LeftChannel = 1,
		Entered = EnteredChannel,
		Left = LeftChannel
	}

	public enum eMessegeBoxIcon
	{
		None = 0,
		QuestionMark = 1,
		ExclamationMark = 2,
		Error = 3,
		ERROR = Error,
		Question = QuestionMark
	}

	public enum eMessegeBoxLogoIcon
	{
		None = 0,
		IxneviaDefaultLogo = 1,
		IxneviaWithGameController = 2
	}

	public enum eMessageBoxMessageContainerType
	{
		SpeechBubbleAndLogo,
		Simple,
		DefaultBorder = 2
	}

	public enum eAccountSex
	{
		Unknown = -1,
		Male = 0,
		Female = 1
	}

	/// <summary>
	/// Each value equals the number of networks, from NoSharing = 0 to SharingOnThreeNetworks = 3.
	/// </summary>
	public enum eButtonOpenSharingControlState
	{
		NoSharing,
		SharingOnOneNetwork,
		SharingOnTwoNetworks,
		SharingOnThreeNetworks
	}

	public enum eSocialNetwork
	{
		None,
		Facebook,
		Twitter,
		Youtube,
		MMORPG,
		Enjin,
		VKontakte,
		Neoseeker,
		Gfycat,
		Discord,
		Google,
		GoogleVideo,
		Reddit,
		Unknown,
		// Other spellings the callers use for the same networks.
		YouTube = Youtube,
		Mmorpg = MMORPG,
		VK = VKontakte
	}

	public enum eLogCategories
	{
		Settings,
		WindowsManager,
		Overlay,
		UpdatesManager,
		PartnersWebapps,
		UploadManager,
		FacebookService,
		PromoLayerManager,
		PromoLayer = PromoLayerManager
	}

	public enum eHotKeyBindingScope
	{
		Overlay,
		All,
		None,
		Localizing = 3,
		InGame = Overlay,
		General = All
	}

	/// <summary>
	/// None is -1 and the corners are 0–3, so an unset field holds TopLeftCorner.
	/// </summary>
	public enum eOverlayOnScreenLocation
	{
		None = -1,
		TopLeftCorner,
		TopRightCorner,
		BottomLeftCorner,
		BottomRightCorner
	}

	public enum eInGameControlMode
	{
		Automatic,
		Hotkey
	}

	public enum eCharGroup
	{
		AllChars = 0,
		AlphaNumeric = 1,
		NumericOnly = 2,
		PositiveNumericOnly = 3,
		AlphaOnly = 4
	}

	public enum eUpdateViewState
	{
		CheckingForUpdate,
		UpdateAvailableForDownload,
		UpdateAvailableForInstall,
		UpToDate,
		DownloadInProgress,
		NewerVersionInstalled,
		Error_CheckingForUpdatesFailed,
		Error_DownloadFailed,
		None = 8,
		UpdateAvilable = UpdateAvailableForDownload,
		UpdateIsBeingDownloaded = DownloadInProgress,
		ReadyForInstallation = UpdateAvailableForInstall,
		InstalledNewVersion = NewerVersionInstalled
	}

	public enum eMessegeBoxWindowStartupLocation
	{
		Manual,
		CenterScreen,
		CenterSelectedWindow = 2
	}

	public enum eMessegeBoxWindowStyle
	{
		StyleWindowDefault,
		StyleWindowMessageBoxBorderless,
		StyleWindowMessageBoxTouchControl
	}

	public enum eMessageBoxStyle
	{
		StyleCommonMessageBox,
		StyleTouchControlMessageBox
	}

	[Flags]
	[InjectedName("WindowDragEdge")]
	public enum eWindowDragEdge
	{
		None = 0,
		Left = 1,
		Right = 2,
		Top = 4,
		Bottom = 8,
		/// <summary>
		/// Each corner is the OR of two edges: TopLeft = 4 | 1 = 5, and BottomRight = 8 | 2 = 10.
		/// </summary>
		TopLeft = Top | Left, // 0x00000005
		TopRight = Top | Right, // 0x00000006
		BottomLeft = Bottom | Left, // 0x00000009
		BottomRight = Bottom | Right, // 0x0000000A
		/// <summary>
		/// Browsable(false) keeps Drag out of designer property lists. Its bit, 16, lies outside
		/// the four edge bits.
		/// </summary>
		[Browsable(false)]
		Drag = 16, // 0x00000010
	}

	public enum eWindowDragMode
	{
		BiDirectional,
		Horizontal,
		Vertical
	}

	public enum eWindowDragSource
	{
		None,
		TitleBar,
		CustomDragArea,
		CustomManualDragArea
	}

	public enum eWindowContentState
	{
		NormalState,
		InternetConnectionError,
		Login,
		GeneralError,
		Error = GeneralError,
		Main = NormalState,
		SignIn = Login
	}

	public enum eRectangleEdge
	{
		Left = 0,
		Top = 1,
		Right = 2,
		Bottom = 3
	}

	public enum eVideoStatus
	{
		Empty,
		Recording,
		Corrupted,
		Ready,
		Uploading
	}

	/// <summary>
	/// Numbering starts at 1, so 0 has no name.
	/// </summary>
	public enum eRecorderPanelsState
	{
		None = 1,
		Handle = 2,
		Ticker = 3
	}

	public enum eVisitUrlType
	{
		Redirect,
		linkVisit,
		typedVisit,
		REFRESH_URL,
		AUTO_COMPLETE_ACCEPT,
		TYPED_BY_USER = typedVisit,
		LINKED_ANCHOR = linkVisit
	}

	public enum eWebRequestStatus
	{
		Idle,
		Uploading,
		Finished,
		Error,
		Faild = Error,
		Success = Finished
	}

	public enum eCodec
	{
		None,
		avi,
		wmv
	}

	/// <summary>
	/// Values rise with quality, from LowestQuality = 0 to HighestQuality = 4.
	/// </summary>
	public enum eVideoCompressionRate
	{
		LowestQuality,
		LowQuality,
		MediumQuality,
		HighQuality,
		HighestQuality
	}

	/// <summary>
	/// Values do not rise with size: Original = 0, R1080p = 1 and R480p = 3.
	/// </summary>
	public enum eRecordingResolution
	{
		Original,
		R1080p,
		R720p,
		R480p,
		ERR_SOURCE = Original,
		ERR_1080P = R1080p,
		ERR_720P = R720p,
		ERR_480P = R480p
	}

	public enum eTeamSpeakState
	{
		Idle,
		Connecting,
		ConnectedToTeamSpeak,
		ConnectedToChannel,
		Disconnected,
		GeneralError,
		InvalidVersionConnectionError,
		PluginConnectionError,
		Connected = ConnectedToTeamSpeak,
		Connected_NoGameChat = ConnectedToTeamSpeak,
		Connected_WithGameChat = ConnectedToChannel,
		ConnectionError = GeneralError,
		ConnectionPluginError = PluginConnectionError
	}

	public enum eWindowExpansionState
	{
		Collapsed,
		Normal
	}

	public enum eRecorderFailureType
	{
		CannotRecordInDesktop,
		TimeLimitReached,
		CannotRecordInDX8Games,
		RecorderIsNotAavailable
	}

	/// <summary>
	/// Idle is 1, not 0, so an unset value has no name. States can be OR-ed together, e.g.
	/// SelectedToBeShared | Uploading = 6.
	/// </summary>
	[Flags]
	public enum eSharingStatus
	{
		Idle = 1,
		SelectedToBeShared = 2,
		Uploading = 4,
		LastUploadFailed = 8,
		SharedSuccessfully = 16,
		AlreadySharedByUser = 32,
		CanShareNow = 64,
		CronsoleTimedout = 128,
		DownloadFailed = 256,
		ProcessFailed = 512,
		ProcessSucceeded = 1024,
		UploadCanceled = 2048,
		UploadFailed = 4096,
		Inactive = Idle,
		InProgress = Uploading,
		Started = Uploading,
		Publish = Uploading,
		Failed = LastUploadFailed,
		FailedToShare = LastUploadFailed,
		Error = LastUploadFailed,
		Success = SharedSuccessfully,
		Succesfull = SharedSuccessfully,
		Completed = SharedSuccessfully,
		Published = SharedSuccessfully,
		Done = SharedSuccessfully,
		Finished = SharedSuccessfully
	}

	public enum eWindowCheckInsState
	{
		Full,
		Completed,
		Closed = 2,
		WantToCheckIn = Full,
		CheckinDone = Completed
	}

	public enum eColorSkinID
	{
		LightGray,
		DarkGray
	}
}
