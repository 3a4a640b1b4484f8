/*
 * Sends a page callback's result back to the renderer process as a CEF process message. Invoke and
 * InvokeServiceCallback each pick a BrowserMessage and pass it to InvokeSpecial. InvokeSpecial
 * builds the message through MessagesFactory and fills its argument list with the callback ID, the
 * converted arguments and the KeepAlive flag. The message is sent only when the provider returns a
 * non-disposed WebBrowser for the stored browser id. ConvertToCefListValue and
 * ConvertAndSetArgToCefList turn .NET values into CEF list entries, prefixing strings with "S_"
 * and JSON-serialized objects with "O_". ToTyped builds the generic descriptor for the same
 * callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ODKv2API;
using System.IO;
using Ixnevia.Cef.Common;
using Ixnevia.Cef.Common.Protocol;
using Ixnevia.Cef.Browser.MessgeHandlers;
using Ixnevia.Cef.Browser;
using Ixnevia.Cef.Browser.Views;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xilium.CefGlue;
using IxneVia.Client.CommonUtils.Utils;

namespace Ixnevia.Cef.API
{
    public class OWCefFunctionDescriptor : JSFunctionDescriptor
    {
        #region Members

        /// <summary>
        /// Source of browser views. The view is looked up by m_BrowserId at each send rather than
        /// held here.
        /// </summary>
        private readonly IBrowserViewProvider m_CefClient;
        private int m_BrowserId;
        /// <summary>
        /// Frame id passed to SendProcessMessage with every message this descriptor sends.
        /// </summary>
        private string m_FrameId;

        #endregion

        #region Constructor

        public OWCefFunctionDescriptor(IBrowserViewProvider cefClient, int id, int browserId, string frameID)
            : base(id)
        {
            m_CefClient = cefClient;
            m_BrowserId = browserId;
            m_FrameId = frameID;
        }

        #endregion

        #region Overrides
        /// <summary>
        /// Serialize and invoke JS function callback
        /// </summary>
        /// <param name="i_Args">JS callback arguments</param>
        /// <remark>arguments are invsk by types
        ///         string - S_ string
        ///         int    - keep int
        ///         object - O_object serialized object
        ///         list   - JsonSerializer serialization
        ///         none   - null
        ///</remark>
        public override void Invoke(params object[] i_Args)
        {
            InvokeSpecial(BrowserMessage.FunctionCallbackResult, i_Args);
        }

        /// <summary>The same page callback as a typed one, for a native method that takes a JSFunctionDescriptor of that result.</summary>
        public JSFunctionDescriptor ToTyped(Type resultType)
        {
            // The result type is only known at runtime, so the generic type is closed through
            // reflection. The same ID, browser id and frame are passed, so the typed descriptor
            // targets the same page callback. MakeGenericType throws ArgumentException if
            // resultType does not derive from JSFunctionBaseResult.
            return (JSFunctionDescriptor)Activator.CreateInstance(typeof(OWCefFunctionDescriptor<>).MakeGenericType(resultType), m_CefClient, ID, m_BrowserId, m_FrameId);
        }

        public void InvokeServiceCallback(params object[] i_Args)
        {
            // Same argument layout as Invoke, but sent under GetExtraObjectCallback.
            InvokeSpecial(BrowserMessage.GetExtraObjectCallback, i_Args);
        }

        /// <summary>
        /// Sends the callback under a message name; a name of a browser message is sent as that
        /// message's code.
        /// </summary>
        public void InvokeSpecial(string i_MsgName, params object[] i_Args)
        {
            // Enum.TryParse matches names case-sensitively, and a numeric string also parses. Such
            // a string takes the BrowserMessage path. Any other name becomes a new process message
            // with that name.
            if (Enum.TryParse(i_MsgName, out BrowserMessage messageType))
                InvokeSpecial(messageType, i_Args);
            else
                InvokeSpecial(CefProcessMessage.Create(i_MsgName), i_Args);
        }

        /// <summary>
        /// Mainly guards message creation. The inner overload catches its own send errors, so
        /// nothing thrown here reaches the caller. The failure is logged with the message type and
        /// the arguments.
        /// </summary>
        private void InvokeSpecial(BrowserMessage messageType, params object[] i_Args)
        {
            try
            {
                InvokeSpecial(MessagesFactory.CreateBrowserMessage(messageType), i_Args);
            }
            catch (Exception exception)
            {
                if (i_Args != null)
                {
                    s_Logger.LogError("Error at InvokeSpecial (have we closed an app?): " + messageType.ToString() + ", " + string.Join(", ", i_Args));
                }

                s_Logger.HandleCatch(exception, "");
            }

        }

        /// <summary>
        /// Argument layout: slot 0 is always the ID. With arguments the slots are [ID, list,
        /// KeepAlive]; with a null array they are [ID, KeepAlive]. Invoke() with no arguments
        /// passes an empty array, not null, so it still gets an empty list in slot 1.
        /// </summary>
        private void InvokeSpecial(CefProcessMessage message, params object[] i_Args)
        {
            if (message == null)
            {
                // A null message is dropped without logging.
                return;
            }

            // The message is disposed at the end of this block, whether or not the send succeeded.
            using (message)
            {
                try
                {
                    CefListValue args = message.Arguments;
                    args.SetInt(0, ID);

                    CefListValue arguments = null;
                    if (null != i_Args)
                    {
                        // Example: Invoke("a", 5) gives slot 1 = ["S_a", 5], and KeepAlive moves
                        // to slot 2.
                        arguments = ConvertToCefListValue(i_Args);
                        args.SetList(1, arguments);
                        args.SetBool(2, KeepAlive);
                    }
                    else
                    {
                        args.SetBool(1, KeepAlive);
                    }

                    // If the view is missing, is not a WebBrowser, or is disposed, the built
                    // message is simply discarded and no error is raised.
                    if (m_CefClient.GetBrowserView(m_BrowserId) is WebBrowser browser && !browser.IsDisposed)
                    {
                        browser.SendProcessMessage(CefProcessId.Renderer, message, m_FrameId);
                    }

                    args.Dispose();
                    arguments?.Dispose();
                }
                catch (Exception exception)
                {
                    if (i_Args != null)
                    {
                        s_Logger.LogError("Error at InvokeSpecial (have we closed an app?): " + message.Name.ToString() + ", " + string.Join(", ", i_Args));
                    }

                    s_Logger.HandleCatch(exception, "");
                }
            }
        }

        /// <summary>
        /// Settings shared with the generic descriptor. They set a CrossProcess streaming context,
        /// which serialization callbacks and converters can read, and add one custom converter. The
        /// field is static and not readonly.
        /// </summary>
        internal static JsonSerializerSettings SerializerSettings = new JsonSerializerSettings() { Context = new System.Runtime.Serialization.StreamingContext(System.Runtime.Serialization.StreamingContextStates.CrossProcess), Converters = new JsonConverter[] { new IxneVia.BL.Interfaces.Enums.Converters.MyVersionJsonConverter() } };

        /// <summary>
        /// Each element keeps its index. A CefValue is stored as is; anything else goes through
        /// ConvertAndSetArgToCefList. An empty array yields an empty list. The caller disposes the
        /// returned list.
        /// </summary>
        public static CefListValue ConvertToCefListValue(object[] i_Args)
        {
            CefListValue argsList = CefListValue.Create();
            for (int i = 0; i < i_Args.Length; i++)
            {
                object arg = i_Args[i];

                if (arg is CefValue argAsCefValue)
                {
                    argsList.SetValue(i, argAsCefValue);
                }
                else
                {
                    ConvertAndSetArgToCefList(arg, argsList, i);
                }
            }
            return argsList;
        }

        /// <summary>
        /// The checks run in order: string, int, double, bool, IList (not JToken), null, then
        /// anything else. Example: "abc" becomes "S_abc" and 3 stays int 3. A long 3L or a float
        /// matches none of the typed branches, so it ends up as "O_3".
        /// </summary>
        public static void ConvertAndSetArgToCefList(object arg, CefListValue argsList, int i)
        {
            if (arg is string argAsString)
            {
                argsList.SetString(i, "S_" + argAsString);
            }
            else if (arg is int argAsInt)
            {
                argsList.SetInt(i, argAsInt);
            }
            else if (arg is double argAsDouble)
            {
                argsList.SetDouble(i, argAsDouble);
            }
            else if (arg is bool argAsBool)
            {
                argsList.SetBool(i, argAsBool);
            }
            else if (arg is IList argAsList && !(arg is JToken))
            {
                CefListValue cefListArg = CefListValue.Create();

                int numberOfArgs = argAsList.Count;
                for (int j = 0; j < numberOfArgs; j++)
                {
                    // Each element is serialized on its own and stored without a prefix. For
                    // example ["x", 2] becomes the strings "\"x\"" and "2".
                    var serializedValue = JsonConvert.SerializeObject(argAsList[j], SerializerSettings);
                    cefListArg.SetString(j, serializedValue);

                }
                argsList.SetList(i, cefListArg);
                cefListArg.Dispose();
            }
            // null
            else if (arg == null)
            {
                // Null becomes a CEF null at the same index, with no prefix.
                argsList.SetNull(i);
            }
            else
            {
                // Any other object becomes "O_" plus compact JSON. For example an object with a=1
                // becomes "O_{\"a\":1}".
                var serializedValue = new StringBuilder();
                serializedValue.Append("O_");
                serializedValue.Append(JsonConvert.SerializeObject(arg, Formatting.None, SerializerSettings));
                argsList.SetString(i, serializedValue.ToString());
            }
        }
        #endregion

    }
}
