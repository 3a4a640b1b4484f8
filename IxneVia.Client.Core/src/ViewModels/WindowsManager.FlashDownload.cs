using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.Core.Windows;

namespace IxneVia.Client.Core.ViewModels
{
    public partial class WindowsManager
    {
        public void OpenFlashDownloadWindow()
        {
            OpenWindow<WindowFlashDownload>();
        }

        partial void listenToFlashDownloadRequests()
        {
            LoginSession.Instance.WindowsManagerBL.OpenFlashDownloadWindow += (sender, e) => RunOnGUI.RunGUIAsync(OpenFlashDownloadWindow);
        }
    }
}
