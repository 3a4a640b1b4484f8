using System.Collections.Generic;

namespace IxneVia.Client.CommonUtils.Utils
{
    public static class DictionaryUtils
    {
        /// <summary>
        /// A copy without the entries whose key or value is empty; null stays null.
        /// </summary>
        public static Dictionary<string, string> ClearEmptyKeys(Dictionary<string, string> i_Dictionary)
        {
            if (i_Dictionary == null)
            {
                return null;
            }
            var result = new Dictionary<string, string>();
            foreach (var pair in i_Dictionary)
            {
                if (!string.IsNullOrEmpty(pair.Key) && !string.IsNullOrEmpty(pair.Value))
                {
                    result.Add(pair.Key, pair.Value);
                }
            }
            return result;
        }
    }
}
