/*
 * A recorded video media element: it holds the file URI, dimensions, frame rate, codec and length,
 * sharing feed URLs, and a sharing status combined from each network's status. The thumbnail
 * arrives asynchronously: the overlay service writes a capture to a temporary file, the ready
 * handler loads it into a Bitmap and raises Thumbnail, and the Thumbnail getter converts it to an
 * ImageSource once and then disposes the Bitmap. PublicUrl is derived from the two feed URLs and
 * is re-notified when either changes. MovieRawData reads the whole video file into memory lazily
 * and keeps it.
 */
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.EventArgs;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.Utils;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Media;

namespace IxneVia.Client.BL.ObjectModel
{
	/// <summary>
	/// <see cref="Video"/>
	/// </summary>
	public class Video : MediaElementAdapterBase
	{
		#region Data Members

		private static readonly ILogger s_Logger = LogHelper.GetLogger();
		Bitmap m_BitmapThumbnail;
		ImageSource m_Thumbnail;
		string m_FacebookFeedUrl;
		string m_YouTubeFeedUrl;
		string m_UncompressedMovieUri;
		byte[] m_MovieRawData;
		eVideoStatus m_Status;
		bool m_HasRecordedContent = false;
		/// <summary>
		/// The placeholder is filled with the media manager's CurrentTemporaryVideoThumbnail, which
		/// gives each thumbnail its own temporary file name.
		/// </summary>
		private const string k_ThumbnailNameFormat = "TempVideoThumbnail_{0}.bmp";

		string m_ThumbnailPath;
		eCodec m_Codec;
		int m_FPS = 0;
		TimeSpan m_Length = new TimeSpan(0);

		#endregion

		#region Constructor

		public Video(string i_FileUri)
        {
            this.FileUri = i_FileUri;
        }

        public Video(string i_FileUri, int i_Width, int i_Height, int i_Fps) : this(i_FileUri)
        {
            Width = i_Width;
            Height = i_Height;
            FPS = i_Fps;
        }

        #endregion

		#region Properties

		/// <summary>
		/// Null until a thumbnail capture has set the path.
		/// </summary>
		public override string ThumbnailUri
		{
			get { return m_ThumbnailPath; }
		}

		/// <summary>
		/// in the AirplaySlideDialog the Thumbnails dissapear after the thumb is being removed from memmory
		/// </summary>
		public override ImageSource Thumbnail
		{
			get 
			{
				// Converts only once. Afterwards the Bitmap is released and later reads return the
				// cached source, and before the capture handler runs this returns null.
				if (m_Thumbnail == null && m_BitmapThumbnail != null) 
				{					
					//doing the convertion is threadsafe, although the list bind uses the m_ImageSource, need to make sure that it wont crash the UI thread
					m_Thumbnail = ImageHelper.ConvertToImageSource(m_BitmapThumbnail);
					m_BitmapThumbnail.Dispose();
					m_BitmapThumbnail = null;
				}

				return m_Thumbnail;
			}
		}

        public override string PublicUrl
        {
            get 
            {
                // YouTubeFeedUrl wins over FacebookFeedUrl when both are set; if both are null or
                // empty, the result is null.
                string retVal = null;
                if (!string.IsNullOrEmpty(this.YouTubeFeedUrl))
                {
                    retVal = this.YouTubeFeedUrl;
                }
                else if (!string.IsNullOrEmpty(this.FacebookFeedUrl))
                {
                    retVal = this.FacebookFeedUrl;
                }
                return retVal;
            }
        }

        public string FacebookFeedUrl
        {
            get { return m_FacebookFeedUrl; }
            set
            { 
                if (m_FacebookFeedUrl != value)
                {
                    m_FacebookFeedUrl = value;
                    // Only PublicUrl is notified, because it is derived from this value; no
                    // FacebookFeedUrl notification is raised.
                    base.onPropertyChanged(new PropertyChangedEventArgs("PublicUrl"));
                }
            }
        }

        public string YouTubeFeedUrl
        {
            get { return m_YouTubeFeedUrl; }
            set
            {
                if (m_YouTubeFeedUrl != value)
                {
                    m_YouTubeFeedUrl = value;
                    base.onPropertyChanged(new PropertyChangedEventArgs("PublicUrl"));
                }
            }
        }

        public string YouTubeLongUrl
        {
            get 
            {
                // Takes the last segment after '/'. For example, a feed URL ending in "/abc123"
                // gives the id "abc123". A trailing slash gives an empty id, and a null
                // YouTubeFeedUrl throws here.
                string[] split = YouTubeFeedUrl.Split('/');
                return "http://www.youtube.com/watch?v=" + split[split.Length - 1];
            }
        }

