/*
 * Adapts one Facebook comment for binding. The author account is looked up once through the login
 * session's FacebookService at construction. The Unix timestamp is converted to local time on
 * first read and cached, and the comment id serves as the unique key.
 */
using System;
using System.ComponentModel;
using System.Windows.Threading;
using Facebook.Schema;
using IxneVia.BL.Interfaces.BaseAdapters;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.Client.CommonUtils.SharedFramework;

namespace IxneVia.Client.BL.FacebookAdapters
{
    public class FacebookComment : INotifyPropertyChanged, IUniqueObject
    {
        #region Fields
        private readonly comment m_FBComment;
        private readonly FacebookAccount m_FacebookAccount;
        /// <summary>
        /// Read from the login session when the instance is created, so that service must exist
        /// before any comment is wrapped.
        /// </summary>
        private FacebookService FacebookService = LoginSession.Instance.FacebookService;
        private DateTime? m_Time = null;
        #endregion

        public FacebookComment(comment i_FBComment)
        {
            this.m_FBComment = i_FBComment;
            // FacebookAccount and FacebookUID both return data from this one lookup by the
            // author's id.
            this.m_FacebookAccount = this.FacebookService.GetFacebookAccountByID(i_FBComment.fromid);
        }

        /// <summary>
        /// Gets the FacebookAccount.
        /// </summary>
        /// <value>The Facebook account.</value>
        public FacebookAccount FacebookAccount
        {
            get { return m_FacebookAccount; }
        }

        public string FacebookUID
        {
            get { return FacebookAccount.AccountID; }
        }

        public string Comment
        {
            get { return m_FBComment.text; }
        }
        public DateTime? Time
        {
            get
            {
                // Converted once; later reads return the cached value.
                if (!m_Time.HasValue)
                {
                    m_Time = DateHelper.ConvertUnixTimeToLocalTime(m_FBComment.time);
                }

                return m_Time;
            }
        }

        #region IUniqueObject Members

        public object Key
        {
            get { return m_FBComment.id; }
        }

        #endregion IUniqueObject Members

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        public void onPropertyChanged(PropertyChangedEventArgs e)
        {
            // Raised through RaiseOnOwnersThreads only when someone has subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged.RaiseOnOwnersThreads(this, e);
            }
        }

        #endregion INotifyPropertyChanged
    }
}
