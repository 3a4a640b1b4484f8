/*
 * Handles the capture command for one fixed extension id. After checking that the extension is
 * installed and enabled, it either toggles video recording or takes a screenshot, depending on the
 * parameters. The result callback is handed to the media manager, so the reply comes from the
 * recording or capture code.
 */
using Newtonsoft.Json.Linq;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Managers;
using System;
using System.Drawing.Imaging;
using System.Linq;

namespace IxneVia.Client.Core.Remote.Commands
{
    /*
     * Workaround for now, specific command to the VideoRecorder
     */
    class VideoRecorderCommand : Command
    {
        public VideoRecorderCommand() : base("lnhebboianabbebhnpoodokcdcnmikacoeijpjfe", "capture", "start video capture or take screenshot")
        {
        }        

        public override void Execute(Ixnevia.RemoteController.Interfaces.IRemoteController sender, Newtonsoft.Json.Linq.JObject command, Newtonsoft.Json.Linq.JArray parameters, System.Action<bool, object> result)
        {
            try
            {
                var data = LoginSession.Instance.ExtensionDataManager.GetExtension(ExtensionId);
                if (data == null || !data.IsEnabled || !data.IsInstalled)
                {
                    result(false, kResultNotInstalled);
                    return;
                }

                // Null parameters, or any parameter equal to "video", toggle recording. Video is
                // tested first, so ["video", "screenshot"] toggles recording and takes no
                // screenshot.
                if (parameters == null || parameters.Values().Contains("video"))
                {
                    LoginSession.Instance.MediaManager.ToggleVideoRecording(result);
                }
                else if (parameters.Values().Contains("screenshot"))
                {
                    LoginSession.Instance.MediaManager.ScreenshotCapturerObj.CaptureScreenShot(eScreenshotCaptureOrigin.RemoteCommand, null, null, null, (r, p) =>
                    {
                        result(r, p);
                    });
                }
                else
                {
                    // Parameters that name neither action, including an empty array, fail here.
                    result(false, "Invalided parameters");

                }
            }
            catch (Exception e)
            {
                if (result != null)
                {
                    result(false, "Unknown error: " + e.ToString());
                }
            }
        }
    }
}
