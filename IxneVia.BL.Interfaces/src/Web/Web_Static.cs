/*
 * Callback signature for running a named JavaScript function on an object, with parameters and an
 * ODK object ID.
 */
using Newtonsoft.Json.Linq;
using IxneVia.BL.Interfaces.Settings.Extensions;

namespace IxneVia.BL.Interfaces.Web
{
    public delegate void RunJavascriptCallback1(
       string i_ObjectName, string i_FunctionName, object[] i_Parametes, string i_OdkObjectId);

}
