/*
 * Turns typed text into an absolute URI and, when a browser is set, navigates that browser to it.
 * Invoke and InvokeManual share one path, so other actions can fill SelectedBrowser and URL on a
 * new instance and call InvokeManual directly. Text that is not a usable URI becomes a search
 * through ActionSearchBoxToCurrentBrowser.CreateSearchUrl.
 */
using System;
using System.Windows;
using System.Windows.Interactivity;
using IxneVia.BL.Interfaces.Web;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.Core.ViewModels;

namespace IxneVia.Client.Core.Actions
{
    /// <summary>
    /// Trigger action that turns free text into an absolute URI and navigates the selected browser
    /// to it.
    /// </summary>
    public class ActionNavigateToLinkWithAudit : TriggerAction<UIElement>
    {
        #region Actions DependencyProperties

        private static readonly Type s_thisType = typeof (ActionNavigateToLinkWithAudit);

        public static readonly DependencyProperty SelectedBrowserProperty =
            DependencyProperty.Register("SelectedBrowser", typeof (IBrowserView), s_thisType);

        public static readonly DependencyProperty URLProperty =
            DependencyProperty.Register("URL", typeof (string), s_thisType);
        #endregion

        public IBrowserView SelectedBrowser
        {
            get { return (IBrowserView) GetValue(SelectedBrowserProperty); }
            set { SetValue(SelectedBrowserProperty, value); }
        }

        public string URL
        {
            get { return (string) GetValue(URLProperty); }
            set { SetValue(URLProperty, value); }
        }

        /// <summary>
        /// The trigger parameter is ignored; all input comes from URL and SelectedBrowser.
        /// </summary>
        protected override void Invoke(object parameter)
        {
            InvokeManual();
        }

        public void InvokeManual()
        {
            try
            {
                WindowsManager.Instance.BrowserManagerObj.RequireOnMainThread();
                // Trimming turns all-space input into an empty string, so it ends at about:blank.
                // A null URL throws here and lands in the catch.
                string newURL = URL.Trim();
                Uri uriResult;
                
                // Rules in order: empty gives about:blank, text with spaces becomes a search, a
                // valid absolute URI is used as is, and anything else is handled below.
                if (string.IsNullOrEmpty(newURL))
                {
                    uriResult = new Uri("about:blank");
                }
                else if (newURL.Contains(" "))
                {
                    // For example, "cheap flights" contains a space, so it becomes a search. This
                    // check runs before TryCreate, so text with a space is searched even if it
                    // would also parse as a URI.
                    uriResult = new Uri(ActionSearchBoxToCurrentBrowser.CreateSearchUrl(newURL));
                }
                else if (!Uri.TryCreate(newURL, UriKind.Absolute, out uriResult))
                {
                    // Only the host part, the text before the first '/', decides whether the input
                    // looks like a domain.
                    string najorUrl = newURL;
                    int slashPlace = newURL.IndexOf('/');
                    // A slash at index 0 is not treated as the end of the host, so the whole text
                    // is kept as the host.
                    if (slashPlace > 0)
                    {
                        najorUrl = newURL.Substring(0, slashPlace);
                    }

                    // Example: the host "name.co.uk" is 10 characters long and its last six are
                    // ".co.uk", which start with ".co.", so it counts as a domain. Only a
                    // two-character part after ".co." can match this test.
                    if (najorUrl.EndsWith(".com", StringComparison.OrdinalIgnoreCase) ||
                        najorUrl.EndsWith(".org", StringComparison.OrdinalIgnoreCase) ||
                        najorUrl.EndsWith(".biz", StringComparison.OrdinalIgnoreCase) ||
                        najorUrl.EndsWith(".gov", StringComparison.OrdinalIgnoreCase) ||
                        najorUrl.EndsWith(".tv", StringComparison.OrdinalIgnoreCase) ||
                        (najorUrl.Length > 6 && najorUrl.Substring(najorUrl.Length - 6).StartsWith(".co.", StringComparison.OrdinalIgnoreCase)))
                    {
                        // The http scheme is put in front of the whole trimmed text, path
                        // included. If that still fails to parse, the text is searched instead.
                        if (!Uri.TryCreate("http://" + newURL, UriKind.Absolute, out uriResult))
                        {
                            uriResult = new Uri(ActionSearchBoxToCurrentBrowser.CreateSearchUrl(newURL));
                        }
                    }
                    else
                    {
                        // Text whose host has none of the endings listed above, such as a single
                        // word, always goes to the search.
                        uriResult = new Uri(ActionSearchBoxToCurrentBrowser.CreateSearchUrl(newURL));
                    }
                }


                // URL is written back in normalised form, even when no browser is set.
                URL = uriResult.AbsoluteUri;
                // With no browser set, the call only normalises URL.
                if (SelectedBrowser != null)
                {
                    SelectedBrowser.NavigateTo(uriResult.AbsoluteUri);

                }
            }
            catch (Exception ex)
            {
                WindowErrorMsg.ShowUnexpectedError(null, ex, "Navigate to Link with Audit");
            }
        }
    }
}
