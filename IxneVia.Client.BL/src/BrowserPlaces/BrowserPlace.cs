/*
 * Represents one visited address, built from a cloned copy of its URI parts. The signature made
 * from those parts is the link that bookmarks and history store. It also holds a title, a favicon
 * URL and an autocomplete score that decays with time. Title and favicon changes are announced
 * through PropertyChanged, which bookmarks listen to.
 */
using IxneVia.Client.BL.Utils;
using System;
using System.Xml.Serialization;

namespace IxneVia.Client.BL.BrowserPlaces
{
    public class BrowserPlace : System.ComponentModel.INotifyPropertyChanged
    {
        private string m_FaviconUrl;
        public UriDetails DetailedUri { get; set; }
        public string Signature { get; set; }
        /// <summary>
        /// Setting Title directly raises no event, while SetTitle notifies listeners such as
        /// bookmarks.
        /// </summary>
        public string Title { get; set; }
        public double AutoCompleteScore { get; set; }
        public DateTime LatestScoreCalculationDate { get; set; }

        [XmlIgnore]
        public string FullUrl
        {
            // Null when DetailedUri is unset, as on an instance made by the parameterless
            // constructor.
            get { return DetailedUri == null ? null : DetailedUri.AbsoluteUri; }
        }
        public string FaviconUrl
        {
            get
            {
                return m_FaviconUrl;
            }
            set
            {
                if (m_FaviconUrl != value)
                {
                    m_FaviconUrl = value;
                    onPropertyChanged("FaviconUrl");
                }
            }
        }

        public BrowserPlace()
        {
        }

        public BrowserPlace(UriDetails i_UriDetails)
        {
            // Cloning URI details into new instance
            DetailedUri = new UriDetails
            {
                Scheme = i_UriDetails.Scheme,
                Host = i_UriDetails.Host,
                PathAndQuery = i_UriDetails.PathAndQuery,
                Fragment = i_UriDetails.Fragment,
                AbsoluteUri = i_UriDetails.AbsoluteUri,
            };


            // The signature is computed once here, so later replacing DetailedUri does not update
            // it.
            Signature = DetailedUri.GetUniqueSignature();
        }

        public void SetTitle(string i_Title)
        {
            if (Title != i_Title)
            {
                Title = i_Title;
                onPropertyChanged("Title");
            }
        }

        public override string ToString()
        {
            return FullUrl;
        }

        public void RefreshScoreAging()
        {
            // Applies the decay for the time since the last calculation and restarts that clock,
            // so two calls in a row barely change the score.
            AutoCompleteScore = recalculateExistingScoreForAging(AutoCompleteScore, LatestScoreCalculationDate);
            LatestScoreCalculationDate = DateTime.Now;
        }

        private static double recalculateExistingScoreForAging(double i_CurrentScore, DateTime i_LatestScoreCalculationDate)
        {
            const double DAILY_RETENTION_RATE = 0.973;
            double result = i_CurrentScore;
            double numberOfDaysFromLastUsage = (DateTime.Now - i_LatestScoreCalculationDate).TotalDays;
            // Fractional days count too. For example, a score of 100 last calculated ten days ago
            // becomes 100 × 0.973^10 ≈ 76.1. With the default DateTime, the score falls to
            // effectively zero.
            result *= Math.Pow(DAILY_RETENTION_RATE, numberOfDaysFromLastUsage);
            return result;
        }

        private void onPropertyChanged(string i_PropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(i_PropertyName));
            }
        }

        public class UriDetails
        {
            public string Scheme { get; set; }
            public string Host { get; set; }
            public string PathAndQuery { get; set; }
            public string Fragment { get; set; }
            public string AbsoluteUri { get; set; }

            public UriDetails() { }

            public UriDetails(Uri i_Uri)
            {
                Scheme = i_Uri.Scheme;
                string host = i_Uri.Host;
                GeneralUtils.RemoveSubstringFromStartIfExists(ref host, true, "www.");
                Host = host;
                // An empty path or fragment is stored as null, and in the signature both print as
                // nothing.
                PathAndQuery = string.IsNullOrEmpty(i_Uri.PathAndQuery) ? null : i_Uri.PathAndQuery;
                Fragment = string.IsNullOrEmpty(i_Uri.Fragment) ? null : i_Uri.Fragment;
                string absoluteUri = i_Uri.AbsoluteUri;
                AbsoluteUri = absoluteUri;
            }

            public string GetUniqueSignature()
            {
                return Scheme + '|' + Host + '|' + PathAndQuery + '|' + Fragment;
            }

            public static string GetUniqueSignatureForUri(Uri i_Uri)
            {
                UriDetails uriDetails = new UriDetails(i_Uri);
                string uriSignature = uriDetails.GetUniqueSignature();

                return uriSignature;
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
