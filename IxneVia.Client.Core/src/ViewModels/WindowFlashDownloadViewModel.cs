using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Managers;
using Resources = IxneVia.Client.Core.Properties.Resources;
using System.Net;
using System.Diagnostics;
using IxneVia.Client.CommonUtils.Utils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.Locales;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.Client.CommonUtils.SharedFramework;

namespace IxneVia.Client.Core.ViewModels
{
    public class WindowFlashDownloadViewModel : BaseWindowViewModel
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        public string InstallFlashPlayerMessage
        {
            get
            {
                if (string.IsNullOrEmpty(m_InstallFlashPlayerMessage))
                {
                    m_InstallFlashPlayerMessage = string.Format(ResourcesCommon.WindowFlashInstall_Message, LoginSession.Instance.SettingsManager.ClientNameDefinitizedInMiddleOfSentence);
                }
                return m_InstallFlashPlayerMessage;
            }
        }

        public static readonly DependencyProperty DownloadProgessProperty =
           DependencyProperty.Register("DownloadProgess", typeof(int), typeof(WindowFlashDownloadViewModel));

        public static readonly DependencyProperty DownloadProgressLabelProperty =
           DependencyProperty.Register("DownloadProgressLabel", typeof(string), typeof(WindowFlashDownloadViewModel));

        public int DownloadProgess
        {
            get { return (int)GetValue(WindowFlashDownloadViewModel.DownloadProgessProperty); }
            set { SetValue(WindowFlashDownloadViewModel.DownloadProgessProperty, value); }
        }

        public string DownloadProgressLabel
        {
            get { return (string)GetValue(WindowFlashDownloadViewModel.DownloadProgressLabelProperty); }
            set { SetValue(WindowFlashDownloadViewModel.DownloadProgressLabelProperty, value); }
        }

        public WebClient WebClient
        {
            get
            {
                if (m_WebClient == null)
                {
                    m_WebClient = new WebClient();
                }
                return m_WebClient;
            }
        }

        #region ctor
        public WindowFlashDownloadViewModel()
            : base("WindowFlashDownload", false)//Not PreLogin
        {
            m_FlashPlayerVersionCheckingTimer = new ExtendedTimer
            {
                AllowReentrant = false,
                OnTimer = (sender, e) =>
                {
                    pollFlashPlayerVersion();
                },
                IntervalMilli = 200,
            };

            this.m_macromediaFlashGameCrushSOLFolder = Path.Combine(SettingsManager.ApplicationDataFolder, k_MacromediaFlashGameCrushSOLFolder);
            this.m_macromediaFlashGameCrushSOLFile = Path.Combine(m_macromediaFlashGameCrushSOLFolder, "settings.sol");
        }

        private void pollFlashPlayerVersion()
        {
            LoginSession.Instance.SettingsManager.ReCheckFlashVersionFromRegistry();
            bool sFlashOk = LoginSession.Instance.SettingsManager.IsFlashPlayerVersionStandsForPrerequsite();
            if (sFlashOk)
            {
                m_FlashPlayerVersionCheckingTimer.Stop();
                Dispatcher.BeginInvoke(new Action(() =>
                                                  {
                                                      Application.Current.Exit += (sender, e) =>
                                                                                  {
                                                                                      Process.Start(Application.ResourceAssembly.Location);
                                                                                  };
                                                      Application.Current.Shutdown();
                                                  }));
            }
        }

        #endregion

        #region Constants

        private const string k_MacromediaFlashGameCrushSOLFolder = @"Macromedia\Flash Player\macromedia.com\support\flashplayer\sys\#www.gamecrush.com";
       
        private const string k_FlashPlayerDownloadUrl64Bit = "http://aihdownload.adobe.com/bin/install_flashplayer11x64_mssd_aih.exe";
        private const string k_FlashPlayerDownloadUrl32Bit = "http://aihdownload.adobe.com/bin/install_flashplayer11x32_mssd_aih.exe";
        private const string k_FlashPlayerDownloadUrlGeneral = "http://fpdownload.macromedia.com/get/flashplayer/current/licensing/win/install_flash_player_16_plugin.exe";
        
        private const string k_FlashPlayerFileName = "install_flash_player.exe";

        #endregion

        #region Fields
        private ExtendedTimer m_FlashPlayerVersionCheckingTimer;
        private string m_TempFolder = Environment.GetEnvironmentVariable("TEMP") + @"\";
        private string m_InstallFlashPlayerMessage;
        private WebClient m_WebClient;
        private string m_macromediaFlashGameCrushSOLFolder;
        private string m_macromediaFlashGameCrushSOLFile;
        #endregion

        #region Methods
        public void DownloadAndInstallFlashPlayer()
        {
            DownloadProgess = 0;

            WebClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(webClient_DownloadProgressChanged);
            WebClient.DownloadFileCompleted += new AsyncCompletedEventHandler(webClient_DownloadFileCompleted);

            string url = LoginSession.Instance.GetSystemParam(eSystemParamTypeString.FlashPlayerDownloadURL, k_FlashPlayerDownloadUrlGeneral);
            WebClient.DownloadFileAsync(new Uri(url), Path.Combine(m_TempFolder, k_FlashPlayerFileName));
        }

        void webClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            WebClient.DownloadProgressChanged -= new DownloadProgressChangedEventHandler(webClient_DownloadProgressChanged);
            WebClient.DownloadFileCompleted -= new AsyncCompletedEventHandler(webClient_DownloadFileCompleted);
            if (e.Error != null || e.Cancelled)
                return;

            DownloadProgess = 100;
            DownloadProgressLabel = ResourcesCommon.WindowFlashInstall_DownloadFlashCompleted;
            InstallFlashPlayer();
        }

        void webClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            DownloadProgess = e.ProgressPercentage;
            DownloadProgressLabel = string.Format(ResourcesCommon.WindowFlashInstall_DownloadProgress, e.BytesReceived / 1024d / 1024d, e.TotalBytesToReceive / 1024d / 1024d);
        }

        internal void InstallFlashPlayer()
        {
            m_FlashPlayerVersionCheckingTimer.StartIn(-1);
            try
            {
                System.Diagnostics.Process Proc = new System.Diagnostics.Process();
                Proc.StartInfo.FileName = Path.Combine(m_TempFolder, k_FlashPlayerFileName);
                Proc.Start();
            }
            catch (Exception exc)
            {
                s_Logger.HandleCatch(exc);
            }
        }

        internal void CancelFlashInstall()
        {
            WebClient.CancelAsync();
            WebClient.DownloadProgressChanged -= new DownloadProgressChangedEventHandler(webClient_DownloadProgressChanged);
            WebClient.DownloadFileCompleted -= new AsyncCompletedEventHandler(webClient_DownloadFileCompleted);
        }

        #endregion

    }
}
