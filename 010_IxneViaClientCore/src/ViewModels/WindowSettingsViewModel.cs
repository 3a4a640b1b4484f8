namespace IxneVia.Client.Core.ViewModels
{
    /// <summary>
    /// The view model of the settings window, whose pages (UserControlSettingsPage*) bind to it.
    /// </summary>
    public class WindowSettingsViewModel : BaseWindowViewModel
    {
        public WindowSettingsViewModel()
            : base("WindowSettings")
        {
        }
    }
}
