using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework;

namespace IxneVia.Client.Core.ViewModels
{
    public partial class WindowsManager
    {
        /// <summary>
        /// A message box the business layer asks for is shown by the message box manager, under
        /// the window id as the caller gave it (a legacy window id included).
        /// </summary>
        partial void listenToNotificationWindowRequests()
        {
            LoginSession.Instance.WindowsManagerBL.OpenNotificationWindow += (sender, e) =>
                RunOnGUI.RunGUIAsync(() => MessageAndErrorWindowsManagerObj.OpenMessageBoxWindow(e.MessageBoxWindowProperties, e.WindowID, false, null));
        }
    }
}
