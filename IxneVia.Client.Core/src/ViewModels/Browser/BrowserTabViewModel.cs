using System;
using System.Drawing;
using System.Windows.Media;
using Ixnevia.Cef.Browser.Views;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.Web;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Utils;
using IxneVia.Client.Core.Actions;

namespace IxneVia.Client.Core.ViewModels.Browser
{
    /// <summary>
    /// One tab of the browser window: its browser view and the address it goes to. A visit is
    /// recorded in the browsing history as typed by the user or as followed from a link.
    /// </summary>
    public class BrowserTabViewModel
    {
        /// <summary>
        /// The icon of a page that has none (no image).
        /// </summary>
        public static readonly ImageSource s_DefaultIcon = null;

        public static ImageSource GenerateFaviconImageSourceFromBitmap(Bitmap i_Favicon)
        {
            return i_Favicon == null ? s_DefaultIcon : i_Favicon.ConvertBitmapToImageSourceAndFreeze();
        }

        public BrowserTabViewModel(IBrowserView i_Browser)
        {
            Browser = i_Browser;
        }

        public IBrowserView Browser { get; }

        /// <summary>
        /// Whether the tab's browser shows developer tools (its web browser is a dev-tools view).
        /// </summary>
        public bool IsDevTools => (Browser as IWebBrowserControl)?.WebBrowser?.IsDevToolsView == true;

        /// <summary>
        /// Goes to the address in i_Text the way the address bar's action does (text that is no
        /// address is searched for) and records the visit.
        /// </summary>
        public void NavigateByAddressText(string i_Text, bool i_IsTypedByUser)
        {
            var navigate = new ActionNavigateToLinkWithAudit { URL = i_Text, SelectedBrowser = Browser };
            navigate.InvokeManual();

            if (Uri.TryCreate(navigate.URL, UriKind.Absolute, out Uri uri) && uri.Scheme != "about")
            {
                LoginSession.Instance.BrowserPlacesManager.AddHistoryRecord(uri, i_IsTypedByUser ? eVisitUrlType.typedVisit : eVisitUrlType.linkVisit);
            }
        }
    }
}
