/*
 * App requests identified by uid. Each passes a callbackId, and replies arrive through callback
 * methods that take the same id.
 */
namespace IxneVia.BL.Interfaces.Service
{
    public interface IDockAppsAPI
    {
        void getAppStatus(string uid, long callbackId);
        void installApp(string uid, AppType appType, long callbackId);
        void uninstallApp(string uid, long callbackId);
        
        void getLocalApps(long callbackId, AppType i_AppType);
        
        void redeemAppCode(string code, long callbackId);

        void launchApp(string uid, long callbackId);

        void addAppToDock(string uid, long callbackId);
        void removeAppFromDock(string uid, long callbackId);
    }
}
