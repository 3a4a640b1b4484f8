using System.IO;
using Resources = IxneVia.Client.Core.Properties.Resources;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Managers;

namespace IxneVia.Client.Core.ViewModels
{
    public class WindowGameCrushViewModel : WindowWebAppBaseViewModel
    {
        #region Ctor and Cctor
        public WindowGameCrushViewModel()
            : base("WindowGameCrush", true)
        {
            InitFlashWebcamPrivacySettings();
            CloseWindowSequence = eCloseWindowSequence.Close;
        }

        static WindowGameCrushViewModel()
        {
            m_macromediaFlashGameCrushSOLFolder = System.IO.Path.Combine(BL.Managers.SettingsManager.ApplicationDataFolder, k_MacromediaFlashGameCrushSOLFolder);
            m_macromediaFlashGameCrushSOLFile = Path.Combine(m_macromediaFlashGameCrushSOLFolder, "settings.sol");
        }
        #endregion  

        #region Functionality

        internal void CheckForInstalledFlashVersion()
        {
            if (!this.isFlashPlayerVersionStandsForPrerequsite())
            {
                WindowsManager.Instance.OpenFlashDownloadWindow();
            }
        }

        public bool isFlashPlayerVersionStandsForPrerequsite()
        {
            bool flashVersionStandsForPrerequsite = false;

            int flashMajorVersionAsInt;
            if ((int.TryParse(LoginSession.Instance.SettingsManager.InstalledFlashPlayerMajorVersion, out flashMajorVersionAsInt)) &&
                (k_MinimumFlashPlayerVersionRequired <= flashMajorVersionAsInt))
            {
                    flashVersionStandsForPrerequsite = true;
            } 

            return flashVersionStandsForPrerequsite;
        }

        public static void InitFlashWebcamPrivacySettings()
        {
            if (!WebcamIsAllowedForGameCrush())
            {
                AllowFlashWebcam();
            }
        }

        public bool ShowFlashWebcamPrivacyMsg = true;
        internal void openWebCamNotificationWindow()
        {
            if (ShowFlashWebcamPrivacyMsg)
            {
                if (!WebcamIsAllowedForGameCrush())
                {

                    WindowsManager.Instance.MessageAndErrorWindowsManagerObj.ShowMessage_GCamWebcamAuthorization();
                    ShowFlashWebcamPrivacyMsg = false;
                }
            }
        }

        private static bool WebcamIsAllowedForGameCrush()
        {
            bool isAllowed = true;

            if (!Directory.Exists(m_macromediaFlashGameCrushSOLFolder))
            {
                isAllowed = false;
            }
            else if (!File.Exists(m_macromediaFlashGameCrushSOLFile))
            {
                isAllowed = false;
            }
            else
            {
                using (var fileStream = new FileStream(m_macromediaFlashGameCrushSOLFile, FileMode.Open))
                {
                    int myByte;

                    int fromResourcesByte = 0;
                    int numOfbytesInResources = 0;
                    do
                    {
                        myByte = fileStream.ReadByte();
                        if (Resources.GameCrushFlashSettingsSOL.Length > numOfbytesInResources)
                        {
                            fromResourcesByte = Resources.GameCrushFlashSettingsSOL[numOfbytesInResources];
                            numOfbytesInResources++;
                        }
                        else
                        {
                            isAllowed = false;
                            break;
                        }

                    } while ((myByte == fromResourcesByte) && (myByte != -1));

                    fileStream.Close();
                    if ((myByte - fromResourcesByte) == 0 || myByte == -1)
                    {
                        isAllowed = true;
                    }
                    else
                    {
                        isAllowed = false;
                    }
                }
            }

            return isAllowed;
        }

        public static void AllowFlashWebcam()
        {
            try
            {
                if (!Directory.Exists(m_macromediaFlashGameCrushSOLFolder))
                {
                    Directory.CreateDirectory(m_macromediaFlashGameCrushSOLFolder);

                }
                File.WriteAllBytes(m_macromediaFlashGameCrushSOLFile, Resources.GameCrushFlashSettingsSOL);
            }
            catch { }
        }

        #endregion	

        #region Constants
        private const string k_MacromediaFlashGameCrushSOLFolder = @"Macromedia\Flash Player\macromedia.com\support\flashplayer\sys\#www.gamecrush.com";
     
        private static string m_macromediaFlashGameCrushSOLFolder;
        private static string m_macromediaFlashGameCrushSOLFile;
        
        private const int k_MinimumFlashPlayerVersionRequired = 10;

        #endregion
    }
}
