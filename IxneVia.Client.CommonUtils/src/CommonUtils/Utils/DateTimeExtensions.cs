using System;
using IxneVia.Client.CommonUtils.SharedFramework;

namespace IxneVia.Client.CommonUtils.Utils
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Whole milliseconds since 1970-01-01 UTC, the unit of the hardware monitor's times.
        /// </summary>
        public static long ToUnixEpochTime(this DateTime i_Date)
        {
            return DateHelper.ConvertToMiliseconds(i_Date);
        }
    }
}
