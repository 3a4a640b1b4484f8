/*
 * Base view model for a login box. A WPF command collects the typed account name and password from
 * the view. A virtual hook lets each derived class start its own sign-in. Derived classes push
 * progress into the LoginState dependency property, and its change callback re-raises that value
 * as the LoginStateChanged event. The base hook only checks whether the user approved the external
 * service privacy agreement for the service the derived class supplies through AccountService.
 * Derived classes call it first and sign in only when it returns true.
 */
using System;
using System.Windows;
using System.Windows.Input;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.EventArgs;
using IxneVia.Client.BL;
using IxneVia.Client.BL.BaseAdapters;
using IxneVia.Client.Core.Commands;
using System.Windows.Controls;

namespace IxneVia.Client.Core.ViewModels
{
    public abstract class BaseLoginProcessViewModel : DependencyObject
    {
        private static Type s_ThisType = typeof(BaseLoginProcessViewModel);

        public BaseLoginProcessViewModel()
        {
            // The command is stored in a dependency property so a view can bind its login button
            // to it.
            CommandLoginButtonClicked = new RelayCommand(CommandLoginButtonClickedExecuted);
        }

        #region DependancyProperties

        public ICommand CommandLoginButtonClicked
        {
            get { return (ICommand)GetValue(CommandLoginButtonClickedProperty); }
            set { SetValue(CommandLoginButtonClickedProperty, value); }
        }
        public static readonly DependencyProperty CommandLoginButtonClickedProperty =
            DependencyProperty.Register("CommandLoginButtonClicked", typeof(ICommand), s_ThisType);

        public eViewLoginState LoginState
        {
            get { return (eViewLoginState)GetValue(LoginStateProperty); }
            set { SetValue(LoginStateProperty, value); }
        }
        public static readonly DependencyProperty LoginStateProperty =
            DependencyProperty.Register("LoginState", typeof(eViewLoginState), s_ThisType, new PropertyMetadata(new PropertyChangedCallback(LoginState_PropertyChanged)));

        #endregion

        #region Methods

        /// <summary>
        /// Expects the command parameter to be an object array with the account name at index 0 and
        /// the PasswordBox itself at index 1. The password is read from the box when the button is
        /// clicked, and the hook's return value is not used here.
        /// </summary>
        private void CommandLoginButtonClickedExecuted(object i_Paramaters)
        {
            object[] parameters = i_Paramaters as object[];
            string accountName = parameters[0] as string;
            string password = (parameters[1] as PasswordBox).Password;

            OnLoginButtonClicked(accountName, password);
        }

        // When overridden on DERIVED classes it should be called first
        protected virtual bool OnLoginButtonClicked(string i_AccountName, string i_Password)
        {
            bool isUserAuthorizedExternalServicePrivacyAgreement = LoginSession.Instance.AccountServiceManager.IsExternalServicePrivacyUserApproved(AccountService.ServiceName);
            return isUserAuthorizedExternalServicePrivacyAgreement;
        }

        // ## Events ##
        public event EventHandler<LoginStateEventArgs> LoginStateChanged;

        private void onLoginStateChanged(LoginStateEventArgs i_Args)
        {
            if (LoginStateChanged != null)
            {
                LoginStateChanged(this, i_Args);
            }
        }

        /// <summary>
        /// WPF calls this only when the effective value actually changes, so assigning the same
        /// state twice in a row raises LoginStateChanged once.
        /// </summary>
        private static void LoginState_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BaseLoginProcessViewModel viewModel = d as BaseLoginProcessViewModel;

            LoginStateEventArgs eventArgs = new LoginStateEventArgs { LoginState = (eViewLoginState)e.NewValue };
            viewModel.onLoginStateChanged(eventArgs);
        }

        #endregion

        protected abstract AccountServiceBase AccountService { get; }
        public abstract string LoginControlStyleKey { get; }
    }
}
