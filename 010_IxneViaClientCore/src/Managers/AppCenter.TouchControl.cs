using IxneVia.Client.BL;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.ODKAdapters;

namespace IxneVia.Client.Core.Managers
{
    /// <summary>
    /// The touch controls part of the application center: a touch-control app that is installed
    /// gets its game's touch-control settings and skins (TCManager.InitializeTCApp).
    /// </summary>
    public partial class AppCenter
    {
        partial void joinTouchControlApps()
        {
            LoginSession.Instance.ExtensionDataManager.ExtensionInstalled += (sender, e) => initializeTouchControlApp(e.ExtensionData);
            if (LoginSession.Instance.TCManager != null)
            {
                createTouchControlViewModels();
            }
        }

        /// <summary>
        /// The view models of the touch-control guidance and trial timer, which open and close
        /// their windows as the touch-control manager asks (AppCenter.TouchControlWindows.cs).
        /// </summary>
        partial void createTouchControlViewModels();

        private static void initializeTouchControlApp(ExtensionData i_ExtensionData)
        {
            TouchControlSettings app = i_ExtensionData.Data as TouchControlSettings;
            TCManager touchControls = LoginSession.Instance.TCManager;
            if (app == null || touchControls == null)
            {
                return;
            }

            touchControls.InitializeTCApp(app.ID, app.GameClassID, TCManager.GetShowJoystickNotificationFromTCWidgetId(app.ID), i_ExtensionData);
        }
    }
}
