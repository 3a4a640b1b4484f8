/*
 * Registers the built-in remote commands with a Controller, each as a plain Command whose lambda
 * does the work. The commands install a store extension, list installed extensions, report whether
 * one is installed or running, launch one, report the media recorder gallery window state and
 * describe the game currently played. Each lambda wraps its work in try/catch and reports
 * exceptions through the result callback with success false and the exception text, so they are
 * answered rather than thrown.
 */
using IxneVia.Client.BL;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.CommonUtils.Logging;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using Ixnevia.RemoteController.Interfaces;
using IxneVia.Client.Core.Managers;
using Ixnevia.Extensions;
using System.Drawing.Imaging;
using IxneVia.BL.Interfaces.Service;
using IxneVia.BL.Interfaces.Games;

namespace IxneVia.Client.Core.Remote.Commands
{
    sealed class IxneviaCommands
    {
        public const string kIxneviaExtensionId = "ixnevia";

        /// <summary>
        /// Registers every built-in command under the "ixnevia" extension id, so their unique ids
        /// are "ixnevia" plus the command name.
        /// </summary>
        internal static void Add(Controller controller)
        {
            // Intsall
            controller.AddCommand(new Command(kIxneviaExtensionId, "install-extension", "install app from store", (sender, command, parameters, resultAction) =>
            {
                try
                {
                    // The first parameter is taken as the store uid. An empty parameter array
                    // makes First throw, and the catch reports the failure.
                    var uid = (string)parameters.First();
                    AppCenter.Instance.ExtensionManager.DownloadAndInstallExtension(uid, AppType.StoreApp, (result, data, errorCode) =>
                    {
                        // The reply is sent only when the download-and-install callback fires, and
                        // it carries the error code rather than the downloaded data.
                        resultAction(result, errorCode);
                    });
                }
                catch (Exception e)
                {
                    resultAction(false, "install app error" + e.ToString());
                }
            }));

            // Get extensions list
            controller.AddCommand(new Command(kIxneviaExtensionId, "get-extensions", "return all available commands", (sender, command, parameters, resultAction) =>
            {
                try
                {
                    var exts = LoginSession.Instance.ExtensionDataManager.GetExtensions().ToList();
                    // When nothing matches, the reply is an empty array, still with success true.
                    var apps = new JArray();
                    if (exts != null)
                    {
                        // Only extensions that are installed, enabled and of the standalone or
                        // normal type are listed, each as an object with uid and name; other types
                        // are skipped without notice.
                        foreach (var ext in exts.Where(x => x.IsInstalled && x.IsEnabled))
                        {
                            if (ext.Type == ExtensionType.StandaloneExtension || ext.Type == ExtensionType.NormalExtension)
                            {
                                var obj = new JObject();
                                obj["uid"] = ext.UID;
                                obj["name"] = ext.BasicMetadata.Name;
                                apps.Add(obj);
                            }
                        }
                    }
                    resultAction(true, apps);
                }
                catch (Exception e)
                {
                    resultAction(false, "unknown error " + e.ToString());
                }
            }));

            // Is extension installed
            controller.AddCommand(new Command(kIxneviaExtensionId, "is-installed", "is extension installed", (sender, command, parameters, resultAction) =>
            {
                try
                {                    
                    // Values flattens the parameter array one level, so for a flat array like
                    // ["abc"] the extension id is "abc".
                    var id = (string)parameters.Values().First();
                    var ext = LoginSession.Instance.ExtensionDataManager.GetExtension(id);

                    // Installed if extension exists, is enabled, and installed
                    bool result = ext != null && ext.IsEnabled && ext.IsInstalled;
                    // Success is true whether or not the extension is installed; the answer is in
                    // the result field, e.g. {"result": false} for an unknown id.
                    resultAction(true, JObject.FromObject(new { result }));
                }
                catch (Exception e)
                {
                    resultAction(false, "unknown error " + e.ToString());
                }
            }));

            // Is extension running
            controller.AddCommand(new Command(kIxneviaExtensionId, "is-running", "is extension running", (sender, command, parameters, resultAction) =>
            {
                try
                {
                    var id = (string)parameters.Values().First();
                    var ext = LoginSession.Instance.ExtensionDataManager.GetExtension(id);
                    
                    // Installed if extension exists, is enabled, and installed
                    bool isInstalled = ext != null && ext.IsEnabled && ext.IsInstalled;
                    bool isRunning = false;
                    if (isInstalled)
                    {
                        // The running state comes from the live instance held by the extension
                        // manager, looked up by the stored UID. It is checked only for installed
                        // and enabled extensions; anything else reports false.
                        var extInstance = AppCenter.Instance.ExtensionManager.GetExtension(ext.UID);
                        if (extInstance != null)
                        {
                            isRunning = extInstance.IsRunning;
                        }
                    }
                    resultAction(true, JObject.FromObject(new { result = isRunning }));
                }
                catch (Exception e)
                {
                    resultAction(false, "unknown error " + e.ToString());
                }
            }));

            // Launch App
            controller.AddCommand(new Command(kIxneviaExtensionId, "launch-app", "launch extension", (sender, command, parameters, resultAction) =>
            {
                try
                {
                    var id = (string)parameters.Values().First();
                    // Unlike is-installed, this looks only at the extension manager's instance,
                    // not at the stored enabled and installed flags.
                    var app = AppCenter.Instance.ExtensionManager.GetExtension(id);
                    if (app == null)
                    {
                        resultAction(false, "extension not installed " + id);
                        return;
                    }
                    else if (app.IsRunning)
                    {
                        // An app that is already running counts as success and is not launched
                        // again.
                        resultAction(true, "extension already running " + id);
                        return;
                    }
                    
                    var launchAppParameter = new LaunchAppParameters { Origin = LaunchAppParameters.OriginCaller.Remote };
                    // Launches through ODKv2.Extension.Launch with Remote as the origin and no
                    // command parameter, not through ExtensionManager.LaunchApp as
                    // ExtensionCommand does.
                    ODKv2.Extension.Launch(id, launchAppParameter);
                    resultAction(true, new { });
                }
                catch (Exception e)
                {
                    resultAction(false, "unknown error " + e.ToString());
                }
            }));

            // Is Gallery Window Open
            controller.AddCommand(new Command(kIxneviaExtensionId, "is-gallery-window-open", "is media recorder galley window visible", (sender, command, parameters, resultAction) =>
            {
                try
                {
                    bool result = AppCenter.Instance.MediaRecorderManager.IsGalleryWindowVisible;
                    // Replies with an anonymous object holding result, not with a JObject as
                    // is-installed and is-running do.
                    resultAction(true, new { result });
                }
                catch (Exception e)
                {
                    resultAction(false, "unknown error " + e.ToString());
                }
            }));

            // Get running game info
            controller.AddCommand(new Command(kIxneviaExtensionId, "get-running-game", "get running game info", (sender, command, parameters, resultAction) =>
            {
                try
                {
                    GameInfo gameInfo = LoginSession.Instance.GamesManager.GetCurrentlyPlayedGame();

                    // With no game currently played, the reply still succeeds, with id 0 and an
                    // empty title.
                    resultAction(true, new 
                    {
                        id = gameInfo != null ? gameInfo.NativeID : 0,
                        title = gameInfo != null ? gameInfo.GameTitle : string.Empty,
                    });
                }
                catch (Exception e)
                {
                    resultAction(false, "unknown error " + e.ToString());
                }
            }));
        }
    }
}
