/*
 * Asks a bound Facebook feed item to load further comments asynchronously, reporting any startup
 * exception with the feed's key.
 */
using System;
using System.Windows;
using System.Windows.Interactivity;
using IxneVia.Client.BL;
using IxneVia.Client.BL.FacebookAdapters;

namespace IxneVia.Client.Core.Actions
{
    public class ActionShowMoreComments : TriggerAction<UIElement>
    {
        #region Actions DependencyProperties

        public static readonly DependencyProperty FacebookFeedProperty =
            DependencyProperty.Register("FacebookFeed", typeof (FacebookFeed), typeof (ActionShowMoreComments));

        #endregion

        public FacebookFeed FacebookFeed
        {
            get { return (FacebookFeed)GetValue(FacebookFeedProperty); }
            set { SetValue(FacebookFeedProperty, value); }
        }

        protected override void Invoke(object parameter)
        {
            try
            {
                // Passing true asks RetreiveCommentsAsync to exclude comments that are already
                // loaded.
                const bool SHOULD_EXCLUDE_OLD_COMMENTS = true;
                FacebookFeed.RetreiveCommentsAsync(SHOULD_EXCLUDE_OLD_COMMENTS);
                
            }
            catch(Exception exc)
            {
                // The message includes FacebookFeed.Key, so a null feed makes this line throw
                // again inside the catch.
                WindowErrorMsg.ShowUnexpectedError(null, exc, "Unable to send facebook get more commens to post id " + FacebookFeed.Key);
            }

        }
    }
}
