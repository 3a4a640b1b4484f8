using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using Newtonsoft.Json;

namespace IxneVia.Client.BL.ODKAdapters
{
    /// <summary>
    /// The campaign parameters (UTM fields and referrer) that came with an app's install link or
    /// the -urlparams command-line switch. They are kept per app in the generic settings and sent
    /// with the app's install event.
    /// </summary>
    public class URLParams
    {
        [JsonProperty("utm_source")]
        public string Source { get; set; }

        [JsonProperty("utm_medium")]
        public string Medium { get; set; }

        [JsonProperty("utm_campaign")]
        public string Campaign { get; set; }

        [JsonProperty("utm_term")]
        public string Term { get; set; }

        [JsonProperty("utm_content")]
        public string Content { get; set; }

        [JsonProperty("referrer")]
        public string Referrer { get; set; }

        /// <summary>
        /// The user's e-mail hashes that came with the link ("sha1", "sha256", "md5"), by name;
        /// they are handed to the session and not kept with the campaign fields.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, string> HashParams { get; set; } = new Dictionary<string, string>();

        /// <summary>True when no field holds a value.</summary>
        public bool IsEmpty()
        {
            return string.IsNullOrEmpty(Source) && string.IsNullOrEmpty(Medium) && string.IsNullOrEmpty(Campaign) &&
                   string.IsNullOrEmpty(Term) && string.IsNullOrEmpty(Content) && string.IsNullOrEmpty(Referrer);
        }

        /// <summary>
        /// Reads the fields from a query string ("utm_source=a&amp;utm_medium=b", with or without
        /// a leading '?'); the names are matched without regard to case, unknown ones are ignored.
        /// </summary>
        public static URLParams GetParamsFromQueryString(string i_QueryString)
        {
            NameValueCollection query = HttpUtility.ParseQueryString((i_QueryString ?? string.Empty).TrimStart('?'));
            return new URLParams
            {
                Source = query["utm_source"],
                Medium = query["utm_medium"],
                Campaign = query["utm_campaign"],
                Term = query["utm_term"],
                Content = query["utm_content"],
                Referrer = query["referrer"],
                HashParams = new[] { "sha1", "sha256", "md5" }.Where(name => !string.IsNullOrEmpty(query[name]))
                    .ToDictionary(name => name, name => query[name]),
            };
        }
    }
}
