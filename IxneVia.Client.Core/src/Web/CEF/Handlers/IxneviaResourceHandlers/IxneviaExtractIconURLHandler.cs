/*
 * Produces a PNG icon for a local file named in the URL path. IconUtil extracts a 64-pixel bitmap,
 * which is written into a new memory stream. The finally block then sets the PNG MIME type. It
 * substitutes the built-in default game icon whenever no stream was produced, which covers the
 * early return, a missing file and any logged exception.
 */
using System;
using System.IO;
using IxneVia.Client.BL.Utils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.Properties;
using Xilium.CefGlue;

namespace IxneVia.Client.Core.Web.CEF.Handlers.IxneviaResourceHandlers
{
    internal class IxneviaExtractIconURLHandler: IIxneviaResourceHandler
    {
        private static readonly ILogger _logger = LogHelper.GetLogger();

        public string Host
        {
            get
            {
                return "extract-icon";
            }
        }

        public bool Open(IxneviaCefResourceHandler resourceHandler, CefRequest request, System.Uri url, ref Stream responseStream, ref long responseLength, ref string redirectUrl)
        {
            try
            {
                 //[extract-icon:// , full path of the selected file.]
                if (url.Segments.Length <= 1)
                {
                    return true;
                }

                // Only the first segment is read, so the whole path has to travel URL-encoded
                // within it and is decoded here.
                string filePath = IxneVia.Client.CommonUtils.Helper.HttpUtility.UrlDecode(url.Segments[1]);

                if (File.Exists(filePath))
                {
                    using(var bitmap = IconUtil.ExtractIconAsBitmap(filePath, 64))
                    {
                        responseStream = new MemoryStream();
                        bitmap.Save(responseStream, System.Drawing.Imaging.ImageFormat.Png);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("error handling extract-icon url: " + url.ToString(), ex);
            }
            finally
            {
                // This runs even after the early return inside the try, so every exit sends a PNG
                // type and a non-null stream.
                resourceHandler.MimeType = "image/png";

                if (responseStream == null)
                {
                    responseStream = new MemoryStream(Resources.DefaultGameIcon);
                }
            }

            return true;
        }
    }
}
