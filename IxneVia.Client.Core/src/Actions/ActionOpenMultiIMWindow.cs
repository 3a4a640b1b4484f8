/*
 * Brings up the multi-IM window on the service named by IMServiceID. It takes the window instance
 * from the windows manager and asks the window's view model to activate that service. It then
 * selects that service's view model both before and after opening the window, and hides the signup
 * guidance layer when the selection is the IxneVia view model. Any exception is reported in an
 * unexpected-error window.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.Core.ViewModels;
using IxneVia.Client.Core.Windows;

namespace IxneVia.Client.Core.Actions
{
	public class ActionOpenMultiIMWindow : TriggerAction<UIElement>
	{
		public static readonly Type s_ThisType = typeof(ActionOpenMultiIMWindow);

		public static readonly DependencyProperty IMServiceIDProperty =
			DependencyProperty.Register("IMServiceID", typeof(eIMServiceID), s_ThisType);

		public eIMServiceID IMServiceID
		{
			get { return (eIMServiceID) GetValue(IMServiceIDProperty); }
			set { SetValue(IMServiceIDProperty, value); }
		}

		protected override void Invoke(object parameter)
		{
			InvokeManual();
		}

		public void InvokeManual()
		{
			try
			{
				BaseIMViewModel inPrivateChatViewModel = null;
				WindowMultiIM multiIMWindow = WindowsManager.Instance.GetWindowInstance<WindowMultiIM>();
				var multiIMViewModel = multiIMWindow.DataContext as WindowMultiIMViewModel;
				multiIMViewModel.ActivateAnAvailableIMService(IMServiceID, true);
				inPrivateChatViewModel = multiIMViewModel.IMViewModels[IMServiceID];
				Keyboard.Focus(multiIMWindow);
				if (inPrivateChatViewModel != null)
				{
					multiIMViewModel.SelectedIMViewModel = inPrivateChatViewModel;
				}
				WindowsManager.Instance.OpenWindow<WindowMultiIM>();
				// The selection is applied again after OpenWindow, so the requested service is the
				// selected one once the window is shown, whatever selection was made while
				// opening.
				if (inPrivateChatViewModel != null)
				{
					multiIMViewModel.SelectedIMViewModel = inPrivateChatViewModel;
					if (inPrivateChatViewModel is IMIxneviaViewModel)
					{
						multiIMViewModel.DeactivateIxneviaSignupGuidanceLayer();
					}
				}
			}
			catch (Exception ex)
			{
				WindowErrorMsg.ShowUnexpectedError(null, ex, "ActionOpenMultiIMWindow");
			}
		}
	}
}
