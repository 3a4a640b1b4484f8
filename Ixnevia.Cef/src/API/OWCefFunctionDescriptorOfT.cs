/*
 * Typed form of the page-callback descriptor, which sends a single JSFunctionBaseResult-derived
 * result. Invoke sends FunctionCallbackResult with [ID, ["O_" + JSON], KeepAlive], using the
 * untyped descriptor's shared serializer settings. Cancel sends FunctionCancelCallback carrying
 * only the ID. Both return without sending when no view provider was given, and send only if the
 * view for the browser id is a WebBrowser. ToTyped creates instances by reflection, so it depends
 * on this constructor's parameter order.
 */
using ODKv2API;
using Xilium.CefGlue;
using System;
using Ixnevia.Cef.Browser.Views;
using Newtonsoft.Json;
using Ixnevia.Cef.Common.Protocol;
using System.Text;

namespace Ixnevia.Cef.API
{
    public class OWCefFunctionDescriptor<T> : JSFunctionDescriptor<T> where T : JSFunctionBaseResult
    {
        private IBrowserViewProvider _cefClient;
        private int _browserId;
        private string _frameId;

        public OWCefFunctionDescriptor(IBrowserViewProvider cefClient, int id, int browserID, string frameId) : base(id)
        {
            _cefClient = cefClient;
            _browserId = browserID;
            _frameId = frameId;
        }

        /// <summary>
        /// Serialization or send failures are logged with the result's text and swallowed.
        /// </summary>
        public override void Invoke(T result)
        {
            try
            {
                if (_cefClient == null)
                {
                    return;
                }

                using (CefProcessMessage msg = MessagesFactory.CreateBrowserMessage(BrowserMessage.FunctionCallbackResult))
                using (CefListValue cefListValue = msg.Arguments)
                {
                    cefListValue.SetInt(0, ID);
                    // The result is always a one-element list in the same "O_" object form the
                    // untyped descriptor uses. A null result serializes as "O_null".
                    using (CefListValue listValue = ConvertToCefListValue(result))
                    {
                        cefListValue.SetList(1, listValue);
                        cefListValue.SetBool(2, KeepAlive);
                        (_cefClient.GetBrowserView(_browserId) as WebBrowser)?.SendProcessMessage(CefProcessId.Renderer, msg, _frameId);
                    }
                }
            }
            catch (Exception ex)
            {
                s_Logger.LogError("Error at InvokeSpecial (have we closed an app?):" + result?.ToString());
                s_Logger.HandleCatch(ex);
            }
        }

        /// <summary>
        /// Any exception while cancelling is swallowed without logging.
        /// </summary>
        public override void Cancel()
        {
            try
            {
                if (_cefClient == null)
                {
                    return;
                }

                using(CefProcessMessage msg = MessagesFactory.CreateBrowserMessage(BrowserMessage.FunctionCancelCallback))
                using (CefListValue cefListValue = msg.Arguments)
                {
                    cefListValue.SetInt(0, ID);
                    (_cefClient.GetBrowserView(_browserId) as WebBrowser)?.SendProcessMessage(CefProcessId.Renderer, msg, _frameId);
                }
            }
            catch { }
        }

        private static CefListValue ConvertToCefListValue(T args)
        {
            var cefList = CefListValue.Create();
            StringBuilder sb = new StringBuilder();
            sb.Append("O_");
            sb.Append(JsonConvert.SerializeObject(args, Newtonsoft.Json.Formatting.None, OWCefFunctionDescriptor.SerializerSettings));
            var objStr = sb.ToString();
            cefList.SetString(0, objStr);
            return cefList;
        }
    }
}
