/*
 * Keeps the stored campaign record for one campaign name in line with the server, and reports what
 * changed through the CampaignChanged and CampaignRevoked events. A sync runs five minutes after
 * LoginSession raises DoneBLInitialize, every four hours from a repeating timer started in the
 * constructor, and on demand through SyncCampaigns or SyncWithRetry. Each sync fetches the
 * server's CampaignsInfo and loads the stored one from CampaignsRepository. It merges the general,
 * participating and referral lists in that order and writes the merged record back. Only then does
 * it raise CampaignChanged for every campaign the merge marked as modified.
 */
using IxneVia.Client.BL.Managers.Campaigns.DTOs;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.Web;
using IxneVia.Client.CommonUtils.Web.RestApi;
using IxneVia.BL.Interfaces.ODKv2.Campaigns;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IxneVia.Client.CommonUtils;
using System;
using System.Timers;
using ODKv2API.Internal;

namespace IxneVia.Client.BL.Managers.Campaigns
{
  internal class CampaignSyncer : IRestApiRequestDelegate, IDisposable
  {
    private static readonly ILogger _logger = LogHelper.GetLogger();

    public event Action<Campaign> CampaignChanged;
    public event Action<Campaign> CampaignRevoked;

    /// <summary>
    /// Set to true once a merge completes, even if writing the merged record failed; nothing here
    /// sets it back to false.
    /// </summary>
    public bool SyncedSinceStartup { get; private set; }

    private Timer _syncTimer;
    private RestApiRequest _rest;

    /// <summary>
    /// 300 seconds, so the first sync comes 300,000 ms after DoneBLInitialize fires.
    /// </summary>
    private const int kSecondsBeforeFirstSync = 5 * 60;
    /// <summary>
    /// 14,400 seconds, giving a timer interval of 14,400,000 ms.
    /// </summary>
    private const int kSecondsBeforeSync = 4 * 60 * 60;

    private readonly string _campaignName;
    
    public CampaignSyncer(string campaignName)
    {
      _campaignName = campaignName;
      _rest = new RestApiRequest(this, new RestApiRequestConfig());
      StartSyncTimer();

      // The handler schedules the delayed sync as a continuation and does not wait for it, so
      // raising the event returns at once.
      LoginSession.Instance.DoneBLInitialize += new System.EventHandler((s, e) =>
        {
          Task.Delay(kSecondsBeforeFirstSync * 1000)
            .ContinueWith(t => SyncCampaigns());
        });
    }

    private void StartSyncTimer()
    {
      lock (this)
      {
        // AutoReset keeps the timer firing every interval rather than once; its first tick comes a
        // full four hours after construction, apart from the DoneBLInitialize sync.
        _syncTimer = new Timer
        {
          AutoReset = true,
          Interval = kSecondsBeforeSync * 1000 // once per 4 hours
        };
        _syncTimer.Elapsed += _syncTimer_Elapsed;
        _syncTimer.Start();

        _logger.LogInfo("Syncing campaigns in {0} seconds", kSecondsBeforeSync);
      }
    }

    private void _syncTimer_Elapsed(object sender, ElapsedEventArgs e)
    {
      try
      {
        _logger.LogInfo("Time To sync campaigns!");
        SyncCampaigns();
      }
      catch (Exception ex)
      {
        _logger.LogErrorEx("Campaign sync error", ex);
      }
    }

    /// <summary>
    /// Returns Success false with only an error text when the fetch fails, and Success false with
    /// the raw server lists when the merge can't run. Otherwise it returns Success true with the
    /// merged lists. The server interface is disposed when the method ends, after the await
    /// completes.
    /// </summary>
    public async Task<GetCampaignsResult> SyncCampaigns()
    {
      using (var server = new CampaignServerInterface(_campaignName))
      {
        _logger.LogInfo("SyncCampaigns: Syncing campaigns...");

        var remoteInfo = await server.GetCampaigns();
        if (!remoteInfo.Success)
        {
          _logger.LogError("Failed to get remote campaign data on sync. Error: " + remoteInfo.ErrorCode);
          
          // Falls back to the WebRequestFailure name when the server reply carries no error code.
          return new GetCampaignsResult()
          {
            Success = false,
            Error = remoteInfo.ErrorCode?.Description ?? eCampaignsErrorType.WebRequestFailure.ToString()
          };
        }

        var handledInfo = HandleCampaignInfo(remoteInfo.Data);
        if (handledInfo == null)
        {
          return new GetCampaignsResult()
          {
            Success = false,
            Campaigns = remoteInfo.Data?.Campaigns,
            Participating = remoteInfo.Data?.Participating,
            Referrals = remoteInfo.Data?.Referrals
          };
        }

        SyncedSinceStartup = true;

        return new GetCampaignsResult()
        {
          Success = true,
          Campaigns = handledInfo.Campaigns,
          Participating = handledInfo.Participating,
          Referrals = handledInfo.Referrals,
        };
      }
    }

