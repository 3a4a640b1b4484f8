using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.Core.Windows;

namespace IxneVia.Client.Core.ViewModels
{
    public partial class WindowsManager
    {
        /// <summary>
        /// A web-app window the business layer asks for opens (a new one when asked so) at the
        /// given address.
        /// </summary>
        partial void listenToWebAppWindowRequests()
        {
            LoginSession.Instance.WindowsManagerBL.OpenGenericWebappWindow += (sender, e) => RunOnGUI.RunGUIAsync(() =>
            {
                WindowWebAppGeneric window = (WindowWebAppGeneric)GetWindowInstance(typeof(WindowWebAppGeneric), e.NewInstance, e.WindowID);
                if (!string.IsNullOrEmpty(e.Url))
                {
                    window.BrowserHomePage = e.Url;
                    window.GotoHomepage();
                }

                ShowAndActivateWindow(window);
            });
        }
    }
}
