namespace IxneVia.Client.Core.ViewModels
{
    /// <summary>
    /// Base of the web-app windows' view models.
    /// </summary>
    public class WindowWebAppBaseViewModel : BaseWindowViewModel
    {
        public WindowWebAppBaseViewModel(string i_WindowName, bool i_IsMutable)
            : base(i_WindowName, i_IsMutable)
        {
        }
    }
}
