/*
 * Forwards visibility and mouse hover to WindowCheckInsViewModel: becoming visible is reported to
 * the view model, and while the check-ins state is anything but Closed, entering the layout root
 * stops the view model's timer and leaving it restarts it.
 */
using System.Windows;
using System.Windows.Controls;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.Controls;
using IxneVia.Client.Core.ViewModels;
using System.Windows.Input;
namespace IxneVia.Client.Core.Windows
{
	/// <summary>
	/// Interaction logic for WindowCheckIns.xaml
	/// </summary>
	public partial class WindowCheckIns : WindowBase
	{
		#region Fields
		#endregion
		#region C'Tor, D'Tor

		public WindowCheckIns()
		{
			InitializeComponent();
			this.IsVisibleChanged += WindowCheckIns_IsVisibleChanged;
		}

		private void WindowCheckIns_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Only a change to visible is forwarded; hiding the window is not reported, so the
			// call always passes true.
			if ((bool) e.NewValue)
			{
				(DataContext as WindowCheckInsViewModel).WindowVisibilityChanged((bool)e.NewValue);
			}
		}

		private void LayoutRoot_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if ((DataContext as WindowCheckInsViewModel).WindowCheckInsState != eWindowCheckInsState.Closed)
			{
				(DataContext as WindowCheckInsViewModel).StopTimer();
			}
		}

		private void LayoutRoot_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if ((DataContext as WindowCheckInsViewModel).WindowCheckInsState != eWindowCheckInsState.Closed)
			{
				(DataContext as WindowCheckInsViewModel).RestartTimer();
			}
		}
		#endregion
	}
}
