/*
 * Sets the user's Facebook status to the bound mood text with a fixed suffix added. The Facebook
 * service is looked up by name from the session's account service manager, and a sign-in is
 * attempted first when it is not connected. Any exception is shown in the standard error window.
 */
using System;
using System.Windows;
using System.Windows.Interactivity;
using IxneVia.Client.BL;
using IxneVia.Client.BL.FacebookAdapters;


namespace IxneVia.Client.Core.Actions
{
    public class ActionUpdateFacebookStatus : TriggerAction<UIElement>
    {
        public const string k_ActionGuid = "7DB5F6F0-B5C7-4091-A27A-7938BDCA8C42";
        #region Actions DependencyProperties
        public static readonly DependencyProperty MoodTextProperty =
            DependencyProperty.Register("MoodText", typeof (string), typeof (ActionUpdateFacebookStatus));

        #endregion

        public string MoodText
        {
            get { return (string)GetValue(MoodTextProperty); }
            set { SetValue(MoodTextProperty, value); }
        }

        protected override void Invoke(object parameter)
        {
            try
            {
                var FBService = LoginSession.Instance.AccountServiceManager.Services["FacebookService"];
                // A null lookup result skips the whole update without any message.
                if (FBService != null)
                {
                    if (!FBService.Model.IsConnected)
                        FBService.SignIn();

                    // IsConnected is checked again after SignIn, so the status is sent only if the
                    // sign-in left the service connected; otherwise nothing is posted and no
                    // message is shown.
                    if (FBService.Model.IsConnected)
                        (FBService as FacebookService).SetMoodText(MoodText + " (In Game via http://www.Ixnevia.com)");

                }
            }
            catch (Exception ex) { WindowErrorMsg.ShowUnexpectedError(null, ex, "Block User"); }
        }

    }

}
