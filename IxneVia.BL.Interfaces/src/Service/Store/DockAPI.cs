/*
 * Declares two sides of a request-and-reply contract: IDockStoreAPI gathers request methods by
 * area (apps, games, game settings, subscriptions, login, skins), and IStoreCallbackAPI gathers
 * the reply and notification methods. A request that carries a long callbackId is answered by a
 * name-matched method on the callback side that receives the same value. For example, getMyGames
 * is answered by getMyGamesSuccessCallback or getMyGamesErrorCallback. Every method on both sides
 * returns void, so all results travel through callbacks. Callback-side methods without a
 * callbackId answer no request and act as notifications.
 */
using System.Collections.Generic;
using IxneVia.BL.Interfaces.Enums;

namespace IxneVia.BL.Interfaces.Service.Store
{
    /// <summary>
    /// Combines every store callback group, so an implementer must provide all of them.
    /// </summary>
    public interface IStoreCallbackAPI : IStoreAppsCallbackAPI,IStoreGamesCallbackAPI,IStoreGamesSettingsCallbackAPI,IStoreLoginCallbackAPI,IStoreSkinsCallbackAPI
    {
        void showStore(string origin, string section, string category);
        void hideStore();
        void closeStore();
        void minimizeStore();
        void onDockForegroundChanged(bool isInForeground);
        void onIxneviaShutdown();
        /// <summary>
        /// The callbackId ties each callback to the request that supplied the same identifier.
        /// </summary>
        void getResourceCallback(long callbackId, byte[] buffer, string mimeType);
        void getDockVisibilityStatusCallback(long callbackId, bool isVisible);
        void showDockCallback(long callbackId);
        void onDockVisibilityChanged(bool dockVisibility);
        void onStoreUpdated(string newVersion);
        /// <summary>
        /// Answers Ping, and unlike most replies it takes no callbackId.
        /// </summary>
        void pong();
        void onIxneviaLanguageChanged(string i_NewLanguage);
        /// <summary>
        /// SuccessCallback and ErrorCallback are not tied by name to one request, so only the
        /// callbackId shows what they answer.
        /// </summary>
        void SuccessCallback(long callbackId, object data);
        void ErrorCallback(long callbackId, string reason);
    }

    public interface IStoreAppsCallbackAPI
    {
        /// <summary>
        /// Reply to getAppStatus, carrying the same callbackId.
        /// </summary>
        void getAppStatusCallback(long callbackId, eInstallState installState);
        /// <summary>
        /// These outcome replies are not tied by name to one request, and a failure carries both a
        /// message and a code.
        /// </summary>
        void onActionSuccessfulCallback(long callbackId);
        void onActionFailureCallback(long callbackId, string errorMsg, string errorCode);

        /// <summary>
        /// Reply to getLocalApps, which also carries an AppType as the request does.
        /// </summary>
        void getLocalAppsSuccessCallback(long callbackId, LocalAppData[] localApps, AppType i_AppType);

        void getLocalAppSuccessCallback(long callbackId, LocalAppData localApp);

        void getTemporarilyAllowedAppsCallback(long callbackId, List<string> apps);
        /// <summary>
        /// From here to the end of this interface, every method except onAppRemovedFromDock and
        /// onAppAddedToDock lacks a callbackId, so those methods are notifications.
        /// </summary>
        void onAppInstalled(LocalAppData appData);
        void onAppUninstalled(LocalAppData appData);
        /// <summary>
        /// Progress arrives as an int keyed by uid rather than as full app data.
        /// </summary>
        void onAppInstallationProgressChanged(string uid, int progress);
        void onAppLaunched(LocalAppData appData);
        void onAppClosed(LocalAppData appData);
        /// <summary>
        /// Unlike its neighbours this method takes a callbackId, so it can answer
        /// removeAppFromDock; its extra bool is named callback.
        /// </summary>
        void onAppRemovedFromDock(long callbackId, LocalAppData appData, bool callback);
        void onAppAddedToDock(long callbackId, LocalAppData appData);
        void onAppDesktopShortcutAdded(string uid);
        void onAppDesktopShortcutRemoved(string uid);
        void onAppTemporarilyAllowed(string uid);
    }

