/*
 * Runs a web search on the text of the associated TextBox when Return is pressed, and provides the
 * query-to-URL builder that ActionNavigateToLinkWithAudit also uses. Invoke filters the key and
 * calls PerformSearch. PerformSearch builds the URL, records the search counters, saves the stats
 * and then hands the URL to one of two navigation actions.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using IxneVia.BL.Interfaces.Web;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.CommonUtils.SharedFramework; 
using IxneVia.Client.Core.Data;
using IxneVia.Client.Core.ViewModels;


namespace IxneVia.Client.Core.Actions
{
    /// <summary>
    /// Trigger action that runs a web search with a text box's contents when Return is pressed.
    /// </summary>
    public class ActionSearchBoxToCurrentBrowser : TriggerAction<UIElement>
    {
        private static readonly Type s_thisType = typeof(ActionSearchBoxToCurrentBrowser);

        #region Actions DependencyProperties

        public static readonly DependencyProperty SelectedBrowserProperty =
            DependencyProperty.Register("SelectedBrowser", typeof(IBrowserView), s_thisType);

        #endregion

        public IBrowserView SelectedBrowser
        {
            get { return (IBrowserView)GetValue(SelectedBrowserProperty); }
            set { SetValue(SelectedBrowserProperty, value); }
        }

        /// <summary>
        /// The template holds one {0} slot, which CreateSearchUrl fills with the escaped query.
        /// </summary>
        private static readonly string SEARCH_TEMPLATE = "http://www.google.com/search?q={0}";

        protected override void Invoke(object parameter)
        {
            try
            {
                // This expects a KeyEventArgs parameter and a TextBox as the associated object;
                // anything else is sent to the error window.
                var e = parameter as KeyEventArgs;

                // Any other key makes the action do nothing.
                if (((e.Key) == Key.Return))
                {
                    var textToSearch = ((AssociatedObject) as TextBox).Text;
                    PerformSearch(textToSearch);
                }
            }
            catch (Exception ex)
            {
                WindowErrorMsg.ShowUnexpectedError(null, ex, "Browse to URI");
            }
        }

        /// <summary>
        /// This method is static so ActionNavigateToLinkWithAudit can build searches too. Example:
        /// "cats &amp; dogs" is escaped to "cats%20%26%20dogs" and placed in the template, so the
        /// result has no spaces and parses as an absolute URI.
        /// </summary>
        public static string CreateSearchUrl(String query)
        {
            query = Uri.EscapeDataString(query);

            var uriStr = String.Format(SEARCH_TEMPLATE, query);
           
            return uriStr;
        }

        /// <summary>
        /// This method is public so it can run without a key event. It does not check the text, so
        /// an empty string still counts as a search and gives an empty query.
        /// </summary>
        public void PerformSearch(string textToSearch)
        {
            var uriStr = CreateSearchUrl(textToSearch);

            // Search counters are sent and the stats are saved before navigating, so they are
            // recorded even if navigation fails.
            LoginSession.Instance.IxneviaService.SendAnalyticsCounterAsync(eIxneviaAnalytics.NumberOfSearchesMade, 1.0);
            // The unique counter receives the UniqueBrowserSearch stat from the same StaticStats
            // object that is saved on the next line.
            LoginSession.Instance.IxneviaService.SendUniqueAnalyticsCounterAsync(eIxneviaAnalytics.NumberOfUniqueSearchesMade,
                                                                                  eIxneviaAnalytics.MinutedSinceStartOfDayOfUniqueSearchMade,
                                                                                  eIxneviaAnalytics.MinutedSinceStartOfTheMonthOfUniqueSearchMade, SettingsBL.StaticStats.UniqueBrowserSearch);
            SettingsBL.StaticStats.SaveAsync();

            // Holding Ctrl sends the search through ActionBrowseToUri instead of the selected
            // browser.
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                // ActionBrowseToUri is given only URL, not the selected browser.
                var actionBrowseToUriAction = new ActionBrowseToUri();
                actionBrowseToUriAction.URL = uriStr;
                actionBrowseToUriAction.InvokeManual();
            }
            else
            {
                // The search URL is already absolute and has no spaces, so
                // ActionNavigateToLinkWithAudit keeps it unchanged through its TryCreate branch.
                var actionBrowseToUriAction1 = new ActionNavigateToLinkWithAudit();

                actionBrowseToUriAction1.SelectedBrowser = SelectedBrowser;
                actionBrowseToUriAction1.URL = uriStr;
                actionBrowseToUriAction1.InvokeManual();
            }
        }
    }
}
