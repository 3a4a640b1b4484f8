using System.Windows.Controls;
using System.Windows.Input;
using IxneVia.Client.BL;
using IxneVia.Client.Core.AttachedProperties;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.Data;
using IxneVia.Client.Core.ViewModels;

namespace IxneVia.Client.Core.Windows
{
	/// <summary>
	/// Interaction logic for WindowMultiIM.xaml
	/// </summary>
	public partial class WindowMultiIM : WindowBase
	{
		#region Fields

		private static readonly ILogger s_Logger = LogHelper.GetLogger();
		#endregion
		#region C'Tor, D'Tor

		//Attempt to fix issue with the tab in the overlay
		//
		//Currently the last focused window doesn't get focus when the overlay window is opened by the user. 
		//Pressing tab after that still works fine and lead to the right flow.
		//
		//Let's try to set WindowMultiIM as the active focus element
		public WindowMultiIM()
		{
			InitializeComponent();
			// Subscribed here and removed in CleanUp so the handler does not outlive the window.
			PreviewMouseLeftButtonDown += WindowMultiIM_PreviewMouseLeftButtonDown;
			// The UI setup runs on the shared view model each time a window is built, not once per
			// view model.
			ApplicationDataManager.Instance.ApplicationModel.ViewModelsManager.MultiIMVM.InitializeUI();
		}

		#endregion

		#region Public Methods
		protected override void CleanUp()
		{
			PreviewMouseLeftButtonDown -= WindowMultiIM_PreviewMouseLeftButtonDown;

			base.CleanUp();
		}
		
		#endregion

		#region Private Methods
		private void WindowMultiIM_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Keyboard focus is taken only while the overlay is in the foreground and focus is not
			// already inside this window, so clicks elsewhere leave focus alone.
			if (LoginSession.Instance.OverlayService.Model.InForeground == true && IsKeyboardFocusWithin == false)
			{
				s_Logger.LogInfo("Fixing overlay tab issue for window multi IM by setting keyboard focus");
				Keyboard.Focus(this);
			}
		}
		#endregion
	}
}
