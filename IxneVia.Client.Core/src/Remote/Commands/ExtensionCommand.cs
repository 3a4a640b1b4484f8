/*
 * Runs a remote command that belongs to an extension web app. It checks the extension's stored
 * install state and its live instance. It then either tells the running app to execute the command
 * or launches the app with the command id as a launch parameter. Each path, including a thrown
 * exception, ends with a call to the result callback.
 */
using System;
using IxneVia.Client.Core.Managers;
using Ixnevia.RemoteController.Interfaces;
using Newtonsoft.Json.Linq;
using IxneVia.Client.BL;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.CommonUtils.Logging;
using Ixnevia.Extensions;
using IxneVia.Client.Core.ODKv2;

namespace IxneVia.Client.Core.Remote.Commands
{
    public class ExtensionCommand : Command
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);
        public ExtensionCommand(string extensionId, string id, string desc, CommandAction action = null) : base(extensionId, id, desc, action)
        {
        }

        public override void Execute(IRemoteController sender, JObject command, JArray parameters, Action<bool, object> result)
        {
            try
            {
                s_Logger.LogInfo(string.Format("Execute remote command for [{0}]: {1}", this.ExtensionId, this.Id));

                var data = LoginSession.Instance.ExtensionDataManager.GetExtension(this.ExtensionId);
                ExtensionWebApp app = AppCenter.Instance.ExtensionManager.GetExtension(this.ExtensionId) as ExtensionWebApp;
                
                // Both the stored extension data and the app instance from the extension manager
                // must exist, and the data must be enabled and installed. Missing data, a missing
                // instance or an instance that is not an ExtensionWebApp all report not_installed.
                if (data == null || app == null || !data.IsEnabled || !data.IsInstalled)
                {
                    result(false, kResultNotInstalled);
                    return;
                }
                else if (app.IsRunning)
                {
                    app.NotifyExceuteRemoteCommand(Id);
                    result(true, "requested from app");
                }
                else
                {
                    // The command id travels in the launch parameter as "command=" plus Id, so Id
                    // "record" gives "command=record". The reply only confirms that the launch was
                    // requested, not the command's outcome.
                    var launchParams = new LaunchAppParameters { Origin = LaunchAppParameters.OriginCaller.Remote, Parameter = "command=" + Id };
                    AppCenter.Instance.ExtensionManager.LaunchApp(ExtensionId, launchParams, true);
                    result(true, "launching app");
                }

            }
            catch (Exception e)
            {
                result(false, "Unknown error: " + e.ToString());
            }
        }
    }
}
