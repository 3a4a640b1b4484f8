/*
 * Sends a like for one Facebook feed item when the trigger fires, by calling UpdateLikeAsync(true)
 * on the bound FacebookFeed. ActionUnLikeFacebookFeed does the same with false. Errors raised
 * while the call is being started go to the unexpected-error window.
 */
using System;
using System.Windows;
using System.Windows.Interactivity;
using IxneVia.Client.BL;
using IxneVia.Client.BL.FacebookAdapters;

namespace IxneVia.Client.Core.Actions
{
    public class ActionLikeFacebookFeed : TriggerAction<UIElement>
    {
        #region Actions DependencyProperties

        public static readonly DependencyProperty FacebookFeedProperty =
            DependencyProperty.Register("FacebookFeed", typeof (FacebookFeed), typeof (ActionLikeFacebookFeed));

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
                // The like is sent asynchronously, so this catch only sees errors thrown before
                // the call returns, not failures of the request itself.
                FacebookFeed.UpdateLikeAsync(true);
            }
            catch(Exception exc)
            {
                // The message is built from FacebookFeed.Key, so it names the item that failed and
                // needs the feed to still be set when the catch runs.
                WindowErrorMsg.ShowUnexpectedError(null, exc, "Unable to send facebook like to post id " + FacebookFeed.Key);
            }
        }
    }
}
