/*
 * Serves campaign requests from a scripting layer by combining a local campaigns repository, a
 * syncer and a short-lived server connection per call. Reads check the repository first and fall
 * back to the server. Successful server results are written back to the repository, so later calls
 * can be answered locally. Change and revoke events from the syncer are re-raised through this
 * class's own events, and SetCampaignExposed also raises CampaignChanged after a local update.
 * Analytics counters go through an optional server service and are skipped when it is null.
 */
using Newtonsoft.Json;
using IxneVia.BL.Interfaces.ODKv2.Campaigns;
using IxneVia.Client.BL.Managers.Campaigns.DTOs;
using IxneVia.Client.BL.Managers.Campaigns.Logic;
using IxneVia.Client.BL.Managers.Core;
using IxneVia.Client.BL.Managers.Games.Interfaces;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.IxneviaAPI.Enums;
using IxneVia.BL.Interfaces.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace IxneVia.Client.BL.Managers.Campaigns
{
    public class CampaignManager
    {
        #region Members
        /// <summary>
        /// Static, so one logger is shared by every manager instance.
        /// </summary>
        private static readonly ILogger _logger = LogHelper.GetLogger();
        /// <summary>
        /// Key passed to every repository call, the syncer and each server connection, so an
        /// instance only reads and writes the stored data for this one name.
        /// </summary>
        private readonly string _campaignName;
        private readonly CampaignSyncer _campaignSync;
        private readonly CampaignExtensionsManager _extensionManager;
        private readonly IIxneviaServerService _serverService;
        #endregion

        #region Events
        public event Action<Campaign> CampaignChanged;
        public event Action<Campaign> CampaignRevoked;
        #endregion

        #region CTOR
        public CampaignManager(
            string campaignName,
            IGamesManagerEmitter gamesManagerEmitter,
            ICoreServicesProvider serviceProvider,
            IIxneviaServerService serverService)
        {
            _campaignName = campaignName;
            _campaignSync = new CampaignSyncer(_campaignName);
            // Subscribing here means any change or revoke the syncer detects reaches this class's
            // subscribers through the forwarding handlers below.
            _campaignSync.CampaignChanged += OnCampaignChanged;
            _campaignSync.CampaignRevoked += OnCampaignRevoked;
            _extensionManager = new CampaignExtensionsManager(gamesManagerEmitter, serviceProvider);
            // May be null; every analytics call uses a null-conditional call, so a null service
            // turns analytics off instead of throwing.
            _serverService = serverService;
        }
        #endregion

        #region JSFunctions
        public async Task<ODKv2API.Internal.GetCampaignsResult> GetCampaigns(bool fetch = false)
        {
            // Syncs when the caller forces it or when no sync has run since startup. For example,
            // the first call with fetch false still syncs, and a second such call reads only the
            // repository.
            if (fetch || !_campaignSync.SyncedSinceStartup)
            {
                var syncResults = await _campaignSync.SyncCampaigns();
                if (!syncResults.Success)
                {
                    // A failed sync result is returned unchanged and the repository is not read.
                    return syncResults;
                }
            }

            // Only a failed read becomes DBFailure. A successful read that yields null info still
            // returns Success with null lists.
            if (!CampaignsRepository.GetAllCampaignsInfo(_campaignName, out var info))
            {
                return new ODKv2API.Internal.GetCampaignsResult
                {
                    Success = false,
                    Error = eCampaignsErrorType.DBFailure.ToString()
                };
            }

            return new ODKv2API.Internal.GetCampaignsResult
            {
                Success = true,
                Campaigns = info?.Campaigns,
                Referrals = info?.Referrals,
                Participating = info?.Participating
            };
        }

        /// <summary>
        /// Marks one stored campaign as exposed and saves the whole campaigns record back.
        /// </summary>
        public ODKv2API.JSFunctionBaseResult SetCampaignExposed(string campaignId)
        {
            if (!(CampaignsRepository.GetAllCampaignsInfo(_campaignName, out var info)))
            {
                _logger.LogError("SetCampaignExposed - Failed to get campaigns");
                return new ODKv2API.JSFunctionBaseResult()
                {
                    Success = false,
                    Error = "Failed to get campaigns",
                };
            }
            else if (info == null)
            {
                _logger.LogError("SetCampaignExposed: Campaigns info missing");
                return new ODKv2API.JSFunctionBaseResult()
                {
                    Success = false,
                    Error = "Campaigns info missing",
                };
            }

            // info.Campaigns is used without a null check, so a record with a null campaign list
            // throws here.
            if (!info.Campaigns.Exists(cmpn => cmpn.ID == campaignId))
            {
                _logger.LogError("SetCampaignExposed - Failed to find campaign with ID " + campaignId);
                return new ODKv2API.JSFunctionBaseResult()
                {
                    Success = false,
                    Error = "Campaign with ID " + campaignId + " not found"
                };
            }

            var campaign = info.Campaigns.Find(cmpn => cmpn.ID == campaignId);
            campaign.Exposed = true;
            // Subscribers are notified only when the save succeeds, but Success is returned either
            // way.
            if (CampaignsRepository.UpdateCampaignsInfo(_campaignName, info))
            {
                CampaignChanged?.Invoke(campaign);
            }

            return new ODKv2API.JSFunctionBaseResult()
            {
                Success = true
            };
        }

        /// <summary>
        /// Answers from a stored referral URL when one exists. Otherwise it asks the server, stores
        /// the private token, re-syncs and saves the new URL on the referral entry.
        /// </summary>
        public async Task<ODKv2API.Internal.GetReferralUrlResult> GetReferralUrl(string campaignID, object extra)
        {
            var localInfo = CampaignsRepository.GetAllCampaignsInfo(_campaignName, out var info);
            if (localInfo)
            {
                var localReferral = info?.Referrals?.FirstOrDefault(cmpn => cmpn.ID == campaignID);
                var localReferralUrl = localReferral?.ReferralUrl;
                // An entry with a null or empty URL counts as not cached, so the server is asked.
                if (!string.IsNullOrEmpty(localReferralUrl))
                {
                    _logger.LogInfo($"GetReferralUrl: Found local referral url {localReferralUrl} for campaign {campaignID}");
                    return new ODKv2API.Internal.GetReferralUrlResult
                    {
                        Success = true,
                        URL = localReferralUrl,
                        PrivateToken = localReferral.PrivateToken
                    };
                }
            }   

            // The connection is disposed when the method leaves the using block, on both the
            // failure and the success path.
            using (var server = new CampaignServerInterface(_campaignName))
            {
                var referralResult = await server.GetReferralUrl(campaignID, extra);
                if (!referralResult.Success)
                {
                    _logger.LogError($"GetReferralUrl: Server error: {referralResult.ErrorCode?.ToString()}");
                    return new ODKv2API.Internal.GetReferralUrlResult()
                    {
                        Success = false,
                        Error = referralResult.ErrorCode?.Description ?? eCampaignsErrorType.WebRequestFailure.ToString()
                    };
                }
                
                // The forced sync and URL caching run only if the private token was stored.
                // Otherwise the URL is returned but not cached.
                if (CampaignsRepository.AddPrivateCampaignToken(_campaignName, referralResult.Data?.PrivateToken))
                {
                    // This re-sync makes the stored referral list match the server before the URL
                    // is attached. A failed sync skips the caching silently.
                    var getCampaignResult = await GetCampaigns(fetch: true);
                    if (getCampaignResult.Success)
                    {
                        // Rebuilds info from the fresh sync result instead of reusing the earlier
                        // local read, so the saved record reflects the server's current state.
                        info = new CampaignsInfo
                        {
                            Campaigns = getCampaignResult.Campaigns,
                            Participating = getCampaignResult.Participating,
                            Referrals = getCampaignResult.Referrals
                        };
                        var referralCampaign = info.Referrals?.FirstOrDefault(cmpn => cmpn.ID == campaignID);
                        if (referralCampaign == null)
                        {
                            _logger.LogError($"GetReferralUrl: Failed to find campaign {campaignID}");
                        }
                        else
                        {
                            referralCampaign.ReferralUrl = referralResult.Data?.URL;
                            CampaignsRepository.UpdateCampaignsInfo(_campaignName, info);
                        }
                    }
                }

                // Sent whenever the server call succeeded, even if storing the token or the URL
                // failed. The public token comes from the server response.
                SendCampaignAnalytic(eIxneviaAnalytics.CampaignReferralRequested, campaignID, referralResult.Data?.PublicToken);
                // Values come straight from the server response, not from the repository, so they
                // are returned even when caching failed.
                return new ODKv2API.Internal.GetReferralUrlResult()
                {
                    Success = true,
                    PrivateToken = referralResult.Data?.PrivateToken,
                    URL = referralResult.Data?.URL
                };
            }
        }

        /// <summary>
        /// Reports completion to the server first. Local cleanup and analytics happen only after
        /// the server accepts it.
        /// </summary>
        public async Task<ODKv2API.JSFunctionBaseResult> SetCampaignParticipationComplete(string campaignID, string token, object extra)
        {
            using (var server = new CampaignServerInterface(_campaignName))
            {
                var participationResult = await server.SetCampaignParticipationComplete(campaignID, token, extra);
                if (!participationResult.Success)
                {
                    _logger.LogError("SetCampaignParticipationComplete: Server error: " + participationResult.ErrorCode?.ToString());
                    return new ODKv2API.JSFunctionBaseResult()
                    {
                        Success = false,
                        Error = participationResult.ErrorCode?.Description ?? eCampaignsErrorType.WebRequestFailure.ToString()
                    };
                }

                _logger.LogInfo($"SetCampaignParticipationComplete: Finished participation in campaign {campaignID} using token {token} and extra: {JsonConvert.SerializeObject(extra)}");

                // The results of both deletions are ignored, so Success is returned even if local
                // cleanup fails.
                CampaignsRepository.DeletePublicCampaignToken(_campaignName, token);
                CampaignsRepository.DeleteParticipatingCampaign(_campaignName, campaignID);
                // The token argument is sent as the "public" analytics value.
                SendCampaignAnalytic(eIxneviaAnalytics.CampaignParticipationCompleted, campaignID, token);
                return new ODKv2API.JSFunctionBaseResult() { Success = true };
            }
        }

        public async Task<ODKv2API.Internal.RedeemCampaignResult> GetRedeemCode(string campaignID, string token, object extra)
        {
            // Built once and reused in the info and error log lines. The extra object is
            // serialized to JSON for readability.
            var debugMessage = $"campaign {campaignID}, token {token}, extra {JsonConvert.SerializeObject(extra)}";
            var localInfo = CampaignsRepository.GetAllCampaignsInfo(_campaignName, out var info);
            if (localInfo)
            {
                // A stored Reward on the matching referral entry is treated as an already redeemed
                // code and returned without a server call.
                var localCode = info?.Referrals?.FirstOrDefault(cmpn => cmpn.ID == campaignID)?.Reward;
                    if (!string.IsNullOrEmpty(localCode))
                {
                    _logger.LogInfo($"GetRedeemCode: Found local redeem code {localCode} for {debugMessage}");
                    return new ODKv2API.Internal.RedeemCampaignResult()
                    {
                        Success = true,
                        Code = localCode
                    };
                }
            }

            using (var server = new CampaignServerInterface(_campaignName))
            {
                var redeemResult = await server.RedeemCampaign(campaignID, token, extra);
                if (!redeemResult.Success)
                {
                    // ErrorCode is read without a null check here, unlike the Error assignment
                    // below.
                    _logger.LogError($"GetRedeemCode: Error when trying to redeem {debugMessage}: {redeemResult.ErrorCode.ToString()}");
                    return new ODKv2API.Internal.RedeemCampaignResult()
                    {
                        Success = false,
                        Error = redeemResult.ErrorCode?.Description ?? eCampaignsErrorType.WebRequestFailure.ToString()
                    };
                }

                _logger.LogInfo($"GetRedeemCode: Successfully redeemed {debugMessage}");
                // info is null when the earlier read failed or returned nothing. The code is then
                // returned but not cached, so the next call goes to the server again.
                if (info != null)
                {
                    var referral = info.Referrals?.FirstOrDefault(cmpn => cmpn.ID == campaignID);
                    if (referral == null)
                    {
                        _logger.LogError($"GetRedeemCode: Failed to find campaign {campaignID}");
                    }
                    else
                    {
                        // Caching the code lets the local lookup above answer later calls for this
                        // campaign.
                        referral.Reward = redeemResult.Data?.Code;
                        CampaignsRepository.UpdateCampaignsInfo(_campaignName, info);
                    }
                }

                return new ODKv2API.Internal.RedeemCampaignResult()
                {
                    Success = true,
                    Code = redeemResult.Data?.Code
                };
            }
        }
        #endregion JSFunctions

        /// <summary>
        /// Stores a public token. The analytics counter is sent only if storing succeeded.
        /// </summary>
        public void AddPublicCampaignToken(string token, bool fromInstall = false)
        {
            if (!CampaignsRepository.AddPublicCampaignToken(_campaignName, token))
            {
                _logger.LogError("Failed to add public campaign token " + token);
                return;
            }
            
            _serverService?.SendAnalyticsCounterAsync(
                eIxneviaAnalytics.CampaignsPublicTokenAdded, 
                1, 
                new Dictionary<string, string>()
                {
                    { "public", token },
                    { "ixnevia_installed", fromInstall.ToString() }
                }
            );
        }
      
        #region Campaign Changes
        /// <summary>
        /// Forwards syncer events so callers subscribe to the manager and never to the syncer
        /// directly.
        /// </summary>
        private void OnCampaignChanged(Campaign campaign)
        {
            CampaignChanged?.Invoke(campaign);
        }

        private void OnCampaignRevoked(Campaign campaign)
        {
            CampaignRevoked?.Invoke(campaign);
        }
        #endregion

        /// <summary>
        /// Only the referral-requested and participation-completed analytics are sent, each as a
        /// counter of 1 with campaign_id and public fields. Any other value is logged and dropped.
        /// </summary>
        private void SendCampaignAnalytic(eIxneviaAnalytics analytic, string campaignID, string publicToken)
        {
            switch (analytic)
            {
                case eIxneviaAnalytics.CampaignReferralRequested:
                case eIxneviaAnalytics.CampaignParticipationCompleted:
                    _serverService?.SendAnalyticsCounterAsync(
                        analytic,
                        1,
                        new Dictionary<string, string>()
                        {
                            { "campaign_id", campaignID },
                            { "public", publicToken }
                        }
                    );
                    break;
                default:
                    _logger.LogError("Received request for unsupported campaign analytic");
                    break;
            }
        }
    }
}
