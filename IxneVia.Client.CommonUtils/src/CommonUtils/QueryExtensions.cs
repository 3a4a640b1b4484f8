using System.Collections.Specialized;
using System.Linq;

namespace IxneVia.Client.CommonUtils
{
    public static class QueryExtensions
    {
        /// <summary>
        /// The collection as a URL query ("a=1&amp;b=2"); the values are taken as already encoded.
        /// </summary>
        public static string ToQueryString(this NameValueCollection i_Query)
        {
            return string.Join("&", i_Query.AllKeys.Where(k => k != null).Select(k => k + "=" + i_Query[k]));
        }
    }
}
