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
            // Read before CEF starts: a corrupted configuration file is no CEF failure, and the
            // start's error box tells it apart (StartApplicationErrorMessageBox).
            int remoteDebuggingPort = IxneviaCommandLine.ForCurrentProcess.OverrideDevToolsPort ?? Settings.Default.CefRemoteDebuggingPort;
            try
            {
                CefInit.InitalizeCef(remoteDebuggingPort, i_CefBrowser: new IxneviaBrowserApp());
            }
            catch (Exception ex)
            {
                throw new CEFInitException(ex);
            }
        }
    }
}
