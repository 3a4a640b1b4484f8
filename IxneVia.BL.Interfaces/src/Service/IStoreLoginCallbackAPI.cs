/*
 * Login replies and events sent to the store, each request answered with a success or error
 * callback.
 */
using IxneVia.BL.Interfaces.Enums;

namespace IxneVia.BL.Interfaces.Service
{
    public interface IStoreLoginCallbackAPI
    {
        void getCurrentUserSuccessCallback(long callbackId, string username, string passwordHash, string token);
        void getCurrentUserErrorCallback(long callbackId, string errorMsg);

        /// <summary>
        /// Returns the stored login state in a single call, including the autoLogin and didSignOut
        /// flags.
        /// </summary>
        void getLastLoggedInUserIdCallback(long callbackId, string login, string username, string passwordHash, bool autoLogin, bool didSignOut);

        void loginSuccessCallback(long callbackId, string username, string token);
        void loginErrorCallback(long callbackId, string username, string errorMsg);

        void logoutSuccessCallback(long callbackId, string username);
        void logoutErrorCallback(long callbackId, string username, string errorMsg);

        // Events

        void onLoginStateChanged(string status, eCSConnectionStatus connectionStatus, string userId, string token);
        void onUserProfileChanged();
    }
}
