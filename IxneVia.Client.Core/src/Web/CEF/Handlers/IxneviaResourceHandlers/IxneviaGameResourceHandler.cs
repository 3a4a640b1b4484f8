/*
 * Serves a cached dock icon for a game class, taking the identifier from the first path segment.
 * The PNG in the app-data DockIconsCache folder is preferred and the BMP is tried next. The
 * built-in default game icon is used when neither exists.
 */
using System;
using System.IO;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.Core.Properties;
using Xilium.CefGlue;

namespace IxneVia.Client.Core.Web.CEF.Handlers.IxneviaResourceHandlers
{
    internal class IxneviaGameResourceHandler : IIxneviaResourceHandler
    {
        public string Host
        {
            get
            {
                return "game-resources";
            }
        }

        public bool Open(IxneviaCefResourceHandler resourceHandler, CefRequest request, Uri url, ref Stream responseStream, ref long responseLength, ref string redirectUrl)
        {
            if (url.Segments.Length < 3)
            {
                return true;
            }

            // For "/123/icon" the segment "123/" loses its trailing slash, giving
            // "DockIcon_123_64_Over.png" as the first name tried.
            string gameClassId = url.Segments[1].Remove(url.Segments[1].Length - 1);

            string path = Path.Combine(System.IO.Path.Combine(HelperCommonConfiguration.IxneviaAppDataFolder, "DockIconsCache"), "DockIcon_" + gameClassId + "_64_Over.png");
            if (!File.Exists(path))
            {
                path = Path.Combine(System.IO.Path.Combine(HelperCommonConfiguration.IxneviaAppDataFolder, "DockIconsCache"), "DockIcon_" + gameClassId + "_Over.bmp");
            }

            resourceHandler.MimeType = "image/png";

            responseStream = !File.Exists(path) ? (Stream)new MemoryStream(Resources.DefaultGameIcon) : File.OpenRead(path);

            return true;
        }
    }
}
