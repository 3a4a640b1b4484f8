/*
 * Hosts the music player control and, on cleanup, clears the bindable text on four named Run
 * elements in that control's template before the base cleanup runs.
 */
using System.Windows;
using System.Windows.Documents;
using IxneVia.Client.Core.AttachedProperties;
using IxneVia.Client.Core.ViewModels;

namespace IxneVia.Client.Core.Windows
{
	/// <summary>
	/// Interaction logic for WindowMusicPlayer.xaml
	/// </summary>
	public partial class WindowMusicPlayer:WindowBase
	{
		#region C'Tor, D'Tor

		public WindowMusicPlayer()
		{
			InitializeComponent();

			Loaded += WindowMusicPlayer_Loaded;
		}
		#endregion

		#region Public Methods
		protected override void CleanUp()
		{
			// FindName searches ControlMusicPlayer's applied template; the as-cast and null check
			// skip a name that is absent or not a Run, so cleanup moves on to the next name.
			Run descriptionRun_inst = ControlMusicPlayer.Template.FindName("ControllerVLCDisconnectedStateDescription",ControlMusicPlayer) as Run;
			if (descriptionRun_inst != null)
				descriptionRun_inst.SetValue(ExtendedTextProperties.BindableRunTextProperty, null);

			descriptionRun_inst = ControlMusicPlayer.Template.FindName("ControllerVLCDisconnectedStateDescription2", ControlMusicPlayer) as Run;
			if (descriptionRun_inst != null)
				descriptionRun_inst.SetValue(ExtendedTextProperties.BindableRunTextProperty, null);

			descriptionRun_inst = ControlMusicPlayer.Template.FindName("ControllerDisconnectedStateDescription", ControlMusicPlayer) as Run;
			if (descriptionRun_inst != null)
				descriptionRun_inst.SetValue(ExtendedTextProperties.BindableRunTextProperty, null);

			descriptionRun_inst = ControlMusicPlayer.Template.FindName("ControllerNotInstalledStateDescription", ControlMusicPlayer) as Run;
			if (descriptionRun_inst != null)
				descriptionRun_inst.SetValue(ExtendedTextProperties.BindableRunTextProperty, null);

			base.CleanUp();
		}

		#endregion
		#region Private Methods
		private void WindowMusicPlayer_Loaded(object sender, RoutedEventArgs e)
		{
			// Detaching on the first Loaded makes this handler run only once, even if the window
			// is loaded again.
			this.Loaded -= WindowMusicPlayer_Loaded;
		}
		#endregion

	}

}