    /// <summary>
    /// Returns null when the server sent no data or the stored record could not be read. A record
    /// never written reads as success with null and is turned into empty lists, so every server
    /// campaign then counts as new.
    /// </summary>
    private CampaignsInfo HandleCampaignInfo(CampaignsInfo remoteInfo)
    {
      if (remoteInfo == null)
      {
        _logger.LogError("HandleCampaignInfo: Missing remote info");
        return null;
      }

      CampaignsInfo localInfo;
      if (!CampaignsRepository.GetAllCampaignsInfo(_campaignName, out localInfo))
      {
        _logger.LogError("Failed to get local campaign data on sync");
        return null;
      }

      if (localInfo == null)
      {
        _logger.LogInfo("HandleCampaignInfo: No local info");
        localInfo = new CampaignsInfo() { Campaigns = new List<Campaign>(), Participating = new List<Campaign>(), Referrals = new List<Campaign>() };
      }
      
      return ModifyCampaignData(remoteInfo, localInfo);
    }
    
    /// <summary>
    /// The three passes fill one fresh CampaignsInfo and share one modifiedCampaigns list. The
    /// merged record is returned, and CampaignChanged fires for each modified campaign, even when
    /// the write fails; handlers run synchronously in list order.
    /// </summary>
    private CampaignsInfo ModifyCampaignData(CampaignsInfo remoteInfo, CampaignsInfo localInfo)
    {
      var updatedInfo = new CampaignsInfo() { Campaigns = new List<Campaign>(), Participating = new List<Campaign>(), Referrals = new List<Campaign>() };
      var modifiedCampaigns = new List<Campaign>();

      ModifyGeneralCampaignData(remoteInfo, localInfo, updatedInfo, modifiedCampaigns);
      ModifyParticipatingCampaignData(remoteInfo, localInfo, updatedInfo, modifiedCampaigns);
      ModifyReferralCampaignData(remoteInfo, localInfo, updatedInfo, modifiedCampaigns);
      
      if (!CampaignsRepository.UpdateCampaignsInfo(_campaignName, updatedInfo))
      {
        _logger.LogError("ModifyCampaignData: Failed to modify campaigns data");
      }

      modifiedCampaigns.ForEach(cmpn => CampaignChanged?.Invoke(cmpn));

      return updatedInfo;
    }
    
    private void ModifyReferralCampaignData(CampaignsInfo remoteInfo, CampaignsInfo localInfo, CampaignsInfo updatedInfo, List<Campaign> modifiedCampaigns)
    {
      // Stored referrals the server no longer lists are carried into the merged record unchanged;
      // when the server list is null, that is all of them. The Where is lazy and runs during
      // AddRange. localInfo.Referrals is read without a null check, so the stored record must hold
      // this list.
      var campaignsToDelete = localInfo.Referrals.Where(local => (remoteInfo.Referrals == null
                                                                  || !remoteInfo.Referrals.Exists(remote => remote.ID == local.ID)));
      updatedInfo.Referrals.AddRange(campaignsToDelete);

      if (remoteInfo.Referrals != null)
      {
        foreach (var campaign in remoteInfo.Referrals)
        {
          // Server referrals are marked exposed and take ReferralUrl and Reward from the stored
          // copy with the same ID, so the server's values for those two fields are dropped. A
          // referral new to this device gets null for both.
          campaign.Exposed = true;
          var localCampaign = localInfo.Referrals.FirstOrDefault(cmpn => cmpn.ID == campaign.ID);
          campaign.ReferralUrl = localCampaign?.ReferralUrl;
          campaign.Reward = localCampaign?.Reward;

          // Reported as modified when it is new or IsCampaignExtraDifferent finds a change against
          // the stored copy.
          if (localCampaign == null || CampaignUtils.IsCampaignExtraDifferent(localCampaign, campaign))
          {
            modifiedCampaigns.Add(campaign);
          }

          updatedInfo.Referrals.Add(campaign);
        }
      }
    }

    private void ModifyParticipatingCampaignData(CampaignsInfo remoteInfo, CampaignsInfo localInfo, CampaignsInfo updatedInfo, List<Campaign> modifiedCampaigns)
    {
      // Same rule as for referrals: stored participating campaigns absent from the server list are
      // carried over as they are.
      var campaignsToDelete = localInfo.Participating.Where(local => remoteInfo.Participating == null ||  
                                                                     !remoteInfo.Participating.Exists(remote => remote.ID == local.ID));
      updatedInfo.Participating.AddRange(campaignsToDelete);

      if(remoteInfo.Participating != null)
      {
        foreach (var campaign in remoteInfo.Participating)
        {
          // Unlike referrals, nothing is copied from the stored copy; the server object replaces
          // it whole.
          campaign.Exposed = true;
          var localCampaign = localInfo.Participating.FirstOrDefault(cmpn => cmpn.ID == campaign.ID);
          
          if (localCampaign == null || CampaignUtils.IsCampaignExtraDifferent(localCampaign, campaign))
          {
            modifiedCampaigns.Add(campaign);
          }
          
          updatedInfo.Participating.Add(campaign);
        }
      }
    }

