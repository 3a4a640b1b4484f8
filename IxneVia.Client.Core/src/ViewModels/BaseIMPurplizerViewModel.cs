/*
 * Keeps an instant-messaging view in step with a service model: each state change of the model is
 * mapped onto the view's login state and edit state, and the logged-in user's online status is
 * relayed both ways. Outside design time the constructor takes the service from the abstract
 * PurplizerServiceBase, prefills stored credentials, subscribes to the model's StateChanged and
 * runs the handler once. On LoggedIn the user's PropertyChanged is hooked so that OnlineStatus
 * changes reach LoggedInUserOnlineStatus, whose change callback passes the value on to the
 * service. doDisconnect removes the StateChanged subscription.
 */
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.PurplizerAdapters;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.Core.Utils;
using System;
using System.ComponentModel;
using System.Windows;

namespace IxneVia.Client.Core.ViewModels
{
    public abstract class BaseIMPurplizerViewModel : BaseIMViewModel
    {
        private static Type s_ThisType = typeof(BaseIMPurplizerViewModel);

        #region eOnlineStatus LoggedInUserOnlineStatus

        /// <summary>
        /// Registered on the base type, so all subclasses share this property and its change
        /// callback.
        /// </summary>
        public static readonly DependencyProperty LoggedInUserOnlineStatusProperty = DependencyProperty.Register("LoggedInUserOnlineStatus", typeof(eOnlineStatus), s_ThisType,
            new PropertyMetadata(LoggedInUserOnlineStatus_Changed));

        public eOnlineStatus LoggedInUserOnlineStatus
        {
            get { return (eOnlineStatus)GetValue(LoggedInUserOnlineStatusProperty); }
            set { SetValue(LoggedInUserOnlineStatusProperty, value); }
        }

