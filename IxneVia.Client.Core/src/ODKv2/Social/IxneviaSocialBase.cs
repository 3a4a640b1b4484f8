/*
 * Connects a web app's JavaScript share, login and logout calls to a social share service. It
 * checks each share request, turns the file to share into a full local path and builds service
 * share parameters whose callbacks relay results and progress back to the script. The constructor
 * subscribes to the service's login and logout events and to remote configuration updates, and
 * Dispose removes those subscriptions. The service's disabled flag is recomputed from the general
 * remote configuration each time it changes. Cancellation goes through the singleton request
 * manager, keyed by this app's UID together with the share id.
 */
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.ODKv2;
using IxneVia.BL.Interfaces.Services;
using IxneVia.Client.BL;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using IxneVia.Client.CommonUtils.Utils;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.Core.RemoteConfiguration;
using IxneVia.Client.Core.Windows;
using Ixnevia.Cef.Browser.Views;
using Ixnevia.Extensions;
using static Ixnevia.Social.Common.ApiStatus;
using Ixnevia.Social.Common.Service;
using Ixnevia.Social.Common.Share;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace IxneVia.Client.Core.ODKv2.Social
{
    public abstract class IxneviaSocialBase : ODKv2APILocalHelper
    {
        public IxneviaSocialBase(IWebBrowser browserView, IExtension extension, ODKv2APILocalHelper parent, ShareServiceBase service)
            : base(browserView, extension, parent)
        {
            _service = service;
            // Login and logout on the service reach the script as the onLoginStateChanged event,
            // through the handlers at the end of the class.
            _service.OnUserLoggedIn += Service_UserLoggedIn;
            _service.OnUserLoggedOut += Service_UserLoggedOut;

            RemoteConfiguration.RemoteConfiguration.ConfigurationsUpdated += UpdateDisabledStatus;
            // Called once here so the disabled flag matches the current configuration before the
            // first update event arrives.
            UpdateDisabledStatus();

            // The manager is a process-wide singleton, so requests from every helper share one
            // table of in-flight requests.
            _shareManager = SocialRequestManager.Instance;
        }        

        /// <summary>
        /// Removes the same three handlers the constructor added; the static configuration event
        /// would otherwise keep this instance reachable and keep calling it.
        /// </summary>
        public override void Dispose()
        {
            _service.OnUserLoggedIn -= Service_UserLoggedIn;
            _service.OnUserLoggedOut -= Service_UserLoggedOut;
            RemoteConfiguration.RemoteConfiguration.ConfigurationsUpdated -= UpdateDisabledStatus;
            base.Dispose();
        }

        /// <summary>
        /// Starts with an empty delegate, so raising it needs no null check.
        /// </summary>
        public event EventHandler onLoginStateChanged = delegate { };

        public void performUserLogin() => _service.PerformUserLogin();

        /// <summary>
        /// A disabled service is reported before any logout is tried; a false return from Logout
        /// becomes the generic "unknown" error.
        /// </summary>
        public void performLogout(ODKv2API.JSFunctionDescriptor callback)
        {
            if (_service.IsDisabled)
            {
                callback?.Invoke(ODKv2API.JSFunctionDescriptor.CreateBackwardsCompatibleErrorResponse("service disabled"));
                return;
            }

            if (!_service.Logout())
            {
                callback?.Invoke(ODKv2API.JSFunctionDescriptor.CreateBackwardsCompatibleErrorResponse("unknown"));
                return;
            }

            callback?.Invoke(new { success = true, error = "success" });
        }

        /// <summary>
        /// Only checks and prepares the request: on success it returns true and leaves
        /// shareParams.file holding the resolved full path. On failure the result callback has
        /// already been told, either here or inside GetSharedFilePath, and the progress callback is
        /// cancelled so it is not kept waiting.
        /// </summary>
        public virtual bool shareEx(ODKv2API.SocialShareParameters shareParams, ODKv2API.JSFunctionDescriptor<ODKv2API.SocialShareResult> resultCallback,
            ODKv2API.JSFunctionDescriptor<ODKv2API.SocialShareProgress> progressCallback)
        {
            if (string.IsNullOrEmpty(shareParams?.id))
            {
                resultCallback?.Invoke(new ODKv2API.SocialShareResult() { Success = false, Error = $"Share ID must be provided" });
                progressCallback?.Cancel();
                return false;
            }

            var filePath = GetSharedFilePath(shareParams, resultCallback);
            if (string.IsNullOrEmpty(filePath))
            {
                progressCallback?.Cancel();
                return false;
            }

            // Overwrites the caller's value so later steps, such as ToShareParams, see the full
            // local path.
            shareParams.file = filePath;
            return true;
        }


        /// <summary>
        /// The manager combines the id with this app's UID, so an app can only cancel its own
        /// requests; an id whose request has already finished is reported as not found, because the
        /// manager removes entries on completion.
        /// </summary>
        public void cancelShare(string id, ODKv2API.JSFunctionDescriptor<ODKv2API.JSFunctionBaseResult> callback)
        {
            if (string.IsNullOrEmpty(id))
            {
                callback?.Invoke(new ODKv2API.SocialShareResult() { Success = false, Error = $"Share ID must be provided" });
                return;
            }

            if (_shareManager == null)
            {
                callback?.Invoke(new ODKv2API.JSFunctionBaseResult() { Success = false, Error = $"Could not process request" });
                return;
            }

            if (!_shareManager.Cancel(UID, id))
            {
                callback?.Invoke(new ODKv2API.JSFunctionBaseResult() { Success = false, Error = $"Could not find ID {id}" });
                return;
            }
            callback?.Invoke(new ODKv2API.JSFunctionBaseResult() { Success = true });
        }

        private void UpdateDisabledStatus()
        {
            var config = RemoteConfiguration.RemoteConfiguration.GetGeneralConfig();
            if (config != null)
            {
                // A null list counts as not disabled, while a null configuration leaves the
                // previous flag as it was.
                _service.IsDisabled = config.disabled_social_services?.Contains(Name) ?? false;
            }
        }

        protected string GetSharedFilePath(ODKv2API.SocialShareParameters shareParams, ODKv2API.JSFunctionDescriptor callback)
        {
            try
            {
                if (string.IsNullOrEmpty(shareParams?.file))
                {
                    // Sends a missing file into the catch below, so it is reported the same way as
                    // a path that cannot be parsed.
                    throw new ArgumentNullException();
                }

                // sometimes same ODK gets a full file url file:// and sometimes just a path, so that's why we are checking if there is an url start and parse full path
                string fullFilePath = null;

                if (shareParams.file.StartsWith("file://"))
                {
                    // LocalPath also unescapes percent-encoding, so "%20" becomes a space.
                    fullFilePath = new Uri(shareParams.file).LocalPath;
                }
                else if (shareParams.file.StartsWith("ixnevia://media/"))
                {
                    fullFilePath = IxneviaVideos.GetMediaFilePathFromIxneviaMediaUrl(shareParams.file);
                }
                else
                {
                    fullFilePath = shareParams.file;
                }

                var fileInfo = new System.IO.FileInfo(fullFilePath);
                return fileInfo.FullName;
            }
            catch (Exception ex)
            {
                if (shareParams != null)
                    _logger.LogErrorEx($"Failed to parse file {shareParams.file}", ex);
                else
                    _logger.LogErrorEx($"Share parameters not provided", ex);
                callback?.Invoke(new ODKv2API.SocialShareResult() { Success = false, Error = Error.UnknownError.ToString() });

                // Uses game id 0 when the parameters themselves are missing.
                SendFailAnalytic(Error.UnknownError, shareParams?.gameClassId ?? 0, UID);

                return null;
            }
        }
                
        /// <summary>
        /// Dereferences shareParams directly, so it expects the object already checked by shareEx.
        /// Asset is null when no file is given, WaitForFinish is always true, and a missing
        /// useIxneviaNotifications value becomes false.
        /// </summary>
        protected virtual T ToShareParams<T>(ODKv2API.SocialShareParameters shareParams, ODKv2API.JSFunctionDescriptor<ODKv2API.SocialShareResult> resultCallback, ODKv2API.JSFunctionDescriptor<ODKv2API.SocialShareProgress> progressCallback)
            where T : CommonShareParams, new()
        {
            return new T()
            {
                Asset = !string.IsNullOrEmpty(shareParams.file) ? new System.IO.FileInfo(shareParams.file) : null,
                ID = shareParams.id,
                RequestingAppUID = UID,

                Trimming = shareParams.trimming == null ? null : new Ixnevia.Video.VideoCompositionSegment()
                {
                    startTime = shareParams.trimming.startTime,
                    endTime = shareParams.trimming.endTime
                },
                GameClassId = shareParams.gameClassId,
                GameTitle = shareParams.gameTitle,
                Events = shareParams.tags,
                Metadata = shareParams.metadata,
                WaitForFinish = true,
                UseIxneviaNotifications = shareParams.useIxneviaNotifications.GetValueOrDefault(),               
                Callbacks = new SocialCallbackWrapper(resultCallback, progressCallback)
            };
        }

        /// <summary>
        /// Counts the failure under this service's social network, with the error name and app id
        /// as properties and the game id as an override.
        /// </summary>
        protected void SendFailAnalytic(Error error, int gameId, string appId)
        {
            LoginSession.Instance.IxneviaService.SendAnalyticsCounterAsync(eIxneviaAnalytics.SDKIxneviaServicesSocialShareStatus, (int)_service.SocialNetwork, new Dictionary<string, string> { { "error", error.ToString() }, { "appId", appId } },
                new AnalyticsCounterOverrides()
                {
                    gameId = gameId
                });
        }

        private void Service_UserLoggedOut()
        {
            InvokeEvent("onLoginStateChanged", new { loginState = "disconnected" });
        }

        private void Service_UserLoggedIn()
        {
            InvokeEvent("onLoginStateChanged", new { loginState = "connected" });
        }

        protected static readonly ILogger _logger = LogHelper.GetLogger();
        protected readonly ShareServiceBase _service;
        protected readonly SocialRequestManager _shareManager;
    }

    /// <summary>
    /// Adapts the two JavaScript callbacks to the share and upload callback interfaces, so one
    /// wrapper serves both the share and upload paths.
    /// </summary>
    class SocialCallbackWrapper : IShareCallbacks, Ixnevia.Video.IUploadCallbacks
    {
        private readonly ODKv2API.JSFunctionDescriptor<ODKv2API.SocialShareResult> _resultCallback;
        private readonly ODKv2API.JSFunctionDescriptor<ODKv2API.SocialShareProgress> _progressCallback;

        public SocialCallbackWrapper(ODKv2API.JSFunctionDescriptor<ODKv2API.SocialShareResult> resultCallback, ODKv2API.JSFunctionDescriptor<ODKv2API.SocialShareProgress> progressCallback)
        {
            _resultCallback = resultCallback;
            _progressCallback = progressCallback;
            if (_progressCallback != null)
                _progressCallback.KeepAlive = true;
        }

        public void OnProgress(IShareProgressCallback args)
        {
            _progressCallback?.Invoke(args);
        }

        public void OnResult(IShareResultCallback args)
        {
            _resultCallback?.Invoke(args);
            // The result goes out first, then the progress callback is released, because no
            // progress can follow a result.
            _progressCallback?.Cancel();
        }
    }
}
