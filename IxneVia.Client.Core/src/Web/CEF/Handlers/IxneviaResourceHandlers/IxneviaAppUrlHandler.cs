/*
 * Turns an app-host URL into an app launch instead of a page load. The request is aborted first,
 * and the single path segment is handed to the extension manager as the app identifier. Every path
 * returns true.
 */
using System.IO;
using System.Linq;
using Ixnevia.Extensions;
using IxneVia.Client.Core.Managers;
using Xilium.CefGlue;

namespace IxneVia.Client.Core.Web.CEF.Handlers.IxneviaResourceHandlers
{
    /// <summary>
    /// Handles app:// urls of type app://[uid].
    /// </summary>
    internal class IxneviaAppUrlHandler : IIxneviaResourceHandler
    {
        public string Host
        {
            get
            {
                return "app";
            }
        }

        public bool Open(IxneviaCefResourceHandler resourceHandler, CefRequest request, System.Uri url, ref Stream responseStream, ref long responseLength, ref string redirectUrl)
        {
            resourceHandler.AbortRequest();

            // A path such as "/abc" splits into "/" and "abc", so any other count skips the
            // launch.
            if (url.Segments.Count() != 2)
            {
                return true;
            }

            LaunchAppParameters launchAppParameters = new LaunchAppParameters() { Origin = LaunchAppParameters.OriginCaller.ODK };

            AppCenter.Instance.ExtensionManager.LaunchApp(url.Segments[1], launchAppParameters, true);

            return true;
        }
    }
}