		/// <summary>
		/// This property should calculate the combined status of all social networks. - in the future
		/// for now it will simply return the first success/error it encounters
		/// </summary>
		public eSharingStatus SharingStatus
		{
			get 
			{
				// Error and InProgress end the scan at once, while Success is recorded and the
				// scan continues, so the result depends on enumeration order. For example,
				// [Success, InProgress] gives InProgress, and [InProgress, Error] also gives
				// InProgress. An empty collection gives Inactive.
				eSharingStatus retVal = eSharingStatus.Inactive;
				foreach (eSharingStatus curStatus in this.SocialNetworkSharingStatus.Values)
				{
					if (curStatus == eSharingStatus.Error)
					{
						retVal = eSharingStatus.Error;
						break;
					}
					else if (curStatus == eSharingStatus.Success)
					{
						retVal = eSharingStatus.Success;
					}
					else if (curStatus == eSharingStatus.InProgress)
					{
						retVal = eSharingStatus.InProgress;
						break;
					}
				}
				return retVal;
			}
		}

        public string UncompressedMovieUri
        {
            get { return m_UncompressedMovieUri; }
            set
            {
                if (m_UncompressedMovieUri != value)
                {
                    m_UncompressedMovieUri = value;
                }
            }
        }

        public byte[] MovieRawData
        {
            get 
            {
                // A null or empty array triggers a full read of FileUri, so assigning an empty
                // array forces a reload on the next get.
                if (m_MovieRawData == null || m_MovieRawData.Length == 0)
                {
                    m_MovieRawData = FileUtils.ConvertToByteArray(this.FileUri);
                }
                return m_MovieRawData; 
            }
            set 
            {
                // This compares array references, not contents.
                if (m_MovieRawData != value)
                {
                    m_MovieRawData = value;
                }
            }
        }


        #region Obsolete 


        public eVideoStatus Status
        {
            get { return m_Status; }
            set
            {
                if (m_Status != value)
                {
                    m_Status = value;
                }
            }
        }

        public bool HasRecordedContent
        {
            get { return m_HasRecordedContent; }
            set
            { 
                m_HasRecordedContent = value;
            }
        }

        #endregion


        #region Helpers


        /// <summary>
        /// copies the current frame, that represents the thumbnail of the video
        /// </summary>
        private void captureThumbnail()
        {
            // The path is stored before requesting the capture, because the ready handler loads
            // the bitmap from this same field.
            m_ThumbnailPath = Path.Combine(
                            SettingsManager.IxneviaAppDataFolder,
                            string.Format(k_ThumbnailNameFormat, LoginSession.Instance.MediaManager.CurrentTemporaryVideoThumbnail));

			if (LoginSession.Instance.OverlayService.Model.InForeground)
			{

				LoginSession.Instance.OverlayService.CaptureImageReadyEvent += OverlayService_CaptureImageReadyEvent;
				// Widths over 160 request 160 pixels wide with the aspect ratio kept; for example,
				// 1280x720 requests 160x90. Narrower videos pass 0 for both sizes. When the
				// overlay is not in the foreground, nothing is captured and the path stays set.
				LoginSession.Instance.OverlayService.CaptureGameScreen(m_ThumbnailPath, (Width > 160 ? 160 : 0), (Width > 160 ? (int)(((double)Height / (double)Width) * 160) : 0));
			}
        }

        private void OverlayService_CaptureImageReadyEvent(object sender, CaptureScreenShotEventArgs i_Args)
        {
            try
            {
                if (i_Args.IsSucceded)
                {
                    // Unsubscribes only on success, so after a failed capture the handler stays
                    // attached for the next ready event.
                    LoginSession.Instance.OverlayService.CaptureImageReadyEvent -= OverlayService_CaptureImageReadyEvent;
                    m_BitmapThumbnail = new Bitmap(m_ThumbnailPath);
                    onPropertyChanged(new PropertyChangedEventArgs("Thumbnail"));
                }
            }
            catch (Exception e)
            {
                // A failure to load the bitmap is logged and swallowed, which leaves the thumbnail
                // null; the handler was already removed by then.
                s_Logger.HandleCatch(e);
            }
        }

        #endregion


        #region Movie Infi

        public eCodec Codec
        {
            get { return m_Codec; }
            set { if (m_Codec != value) m_Codec = value; }
        }

        public int FPS
        {
            get { return m_FPS; }
            set { if (m_FPS != value) m_FPS = value; }
        }

        /// <summary>
        /// Length is a bit incorrect right now. The length should be the exact number of seconds but the engine 
        /// prolongs the actual duration by GOP (currently 15, we want 150 for public betas)
        ///  till the next i-frame
        /// </summary>
        public TimeSpan Length
        {
            get { return m_Length; }
            set { if (m_Length != value) m_Length = value; }
        }
        #endregion

        #endregion Properties

        #region Methods


        #endregion Methods
    }
}
