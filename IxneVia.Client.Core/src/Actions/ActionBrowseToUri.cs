using System;
using System.Windows;
using System.Windows.Interactivity;
using IxneVia.Client.CommonUtils.Web;
using IxneVia.Client.Core.ViewModels;

namespace IxneVia.Client.Core.Actions
{
    /// <summary>
    /// Opens a URL: in the default browser of the system when OpenInDefaultOSBrowser is set, else
    /// through the browser manager, in the tab of the given name (a developer-tools tab for
    /// IsDevTools).
    /// </summary>
    public class ActionBrowseToUri : TriggerAction<UIElement>
    {
        private static readonly Type s_thisType = typeof(ActionBrowseToUri);

        public static readonly DependencyProperty URLProperty =
            DependencyProperty.Register("URL", typeof(string), s_thisType);

        public string URL
        {
            get { return (string)GetValue(URLProperty); }
            set { SetValue(URLProperty, value); }
        }

        /// <summary>
        /// The name of the tab to open the URL in; empty for a new tab.
        /// </summary>
        public string TargetTabName { get; set; }

        public bool SupressPromotions { get; set; }

        public bool OpenInDefaultOSBrowser { get; set; }

        public bool IsDevTools { get; set; }

        /// <summary>
        /// For a developer-tools tab: the address of the inspected page.
        /// </summary>
        public string DevToolsUrl { get; set; }

        protected override void Invoke(object parameter)
        {
            InvokeManual();
        }

        public void InvokeManual()
        {
            try
            {
                if (OpenInDefaultOSBrowser)
                {
                    WebUtils.OpenUrlInDefaultBrowser(URL);
                    return;
                }

                WindowsManager.Instance.BrowserManagerObj.OpenUrl_OMT(URL, TargetTabName, SupressPromotions, IsDevTools, DevToolsUrl, string.IsNullOrEmpty(TargetTabName), null);
            }
            catch (Exception ex)
            {
                WindowErrorMsg.ShowUnexpectedError(null, ex, "Browse to URI");
            }
        }
    }
}
