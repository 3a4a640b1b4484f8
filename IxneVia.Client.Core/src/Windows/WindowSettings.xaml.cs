namespace IxneVia.Client.Core.Windows
{
    /// <summary>
    /// The settings window: one tab a settings page (UserControlSettingsPage*), all bound to the
    /// WindowSettingsViewModel. It is opened through the window manager (ActionOpenSettingsWindow*),
    /// which may pick the tab in SettingsTabControl first.
    /// </summary>
    public partial class WindowSettings : WindowBase
    {
        public WindowSettings()
        {
            InitializeComponent();
        }
    }
}
