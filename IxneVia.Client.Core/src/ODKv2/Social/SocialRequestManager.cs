/*
 * Tracks share and video upload requests that are in progress, so each can be cancelled by its id
 * or all at once when the requesting app closes. Each request is stored under a key built from the
 * app's UID and the request id, mapped to its CancellationTokenSource, and every access to that
 * dictionary holds a lock on it. Share and Upload register the request, await the service work,
 * report the outcome through the request's callbacks and remove the entry in a finally block, so
 * the id can be used again once its request ends. Progress events from share services are
 * forwarded to the matching request's progress callback, and failures are also sent as analytics
 * counters.
 */
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.Games;
using IxneVia.BL.Interfaces.ODKv2;
using IxneVia.BL.Interfaces.Services;
using IxneVia.Client.BL;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using IxneVia.Client.CommonUtils.Utils;
using IxneVia.Client.Core.Managers;
using Ixnevia.Extensions;
using static Ixnevia.Social.Common.ApiStatus;
using Ixnevia.Social.Common.Share;
using Ixnevia.Video;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace IxneVia.Client.Core.ODKv2.Social
{
    public sealed class SocialRequestManager
    {
        private readonly Dictionary<string, CancellationTokenSource> _requests;

        private static readonly ILogger _logger = LogHelper.GetLogger();

        /// <summary>
        /// Created on the first read of Instance, which is also when the WebAppClosed subscription
        /// is made.
        /// </summary>
        private static readonly Lazy<SocialRequestManager> _instance  = new Lazy<SocialRequestManager>(() =>
            new SocialRequestManager(AppCenter.Instance.ExtensionsService));

        public static SocialRequestManager Instance => _instance.Value;

        private SocialRequestManager(IExtensionsService extensionsService)
        {
            _requests = new Dictionary<string,CancellationTokenSource>();
            extensionsService.WebAppClosed += AppClosed;
        }

        /// <summary>
        /// Returns false, without any callback, when the service does not support this parameter
        /// type, and returns false after reporting a duplicate. Otherwise it awaits the whole share
        /// and returns true even if the share was cancelled or the service failed, since those
        /// outcomes reach the script through the callbacks.
        /// </summary>
        public async Task<bool> Share<T>(ShareServiceBase service, T shareParams) where T : CommonShareParams
        {
            if (!service.SupportsShareParamType<T>(shareParams))
            {
                return false;
            }

            var id = shareParams.ID;
            var internalID = ToInternalID(shareParams.RequestingAppUID, id);
            try
            {
                var cts = new CancellationTokenSource();
                lock(_requests)
                {                                        
                    // Keys include the app UID, so two apps may use the same share id at the same
                    // time.
                    if (_requests.ContainsKey(internalID))
                    {
                        _logger.LogError($"[SocialRequest] Tried to add duplicate share {id}");
                        shareParams.Callbacks?.OnResult(new ODKv2API.SocialShareResult() 
                        { 
                            Success = false, 
                            Error = $"Tried to add duplicate share {id}" 
                        });
                        return false;
                    }
                    _requests.Add(internalID, cts);
                }

                try
                {
                    await PerformShare(service, shareParams, cts.Token);
                }
                catch (OperationCanceledException)
                {
                    // PerformShare rethrows cancellation, and it becomes this "Share cancelled"
                    // result.
                    shareParams.Callbacks.OnResult(new ODKv2API.SocialShareResult()
                    {
                        Success = false,
                        Error = $"Share cancelled"
                    });
                }                
                finally
                {                    
                    // The entry is removed on every exit path, so a later Cancel with this id
                    // returns false.
                    cts.Dispose();
                    lock (_requests)
                    {
                        _requests.Remove(internalID);
                    }
                }

            }
            catch (Exception e)
            {
                // Catches anything else thrown while registering or reporting, such as an
                // exception from a result callback, and logs the serialized parameters.
                _logger.LogErrorEx($"Failed to add share request {id}: {JsonUtils.Serialize(shareParams)}", e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same register, await, report and remove sequence as Share, but keyed by AppID, run by
        /// the video upload service and without a parameter-type check.
        /// </summary>
        public async Task<bool> Upload(UploadVideoParams vidParams)
        {
            var id = vidParams.ID;
            var internalID = ToInternalID(vidParams.AppID, id);
            try
            {
                var cts = new CancellationTokenSource();
                lock (_requests)
                {
                    if (_requests.ContainsKey(internalID))
                    {
                        vidParams.Callbacks?.OnResult(new ODKv2API.SocialShareResult()
                        {
                            Success = false,
                            Error = $"Tried to add duplicate upload {id}"
                        });
                        return false;
                    }
                    _requests.Add(internalID, cts);
                }

                try
                {
                    await PerformUpload(vidParams, cts.Token);
                }
                catch (OperationCanceledException)
                {
                    vidParams.Callbacks?.OnResult(new ODKv2API.SocialShareResult()
                    {
                        Success = false,
                        Error = $"Upload cancelled"
                    });
                }
                finally
                {
                    cts.Dispose();
                    lock (_requests)
                    {
                        _requests.Remove(internalID);
                    }
                }

            }
            catch (Exception e)
            {
                _logger.LogErrorEx($"Failed to add share request {id}: {JsonUtils.Serialize(vidParams)}", e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only signals the token; the entry stays in the table until the awaiting Share or Upload
        /// call removes it. Calling it again on the same id still returns true.
        /// </summary>
        public bool Cancel(string appUID, string id)
        {
            var internalID = ToInternalID(appUID, id);
            lock (_requests)
            {
                if (!_requests.ContainsKey(internalID))
                    return false;

                _requests[internalID].Cancel();
            }
            return true;
        }

        /// <summary>
        /// For example, UID "app1" and id "42" give "app1_42".
        /// </summary>
        private static string ToInternalID(string uid, string id) => $"{uid}_{id}";

        private async Task PerformShare(ShareServiceBase service, CommonShareParams shareParams, CancellationToken token)
        {
            try
            {

                // Subscribed only while this call runs and removed in the finally block.
                service.OnShareProgress += Service_OnShareProgress;


                ShareResult res = await service.Share(shareParams, token);

                // If cancellation was requested while the service was finishing, the service's
                // result is dropped and the request is reported as cancelled.
                token.ThrowIfCancellationRequested();
                if (!res.Status.Success)
                {
                    shareParams.Callbacks.OnResult(new ODKv2API.SocialShareResult()
                    {
                        Success = false,
                        Error = res.Status.ErrorCode.ToString()
                    });
                    SendFailAnalytic(service.SocialNetwork, eIxneviaAnalytics.SDKIxneviaServicesSocialShareStatus, shareParams.GameClassId, shareParams.RequestingAppUID, res.Status.ErrorCode.ToString());
                }
                else
                {
                    shareParams.Callbacks.OnResult(new ODKv2API.SocialShareResult()
                    {
                        Success = true,
                        Url = res.Url,
                    });
                }                 
            }
            catch (OperationCanceledException e)
            {
                throw e;
            }
            catch (Exception e) when (true)
            {
                // Any other failure is reported as UnknownError and not rethrown, so Share still
                // returns true.
                _logger.LogErrorEx($"{service.ServiceName} share unknownError error", e);

                SendFailAnalytic(service.SocialNetwork, eIxneviaAnalytics.SDKIxneviaServicesSocialShareStatus, shareParams.GameClassId, shareParams.RequestingAppUID, Error.UnknownError.ToString());
                shareParams.Callbacks.OnResult(new ODKv2API.SocialShareResult()
                {
                    Success = false,
                    Error = Error.UnknownError.ToString()
                });
            }
            finally
            {
                service.OnShareProgress -= Service_OnShareProgress;
            }
        }

        private async Task PerformUpload(UploadVideoParams vidParams, CancellationToken token)
        {
            try
            {
                // Cancellation is reported only if the upload service throws
                // OperationCanceledException; a result it returns is reported as given.
                var res = await VideoServiceProvider.Instance.UploadService.Upload(vidParams, token);

                if (!res.Status.Success)
                {
                    vidParams.Callbacks?.OnResult(new ODKv2API.SocialShareResult()
                    {
                        Success = false,
                        Error = res.Status.ErrorCode.ToString()
                    });
                    // Uploads carry no social network, so 0 is passed, along with game id 0.
                    SendFailAnalytic(0, eIxneviaAnalytics.SDKIxneviaServicesVideoUploadStatus, 0, vidParams.AppID, res.Status.ErrorCode.ToString());
                }
                else
                {
                    vidParams.Callbacks?.OnResult(new ODKv2API.SocialShareResult()
                    {
                        Success = true,
                        Url = res.Url,
                    });
                }
            }
            catch (OperationCanceledException e)
            {
                throw e;
            }
            catch (Exception e) when (true)
            {
                _logger.LogErrorEx("Video upload unknownError error", e);

                SendFailAnalytic(0, eIxneviaAnalytics.SDKIxneviaServicesVideoUploadStatus, null, vidParams.AppID, Error.UnknownError.ToString());
                vidParams.Callbacks?.OnResult(new ODKv2API.SocialShareResult()
                {
                    Success = false,
                    Error = Error.UnknownError.ToString()
                });
            }
        }

        /// <summary>
        /// Events whose context is not a ShareHandlerBase are ignored. The request is found from
        /// the event's own context, and progress is always reported with Success true.
        /// </summary>
        private void Service_OnShareProgress(object sender, IxneVia.BL.Interfaces.EventArgs.Social.ShareProgressEventArgs e)
        {
            var ctx = e.ShareContext as ShareHandlerBase;
            ctx?.ShareParams?.Callbacks?.OnProgress(new ODKv2API.SocialShareProgress
            {
                Success = true,
                ID = ctx.ShareParams.ID,
                State = e.State,
                Progress = e.Progress
            });

        }

        /// <summary>
        /// Keys begin with the app's UID, so a prefix match selects that app's requests. They are
        /// only cancelled here; the awaiting Share and Upload calls report the cancellation and
        /// remove the entries.
        /// </summary>
        private void AppClosed(object sender, ExtensionWebAppClosedEventArgs e)
        {
            var requestIDsToCancel = new List<string>();
            lock (_requests)
            {
                _requests?.Keys?.ForEach((key) =>
                {
                    if (key.StartsWith(e.UID))
                    {
                            requestIDsToCancel.Add(key);
                    }
                });

                requestIDsToCancel.ForEach((key) =>
                {
                    _requests[key]?.Cancel();
                });
            }
        }

        /// <summary>
        /// A null gameClassId is passed through unchanged as the override value.
        /// </summary>
        private void SendFailAnalytic(eSocialNetwork socialNetwork, eIxneviaAnalytics analytic, int? gameClassId, string appId, string error)
        {
            LoginSession.Instance.IxneviaService.SendAnalyticsCounterAsync(analytic, (int)socialNetwork, new Dictionary<string, string> { { "error", error }, { "appId", appId } },
                new AnalyticsCounterOverrides()
                {
                    gameId = gameClassId
                });
        }
    }
}
