/*
 * Handles ts3server links by launching TeamSpeak on the UI thread and aborting the response.
 * RunTS3ServerUrl ignores other schemes and runs the launch synchronously through the dispatcher.
 * Its result reports whether the overlay was in the foreground, not whether the launch worked.
 */
namespace IxneVia.Client.Core.Web.CEF
{
    using System;
    using System.Windows;
    using Ixnevia.Cef.Browser.Handlers;
    using IxneVia.Client.BL;
    using Xilium.CefGlue;
    using ViewModels;

    internal class IxneviaTeamSpeak3SchemeHandler : CefResourceHandlerBase
    {
        protected override void GetResponseHeaders(CefResponse response, out long responseLength, out string i_RedirectUrl)
        {
            responseLength = -1;
            i_RedirectUrl = null;
            response.Error = CefErrorCode.Aborted;
        }

        protected override bool Open(CefRequest request, out bool handleRequest, CefCallback callback)
        {
            handleRequest = true;

            // callback.Continue runs only when the overlay was in the foreground; otherwise Open
            // still returns true without it.
            if (RunTS3ServerUrl(request.Url))
            {
                callback.Continue();
            }


            return true;
        }

        internal static bool RunTS3ServerUrl(string i_Url)
        {
            
                // An unparsable URL throws here, outside the try block, so the exception reaches
                // Open's caller.
                var uri = new Uri(i_Url);

                if (!uri.Scheme.Equals("ts3server", StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
                bool Success = false;
                try
                {
             
                    // Invoke blocks until the delegate returns on the UI thread; any exception,
                    // including a failed cast, leaves Success false.
                    Success = (bool)Application.Current.Dispatcher.Invoke(
              new Func<string, bool>(testForInGameAndLaunch), uri.ToString());

                }
                catch
                {
                }

                return Success;
        }

        private static bool testForInGameAndLaunch(string i_ServerURI)
        {
            // TeamSpeak is launched before the foreground check, so it starts whether or not its
            // window is shown.
            LoginSession.Instance.TeamSpeakService.LaunchTeamSpeakProcess(true,i_ServerURI);
            var inForeground = LoginSession.Instance.OverlayService.Model.InForeground;

            if (inForeground)
            {
                WindowsManager.Instance.ShowTeamSpeakWindow();
            }
            return inForeground;

        }

    }
}
