using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using IxneVia.Client.Core.Properties;
using Xilium.CefGlue;

namespace IxneVia.Client.Core.Web.CEF.Handlers.IxneviaResourceHandlers
{
    /// <summary>
    /// Base of the hosts that answer with an icon image: the icon is sent as PNG, and the default
    /// game icon stands in when there is none.
    /// </summary>
    public abstract class IxneviaResourcesResourceHandler : IIxneviaResourceHandler
    {
        public abstract string Host { get; }

        public abstract bool Open(IxneviaCefResourceHandler resourceHandler, CefRequest request, System.Uri url, ref Stream responseStream, ref long responseLength, ref string redirectUrl);

        protected static void ReadErrorImage(IxneviaCefResourceHandler resourceHandler, CefRequest request, ref Stream responseStream)
        {
            resourceHandler.MimeType = "image/png";
            responseStream = new MemoryStream(Resources.DefaultGameIcon);
        }

        /// <summary>
        /// Writes the icon as PNG into the response and returns it.
        /// </summary>
        protected static Bitmap EnsureIcon(Bitmap icon, IxneviaCefResourceHandler resourceHandler, CefRequest request, ref Stream responseStream)
        {
            var stream = new MemoryStream();
            icon.Save(stream, ImageFormat.Png);
            stream.Position = 0;
            resourceHandler.MimeType = "image/png";
            responseStream = stream;
            return icon;
        }
    }
}
