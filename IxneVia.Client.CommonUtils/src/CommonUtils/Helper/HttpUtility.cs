using System.Collections.Specialized;

namespace IxneVia.Client.CommonUtils.Helper
{
    /// <summary>
    /// URL encoding for the client, on System.Web's HttpUtility. ParseQueryString also takes a
    /// whole URL (as the sign-in callbacks hand it) and reads only its query.
    /// </summary>
    public static class HttpUtility
    {
        /// <summary>
        /// The part after '?' (up to any '#') is parsed; a string without '?' is read as a query,
        /// and a fragment ("#access_token=...", as Uri.Fragment hands it) as one too, its first key
        /// keeping the '#'.
        /// </summary>
        public static NameValueCollection ParseQueryString(string i_UrlOrQuery)
        {
            string query = i_UrlOrQuery ?? string.Empty;
            int start = query.IndexOf('?');
            if (start >= 0)
            {
                query = query.Substring(start + 1);
            }
            int fragment = query.IndexOf('#');
            if (fragment > 0)
            {
                query = query.Substring(0, fragment);
            }
            return System.Web.HttpUtility.ParseQueryString(query);
        }

        public static string UrlEncode(string i_Value)
        {
            return System.Web.HttpUtility.UrlEncode(i_Value);
        }

        public static string UrlDecode(string i_Value)
        {
            return System.Web.HttpUtility.UrlDecode(i_Value);
        }

        public static string UrlPathEncode(string i_Value)
        {
            return System.Web.HttpUtility.UrlPathEncode(i_Value);
        }
    }
}
