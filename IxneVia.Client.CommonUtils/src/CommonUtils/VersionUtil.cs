namespace IxneVia.Client.CommonUtils
{
    public static class VersionUtil
    {
        /// <summary>
        /// Compares two dotted versions part by part as numbers; a missing or non-numeric part
        /// counts as 0, so "1.2" equals "1.2.0". Negative when i_A is lower, 0 when equal,
        /// positive when higher.
        /// </summary>
        public static int Compare(string i_A, string i_B)
        {
            var a = (i_A ?? string.Empty).Split('.');
            var b = (i_B ?? string.Empty).Split('.');
            for (int i = 0; i < a.Length || i < b.Length; i++)
            {
                int partA = 0, partB = 0;
                if (i < a.Length) int.TryParse(a[i], out partA);
                if (i < b.Length) int.TryParse(b[i], out partB);
                if (partA != partB)
                {
                    return partA.CompareTo(partB);
                }
            }
            return 0;
        }
    }
}
