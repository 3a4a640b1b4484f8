/*
 * Calls back into the store with app results and events. Replies carry the callbackId of the
 * matching request, and failures carry both a message and a code.
 */
using IxneVia.BL.Interfaces.Enums;

namespace IxneVia.BL.Interfaces.Service
{
    public interface IStoreAppsCallbackAPI
    {
        void getAppStatusCallback(long callbackId, eInstallState installState);
        void onActionSuccessfulCallback(long callbackId);

        /// <summary>
        /// Shared failure reply: it reports an error message and an error code for the request with
        /// this callbackId.
        /// </summary>
        void onActionFailureCallback(long callbackId, string errorMsg, string errorCode);
        
        void getLocalAppsSuccessCallback(long callbackId, LocalAppData[] localApps, AppType i_AppType);

        void redeemAppCodeSuccessCallback(long callbackId, RedeemAppResult result);
        void redeemAppCodeErrorCallback(long callbackId, RedeemAppResult result);

        // Events

        void onAppInstalled(LocalAppData appData);
        void onAppUninstalled(LocalAppData appData);
        /// <summary>
        /// Progress is reported by uid and not by LocalAppData, unlike the other events here.
        /// </summary>
        void onAppInstallationProgressChanged(string uid, int progress);

        void onAppLaunched(LocalAppData appData);
        void onAppClosed(LocalAppData appData);

        /// <summary>
        /// Unlike the other events, dock changes carry a callbackId along with the app data.
        /// </summary>
        void onAppRemovedFromDock(long callbackId, LocalAppData appData);
        void onAppAddedToDock(long callbackId, LocalAppData appData);
    }
}