    public interface IStoreGamesCallbackAPI
    {
        /// <summary>
        /// getMyGames has a success reply with an array of games and an error reply with a message,
        /// both under its callbackId.
        /// </summary>
        void getMyGamesSuccessCallback(long callbackId, InstalledGameData[] gamesData);
        void getMyGamesErrorCallback(long callbackId, string errorMsg);
        /// <summary>
        /// scanForGames has three reply kinds under its callbackId: completion, error, and progress
        /// with a double percentage.
        /// </summary>
        void scanForGamesCompleteCallback(long callbackId);
        void scanForGamesErrorCallback(long callbackId, string errorMsg);
        void scanForGamesProgressCallback(long callbackId, double percentage);
        void launchGameCallback(long callbackId);

        /// <summary>
        /// Reply to getCurrentlyPlayedGame, carrying a single InstalledGameData despite the plural
        /// parameter name.
        /// </summary>
        void getCurrentlyPlayedGameCallback(long callbackId, InstalledGameData gamesData);
        void onGameAddedOrUpdated();
        void setScannedGamesDetected(bool anyScannedGamesDetected);
    }

    public interface IStoreGamesSettingsCallbackAPI
    {
        void onGameSettingsModified(StoreGameSettings settings);
        /// <summary>
        /// getAll is answered with an array of settings, and getGame with one.
        /// </summary>
        void getAllCallback(long callbackId, StoreGameSettings[] gamesSettings);
        void getGameCallback(long callbackId, StoreGameSettings gameSettings);
        void getHotkeyCallback(long callbackId, HotkeyInformation hotkey);
        /// <summary>
        /// The errorReason defaults to null, so a call that succeeds can leave it out.
        /// </summary>
        void setAppAutoLaunchCallback(long callbackId, int gameClassId, bool succeeded, string errorReason=null);
    }

    public interface IStoreLoginCallbackAPI
    {
        void performLoginSuccessCallback(long callbackId);

        void performSocialLoginErrorCallback(long callbackId, string errorMsg);

        /// <summary>
        /// Success reply to getCurrentUser, which passes the whole profile as separate arguments,
        /// including an encoded token and flags for suspended and developer.
        /// </summary>
        void getCurrentUserSuccessCallback(long callbackId, bool expired, string email, string username, string nickname, string avatar, bool verified, string encodedToken, bool suspended, bool developer);

        /// <summary>
        /// Reply to cancelAccountDeletion, which carries success, an error text and a numeric code
        /// in one call rather than in separate success and error methods.
        /// </summary>
        void performCancelAccountDeletion(long callbackId, bool sucess, string error, int errorCode);

        void getCurrentUserErrorCallback(long callbackId, string errorMsg);

        /// <summary>
        /// Reply to getLastLoggedInUserId, carrying a password hash and the autoLogin and
        /// didSignOut flags.
        /// </summary>
        void getLastLoggedInUserIdCallback(long callbackId, string login, string username, string passwordHash, bool autoLogin, bool didSignOut);

        void loginSuccessCallback(long callbackId, string username, string token);

        void loginErrorCallback(long callbackId, string username ,string errorMsg);

        void logoutSuccessCallback(long callbackId, string username);

        void logoutErrorCallback(long callbackId, string username, string errorMsg);

        void onLoginStateChanged(SocalLoginData info);
        void onUserProfileChanged();
    }

    public interface IStoreSkinsCallbackAPI
    {
        void onDefaultSkinLoaded();
        void executeActionSuccessCallback(long callbackId);
    }

    /// <summary>
    /// Combines every dock request group, and most requests answer later through the callback
    /// interface with the same callbackId.
    /// </summary>
    public interface IDockStoreAPI: IDockAppsAPI,IDockGamesAPI,IDockSubscriptionsAPI,IDockGamesSettingsAPI,IDockLoginAPI,IDockSkinsAPI
    {
        void Initialize();
        /// <summary>
        /// The identifier here is named i_Callback, and showDockCallback takes it back as
        /// callbackId.
        /// </summary>
        void showDock(long i_Callback);
        void hideDock();
        /// <summary>
        /// Answered by getDockVisibilityStatusCallback with a bool.
        /// </summary>
        void getDockVisibilityStatus(long callbackId);
        void handleUrl(string url);
        void WindowVisibilityChanged(bool isVisible, bool isMinimized);
        void HandleRenderProcessCrash();
        void NotifyStoreIsReady();
        void ShutDownIxnevia(bool alsoCloseStore);
        /// <summary>
        /// Answered by pong, which carries no identifier.
        /// </summary>
        void Ping();
        void openSupportWidget();
        void sendLogs(string i_Url, string i_Id);
        void NotifyStoreWasOpen(string args);
    }

