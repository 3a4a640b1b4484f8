/*
 * Navigates the bound browser view to the home page URL found in its resources. The navigation
 * itself is handed to an ActionNavigateToLinkWithAudit instance that is created and invoked by
 * hand, so it goes through that action's own path.
 */
using System;
using System.Windows;
using System.Windows.Interactivity;
using IxneVia.BL.Interfaces.Web;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.Core.ViewModels;

namespace IxneVia.Client.Core.Actions
{
    internal class ActionNavigateHomeInCurrentBrowser : TriggerAction<UIElement>
    {
        private static readonly Type s_thisType = typeof (ActionNavigateHomeInCurrentBrowser);

        #region Actions DependencyProperties

        public static readonly DependencyProperty SelectedBrowserProperty =
            DependencyProperty.Register("SelectedBrowser", typeof (IBrowserView), s_thisType);
        #endregion


        public IBrowserView SelectedBrowser
        {
            get { return (IBrowserView) GetValue(SelectedBrowserProperty); }
            set { SetValue(SelectedBrowserProperty, value); }
        }

        protected override void Invoke(object parameter)
        {
            try
            {
                WindowsManager.Instance.BrowserManagerObj.RequireOnMainThread();
                var actionBrowseToUriAction = new ActionNavigateToLinkWithAudit();
                actionBrowseToUriAction.SelectedBrowser = SelectedBrowser;
                // SelectedBrowser must also be a FrameworkElement; if it is not, the cast throws
                // and the error window is shown. TryFindResource searches the element's resource
                // lookup chain, and a missing key gives a null URL.
                string uriToBrowse = (string)((FrameworkElement)SelectedBrowser).TryFindResource("HomePageURL");

                actionBrowseToUriAction.URL = uriToBrowse;
                actionBrowseToUriAction.InvokeManual();
            }
            catch (Exception ex)
            {
                WindowErrorMsg.ShowUnexpectedError(null, ex, "Navigate home in current browser");
            }
        }
    }
}
