/*
 * View model for the login window. On first initialization it picks the login process view model
 * that matches the window id and listens to its login state. Once the account is authorized, it
 * hides this window through the windows manager. The window id is kept so that the hide call
 * targets the right window.
 */
using System;
using System.Windows;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.EventArgs;
using IxneVia.Client.Core.Windows;

namespace IxneVia.Client.Core.ViewModels
{
    public class WindowLoginViewModel : BaseWindowViewModel
    {
        #region Member Variables

        // ## Private members ##
        private eWindowID m_WindowID;
        private bool m_AlreadyInitialized = false;
        private static Type s_ThisType = typeof(WindowLoginViewModel);
        #endregion

        #region Methods

        public void InitializeLoginProcessViewModel(eWindowID i_WindowID)
        {
            // Only the first call has any effect. Later calls, even with another id, are ignored
            // because the flag below is set unconditionally.
            if (!m_AlreadyInitialized)
            {
                // Any id other than the two login windows leaves LoginProcessViewModel unset, and
                // the subscription below is then skipped.
                if (i_WindowID == eWindowID.WindowGameMMORPGLogin)
                {
                    LoginProcessViewModel = new LoginProcessMMORPGViewModel();
                }
                else if (i_WindowID == eWindowID.WindowAccountLoginGoogle)
                {
                    LoginProcessViewModel = new LoginProcessGoogleViewModel();
                }
                m_WindowID = i_WindowID;
                if (LoginProcessViewModel != null)
                {
                    LoginProcessViewModel.LoginStateChanged += new EventHandler<LoginStateEventArgs>(LoginProcessViewModel_LoginStateChanged);
                }
                // CloseWindowSequence is set on the first call whether or not a login view model
                // was created.
                CloseWindowSequence = eCloseWindowSequence.Close;
            }
            m_AlreadyInitialized = true;
        }

        private void LoginProcessViewModel_LoginStateChanged(object sender, LoginStateEventArgs e)
        {
            // Any other state, including the failure states, leaves the window shown.
            if (e.LoginState == eViewLoginState.AccountAuthorized)
            {
                WindowsManager.Instance.HideWindow(typeof(WindowLogin), m_WindowID);
            }
        }
        #endregion

        #region DependancyProperties

        /// <summary>
        /// Bindable so the window can display the login box chosen for its id.
        /// </summary>
        public BaseLoginProcessViewModel LoginProcessViewModel
        {
            get { return (BaseLoginProcessViewModel)GetValue(LoginProcessViewModelProperty); }
            set { SetValue(LoginProcessViewModelProperty, value); }
        }
        public static readonly DependencyProperty LoginProcessViewModelProperty =
            DependencyProperty.Register("LoginProcessViewModel", typeof(BaseLoginProcessViewModel), s_ThisType);
        #endregion

        public WindowLoginViewModel()
            : base()
        { }
    }
}