    public interface IDockSubscriptionsAPI
    {
        void getAllSubscriptions(long callbackId);
        /// <summary>
        /// Takes two separate callback identifiers, one for when processing starts and one for the
        /// final result.
        /// </summary>
        void subscribe(int planId, long startPrcesscallback, long callback);
    }

    public interface IDockAppsAPI
    {
        void getAppStatus(string uid, long callbackId);
        /// <summary>
        /// installApp takes an AppType, unlike uninstallApp.
        /// </summary>
        void installApp(string uid, AppType appType, long callbackId);
        void uninstallApp(string uid, long callbackId);
        void getLocalApps(long callbackId, AppType i_AppType);
        void getLocalApp(long callbackId, string uid);
        void launchApp(string uid, long callbackId);
        void addAppToDock(string uid, long callbackId);
        void removeAppFromDock(string uid, long callbackId);
        void addAppDesktopShortcut(string uid, long callbackId);
        void removeAppDesktopShortcut(string uid, long callbackId);
        void getTemporarilyAllowedApps(long callbackId);
    }

    public interface IDockGamesAPI
    {
        void getMyGames(long callbackId);
        void scanForGames(long callbackId);
        /// <summary>
        /// Takes no callbackId, so no reply can be tied to this call.
        /// </summary>
        void cancelScanForGames();
        /// <summary>
        /// The identifier is named id here, and launchGameCallback takes it back as callbackId.
        /// </summary>
        void launchGame(int gameClassID, long id);

        void getCurrentlyPlayedGame(long callbackId);
        void manuallyAddGame();
    }

    public interface IDockGamesSettingsAPI
    {
        void getAll(long callbackId);
        void getGame(long callbackId, int gameClassId);
        void getHotkey(long callbackId, string featureId);
        /// <summary>
        /// setOverlay, setFPSEnabled and setFPSLocation take no callbackId, so unlike
        /// setAppAutoLaunch they have no reply tied to them.
        /// </summary>
        void setOverlay(int gameClassId, bool enabled);
        /// <summary>
        /// Answered by setAppAutoLaunchCallback, which gives back the gameClassId and a succeeded
        /// flag.
        /// </summary>
        void setAppAutoLaunch(long callbackId, int gameClassId, string extensionId, bool enabled);
        void setFPSEnabled(int gameClassId, bool enabled);
        void setFPSLocation(int gameClassId, eIndicationPosition location);
    }

    public interface IDockLoginAPI
    {
        /// <summary>
        /// A social login is answered by performLoginSuccessCallback or
        /// performSocialLoginErrorCallback.
        /// </summary>
        void performSocialLogin(eSocialNetwork network, long callbackId);
        void performIxneviaLogin(string username, string password, long callbackId);
        void setToken(string token, long callbackId);
        void getCurrentUser(long callbackId);
        void getLastLoggedInUserId(long callbackId);
        /// <summary>
        /// The callbackId defaults to zero here, so callers may omit it when they do not need an
        /// answer.
        /// </summary>
        void login(string username, string password, long callbackId = 0);
        /// <summary>
        /// Answered by logoutSuccessCallback or logoutErrorCallback, each of which carries the
        /// username.
        /// </summary>
        void logout(long callbackId = 0);
        /// <summary>
        /// The password parameter is named as already encrypted.
        /// </summary>
        void notifyActiveLoginSession(string login, string username, string encryptedPassword, string token, long callbackId = 0);
        void openProfileEditor();
        /// <summary>
        /// Answered by performCancelAccountDeletion on the callback side.
        /// </summary>
        void cancelAccountDeletion(long callbackId);
    }

    public interface IDockSkinsAPI
    {
        void setDefaultSkin(long callbackId);
    }
}
