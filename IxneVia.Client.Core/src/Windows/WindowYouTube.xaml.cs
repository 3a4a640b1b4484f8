/*
 * Hosts a browser window whose start page is chosen from the configured partner ID. Three partner
 * groups each get a specific channel page, and every other partner gets the site's main page. When
 * the window is hidden, the first two groups send the browser to a blank page, while all other
 * partners send it back to the start page. When the window is shown again, only the first group
 * reloads its start page.
 */
using System.Windows;
using System.Windows.Controls;

using IxneVia.Client.Core.Utils;
using System.Windows.Threading;

using IxneVia.Client.Core.ViewModels;
using IxneVia.Client.Core.UserControls;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.Core.Controls;
using IxneVia.Client.BL.Framework.Settings;

namespace IxneVia.Client.Core.Windows
{
    public partial class WindowYouTube : WindowWebAppBase
    {
        /// <summary>
        /// Compared against the integer form of the configured partner setting; the first two IDs
        /// share one start page and the same hide behaviour.
        /// </summary>
        private const int PartnerIdRomEU = 3308;
        private const int PartnerIdPlaynetEU = 3312;
        private const int PartnerIdRomRU = 3318;
        private const int PartnerIdAuditionRU = 3330;

        /// <summary>
        /// Set once the browser has been blanked on hide and never reset here, so after the first
        /// blanking every later show checks the partner again.
        /// </summary>
        private bool windowReshown = false;

        public WindowYouTube()
        {
            // Subscribed before InitializeComponent, so visibility changes raised during
            // initialization also reach the handler, which ignores them until the browser exists.
            IsVisibleChanged += new DependencyPropertyChangedEventHandler(windowYouTube_IsVisibleChanged);

            InitializeComponent();

            if (!UIHelper.IsInDesignTime)
            {
                if ((int)SettingsBL.StaticGeneral.Partner_ID == PartnerIdRomEU  || (int)SettingsBL.StaticGeneral.Partner_ID == PartnerIdPlaynetEU)
                {
                    BrowserHomePage = "http://www.youtube.com/user/PartnerChannelOne";
                }
                else if ((int)SettingsBL.StaticGeneral.Partner_ID == PartnerIdRomRU)
                {
                    BrowserHomePage = "http://www.youtube.com/user/PartnerChannelTwo";
                }
                else if ((int)SettingsBL.StaticGeneral.Partner_ID == PartnerIdAuditionRU)
                {
                    BrowserHomePage = "http://www.youtube.com/user/PartnerChannelThree?feature=gb_ch_rec";
                }
                else
                {
                    BrowserHomePage = "http://www.youtube.com";
                }
            }
        }

        private void windowYouTube_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The handler does nothing until both the browser control and its underlying view
            // exist.
            if (Browser != null && Browser.BrowserChromium != null)
            {
                if ((bool)e.NewValue == false)
                {
                    if ((int)SettingsBL.StaticGeneral.Partner_ID == PartnerIdRomEU  || (int)SettingsBL.StaticGeneral.Partner_ID == PartnerIdPlaynetEU)
                    {
                        ((CEFBrowserView.BrowserView)(Browser.BrowserChromium)).BrowseToUrl("about:blank");
                        windowReshown = true;
                    }
                    else if ((int)SettingsBL.StaticGeneral.Partner_ID == PartnerIdRomRU)
                    {
                        ((CEFBrowserView.BrowserView)(Browser.BrowserChromium)).BrowseToUrl("about:blank");
                        windowReshown = true;
                    }
                    else
                    {
                        ((CEFBrowserView.BrowserView)(Browser.BrowserChromium)).BrowseToUrl(BrowserHomePage);
                    }
                }
                else
                {
                    if (windowReshown == true)
                    {
                        if ((int)SettingsBL.StaticGeneral.Partner_ID == PartnerIdRomEU  || (int)SettingsBL.StaticGeneral.Partner_ID == PartnerIdPlaynetEU)
                        {
                            ((CEFBrowserView.BrowserView)(Browser.BrowserChromium)).BrowseToUrl(BrowserHomePage);
                        }
                    }
                }
            }
        }

        
    }
}
