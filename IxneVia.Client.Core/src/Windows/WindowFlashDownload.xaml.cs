/*
 * Drives a Flash Player download-and-install window through its view model, taken from the
 * DataContext. The download button subscribes to the view model's WebClient completion event,
 * swaps itself for a progress bar and label, and starts the download. On completion, errors are
 * logged, the handler is removed and the install button is shown, whether or not the download
 * failed. Both close buttons cancel the install before closing.
 */
using System.ComponentModel;
using System.Windows;
using IxneVia.Client.Core.Windows;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.ViewModels;
using System.Diagnostics;

namespace IxneVia.Client.Core.Windows
{
    public partial class WindowFlashDownload : WindowBase
    {
        static readonly ILogger s_Logger = LogHelper.GetLogger();
        WindowFlashDownloadViewModel m_VM;

        public WindowFlashDownload()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which sets the DataContext; the cast throws if the
            // DataContext is of another type.
            m_VM = (WindowFlashDownloadViewModel)this.DataContext;
        }

        private void Btn_Download_Install_Flash_Click(object sender, RoutedEventArgs e)
        {
            // Subscribing before the download starts ensures the completion event cannot fire
            // before the handler is attached.
            m_VM.WebClient.DownloadFileCompleted += m_WebClient_DownloadFileCompleted;
            this.Btn_Download_Install_Flash.Visibility = Visibility.Hidden;
            this.progressBarDownload.Visibility = Visibility.Visible;
            this.lblProgress.Visibility = Visibility.Visible;
            m_VM.DownloadAndInstallFlashPlayer();
        }

        private void m_WebClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                s_Logger.LogError("Could not download flash player: " + e.Error);

                if (Debugger.IsAttached)
                    Debugger.Break();
            }
            // The handler removes itself, so each download's subscription ends when that download
            // completes.
            m_VM.WebClient.DownloadFileCompleted -= m_WebClient_DownloadFileCompleted;
            this.progressBarDownload.Visibility = Visibility.Hidden;
            // The install button is shown even when e.Error was set above.
            this.Btn_Install_Flash.Visibility = Visibility.Visible;
        }

        private void Btn_Install_Flash_Click(object sender, RoutedEventArgs e)
        {
            m_VM.InstallFlashPlayer();
        }

        private void BtnCloseFlashPlayerInstall_Click(object sender, RoutedEventArgs e)
        {
            m_VM.CancelFlashInstall();
            Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.m_VM.CancelFlashInstall();
            this.Close();
        }
    }
}
