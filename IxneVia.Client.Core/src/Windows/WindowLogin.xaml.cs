/*
 * Creates a login window bound to a view model that ViewModelsManager supplies per window ID
 * string, then prepares that view model's login process for the same window ID.
 */
using System.Windows.Controls;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.Utils;
using IxneVia.Client.Core.ViewModels;
using IxneVia.Client.Core.Data;

namespace IxneVia.Client.Core.Windows
{
	/// <summary>
	/// Interaction logic for WindowLogin.xaml
	/// </summary>
	public partial class WindowLogin : WindowBase
	{
		#region Fields

		#endregion

		#region C'Tor, D'Tor

		public WindowLogin()
		{
			InitializeComponent();
		}

		public WindowLogin(eWindowID i_WindowID)
			: this()
		{
			// Assigned first so that both the view model lookup and
			// InitializeLoginProcessViewModel see the ID passed in.
			WindowID = i_WindowID;
			DataContext = ApplicationDataManager.Instance.ApplicationModel.ViewModelsManager.WindowLoginVM(WindowIDAsString);
			initializeViewModelProperties();
			(DataContext as WindowLoginViewModel).InitializeLoginProcessViewModel(WindowID);
		}
		#endregion
	}
}
