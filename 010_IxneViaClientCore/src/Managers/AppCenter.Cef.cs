using System;
using Ixnevia.Cef;
using IxneVia.BL.Interfaces.OWCommandLine;
using IxneVia.Client.Core.Properties;
using IxneVia.Client.Core.Web.CEF;

namespace IxneVia.Client.Core.Managers
{
    /// <summary>
    /// The browser engine: CEF with the client's browser application (IxneviaBrowserApp); its
    /// developer tools listen on the command line's port, else on the one in the settings.
    /// </summary>
    public partial class AppCenter
    {
        static partial void initializeBrowser()
        {
            try
            {
                int remoteDebuggingPort = IxneviaCommandLine.ForCurrentProcess.OverrideDevToolsPort ?? Settings.Default.CefRemoteDebuggingPort;
                CefInit.InitalizeCef(remoteDebuggingPort, i_CefBrowser: new IxneviaBrowserApp());
            }
            catch (Exception ex)
            {
                throw new CEFInitException(ex);
            }
        }
    }
}