    /// <summary>
    /// Merges general campaigns. Stored exposed campaigns keep their stored copy unless the revoked
    /// flag changes. Stored unexposed ones are replaced by the server copy when
    /// IsCampaignExtraDifferent reports a change. Server campaigns new to the device are added.
    /// Stored exposed campaigns the server dropped are kept but disabled, and stored unexposed ones
    /// it dropped are left out.
    /// </summary>
    private void ModifyGeneralCampaignData(CampaignsInfo remoteInfo, CampaignsInfo localInfo, CampaignsInfo updatedInfo, List<Campaign> modifiedCampaigns)
    {
      updatedInfo.Campaigns.AddRange(localInfo.Campaigns.Where(cmpn => cmpn.Exposed));

      // These are the stored objects themselves, so setting Disabled also changes them inside
      // localInfo; e.g. stored exposed A missing from the server list ends with A.Disabled = true
      // and A reported.
      foreach (var campaign in updatedInfo.Campaigns)
      {
        if (remoteInfo.Campaigns == null || !remoteInfo.Campaigns.Exists(cmpn => cmpn.ID == campaign.ID))
        {
          campaign.Disabled = true;
          modifiedCampaigns.Add(campaign);
        }
      }

      if (remoteInfo.Campaigns != null)
      {
        foreach (var campaign in remoteInfo.Campaigns)
        {
          var localCampaign = localInfo.Campaigns.FirstOrDefault(cmpn => cmpn.ID == campaign.ID);
          // Example: stored A and C are exposed, B is unexposed. The server sends A with the same
          // Revoked, B with different extras, C with Revoked flipped, and new D. A keeps its
          // stored copy, B and D take the server copy, and C's stored copy is swapped for the
          // server one. B, C and D are reported.
          if (localCampaign == null || (!localCampaign.Exposed && CampaignUtils.IsCampaignExtraDifferent(localCampaign, campaign)) || (localCampaign.Revoked != campaign.Revoked))
          {
            // Exposed stored campaigns were already copied in by the first pass, so the old copy
            // must go to avoid two entries with one ID.
            if(localCampaign != null && localCampaign.Exposed)
            {
              updatedInfo.Campaigns.Remove(localCampaign);
            }
            updatedInfo.Campaigns.Add(campaign);
            modifiedCampaigns.Add(campaign);

            // Fires only for a change into Revoked == true on a campaign already stored; a new
            // campaign arriving revoked, or one leaving the revoked state, raises only
            // CampaignChanged.
            if (localCampaign != null && localCampaign.Revoked != true && campaign.Revoked == true)
            {
              CampaignRevoked?.Invoke(campaign);
            }
          }
          else if (!localCampaign.Exposed)
          {
            // Unchanged unexposed stored campaigns keep their stored object; unchanged exposed
            // ones are already present from the first pass.
            updatedInfo.Campaigns.Add(localCampaign);
          }
        
        }
      }
    }

    /// <summary>
    /// Delay in ms before the next SyncWithRetry attempt; the field is shared by every running call
    /// and goes back to 10,000 when a loop ends.
    /// </summary>
    private int syncRetryTimer = 10000;
    /// <summary>
    /// Being async void, callers cannot await it; control returns to them at the first await.
    /// </summary>
    public async void SyncWithRetry()
    {
      bool stopRetrying = false;  

      while (!stopRetrying)
      {
        int delayMs = syncRetryTimer;

        // Awaiting the continuation yields the task SyncCampaigns returned, and reading its Result
        // below waits for that sync to finish.
        var t = Task.Delay(delayMs).ContinueWith(task => SyncCampaigns());
        var res = await t;

        // The delay doubles from 10000 up to 1280000, so a failing sync is tried at most eight
        // times.
        if (res.Result.Success || syncRetryTimer >= 1280 * 1000)
        {
          stopRetrying = true;
          syncRetryTimer = 10000;
          return;
        }

        syncRetryTimer *=  2;
      }
    }

    /// <summary>
    /// Stops and releases the repeating timer; a sync already under way is not stopped by this.
    /// </summary>
    public void Dispose()
    {
      _syncTimer?.Stop();
      _syncTimer?.Dispose();
      _syncTimer = null;
      _rest = null;
    }

    public string GetToken()
    {
      return string.Empty;
    }

    public void Disconnect()
    {
    }
  }
}
