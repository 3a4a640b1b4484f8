/*
 * Provides an abstract base for a media file that the UI shows and shares to social networks. Once
 * FileUri holds a non-empty path it fixes the element's identity: it derives Name and FileType and
 * serves as the Key, and any later set throws. Upload requests and sharing statuses per network
 * live in two dictionaries, and SetOWWebRequest also mirrors Facebook, Twitter and YouTube
 * requests into three legacy properties. Status changes go out through onPropertyChanged, which
 * hands them to a listener's dispatcher thread when needed. Thumbnail members throw until a
 * subclass overrides them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces;
using IxneVia.BL.Interfaces.DataStructures;
using System.Windows.Media;
using System.IO;
using System.Windows;

namespace IxneVia.BL.Interfaces.ObjectModel
{
    public abstract class MediaElementAdapterBase : IMediaElement, INotifyPropertyChanged, IUniqueObject
    {
        #region Members
        // For old regular design
        private IOWWebRequest m_UploadStatusObjFacebook;
        /// <summary>
        /// Together with the Facebook and YouTube fields, these back the legacy properties that
        /// SetOWWebRequest keeps in step with the dictionary.
        /// </summary>
        private IOWWebRequest m_UploadStatusObjTwitter;
        private IOWWebRequest m_UploadStatusObjYouTube;
        private string m_FileUri;
        private string m_Name;
        private string m_GameName;
        private int? m_GameId;
        private string m_ShareText;
        private eFileType m_FileType;
        private int m_Width;
        private int m_Height;
        private bool m_IsSharingControlVisible = false;

        #endregion

        #region Properties
        #region Old design for backward compatibility
        /// <summary>
        /// Setting this directly neither updates SocialNetworkUploadWebRequest nor raises
        /// PropertyChanged; only SetOWWebRequest does both.
        /// </summary>
        public IOWWebRequest UploadStatusObjFacebook
        {
            get
            {
                return m_UploadStatusObjFacebook;
            }
            set
            {
                m_UploadStatusObjFacebook = value;
            }
        }

        public IOWWebRequest UploadStatusObjTwitter
        {
            get
            {
                return m_UploadStatusObjTwitter;
            }
            set
            {
                m_UploadStatusObjTwitter = value;
            }
        }

        public IOWWebRequest UploadStatusObjYouTube
        {
            get
            {
                return m_UploadStatusObjYouTube;
            }
            set
            {
                m_UploadStatusObjYouTube = value;
            }
        }
        #endregion

        /// <summary>
        /// SetOWWebRequest adds or replaces an entry here; RemoveOWWebRequest drops one only when
        /// it is handed the same request object.
        /// </summary>
        private Dictionary<eSocialNetwork, IOWWebRequest> m_SocialNetworkUploadWebRequest = new Dictionary<eSocialNetwork, IOWWebRequest>();
        /// <summary>
        /// The constructor fills this with Idle for every eSocialNetwork value, so the indexer
        /// reads in SetSocialNetworkStatus find an entry for any defined network.
        /// </summary>
        private Dictionary<eSocialNetwork, eSharingStatus> m_SocialNetworkSharingStatus = new Dictionary<eSocialNetwork, eSharingStatus>();
        public MediaElementAdapterBase()
            : base()
        {
            // Must seed the status dictionary before any status is set or read, because
            // SetSocialNetworkStatus indexes the current value and would throw
            // KeyNotFoundException for a missing network.
            initSocialNetworkSharingStatuses();
        }

        public string FileUri
        {
            get
            {
                return m_FileUri;
            }
            set
            {
                // A null or empty current value counts as unset, so the first non-empty assignment
                // wins; assigning null or empty leaves the property open to another set.
                if (string.IsNullOrEmpty(m_FileUri))
                {
                    m_FileUri = value;
                    // For C:\Game\Videos\clip.mp4, Name becomes clip and FileType is parsed from
                    // mp4.
                    Name = Path.GetFileNameWithoutExtension(m_FileUri);
                    FileType = getFileTypeFromExtenstion(m_FileUri);
                }
                else
                {
                    // Key returns this path, so refusing a second value keeps Key stable once it
                    // is set.
                    throw new Exception("Media element object model - Unable to change File URI once it is set");
                }
            }
        }

        public string PrettyFileName
        {
            get
            {
                // Keeps only the last two folders and the file name when the path has more than
                // three backslash-separated parts; shorter paths come back whole.
                string prettyFileName;
                // Throws NullReferenceException while FileUri is unset.
                string[] breakedFileUri = m_FileUri.Split('\\');
                if (breakedFileUri.Count() > 3)
                {
                    // For C:\Users\Me\Videos\Game\clip.mp4 the split gives six parts, so the
                    // result is Videos\Game\clip.mp4; C:\Game\clip.mp4 has three parts and is
                    // returned unchanged.
                    prettyFileName = breakedFileUri[breakedFileUri.Count() - 3] + @"\" + breakedFileUri[breakedFileUri.Count() - 2] + @"\" + Path.GetFileName(m_FileUri);
                }
                else
                {
                    prettyFileName = m_FileUri;
                }
                return prettyFileName;
            }
        }

        public string PrettyPathName
        {
            get
            {
                // Cuts the pretty name at its last backslash, so Videos\Game\clip.mp4 gives
                // Videos\Game. A pretty name with no backslash makes LastIndexOf return -1, and
                // Remove then throws ArgumentOutOfRangeException.
                return PrettyFileName.Remove(PrettyFileName.LastIndexOf('\\'));
            }
        }

        /// <summary>
        /// Returns null unless a subclass overrides it.
        /// </summary>
        public virtual string PublicUrl
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Turns the file extension into an eFileType by name; any failure falls back to
        /// eFileType.unknown instead of propagating.
        /// </summary>
        private eFileType getFileTypeFromExtenstion(string i_FileUri)
        {
            eFileType returnFileType = eFileType.unknown;
            try
            {
                string fileExtension = Path.GetExtension(i_FileUri);
                // Path.GetExtension includes the dot, as in .mp4, which Enum.Parse would reject,
                // so it is stripped first.
                fileExtension = fileExtension.StartsWith(".") ? fileExtension.Substring(1) : fileExtension;
                // The parse is case-sensitive, so .MP4 fails and gives unknown unless the enum has
                // that exact spelling. A purely numeric extension such as .3 parses to that
                // numeric enum value.
                returnFileType = (eFileType)Enum.Parse(typeof(eFileType), fileExtension);
            }
            catch (Exception)
            {
                // Reached for an empty extension, a name that is not in the enum, or a null path,
                // since Path.GetExtension(null) returns null and StartsWith then throws.
                return eFileType.unknown;
            }

            return returnFileType;
        }

        /// <summary>
        /// This setter raises no PropertyChanged, and neither do those of GameName, GameId,
        /// FileType, Width and Height, so bound views do not see later changes to these values.
        /// </summary>
        public string Name
        {
            get
            {
                return m_Name;
            }
            set
            {
                if (m_Name != value)
                {
                    m_Name = value;
                }
            }
        }

        public string GameName
        {
            get
            {
                return m_GameName;
            }
            set
            {
                if (m_GameName != value)
                {
                    m_GameName = value;
                }
            }
        }

        public int? GameId
        {
            get
            {
                return m_GameId;
            }
            set
            {
                if (m_GameId != value)
                {
                    m_GameId = value;
                }
            }
        }

        public string ShareText
        {
            get
            {
                return m_ShareText;
            }
            set
            {
                if (m_ShareText != value)
                {
                    m_ShareText = value;
                    // Raised only when the text actually changes, because of the equality guard
                    // above.
                    onPropertyChanged(new PropertyChangedEventArgs("ShareText"));
                }
            }
        }

        public eFileType FileType
        {
            get
            {
                return m_FileType;
            }
            set
            {
                if (m_FileType != value)
                {
                    m_FileType = value;
                }
            }
        }

        /// <summary>
        /// Separate from SocialNetworkUploadWebRequest and the legacy per-network properties;
        /// nothing in this class sets it.
        /// </summary>
        public IOWWebRequest UploadWebRequest
        {
            get;
            set;
        }

        /// <summary>
        /// Throws NotImplementedException unless a subclass overrides it; Thumbnail below does the
        /// same for both get and set.
        /// </summary>
        public virtual string ThumbnailUri
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public virtual ImageSource Thumbnail
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public int Width
        {
            get
            {
                return m_Width;
            }
            set
            {
                if (m_Width != value)
                {
                    m_Width = value;
                }
            }
        }

        public int Height
        {
            get
            {
                return m_Height;
            }
            set
            {
                if (m_Height != value)
                {
                    m_Height = value;
                }
            }
        }

        /// <summary>
        /// Returns the field itself, so changes made through it skip SetOWWebRequest's legacy
        /// mirroring and notifications.
        /// </summary>
        public Dictionary<eSocialNetwork, IOWWebRequest> SocialNetworkUploadWebRequest
        {
            get
            {
                return m_SocialNetworkUploadWebRequest;
            }
        }

        /// <summary>
        /// Stores the request for the network whether or not an entry already exists, then mirrors
        /// it into the matching legacy property and raises that property's name.
        /// </summary>
        public void SetOWWebRequest(IOWWebRequest i_OWWebRequest, eSocialNetwork i_SocialNetwork)
        {
            if (SocialNetworkUploadWebRequest.ContainsKey(i_SocialNetwork))
            {
                SocialNetworkUploadWebRequest[i_SocialNetwork] = i_OWWebRequest;
            }
            else
            {
                SocialNetworkUploadWebRequest.Add(i_SocialNetwork, i_OWWebRequest);
            }

            // Networks other than Facebook, Twitter and Youtube update only the dictionary and
            // raise no notification.
            switch (i_SocialNetwork)
            {
                case eSocialNetwork.Facebook:
                    UploadStatusObjFacebook = i_OWWebRequest;
                    onPropertyChanged(new PropertyChangedEventArgs("UploadStatusObjFacebook"));
                    break;

                case eSocialNetwork.Twitter:
                    UploadStatusObjTwitter = i_OWWebRequest;
                    onPropertyChanged(new PropertyChangedEventArgs("UploadStatusObjTwitter"));
                    break;

                case eSocialNetwork.Youtube:
                    UploadStatusObjYouTube = i_OWWebRequest;
                    onPropertyChanged(new PropertyChangedEventArgs("UploadStatusObjYouTube"));
                    break;
            }
        }

        /// <summary>
        /// Removes the entry only when it is still the given request, so a newer request set for
        /// the same network survives a late removal. The legacy properties keep their value and no
        /// notification is raised.
        /// </summary>
        public void RemoveOWWebRequest(IOWWebRequest i_OWWebRequest, eSocialNetwork i_SocialNetwork)
        {
            if (SocialNetworkUploadWebRequest.ContainsKey(i_SocialNetwork))
            {
                // The operands are interface-typed, so == compares references, not request
                // contents.
                if (SocialNetworkUploadWebRequest[i_SocialNetwork] == i_OWWebRequest)
                {
                    SocialNetworkUploadWebRequest.Remove(i_SocialNetwork);
                }
            }
        }

        public Dictionary<eSocialNetwork, eSharingStatus> SocialNetworkSharingStatus
        {
            get
            {
                return m_SocialNetworkSharingStatus;
            }
        }

        /// <summary>
        /// Iterates Enum.GetValues, so a network added to eSocialNetwork also starts as Idle.
        /// </summary>
        private void initSocialNetworkSharingStatuses()
        {
            foreach (eSocialNetwork network in Enum.GetValues(typeof(eSocialNetwork)))
            {
                SocialNetworkSharingStatus[network] = eSharingStatus.Idle;
            }
        }

        public void SetSocialNetworkStatus(eSocialNetwork i_SocialNetwork, eSharingStatus i_SharingStatus)
        {
            // Refuses only one transition: marking a network SelectedToBeShared while it is
            // Uploading. For example, Twitter at Uploading asked for SelectedToBeShared stays
            // Uploading, while Twitter at Idle becomes SelectedToBeShared.
            if (i_SharingStatus != eSharingStatus.SelectedToBeShared || SocialNetworkSharingStatus[i_SocialNetwork] != eSharingStatus.Uploading)
            {
                SocialNetworkSharingStatus[i_SocialNetwork] = i_SharingStatus;
            }

            // Both notifications fire even when the update was refused, so listeners re-read the
            // dictionary and the derived flag either way.
            onPropertyChanged(new PropertyChangedEventArgs("SocialNetworkSharingStatus"));
            onPropertyChanged(new PropertyChangedEventArgs("IsNotUploadingInProgress"));
        }

        /// <summary>
        /// True unless at least one network is Uploading, so it is true with every status at the
        /// constructor's Idle.
        /// </summary>
        public bool IsNotUploadingInProgress
        {
            get
            {
                bool isNotUploading = true;
                foreach (eSharingStatus sharingStatus in SocialNetworkSharingStatus.Values)
                {
                    if (sharingStatus == eSharingStatus.Uploading)
                    {
                        isNotUploading = false;
                        break;
                    }
                }
                return isNotUploading;
            }
        }

        public bool IsSharingControlVisible
        {
            get
            {
                return m_IsSharingControlVisible;
            }
            set
            {
                if (m_IsSharingControlVisible != value)
                {
                    m_IsSharingControlVisible = value;
                    onPropertyChanged(new PropertyChangedEventArgs("IsSharingControlVisible"));
                }
            }
        }

        /// <summary>
        /// Reads the whole file at FileUri into one array. On any exception, such as a missing or
        /// locked file, it writes the exception to the console and returns null, so callers must
        /// check for null.
        /// </summary>
        public byte[] GetByteArray()
        {
            byte[] mediaBytes = null;

            try
            {
                FileStream fileStream = new FileStream(FileUri, FileMode.Open, FileAccess.Read);
                BinaryReader sReader = new BinaryReader(fileStream);
                long numBytes = new FileInfo(FileUri).Length;
                // The length is cast to int, so a file over int.MaxValue bytes gives a negative
                // count; ReadBytes then throws and the method returns null.
                mediaBytes = sReader.ReadBytes((int)numBytes);

                fileStream.Close();
                fileStream.Dispose();
                sReader.Close();
            }
            catch (Exception ex)
            {
                // The exception ends here; the caller sees only the null result.
                System.Console.WriteLine("Exception caught in process: {0}", ex.ToString());
            }

            return mediaBytes;
        }
        #endregion

        #region IUniqueObject
        /// <summary>
        /// Null until FileUri is set, then that path string.
        /// </summary>
        public object Key
        {
            get { return m_FileUri; }
        }

        #endregion

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// PropertyChanged.Target is the target of the last handler added, so only that
        /// subscriber's thread is checked. Static handlers have a null target and are invoked
        /// directly on the caller's thread.
        /// </summary>
        public virtual void onPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                // A target that is not a DispatcherObject needs no marshalling, and all handlers
                // run synchronously.
                if (this.PropertyChanged.Target is System.Windows.Threading.DispatcherObject)
                {
                    // When the caller is on another thread, the whole handler list is queued to
                    // that dispatcher with BeginInvoke and runs later, not before this method
                    // returns.
                    if (!((System.Windows.Threading.DispatcherObject)PropertyChanged.Target).Dispatcher.CheckAccess())
                    {
                        ((System.Windows.Threading.DispatcherObject)PropertyChanged.Target).Dispatcher.BeginInvoke(PropertyChanged, this, e);
                        // Returning stops the handlers from also running synchronously on the
                        // wrong thread.
                        return;
                    }
                }

                PropertyChanged(this, e);
            }
        }

        #endregion
    }
}
