/*
 * Handles a click on a per-network share button in the media player window by acting on the
 * button's sharing status. InvokeManual marshals itself onto the UI thread and reads the media
 * player's view model into m_VM. It then shares the displayed element, resets a finished or failed
 * status back to CanShareNow, or ignores the click. Sharing routes by target network to one method
 * per service. Each method first sends the user to sign in if that service is disconnected, and
 * most also require a connected Google account before sharing a Video, opening the Google login
 * window with a YouTube explanation when it is missing.
 */
using System;
using System.Windows;
using System.Windows.Interactivity;
using IxneVia.Client.BL;
using IxneVia.Client.Core.Controls;
using IxneVia.Client.Core.ViewModels;
using IxneVia.Client.Core.Windows;
using IxneVia.BL.Interfaces.Enums;
using Video = IxneVia.Client.BL.ObjectModel.Video;

namespace IxneVia.Client.Core.Actions
{
    public class ActionHandleNetworkSharingButtonClicked : TriggerAction<UIElement>
    {
        /// <summary>
        /// Owner type for both dependency property registrations. It is declared first because
        /// static initializers run in textual order, and a later declaration would pass null to
        /// Register.
        /// </summary>
        private static readonly Type s_thisType = typeof(ActionHandleNetworkSharingButtonClicked);

        public static readonly DependencyProperty SourceButtonProperty = DependencyProperty.Register("SourceButton", typeof(ButtonSocialNetworkSharing), s_thisType);
        public ButtonSocialNetworkSharing SourceButton
        {
            get { return (ButtonSocialNetworkSharing)GetValue(SourceButtonProperty); }
            set { SetValue(SourceButtonProperty, value); }
        }

        public static readonly DependencyProperty TargetSocialNetworkProperty = DependencyProperty.Register("TargetSocialNetwork", typeof(eSocialNetwork), s_thisType);
        public eSocialNetwork TargetSocialNetwork
        {
            get { return (eSocialNetwork)GetValue(TargetSocialNetworkProperty); }
            set { SetValue(TargetSocialNetworkProperty, value); }
        }

        /// <summary>
        /// Set on each InvokeManual call and read by the share methods, which rely on it and its
        /// ElementDisplayed being non-null as checked there.
        /// </summary>
        private WindowMediaPlayerViewModel m_VM;

        /// <summary>
        /// Shown in the Google login window when a video share is blocked because Google is
        /// disconnected.
        /// </summary>
        private static string k_YoutubeFurtherExplanationText = "Your video will be uploaded to YouTube, and then shared on your selected network as a link. Please sign in to YouTube, and share your video again.";


        protected override void Invoke(object parameter)
        {
            InvokeManual();
        }

        public void InvokeManual()
        {
            // Calls from a background thread are re-posted to the UI dispatcher and return at
            // once, so the work runs asynchronously and the caller gets no error back.
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.BeginInvoke((Action)(() => { InvokeManual(); }));
                return;
            }

            try
            {
                WindowMediaPlayer mediaPlayerWindow = WindowsManager.Instance.GetWindowInstance<WindowMediaPlayer>();

                m_VM = mediaPlayerWindow.DataContext as WindowMediaPlayerViewModel;

                // Nothing happens without a bound button or a displayed element, since every
                // branch below reads m_VM.ElementDisplayed.
                if (SourceButton == null || m_VM == null || m_VM.ElementDisplayed == null)
                {
                    return;
                }

                switch (SourceButton.SharingStatus)
                {
                    // Failed uploads, canceled uploads and items the user already shared are left
                    // as they are, so a click changes nothing.
                    case eSharingStatus.UploadFailed:
                    case eSharingStatus.UploadCanceled:
                    case eSharingStatus.AlreadySharedByUser:
                        break;
                    case eSharingStatus.CanShareNow:
                        shareOnSocialNetwork(TargetSocialNetwork);
                        break;
                    // Done and Failed are reset to CanShareNow rather than shared, so a second
                    // click on the same button performs the share.
                    case eSharingStatus.Done:
                        m_VM.ElementDisplayed.SetSocialNetworkStatus(TargetSocialNetwork, eSharingStatus.CanShareNow);
                        break;
                    case eSharingStatus.Failed:
                        m_VM.ElementDisplayed.SetSocialNetworkStatus(TargetSocialNetwork, eSharingStatus.CanShareNow);
                        break;
                }
            }
            catch (Exception error)
            {
                WindowErrorMsg.ShowUnexpectedError(null, error, "Action handle thumbnail clicked");
            }
        }



        private void shareOnSocialNetwork(eSocialNetwork i_TargetSocialNetwork)
        {
            // Networks without a case here fall through, and the click has no effect.
            switch (i_TargetSocialNetwork)
            {
                case eSocialNetwork.Facebook:
                    shareOnFacebook();
                    break;
                case eSocialNetwork.Twitter:
                    shareOnTwitter();
                    break;
                case eSocialNetwork.YouTube:
                    shareOnYoutube();
                    break;
                case eSocialNetwork.Mmorpg:
                    shareOnMMORPG();
                    break;
                case eSocialNetwork.Neoseeker:
                    shareOnNeoseeker();
                    break;
                case eSocialNetwork.VKontakte:
                    shareOnVkontakte();
                    break;
            }
        }