        /// <summary>
        /// WPF runs this only when the value actually changes, whatever set it. A status copied
        /// from the model in LoggedInUser_PropertyChanged, or the Online set on login, is therefore
        /// also passed to SetOnlineStatus.
        /// </summary>
        private static void LoggedInUserOnlineStatus_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!UIHelper.IsInDesignTime)
            {
                // Only IMIxneviaViewModel instances push the status to the service. For other
                // subclasses, the setter only changes the displayed value.
                var instance = d as IMIxneviaViewModel;
                if (instance != null && instance.PurplizerServiceBase != null)
                {
                    instance.PurplizerServiceBase.SetOnlineStatus((eOnlineStatus)e.NewValue);
                }
            }
        }

        #endregion

        /// <summary>
        /// The constructor reads this before any subclass constructor body has run. An override
        /// must already return a service with a non-null PurplizerServiceModel at that point.
        /// </summary>
        internal abstract PurplizerServiceBase PurplizerServiceBase { get; }

        protected override IxneVia.BL.Interfaces.DataStructures.BOCDictionary<IxneVia.BL.Interfaces.ObjectModel.ICSAccount> modelBuddies
        {
            get { return PurplizerServiceBase.PurplizerServiceModel.Buddies; }
        }

        protected override bool IsConnectedToService
        {
            get { return PurplizerServiceBase.PurplizerServiceModel.IsConnected; }
        }

        #region Constructor & Events handling

        public BaseIMPurplizerViewModel()
        {
            if (!UIHelper.IsInDesignTime)
            {
                // Credentials are read before subscribing. The handler is then called once by
                // hand, so the view shows the state the model already has instead of waiting for
                // the next change.
                AccountServiceBase = PurplizerServiceBase;
                UserName = PurplizerServiceBase.TryGetAutoLoginUserNameFromStoredCredentials();
                Password = PurplizerServiceBase.TryGetAutoLoginPasswordFromStoredCredentials();
                PurplizerServiceBase.PurplizerServiceModel.StateChanged += Model_StateChanged;
                Model_StateChanged(this, EventArgs.Empty);
            }
        }

        private void Model_StateChanged(object sender, EventArgs e)
        {
            OnModelStateChanged();
        }

        protected virtual void OnModelStateChanged()
        {
            // Reset first so that every state except LoggedIn leaves the view editable. For
            // example, Connecting ends as EditOrDisplay with EnteringLoginCredentials.
            IMViewState = eViewStates.EditOrDisplay;
            switch (PurplizerServiceBase.PurplizerServiceModel.State)
            {
                case ePurplizerServiceState.Disconnected:
                    IMLoginState = eViewLoginState.NotLoggedIn;
                    break;

                case ePurplizerServiceState.Connecting:
                    IMLoginState = eViewLoginState.EnteringLoginCredentials;
                    break;

                case ePurplizerServiceState.LoggedIn:
                    IMLoginState = eViewLoginState.ServiceUp;
                    LoggedInUser = PurplizerServiceBase.Model.LoggedInUser;
                    // Hooked on each entry to LoggedIn, so that later OnlineStatus changes of the
                    // user flow into LoggedInUserOnlineStatus.
                    PurplizerServiceBase.Model.LoggedInUser.PropertyChanged += LoggedInUser_PropertyChanged;
                    LoggedInUserOnlineStatus = eOnlineStatus.Online;
                    IMViewState = eViewStates.OnlyDisplay;
                    break;

                case ePurplizerServiceState.LoginFailed:
                    IMViewState = eViewStates.EditOrDisplay;
                    IMLoginState = eViewLoginState.InvalidLogin;
                    break;

                case ePurplizerServiceState.LoggedOutNormally:
                    IMViewState = eViewStates.EditOrDisplay;
                    IMLoginState = eViewLoginState.LogoutSuccesful;
                    LoggedInUser = null;
                    break;

                case ePurplizerServiceState.Connected:
                case ePurplizerServiceState.Registered:
                case ePurplizerServiceState.Disconnecting:
                    IMLoginState = eViewLoginState.NotLoggedIn;
                    LoggedInUser = null;
                    break;
            }
        }

        #endregion

        #region Login/Logout methods

        protected override void OnLoginButtonClicked(string i_AccountName, string i_Password)
        {
            base.OnLoginButtonClicked(i_AccountName, i_Password);

            bool validLogin = !String.IsNullOrEmpty(i_AccountName) && !String.IsNullOrEmpty(i_Password);
			     // Also rejects names made only of spaces: "   " becomes "" after Replace, so its
			     // length is 0. Only the space character is removed, so a name made only of tabs
			     // passes.
			     bool validAccountName = !String.IsNullOrEmpty(i_AccountName) && i_AccountName.Replace(" ", "").Length > 0;

            if (validLogin && validAccountName)
            {
                // Without the user's privacy approval for this service name, the click sends
                // nothing to the service.
                if (LoginSession.Instance.AccountServiceManager.IsExternalServicePrivacyUserApproved(PurplizerServiceBase.ServiceName))
                {
                    this.PurplizerServiceBase.AuthorizeClientLogin(i_AccountName, i_Password);
                }
            }
        }

        #endregion

        protected override void doDisconnect()
        {
            // Removes the subscription the constructor added, so later model changes no longer
            // update this view.
            PurplizerServiceBase.PurplizerServiceModel.StateChanged -= Model_StateChanged;
        }

        protected override void doConnectToService()
        {

        }

        #region LoggedInUser property change handlers
        /// <summary>
        /// For properties that are not on dependency properties, we need to hook into an event
        /// 
        /// We handle only the OnlineStauts for now
        /// </summary>
        private void LoggedInUser_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The property is matched by its literal name. The status is copied only for an
            // "OnlineStatus" change, and only while the model and its user are still present.
            if (e.PropertyName == "OnlineStatus" && PurplizerServiceBase.Model != null && PurplizerServiceBase.Model.LoggedInUser != null)
            {
                LoggedInUserOnlineStatus = PurplizerServiceBase.Model.LoggedInUser.OnlineStatus;
            }
        }
        #endregion
    }
}
