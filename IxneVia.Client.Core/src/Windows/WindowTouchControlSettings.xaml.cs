/*
 * Settings window for a touch-control extension. It takes its icon from the extension and builds
 * its window ID from the extension's TouchControlSettings. It fetches the view model for that ID
 * from the view models manager and initializes it with the extension and settings. Closing goes
 * through the windows manager.
 */
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.Core.Data;
using IxneVia.Client.Core.ODKv2;
using IxneVia.Client.Core.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace IxneVia.Client.Core.Windows
{
	/// <summary>
	/// Interaction logic for WindowTouchControlSettings.xaml
	/// </summary>
	public partial class WindowTouchControlSettings :WindowBase
	{
		private static readonly Type s_ThisType = typeof(WindowTouchControlSettings);

		public WindowTouchControlSettings(Extension i_Extension)
        {
            InitializeComponent();
			
			IxneviaWindows.SetWindowIcon(i_Extension, this);

			// The cast throws if the extension data is not TouchControlSettings. A GameClassID of
			// 42 gives the ID "TCSettingsApp_42".
			TouchControlSettings tcSettings = (TouchControlSettings)i_Extension.ExtensionData.Data;
			WindowIDAsString = $"TCSettingsApp_{tcSettings.GameClassID}";
			DataContext = ApplicationDataManager.Instance.ApplicationModel.ViewModelsManager.ODKGenericTCVM(WindowIDAsString);
			((WindowTCSettingsViewModel)DataContext).Initialize(i_Extension, tcSettings);
        }

		/// <summary>
		/// Closing is handed to the windows manager instead of the base close behavior.
		/// </summary>
		protected override void CloseWindowCommandExecuted()
		{
			WindowsManager.Instance.CloseWindow(this);
		}
    }
}
