/*
 * Holds one JavaScript value for the IJSValue interface. Each constructor fills only its own
 * field, so the other accessors return the type defaults: null, 0 or false.
 */
using IxneVia.BL.Interfaces.Web;

namespace IxneVia.Client.Core
{
    class CefJSValue : IJSValue
    {
        private string m_StringValue;
        private int m_IntValue;
        private bool m_BoolValue;
        private double m_DoubleValue;

        public CefJSValue(string i_StringValue)
        {
            this.m_StringValue = i_StringValue;
        }

        public CefJSValue(int i_IntValue)
        {
            this.m_IntValue = i_IntValue;
        }

        public CefJSValue(bool i_BoolValue)
        {
            this.m_BoolValue = i_BoolValue;
        }
        public CefJSValue(double i_DoubleValue)
        {
            this.m_DoubleValue = i_DoubleValue;
        }

        /// <summary>
        /// Returns null for a value built from an int, bool or double, since only the string
        /// constructor sets this field.
        /// </summary>
        public string AsString()
        {
            return this.m_StringValue;
        }
        public int AsInt()
        {
            return this.m_IntValue;
        }
        public bool AsBool()
        {
            return this.m_BoolValue;
        }
    }
}
