/*
 * Runs a named-pipe server for the store process. Each incoming PipeMessageArgs becomes a
 * reflective call, on the WPF dispatcher thread, of a public method of this class with the same
 * name. Those public methods serve store, dock, friends, chat, apps, games, giveaways, login and
 * skins requests, and most reply through the static s_StoreCallback, passing back the callbackId
 * they received. RegisterEvents subscribes handlers to session, chat, games, extension and dock
 * events, and each handler pushes a matching notification through that same callback object. Some
 * requests finish later, in small handler classes or thread-pool work that keep the callbackId and
 * callback captured when the request arrived.
 */
using Newtonsoft.Json;
using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.Games;
using IxneVia.BL.Interfaces.EventArgs;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.BL.Interfaces.Service;
using IxneVia.BL.Interfaces.SharedClasses;
using IxneVia.Client.API;
using IxneVia.Client.CommonUtils.ClassExtensions;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Achievements;
using IxneVia.Client.BL.Actions;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.BL.IxneviaChatAdapters;
using IxneVia.Client.BL.IxneviaStoreAdapters;
using IxneVia.Client.BL.Utils;
using IxneVia.Client.Core.Actions;
using IxneVia.Client.Core.Controls;
using IxneVia.Client.Core.Data;
using IxneVia.Client.Core.Locales;
using IxneVia.Client.Core.Notifications;
using IxneVia.Client.Core.ODKv2;
using IxneVia.Client.Core.ViewModels;
using IxneVia.Client.Core.Windows;
using IxneVia.Client.Core.Windows.Dock;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.IxneviaAPI.DTOs;
using IxneVia.Client.CommonUtils.IxneviaAPI.DTOs.Marketplace;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.BL.Communication;
using Ixnevia.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;

namespace IxneVia.Client.Core.Managers
{
    /// <summary>
    /// One object implements every dock-side interface, so a method name sent over the pipe only
    /// has to exist as a public method of this class. Any public method added here becomes callable
    /// by the store through ClientOnReceiveMessage.
    /// </summary>
    public class DockStoreApiService : NamedPipeServer, IDockStoreAPI, IDockFriendsAPI, IDockChatAPI, IDockAppsAPI, IDockGamesAPI, IDockGiveawaysAPI, IDockLoginAPI, IDockSkinsAPI
    {
        /// <summary>
        /// Every member has an empty body. The constructor passes an instance of this type to
        /// InvokingProxy.Wrap together with this service, so any effect of calling s_StoreCallback
        /// comes from the object that Wrap returns, not from these bodies.
        /// </summary>
        class StoreCallbackHandler : MarshalByRefObject, IStoreCallbackAPI, IStoreFriendsCallbackAPI, IStoreChatCallbackAPI, IStoreAppsCallbackAPI, IStoreGamesCallbackAPI, IStoreGiveawaysCallbackAPI, IStoreLoginCallbackAPI, IStoreSkinsCallbackAPI
        {
            public void showStore(bool inGame, string origin, string section, string category) { }
            public void hideStore() { }
            public void minimizeStore() { }
            public void onInternetConnectionChanged(bool newState) { }
            public void onDockVisibilityChanged(bool dockVisibility) { }
            public void onStoreUpdated(string newVersion) { }
            public void pong() { }
            /// <summary>
            /// Methods that take a callbackId receive the id the store sent with its request, which
            /// lets the store pair each reply with its pending call.
            /// </summary>
            public void getDockVisibilityStatusCallback(long callbackId, bool isVisible) { }
            public void getWasDockEverIntroducedCallback(long callbackId, bool wasDockEverIntroduced) { }
            public void showDockWithIntroCallback(long callbackId) { }
            public void getReadyPromotionCallback(long callbackId, PromoMessageData result) { }
            public void getResourceCallback(long callbackId, Byte[] buffer, string mimeType) { }

            /// <summary>
            /// Members from here down to onIxneviaShutdown are unsolicited notifications; they
            /// carry no callbackId.
            /// </summary>
            public void onDockForegroundChanged(bool isInForeground) { }
            public void onStoreEnterGame(RunningGameData runningGameData) { }
            public void onStoreLeaveGame() { }
            public void onIxneviaShutdown() { }

            public void getPendingFriendshipRequestsCountSuccessCallback(long callbackId, int count) { }
            public void getPendingFriendshipRequestsCountErrorCallback(long callbackId, string errorMsg) { }
            public void getInterestingFriendsCountCallback(long callbackId, int count) { }
            public void onNewFriendshipRequest(string userDisplayName, string userId) { }
            public void onFriendStatusChanged(string userDisplayName, string userId, eOnlineStatus onlineStatus) { }
            public void onFriendStartedSomethingInteresting(string action, string gameName, string userDisplayName, string userId) { }
            public void onPendingFriendshipRequestsCountChanged(int count) { }
            public void onInterestingFriendsCountChanged(string action, int count) { }

            public void getUnreadMessagesCountSuccessCallback(long callbackId, int count) { }
            public void getUnreadMessagesCountErrorCallback(long callbackId, string errorMsg) { }
            public void onUnreadMessagesCountChanged(int count) { }
            public void onNewMessageArrived(string text, DateTime time, string userDisplayName, string userId, string serviceName) { }
            public void onChatConnectionStateChanged(eCSConnectionStatus connectionStatus) { }

            public void getAppStatusCallback(long callbackId, eInstallState installState) { }
            public void onActionSuccessfulCallback(long callbackId) { }
            public void onActionFailureCallback(long callbackId, string errorMsg, string errorCode) { }
            /// <summary>
            /// The AppType argument echoes the type the store asked for. getLocalAppsAsync does not
            /// filter by it.
            /// </summary>
            public void getLocalAppsSuccessCallback(long callbackId, LocalAppData[] localApps, AppType i_AppType) { }
            public void redeemAppCodeSuccessCallback(long callbackId, RedeemAppResult result) { }
            public void redeemAppCodeErrorCallback(long callbackId, RedeemAppResult result) { }
            public void onAppInstalled(LocalAppData appData) { }
            public void onAppUninstalled(LocalAppData appData) { }
            public void onAppInstallationProgressChanged(string uid, int progress) { }
            public void onAppLaunched(LocalAppData appData) { }
            public void onAppClosed(LocalAppData appData) { }
            public void onAppRemovedFromDock(long callbackId, LocalAppData appData) { }
            public void onAppAddedToDock(long callbackId, LocalAppData appData) { }
            
            public void getMyGamesSuccessCallback(long callbackId, InstalledGameData[] games) { }
            public void getMyGamesErrorCallback(long callbackId, string errorMsg) { }
            public void scanForGamesCompleteCallback(long callbackId) { }
            public void scanForGamesErrorCallback(long callbackId, string errorMsg) { }
            public void scanForGamesProgressCallback(long callbackId, double percentage) { }
            public void launchGameCallback(long callbackId) { }
            public void getCurrentlyPlayedGameCallback(long callbackId, InstalledGameData gamesData) { }
            /// <summary>
            /// The success reply carries the stored user name, the MD5 hash from
            /// getLastUserHashedPassword and the current login token.
            /// </summary>
            public void getCurrentUserSuccessCallback(long callbackId, string username, string passwordHash, string token) { }
            public void getCurrentUserErrorCallback(long callbackId, string errorMsg) { }
            public void getLastLoggedInUserIdCallback(long callbackId, string login, string username, string passwordHash, bool autoLogin, bool didSignOut) { }


            /// <summary>
            /// Sent from getScannedGamesDetected at initialization and with true when a scan
            /// started by ScanForGamesHandler completes.
            /// </summary>
            public void setScannedGamesDetected(bool anyScannedGamesDetected) { }
            public void onGameAddedOrUpdated() { }
            public void onRunningGameDataUpdated(RunningGameData runningGameData) { }

            public void loginSuccessCallback(long callbackId, string username, string token) { }
            public void loginErrorCallback(long callbackId, string username, string errorMsg) { }
            public void logoutSuccessCallback(long callbackId, string username) { }
            public void logoutErrorCallback(long callbackId, string username, string errorMsg) { }
            public void onLoginStateChanged(string status, eCSConnectionStatus connectionStatus, string userId, string token) { }
            public void onUserProfileChanged() { }

            /// <summary>
            /// The giveaway info arrives as a JSON string built in getGiveawayInfo, not as a typed
            /// object.
            /// </summary>
            public void getGiveawayInfoSuccessCallback(long callbackId, string json) { }
            public void getGiveawayInfoErrorCallback(long callbackId, string errorMsg) { }
            public void claimGiveawayKeySuccessCallback(long callbackId, GiveawayKeyData keyData) { }
            public void claimGiveawayKeyErrorCallback(long callbackId, string errorMsg) { }
            public void executeActionSuccessCallback(long callbackId) { }
            public void executeActionErrorCallback(long callbackId, string errorMsg) { }
            public void onGiveawayAchieved() { }
            public void onDefaultSkinLoaded() { }
        }

        /// <summary>
        /// Shared by every instance and by the nested handler classes, which log through it from
        /// callbacks.
        /// </summary>
        static readonly ILogger s_Logger = LogHelper.GetLogger(false);
        /// <summary>
        /// Static, and reassigned by every constructor, so the most recently built service's
        /// wrapper is the one all instances and static helpers use. Static helpers such as
        /// IxneviaShutdown, UserProfileChanged, AppLaunched and AppClosed dereference it, so they
        /// need a service to have been constructed first.
        /// </summary>
        static StoreCallbackHandler s_StoreCallback;

