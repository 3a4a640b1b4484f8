/*
 * Serves as the iWolf script bridge, turning page calls into client actions such as chat login,
 * Facebook sign-in, chat and window handling, profile refresh, password change and the preloader.
 * Most calls are marshalled onto the browser view's dispatcher, either waiting with Invoke or
 * queued with BeginInvoke. Facebook sign-in takes two steps: OpenFacebookConnect subscribes a
 * handler and starts sign-in, and that handler later pushes the token into the page once per call.
 */
namespace IxneVia.Client.Core.ODKv2
{
    using System;
    using System.Windows;
    using System.Windows.Threading;

    using CEFBrowserView;

    using IxneVia.BL.Interfaces;
    using IxneVia.BL.Interfaces.Enums;
    using IxneVia.BL.Interfaces.EventArgs;
    using IxneVia.BL.Interfaces.Web;
    using IxneVia.Client.BL;
    using IxneVia.Client.BL.Framework.Settings;
    using IxneVia.Client.BL.IxneviaChatAdapters;
    using IxneVia.Client.CommonUtils.Logging;
    using IxneVia.Client.Core.Actions;
    using IxneVia.Client.Core.Controls;
    using IxneVia.Client.Core.Managers;
    using IxneVia.Client.Core.UserControls;
    using IxneVia.Client.Core.ViewModels;

    internal class ODKv2IWolf : ODKv2APILocalHelper, ODKv2API.IIWolfAPI
    {
        #region Class Variables
        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);

        /// <summary>
        /// Each OpenFacebookConnect call sets this to false, and the first token event after it
        /// sets it to true, so later events are ignored until the next call.
        /// </summary>
        private bool connectedToFacebook = false;

        private bool registeredToSteamConnectEvent = false;

        #endregion

        #region ODKv2APILocalHelper
        internal ODKv2IWolf(IBrowserView i_BrowserView, string i_AppName) : base(i_BrowserView, i_AppName) { }
        protected override string Name { get { return "iWolf"; } }
        #endregion

        #region ODK API
        public void LoginToIxneviaChatService(string username, string password)
        {
            s_Logger.LogInfo("LoginToIxneviaChatService username: " + username);

            // BeginInvoke queues the login and returns at once, and the credentials travel as
            // arguments of the typed delegate.
            BrowserView.Dispatcher.BeginInvoke(
               (Action<string, string>)((user, pass) =>
               {
                   LoginSession.Instance.LoginService.Login(user, pass);
               }), username, password);
        }

        public void OpenFacebookConnect()
        {
            s_Logger.LogInfo("OpenFacebookConnect");

            this.connectedToFacebook = false;
            // Removing before adding keeps exactly one subscription even when the page calls this
            // repeatedly, and removing a handler that isn't subscribed does nothing.
            LoginSession.Instance.FacebookService.ReceivedAccessTokenFromFacebook -= FacebookService_ReceivedAccessTokenFromFacebook;
            LoginSession.Instance.FacebookService.ReceivedAccessTokenFromFacebook += FacebookService_ReceivedAccessTokenFromFacebook;

            BrowserView.Dispatcher.Invoke(new Action(() =>
            {
                // Invoke is synchronous, so the page's call returns only after sign-in has been
                // started on the UI thread.
                new ActionSignInToSocialNetwork() { SocialNetworkToSignIn = LoginSession.Instance.FacebookService }.InvokeManual();
            }));
        }

        public void OpenIxneviaChatWindow()
        {
            s_Logger.LogInfo("OpenIxneviaChatWindow");

            BrowserView.Dispatcher.Invoke(new Action(() =>
                {
                    var openActorAction = new ActionOpenMultiIMWindow()
                    {
                        IMServiceID = eIMServiceID.Ixnevia
                    };
                    openActorAction.InvokeManual();
                }));
        }

        public void RegisterToSteamConnectEvent()
        {
            if (registeredToSteamConnectEvent) return;
        }

        /// <summary>
        /// On the first token the handler unsubscribes itself, then forwards the token to the page
        /// only if the Facebook model reports it is connected; a token that arrives while not
        /// connected is dropped with no retry.
        /// </summary>
        private void FacebookService_ReceivedAccessTokenFromFacebook(object sender, StringEventArgs e)
        {
            if (!this.connectedToFacebook)
            {
                this.connectedToFacebook = true;
                LoginSession.Instance.FacebookService.ReceivedAccessTokenFromFacebook -= FacebookService_ReceivedAccessTokenFromFacebook;
                if (LoginSession.Instance.FacebookService.Model.IsConnected)
                {
                    ExecuteJavascript("facebookConnectedAtAwesomium('" + e.String + "');");
                }
            }
        }

        private void UserControlBrowserPage_SteamConnectCallback(object sender, StringEventArgs e)
        {
            ExecuteJavascript("SteamLoggedIn('" + e.String + "');");
        }

        public void CloseCurrentWindow()
        {
            s_Logger.LogInfo("CloseCurrentWindow");

            BrowserView.Dispatcher.Invoke(new Action(() =>
            {
                // With no parent window the call does nothing.
                if (ParentWindow != null)
                {
                    WindowsManager.Instance.BrowserManagerObj.CloseWindow_OBT(ParentWindow);
                }
            }));
        }

        public void UpdateiWolfProfile()
        {
            s_Logger.LogInfo("UpdateiWolfProfile");

            IxneviaChatService ows = LoginSession.Instance.IxneviaChatService;

            // The profile fetch is queued on the application dispatcher only when the chat model
            // exists, is connected and has a logged-in user, while DockStoreApiService is notified
            // in every case.
            if ((ows.Model != null) && ows.Model.IsConnected && (ows.Model.LoggedInUser != null))
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    ows.FetchAdditionalInfoOnLoggedInUserAsync();
                }));
            }

            DockStoreApiService.UserProfileChanged();
        }

        public void PasswordChanged(string newPassword)
        {
            s_Logger.LogInfo("PasswordChanged");

            // Without a chat model the new password is dropped without any error.
            if (LoginSession.Instance.IxneviaChatService.Model != null)
            {
                LoginSession.Instance.IxneviaChatService.ChangePassword(newPassword);
            }
        }

        public void ShowLoginBox()
        {
            s_Logger.LogInfo("ShowLoginBox");
            BrowserView.Dispatcher.Invoke(new Action(() =>
            {
                if (this.ParentWindow != null)
                {
                    this.ParentWindow.WindowContentState = eWindowContentState.SignIn;
                }
            }));
        }

        public void ForcePreloader(bool toShow)
        {
            s_Logger.LogInfo("ForcePreloader");

            BrowserView.Dispatcher.Invoke(new Action(() =>
            {
                // The search walks up from the browser view to the nearest
                // UserControlBrowserWithPreloader, and the cast requires the view to be a
                // ControlBrowserView.
                var container = CEFBrowserView.BrowserView.FindParentOfType<UserControlBrowserWithPreloader>((ControlBrowserView)this.BrowserView);

                if (container != null)
                {
                    container.ForceShowPreloader = toShow;
                }
            }));
        }

        #endregion
    }

    /// <summary>
    /// CurrentState has a private setter, so only the constructor sets it.
    /// </summary>
    public class PlayStateChangedEventArgs
    {
        public PlayStateChangedEventArgs(string i_CurrentState)
        {
            CurrentState = i_CurrentState;
        }
        public string CurrentState { get; private set; }
    }
}
