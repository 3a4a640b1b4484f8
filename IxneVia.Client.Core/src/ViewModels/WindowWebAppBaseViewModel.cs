namespace IxneVia.Client.Core.ViewModels
{
    /// <summary>
    /// Base of the web-app windows' view models.
    /// </summary>
    public class WindowWebAppBaseViewModel : BaseWindowViewModel
    {
        /// <summary>
        /// For a view model of windows of several ids, which has no single window name; like the
        /// other web-app windows, the window is mutable.
        /// </summary>
        protected WindowWebAppBaseViewModel()
            : this(null, true)
        {
        }

        public WindowWebAppBaseViewModel(string i_WindowName, bool i_IsMutable)
            : base(i_WindowName, i_IsMutable)
        {
        }
    }
}
