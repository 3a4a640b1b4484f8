/*
 * Defines bookmark tree items that raise change notifications, and the bookmark leaf that follows
 * its place. A bookmark goes to XML with only its place signature. Its live Place, once set, is
 * watched so that the displayed title tracks place title changes unless the user gave a title of
 * their own. ActualTitle is the derived value that listeners observe.
 */
using IxneVia.Client.BL.Utils;
using System;
using System.Xml.Serialization;

namespace IxneVia.Client.BL.BrowserPlaces
{
    public abstract class BrowserBookmarkItem : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The parent link is kept out of XML, because serializing it would loop back up the folder
        /// tree.
        /// </summary>
        [XmlIgnore]
        public BrowserBookmarkFolder ParentFolder { get; set; }
        public string Id { get; set; }

        [XmlIgnore]
        public abstract string ActualTitle { get; protected set; }

        protected BrowserBookmarkItem()
        {
        }

        protected void onPropertyChanged(string i_PropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(i_PropertyName));
            }
        }
    }

    public class BrowserBookmark : BrowserBookmarkItem
    {
        [XmlIgnore]
        private BrowserPlace m_Place;

        [XmlIgnore]
        private string m_UserTitle;

        [XmlIgnore]
        private string m_ActualTitle;

        /// <summary>
        /// The serialized link to the place. Place itself is XML-ignored, so a loaded bookmark has
        /// Place unset until it is assigned.
        /// </summary>
        public string PlaceSignature { get; set; }
        [XmlIgnore]
        public BrowserPlace Place
        {
            get
            {
                return m_Place;
            }
            set
            {
                // Only a different instance triggers the unsubscribe and resubscribe, so a handler
                // is never attached twice to one place.
                if (m_Place != value)
                {
                    BrowserPlace oldPlace = m_Place;
                    m_Place = value;
                    onPlaceChanged(oldPlace);
                }
            }
        }
        public DateTime BookmarkedOn { get; set; }
        public string UserTitle
        {
            set
            {
                if (m_UserTitle != value)
                {
                    m_UserTitle = value;
                    refreshActualTitle();
                }
            }
            get
            {
                return m_UserTitle;
            }
        }

        public BrowserBookmark()
        {
        }

        public BrowserBookmark(BrowserPlace i_Place, string i_Id, string i_UserTitle, DateTime i_BookmarkedOn, BrowserBookmarkFolder i_ParentFolder)
        {
            Place = i_Place;
            Id = i_Id;
            UserTitle = i_UserTitle;
            BookmarkedOn = i_BookmarkedOn;
            ParentFolder = i_ParentFolder;
        }

        /// <summary>
        /// The old handler is removed first, then the signature and title are taken from the new
        /// place, which must not be null.
        /// </summary>
        private void onPlaceChanged(BrowserPlace i_OldPlace)
        {
            if(i_OldPlace != null)
            {
                i_OldPlace.PropertyChanged -= Place_PropertyChanged;
            }

            UpdatePlaceSignatureByPlace();
            refreshActualTitle();

            Place.PropertyChanged += Place_PropertyChanged;
        }

        public void UpdatePlaceSignatureByPlace()
        {
            PlaceSignature = Place.Signature;
        }

        private void Place_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Title")
            {
                refreshActualTitle();
            }
        }

        private void refreshActualTitle()
        {
            // A user title wins. When UserTitle is null, the place title is used, which needs
            // Place to be set; the constructor assigns Place before UserTitle, so this works
            // there.
            ActualTitle = (UserTitle ?? Place.Title);
        }

        [XmlIgnore]
        public override string ActualTitle
        {
            get
            {
                return m_ActualTitle;
            }
            protected set
            {
                // Notifies only on a real change, so repeated refreshes stay silent.
                if (m_ActualTitle != value)
                {
                    m_ActualTitle = value;
                    onPropertyChanged("ActualTitle");
                }
            }
        }
    }
}
