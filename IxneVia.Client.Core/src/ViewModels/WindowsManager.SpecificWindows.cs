using IxneVia.Client.Core.Windows;

namespace IxneVia.Client.Core.ViewModels
{
    /// <summary>
    /// Windows the code opens by name through the window manager.
    /// </summary>
    public partial class WindowsManager
    {
        public void ShowTeamSpeakWindow()
        {
            OpenWindow<WindowTeamSpeakLauncher>();
        }
    }
}
