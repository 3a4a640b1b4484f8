/*
 * Keeps cross-app campaigns and their conversions as JSON strings in a generic settings store: all
 * campaigns under one key, and conversions under a key per owner app. SetCampaign replaces any
 * campaign with the same ID and owner, or removes it when it has already expired. AddConversion
 * finds the matching campaign, checks expiry and targeting, appends the conversion, then launches
 * the owner app and raises OnConversion. Campaign reads and saves share _campaignsLock, and
 * conversion reads and saves share _conversionLock; C# locks are reentrant, so nested calls under
 * the same lock do not block. Ten seconds after construction, expired campaigns are purged once.
 */
using Newtonsoft.Json;
using IxneVia.BL.Interfaces;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.CommonUtils.Utils;
using Ixnevia.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Ixnevia.Campaigns
{
    /// <summary>
    /// Holds no campaign data in memory; every call goes back to the settings store, so the stored
    /// JSON is the only state.
    /// </summary>
    public class CrossAppCampaignManager
    {

        public CrossAppCampaignManager(IExtensionsService extensionsService, IGenericSettingManager settings)
        {
            // A missing settings store is fatal, but a missing extensions service is only logged;
            // with it null, conversions are still stored while HandleConversion skips launching
            // the owner app.
            _settings = settings ?? throw new ArgumentNullException($"{nameof(settings)} must be initialized!");

            if (extensionsService == null)
            {
                _logger.LogError($"CrossAppCampaignManager missing extension service");
            }

            _extensionsService = extensionsService;
                        
            // Fire-and-forget: after TIMEOUT (10000 ms) a thread-pool continuation purges expired
            // campaigns once; the constructor does not wait for it.
            Task.Delay(TIMEOUT).ContinueWith(t =>
            {
                DeleteExpiredCampaigns();
            });
        }


        /// <summary>
        /// Returns false only when reading or deserializing throws. When the stored string is null
        /// the call still returns true with campaigns left null, so callers must handle a null
        /// sequence as well as an empty one.
        /// </summary>
        public bool GetCampaigns(out IEnumerable<CrossApp.CrossAppCampaign> campaigns)
        {
            campaigns = null;

            lock (_campaignsLock)
            {
                try
                {
                    var allCampaignsStr = _settings.Get(kCrossAppCampaignsKey);

                    campaigns = allCampaignsStr?.Deserialize<IEnumerable<CrossApp.CrossAppCampaign>>();

                }
                catch (Exception e)
                {
                    _logger.LogErrorEx("Failed to get cross-app campaigns", e);
                    return false;
                }
            }

            return true;
        }


        /// <summary>
        /// Upserts by the (ID, OwnerAppUID) pair: the stored list minus any entry matching both
        /// values, plus the new campaign. The whole read-modify-write runs under _campaignsLock, so
        /// two concurrent calls cannot both read the old list and lose an update.
        /// </summary>
        public bool SetCampaign(CrossApp.CrossAppCampaign campaign)
        {
            lock (_campaignsLock)
            {
            if (!GetCampaigns(out var campaigns))
            {
                return false;
            }

            if (campaigns == null)
            {
                _logger.LogInfo($"Creating first cross-app campaign");
                campaigns = new List<CrossApp.CrossAppCampaign>();
            }

            // Remove a campaign if already exists
            // If campaign exists but will expire, it will not be re-added by this method
            var newCampaigns = campaigns.Where(cmpn => cmpn.ID != campaign.ID || cmpn.OwnerAppUID != campaign.OwnerAppUID);

            // The Where filter above is lazy; it is only enumerated by ToList below, still inside
            // the lock.
            try
            {
                // Expiration is in milliseconds, hence the division: 90500 becomes 90 seconds
                // after the epoch, the 500 ms dropped by integer division. A campaign that arrives
                // already expired is treated as a request to delete its stored copy.
                if (DateHelper.ConvertUnixTimeToUTC(campaign.Expiration / 1000) < DateTime.UtcNow)
                {
                    // Delete campaign and don't add it
                    var deleteResult = DeleteCampaign(campaign.OwnerAppUID, campaign.ID);
                   
                    if (deleteResult)
                    {
                        // OnCampaignSet also fires after a successful delete, so listeners receive
                        // the expired campaign and can check its Expiration to tell removal from
                        // update.
                        OnCampaignSet?.Invoke(campaign);
                    }
                    return deleteResult;
                }

                // The read and this save happen under the same campaigns lock.
                var newCampaignsList = newCampaigns.ToList();
                // Appending after the filter moves a replaced campaign to the end of the stored
                // list rather than keeping its position.
                newCampaignsList.Add(campaign);
                // A failed save returns before the event, so OnCampaignSet is raised only for data
                // that reached the store.
                if (!SaveCampaigns(newCampaignsList))
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                _logger.LogErrorEx("Failed to set campaign", e);
                return false;
            }

            OnCampaignSet?.Invoke(campaign);

            _logger.LogInfo($"Set cross-app campaign {campaign.ID}");
            return true;
            }
        }

        public bool GetConversions(string appUID, out IEnumerable<CrossApp.CrossAppCampaignConversion> conversions)
        {
            conversions = null;

            lock (_conversionLock)
            {
                try
                {
                    // Key per app, e.g. appUID "a1" gives "campaigns.crossapp.conversions.a1".
                    var conversionKey = string.Format(kCrossAppConversionsKeyPrefix, appUID);

                    var conversionsStr = _settings.Get(conversionKey);

                    // An empty or null stored value yields an empty list and true; false comes
                    // only from an exception.
                    if (string.IsNullOrEmpty(conversionsStr))
                    {
                        conversions = new List<CrossApp.CrossAppCampaignConversion>();
                        return true;
                    }
                    // If deserialization yields null, conversions stays null while true is
                    // returned; AddConversion rejects that as corrupted.
                    conversions = conversionsStr.Deserialize<IEnumerable<CrossApp.CrossAppCampaignConversion>>();

                }
                catch (Exception e)
                {
                    _logger.LogErrorEx($"Failed to get conversions for {appUID}", e);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Order matters: the campaign is validated first, then the conversion is appended and
        /// saved under _conversionLock. HandleConversion is called only after that lock is
        /// released, so the app launch and event handlers run outside it.
        /// </summary>
        public bool AddConversion(CrossApp.CrossAppCampaignConversion conversionInfo)
        {
            // Validate campaign

            if (!GetCampaigns(out var campaigns))
            {
                return false;
            }

            // The campaign must match both the conversion's CampaignID and OwnerAppUID; a null
            // campaign list or no match gives null, which validation rejects.
            var campgain = campaigns?.FirstOrDefault(cmpn => cmpn.ID == conversionInfo.CampaignID && cmpn.OwnerAppUID == conversionInfo.OwnerAppUID);

            if (!ValidateConversionParameters(campgain, conversionInfo))
            {
                return false;
            }

            // Add conversion

            lock (_conversionLock)
            {
            // GetConversions takes _conversionLock again, which the reentrant lock allows. Holding
            // the lock across the read and the save keeps concurrent additions from overwriting
            // each other.
            if (!GetConversions(conversionInfo.OwnerAppUID, out var conversions))
            {
                _logger.LogError("Failed to get conversions before adding one");
                return false;
            }

            if (conversions == null)
            {
                _logger.LogError($"Corrupted conversions for {conversionInfo.OwnerAppUID}");
                return false;
            }

            // The list was read under the lock taken above, which is held across the read and the save.
                try
                {
                    var conversionsList = conversions.ToList();

                    conversionsList.Add(conversionInfo);

                    // The campaign was matched on OwnerAppUID, so this is the same key
                    // GetConversions read from above.
                    var conversionKey = string.Format(kCrossAppConversionsKeyPrefix, (campgain?.OwnerAppUID ?? string.Empty));
                    var conversionValue = JsonUtils.Serialize(conversionsList);
                    // A false Put returns before HandleConversion, so there is no launch and no
                    // OnConversion for an unsaved conversion.
                    if (!_settings.Put(conversionKey, conversionValue))
                    {
                        return false;
                    }
                }
                catch
                {
                    // Exceptions from copying, serializing or storing are not logged and show up
                    // only as false.
                    return false;
                }

           
            }
            HandleConversion(conversionInfo);

            return true;
        }

        public bool ClearConversions(string appUID)
        {
            lock (_conversionLock)
            {
                try
                {
                    var conversionKey = string.Format(kCrossAppConversionsKeyPrefix, appUID);
                    // Removes the whole per-app key, dropping every stored conversion for that
                    // app; the result is whatever the settings store reports.
                    return _settings.Delete(conversionKey);
                }
                catch (Exception e)
                {
                    _logger.LogErrorEx($"Failed to clear cross-app conversions for {appUID}", e);
                    return false;
                }
            }
        }


        /// <summary>
        /// Raised after a conversion is saved and the owner app launch has been requested; handlers
        /// run on the caller's thread with neither lock held.
        /// </summary>
        public event Action<CrossApp.CrossAppCampaignConversion> OnConversion;
        /// <summary>
        /// Raised from inside _campaignsLock, after a save or after an expired campaign is deleted,
        /// so a handler that blocks delays other campaign operations.
        /// </summary>
        public event Action<CrossApp.CrossAppCampaign> OnCampaignSet;

        private void HandleConversion(CrossApp.CrossAppCampaignConversion conversionInfo)
        {
            // With no extensions service the launch is skipped, but OnConversion is still raised
            // below.
            _extensionsService?.LaunchApp(conversionInfo.OwnerAppUID, new LaunchAppParameters
            {
                Origin = LaunchAppParameters.OriginCaller.CampaignEvent,
                Parameter = $"event=conversion",
            }, true);

            OnConversion?.Invoke(conversionInfo);
        }


        /// <summary>
        /// A campaign accepts a conversion when it exists, has not expired, and lists the
        /// conversion's OriginAppUID or the wildcard "*" among its targets. For example, targets
        /// ["*"] accept any origin, including a null one.
        /// </summary>
        private bool ValidateConversionParameters(CrossApp.CrossAppCampaign campaign, CrossApp.CrossAppCampaignConversion conversion)
        {
            if (campaign == null)
            {
                _logger.LogError($"Tried to add conversion for missing campaign {conversion.CampaignID} by {conversion.OwnerAppUID}");
                return false;
            }

            // Check campaign's expiration
            if (DateHelper.ConvertUnixTimeToUTC(campaign.Expiration / 1000) < DateTime.UtcNow)
            {
                _logger.LogError($"Tried to add conversion for expired campaign {campaign.ID} by {campaign.OwnerAppUID}");
                return false;
            }
            // Check that the app which tries to add conversion is targeting main app
            if (!campaign.TargetAppsUIDs.Contains(conversion.OriginAppUID) && !campaign.TargetAppsUIDs.Contains("*"))
            {
                _logger.LogError($"Tried to add conversion for campaign {campaign.ID} by {campaign.OwnerAppUID} that does not target app {conversion.OriginAppUID}");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Called only from the delayed task started in the constructor; it holds _campaignsLock
        /// across the read and the save so that a SetCampaign cannot interleave.
        /// </summary>
        private void DeleteExpiredCampaigns()
        {
            lock (_campaignsLock)
            {
            if (!GetCampaigns(out var campaigns))
            {
                return;
            }

            // Keeps campaigns whose expiry is strictly later than now; one that expires at the
            // current second is dropped.
            var notExpired = campaigns?.Where(cmpn => DateHelper.ConvertUnixTimeToUTC(cmpn.Expiration / 1000) > DateTime.UtcNow);

            SaveCampaigns(notExpired);
            }
        }

        /// <summary>
        /// Serializing enumerates any lazy filter passed in, then the result overwrites the single
        /// campaigns key. Taking the lock again is harmless when callers already hold it.
        /// </summary>
        private bool SaveCampaigns(IEnumerable<CrossApp.CrossAppCampaign> campaigns)
        {
            lock (_campaignsLock)
            {
                try
                {
                    var allCampaigns = JsonUtils.Serialize(campaigns);
                    // An empty serialization result is reported as failure without touching the
                    // store.
                    if (string.IsNullOrEmpty(allCampaigns))
                    {
                        return false;
                    }

                    return _settings.Put(kCrossAppCampaignsKey, allCampaigns);
                }
                catch (Exception e)
                {
                    _logger.LogErrorEx("Failed to save campaigns", e);
                    return false;
                }
            }
        }

        /// <summary>
        /// Takes no lock itself and relies on SetCampaign holding _campaignsLock between the read
        /// and the save. A campaign that isn't stored is logged and returns false.
        /// </summary>
        private bool DeleteCampaign(string appUID, string campaignID)
        {
            try
            {
                if (!GetCampaigns(out var campaigns))
                {
                    return false;
                }
                var campaignToDelete = campaigns?.FirstOrDefault(cmpn => cmpn.ID == campaignID && cmpn.OwnerAppUID == appUID);
                if (campaignToDelete == null)
                {
                    _logger.LogError($"Failed to delete: can't find campaign {campaignID} by {appUID}");
                    return false;
                }
                // Compares by reference, removing exactly the instance found above; other entries
                // keep their order.
                var notDeletedCampaigns = campaigns.Where(cmpn => cmpn != campaignToDelete);

                return SaveCampaigns(notDeletedCampaigns);

            }
            catch (Exception e)
            {
                _logger.LogErrorEx($"Failed to delete campaign {campaignID} by {appUID}", e);
                return false;
            }
        }

        private readonly IExtensionsService _extensionsService;
        private readonly IGenericSettingManager _settings;
        /// <summary>
        /// Separate locks let campaign and conversion work proceed concurrently; AddConversion
        /// finishes reading campaigns before taking _conversionLock, so it never holds both.
        /// </summary>
        private readonly object _conversionLock = new object();
        private readonly object _campaignsLock = new object();

        /// <summary>
        /// Delay in milliseconds before the expired-campaign purge.
        /// </summary>
        private const int TIMEOUT = 10000;
        private const string kCrossAppCampaignsKey = "campaigns.crossapp";
        private const string kCrossAppConversionsKeyPrefix = "campaigns.crossapp.conversions.{0}";

        private static readonly ILogger _logger = LogHelper.GetLogger();
    }
}
