// Stand-in for the Facebook Developer Toolkit's helpers (Facebook.Utility): the error type and the
// JSON reader the client calls. Written from the callers; not the real library.
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace Facebook.Utility
{
    public class FacebookException : Exception
    {
        public FacebookException(string message, int errorCode) : base(message)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; private set; }
    }

    public static class JSONHelper
    {
        /// <summary>Reads a JSON object into its top-level key/value pairs, values as text.</summary>
        public static Dictionary<string, string> ConvertFromJSONAssoicativeArray(string json)
        {
            var result = new Dictionary<string, string>();
            var values = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(json);
            foreach (var pair in values)
            {
                result[pair.Key] = pair.Value == null ? null : Convert.ToString(pair.Value, System.Globalization.CultureInfo.InvariantCulture);
            }
            return result;
        }
    }
}
