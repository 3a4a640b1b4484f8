/*
 * Takes a screenshot, scaled by ImageHelper.ResizeImage with the argument 800, and exposes it for
 * binding. When the overlay model is in the foreground, the overlay service writes the capture to
 * a temporary file and an event handler completes the capture asynchronously. Otherwise the
 * primary screen is copied synchronously. Both paths clear the cached ImageSource and JPEG bytes
 * and then set CaptureReady, which notifies bindings. JpegRawData stays null until ImageSource has
 * been read after a capture.
 */
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Media;
using IxneVia.BL.Interfaces.EventArgs;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.CommonUtils;


namespace IxneVia.Client.BL.ObjectModel
{
    public class ScreenCapture : INotifyPropertyChanged
    {
        private Bitmap m_Bitmap;
        private eCaptureState m_CaptureState;
        private ImageSource m_ImageSource;

        /// <summary>
        /// Fixed path in the app data folder, overwritten by every overlay capture.
        /// </summary>
        private readonly string m_TemporaryFileName;

        public byte[] ImageStream { get; set; }

        public byte[] JpegRawData { get; private set; }

        public eCaptureState CaptureState
        {
            get
            {
                return m_CaptureState;
            }
            set
            {
                if (m_CaptureState != value)
                {
                    m_CaptureState = value;
                    // Besides CaptureState, "ScreenCapture" and "ImageSource" are raised, so
                    // bindings re-read the image when the state reaches CaptureReady.
                    OnPropertyChanged(new PropertyChangedEventArgs("CaptureState"));
                    OnPropertyChanged(new PropertyChangedEventArgs("ScreenCapture"));
                    OnPropertyChanged(new PropertyChangedEventArgs("ImageSource"));
                }
            }
        }

        public ImageSource ImageSource
        {
            get
            {
                // The conversion happens lazily, once per capture. JpegRawData is produced only
                // here, as a side effect.
                if (m_ImageSource == null && m_Bitmap != null)
                {
                    m_ImageSource = ImageHelper.ConvertToImageSource(m_Bitmap);
                    JpegRawData = ImageHelper.CreateJpeg(m_ImageSource, 90, "");
                }
                return m_ImageSource;
            }
        }

        public ScreenCapture()
        {
            CaptureState = eCaptureState.Idle;
            m_TemporaryFileName = Path.Combine(SettingsManager.IxneviaAppDataFolder, "ScreenCapture.bmp");
        }

        public void CaptureSnapShotFromOverlay()
        {
            if (LoginSession.Instance.OverlayService.Model.InForeground)
            {
                // Subscribes before requesting the capture so the ready event cannot be missed;
                // the handler removes itself. CaptureState is not set to Capturing on this path.
                LoginSession.Instance.OverlayService.CaptureImageReadyEvent += OverlayService_CaptureImageReadyEvent;
                LoginSession.Instance.OverlayService.CaptureGameScreen(m_TemporaryFileName, false);
            }
            else
            {
                CaptureState = eCaptureState.Capturing;
                m_Bitmap = CaptureFromScreen();
                m_Bitmap = ImageHelper.ResizeImage(m_Bitmap, 800) as Bitmap;
                // Clearing both caches makes the next ImageSource read convert the new bitmap and
                // regenerate the JPEG bytes.
                m_ImageSource = null;
                JpegRawData = null;
                CaptureState = eCaptureState.CaptureReady;
            }
        }

        private Bitmap CaptureFromScreen()
        {
            Bitmap bmpScreenShot = new Bitmap((int)SystemParameters.PrimaryScreenWidth, (int)SystemParameters.PrimaryScreenHeight, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            Graphics g = Graphics.FromImage(bmpScreenShot);
            // Copies from the screen origin into the bitmap's origin, for the full bitmap size.
            g.CopyFromScreen(0, 0, 0, 0, bmpScreenShot.Size, CopyPixelOperation.SourceCopy);

            return bmpScreenShot;
        }

        private void OverlayService_CaptureImageReadyEvent(object sender, CaptureScreenShotEventArgs i_Args)
        {
            // Unsubscribes first, so the handler runs once per capture request. The loaded file
            // bitmap is disposed after resizing, which releases the temporary file.
            LoginSession.Instance.OverlayService.CaptureImageReadyEvent -= OverlayService_CaptureImageReadyEvent;
            Bitmap loadedBitmap = new Bitmap(i_Args.FileName);
            m_Bitmap = ImageHelper.ResizeImage(loadedBitmap, 800) as Bitmap;
            loadedBitmap.Dispose();
            m_ImageSource = null;
            JpegRawData = null;
            CaptureState = eCaptureState.CaptureReady;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if(PropertyChanged!=null)
            {
                PropertyChanged(this, e);
            }
        }
    }
}
