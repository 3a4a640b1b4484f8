/*
 * Wraps one stream post for display. The constructor converts the creation time and collects photo
 * attachments for media-upload posts. When the post already has comments or likes, it also starts
 * a background comment load and a background like summary. Comment loading builds FacebookComment
 * wrappers in a temporary list before replacing the bound collection. A like change goes through
 * FacebookService.ChangeFeedLike and, on success, updates the local flag and count before
 * recomputing the summary. Background work runs through Action.BeginInvoke, so busy flags, the
 * likes state and comments are written from worker threads and their notifications go through
 * RaiseOnOwnersThreads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.SharedFramework;
using Facebook.Schema;
using System.ComponentModel;
using IxneVia.Client.BL.Framework;
using System.Windows.Threading;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.DataStructures;

namespace IxneVia.Client.BL.FacebookAdapters
{
    public class FacebookFeed : INotifyPropertyChanged, IUniqueObject
    {
        #region Logger
        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);
        #endregion

        #region Fields
        /// <summary>
        /// Taken from the login session at creation; used for comment fetches, like changes and
        /// author lookups.
        /// </summary>
        private FacebookService m_FacebookService = LoginSession.Instance.FacebookService;

        private readonly FacebookAccount m_FacebookAccount;
        /// <summary>
        /// Filled only by retreiveFeedPhotos with photo items; Photos filters it by type.
        /// </summary>
        private List<FacebookMedia> m_MediaCollection = new List<FacebookMedia>();
        private BOCDictionary<FacebookComment> m_Comments = new BOCDictionary<FacebookComment>();
        /// <summary>
        /// Null until LikedByMe is set locally; until then the getter falls back to the post's own
        /// user_likes flag.
        /// </summary>
        private bool? m_IsLikedByMe = null;

        private string m_CurrentPendingComment = null;
        /// <summary>
        /// Busy flags for the UI; each public setter raises a notification only on an actual
        /// change.
        /// </summary>
        private bool m_FetchingComments = false;
        private bool m_FetchingLikes = false;
        private bool m_PostingComment = false;
        private bool m_PostingLike = false;

        private ImageSource m_Icon = null;
        private readonly DateTime m_Time;
        private readonly stream_post m_FBPost;
        

        #endregion Fields

        #region Constructors

        public FacebookFeed(stream_post i_Post, FacebookAccount i_User)
        {
            // Any exception while building is logged and swallowed, leaving the feed partly set
            // up, for example with m_Time at its default if the conversion itself fails.
            try
            {
                this.m_FBPost = i_Post;
                m_FacebookAccount = i_User;
                
                m_Time = DateHelper.ConvertUnixTimeToLocalTime(m_FBPost.created_time);

                // The post type is text, so the enum's integer value is turned into a string
                // before comparing.
                if (m_FBPost.type == ((int)FacebookStreamType.MediaUpload).ToString())
                {
                    retreiveFeedPhotos();
                }

                if (m_FBPost.comments.count > 0)
                {
                    // False rebuilds wrappers from comments already carried in the post, without a
                    // fetch.
                    RetreiveCommentsAsync(false);
                }

                if (this.LikesCount > 0)
                {
                    generateLikesStringAsync();
                }
            }
            catch (Exception ex)
            {
                s_Logger.HandleCatch(ex);
            }
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the account.
        /// </summary>
        /// <value>The account.</value>
        public FacebookAccount FacebookAccount
        {
            get { return m_FacebookAccount; }
        }

        public string FacebookUid
        {
            get { return FacebookAccount.AccountID; }
        }

        public bool LikedByMe
        {
            get
            {
                bool userLikes = false;

                if (!m_IsLikedByMe.HasValue)
                {
                    userLikes = m_FBPost.likes.user_likes;
                }
                else
                {
                    userLikes = m_IsLikedByMe.Value;
                }

                return userLikes;
            }
            set
            {
                // The first assignment always raises because the field is still null; later ones
                // raise only when the value differs.
                if (value != m_IsLikedByMe || m_IsLikedByMe == null)
                {
                    m_IsLikedByMe = value;
                    onPropertyChanged(new PropertyChangedEventArgs("LikedByMe"));
                }
            }
        }

        public List<FacebookMedia> MediaCollection
        {
            get { return m_MediaCollection; }
        }

        public IEnumerable<FacebookPhoto> Photos
        {
            get { return MediaCollection.OfType<FacebookPhoto>(); }
        }

        public BOCDictionary<FacebookComment> Comments
        {
            get { return m_Comments; }
        }

        /// <summary>
        /// Example: with 5 comments on the post and 2 loaded it returns "5"; once all 5 are loaded
        /// it returns an empty string.
        /// </summary>
        public string CommentsCount
        {
            get
            {
                // retreived comments is smaller then the comments count - there are unretreived comments
                if (m_FBPost.comments.count > this.Comments.Count)
                {
                    return m_FBPost.comments.count.ToString();
                }

                return string.Empty;
            }
        }

        public string Feed
        {
            get
            {
                return m_FBPost.message;
            }
        }

        public string CurrentPendingComment
        {
            get { return m_CurrentPendingComment; ; }
            set
            {
                if (m_CurrentPendingComment != value)
                {
                    m_CurrentPendingComment = value;
                    onPropertyChanged(new PropertyChangedEventArgs("CurrentPendingComment"));
                }
            }
        }

        public bool FetchingComments
        {
            get
            {
                return m_FetchingComments;
            }

            set
            {
                if (m_FetchingComments != value)
                {
                    m_FetchingComments = value;
                    onPropertyChanged(new PropertyChangedEventArgs("FetchingComments"));
                }
            }
        }

        public bool FetchingLikes
        {
            get
            {
                return m_FetchingLikes;
            }

            set
            {
                if (m_FetchingLikes != value)
                {
                    m_FetchingLikes = value;
                    onPropertyChanged(new PropertyChangedEventArgs("FetchingLikes"));
                }
            }
        }

        public bool PostingComment
        {
            get
            {
                return m_PostingComment;
            }

            set
            {
                if (m_PostingComment != value)
                {
                    m_PostingComment = value;
                    onPropertyChanged(new PropertyChangedEventArgs("PostingComment"));
                }
            }
        }

        public bool PostingLike
        {
            get
            {
                return m_PostingLike;
            }

            set
            {
                if (m_PostingLike != value)
                {
                    m_PostingLike = value;
                    onPropertyChanged(new PropertyChangedEventArgs("PostingLike"));
                }
            }
        }

        public ImageSource Icon
        {
            get
            {
                // The first read where the attachment has an icon URL downloads and converts it on
                // the calling thread; the result is cached for later reads.
                if (m_Icon == null && m_FBPost.attachment.icon != null)
                {
                    m_Icon = ImageHelper.ConvertToImageSource(ImageHelper.FetchImageFromURL(m_FBPost.attachment.icon));
                }

                return m_Icon;
            }
        }

        public DateTime Time
        {
            get
            {
                return m_Time;
            }
        }

        public string FeedType
        {
            get
            {
                // Returns an empty string when no post was given.
                var type = string.Empty;
                // Defensive to stream_post not being sent!
                if (m_FBPost != null)
                {
                    type = m_FBPost.type;
                }

                return type;
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Only media of type "photo" become FacebookPhoto entries; other media types are ignored.
        /// Nothing happens when the post has no attachment or no media.
        /// </summary>
        public void retreiveFeedPhotos()
        {
            if (m_FBPost.attachment != null && m_FBPost.attachment.media != null)
            {
                FacebookPhoto photo = null;

                foreach (var item in m_FBPost.attachment.media.stream_media)
                {
                    if (item.type == "photo")
                    {
                        photo = new FacebookPhoto(item);

                        if (!MediaCollection.Contains(photo))
                        {
                            MediaCollection.Add(photo);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// With true, every comment is fetched from the service by post id and written back into
        /// the post's own comment list; with false, the comments already in the post are used.
        /// Wrappers are built into a temporary list first, so if building throws, the bound
        /// collection keeps its previous contents.
        /// </summary>
        public void RetreiveCommentsAsync(bool i_GetAllComments)
        {
            new Action(() =>
            {
                FetchingComments = true;
                try
                {
                    if (i_GetAllComments)
                    {
                        m_FBPost.comments.comment_list.comment = (List<comment>)m_FacebookService.GetComments(this.PostID);
                    }

                    List<FacebookComment> tempComments = new List<FacebookComment>();
                    foreach (var item in m_FBPost.comments.comment_list.comment)
                    {
                        FacebookComment tempComment = new FacebookComment(item);
                        tempComments.Add(tempComment);
                    }

                    // Clear comments. Make sure we don't clear comments because the pointer we're pointing at is not the same anymore
                    this.Comments.Clear();
                    // Now update the comments
                    foreach (var item in tempComments)
                    {
                        this.Comments.Add(item);
                    }

                    FetchingComments = false;
                    // Raised after the refill because CommentsCount compares against the number of
                    // loaded comments.
                    this.onPropertyChanged(new PropertyChangedEventArgs("CommentsCount"));
                }
                catch (Exception ex)
                {
                    s_Logger.HandleCatch(ex);
                }
                finally
                {
                    // Resets the flag even when loading throws.
                    FetchingComments = false;
                }
            }).BeginInvoke(null, null);
        }

        #endregion Methods

        #region IUniqueObject 

        public object Key
        {
            // Same value as PostID, so two wrappers of one post share a key.
            get { return m_FBPost.post_id; }
        }

        #endregion IUniqueObject

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        internal void onPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged.RaiseOnOwnersThreads(this, e);
            }
        }

        #endregion INotifyPropertyChanged


        public string PostID
        {
            get 
            { 
                return m_FBPost.post_id; 
            }
        }


        /// <summary>
        /// Set by generateLikesStringAsync from the worker thread; notifies only on change.
        /// </summary>
        public eFacebookFeedLikesState FacebookFeedLikesState
        {
            get
            {
                return m_FacebookFeedLikesState;
            }

            set
            {
                if (m_FacebookFeedLikesState != value)
                {
                    m_FacebookFeedLikesState = value;
                    onPropertyChanged(new PropertyChangedEventArgs("FacebookFeedLikesState"));
                }
            }
        }

        /// <summary>
        /// Written without a notification, but before FacebookFeedLikesState, so handlers of that
        /// state change can already read it.
        /// </summary>
        public string SampleFriendThatLikesThis { get; set; }

        private eFacebookFeedLikesState m_FacebookFeedLikesState;

        /// <summary>
        /// Classifies likes by the count and by whether the user likes the post. Exactly one liker
        /// besides the user counts as a friend; more than one other liker counts as people you
        /// don't know. Worked cases: liked by me with 1 like gives YouLike, with 2 gives
        /// YouAndFriendLike, with 3 gives YouAndPeopleYouDontKnowLike. Not liked with 1 gives
        /// FriendLike, and with 4 gives PeopleYouDontKnowLike. A count of 0 gives Default.
        /// </summary>
        private void generateLikesStringAsync()
        {
            // Raised on the calling thread before the work is queued, and cleared at the end of
            // the background action.
            this.FetchingLikes = true;
            new Action(() =>
            {
                int totalLikes = this.LikesCount;
                bool isLikedByMe = this.LikedByMe;
                bool containsFriends = false;

                // if either I like and there are 2 likes or I don't like and there is 1 like
                if ((isLikedByMe && totalLikes == 2) || (!isLikedByMe && totalLikes == 1))
                {
                    containsFriends = true;
                }

                bool containsPeopleYouDontKnow = false;

                // if I am included and there are more then 2 likes (including me) or I am not included and there are more then 1
                if ((isLikedByMe && totalLikes > 2) || (!isLikedByMe && totalLikes > 1))
                {
                    containsPeopleYouDontKnow = true;
                }

                if (totalLikes > 0)
                {
                    if (containsFriends)
                    {
                        // The name comes from the first sample liker, or from the first liking
                        // friend when no account is found for the sample.
                        var facebookUser = m_FacebookService.GetFacebookAccountByID(m_FBPost.likes.sample.uid.FirstOrDefault());
                        if (facebookUser == null)
                        {
                            // Let's try to retreive a user from friends (So no AccessToken is required)
                            facebookUser = m_FacebookService.GetFacebookAccountByID(m_FBPost.likes.friends.uid.FirstOrDefault());
                        }

                        // When neither lookup finds an account, SampleFriendThatLikesThis keeps
                        // its previous value.
                        if (facebookUser != null)
                        {
                            this.SampleFriendThatLikesThis = facebookUser.DisplayName;
                        }
                    }

                    if (isLikedByMe)
                    {
                        if (!containsFriends && !containsPeopleYouDontKnow)
                        {
                            this.FacebookFeedLikesState = eFacebookFeedLikesState.YouLike;
                        }
                        else if (containsFriends && !containsPeopleYouDontKnow)
                        {
                            this.FacebookFeedLikesState = eFacebookFeedLikesState.YouAndFriendLike;
                        }
                        else if (!containsFriends && containsPeopleYouDontKnow != false)
                        {
                            this.FacebookFeedLikesState = eFacebookFeedLikesState.YouAndPeopleYouDontKnowLike;
                        }
                        else if (containsFriends)
                        {
                            if (containsPeopleYouDontKnow)
                            {
                                this.FacebookFeedLikesState = eFacebookFeedLikesState.YouAndFriendAndPeopleYouDontKnowLike;
                            }
                        } 
                    }
                    else if (!isLikedByMe)
                    {
                        if (!containsFriends && !containsPeopleYouDontKnow)
                        {
                            // Illegal case :( Number of likes is 1 but no one is liking the feed :(
                            this.FacebookFeedLikesState = eFacebookFeedLikesState.Default;
                        }
                        else if (containsFriends && !containsPeopleYouDontKnow)
                        {
                            this.FacebookFeedLikesState = eFacebookFeedLikesState.FriendLike;
                        }
                        else if (!containsFriends && containsPeopleYouDontKnow != false)
                        {
                            this.FacebookFeedLikesState = eFacebookFeedLikesState.PeopleYouDontKnowLike;
                        }
                        else if (containsFriends)
                        {
                            if (containsPeopleYouDontKnow)
                            {
                                this.FacebookFeedLikesState = eFacebookFeedLikesState.FriendAndPeopleYouDontKnowLike;
                            }
                        }
                    }
                    
                }
                else
                {
                    this.FacebookFeedLikesState = eFacebookFeedLikesState.Default;
                }

                this.FetchingLikes = false;
            }).BeginInvoke(null, null);
        }

        /// <summary>
        /// The setter writes into the post itself and notifies only on change; the summary is not
        /// recomputed here.
        /// </summary>
        public int LikesCount
        {
            get 
            { 
                return m_FBPost.likes.count;
            }

            set
            {
                if (this.LikesCount != value)
                {
                    m_FBPost.likes.count = value;
                    this.onPropertyChanged(new PropertyChangedEventArgs("LikesCount"));
                }
            }
        }

        public string LikesLink
        {
            get 
            { 
                return m_FBPost.likes.href; 
            }
        }

        #region AsyncCallbacks

        /// <summary>
        /// Runs on a worker thread: PostingLike brackets the call to ChangeFeedLike, and local
        /// state changes only when that call reports success. LikedByMe and LikesCount are both
        /// updated before the summary is regenerated, because the summary reads them. For example,
        /// liking a post with 3 likes sets the flag, raises the count to 4 and then recomputes.
        /// </summary>
        public void UpdateLikeAsync(bool i_LikedByMe)
        {
            new Action(() =>
            {
                this.PostingLike = true;

                if (m_FacebookService.ChangeFeedLike(this, i_LikedByMe))
                {
                    LikedByMe = i_LikedByMe;
                    // Adds one on like and subtracts one on unlike, so a post at 4 drops to 3 when
                    // unliked.
                    LikesCount += i_LikedByMe ? 1 : -1;
                    generateLikesStringAsync();
                }

                this.PostingLike = false;
            }).BeginInvoke(null, null);
        }

        #endregion
    }
}
