/*
 * Turns a renderer's execute-function process message into an item on the client's
 * function-invoker queue. HandleMessage reads fixed positions of the argument list and converts
 * the nested call arguments into CLR values, with convertArgsDictionary recursing through
 * dictionaries and lists. Then, holding client.Sync, it picks the target view, rejects objects the
 * view excludes and enqueues a FunctionInvokerData. Malformed or unroutable messages are dropped,
 * and every path that completes returns true.
 */
using System;
using System.Collections.Generic;
using Ixnevia.Cef.API;
using Ixnevia.Cef.Common.Protocol;
using Xilium.CefGlue;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.Helper;

namespace Ixnevia.Cef.Browser.MessgeHandlers
{
    /// <summary>
    /// handles the execute function message which requests a function internalcall
    /// </summary>
    public partial class ExecuteFunctionHandler : IMessageHandler
    {
        private static readonly ILogger _logger = LogHelper.GetLogger();
        /// <summary>
        /// Used for lookups and argument conversion; the disposal check and the lock go through the
        /// client passed to HandleMessage.
        /// </summary>
        private readonly IxneviaBasicCefClient _client;

        public ExecuteFunctionHandler(IxneviaBasicCefClient client)
        {
            _client = client;
        }

        public bool HandleMessage(IxneviaBasicCefClient client, CefBrowser browser, CefFrame frame, Views.IWebBrowser browserView, RendererMessage type, CefProcessMessage message)
        {
            // Disposing the list here also covers the later reads of frame name and zoom level
            // inside the lock.
            using (var argList = message.Arguments)
            {
                // Argument positions: 0 main-frame flag, 1 frame URL host, 2 frame name, 3 frame
                // URL, 4 object name, 5 function name, 6 call arguments list, 7 callback id, 8
                // optional zoom level.
                var isMainFrame = argList.GetBool(0);
                var frameUrlHost = argList.GetString(1);
                var frameUrl = argList.GetString(3);
                var frameId = frame.Identifier;
                var callbackId = "";
                var odkObjectName =  "";
                var funcName = "";
                // A failed read of the names is logged inside GetFunctionName, and the message is
                // dropped.
                if (!GetFunctionName(argList, ref odkObjectName, ref funcName, ref callbackId))
                    return true;

                if (argList.Count < 7)
                    return true;

                object[] args = null;
                using (var argsList = argList.GetList(6))
                {
                    args = convertArgsList(_client, browser, frame, argsList);
                }

                // The disposal check, view choice and enqueue run under client.Sync, so they stay
                // consistent with other code locking the same object.
                lock (client.Sync)
                {
                    //if browserview is disposed ignore message
                    if (client.MainBrowserView == null)
                        return true;

                    Views.IWebBrowser viewToUse = browserView;
                    // Only a subframe whose host is known and differs from the main host gets its
                    // own view. With main host "a.com", an iframe on "b.com" uses a frame view,
                    // while an iframe on "a.com" keeps the passed-in view.
                    if (!isMainFrame && !string.IsNullOrEmpty(frameUrlHost) && !string.IsNullOrEmpty(_client.MainUrlHost)
                        && frameUrlHost != _client.MainUrlHost)
                    {
                        var frameName = argList.GetString(2);
                        try
                        {
                            var zoomLevel = argList.Count > 8 ? argList.GetInt(8) : 0;
                            // A null result or an exception keeps the passed-in view.
                            viewToUse = _client.GetOrCreateFrameView(frameUrlHost, frameName, frameUrl, zoomLevel) ?? viewToUse;
                        }
                        catch (Exception ex)
                        {
                            _logger.LogErrorEx($"extension iframe '{frameName}' creation error", ex);
                        }
                    }

                    if (viewToUse == null)
                        return true;

                    //excluded apis checks
                    var excludedApikeys = viewToUse.ExcludedApis;
                    // Excluded object names get a failure message and never reach the invoker.
                    if (excludedApikeys != null && excludedApikeys.Contains(odkObjectName))
                    {
                        IxneviaBasicCefClient.SendFailToInvokeMethodMessage(viewToUse, odkObjectName, funcName, "Function is not available.");
                        return true;
                    }

                    //process at function invoker thread
                    var queue = _client.GetFunctionInvoker();
                    // Without an invoker queue the call is dropped silently.
                    if (queue != null)
                    {
                        if(_logger.LogVerboseEnabled)
                            _logger.LogVerboseFormat("API msg:[{0}]: {1}.{2}", viewToUse.StartUrl, odkObjectName, funcName);
                        queue.Enqueue(new IxneviaBasicCefClient.FunctionInvokerData() { BrowserView = viewToUse, ODKObjectId = callbackId, ObjectName = odkObjectName, FuncName = funcName, Args = args, });
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Fills schema with the object name from position 4, funcName from 5 and odkObjectId with
        /// the callback id from 7. On any exception it logs what was read so far and returns false.
        /// </summary>
        private static bool GetFunctionName(CefListValue arguments, ref string schema, ref string funcName, ref string odkObjectId)
        {
            try
            {
                schema = arguments.GetString(4);
                funcName = arguments.GetString(5);

                if (arguments.Count >= 6)
                    odkObjectId = arguments.GetString(7);
            }
            catch (Exception ex)
            {
                _logger.LogError("Error in OnProcessMessageReceived - " + schema + " " + funcName);
                _logger.HandleCatch(ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds a Dictionary with the same keys, recursing into nested dictionaries and lists and
        /// copying binary values to byte arrays.
        /// </summary>
        private static Dictionary<string, object> convertArgsDictionary(IxneviaBasicCefClient client, CefBrowser browser, CefFrame frame, CefDictionaryValue args)
        {
            var retVal = new Dictionary<string, object>();
            var keys = args.GetKeys();
            foreach (var key in keys)
            {
                var type = args.GetValueType(key);
                object value = null;
                switch (type)
                {
                    case CefValueType.Null:
                        break;
                    case CefValueType.Bool:
                        value = args.GetBool(key);
                        break;
                    case CefValueType.Int:
                        value = args.GetInt(key);
                        break;
                    case CefValueType.Double:
                        value = args.GetDouble(key);
                        break;
                    case CefValueType.String:
                        var valueStr = args.GetString(key);
                        // Strings carry a type prefix: "S_hello" becomes the string "hello",
                        // "F_12" becomes a function descriptor for id 12 bound to this browser and
                        // frame, and a string with neither prefix is stored as null. A non-numeric
                        // id after "F_" makes int.Parse throw out of the method.
                        if (valueStr.StartsWith("S_"))
                            value = valueStr.Substring(2);
                        else if (valueStr.StartsWith("F_"))
                            value = new OWCefFunctionDescriptor(client, int.Parse(valueStr.Substring(2)), browser.Identifier, frame.Identifier);
                        break;
                    case CefValueType.Dictionary:
                        using (CefDictionaryValue dicVal = args.GetDictionary(key))
                            value = convertArgsDictionary(client, browser, frame, dicVal);
                        break;
                    case CefValueType.List:
                        using (var listVal = args.GetList(key))
                            value = convertArgsList(client, browser, frame, listVal);
                        break;
                    case CefValueType.Binary:
                        using (var binVal = args.GetBinary(key))
                            value = binVal.ToArray();
                        break;
                    case CefValueType.Invalid:
                    default:
                        value = null;
                        break;
                }
                retVal.Add(key, value);
            }
            return retVal;
        }
    }
}
