using Ixnevia.Cef.API;
using Xilium.CefGlue;

namespace Ixnevia.Cef.Browser.MessgeHandlers
{
    public partial class ExecuteFunctionHandler
    {
        /// <summary>
        /// Turns a CEF list of call arguments into plain .NET values, with the same tags as
        /// convertArgsDictionary: "S_" strings, "F_" page functions; untagged strings become null.
        /// </summary>
        private static object[] convertArgsList(IxneviaBasicCefClient client, CefBrowser browser, CefFrame frame, CefListValue args)
        {
            if (args == null)
                return new object[0];

            var retVal = new object[args.Count];
            for (int i = 0; i < retVal.Length; i++)
            {
                object value = null;
                switch (args.GetValueType(i))
                {
                    case CefValueType.Bool:
                        value = args.GetBool(i);
                        break;
                    case CefValueType.Int:
                        value = args.GetInt(i);
                        break;
                    case CefValueType.Double:
                        value = args.GetDouble(i);
                        break;
                    case CefValueType.String:
                        var valueStr = args.GetString(i);
                        if (valueStr.StartsWith("S_"))
                            value = valueStr.Substring(2);
                        else if (valueStr.StartsWith("F_"))
                            value = new OWCefFunctionDescriptor(client, int.Parse(valueStr.Substring(2)), browser.Identifier, frame.Identifier);
                        break;
                    case CefValueType.Dictionary:
                        using (var dicVal = args.GetDictionary(i))
                            value = convertArgsDictionary(client, browser, frame, dicVal);
                        break;
                    case CefValueType.List:
                        using (var listVal = args.GetList(i))
                            value = convertArgsList(client, browser, frame, listVal);
                        break;
                    case CefValueType.Binary:
                        using (var binVal = args.GetBinary(i))
                            value = binVal.ToArray();
                        break;
                }
                retVal[i] = value;
            }
            return retVal;
        }
    }
}
