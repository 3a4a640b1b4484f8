/*
 * Serves an extension's icon image for URLs whose path names an extension and an icon kind. The
 * identifier is trimmed from the first path segment and its metadata is looked up through the
 * extension manager. The next segment picks the normal or gray icon. A found bitmap goes through
 * the inherited EnsureIcon step, and anything else gets the inherited error image.
 */
using System.Drawing;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.Core.Managers;
using Xilium.CefGlue;

namespace IxneVia.Client.Core.Web.CEF.Handlers.IxneviaResourceHandlers
{
    public class IxneviaExtensionResourcesResourceHandler : IxneviaResourcesResourceHandler
    {
        public override string Host => "extension-resources";

        public override bool Open(IxneviaCefResourceHandler resourceHandler, CefRequest request, System.Uri url, ref System.IO.Stream responseStream, ref long responseLength, ref string redirectUrl)
        {
            if (url.Segments.Length < 3)
            {
                return true;
            }

            // For "/ext1/icon" the segments are "/", "ext1/" and "icon", so dropping the last
            // character yields "ext1".
            string extensionUid = url.Segments[1].Substring(0, url.Segments[1].Length - 1);

            ExtensionData extensionData = AppCenter.Instance.ExtensionManager.GetExtension(extensionUid)?.ExtensionData as ExtensionData;
            Bitmap iconFile = null;
            if (extensionData != null)
            {
                // Matching ignores case but the segment is not trimmed, so "icon/" falls through
                // to the error image.
                switch (url.Segments[2].ToLowerInvariant())
                {
                    case "icon":
                        {
                            iconFile = extensionData.Metadata.Icon;
                            break;
                        }
                    case "icon_gray":
                        {
                            iconFile = extensionData.Metadata.IconGray;
                            break;
                        }
                }
            }

            if (iconFile == null)
            {
                ReadErrorImage(resourceHandler, request, ref responseStream);
            }
            else
            {
                iconFile = EnsureIcon(iconFile, resourceHandler, request, ref responseStream);
            }

            return true;
        }
    }
}
