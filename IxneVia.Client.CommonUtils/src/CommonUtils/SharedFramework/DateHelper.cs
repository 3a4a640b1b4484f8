using System;
using System.Globalization;

namespace IxneVia.Client.CommonUtils.SharedFramework
{
    /// <summary>
    /// Unix time conversions (seconds since 1970-01-01 UTC unless named otherwise).
    /// </summary>
    public static class DateHelper
    {
        private static readonly DateTime k_Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static DateTime ConvertUnixTimeToUTC(double i_Seconds)
        {
            return k_Epoch.AddSeconds(i_Seconds);
        }

        public static DateTime ConvertUnixTimeToLocalTime(double i_Seconds)
        {
            return ConvertUnixTimeToUTC(i_Seconds).ToLocalTime();
        }

        /// <summary>
        /// Whole seconds since the epoch.
        /// </summary>
        public static int ConvertToUnixTimestamp(DateTime i_Date)
        {
            return (int)Math.Floor((i_Date.ToUniversalTime() - k_Epoch).TotalSeconds);
        }

        /// <summary>
        /// Whole milliseconds since the epoch.
        /// </summary>
        public static long ConvertToMiliseconds(DateTime i_Date)
        {
            return (long)Math.Floor((i_Date.ToUniversalTime() - k_Epoch).TotalMilliseconds);
        }

        /// <summary>
        /// The ISO-8601 week of the year (weeks start on Monday; week 1 holds the first Thursday).
        /// </summary>
        public static int WeekOfYear(DateTime i_Date)
        {
            DayOfWeek day = CultureInfo.InvariantCulture.Calendar.GetDayOfWeek(i_Date);
            if (day >= DayOfWeek.Monday && day <= DayOfWeek.Wednesday)
            {
                i_Date = i_Date.AddDays(3);
            }
            return CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(i_Date, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
        }
    }
}
