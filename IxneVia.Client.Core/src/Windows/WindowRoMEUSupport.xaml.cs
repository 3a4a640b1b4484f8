/*
 * Web-app window whose start page is chosen once, in the constructor, from the localized support
 * link that PartnersManager returns.
 */
using System.Windows;
using System.Windows.Controls;
using IxneVia.Client.Core.Managers;

using IxneVia.Client.Core.Utils;

namespace IxneVia.Client.Core.Windows
{
    public partial class WindowRoMEUSupport : WindowWebAppBase
    {
        public WindowRoMEUSupport()
        {
            InitializeComponent();

            // An empty or null localized link falls back to the general support site.
            string supportURL = PartnersManager.GetLocalizedRoMSupportLink();
            if (string.IsNullOrEmpty(supportURL))
            {
                BrowserHomePage = "http://support.game-publisher.example";
            }
            else
            {
                // Any non-empty link is used exactly as returned, with no further check.
                BrowserHomePage = supportURL;
            }
        }

        
    }
}
