/*
 * Holds an optional referrer and extra header name/value pairs for a REST API request.
 */
using System.Collections.Generic;

namespace IxneVia.Client.CommonUtils.Web.RestApi
{
    public class RestApiRequestConfig
    {
        public string Referrer { get; set; }
        public List<KeyValuePair<string, string>> CustomHeaders { get; set; }
    }
}
