/*
 * Wraps a Facebook user profile as an account adapter of the community service. The id-only
 * constructor starts an asynchronous profile fetch through FacebookService and returns at once.
 * Its callback either stores the single returned user and tells the service an account arrived, or
 * signs out on a session-key or access-token error before logging. The other two constructors take
 * a user that is already loaded. Name and mood stay empty until the profile exists, and the avatar
 * loads on a background thread on first read and is announced by a property-change notification.
 */
using System;
using System.Collections.Generic;
using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.BL.Interfaces.BaseAdapters;
using Facebook.Schema;
using IxneVia.BL.Interfaces.ObjectModel;
using System.Threading;
using IxneVia.Client.BL.ObjectModel;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.SharedFramework;
using System.ComponentModel;
using Facebook.Rest;
using Facebook.Utility;

namespace IxneVia.Client.BL.FacebookAdapters
{
    public class FacebookAccount : CSAccountAdapterBase
    {
        #region Logger
        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);
        #endregion 

        #region Fields

        /// <summary>
        /// Null for an id-built account until the fetch callback succeeds; every property checks it
        /// before use.
        /// </summary>
        private user m_FBUser = null;
        /// <summary>
        /// Stays null until a background load yields an image, so later reads try again.
        /// </summary>
        private EfficientAvatar m_UserAvatar = null;
        #endregion

        public FacebookAccount(FacebookService i_FBService, long i_FBAccountID) : base(i_FBService)
        {
            // Set before the fetch starts because fetchAccountInfoAsync parses this string back to
            // a long.
            m_AccountID = i_FBAccountID.ToString();

            fetchAccountInfoAsync();
        }

        private FacebookService FacebookService
        {
            get { return m_CommunityService as FacebookService; }
        }

        #region Ctor

        #region Helper
        private void fetchAccountInfoAsync()
        {
            // Initiate account fetch through IAccount Service   
            ((FacebookService)m_CommunityService).GetUserObjectAsync(long.Parse(m_AccountID), new Users.GetInfoCallback(fetchAccountInfoAsyncDone));
        }

        /// <summary>
        /// Error codes 102 and 190 (the session-key and access-token constants) sign the service
        /// out with false before logging; any other error is only logged. On success the profile is
        /// kept only when exactly one user comes back, so zero or several users leave m_FBUser null
        /// and the service unnotified.
        /// </summary>
        private void fetchAccountInfoAsyncDone(IList<user> users, object state, FacebookException e)
        {
            if (e != null)
            {
                if (e.ErrorCode == FacebookApi.API_EC_PARAM_SESSION_KEY || e.ErrorCode == FacebookApi.API_EC_PARAM_ACCESS_TOKEN)
                {
                    this.FacebookService.SignOut(false);
                }

                s_Logger.HandleCatch(e);
            }
            else
            {
            
                if (users != null && users.Count == 1)
                {
                    m_FBUser = users[0];
                    ((FacebookService)m_CommunityService).OnAccountReceived();
                }
            }
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="FacebookAccount"/> class.
        /// </summary>
        /// <param name="i_FBService">The Facebook service.</param>
        /// <param name="i_FBUser">The Facebook user.</param>
        public FacebookAccount(FacebookService i_FBService, user i_FBUser) : base(i_FBService)
        {
            m_AccountID = i_FBUser.uid.ToString();
            m_FBUser = i_FBUser;
        }

        /// <summary>
        /// Same as the previous constructor, but the service comes from the login session singleton
        /// instead of a parameter.
        /// </summary>
        public FacebookAccount(user i_FBUser)
            : base(LoginSession.Instance.FacebookService)
        {
            m_AccountID = i_FBUser.uid.ToString();
            m_FBUser = i_FBUser;
        }

        #endregion

        #region Properties

        public override string DisplayName
        {
            get 
            {
                var name = string.Empty;
                if (m_FBUser != null)
                {
                    name = m_FBUser.name;
                }

                return name;
            }
        }

        public override string MoodText
        {
            get
            {
                // Empty until the profile and its status have loaded.
                var mood = string.Empty;
                if (m_FBUser != null && m_FBUser.status != null)
                {
                    mood = m_FBUser.status.message;
                }

                return mood;
            }
        }

        public override IAvatar Avatar
        {
            get
            {
                 // Every read while the avatar is missing and the profile exists queues another
                 // load, so reads made before the first load finishes can start several.
                 if (m_UserAvatar == null && m_FBUser != null)
                {
                    // Create Async
                    new Action(() =>
                    {
                        System.Drawing.Image image = null;
                        try
                        {
                             image = m_FBUser.picture_small;
                        }
                        catch (Exception)
                        {
                            // One retry after a 500 ms pause; a second failure is logged and the
                            // avatar stays null.
                            try
                            {
                                // Facebook got us a little mad, try it again
                                Thread.Sleep(500);
                                image = m_FBUser.picture_small;
                            }
                            catch (Exception ex)
                            {
                                s_Logger.HandleCatch(ex, "Unable to retreive small facebook avatar for: " + m_FBUser.name);
                            }
                        }
                        if (image != null)
                        {
                            m_UserAvatar = new EfficientAvatar(image);
                            OnPropertyChanged(new PropertyChangedEventArgs("Avatar"));
                        }

                    }).BeginInvoke(null, null);
                }
 
                // Returns null until the load completes; bindings receive the image through the
                // Avatar notification.
                return m_UserAvatar;
            }
        }

        #endregion
    }
}
