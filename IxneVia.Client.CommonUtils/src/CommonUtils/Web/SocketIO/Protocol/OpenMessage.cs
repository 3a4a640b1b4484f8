/*
 * Turns the JSON body of an open packet into its session id and ping settings; Deserialize returns
 * null when the text is not a JSON object.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IxneVia.Client.CommonUtils.Web.SocketIO.Protocol
{
    public class OpenMessage
    {
        private OpenMessage() { }
        public string SID { get; private set; }
        public int PingInterval { get; private set; }
        public int PingTimeout { get; private set; }

        internal static OpenMessage Deserialize(string message)
        {
            var jsonObject = JsonConvert.DeserializeObject(message) as JObject;
            if (jsonObject == null)
            {
                return null;
            }

            // A missing key yields a null token, so the ToObject call on it throws rather than
            // leaving a default value.
            return new OpenMessage()
            {
                SID = jsonObject["sid"].ToObject<string>(),
                PingInterval = jsonObject["pingInterval"].ToObject<int>(),
                PingTimeout = jsonObject["pingTimeout"].ToObject<int>()
            };
        }
    }
}
