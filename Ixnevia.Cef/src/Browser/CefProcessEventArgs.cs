/*
 * Carries details of a launched CEF child process to subscribers of
 * IxneviaCefBrowserProcessHandler.BrowserProcessLaunched.
 */
using System;

namespace Ixnevia.Cef.Browser
{
    public class CefProcessEventArgs : EventArgs
    {
        /// <summary>
        /// OnBrowserProcessLaunched casts CefBrowserProcessType straight to this enum by number, so
        /// these values must keep the same numbers as that type.
        /// </summary>
        public enum ProcessType
        {
            Unknown = 1,
            Browser = 2,
            Renderer = 3,
            Plugin = 4,
            Worker = 5,
            Utility = 6,
            Zygote = 7,
            SandboxHelper = 8,
            GPU = 9,
            PPAIPPlugin = 10,
            PPAIPbroke = 11,
            Invalid = 12
        }

        public ProcessType Type { get; set; }
        public string Name { get; set; }
        public string MatricName { get; set; }
        public int PID { get; set; }
 
        public string HostBrowserUrl { get; set; }
        public bool IsSubFrame { get; set; }
        public string RendereSite { get; set; }
    }
}
