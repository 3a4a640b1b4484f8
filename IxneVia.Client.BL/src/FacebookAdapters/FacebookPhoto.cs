/*
 * A photo attachment whose image downloads on a background thread when Photo is first read. That
 * first read returns null. After the download, a Photo notification prompts another read, which
 * converts the cached bitmap into an ImageSource once and keeps it.
 */
using System;
using System.ComponentModel;
using Facebook.Schema;
using IxneVia.Client.BL.Framework;
using System.Windows.Media;
using System.Drawing;

namespace IxneVia.Client.BL.FacebookAdapters
{
    public class FacebookPhoto : FacebookMedia
    {
        private Bitmap m_CachedImage;
        private ImageSource m_Photo;

        public FacebookPhoto(stream_media i_StreamMedia) : base(i_StreamMedia)
        {
        }

        public stream_photo FBPhoto
        {
            get { return StreamMedia.photo; }
        }

        public ImageSource Photo
        {
            get
            {
                // Every read while the bitmap is still missing queues another download.
                if (m_CachedImage == null)
                {
                    new Action(() =>
                    {
                        m_CachedImage = ImageHelper.FetchImageFromURL(MediaSource);
                        onPropertyChanged(new PropertyChangedEventArgs("Photo"));
                    }).BeginInvoke(null, null);
                }
                else if (m_Photo == null)
                {
                    m_Photo = ImageHelper.ConvertToImageSource(m_CachedImage);
                }

                return m_Photo;
            }
        }
    }
}
