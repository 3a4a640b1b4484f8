using System;

namespace IxneVia.Client.BL.Managers.Games
{
    /// <summary>The client's own version, as the game support checks read it.</summary>
    internal static class VersionHelper
    {
        public static string CurrentVersion => LoginSession.CurrentVersion;
    }

    /// <summary>Compares dotted version strings ("1.2.10") part by part, as numbers.</summary>
    internal static class VersionUtil
    {
        /// <summary>
        /// Less than 0 when i_Version1 is the older, 0 when equal, more than 0 when newer. A
        /// missing part counts as 0 ("1.2" equals "1.2.0"); a part that is no number compares
        /// as text.
        /// </summary>
        public static int Compare(string i_Version1, string i_Version2)
        {
            string[] parts1 = (i_Version1 ?? string.Empty).Trim().Split('.');
            string[] parts2 = (i_Version2 ?? string.Empty).Trim().Split('.');
            for (int i = 0; i < Math.Max(parts1.Length, parts2.Length); i++)
            {
                string part1 = i < parts1.Length ? parts1[i] : "0";
                string part2 = i < parts2.Length ? parts2[i] : "0";
                int result = long.TryParse(part1, out long number1) && long.TryParse(part2, out long number2)
                    ? number1.CompareTo(number2)
                    : string.CompareOrdinal(part1, part2);
                if (result != 0)
                {
                    return result;
                }
            }
            return 0;
        }
    }
}
