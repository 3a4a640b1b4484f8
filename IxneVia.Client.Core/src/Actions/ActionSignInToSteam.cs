/*
 * Checks whether the user approved the external service privacy terms for the Steam service. Only
 * then does it reach the multi-IM window's view model and take its Steam entry as an
 * IMSteamViewModel. Without approval nothing happens, and any exception is reported through the
 * unexpected-error window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using IxneVia.Client.BL;
using IxneVia.Client.BL.SteamAdapters;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.ViewModels;
using IxneVia.Client.Core.Windows;

namespace IxneVia.Client.Core.Actions
{
	public class ActionSignInToSteam : TriggerAction<Control>
	{
        /// <summary>
        /// Owner type for the PasswordBox registration below. It is declared first so it is set
        /// when that static initializer runs.
        /// </summary>
        private static Type s_thisType = typeof(ActionSignInToSteam);
		
		protected override void Invoke(object parameter)
		{
			InvokeManual();
		}

        public static readonly DependencyProperty PasswordBoxProperty = DependencyProperty.Register("PasswordBox", typeof(PasswordBox), s_thisType);
	    public PasswordBox PasswordBox
	    {
	        get { return (PasswordBox)GetValue(PasswordBoxProperty);  }
	        set { SetValue(PasswordBoxProperty, value); }
	    }

        public void InvokeManual()
        {
            try
            {
                if (LoginSession.Instance.AccountServiceManager.IsExternalServicePrivacyUserApproved(LoginSession.Instance.SteamService))
                {
                    WindowMultiIM multiIMWindow = WindowsManager.Instance.GetWindowInstance<WindowMultiIM>();

                    WindowMultiIMViewModel viewModelMultiIM = multiIMWindow.DataContext as WindowMultiIMViewModel;

                    // The as cast yields null when the Steam entry is a different view model type.
                    IMSteamViewModel vmSteam = viewModelMultiIM.IMViewModels[eIMServiceID.Steam] as IMSteamViewModel;
                }
            }
            catch (Exception exception)
            {
                WindowErrorMsg.ShowUnexpectedError(null, exception,"ActionSignInToSteam");
            }
        }
	}
}
