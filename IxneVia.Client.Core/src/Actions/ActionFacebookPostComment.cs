/*
 * Posts the bound comment text on a bound Facebook feed item through the session's Facebook
 * service. An analytics event tagged with the feed type is recorded first. Any exception thrown
 * while starting the post is shown in the standard error window.
 */
using System;
using System.Windows;
using System.Windows.Interactivity;
using IxneVia.Client.BL;
using IxneVia.Client.BL.FacebookAdapters;
using IxneVia.Client.BL.Framework.Logging;
using IxneVia.Client.CommonUtils.GAuditing;

namespace IxneVia.Client.Core.Actions
{
    public class ActionFacebookPostComment : TriggerAction<UIElement>
    {
        #region Actions DependencyProperties

        public static readonly DependencyProperty CommentProperty =
            DependencyProperty.Register("Comment", typeof (string), typeof (ActionFacebookPostComment));

        public static readonly DependencyProperty FacebookFeedProperty =
            DependencyProperty.Register("FacebookFeed", typeof(FacebookFeed), typeof(ActionFacebookPostComment));

        #endregion

        public string Comment
        {
            get { return (string)GetValue(CommentProperty); }
            set { SetValue(CommentProperty, value); }
        }

        public FacebookFeed FacebookFeed
        {
            get { return (FacebookFeed)GetValue(FacebookFeedProperty); }
            set { SetValue(FacebookFeedProperty, value); }
        }

        protected override void Invoke(object parameter)
        {
            // This audit call sits outside the try block, so it runs before every post attempt,
            // and an exception here, such as one caused by a null FacebookFeed, is not caught
            // below.
            GAnalyticsAuditerHelper.AuditEvent("Comment", "Comment on "+FacebookFeed.FeedType, eEventCategories.Facebook);

            try
            {
                // Only exceptions thrown while starting the asynchronous call reach the catch
                // below.
                LoginSession.Instance.FacebookService.PostCommentAsync(FacebookFeed, Comment);
            }
            catch (Exception ex)
            {
                WindowErrorMsg.ShowUnexpectedError(null, ex, "Facebook Comment");
            }
        }
    }
}
