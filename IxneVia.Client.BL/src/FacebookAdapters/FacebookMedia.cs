/*
 * Wraps one stream media item, reading its source and link straight from the item on every read.
 * It holds no changing state of its own. The protected onPropertyChanged is what derived types
 * such as FacebookPhoto use to announce loaded content, and it raises only when someone has
 * subscribed.
 */
using System.ComponentModel;
using Facebook.Schema;
using System.Windows.Threading;

namespace IxneVia.Client.BL.FacebookAdapters
{
    public class FacebookMedia : INotifyPropertyChanged
    {
        private readonly stream_media m_StreamMedia;

        public FacebookMedia(stream_media i_StreamMedia)
        {
            m_StreamMedia = i_StreamMedia;
        }

        public stream_media StreamMedia
        {
            get { return m_StreamMedia; }
        }

        public string MediaSource
        {
            get { return m_StreamMedia.src; }
        }

        public string MediaLink
        {
            get { return m_StreamMedia.href; }
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void onPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged.RaiseOnOwnersThreads(this, e);
            }
        }

        #endregion INotifyPropertyChanged
    }
}