        private void shareOnFacebook()
        {
            // Each click has one of three outcomes. If Facebook is disconnected, the user signs
            // in. Otherwise, if the item is a Video and Google is disconnected, the user is asked
            // for Google sign-in. Otherwise the item is shared. For example, with Facebook
            // connected and Google not, a photo shares at once but a video opens the Google login
            // window.
            if (!LoginSession.Instance.FacebookService.Model.IsConnected)
            {
                LoginSession.Instance.FacebookService.RegisterFacebookAccountWithIxnevia();
            }
            else if (!LoginSession.Instance.GoogleService.Model.IsConnected &&
            m_VM.ElementDisplayed is Video)
            {
                // Opens the Google login window and sets the YouTube explanation on its Google
                // login process.
                var loginwindow = (WindowsManager.Instance.OpenWindow(typeof(WindowLogin), false, eWindowID.WindowAccountLoginGoogle) as WindowLogin);
                // The casts assume OpenWindow returns a WindowLogin whose view model holds a
                // Google login process. Any other result throws a NullReferenceException, which
                // InvokeManual catches.
                var loginwindowVM = loginwindow.DataContext as WindowLoginViewModel;
                (loginwindowVM.LoginProcessViewModel as LoginProcessGoogleViewModel).YoutubeSecondaryMessage = k_YoutubeFurtherExplanationText;
            }
            else
            {
                LoginSession.Instance.FacebookService.ShareMediaElement(m_VM.ElementDisplayed);
            }
        }

        private void shareOnYoutube()
        {
            // YouTube needs only the Google connection itself, so there is no separate video check
            // here.
            if (!LoginSession.Instance.GoogleService.Model.IsConnected)
            {
                LoginSession.Instance.GoogleService.AuthorizeAccount();
            }
            else
            {
                LoginSession.Instance.GoogleService.ShareMediaElement(m_VM.ElementDisplayed);
            }
        }

        private void shareOnTwitter()
        {
            // Same three-way order as Facebook: Twitter sign-in, then the Google requirement for
            // videos, then the share.
            if (!LoginSession.Instance.TwitterService.Model.IsConnected)
            {
                LoginSession.Instance.TwitterService.AuthorizeTwitterAccount();
            }
            else if (!LoginSession.Instance.GoogleService.Model.IsConnected &&
                     m_VM.ElementDisplayed is Video)
            {
                var loginwindow = (WindowsManager.Instance.OpenWindow(typeof(WindowLogin), false, eWindowID.WindowAccountLoginGoogle) as WindowLogin);
                var loginwindowVM = loginwindow.DataContext as WindowLoginViewModel;
                (loginwindowVM.LoginProcessViewModel as LoginProcessGoogleViewModel).YoutubeSecondaryMessage = k_YoutubeFurtherExplanationText;
            }
            else
            {
                LoginSession.Instance.TwitterService.ShareMediaElement(m_VM.ElementDisplayed);
            }
        }

        private void shareOnMMORPG()
        {
            // MMORPG sign-in goes through the generic sign-in action instead of a service-specific
            // authorize call.
            if (!LoginSession.Instance.MMORPGService.Model.IsConnected)
            {
                new ActionSignInToSocialNetwork { SocialNetworkToSignIn = LoginSession.Instance.MMORPGService }.InvokeManual();
            }
            else if (!LoginSession.Instance.GoogleService.Model.IsConnected &&
                     m_VM.ElementDisplayed is Video)
            {
                var loginwindow = (WindowsManager.Instance.OpenWindow(typeof(WindowLogin), false, eWindowID.WindowAccountLoginGoogle) as WindowLogin);
                var loginwindowVM = loginwindow.DataContext as WindowLoginViewModel;
                (loginwindowVM.LoginProcessViewModel as LoginProcessGoogleViewModel).YoutubeSecondaryMessage = k_YoutubeFurtherExplanationText;
            }
            else
            {
                LoginSession.Instance.MMORPGService.ShareMediaElement(m_VM.ElementDisplayed);
            }
        }

        private void shareOnNeoseeker()
        {
            // A null Model skips sign-in and goes straight to sharing. Unlike most of the other
            // networks, there is no Google check for videos.
            if (LoginSession.Instance.NeoseekerService.Model != null && !LoginSession.Instance.NeoseekerService.Model.IsConnected)
            {
                new ActionSignInToSocialNetwork { SocialNetworkToSignIn = LoginSession.Instance.NeoseekerService }.InvokeManual();
            }
            else
            {
                LoginSession.Instance.NeoseekerService.ShareMediaElement(m_VM.ElementDisplayed);
            }
        }

        private void shareOnVkontakte()
        {
            // Same pattern as Twitter, using the vKontakte authorize call for sign-in.
            if (!LoginSession.Instance.vKontakteService.Model.IsConnected)
            {
                LoginSession.Instance.vKontakteService.AuthorizeVKontakteAccount();
            }
            else if (!LoginSession.Instance.GoogleService.Model.IsConnected &&
                m_VM.ElementDisplayed is Video)
            {
                var loginwindow = (WindowsManager.Instance.OpenWindow(typeof(WindowLogin), false, eWindowID.WindowAccountLoginGoogle) as WindowLogin);
                var loginwindowVM = loginwindow.DataContext as WindowLoginViewModel;
                (loginwindowVM.LoginProcessViewModel as LoginProcessGoogleViewModel).YoutubeSecondaryMessage = k_YoutubeFurtherExplanationText;
            }
            else
            {
                LoginSession.Instance.vKontakteService.ShareMediaElement(m_VM.ElementDisplayed);
            }
        }
    }
}
