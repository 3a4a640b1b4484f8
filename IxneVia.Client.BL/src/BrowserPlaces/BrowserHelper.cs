using IxneVia.Client.BL.Utils;
using System;

namespace IxneVia.Client.BL.BrowserPlaces
{
    public static class BrowserHelper
    {
        public static bool CheckIsTextUri(string i_Text)
        {
            return TryGetUriByText(i_Text, out Uri i_UnusedResult);
        }

        public static bool TryGetUriByText(string i_Url, out Uri i_ResultUri, bool i_IsFlexible = false)
        {
            i_ResultUri = null;

            if (i_Url == null)
                return false;

            i_Url = i_Url.Trim();
            if (string.IsNullOrEmpty(i_Url))
                return false;
            // Allow "http://www.google.com"
            if (Uri.TryCreate(i_Url, UriKind.Absolute, out i_ResultUri))
                return true;

            if (!i_IsFlexible)
            {
                string afterDomainContent = i_Url;
                int domainEndIndex = i_Url.IndexOf('/');
                // A '/' at index 0 leaves the whole text as the part checked for a dot.
                if(domainEndIndex > 0)
                {
                    afterDomainContent = i_Url.Substring(0, domainEndIndex);
                }

                int dotIndex = afterDomainContent.IndexOf('.');
                // For "example.com/path" the checked part is "example.com" and passes. "example"
                // (no dot) and "example." (dot last) are rejected.
                if (dotIndex == (-1) || dotIndex == afterDomainContent.Length - 1)
                {
                    return false;
                }
            }

            // Allow "www.google.com"
            if (Uri.TryCreate("http://" + i_Url, UriKind.Absolute, out i_ResultUri))
                return true;
            return false;
        }

        public static Uri CreateSearchUri(string query)
        {
            // The whole query is percent-encoded so reserved characters stay part of the search text.
            query = Uri.EscapeDataString(query);
            return new Uri(string.Format("http://www.google.com/search?q={0}", query));
        }

        public static string GetCleanUrl(string i_Url)
        {
            GeneralUtils.RemoveSubstringFromStartIfExists(ref i_Url, true, "http://");

            string noProtocolUrl = i_Url;
            int protocolIndex = noProtocolUrl.IndexOf("://");
            if (protocolIndex != -1)
            {
                noProtocolUrl = noProtocolUrl.Substring(protocolIndex + 3);
            }

            if(noProtocolUrl.IndexOf('/') == noProtocolUrl.LastIndexOf('/'))
            {
                GeneralUtils.RemoveSubstringFromEndIfExists(ref i_Url, true, "/");
            }

            return i_Url;
        }

        /// <summary>
        /// Text that is not an address comes back unchanged.
        /// </summary>
        public static string GetFullUrl(string i_Url)
        {
            Uri fullUri;
            if (!TryGetUriByText(i_Url, out fullUri))
            {
                return i_Url;
            }

            return fullUri.AbsoluteUri;
        }
    }
}
