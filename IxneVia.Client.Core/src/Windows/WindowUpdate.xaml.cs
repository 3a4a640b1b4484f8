/*
 * Update window with its own WindowUpdateViewModel. Once the template is applied outside the
 * designer, it starts listening for updates and binds the taskbar progress to the view model's
 * download percentage. It stops listening when the window is closing.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Shell;
using IxneVia.Client.BL;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.Converters;
using IxneVia.Client.Core.Utils;

namespace IxneVia.Client.Core.Windows
{
	/// <summary>
	/// Interaction logic for WindowUpdate.xaml
	/// </summary>
	public partial class WindowUpdate
	{
		#region Fields

		private static readonly ILogger s_Logger = LogHelper.GetLogger();
		#endregion

		#region C'Tor, D'Tor

		public WindowUpdate()
		{
			InitializeComponent();
			DataContext = new ViewModels.WindowUpdateViewModel();
		}

		#endregion

		#region Public Methods

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// Skipped in the designer so that no live update service is started at design time.
			if (UIHelper.IsInDesignTime == false)
			{
				LoginSession.Instance.UpdatesServiceManager.ListenToUpdates(true);
				tryInitializeTaskbarShellIntegration();
			}
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			LoginSession.Instance.UpdatesServiceManager.ListenToUpdates(false);
		}
		#endregion

		#region Private Methods
		private void tryInitializeTaskbarShellIntegration()
		{
			try
			{
				TaskbarItemInfo taskbarInfo = new TaskbarItemInfo();
				taskbarInfo.ProgressState = TaskbarItemProgressState.Normal;
				// TaskbarItemInfo.ProgressValue is a fraction from 0 to 1, so the percentage goes
				// through a converter with parameter 100.
				System.Windows.Data.Binding binding = new System.Windows.Data.Binding("DownloadProgressInfo_ProgressPercentange") { Converter = new ConverterDoubleToDivideByParameterDouble(), ConverterParameter = "100" };
				System.Windows.Data.BindingOperations.SetBinding(taskbarInfo, TaskbarItemInfo.ProgressValueProperty, binding);
				TaskbarItemInfo = taskbarInfo;
			}
			catch (Exception exc)
			{
				s_Logger.HandleCatch(exc, "Unable to initialize chat window taskbar info");
			}
		}
		#endregion

	}
}
