using IxneVia.Client.Core.ViewModels.Browser;

namespace IxneVia.Client.Core.ViewModels
{
    public partial class ViewModelsManager
    {
        /// <summary>
        /// The view model of the browser window.
        /// </summary>
        public WindowBrowserViewModel BrowserVM => getOrCreate(nameof(BrowserVM), () => new WindowBrowserViewModel());
    }
}
