/*
 * Two trigger actions that sign the user out of, or into, an IAccountService bound through a
 * dependency property. Sign-out hands the call straight to the service's SignOut. Sign-in tests
 * the service's runtime type: chat services open the multi-IM window, the Ixnevia chat service
 * opens its own login window, MMORPG opens the shared login window, and Facebook, VKontakte,
 * Google, Twitter and Neoseeker start their own authorization. Sign-in can also be started from
 * code through InvokeManual, as the sharing action does for MMORPG and Neoseeker.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.Client.BL;
using IxneVia.Client.BL.FacebookAdapters;
using IxneVia.Client.BL.FacebookChatAdapters;
using IxneVia.Client.BL.GoogleAdapters;
using IxneVia.Client.BL.GTalkAdapters;
using IxneVia.Client.BL.MMORPGAdapters;
using IxneVia.Client.BL.NeoseekerAdapters;
using IxneVia.Client.BL.IxneviaChatAdapters;
using IxneVia.Client.BL.vKontakteAdapters;
using IxneVia.Client.BL.RaptrChatAdapters;
using IxneVia.Client.BL.SteamAdapters;
using IxneVia.Client.BL.TwitterAdapters;
using Ixnevia.Social.Twitter;
using IxneVia.Client.BL.XFireAdapters;
using IxneVia.Client.BL.YahooMessengerAdapters;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.ViewModels;
using IxneVia.Client.Core.Windows;
using IxneVia.BL.Interfaces.Enums;

namespace IxneVia.Client.Core.Actions
{
    /// <summary>
    /// Signs out of the bound service. Failures, including an unbound service, are only logged and
    /// are never shown to the user.
    /// </summary>
    public class ActionSignOutFromSocialNetwork : TriggerAction<UIElement>
	{
		/// <summary>
		/// Registered with no default metadata, so the property holds null until a binding or
		/// setter fills it.
		/// </summary>
		public static readonly DependencyProperty SocialNetworkToSignOutProperty = DependencyProperty.Register("SocialNetworkToSignOut", typeof (IAccountService), typeof (ActionSignOutFromSocialNetwork));

		public IAccountService SocialNetworkToSignOut
		{
			get { return (IAccountService) GetValue(SocialNetworkToSignOutProperty); }
			set { SetValue(SocialNetworkToSignOutProperty, value); }
		}

		/// <summary>
		/// One logger is shared by every instance of this action.
		/// </summary>
		private static ILogger s_Logger = LogHelper.GetLogger(false);


		protected override void Invoke(object parameter)
		{
			try
			{
			    // A null service throws a NullReferenceException here, which lands in the catch
			    // below like any failure from SignOut itself.
			    SocialNetworkToSignOut.SignOut();
			}
			catch (Exception exception)
			{
				// The exception's full text is added to the message and also passed on as the
				// exception itself.
				s_Logger.HandleCatch(exception, "Signout from social network failed: " + exception, false);
			}
		}
	}

    /// <summary>
    /// Starts the sign-in flow that matches the concrete type of the bound service. Chat services
    /// open their tab in the multi-IM window, MMORPG opens a login window, and the other services
    /// start their own authorization.
    /// </summary>
    public class ActionSignInToSocialNetwork : TriggerAction<UIElement>
    {
        /// <summary>
        /// Callers in code fill this through an object initializer before calling InvokeManual,
        /// since no binding exists in that case.
        /// </summary>
        public static readonly DependencyProperty SocialNetworkToSignInProperty = DependencyProperty.Register("SocialNetworkToSignIn", typeof(IAccountService), typeof(ActionSignInToSocialNetwork));

		public IAccountService SocialNetworkToSignIn
		{
			get { return (IAccountService)GetValue(SocialNetworkToSignInProperty); }
			set { SetValue(SocialNetworkToSignInProperty, value); }
		}

        /// <summary>
        /// Public so code can start sign-in without a trigger firing; each call runs the type
        /// checks below afresh against the current property value.
        /// </summary>
        public void InvokeManual()
        {
            try
            {
                // The order matters if one service type derives from another, because the first
                // match wins. A null or unlisted service does nothing.
                if(SocialNetworkToSignIn is SteamService)
                {
                    // A chat service does not authorize here; its eIMServiceID is passed on and
                    // the multi-IM window does the rest. For example, a GTalkService opens that
                    // window with eIMServiceID.GTalk.
                    var action = new ActionOpenMultiIMWindow {IMServiceID = eIMServiceID.Steam};
                    action.InvokeManual();
                }
                else if(SocialNetworkToSignIn is GTalkService)
                {
                    var action = new ActionOpenMultiIMWindow {IMServiceID = eIMServiceID.GTalk};
                    action.InvokeManual();
                }
                else if(SocialNetworkToSignIn is IxneviaChatService)
                {
                    // The Ixnevia chat service is the one chat service that skips the multi-IM
                    // window and gets its own login window instead.
                    WindowsManager.Instance.OpenWindow<WindowIxneviaLogin>();
                }
                else if (SocialNetworkToSignIn is YahooMessengerService)
                {
                    var action = new ActionOpenMultiIMWindow { IMServiceID = eIMServiceID.YahooMessenger };
                    action.InvokeManual();
                }
                else if (SocialNetworkToSignIn is XFireService)
                {
                    var action = new ActionOpenMultiIMWindow { IMServiceID = eIMServiceID.Xfire };
                    action.InvokeManual();
                }
                else if (SocialNetworkToSignIn is FacebookChatService)
                {
                    var action = new ActionOpenMultiIMWindow { IMServiceID = eIMServiceID.Facebook };
                    action.InvokeManual();
                }
                else if (SocialNetworkToSignIn is RaptrChatService)
                {
                    var action = new ActionOpenMultiIMWindow { IMServiceID = eIMServiceID.Raptr };
                    action.InvokeManual();
                }
                else if(SocialNetworkToSignIn is MMORPGService)
                {
                    // Opens the shared login window under the MMORPG-specific window ID.
                    var action = new ActionOpenWindow { WindowType = typeof(WindowLogin), WindowID = eWindowID.WindowLoginMMORPG};
                    // WindowLogin is reused for several networks, so the window ID is what picks
                    // the MMORPG flow, as the Google share flow uses WindowAccountLoginGoogle.
                    action.InvokeManual();
                }
                else if(SocialNetworkToSignIn is FacebookService)
                {
                    ((FacebookService)SocialNetworkToSignIn).RegisterFacebookAccountWithIxnevia();
                }
                else if(SocialNetworkToSignIn is VKontakteService)
                {
                    ((VKontakteService)SocialNetworkToSignIn).AuthorizeVKontakteAccount();
                }
                else if(SocialNetworkToSignIn is GoogleService)
                {
                    ((GoogleService)SocialNetworkToSignIn).AuthorizeAccount();
                }
                else if(SocialNetworkToSignIn is TwitterService)
                {
                    ((TwitterService)SocialNetworkToSignIn).AuthorizeTwitterAccount();
                }
               else if(SocialNetworkToSignIn is NeoseekerService)
                {
                    ((NeoseekerService)SocialNetworkToSignIn).AuthorizeNeoseekerAccount();
                }
            }
            catch (Exception exception)
            {
                // Unlike sign-out, sign-in failures are shown to the user in the error window, not
                // only logged.
                WindowErrorMsg.ShowUnexpectedError(null, exception, "Signin to social network failed");
            }
        }

        /// <summary>
        /// The trigger parameter is ignored, so a trigger sign-in and a code sign-in behave the
        /// same.
        /// </summary>
        protected override void Invoke(object parameter)
        {
            InvokeManual();
        }
    }
}
