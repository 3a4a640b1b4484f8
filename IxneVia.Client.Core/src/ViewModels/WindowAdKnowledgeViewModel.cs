/*
 * Builds a per-user video-offers URL from a query template, an app hash, the user ID and the
 * machine's external IP address, and counts the offers listed in the XML form of that feed. The
 * constructor starts the IP lookup on a worker thread. Once an IP is found, generateVideoListUrl
 * composes the URL and, while no count is stored, GetAvailableOffersCountAsync reads the feed on
 * another worker thread. The count is then posted to the dispatcher and pushed to the bubblicon
 * service that the constructor registered. If no IP was found while offline, a connection-changed
 * handler repeats the lookup after reconnection.
 */
using IxneVia.Client.Core.Data;
using IxneVia.Client.Core.Managers;
using System;
using System.Linq;
using System.Windows;
using System.Xml;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.CommonUtils.Logging;
using System.Net;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL;
namespace IxneVia.Client.Core.ViewModels
{
    public class WindowAdKnowledgeViewModel : WindowWebAppBaseViewModel
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);
        private static string k_UniqueAppIdentifier = "YOUR_SUPERREWARDS_APP_HASH";
        /// <summary>
        /// Placeholders are filled in order: {0} app hash, {1} user ID, {2} external IP.
        /// </summary>
        private static string k_AdKnowledgeQueryUrl = "http://www.superrewards-offers.com/super/offers?h={0}&uid={1}&ip={2}&v=2&hdpay=1&mode=video";
        private string m_IP;
        private string m_AdwonledgeQueryUrl;
        
        private BubbliconsManager BubbliconsManager
        {
            get
            {
                return ApplicationDataManager.Instance.ApplicationModel.BubbliconsManager;
            }
        }

        public int UserID { get; set; }
        public int AvailableOffersCount { get; set; }
        public string VideoListUrl { get; set; }

        public WindowAdKnowledgeViewModel()
            : base("WindowAdKnowledge", true)
        {
            // The lookup runs on a worker thread, so the constructor continues without waiting for
            // an IP.
            getExternalIPaddressAsync();
            this.UserID = SettingsBL.StaticGeneral.CynoZaCachedUserID.Value;
            BubbliconsManager.RegisterService(eBubbliconServiceID.VideoOffers.ToString(), eBubbliconGroups.CynoZa);
            CloseWindowSequence = eCloseWindowSequence.Close;
        }

        private void getExternalIPaddressAsync()
        {
            Action retriveExternalIP = () =>
            {
                if (LoginSession.Instance.InternetConnectionManager.IsConnectedToTheInternet)
                {
                    // Up to 10 attempts spaced 3 seconds apart, so a connected machine keeps
                    // trying for roughly 30 seconds plus download time.
                    for (int tries = 0; tries < 10; tries++)
                    {
                        m_IP = getExternalIPaddress();
                        if (!string.IsNullOrEmpty(m_IP))
                        {
                            generateVideoListUrl();
                            break;
                        }
                        System.Threading.Thread.Sleep(3000);
                    }
                }
                // The handler is attached only when no IP was found and the machine is offline;
                // failed attempts while online schedule no later retry.
                if (string.IsNullOrEmpty(m_IP) && !LoginSession.Instance.InternetConnectionManager.IsConnectedToTheInternet)
                {
                    LoginSession.Instance.InternetConnectionManager.InternetConnectionChanged += InternetConnectionManager_InternetConnectionChanged;
                }
            };
            retriveExternalIP.BeginInvoke(null, null);
        }

        void InternetConnectionManager_InternetConnectionChanged(object sender, InternetConnectionChangedEventArgs e)
        {
            if (e.ConnectedToTheInternet)
            {
                // The handler detaches before retrying, and the retry attaches it again only if
                // the lookup again ends offline without an IP.
                LoginSession.Instance.InternetConnectionManager.InternetConnectionChanged -= InternetConnectionManager_InternetConnectionChanged;
                getExternalIPaddressAsync();
            }
        }

        /// <summary>
        /// Queries the first address service and tries the second only when the first leaves the
        /// result empty, including after an exception; returns the downloaded text unchanged, or an
        /// empty string when both fail.
        /// </summary>
        public string getExternalIPaddress()
        {
            WebClient wc = new WebClient();
            string result = String.Empty;
            try
            {
                result = wc.DownloadString("http://automation.whatismyip.com/n09230945.asp");
            }
            catch (Exception ex)
            {
                s_Logger.LogInfo("Unable to fetch external IP address from whatismyip: " + ex);
            }
            if (string.IsNullOrEmpty(result))
            {
                try
                {
                    result = wc.DownloadString("http://myip.ozymo.com/");
                }
                catch (Exception e)
                {
                    s_Logger.HandleCatch(e, "Unable to fetch external IP address from Ozymo", false);
                }
            }
            
            return result;
        }

        private void generateVideoListUrl()
        {
            // With UserID 42, the template yields
            // "...?h=<hash>&uid=42&ip=<ip>&v=2&hdpay=1&mode=video"; a null m_IP formats as an
            // empty ip value.
            this.VideoListUrl = string.Format(k_AdKnowledgeQueryUrl, k_UniqueAppIdentifier, this.UserID, m_IP); 
            // The "&xml=1" variant is the one the offer count reads.
            this.m_AdwonledgeQueryUrl = VideoListUrl + "&xml=1";
            // The count is fetched only while it is zero, so a feed that lists no offers is
            // fetched again on the next call.
            if (this.AvailableOffersCount == 0)
            {
                GetAvailableOffersCountAsync();
            }
        }
        bool gettingOffersCountInProgress = false;

        /// <summary>
        /// The in-progress flag guards against concurrent fetches; it is reset when the body
        /// finishes, returns early or throws.
        /// </summary>
        internal void GetAvailableOffersCountAsync()
        {
            Action getAvailableCount = () =>
                {
                    try
                    {
                    int numberOfOffers = 0;
                    XmlReaderSettings readerSettings = new XmlReaderSettings();
                    // Ignoring the DTD and clearing the resolvers keeps the reader and document
                    // from fetching any external DTD or entity.
                    readerSettings.DtdProcessing = DtdProcessing.Ignore;
                    readerSettings.XmlResolver = null;
                    using (XmlReader reader = XmlReader.Create(m_AdwonledgeQueryUrl, readerSettings))
                    {
                        XmlDocument offersFeed = new XmlDocument();
                        offersFeed.XmlResolver = null;
                        offersFeed.Load(reader);

                        // Scans the top-level nodes for the first one whose name starts with
                        // "offers"; if there is none, the early return leaves the count unchanged.
                        XmlNode node = offersFeed.FirstChild;
                        while (!node.Name.StartsWith("offers"))
                            if (node.NextSibling != null)
                                node = node.NextSibling;
                            else
                                return;

                        // Only direct children named exactly "offer" are counted.
                        foreach (XmlNode subNode in node.ChildNodes)
                            if (subNode.Name == "offer")
                                numberOfOffers++;
                    }

                    // The count and the bubblicon value are applied on the UI thread.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            this.AvailableOffersCount = numberOfOffers;
                            BubbliconsManager.SetValue(eBubbliconServiceID.VideoOffers.ToString(), this.AvailableOffersCount);
                        }));
                    }
                    catch (Exception ex)
                    {
                        s_Logger.HandleCatch(ex, "Unable to fetch available offers count", false);
                    }
                    finally
                    {
                        gettingOffersCountInProgress = false;
                    }
                };
            if (!gettingOffersCountInProgress)
            {
                gettingOffersCountInProgress = true;
                getAvailableCount.BeginInvoke(null, null);
            }                        
        }

        internal void SetUserID(int i_UserID)
        {
            // Persists the ID so the next constructor picks it up; the video URL is not rebuilt
            // here.
            this.UserID = i_UserID;
            SettingsBL.StaticGeneral.CynoZaCachedUserID.Value = i_UserID;
            SettingsBL.StaticGeneral.SaveAsync();
        }

        internal string GetBrowserHomePageUrl()
        {
            // IDs 0 and 1000 get the fixed login page; any other ID rebuilds the URL from the
            // current UserID and last known IP, which may also start a count fetch.
            if (UserID == 0 || UserID == 1000)
            {
                return "https://secure.partner-portal.example/login.php?redirect_to=https%3A%2F%2Fbilling%2Epartner-portal%2Eexample%2FSurveyOffers%2FSurveyOffersFrmV2%2Easp";
            }
            else
            {
                generateVideoListUrl();
            }
            return this.VideoListUrl;
        }
    }
}
