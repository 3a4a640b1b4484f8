/*
 * Holds a single value for the JS bridge. Each constructor sets only its own field, so the
 * accessors for the other types return defaults; for example, AsString on a value built from an
 * int returns null.
 */
using IxneVia.BL.Interfaces.Web;

namespace IxneVia.Client.Core.Controls
{
    class CefJSValue : IJSValue
    {
        private string m_StringValue;
        private int m_IntValue;
        private bool m_BoolValue;
        private double m_DoubleValue;

        public CefJSValue(string i_StringValue)
        {
            m_StringValue = i_StringValue;
        }

        public CefJSValue(int i_IntValue)
        {
            m_IntValue = i_IntValue;
        }

        public CefJSValue(bool i_BoolValue)
        {
            m_BoolValue = i_BoolValue;
        }

        public CefJSValue(double i_DoubleValue)
        {
            m_DoubleValue = i_DoubleValue;
        }

        public string AsString()
        {
            return m_StringValue;
        }

        public int AsInt()
        {
            return m_IntValue;
        }

        public bool AsBool()
        {
            return m_BoolValue;
        }

    }
}
