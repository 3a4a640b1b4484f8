namespace IxneVia.Client.Core.ViewModels
{
    public partial class ViewModelsManager
    {
        /// <summary>
        /// The view model of a plain browser window (such as a sign-in page) opened under the id.
        /// </summary>
        public WebBrowserViewModel CleanBrowserVM(string i_WindowID) => getOrCreate(nameof(CleanBrowserVM) + i_WindowID, () => new WebBrowserViewModel());
    }
}
