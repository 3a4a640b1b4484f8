using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.Core.Windows;

namespace IxneVia.Client.Core.ViewModels
{
    public partial class WindowsManager
    {
        /// <summary>
        /// A sign-in page the business layer asks for opens in the social network sign-in window of
        /// its id (hidden when asked so); the business layer closes it by the same id.
        /// </summary>
        partial void listenToAuthorizationWindowRequests()
        {
            LoginSession.Instance.WindowsManagerBL.OpenAuthorizationWindow += (sender, e) => RunOnGUI.RunGUIAsync(() =>
            {
                WindowSocialNetworkAuth window = (WindowSocialNetworkAuth)GetWindowInstance(typeof(WindowSocialNetworkAuth), false, e.WindowID);
                window.Open(e.Url);
                if (!e.WindowIsHidden)
                {
                    ShowAndActivateWindow(window);
                }
            });
            LoginSession.Instance.WindowsManagerBL.CloseAuthorizationWindow += windowID =>
                RunOnGUI.RunGUIAsync(() => GetExistingWindowInstance(typeof(WindowSocialNetworkAuth), System.Windows.Application.Current.Windows, windowID)?.Close());
        }
    }
}
