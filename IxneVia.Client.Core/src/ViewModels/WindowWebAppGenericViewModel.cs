using IxneVia.Client.Core.Windows;

namespace IxneVia.Client.Core.ViewModels
{
    /// <summary>
    /// The view model of a generic web-app window, one per window id (ViewModelsManager.WebAppGenericVM);
    /// the window gives it its id and what the id tells about it.
    /// </summary>
    public class WindowWebAppGenericViewModel : WindowWebAppBaseViewModel
    {
        public string WindowID { get; private set; }

        public WindowConfiguration WindowConfiguration { get; private set; }

        public void InitializeViewModelProperties(string i_WindowID, WindowConfiguration i_WindowConfiguration)
        {
            WindowID = i_WindowID;
            WindowConfiguration = i_WindowConfiguration ?? new WindowConfiguration(i_WindowID);
        }
    }
}
