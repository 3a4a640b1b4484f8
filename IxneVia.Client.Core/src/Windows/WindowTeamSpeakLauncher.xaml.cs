namespace IxneVia.Client.Core.Windows
{
    /// <summary>
    /// The in-game TeamSpeak launcher window; its control drags the window and reports to the
    /// view model.
    /// </summary>
    public partial class WindowTeamSpeakLauncher : WindowBase
    {
        public WindowTeamSpeakLauncher()
        {
            InitializeComponent();
        }
    }
}
