using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.BL.Framework.Settings;

namespace IxneVia.Client.BL.Framework.Settings
{
    /// <summary>
    /// Contains the browser history settings
    /// </summary>
    public class SettingsPageBrowserHistory : SettingsPage
    {
        #region Constructors

        /// <summary>
        /// Creates a new instance of the SettingsPageBrowserHistory
        /// </summary>
        /// <param name="i_Dispatcher">The binding dispatcher</param>
        /// <param name="i_AppSettingsBase">The application settings which this page is part of</param>
        public SettingsPageBrowserHistory(System.Windows.Threading.Dispatcher i_Dispatcher, AppSettingsBase i_AppSettingsBase) : base(i_Dispatcher, i_AppSettingsBase)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Starts as null rather than an empty list, so readers must handle a missing history
        /// before the first entry is stored.
        /// </summary>
        private readonly IxneVia.BL.Interfaces.Framework.Settings.NotifiableSettingsProperty<List<LocalHistoryUrl>>
            m_LocalHistoryUrls =
                new IxneVia.BL.Interfaces.Framework.Settings.NotifiableSettingsProperty<List<LocalHistoryUrl>>(null);

        /// <summary>
        /// Gets the list of locally stored history URLs
        /// </summary>
        public IxneVia.BL.Interfaces.Framework.Settings.NotifiableSettingsProperty<List<LocalHistoryUrl>> LocalHistoryUrls
        {
            get
            {
                return m_LocalHistoryUrls;
            }
        }

        #endregion
    }

    /// <summary>
    /// A string key paired with a date; nothing in this file reads or writes it.
    /// </summary>
    public class StringDateKeyValue
    {
        public string Key { get; set; }

        public DateTime Value { get; set; }
    }

    /// <summary>
    /// A URL entry in the local browsing history
    /// </summary>
    public class LocalHistoryUrl
    {
        /// <summary>
        /// The URL's host name
        /// </summary>
        public string Host { get; set; }

        /// <summary>
        /// The URL's path and query string
        /// </summary>
        public string PathAndQuery { get; set; }

        /// <summary>
        /// The URL's fragment part
        /// </summary>
        public string Fragment { get; set; }

        /// <summary>
        /// The full URL
        /// </summary>
        public string FullUrl { get; set; }

        /// <summary>
        /// The title for the specific Url
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// This property determines the level of match between a HistoryUrl object and an input query
        /// </summary>
        [NonSerialized] public eQueryMatchResult QueryMatchResult;

        /// <summary>
        /// Last score calculated for this url, not including aging
        /// </summary>
        public double LastCalculatedScore { get; private set; }

        /// <summary>
        /// Last date the score was updated, this value is used to calculate aging
        /// </summary>
        public int LastCalculatedDate { get; set; }

        /// <summary>
        /// The default XML constructor
        /// </summary>
        public LocalHistoryUrl()
        {
        }

        /// <summary>
        /// A new entry starts with the visit score plus the given bonus, dated today, so it ages
        /// from the day of its first visit.
        /// </summary>
        public LocalHistoryUrl(int i_VisitBonusScore)
        {
            LastCalculatedScore = i_VisitBonusScore + k_VisitScore;
            LastCalculatedDate = DaysSince2010;
        }

        /// <summary>
        /// Default ToString function
        /// </summary>
        /// 
        /// <returns>The address this url points to</returns>
        public override string ToString()
        {
            return FullUrl;
        }

        /// <summary>
        /// Equals compares Host, PathAndQuery and Fragment, but the hash is per instance, so two
        /// equal entries can land in different hash buckets.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// FullUrl and Title are ignored, so two entries that differ only in title count as the
        /// same page.
        /// </summary>
        public override bool Equals(object obj)
        {
            LocalHistoryUrl otherLocalUrl = obj as LocalHistoryUrl;

            if (otherLocalUrl != null &&
                string.Equals(Host, otherLocalUrl.Host) &&
                string.Equals(PathAndQuery, otherLocalUrl.PathAndQuery) &&
                string.Equals(Fragment, otherLocalUrl.Fragment))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The aged score is folded in before the new visit is added, and the date is reset so
        /// aging restarts from today.
        /// </summary>
        public void CalcNewScore(double i_CurrentVisitBonusScore)
        {
            LastCalculatedScore = GetScore() + i_CurrentVisitBonusScore + k_VisitScore;
            LastCalculatedDate = DaysSince2010;
        }

        /// <summary>
        /// The aging factor is applied only when more than one day has passed; one day of age
        /// counts as no age.
        /// </summary>
        public double GetScore()
        {
            double score = LastCalculatedScore;

            int daysSinceLastSave = DaysSince2010 - LastCalculatedDate;

            if (daysSinceLastSave > 1)
            {
                score = CalcScoreUsingEzrasAgingAlgorithm(score, k_AgingFactor, daysSinceLastSave);
            }

            // The match level for the current query is added on top of the aged score and is never
            // saved into LastCalculatedScore.
            return score + (int)QueryMatchResult;
        }

        /// <summary>
        /// Each day of age keeps 97.3% of the score. For example, 200 points after 10 days become
        /// 200 × 0.973^10, about 152.
        /// </summary>
        [NonSerialized] public const double k_AgingFactor = 0.973;
        [NonSerialized] public const int k_VisitScore = 100;
        /// <summary>
        /// Zero means "not computed yet" and triggers the first calculation inside DaysSince2010.
        /// </summary>
        [NonSerialized] public static int m_DaysSince2010 = 0;

        /// <summary>
        /// Runs once a day to advance the day count; the first run is scheduled by DaysSince2010.
        /// </summary>
        [NonSerialized]
        public static ExtendedTimer CalcCurrentDaysSince2010Timer = new ExtendedTimer
        {
            IntervalMilli = 1000 * 3600 * 24,
            OnTimer = calcDaysSince2010
        };

        [XmlIgnore]
        public static int DaysSince2010
        {
            get
            {
                if (m_DaysSince2010 == 0)
                {
                    // On first use, the day count is computed at once and the timer is started to
                    // fire near the next midnight.
                    calcDaysSince2010(null, null);

                    // 23:59:59 today, so the first tick lands just before the date changes.
                    DateTime nextDayDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);

                    CalcCurrentDaysSince2010Timer.StartIn((int) (nextDayDate - DateTime.Now).TotalMilliseconds);
                }

                return m_DaysSince2010;
            }
        }

        /// <summary>
        /// Counts the whole local-time days elapsed since 1 January 2010, rounding down.
        /// </summary>
        private static void calcDaysSince2010(object i_Sender, EventArgs i_Args)
        {
            DateTime unixStart = new DateTime(2010, 1, 1);

            m_DaysSince2010 = (int) (DateTime.Now - unixStart).TotalDays;
        }

        /// <summary>
        /// Multiplies the number by factor^age. For example, 100 × 0.973^2 ≈ 94.7.
        /// </summary>
        public static double CalcScoreUsingEzrasAgingAlgorithm(double i_Number, double i_AgingFactor, int i_AgeTime)
        {
            return Math.Pow(i_AgingFactor, i_AgeTime) * i_Number;
        }
    }
}
