using IxneVia.Client.Core.Windows;

namespace IxneVia.Client.Core.ViewModels
{
    public partial class WindowsManager
    {
        public void OpenFlashDownloadWindow()
        {
            OpenWindow<WindowFlashDownload>();
        }
    }
}