        /// <summary>
        /// Holds at most one pending promotion. getReadyPromotion sets it and returns early while
        /// it is set; NotifyPromotionReaction delivers the reaction and clears it.
        /// </summary>
        PromoLayerMessageViewModel m_PromoLayerViewModel;

        /// <summary>
        /// Dispatches a pipe message by reflection: the message's MethodName selects a public
        /// method of this class, and its Args become that method's arguments.
        /// </summary>
        protected override void ClientOnReceiveMessage(NamedPipeConnection i_Connection, object i_Message)
        {
            // Lets the base pipe server handle the message first. Validation and dispatch happen
            // only afterwards.
            base.ClientOnReceiveMessage(i_Connection, i_Message);

            // Each of the three guards logs a critical entry and drops the message. The store
            // receives no callback for it, so a pending callbackId on its side stays unanswered.
            if (i_Message == null)
            {
                s_Logger.LogCritical("Received null message from store.");
                return;
            }
            
            PipeMessageArgs messageArgs = i_Message as PipeMessageArgs;

            if (messageArgs == null)
            {
                s_Logger.LogCritical($"Wrong message type received from store: {i_Message.GetType().Name}");
                return;
            }

            if (String.IsNullOrEmpty(messageArgs.MethodName))
            {
                s_Logger.LogCritical("Received empty method name to invoke.");
                return;
            }            

            // Invoke is synchronous, so the pipe thread waits while the target method runs on the
            // UI thread. Every public API method therefore starts on the dispatcher thread, and so
            // do its direct callbacks.
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    // Copies the argument array. A null Args stays null, which only matches a
                    // method without parameters.
                    object[] args = (messageArgs.Args == null) ? null : ((object[])messageArgs.Args).ToArray();
                    // GetMethod(string) matches public methods only, after surrounding whitespace
                    // is trimmed; "Ping", for example, reaches Ping() and answers with pong. An
                    // unknown name gives null and a NullReferenceException, and an overloaded name
                    // gives an AmbiguousMatchException. Reflection does not fill defaults, so the
                    // args must cover every parameter, including optional ones such as callbackId.
                    // All of these failures end in the catch below.
                    GetType().GetMethod(messageArgs.MethodName.Trim()).Invoke(this, args);
                }
                catch (Exception ex)
                {
                    // Exceptions thrown inside the invoked method arrive here wrapped in a
                    // TargetInvocationException. They are logged and saved under "Pipes", and the
                    // store is not told.
                    s_Logger.LogCritical($"Could not invoke method received from store: {ex}");
                    CrashExceptionsHandler.SaveException(ex, "Pipes");
                }
            });
        }

        /// <summary>
        /// Opens the server on the shared pipe-name constant. It then rebuilds the static callback
        /// wrapper around a fresh handler and this instance.
        /// </summary>
        public DockStoreApiService() : base(Consts.k_IxneviaPipeName)
        {
            s_StoreCallback = InvokingProxy.Wrap<StoreCallbackHandler>(new StoreCallbackHandler(), this);
        }

        /// <summary>
        /// Instance methods read the wrapper through this property. The handler classes copy it
        /// when a request starts, so a later reply goes through the wrapper that existed at request
        /// time.
        /// </summary>
        IStoreCallbackAPI StoreCallback { get { return s_StoreCallback; } }

        /// <summary>
        /// Subscribes this service to session-wide events, so LoginSession.Instance and its
        /// managers must already exist. The += subscriptions stack, so a second call would send
        /// every notification twice.
        /// </summary>
        public void RegisterEvents()
        {
            LoginSession.Instance.GamesManager.InstalledGameAddedOrUpdated += GamesManager_InstalledGameAddedOrUpdated;
            LoginSession.Instance.GamesManager.GameTerminated += GamesManager_GameTerminated;

            LoginSession.Instance.InternetConnectionManager.InternetConnectionChanged += InternetConnectionManagerOnInternetConnectionChanged;
            LoginSession.Instance.OverlayService.Model.InForegroundChanged += Model_InForegroundChanged;
            LoginSession.Instance.WindowsManagerBL.ResolutionManager.EffectiveResolutionChanged += ResolutionManager_EffectiveResolutionChanged;

            LoginSession.Instance.ExtensionDataManager.ExtensionInstalled += Instance_ExtensionInstalled;
            LoginSession.Instance.ExtensionDataManager.ExtensionRemoved += Instance_ExtensionRemoved;

            // These five are plain assignments, unlike the += lines around them, so they replace
            // any delegate already set on the store adapter instead of adding to it.
            LoginSession.Instance.IxneviaStoreAdapter.OnStoreEnterGame = IxneviaStoreAdapter_OnStoreEnterGame;
            LoginSession.Instance.IxneviaStoreAdapter.OnStoreLeaveGame = IxneviaStoreAdapter_OnStoreLeaveGame;
            LoginSession.Instance.IxneviaStoreAdapter.HideStoreRequested = IxneviaStoreAdapter_HideStoreRequested;
            LoginSession.Instance.IxneviaStoreAdapter.ShowStoreRequested = IxneviaStoreAdapter_ShowStoreRequested;
            LoginSession.Instance.IxneviaStoreAdapter.MinimizeStoreRequested = IxneviaStoreAdapter_MinimizeStoreRequested;

            LoginSession.Instance.LoginService.ConnectionStatusChanged += handleConnectionStatusChanged;

            LoginSession.Instance.IxneviaChatService.Model.ConnectionStatusChanged += handleChatConnectionStatusChanged;

            LoginSession.Instance.IxneviaChatService.BuddyStartedPlaying += IxneviaChatService_BuddyStartedPlaying;
            LoginSession.Instance.IxneviaChatService.BuddyStoppedPlaying += IxneviaChatService_BuddyStoppedPlaying;
            LoginSession.Instance.IxneviaChatService.BuddyStartedStreaming += IxneviaChatService_BuddyStartedStreaming;
            LoginSession.Instance.IxneviaChatService.BuddyStoppedStreaming += IxneviaChatService_BuddyStoppedStreaming;

            LoginSession.Instance.IxneviaChatService.Notification_FriendRequestEvent += IxneviaChatService_Notification_FriendRequestEvent;
            LoginSession.Instance.IxneviaChatService.Notification_FriendStatusChanged += IxneviaChatService_Notification_FriendStatusChanged;
            LoginSession.Instance.IxneviaChatService.Notification_FriendRequestHandeledEvent += IxneviaChatService_Notification_FriendRequestHandeledEvent;
            LoginSession.Instance.IxneviaChatService.BuddyListReceivedChanged += IxneviaChatService_BuddyListReceivedChanged;

            LoginSession.Instance.ChatRoomsManager.MessageReceived += chatRoom_MessageReceived;
            LoginSession.Instance.ChatRoomsManager.ChatRooms.CollectionChanged += ChatRooms_CollectionChanged;

            // Chat rooms that already exist are hooked here; rooms added later are hooked in
            // ChatRooms_CollectionChanged.
            foreach (IChatRoom chatRoom in LoginSession.Instance.ChatRoomsManager.ChatRooms)
            {
                chatRoom.NumberOfNewMessagesChanged += chatRoom_NumberOfNewMessagesChanged;
            }

            // The dock window may not exist yet. In that case visibility changes are never pushed
            // from this subscription, since RegisterEvents does not try again.
            WindowDock dock = WindowsManager.Instance.GetWindowInstance<WindowDock>();

            if (dock != null)
            {
                dock.IsVisibleChanged += windowDock_IsVisibleChanged;
            }
        }

        private void InternetConnectionManagerOnInternetConnectionChanged(object i_Sender, InternetConnectionChangedEventArgs i_InternetConnectionChangedEventArgs)
        {
            // Forwards only the new connected flag; the store gets no other detail of the change.
            s_StoreCallback.onInternetConnectionChanged(i_InternetConnectionChangedEventArgs.ConnectedToTheInternet);
        }

        void windowDock_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The sender is cast back to WindowDock, so this handler relies on being attached only
            // to the dock window, as RegisterEvents does.
            s_StoreCallback.onDockVisibilityChanged((sender as WindowDock).IsVisible);
        }

        void Model_InForegroundChanged(object sender, ForegroundChangedEventArgs e)
        {
            // Sends a fresh running-game snapshot before the foreground flag, so the store already
            // has current game data when it reacts to the foreground change.
            fireOnRunningGameDataUpdated();
            fireOnDockForegroundChanged(e.IsInForeground);
        }

        void ResolutionManager_EffectiveResolutionChanged(object sender, ResolutionManagerChangeEventArgs e)
        {
            // A resolution change only resends the running-game snapshot, which
            // fireOnRunningGameDataUpdated rebuilds from the store adapter.
            fireOnRunningGameDataUpdated();
        }

        void IxneviaStoreAdapter_OnStoreEnterGame(object sender, StoreEnterGameEventArgs e)
        {
            OnStoreEnterGame(e.RunningGameData);
        }

        void IxneviaStoreAdapter_OnStoreLeaveGame(object sender, EventArgs e)
        {
            OnStoreLeaveGame();
        }

        void IxneviaStoreAdapter_HideStoreRequested(object sender, EventArgs e)
        {
            HideStore();
        }

        void IxneviaStoreAdapter_ShowStoreRequested(object sender, ShowStoreEventArgs e)
        {
            // Success reports whether a store connection was open. ShowStore sends nothing and
            // returns false when none is.
            e.Success = ShowStore(e.InGame, e.Origin, e.SectionName, e.CategoryName);
        }

        void IxneviaStoreAdapter_MinimizeStoreRequested(object sender, EventArgs e)
        {
            MinimizeStore();
        }

        void IxneviaChatService_BuddyListReceivedChanged(object sender, EventArgs e)
        {
            // Both counts are recomputed from the full buddy list, because a newly received list
            // can change both at once.
            int playing = countPlayingBuddies();
            int streaming = countStreamingBuddies();

            // "playing" and "streaming" are the same action keys that getInterestingFriendsCount
            // accepts from the store.
            s_StoreCallback.onInterestingFriendsCountChanged("playing", playing);
            s_StoreCallback.onInterestingFriendsCountChanged("streaming", streaming);
        }

        void handleChatConnectionStatusChanged(object sender, EventArgs e)
        {
            // Reads the status from the chat model instead of the event args, which carry none.
            eCSConnectionStatus connectionStatus = LoginSession.Instance.IxneviaChatService.Model.ConnectionStatus;
            s_StoreCallback.onChatConnectionStateChanged(connectionStatus);
        }

        private void IxneviaChatService_BuddyStartedPlaying(object sender, BuddyCurrentlyPlayingEventArgs e)
        {
            // Sends the individual event first and then a recount, so the store receives both the
            // buddy's details and the new total.
            s_StoreCallback.onFriendStartedSomethingInteresting("playing", e.GameName, e.Buddy.DisplayName, e.Buddy.AccountID);
            int count = countPlayingBuddies();
            s_StoreCallback.onInterestingFriendsCountChanged("playing", count);
        }

        private void IxneviaChatService_BuddyStartedStreaming(object sender, BuddyCurrentlyStreamingEventArgs e)
        {
            s_StoreCallback.onFriendStartedSomethingInteresting("streaming", e.GameName, e.Buddy.DisplayName, e.Buddy.AccountID);
            int count = countStreamingBuddies();
            s_StoreCallback.onInterestingFriendsCountChanged("streaming", count);
        }

        private void IxneviaChatService_BuddyStoppedStreaming(object sender, AccountEventArgs e)
        {
            // Stop events carry no game, so only the recount is sent.
            int count = countStreamingBuddies();
            s_StoreCallback.onInterestingFriendsCountChanged("streaming", count);
        }

        private void IxneviaChatService_BuddyStoppedPlaying(object sender, AccountEventArgs e)
        {
            int count = countPlayingBuddies();
            s_StoreCallback.onInterestingFriendsCountChanged("playing", count);
        }

        private void IxneviaChatService_Notification_FriendRequestEvent(object sender, AccountEventArgs e)
        {
            s_StoreCallback.onNewFriendshipRequest(e.Account.DisplayName, e.Account.AccountID);
            // The pending count is the size of BuddiesWaitingForMyAuthorization after the new
            // request arrived.
            s_StoreCallback.onPendingFriendshipRequestsCountChanged(LoginSession.Instance.IxneviaChatService.BuddiesWaitingForMyAuthorization.Count);
        }


        private void IxneviaChatService_Notification_FriendRequestHandeledEvent(object sender, AccountEventArgs e)
        {
            // A handled request only changes the pending count, so only the recount is sent.
            s_StoreCallback.onPendingFriendshipRequestsCountChanged(LoginSession.Instance.IxneviaChatService.BuddiesWaitingForMyAuthorization.Count);
        }

        private void IxneviaChatService_Notification_FriendStatusChanged(object sender, AccountEventArgs e)
        {
            // Sends the friend's new online status along with the display name and account id.
            s_StoreCallback.onFriendStatusChanged(e.Account.DisplayName, e.Account.AccountID, e.Account.OnlineStatus);
        }

        /// <summary>
        /// Keeps unread-count subscriptions in step with the room collection. Only Add and Remove
        /// are handled; other collection actions leave the subscriptions unchanged.
        /// </summary>
        private void ChatRooms_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                foreach (IChatRoom chatRoom in e.NewItems)
                {
                    chatRoom.NumberOfNewMessagesChanged += chatRoom_NumberOfNewMessagesChanged;
                }
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                foreach (IChatRoom chatRoom in e.OldItems)
                {
                    chatRoom.NumberOfNewMessagesChanged -= chatRoom_NumberOfNewMessagesChanged;
                }
            }
        }

        private void chatRoom_MessageReceived(object sender, ChatMessageEventArgs e)
        {
            // Forwards text, timestamp, sender name, sender id and the sender's chat service name.
            // A message whose Sender is null would throw here.
            s_StoreCallback.onNewMessageArrived(e.ChatMessage.Text,
                e.ChatMessage.Timestamp,
                e.ChatMessage.Sender.DisplayName,
                e.ChatMessage.Sender.AccountID,
                e.ChatMessage.Sender.ChatService.ServiceName);
        }


        private void chatRoom_NumberOfNewMessagesChanged(object sender, ChatRoomEventArgs e)
        {
            // Sends the changed room's own new count, not a total; getUnreadMessagesCount is the
            // method that sums all rooms.
            s_StoreCallback.onUnreadMessagesCountChanged(e.NewValue);
        }

        void handleConnectionStatusChanged(eCSConnectionStatus status)
        {
            string username = LoginSession.Instance.LoginService.LoggedInUserName;
            string token = LoginSession.Instance.LoginService.LoggedInUserToken;
            // The status text is always "success", whatever the status value; the store has to
            // read the connection status argument to tell states apart.
            s_StoreCallback.onLoginStateChanged("success", status, username, token);
        }

        void Instance_ExtensionInstalled(object sender, ExtensionInstalledEventArgs e)
        {
            // An SDK-type extension stands for the store itself, so its version is reported
            // through onStoreUpdated instead of as an installed app.
            if (e.ExtensionData.Type == ExtensionType.SDK)
            {
                s_StoreCallback.onStoreUpdated(e.ExtensionData.BasicMetadata.Version.ToString());
            }
            else
            {
                ExtensionData exData = e.ExtensionData;

                // Types and states that getLocalAppsAsync also hides are not announced, so install
                // notifications match what a later local-apps query returns.
                if (this.ShouldHideExtensionFromStore(exData))
                {
                    return;
                }

                ExtensionBasicMetadata basicMetadata = e.ExtensionData.BasicMetadata;

                LocalAppData localAppData;

                if (e.ExtensionData.Type == ExtensionType.Skin)
                {
                    // Skins get the subclass so their components can travel with them. A newly
                    // installed skin is always reported as inactive.
                    localAppData = new LocalSkinData();
                    LocalSkinData localSkinData = (LocalSkinData)localAppData;
                    localSkinData.Components = ((SkinSettings)e.ExtensionData.Data).Components;
                    localSkinData.IsActive = false;
                }
                else
                {
                    localAppData = new LocalAppData();
                }

                localAppData.UID = e.ExtensionData.UID;
                localAppData.Version = basicMetadata.Version;
                localAppData.Name = basicMetadata.Name;
                localAppData.InstallState = eInstallState.Installed;

                localAppData.PathOnDisk = e.ExtensionData.PathOnDisk;
                localAppData.IsUnpacked = e.ExtensionData.IsUnpacked;
                // Skins map to CustomSkin; every other type that passed the filter maps to
                // Extension.
                localAppData.AppType = e.ExtensionData.Type == ExtensionType.Skin ? AppType.CustomSkin : AppType.Extension;
                
                // Tells the store whether the extension currently has a dock button.
                localAppData.IsCurrentlyInDock = e.ExtensionData.HasDockButton;
                ExtensionMetadata extMetaData = e.ExtensionData.Metadata;

                // The store icon path is preferred over the general icon path, each joined from
                // its A and B parts. With neither, or with no metadata at all, IconPathOnDisk
                // keeps its default value.
                if (extMetaData != null)
                {
                    if (extMetaData.StoreIconPath != null)
                    {
                        localAppData.IconPathOnDisk = Path.Combine(extMetaData.StoreIconPath.A, extMetaData.StoreIconPath.B);
                    }
                    else if (extMetaData.IconPath != null)
                    {
                        localAppData.IconPathOnDisk = Path.Combine(extMetaData.IconPath.A, extMetaData.IconPath.B);
                    }
                }

                s_StoreCallback.onAppInstalled(localAppData);
            }
        }

        void Instance_ExtensionRemoved(object sender, ExtensionRemovedEventArgs e)
        {
            // Unlike installation, removal is not filtered by ShouldHideExtensionFromStore, and
            // SDK-type extensions are not treated separately.
            s_StoreCallback.onAppUninstalled(ExtensionData.ToLocalAppData(e.ExtensionData));
        }

        void GamesManager_InstalledGameAddedOrUpdated(object sender, EventArgs e)
        {
            // Carries no data; the store has to ask again, for example through getMyGames, to see
            // what changed.
            s_StoreCallback.onGameAddedOrUpdated();
        }

        void GamesManager_GameTerminated(GameInfo gameInfo)
        {
            // A null snapshot tells the store that no game is running, whichever game ended.
            s_StoreCallback.onRunningGameDataUpdated(null);
        }

        /// <summary>
        /// Returns true for anything the store must not list: every type except Extension,
        /// OverlayExtension, Background and Skin, anything flagged HideFromStore, and anything
        /// NotInstalled. For example, an installed Skin without HideFromStore is shown, while an
        /// SDK extension is always hidden.
        /// </summary>
        bool ShouldHideExtensionFromStore(ExtensionData exData)
        {
            if (exData.Type != ExtensionType.Extension &&
                exData.Type != ExtensionType.OverlayExtension &&
                exData.Type != ExtensionType.Background &&
                exData.Type != ExtensionType.Skin)
            {
                return true;
            }

            if (exData.HideFromStore || exData.InstallState == eInstallState.NotInstalled)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Static so static paths can use it. Builds the snapshot from IxneviaStoreAdapter at call
        /// time, so it reflects current state rather than event data.
        /// </summary>
        static void fireOnRunningGameDataUpdated()
        {
            RunningGameData runningGameData = IxneviaStoreAdapter.GetRunningGameData();
            s_StoreCallback.onRunningGameDataUpdated(runningGameData);
        }

        void fireOnDockForegroundChanged(bool i_IsInForeground)
        {
            s_StoreCallback.onDockForegroundChanged(i_IsInForeground);
        }

        static void openSettingsWindow()
        {
            ActionOpenSettingsWindow action = new ActionOpenSettingsWindow();
            // Opens the settings window at its default tab. handleUrl queues this on the
            // dispatcher for ixnevia settings links without a known destination.
            action.InvokeManual();
        }

        static void openSettingsWindowSupportTab()
        {
            ActionOpenSettingsWindow action = new ActionOpenSettingsWindow();
            // Opens the settings window at the tab whose header is the support resource string.
            action.InvokeManual(ResourcesSettings.Settings_TabHeader_Support);
        }

        void openSettingsWindowHotkeysTab()
        {
            ActionOpenSettingsWindowHotKeysTab action = new ActionOpenSettingsWindowHotKeysTab();
            // Uses a separate action type for the hotkeys tab instead of passing a tab header.
            action.InvokeManual();
        }


        /// <summary>
        /// Counts buddies whose CurrentlyPlaying flag is set; for three buddies with two playing it
        /// returns 2, and an empty list gives 0. countStreamingBuddies below does the same for
        /// CurrentlyStreaming.
        /// </summary>
        static int countPlayingBuddies()
        {
            int playing = 0;

            foreach (IxneviaChatAccount buddy in LoginSession.Instance.IxneviaChatService.Buddies.Values)
            {
                if (buddy.CurrentlyPlaying)
                {
                    playing++;
                }
            }

            return playing;
        }

        int countStreamingBuddies()
        {
            int cnt = 0;

            foreach (IxneviaChatAccount buddy in LoginSession.Instance.IxneviaChatService.Buddies.Values)
            {
                if (buddy.CurrentlyStreaming)
                {
                    cnt++;
                }
            }

            return cnt;
        }

        /// <summary>
        /// Carries the request state into the thread-pool work item, which only accepts a single
        /// object argument.
        /// </summary>
        class GetLocalAppsCallData
        {
            public long callbackId;
            public IStoreCallbackAPI callback;
            public AppType appType;
        }

        /// <summary>
        /// Runs on a thread-pool thread, so the reply is sent off the UI thread. Every extension
        /// that ShouldHideExtensionFromStore does not hide is converted and returned. appType is
        /// only echoed back.
        /// </summary>
        void getLocalAppsAsync(object obj)
        {
            GetLocalAppsCallData callData = (GetLocalAppsCallData)obj;
            List<LocalAppData> result = new List<LocalAppData>();

            ExtensionData[] extensionDatas = LoginSession.Instance.ExtensionDataManager.GetExtensions();

            foreach (ExtensionData exData in extensionDatas)
            {
                if (this.ShouldHideExtensionFromStore(exData))
                {
                    continue;
                }

                LocalAppData localAppData = ExtensionData.ToLocalAppData(exData);
                result.Add(localAppData);
            }

            callData.callback.getLocalAppsSuccessCallback(callData.callbackId, result.ToArray(), callData.appType);
        }

        void getScannedGamesDetected()
        {
            // True when at least one saved installed game was neither added manually nor added
            // automatically by process detection, meaning it came from a scan. An empty list gives
            // false.
            bool foundGame = SettingsBL.StaticGeneral.InstalledGames.Value.Any(obj => (!obj.ManuallyAdded && !obj.WasAutoAddedByProcessDetection));
            StoreCallback.setScannedGamesDetected(foundGame);
        }

        /// <summary>
        /// Returns null when no encrypted password is stored. Otherwise it decrypts the stored
        /// value and returns the MD5 hash of its UTF-8 bytes.
        /// </summary>
        private static string getLastUserHashedPassword()
        {
            string hashedPassword = null;
            string encryptedPassword = SettingsBL.StaticAccounts.Credentials_IxneviaChatEncryptedPassword;

            if (!string.IsNullOrEmpty(encryptedPassword))
            {
                var decryptedPassword = DESHelper.Decrypt(encryptedPassword);
                hashedPassword = CommonUtils.SharedFramework.Utils.MD5HashUTF8(decryptedPassword);
            }            

            return hashedPassword;
        }

        internal bool ShowStore(bool inGame, string origin, string section, string category)
        {
            // Without an open pipe connection nothing is sent and false is returned. HideStore,
            // MinimizeStore, OnStoreEnterGame and OnStoreLeaveGame below follow the same rule.
            if (HasOpenConnections())
            {
                s_Logger.LogInfo("Showing store. in game? {0} ; origin: {1}", inGame, origin);
                s_StoreCallback.showStore(inGame, origin, section, category);
                return true;
            }

            return false;
        }

        internal bool HideStore()
        {
            if (HasOpenConnections())
            {
                s_Logger.LogInfo("Hiding store.");
                s_StoreCallback.hideStore();
                return true;
            }

            return false;
        }

        internal bool MinimizeStore()
        {
            if (HasOpenConnections())
            {
                s_Logger.LogInfo("Hiding store. using callbacks?");
                s_StoreCallback.minimizeStore();
                return true;
            }

            return false;
        }

        internal bool OnStoreEnterGame(RunningGameData runningGameData)
        {
            if (HasOpenConnections())
            {
                s_Logger.LogInfo("OnStoreEnterGame. using callbacks?");
                // Sends a fresh snapshot built by fireOnRunningGameDataUpdated before the enter
                // event, then the snapshot passed in by the adapter along with the event.
                fireOnRunningGameDataUpdated();
                s_StoreCallback.onStoreEnterGame(runningGameData);
                return true;
            }

            return false;
        }

        internal bool OnStoreLeaveGame()
        {
            if (HasOpenConnections())
            {
                s_Logger.LogInfo("OnStoreLeaveGame. using callbacks?");
                s_StoreCallback.onStoreLeaveGame();
                return true;
            }

            return false;
        }
        #region Implementation of IDockStoreAPI

        /// <summary>
        /// Called by the store once connected: pushes the local app list with callbackId 0 and
        /// AppType.None, then the scanned-games flag, without waiting for a request.
        /// </summary>
        public void Initialize()
        {
            getLocalApps(0, AppType.None);
            getScannedGamesDetected();
        }

        public void WindowVisibilityChanged(bool isVisible, bool isMinimized)
        {
            s_Logger.LogInfo("Store Window Visibility Changed. IsVisible: {0} | IsMinimized: {1}", isVisible, isMinimized);
            // The store reports its own window state; the adapter is the one that keeps it.
            LoginSession.Instance.IxneviaStoreAdapter.NotifyStoreVisibilityChanged(isVisible, isMinimized);
        }

        public void HandleRenderProcessCrash()
        {
            s_Logger.LogWarning("Store renderer crashed.");
            // Marks the crash on the adapter before posting a user notification.
            LoginSession.Instance.IxneviaStoreAdapter.HasStoreCrashed = true;
            AppCenter.Instance.NotificationsManager.PostNotification(new StoreCrashedNotification());
        }

        public void NotifyPromotionReaction(bool reaction)
        {
            // A reaction with no pending promotion is ignored. Clearing the field afterwards lets
            // the next getReadyPromotion build a new one.
            if (m_PromoLayerViewModel != null)
            {
                m_PromoLayerViewModel.PromotionReaction(reaction);
                m_PromoLayerViewModel = null;
            }
        }

        public void NotifyPromotionContentReady()
        {
            // Unlike a reaction, this leaves the promotion pending.
            if (m_PromoLayerViewModel != null)
            {
                m_PromoLayerViewModel.NotifyContentReady();
            }
        }

        public void NotifyStoreIsReady()
        {
            LoginSession.Instance.IxneviaStoreAdapter.NotifyStoreIsReady();
        }

        public void ShutDownIxnevia(bool alsoCloseStore)
        {
            // The store's flag is passed through, so the shutdown can also close the store.
            LoginSession.Instance.InvokeIxneviaShutdown(alsoCloseStore);
        }

        public void Ping()
        {
            // Answers a liveness check with pong and no callbackId.
            StoreCallback.pong();
        }

        #endregion

        #region Implementation of IDockStoreAPI

        public void showDock()
        {
            // Passes true to StartShowDock; what the flag controls is up to AppCenter.
            AppCenter.Instance.StartShowDock(true);
        }

        public void hideDock()
        {
            // Does nothing when no dock window exists.
            WindowDock dock = WindowsManager.Instance.GetWindowInstance<WindowDock>();

            if (dock != null)
            {
            	dock.HideDock(false);
            }
        }

        public void getDockVisibilityStatus(long callbackId)
        {
            // Reports false when the dock window does not exist.
            bool isVisible = false;
            WindowDock dock = WindowsManager.Instance.GetWindowInstance<WindowDock>();

            if (dock != null)
            {
            	isVisible = dock.IsVisible;
            }

            StoreCallback.getDockVisibilityStatusCallback(callbackId, isVisible);
        }

        public void getWasDockEverIntroduced(long callbackId)
        {
            // Reads the stored setting as it is now; nothing here changes it.
            bool temp = SettingsBL.StaticGeneral.WasDockEverIntroduced;
            bool wasDockEverIntroduced = temp;

            StoreCallback.getWasDockEverIntroducedCallback(callbackId, wasDockEverIntroduced);
        }

        public void showDockWithIntro(int locationX, int locationY, long callbackId)
        {
            // The callback is copied before the call so that the delegate replies through the
            // wrapper current at request time. When the delegate runs depends on
            // StartShowDockWithStoreIntro.
            IStoreCallbackAPI callback = StoreCallback;

            AppCenter.Instance.StartShowDockWithStoreIntro(new Point(locationX, locationY), delegate
            {
                callback.showDockWithIntroCallback(callbackId);
            });
        }

        internal static void IxneviaShutdown()
        {
            // Static, so session shutdown code can notify the store without holding an instance.
            s_StoreCallback.onIxneviaShutdown();
        }

        /// <summary>
        /// Ignores strings that are not well formed. A relative string passes that check, but new
        /// Uri(string) accepts only absolute ones, so it throws, and over the pipe that exception
        /// ends in ClientOnReceiveMessage's catch.
        /// </summary>
        public void handleUrl(string url)
        {
            if (!Uri.IsWellFormedUriString(url, UriKind.RelativeOrAbsolute))
            {
                return;
            }

            Uri uri = new Uri(url);

            // The scheme and host are compared case-insensitively. An ixnevia link with a host
            // other than settings or packages does nothing, while any other scheme is opened
            // through ActionBrowseToUri.
            if (uri.Scheme.Equals("ixnevia", StringComparison.OrdinalIgnoreCase))
            {
                if (uri.Host.Equals("settings", StringComparison.OrdinalIgnoreCase))
                {
                    string settingsDestination = uri.LocalPath.Trim('/');

                    if (settingsDestination.Equals("hotkeys", StringComparison.OrdinalIgnoreCase))
                    {
                        // BeginInvoke queues the window opening and returns at once, so the pipe
                        // call finishes before the window appears.
                        Application.Current.Dispatcher.BeginInvoke(new Action(openSettingsWindowHotkeysTab));
                    }
                    else if (settingsDestination.Equals("support", StringComparison.OrdinalIgnoreCase))
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(openSettingsWindowSupportTab));
                    }
                    else
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(openSettingsWindow));
                    }
                }
                else if (uri.Host.Equals("packages", StringComparison.OrdinalIgnoreCase))
                {
                    // Packages links are handed to the browse action with the full original URL.
                    ActionBrowseToUri action = new ActionBrowseToUri
                    {
                        URL = url
                    };

                    action.InvokeManual();
                }
            }
            else
            {
                ActionBrowseToUri action = new ActionBrowseToUri
                {
                    URL = url
                };

                action.InvokeManual();
            }
        }

        public void getReadyPromotion(long callbackId)
        {
            if (m_PromoLayerViewModel != null)
            {
                // We already have a pending promotion.
                return;
            }

            // The view area is given the callbackId and callback, although DismissPromoViewArea
            // below does not use them.
            IPromoLayerViewAreaVM promoViewArea = new StorePromoLayerViewAreaVM(callbackId, StoreCallback);

            PromoLayerManager promoManger = ApplicationDataManager.Instance.ApplicationModel.PromoLayerManager;
            // The manager decides whether a promotion is available for the app store target; null
            // means none.
            m_PromoLayerViewModel = promoManger.PromoViewAreaReady(
                ePromoLayerViewTargetType.AppStore,
                "Ixnevia Appstore",
                promoViewArea);

            if (m_PromoLayerViewModel == null)
            {
                // Replies with null so the store is not left waiting when there is no promotion.
                StoreCallback.getReadyPromotionCallback(callbackId, null);
                return;
            }

            // Only the URL and the two margin percentages from the selected display info reach the
            // store.
            var info = m_PromoLayerViewModel.SelectedDisplayInfo;

            PromoMessageData promoMsgData = new PromoMessageData
                {
                    Url = info.Url,
                    HorizontalMarginPercentage = info.HorizontalMarginPercentage,
                    VerticalMarginPercentage = info.VerticalMarginPercentage
                };

            StoreCallback.getReadyPromotionCallback(callbackId, promoMsgData);
        }

        /// <summary>
        /// Lets the promo manager treat the store as a view area. It stores the request's
        /// callbackId and callback, and its dismiss method does nothing.
        /// </summary>
        class StorePromoLayerViewAreaVM : IPromoLayerViewAreaVM
        {
            long m_callbackId;
            IStoreCallbackAPI m_callback;

            public StorePromoLayerViewAreaVM(long callbackId, IStoreCallbackAPI callback)
            {
                m_callback = callback;
                m_callbackId = callbackId;
            }

            public void DismissPromoViewArea()
            {
            }
        }

        #endregion

        #region Implementation of IDockGiveawaysAPI

        /// <summary>
        /// Fails when the UID is unknown or its extension is not an ExtensionGiveaway. The reply is
        /// JSON with status, uid, meta, progress and requirements fields.
        /// </summary>
        public void getGiveawayInfo(string i_UID, long callbackId)
        {
            ExtensionGiveaway extension = AppCenter.Instance.ExtensionManager.GetExtension(i_UID) as ExtensionGiveaway;

            if (extension == null)
            {
                StoreCallback.getGiveawayInfoErrorCallback(callbackId, "giveaway with the given id not found.");
                return;
            }

            GiveawaySettings gaSettings = (GiveawaySettings)extension.ExtensionData.Data;

            var connectionStatus = LoginSession.Instance.IxneviaChatService.Model.ConnectionStatus;
            
            // Outside the Reconnecting state the reply is built at once from the progress data
            // currently in memory.
            if (connectionStatus != eCSConnectionStatus.Reconnecting)
            {
                var obj = new { status = "success", uid = i_UID, meta = gaSettings.Meta, progress = extension.ProgressData, requirements = gaSettings.Rules };
                string json = JsonConvert.SerializeObject(obj);
                StoreCallback.getGiveawayInfoSuccessCallback(callbackId, json);
            }
            else
            {
                var odkv2Manager = LoginSession.Instance.ODKv2Manager;
                // While the chat is reconnecting, the reply waits until ODKv2 storage is ready,
                // then is built on the UI thread after progress data is loaded. With no reply
                // until then, the store keeps waiting.
                odkv2Manager.PerformWhenStorageReady(() =>
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        extension.EnsureProgressDataLoaded();
                        var obj = new { status = "success", uid = i_UID, meta = gaSettings.Meta, progress = extension.ProgressData, requirements = gaSettings.Rules };
                        string json = JsonConvert.SerializeObject(obj);
                        StoreCallback.getGiveawayInfoSuccessCallback(callbackId, json);
                    });

                });
            }
        }

        public void claimGiveawayKey(string i_UID, long callbackId)
        {
            // The password comes from the stored encrypted credential, decrypted and then hashed
            // with MD5 over UTF-8, the same steps as getLastUserHashedPassword but without its
            // empty check.
            var hashedPassword = CommonUtils.SharedFramework.Utils.MD5HashUTF8(DESHelper.Decrypt(SettingsBL.StaticAccounts.Credentials_IxneviaChatEncryptedPassword));
            var username = SettingsBL.StaticAccounts.LoginUser_IxneviaChatService;

            // A null user name or UID is escaped as an empty string; the hash is inserted as it
            // is.
            string requestUrl = string.Format("http://tracking.example/store/ClaimGiveAway?UID={0}&Password={1}&Giveaway_Id={2}", Uri.EscapeDataString(username.Value ?? string.Empty), hashedPassword, Uri.EscapeDataString(i_UID ?? string.Empty));

            try
            {
                // Sends a synchronous GET, so the calling thread waits for the server; called over
                // the pipe, that is the UI thread. A send failure or a reply that does not
                // deserialize goes to the error callback.
                string reply = LoginSession.Instance.IxneviaService.ActualSend(requestUrl, string.Empty, APIMethod.GET);
                GiveawayKeyData keyData = JsonConvert.DeserializeObject<GiveawayKeyData>(reply);
                StoreCallback.claimGiveawayKeySuccessCallback(callbackId, keyData);  
            }
            catch (Exception ex)
            {
                s_Logger.HandleCatch(ex, "Error getting giveaway key from server.");
                StoreCallback.claimGiveawayKeyErrorCallback(callbackId, "could not retrieve giveaway keys.");
            }
        }

        #endregion

        #region Implementation of IDockFriendsAPI

        public void openProfileEditor()
        {
            // Opens the profile-management web app in the generic web window.
            WindowsManager.Instance.BrowserManagerObj.OpenWebAppWindow_OMT(typeof(WindowWebAppGeneric), eWindowID.ProfileManagment);
        }

        internal static void UserProfileChanged()
        {
            // Static, so profile code can notify the store without an instance.
            s_StoreCallback.onUserProfileChanged();
        }

        public void getPendingFriendshipRequestsCount(long callbackId)
        {
            bool connected = LoginSession.Instance.IxneviaChatService.Model.IsConnected;
            s_Logger.LogInfo("getPendingFriendshipRequestsCount - callback id: {0}. chat connected? {1}", callbackId, connected);

            // Returns an error while the chat service is disconnected, since the pending list is
            // only meaningful when connected.
            if (!connected)
            {
                StoreCallback.getPendingFriendshipRequestsCountErrorCallback(callbackId, "Not connected to chat service");
            }
            else
            {
                StoreCallback.getPendingFriendshipRequestsCountSuccessCallback(callbackId, LoginSession.Instance.IxneviaChatService.BuddiesWaitingForMyAuthorization.Count);
            }
        }

        public void getInterestingFriendsCount(string action, long callbackId)
        {
            int interestingFriendsCount = 0;

            // The action is matched case-insensitively. Any other action gets a count of 0 rather
            // than an error, and a null action throws.
            if (action.Equals("playing", StringComparison.OrdinalIgnoreCase))
            {
                interestingFriendsCount = countPlayingBuddies();
            }
            else if (action.Equals("streaming", StringComparison.OrdinalIgnoreCase))
            {
                interestingFriendsCount = countStreamingBuddies();
            }

            StoreCallback.getInterestingFriendsCountCallback(callbackId, interestingFriendsCount);
        }

        public void openBuddyList()
        {
            // Opens the buddy list as the multi-service IM window.
            ActionOpenMultiIMWindow action = new ActionOpenMultiIMWindow
            {
                IMServiceID = eIMServiceID.MultiIMService
            };

            action.InvokeManual();
        }

        #endregion

        #region Implementation of IDockChatAPI

        public void openChatWindow()
        {
#pragma warning disable 618
            var window = WindowsManager.Instance.OpenWindow<WindowChat>();
#pragma warning restore 618

            window.Activate();
            window.Focus();
            // Sends a focus message to the window as well as calling Activate and Focus on it.
            CommonWindowsManager.SendWMFocus(window);
        }

        public void getUnreadMessagesCount(long callbackId)
        {
            try
            {

                // Sums the unread counts of all rooms; rooms with 2, 0 and 5 new messages give 7.
                // The error reply is used when the chat is disconnected or anything here throws.
                if (LoginSession.Instance.IxneviaChatService.Model.IsConnected)
                {
                    int unreadMessagesCount = 0;

                    foreach (IChatRoom chatRoom in LoginSession.Instance.ChatRoomsManager.ChatRooms)
                    {
                        unreadMessagesCount += chatRoom.NumberOfNewMessages;
                    }

                    StoreCallback.getUnreadMessagesCountSuccessCallback(callbackId, unreadMessagesCount);
                }
                else
                {
                    StoreCallback.getUnreadMessagesCountErrorCallback(callbackId, "Not connected to chat service");
                }
            }
            catch (Exception ex)
            {
                StoreCallback.getUnreadMessagesCountErrorCallback(callbackId, ("General error: " + ex.Message));
            }
        }

        #endregion

        #region Implementation of IDockAppsAPI

        /// <summary>
        /// An unknown UID is reported as NotInstalled instead of as an error.
        /// </summary>
        public void getAppStatus(string uid, long callbackId)
        {
            var callback = StoreCallback;
            ExtensionData exData = LoginSession.Instance.ExtensionDataManager.GetExtension(uid);

            if (exData == null)
            {
                callback.getAppStatusCallback(callbackId, eInstallState.NotInstalled);
                return;
            }

            callback.getAppStatusCallback(callbackId, exData.InstallState);
        }

        public void installApp(string uid, AppType appType, long callbackId)
        {
            if (LoginSession.Instance.InternetConnectionManager.IsConnectedToTheInternet)
            {
                // A 0% progress event goes out first only when online; offline, the handler
                // reports the failure instead.
                this.StoreCallback.onAppInstallationProgressChanged(uid, 0);
            }

            InstallAppHandler installer = new InstallAppHandler(StoreCallback, callbackId);
            installer.Run(uid, appType);
        }

        internal static void AppLaunched(LocalAppData appData)
        {
            // Static hooks for the extension manager to report app launches and closes to the
            // store.
            s_StoreCallback.onAppLaunched(appData);
        }
        internal static void AppClosed(LocalAppData appData)
        {
            s_StoreCallback.onAppClosed(appData);
        }

        /// <summary>
        /// Keeps the request's callback and id so the install outcome can be reported when the
        /// asynchronous install finishes.
        /// </summary>
        class InstallAppHandler
        {
            long m_CallbackId;
            IStoreCallbackAPI m_Callback;

            public InstallAppHandler(IStoreCallbackAPI i_Callback, long i_CallbackId)
            {
                m_Callback = i_Callback;
                m_CallbackId = i_CallbackId;
            }

            public void Run(string uid, AppType i_AppType)
            {
                // Offline, FailedDownloadExtension is called with the same completion method, so
                // the store gets its failure through the usual path.
                if (LoginSession.Instance.InternetConnectionManager.IsConnectedToTheInternet)
                {
                    AppCenter.Instance.ExtensionManager.DownloadAndInstallExtension(uid, i_AppType, this.installationCallbackHandler);
                }
                else
                {
                    ODKv2ExtensionManager.FailedDownloadExtension(uid, this.installationCallbackHandler);
                }
            }

            /// <summary>
            /// On success, i_Data is the installed app's id; on failure it is the error text, sent
            /// with the numeric errorCode as a string.
            /// </summary>
            void installationCallbackHandler(bool i_IsSuccessful, string i_Data, int errorCode)
            {
                if (i_IsSuccessful)
                {
                    string appId = i_Data;
                    ExtensionData extension = LoginSession.Instance.ExtensionDataManager.GetExtension(appId);

                    // If the reported id has no extension data, the warning is logged and the
                    // store gets no reply for this callbackId.
                    if (extension == null)
                    {
                        s_Logger.LogWarning("notified about an installed extension, but no extension with the given UID was found.");
                        return;
                    }

                    m_Callback.onActionSuccessfulCallback(m_CallbackId);
                }
                else
                {
                    string error = i_Data;
                    m_Callback.onActionFailureCallback(m_CallbackId, error, errorCode.ToString());
                }
            }
        }

        public void uninstallApp(string uid, long callbackId)
        {
            ExtensionData exData = LoginSession.Instance.ExtensionDataManager.GetExtension(uid);

            if (exData == null)
            {
                // Each refusal sends a failure callback with a numeric eErrorCode value as its
                // code string.
                StoreCallback.onActionFailureCallback(callbackId, "App doesn't exist.", ((int)eErrorCode.AppDoesntExist).ToString());
                return;
            }

            if (exData.InstallState == eInstallState.AboutToBeRemoved)
            {
                StoreCallback.onActionFailureCallback(callbackId, "App currently removing.", ((int)eErrorCode.AboutToBeRemoved).ToString());
                return;
            }

            if (exData.HasDockButton)
            {
                WindowDock dock = WindowsManager.Instance.GetWindowInstance<WindowDock>();
                // Buttons minus the apps already being uninstalled must stay above zero. With 1
                // button and none pending, 1 - 0 = 1 allows the uninstall and the counter becomes
                // 1; a second request then gives 1 - 1 = 0 and is refused, so one dock button
                // always remains. This assumes the dock window exists.
                if (dock.ButtonsWidgetsBank.Count - LoginSession.Instance.ExtensionDataManager.NumOfCurrentlyUninstallingApps == 0)
                {
                    StoreCallback.onActionFailureCallback(callbackId, "Minimum items limit reached", ((int)eErrorCode.MinimumLimitReached).ToString());
                    return;
                }

                LoginSession.Instance.ExtensionDataManager.IncNumOfCurrentlyUninstallingApps();
            }

            // Success is reported as soon as the extension is unregistered.
            LoginSession.Instance.ExtensionDataManager.UnregisterExtension(exData);

            StoreCallback.onActionSuccessfulCallback(callbackId);
        }

        public void getLocalApps(long callbackId, AppType i_AppType)
        {
            GetLocalAppsCallData callData = new GetLocalAppsCallData
            {
                callback = StoreCallback,
                callbackId = callbackId,
                appType = i_AppType
            };

            // The list is built on a thread-pool thread, and getLocalAppsAsync replies from there.
            ThreadPool.QueueUserWorkItem(getLocalAppsAsync, callData);
        }

        public void redeemAppCode(string code, long callbackId)
        {
            RedeemAppCodeHandler handler = new RedeemAppCodeHandler();
            // The handler keeps callbackId and callback until RedeemCodeAsync calls back.
            handler.Run(code, callbackId, StoreCallback);
        }

        public void launchApp(string uid, long callbackId)
        {
            ODKv2.Extension extension = AppCenter.Instance.ExtensionManager.GetExtension(uid);

            if (extension != null)
            {
                // The caller name "storeapi" is passed to Launch so the launch can be identified
                // as coming from the store.
                ParameterWithCallerName param = new ParameterWithCallerName 
                { 
                	CallerName = "storeapi" 
				};

                extension.Launch(param);

                // Success is reported right after Launch returns, without any launch result being
                // checked.
                StoreCallback.onActionSuccessfulCallback(callbackId);
			}
            else
            {
                StoreCallback.onActionFailureCallback(callbackId, "Could not find app with uid " + uid, ((int)eErrorCode.NoAppWithUID).ToString());
			}
		}

        public void addAppToDock(string uid, long callbackId)
        {
            ODKv2.Extension extension = AppCenter.Instance.ExtensionManager.GetExtension(uid);

            // An unknown UID returns with no reply to the store.
            if (extension == null)
            {
                return;
            }

            string buttonName = GeneralUtils.GetButtonNameByButtonType(extension.ExtensionData);

            // ItemsRemovedFromDock lists the names of removed dock buttons. A name absent from it
            // counts as already in the dock, so the method returns without a reply.
            if (!SettingsBL.StaticGeneral.ItemsRemovedFromDock.Value.Contains(buttonName))
            {
                // Already exists in dock, no-op
                return;
            }

            ButtonDock button = ApplicationDataManager.Instance.ApplicationModel.DockButtonsManager.GetButton(buttonName);

            // With no button object, a new one is created and wired to launch the extension on
            // click; otherwise the existing button is added back to the dock.
            if (button == null)
            {
                button = AppCenter.Instance.ExtensionManager.CreateDockButtonForNewExtension(false, extension);
                button.Click += extension.Launch;
            }
            else
            {
                ApplicationDataManager.Instance.ApplicationModel.DockButtonsManager.AddDockButton(button, true, false);
            }

            button.EnableIconOpacityMask = true;

            // Removing the name from the removed list keeps the dock in that state once the
            // settings are saved. SaveAsync does not wait for the write.
            SettingsBL.StaticGeneral.ItemsRemovedFromDock.Value.Remove(button.Name);
            SettingsBL.StaticGeneral.SaveAsync();

            StoreCallback.onAppAddedToDock(callbackId, ExtensionData.ToLocalAppData(extension.ExtensionData));
        }

        /// <summary>
        /// Does the reverse of addAppToDock. An unknown UID, a name already in ItemsRemovedFromDock
        /// or a missing button ends the method with no reply.
        /// </summary>
        public void removeAppFromDock(string uid, long callbackId)
        {
            ExtensionData exData = LoginSession.Instance.ExtensionDataManager.GetExtension(uid);

            if (exData == null)
            {
                return;
            }

            string buttonName = GeneralUtils.GetButtonNameByButtonType(exData);

            if (SettingsBL.StaticGeneral.ItemsRemovedFromDock.Value.Contains(buttonName))
            {
                // No dock button found, no-op
                return;
            }

            ButtonDock button = ApplicationDataManager.Instance.ApplicationModel.DockButtonsManager.GetButton(buttonName);

            if (button == null)
            {
                return;
            }

            // Mark the button as removed
            SettingsBL.StaticGeneral.ItemsRemovedFromDock.Value.Add(button.Name);
            // Saved before the visual removal, so the removal is recorded even if the delayed
            // removal below never runs.
            SettingsBL.StaticGeneral.SaveAsync();

            // The store is told before the animation and the actual removal.
            StoreCallback.onAppRemovedFromDock(callbackId, ExtensionData.ToLocalAppData(exData));

            WindowDock dock = WindowsManager.Instance.GetWindowInstance<WindowDock>();
            // The button is scrolled into view first so its removal can be seen.
            dock.WidgetsBankAnimatedButtonUpdate(button, eButtonOperation.BringButtonIntoView);

            // Wait for transition to end then remove button
            ThreadPool.QueueUserWorkItem(param0 =>
            {
                // The wait happens on a pool thread so the UI stays responsive. The removal itself
                // is sent back to the dispatcher because it changes dock UI state.
                Thread.Sleep(1300);
                Application.Current.Dispatcher.Invoke(() => ApplicationDataManager.Instance.ApplicationModel.DockButtonsManager.RemoveDockButton(button, false, true), System.Windows.Threading.DispatcherPriority.Normal);
            });
        }

        #endregion

        #region Implementation of IDockGamesAPI

        public void getMyGames(long callbackId)
        {
            // The handler keeps the request state until GetMyGamesDataAsync calls back.
            GetInstalledGamesHandler handler = new GetInstalledGamesHandler();
            handler.Run(callbackId, StoreCallback);
        }

        /// <summary>
        /// Merges the locally saved installed games with the server's play data for the logged-in
        /// user.
        /// </summary>
        class GetInstalledGamesHandler
        {
            long m_callbackId;
            IStoreCallbackAPI m_callback;

            public void Run(long callbackId, IStoreCallbackAPI callback)
            {
                m_callbackId = callbackId;
                m_callback = callback;

                LoginSession.Instance.IxneviaService.GetMyGamesDataAsync(myGamesDataReceived);
            }

            void myGamesDataReceived(MyGamesDataResult result)
            {
                // Only Unsuccessful counts as failure; every other result goes on to the merge.
                if (result.RequestResult == eAPIResult.Unsuccessful)
                {
                    m_callback.getMyGamesErrorCallback(m_callbackId, "Failed Retrieving my games data");
                    return;
                }

                // Keyed by game class id. Null entries are skipped, but two entries with the same
                // id would make Add throw.
                var installedGames = new Dictionary<int, InstalledGameData>(SettingsBL.StaticGeneral.InstalledGames.Value.Count);

                foreach (var gameInfo in SettingsBL.StaticGeneral.InstalledGames.Value)
                {
                    if (gameInfo == null)
                    {
                        s_Logger.LogWarning("a value from IntalledGames was null.");
                        continue;
                    }

                    var g = gameInfo.GameInfo;
                    var installedGame = new InstalledGameData {
                            GameId = g.GetGameClassId(),
                            GameName = g.GameTitle,
                            GameGenres = g.GameGenres
                        };

                    installedGames.Add(installedGame.GameId, installedGame);
                }

                // Server entries for games not installed locally are ignored. Installed games with
                // no server entry keep default play fields.
                foreach (var game in result.Games)
                {
                    InstalledGameData installedGame;
                    if (installedGames.TryGetValue(game.GameId, out installedGame))
                    {
                        installedGame.IsCurrentlyPlayedByLoggedInUser = game.IsCurrentlyPlayedByLoggedInUser;
                        installedGame.LastPlayed = game.LastPlayed;
                        installedGame.TotalTimeInSeconds = game.TotalTimeInSeconds;
                    }
                }

                var allGames = new InstalledGameData[installedGames.Count];
                // The array follows the dictionary's enumeration order, not any order defined by
                // the server or settings.
                installedGames.Values.CopyTo(allGames, 0);

                m_callback.getMyGamesSuccessCallback(m_callbackId, allGames);
            }

        }

        public void scanForGames(long callbackId)
        {
            ScanForGamesHandler handler = new ScanForGamesHandler();
            // A new handler per request keeps each caller's callbackId apart for progress replies.
            handler.Run(callbackId, StoreCallback);
        }

        /// <summary>
        /// Relays game-detection progress and completion for one scan request.
        /// </summary>
        class ScanForGamesHandler
        {
            long m_callbackId;
            IStoreCallbackAPI m_callback;

            public void Run(long callbackID, IStoreCallbackAPI callback)
            {
                m_callbackId = callbackID;
                m_callback = callback;

                LoginSession.Instance.GamesManager.GameDetectionProgressChanged += gamesManager_GameDetectionProgressChanged;

                // A progress of -1 means no detection is running, so a new scan starts only then.
                // Otherwise this handler just relays progress of the scan already running.
                if (LoginSession.Instance.GamesManager.GameDetectionProgress == -1)
                {
                    LoginSession.Instance.GamesManager.CheckForInstalledSupportedGamesAsync(checkForInstalledSupportedGamesCallback);
                }

                s_Logger.LogInfo("Start scanning for games");
                // Sends the current progress at once, which may still be -1; the int is passed as
                // the callback's double percentage.
                m_callback.scanForGamesProgressCallback(m_callbackId, LoginSession.Instance.GamesManager.GameDetectionProgress);
            }

            void gamesManager_GameDetectionProgressChanged(object sender, EventArgs e)
            {
                int percentage = LoginSession.Instance.GamesManager.GameDetectionProgress;

                if (m_callback != null)
                {
                    m_callback.scanForGamesProgressCallback(m_callbackId, percentage);
                }
            }

            void checkForInstalledSupportedGamesCallback(IAsyncResult i_Result)
            {
                // Unsubscribes before reporting, so no progress arrives after completion.
                // Completion always reports that scanned games were detected, whatever i_Result
                // holds.
                LoginSession.Instance.GamesManager.GameDetectionProgressChanged -= gamesManager_GameDetectionProgressChanged;

                if (m_callback != null)
                {
                    m_callback.setScannedGamesDetected(true);
                    m_callback.scanForGamesCompleteCallback(m_callbackId);
                }
                
                s_Logger.LogInfo("Scanning for games finished.");
            }
        }

        public void cancelScanForGames()
        {
            // Cancels only while a detection is running.
            if (LoginSession.Instance.GamesManager.GameDetectionProgress != -1)
            {
                LoginSession.Instance.GamesManager.CancelGameDetectionProcess();
            }
        }

        public void launchGame(int gameClassID, long callbackId)
        {
            ApplicationDataManager.Instance.ApplicationModel.GameShortcutsManager.LaunchGame(gameClassID);

            // The reply only confirms that the launch call returned; no result is checked.
            StoreCallback.launchGameCallback(callbackId);
        }

        public void getCurrentlyPlayedGame(long callbackId)
        {
            var data = LoginSession.Instance.GamesManager.GetCurrentlyPlayedGame();

            InstalledGameData gameData = null;

            if (data != null)
            {
                // There is no real play-time figure for a game in progress, so TotalTimeInSeconds
                // is -1 and LastPlayed is the server's current time. A null data sends null.
                gameData = new InstalledGameData {
                    GameId = data.GetGameClassId(),
                    GameName = data.GameTitle,
                    GameGenres = data.GameGenres,
                    IsCurrentlyPlayedByLoggedInUser = true,
                    LastPlayed = LoginSession.Instance.IxneviaService.ServerNowDateTime,
					TotalTimeInSeconds = -1
                };
            }

            StoreCallback.getCurrentlyPlayedGameCallback(callbackId, gameData);
        }

        public void manuallyAddGame()
        {
            // The manual-detection view model is reset before the add-game window opens, so the
            // window starts from its initial state.
            ApplicationDataManager.Instance.ApplicationModel.ViewModelsManager.ManualGameDetectionVM.ResetToInitialState();
#pragma warning disable 618
            WindowsManager.Instance.OpenWindow<WindowAddGame>();
#pragma warning restore 618
        }

        #endregion

        #region Implementation of IDockLoginAPI

        public void getCurrentUser(long callbackId)
        {
            // Signed in means the stored settings hold a login user and no sign-out; the live chat
            // connection is not checked. The token may be empty if no login has finished yet.
            bool loggedIn = !SettingsBL.StaticAccounts.DidSignOut_IxneviaChatService && !string.IsNullOrEmpty(SettingsBL.StaticAccounts.LoginUser_IxneviaChatService);

            if (loggedIn)
            {
                string username = SettingsBL.StaticAccounts.LoginUser_IxneviaChatService;
                string passwordHash = getLastUserHashedPassword();
                string token = LoginSession.Instance.LoginService.LoggedInUserToken;

                StoreCallback.getCurrentUserSuccessCallback(callbackId, username, passwordHash, token);
            }
            else
            {
                StoreCallback.getCurrentUserErrorCallback(callbackId, "Not signed in.");
            }
        }

        public void getLastLoggedInUserId(long callbackId)
        {
            string login = SettingsBL.StaticAccounts.LoginUser_IxneviaChatService;
            string username = SettingsBL.StaticAccounts.LoginUsernameOrEmail_IxneviaChatService;
            string passwordHash = getLastUserHashedPassword();
            bool autoLogin = SettingsBL.StaticAccounts.AutoLogin_IxneviaChatService;
            // Stored values are sent even after sign-out; didSignOut lets the store tell the cases
            // apart.
            bool didSignOut = SettingsBL.StaticAccounts.DidSignOut_IxneviaChatService;

            StoreCallback.getLastLoggedInUserIdCallback(callbackId, username, login, passwordHash, autoLogin, didSignOut);
        }

        public void login(string username, string password, long callbackId=0)
        {
            // Logs in synchronously. A callbackId of 0 means the store wants no reply.
            eLoginResult res = LoginSession.Instance.LoginService.LoginWithResult(username, password);

            if (callbackId != 0)
            {
                switch (res)
                {
                    case eLoginResult.Success:
                        string token = LoginSession.Instance.LoginService.LoggedInUserToken;
                        StoreCallback.loginSuccessCallback(callbackId, username, token);
                        break;
                    default:
                        // Errors are sent as "_ERROR_" plus the declared name of the eLoginResult
                        // value.
                        StoreCallback.loginErrorCallback(callbackId, username,"_ERROR_" + res.GetDeclaredName());
                        break;
                }
            }
        }

        public void logout(long callbackId=0)
        {
            // The user name is read before SignOut, so the reply still names the user who left.
            string username = SettingsBL.StaticAccounts.LoginUser_IxneviaChatService;

            LoginSession.Instance.IxneviaChatService.SignOut();

            if (callbackId != 0)
            {
                // Success is reported without checking the outcome of SignOut.
                StoreCallback.logoutSuccessCallback(callbackId, username);
            }
            
        }

        public void notifyActiveLoginSession(string login, string username, string password, string token, long callbackId = 0)
        {
            // Adopts a login the store already performed, then echoes it as a login success.
            LoginSession.Instance.LoginService.SetLoginDetails(login, username, password, token);

            if (callbackId != 0)
            {
                StoreCallback.loginSuccessCallback(callbackId, username, token);
            }
        }

        #endregion
        
     #region Implementation of IDockSkinsAPI

        public void setDefaultSkin(long callbackId)
        {
            // Null parameters select the default skin. The store then gets the skin-loaded event,
            // a launch event for the default skin app and, with a non-zero id, a success reply.
            LoginSession.Instance.SkinsManager.SetCurrentSkinParameters(null);
            StoreCallback.onDefaultSkinLoaded();
            StoreCallback.onAppLaunched(OwDefaultSkinAppData.DefaultSkinApp);
            if (callbackId != 0) StoreCallback.executeActionSuccessCallback(callbackId);
        }

        #endregion

        #region Implementation of IDockGiveawaysAPI

        public void executeAction(string i_ActionTypeName, string i_ActionDataJson, long callbackId=0)
        {
            // The JSON is parsed into an untyped object, so CreateAction gets whatever structure
            // Newtonsoft produces for it.
            object actionData = JsonConvert.DeserializeObject(i_ActionDataJson);
            ActionBase action = LoginSession.Instance.ActionsManager.CreateAction(i_ActionTypeName, actionData);

            if (action != null)
            {
                // Execution is queued on the dispatcher with the origin "marketplace". Its
                // completion delegate replies only when callbackId is non-zero.
                Application.Current.Dispatcher.BeginInvoke(
                    new Action<string, Action<object>>(action.Execute),
                    "marketplace",
                    new Action<object>(
                        (x) =>
                        {
                            if (callbackId != 0)
                            {
                                try
                                {
                                    // Only a boxed true counts as success; false, null or any
                                    // other value gets the error reply.
                                    if ((x is bool) && ((bool)x))
                                    {
                                        StoreCallback.executeActionSuccessCallback(callbackId);
                                    }
                                    else
                                    {
                                        StoreCallback.executeActionErrorCallback(callbackId, "could not execute action.");
                                    }
                                }
                                catch (Exception exc)
                                {
                                    // An exception while replying is logged and not passed on,
                                    // since the completion runs with no caller to take it.
                                    s_Logger.LogError("executeAction error: " + exc.ToString());
                                }
                            }
                        }
                    )
                );
                return;
            }
            else
            {
                // An action type name that CreateAction cannot resolve gets an immediate error
                // reply when a callbackId was given.
                if (callbackId != 0)
                {
                    StoreCallback.executeActionErrorCallback(callbackId, "could not create action.");
                }
            }
        }

        #endregion

        #region Implementation of IDockMyGamesAPI

        /// <summary>
        /// Turns the server's redeem result into the store's RedeemAppResult, mapping the package
        /// id and adding the app title.
        /// </summary>
        class RedeemAppCodeHandler
        {
            long m_callbackId;
            IStoreCallbackAPI m_callback;

            public void Run(string code, long callbackId, IStoreCallbackAPI callback)
            {
                m_callbackId = callbackId;
                m_callback = callback;

                LoginSession.Instance.AppsManager.RedeemCodeAsync(code, handleResult);
            }

            void handleResult(dtoRedeemAppResult result)
            {
                RedeemAppResult storeResult = new RedeemAppResult();
                storeResult.Status = result.Status;

                // With no AppID, the server status is sent as an error and no other field is
                // filled in.
                if (result.AppID == null)
                {
                    if (m_callback != null)
                    {
                        m_callback.redeemAppCodeErrorCallback(m_callbackId, storeResult);
                    }

                    return;
                }

                string newPkgID;
                // The server's id is mapped to the new package id. When there is no mapping, the
                // status becomes CodeNotFound, and the debugger breaks only if one is attached.
                if (ODKv2ExtensionDataManager.OldToNewPackageIdMapping.TryGetValue(result.AppID, out newPkgID))
                {
                    storeResult.AppID = ODKv2ExtensionDataManager.OldToNewPackageIdMapping[result.AppID];
                }
                else
                {
                    s_Logger.LogWarning("Could not find app with UID '{0}'", result.AppID);
                    result.Status = eRedeemResultStatus.CodeNotFound;
                    if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                }

                storeResult.AuthorizationKey = result.AuthorizationKey;

                // The title lookup uses the server's original AppID, not the mapped one; without
                // package info the status also becomes CodeNotFound.
                PackageInfo packageInfo = LoginSession.Instance.PackageUpdateDataManager.GetPackageInfo(result.AppID);

                if (packageInfo != null)
                {
                    storeResult.AppName = packageInfo.Title;
                }
                else
                {
                    result.Status = eRedeemResultStatus.CodeNotFound;
                    if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                    s_Logger.LogWarning("Could not find app with UID '{0}'", result.AppID);
                }

                // Copied again because the checks above may have changed result.Status after the
                // first copy. Only EverythingIsOK is sent as success.
                storeResult.Status = result.Status;
                if (result.Status == eRedeemResultStatus.EverythingIsOK)
                {
                    if (m_callback != null)
                    {
                        m_callback.redeemAppCodeSuccessCallback(m_callbackId, storeResult);
                    }
                }
                else
                {
                    if (m_callback != null)
                    {
                        m_callback.redeemAppCodeErrorCallback(m_callbackId, storeResult);
                    }
                }
            }
        }

        #endregion
    }
}
