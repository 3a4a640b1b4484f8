/*
 * Answers a renderer's GetIxneviaMedia request by resolving a URL to media and sending an
 * ImageDownloadResponse back to the browser's main frame. URLs with the ixnevia scheme go to
 * IxneviaMediaUrlResourceHandler, which supplies the media and a MIME type. URLs with the
 * ixnevia-extension scheme resolve to a resource path inside the extension. Non-string media is
 * decoded as an image and written to a randomly named temp file, so the reply carries a path
 * string. The handler returns true for every message.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.ODKv2;
using IxneVia.Client.Core.ODKv2.Extensions;
using Ixnevia.Cef.Browser.MessgeHandlers;
using Ixnevia.Cef.Browser.Views;
using Ixnevia.Cef.Common.Protocol;
using Xilium.CefGlue;
using IxneVia.Client.Core.Web.CEF.Handlers.IxneviaResourceHandlers;
using System.IO;
using IxneVia.Client.Core.Managers;
using Ixnevia.Cef.Browser;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.Core.Windows;

namespace IxneVia.Client.Core.Web.CEF.MessgeHandlers
{
    class GetIxneviaMediaMessageHandler : IMessageHandler
    {
        public bool HandleMessage(IxneviaBasicCefClient client, CefBrowser browser, CefFrame frame, IWebBrowser browserView, RendererMessage type, CefProcessMessage message)
        {
            IxneviaCefClient owCefClient = (IxneviaCefClient)client;

            using (CefListValue args = message.Arguments)
            {
                // Argument layout: index 0 is the request id echoed in the reply, and index 1 is
                // the media URL.
                string requestId = args.GetString(0);
                string url = args.GetString(1);
                
                object media = null;
                var mimeType = default(string);
                bool res = false;

                // The Uri constructor requires an absolute URL. A relative or malformed one throws
                // before any reply is built.
                var uri = new Uri(url);
                var apiContainer = browserView.Control as IIxneviaApiContainer;

                if (uri.Scheme == "ixnevia")
                {
                    res = IxneviaMediaUrlResourceHandler.GetIxneviaMedia(uri, out media, out mimeType);
                }
                else if (uri.Scheme == "ixnevia-extension")
                {
                    string uid = uri.Host;
                    // The host "use_current_app_id" is replaced by the UID of the view's own API
                    // when the view carries one.
                    if(uid == "use_current_app_id" && apiContainer != null)
                    {
                        uid = (apiContainer.IxneviaApi as IxneviaAPI).UID;
                    }

                    string path = uri.LocalPath.Substring(1);
                    // A loaded extension resolves the path itself. Otherwise ExtensionDataManager
                    // resolves it from the uid.
                    var ext = AppCenter.Instance.ExtensionManager.GetExtension(uid);
                    if (ext != null)
                    {
                        path = ext.GetExtensionResourcePath(path);
                    }
                    else
                    {
                        path = LoginSession.Instance.ExtensionDataManager.GetExtensionResourcePath(uid, path);
                    }

                    // A null or empty path leaves res false, so the reply holds only the request
                    // id.
                    if (!String.IsNullOrEmpty(path))
                    {
                        res = true;
                        media = path;
                    }
                }

                // A reply is sent on failure too, carrying the request id so the renderer can
                // match it.
                SendResult(browser, owCefClient, requestId, media, mimeType, res);
            }

            return true;
        }

        private void SendResult(CefBrowser browser, IxneviaCefClient owCefClient, string requestId, object media, string mimeType, bool res)
        {
            using (var message = MessagesFactory.CreateBrowserMessage(BrowserMessage.ImageDownloadResponse))
            {
                using (var args = message.Arguments)
                {
                    args.SetString(0, requestId);
                    if (res)
                    {
                        // String media is sent as is. Any other media is cast to byte[] and
                        // decoded as an image.
                        if (media is string)
                        {
                            args.SetString(1, media.ToString());
                        }
                        else
                        {
                            // The decoded bytes are saved under a random name in the temp folder,
                            // and the reply carries that path.
                            string path = Path.Combine(IxneviaUpdater.IxneviaInfo.IxneviaTempFolder, Path.GetRandomFileName());
                            using (var stream = new MemoryStream(media as byte[]))
                            {
                                var image = System.Drawing.Image.FromStream(stream);
                                image.Save(path);
                            }
                              
                            args.SetString(1, path);
                        }

                        // For extension resources mimeType is never set, so slot 2 holds null.
                        args.SetString(2, mimeType);
                    }
                    
                    // The response is sent only when the client has an API container. Otherwise it
                    // is built and dropped.
                    if (owCefClient.APIContriner != null)
                    {
                        using (var frame = browser.GetMainFrame())
                        {
                            frame.SendProcessMessage(CefProcessId.Renderer, message);
                        }
                    }
                }
            }
        }
    }
}
