/*
 * Sets and clears the static URL and display name that the browser process handler reads when it
 * starts the next child processes, and builds the browser-side app that hands extra command-line
 * parameters to that handler. Disposing the tracker sets both values back to null.
 */
using System;
using Xilium.CefGlue;
using Ixnevia.Cef.Common;
using OWCL = IxneVia.BL.Interfaces.OWCommandLine.IxneviaCommandLine;

namespace Ixnevia.Cef.Browser
{
    public class BrowserProcesURLTracker : IDisposable
    {
        public BrowserProcesURLTracker(string url, string displayName)
        {
            IxneviaCefBrowserProcessHandler.PendingBrowserURL = url;
            IxneviaCefBrowserProcessHandler.LastBrowserDisplayName = displayName;
        }

        public void Dispose()
        {
            IxneviaCefBrowserProcessHandler.PendingBrowserURL = null;
            IxneviaCefBrowserProcessHandler.LastBrowserDisplayName = null;
        }
    }

    public class IxneviaBrowserCefApp : IxneviaCefApp
    {
        public IxneviaBrowserCefApp(string[] extraParameters = null) : base(extraParameters)
        {
            GetOWCefBrowserProcessHandler.ExtraParameters = extraParameters;
        }

        /// <summary>
        /// GetBrowserProcessHandler creates the handler on first use, so the constructor's call
        /// creates the instance whose ExtraParameters OnBeforeCommandLineProcessing later reads.
        /// </summary>
        private IxneviaCefBrowserProcessHandler GetOWCefBrowserProcessHandler => (IxneviaCefBrowserProcessHandler)GetBrowserProcessHandler();
    }
}
