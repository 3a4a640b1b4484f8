using IxneVia.Client.BL.BrowserPlaces;

namespace IxneVia.Client.BL
{
    public partial class LoginSession
    {
        public BrowserPlacesManager BrowserPlacesManager { get; private set; }

        partial void createBrowserPlaces()
        {
            BrowserPlacesManager = new BrowserPlacesManager();
        }
    }
}
