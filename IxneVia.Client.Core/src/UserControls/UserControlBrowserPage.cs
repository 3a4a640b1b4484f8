using System.Windows.Controls;
using IxneVia.Client.Core.Controls;
using IxneVia.Client.Core.ViewModels.Browser;

namespace IxneVia.Client.Core.UserControls
{
    /// <summary>
    /// The page of one browser tab: its browser view, with the tab's view model as data context.
    /// </summary>
    public class UserControlBrowserPage : UserControl
    {
        public UserControlBrowserPage()
        {
            Browser = new ControlBrowserView();
            Content = Browser;
            DataContext = new BrowserTabViewModel(Browser);
        }

        public ControlBrowserView Browser { get; }
    }
}
