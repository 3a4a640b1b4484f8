/*
 * A Json.NET converter that turns a JSON object describing a window into an ODKv2WindowImpl, bound
 * to the browser view and app name supplied to its constructor.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using IxneVia.BL.Interfaces.Web;
using ODKv2API;
using System;

namespace IxneVia.Client.Core.ODKv2
{
	/// <summary>
	/// ODKv2WindowJsonConverter
	/// </summary>
	internal class ODKv2WindowJsonConverter : JsonConverter
	{
		private IBrowserView m_BrowserView;
		private string m_AppName;

		public ODKv2WindowJsonConverter(IBrowserView i_BrowserView, string i_AppName)
		{
            m_BrowserView = i_BrowserView;
			m_AppName = i_AppName;
		}

		/// <summary>
		/// Matches exactly these two types; derived types are not matched.
		/// </summary>
		public override bool CanConvert(Type objectType)
		{
            return (objectType == typeof(IODKv2Window)) || (objectType == typeof(ODKv2WindowImpl));
		}
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.StartObject)
			{
				// Only the "id" value is passed to the new window object, and any token other than
				// an object start yields null.
				JContainer jobject = (JContainer)serializer.Deserialize(reader);
                JValue jwindowId = (JValue)jobject["id"];
                JToken jwidth = jobject["width"];
                JToken jheight = jobject["height"];
                JToken jleft = jobject["left"];
                JToken jtop = jobject["top"];

                ODKv2WindowImpl odkwindow = new ODKv2WindowImpl(m_BrowserView, m_AppName, (string)jwindowId.Value);

                return odkwindow;
			}

			return null;
		}
        
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{

			// Writing is handed straight back to the serializer, so output uses its normal
			// handling of the value.
			serializer.Serialize(writer, value);
		}
	}
}
