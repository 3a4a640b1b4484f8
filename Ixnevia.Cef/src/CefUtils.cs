/*
 * Static helpers over the CEF runtime that register cross-origin whitelist entries from match
 * patterns, post callbacks to CEF threads, and choose a MIME type for a URL. Each method works on
 * its own. GetUrlMimeType asks CEF first, then a local extension map, and falls back on the
 * resource type when the URL cannot be resolved.
 */
using System;
using Xilium.CefGlue;
using IxneVia.Client.CommonUtils;
using IxneVia.BL.Interfaces.ODKv2;
using Ixnevia.Cef.Utils;
using IxneVia.Client.CommonUtils.Utils;


namespace Ixnevia.Cef
{
    public static class CefUtils
    {

        public static void AddExternallyConnectables(string i_SourceOrigin, IExternallyConnectable i_ExternallyConnectable)
        {
            if (i_ExternallyConnectable?.Matches == null)
            {
                return;
            }
            foreach (string s_IxneviaCrossOriginAll in i_ExternallyConnectable.Matches)
            {
                int i_Position = s_IxneviaCrossOriginAll.IndexOf("://");
                string s_Protocol = s_IxneviaCrossOriginAll.Substring(0, i_Position);
                string s_CrossOrigin = s_IxneviaCrossOriginAll.Substring(i_Position + 3);
                bool b_AllowSubDomains = false;
                if (s_CrossOrigin.StartsWith("*."))
                {
                    b_AllowSubDomains = true;
                    s_CrossOrigin = s_CrossOrigin.Substring(2);
                }
                else
                {
                    if (String.IsNullOrEmpty(s_CrossOrigin))
                    {
                        b_AllowSubDomains = true;
                    }
                }

                CefRuntime.AddCrossOriginWhitelistEntry(i_SourceOrigin, s_Protocol, s_CrossOrigin, b_AllowSubDomains);
            }
        }

        /// <summary>
        /// Queues the callback and returns at once. The callback runs later on CEF's renderer
        /// thread with i_Args as its argument.
        /// </summary>
        public static void RunTaskOnRendererThread(Action<object> i_Task, object i_Args)
        {
            CefRuntime.PostTask(CefThreadId.Renderer, new GenericCefTaskBase<object>(i_Task, i_Args));
        }

        public static void RunTaskOnThread(CefThreadId threadId, Action<object> i_Task, object i_Args = null)
        {
            CefRuntime.PostTask(threadId, new GenericCefTaskBase<object>(i_Task, i_Args));
        }

        public static string GetUrlMimeType(string url, CefResourceType? type = null)
        {
            string mimeType = "text/html";
            try
            {
                // Relative or malformed URLs throw here and drop to the resource-type fallback.
                url = new Uri(url).LocalPath;

                string extension = IxneVia.Client.CommonUtils.Utils.MimeTypeMap.GetExtensionFromPath(url);

                if (string.IsNullOrEmpty(extension))
                {
                    mimeType = "text/html";
                }
                else
                {
                    mimeType = CefRuntime.GetMimeType(extension.Replace(".", "")) ??
                               IxneVia.Client.CommonUtils.Utils.MimeTypeMap.GetMimeType(extension);
                }

                if (string.IsNullOrEmpty(mimeType))
                {
                    // Forces the fallback when neither lookup found a type.
                    throw new Exception();
                }
            }
            catch
            {
                // With no resource type given, the result is text/html. Otherwise each resource
                // kind gets a fixed type, e.g. Script maps to text/javascript and any unlisted
                // kind to text/html.
                if (!type.HasValue)
                {
                    mimeType = "text/html";
                }
                else
                {
                    switch (type.Value)
                    {
                        case CefResourceType.Stylesheet:
                            mimeType = "text/css";
                            break;

                        case CefResourceType.Script:
                            mimeType = "text/javascript";
                            break;

                        case CefResourceType.FontResource:
                            mimeType = "font/opentype";
                            break;

                        case CefResourceType.Image:
                            mimeType = "image";
                            break;

                        case CefResourceType.Xhr:
                            mimeType = "text/plain";
                            break;

                        default:
                            mimeType = "text/html";
                            break;
                    }
                }
            }

            return mimeType;
        }


    }
}
