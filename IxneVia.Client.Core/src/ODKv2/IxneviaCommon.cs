/*
 * Exposes the ixneviacommon bridge to a browser page; FlashDetected opens the Flash download
 * window on the view's dispatcher, but only when the settings ask for a Flash check.
 */
namespace IxneVia.Client.Core.ODKv2
{
    using CEFBrowserView;

    using IxneVia.BL.Interfaces.Web;
    using IxneVia.Client.BL;
    using IxneVia.Client.Core.ViewModels;
    using System;

    internal class IxneviaCommon : ODKv2APILocalHelper, ODKv2API.IIxneviaCommon
    {
        public IxneviaCommon(IBrowserView i_BrowserView, string i_AppTitle) : base(i_BrowserView, i_AppTitle) { }
        protected override string Name { get { return "ixneviacommon"; } }

        public void FlashDetected()
        {
            // Invoke is synchronous, so the page's call waits until the check and any window
            // opening finish on the UI thread.
            this.BrowserView.Dispatcher.Invoke(new Action(() =>
            {
                if (LoginSession.Instance.SettingsManager.ShouldCheckForFlash)
                {
                    LoginSession.Instance.WindowsManagerBL.OpenFlashDownload();
                }
            }));
        }
    }
}
