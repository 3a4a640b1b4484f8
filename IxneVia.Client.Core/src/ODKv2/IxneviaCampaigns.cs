/*
 * Lets the web side of an app read, publish and react to campaigns shared between apps, and report
 * and collect conversions for them, all stored through the login session's
 * CrossAppCampaignManager. IxneviaCampaigns is the "campaigns" namespace object and creates the
 * "crossapp" child, passing itself as parent. Every call in the child finishes through its
 * callback with Success and an Error text, or with the converted data. Store records and web
 * records are mapped by the ConvertCampaignObject and ConvertConversionObject overloads, which
 * fill in this app's UID as owner or origin. The update event is only wired to the manager once a
 * listener for "onAvailableActionUpdated" is added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixnevia.Cef;
using Ixnevia.Cef.Browser.Views;
using Ixnevia.Extensions;
using IxneVia.Client.BL;
using Ixnevia.Campaigns;
using Ixnevia.Campaigns.CrossApp;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.Core.Windows;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.Core.ODKv2
{
    internal class IxneviaCampaigns : ODKv2APILocalHelper, ODKv2API.IIxneviaCampaigns, IDisposable
    {
        /// <summary>
        /// Builds the cross-app helper with this object as its parent, so it shares this browser
        /// view and extension.
        /// </summary>
        public IxneviaCampaigns(IWebBrowser browserView, IExtension extension, ODKv2APILocalHelper parent) : base(browserView, extension, parent)
        {
            this.crossapp = new IxneviaCampaignsCrossApp(browserView, extension, this);
        }

        public ODKv2API.IIxneviaCampaignsCrossApp crossapp { get; private set; }

        protected override string Name => "campaigns";

        /// <summary>
        /// Runs the base cleanup first, then drops the reference to the cross-app child.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            this.crossapp = null;
        }
    }

    internal class IxneviaCampaignsCrossApp : ODKv2APILocalHelper, ODKv2API.IIxneviaCampaignsCrossApp, IDisposable
    {
        private static readonly ILogger _logger = LogHelper.GetLogger();
        public event EventHandler onAvailableActionUpdated;

        protected override string Name => "crossapp";

        public IxneviaCampaignsCrossApp(IWebBrowser browserView, IExtension extension, ODKv2APILocalHelper parent) : base(browserView, extension, parent)
        {
        }

        /// <summary>
        /// Read from the login session on every use, so each call uses whatever manager is current
        /// and may see null before it is set up.
        /// </summary>
        private CrossAppCampaignManager Manager => LoginSession.Instance.CrossAppCampaignManager;

        /// <summary>
        /// Returns only campaigns aimed at this app that have not expired. A null callback returns
        /// at once without touching the store. If the store returns a null list, the result is
        /// Success with an empty Actions array.
        /// </summary>
        public void getAvailableActions(ODKv2API.JSFunctionDescriptor<ODKv2API.GetCrossAppAvailableActionsResult> callback)
        {
            if (callback == null)
                return;

            // The return value only says whether the read worked; the campaigns come back through
            // the out list.
            var campaigns = Manager.GetCampaigns(out var crossAppCampaigns);

            if (!campaigns)
            {
                callback.Invoke(new ODKv2API.GetCrossAppAvailableActionsResult() { Success = false, Error = "Failed to retrieve from database" });
                return;
            }

            var filteredCampaigns = crossAppCampaigns?.Where(camp => IsCampaignTargetingApp(camp, false));
            var odkCampaigns = new List<ODKv2API.CrossAppCampaign>();
            filteredCampaigns?.ForEach(campaign => odkCampaigns.Add(ConvertCampaignObject(campaign)));

            callback.Invoke(new ODKv2API.GetCrossAppAvailableActionsResult() { Success = true, Actions = odkCampaigns.ToArray() });
        }

        /// <summary>
        /// Checks a campaign from this app and saves it with this app as owner. Validation runs
        /// from cheapest to costliest and stops at the first failure. A missing callback does not
        /// stop the save.
        /// </summary>
        public void set(ODKv2API.CrossAppCampaign campaign, ODKv2API.JSFunctionDescriptor<ODKv2API.JSFunctionBaseResult> callback)
        {
            if (campaign == null)
            {
                callback?.Invoke(new ODKv2API.JSFunctionBaseResult { Success = false, Error = "Campaign must be provided" });
                return;
            }

            // An empty TargetAppsUIDs array passes this check; only null is rejected. An
            // Expiration of zero counts as missing.
            if (String.IsNullOrEmpty(campaign.ID) || String.IsNullOrEmpty(campaign.Action) || campaign.Data == null ||
                campaign.TargetAppsUIDs == null || campaign.Expiration == 0)
            {
                callback?.Invoke(new ODKv2API.JSFunctionBaseResult { Success = false, Error = "Missing campaign information" });
                return;
            }

            if (!ValidateCampaignParameters(campaign))
            {
                callback?.Invoke(new ODKv2API.JSFunctionBaseResult { Success = false, Error = "Invalid campaign parameters"});
                return;
            }

            // The campaign is converted first, so its owner is always this extension's UID,
            // whatever the caller sent.
            var savedCampaign = Manager.SetCampaign(ConvertCampaignObject(campaign));
            if (!savedCampaign)
            {
                _logger.LogError($"Failed to set cross-app campaign {campaign.ID}");
                callback?.Invoke(new ODKv2API.JSFunctionBaseResult { Success = false, Error = "Failed to save campaign to DB" });
                return;
            }

            callback?.Invoke(new ODKv2API.JSFunctionBaseResult { Success = true });
        }

        /// <summary>
        /// Stores a conversion for the campaign of another app, named by OwnerAppUID. The origin
        /// and the timestamp are set here, not taken from the caller.
        /// </summary>
        public void reportConversion(ODKv2API.CrossAppCampaignConversion conversionInfo, ODKv2API.JSFunctionDescriptor<ODKv2API.JSFunctionBaseResult> callback)
        {
            if (conversionInfo == null)
            {
                callback?.Invoke(new ODKv2API.JSFunctionBaseResult { Success = false, Error = "Conversion information must be provided" });
                return;
            }

            if (string.IsNullOrEmpty(conversionInfo.Id) || string.IsNullOrEmpty(conversionInfo.OwnerAppUID)
                || conversionInfo.Data == null)
            {
                callback?.Invoke(new ODKv2API.JSFunctionBaseResult { Success = false, Error = "Missing conversion information (id/owner_app_uid)" });
                return;
            }

            var conversionAdded = Manager.AddConversion(ConvertConversionObject(conversionInfo));
            if (!conversionAdded)
            {
                _logger.LogError($"Failed to add conversion for campaign {conversionInfo.Id}");
                callback?.Invoke(new ODKv2API.JSFunctionBaseResult { Success = false, Error = "Failed to add conversion" });
                return;
            }

            callback?.Invoke(new ODKv2API.JSFunctionBaseResult { Success = true });
        }

        /// <summary>
        /// Returns this app's pending conversions and then removes them from the store. Nothing is
        /// delivered unless the clear succeeds, so this call does not hand out the same stored
        /// conversions twice.
        /// </summary>
        public void consumeConversions(ODKv2API.JSFunctionDescriptor<ODKv2API.GetCrossAppConversionsResult> callback)
        {
            if (callback == null)
                return;

            var conversions = Manager.GetConversions(this.Extension?.UID, out var crossAppConversions);

            if (!conversions)
            {
                callback.Invoke(new ODKv2API.GetCrossAppConversionsResult() { Success = false, Error = "Failed to get conversions from DB" });
                return;
            }

            // A successful read that still gives a null list is reported as a failure, not as an
            // empty result.
            if (crossAppConversions == null)
            {
                callback.Invoke(new ODKv2API.GetCrossAppConversionsResult() { Success = false, Error = "Failed to serialize conversions" });
                return;
            }

            // The clear runs before the result is built, so a failed clear leaves the stored
            // conversions in place for a later call.
            var conversionsCleared = Manager.ClearConversions(this.Extension?.UID);
            if (!conversionsCleared)
            {
                callback.Invoke(new ODKv2API.GetCrossAppConversionsResult() { Success = false, Error = "Failed to consume conversions" });
                return;
            }

            var odkConversions = new List<ODKv2API.CrossAppCampaignConversion>();
            crossAppConversions.ForEach(cnv => odkConversions.Add(ConvertConversionObject(cnv)));

            callback.Invoke(new ODKv2API.GetCrossAppConversionsResult() { Success = true, Conversions = odkConversions.ToArray() });
        }

        /// <summary>
        /// Returns false if converting the expiration throws, so an expiration that cannot become a
        /// date is rejected rather than crashing set.
        /// </summary>
        private bool ValidateCampaignParameters(ODKv2API.CrossAppCampaign campaign)
        {
            try
            {
                // Expiration is read as milliseconds and divided by 1000 into Unix seconds before
                // conversion.
                var maxFriendlyDate = DateHelper.ConvertUnixTimeToUTC((double)(campaign.Expiration / 1000));
                if (maxFriendlyDate > DateTime.MaxValue)
                {
                    _logger.LogError($"Invalid campaign expiration time");
                    return false;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// A campaign counts when another app owns it, it lists this app's UID or "*" among its
        /// targets, and it has not expired unless allowExpired is set. Example: a campaign owned by
        /// app A that targets ["*"] and expired earlier is dropped for app B here, but passed on to
        /// B's update event.
        /// </summary>
        private bool IsCampaignTargetingApp(CrossAppCampaign campaign, bool allowExpired = false)
        {
            // An app never sees its own campaigns, even when it targets "*" or itself.
            if (campaign.OwnerAppUID == this.Extension?.UID)
                return false;

            var isTargetApp = (campaign.TargetAppsUIDs?.Contains(this.Extension?.UID) ?? false) || (campaign.TargetAppsUIDs?.Contains("*") ?? false);
            // Same milliseconds-to-seconds step as the validation; the campaign is active while
            // that time is later than the current UTC time.
            var isActive = DateHelper.ConvertUnixTimeToUTC((double)(campaign.Expiration / 1000)) > DateTime.UtcNow;
            return isTargetApp && (isActive || allowExpired);
        }

        /// <summary>
        /// Hooks the manager's OnCampaignSet only for the "onAvailableActionUpdated" listener. If
        /// the manager is not ready yet, it logs a warning and no update events are sent for that
        /// listener.
        /// </summary>
        protected override void OnEventListenerAdded(string eventName)
        {
            if (eventName != "onAvailableActionUpdated")
                return;

            var manager = LoginSession.Instance.CrossAppCampaignManager;
            if (manager == null)
            {
                _logger.LogWarning($"register cross campaign '{this.AppName}' error, not initialized yet");
                return;
            }

            manager.OnCampaignSet += OnCampaignSet;
        }

        protected override void OnEventListenerRemoved(string eventName)
        {
            if (eventName != "onAvailableActionUpdated")
                return;

            LoginSession.Instance.CrossAppCampaignManager.OnCampaignSet -= OnCampaignSet;
        }

        /// <summary>
        /// Passes expired campaigns through (allowExpired true), so listeners also hear of
        /// campaigns that have already ended and can tell them apart by is_expired.
        /// </summary>
        private void OnCampaignSet(CrossAppCampaign campaign)
        {
            if (!this.IsCampaignTargetingApp(campaign, true))
                return;

            var odkCampaign = this.ConvertCampaignObject(campaign);
            if (odkCampaign == null)
                return;

            var isExpired = DateHelper.ConvertUnixTimeToUTC((double)(odkCampaign.Expiration / 1000)) < DateTime.UtcNow;

            // The event payload uses snake_case field names, and the target list is left out.
            InvokeEvent("onAvailableActionUpdated", new { 
                owner_app_uid = odkCampaign.OwnerAppUID,
                campaign_id = odkCampaign.ID,
                action = odkCampaign.Action,
                expiration = odkCampaign.Expiration,
                data = odkCampaign.Data,
                is_expired = isExpired
            });
        }

        /// <summary>
        /// Unhooks from the manager's event, if a manager exists, so the manager no longer calls
        /// into this object after disposal.
        /// </summary>
        public override void Dispose()
        {
            if (this.Manager == null)
                return;

            this.Manager.OnCampaignSet -= OnCampaignSet;
        }

        /// <summary>
        /// Maps a stored campaign for the web side; TargetAppsUIDs is set to null, so other apps'
        /// target lists are never returned to callers.
        /// </summary>
        private ODKv2API.CrossAppCampaign ConvertCampaignObject(CrossAppCampaign campaign)
        {
            if (campaign == null)
                return null;

            return new ODKv2API.CrossAppCampaign
            {
                OwnerAppUID = campaign.OwnerAppUID,
                ID = campaign.ID,
                Action = campaign.Action,
                TargetAppsUIDs = null,
                Expiration = campaign.Expiration,
                Data = campaign.Data,
            };
        }
        /// <summary>
        /// Maps a campaign from the web side for storage. Owner is always this extension's UID, and
        /// any owner sent by the caller is ignored.
        /// </summary>
        private CrossAppCampaign ConvertCampaignObject(ODKv2API.CrossAppCampaign campaign)
        {
            if (campaign == null)
                return null;

            return new CrossAppCampaign
            {
                ID = campaign.ID,
                Action = campaign.Action,
                OwnerAppUID = this.Extension.UID,
                TargetAppsUIDs = campaign.TargetAppsUIDs,
                Expiration = campaign.Expiration,
                Data = campaign.Data,
            };
        }

        /// <summary>
        /// Maps a stored conversion for the web side, copying CampaignID into Id and keeping the
        /// stored origin and timestamp.
        /// </summary>
        private ODKv2API.CrossAppCampaignConversion ConvertConversionObject(CrossAppCampaignConversion conversion) 
        {
            if (conversion == null)
                return null;

            return new ODKv2API.CrossAppCampaignConversion
            {
                OriginAppUID = conversion.OriginAppUID,
                OwnerAppUID = conversion.OwnerAppUID,
                Id = conversion.CampaignID,
                Data = conversion.Data,
                Timestamp = conversion.Timestamp
            };
        }

        /// <summary>
        /// Origin is this app's UID and Timestamp is the current UTC time in milliseconds; only
        /// owner, campaign id and data come from the caller.
        /// </summary>
        private CrossAppCampaignConversion ConvertConversionObject(ODKv2API.CrossAppCampaignConversion conversion)
        {
            if (conversion == null)
                return null;

            return new CrossAppCampaignConversion
            {
                OriginAppUID = this.Extension?.UID,
                Timestamp = DateHelper.ConvertToMiliseconds(DateTime.UtcNow),
                OwnerAppUID = conversion.OwnerAppUID,
                CampaignID = conversion.Id,
                Data = conversion.Data
            };
        }
    }
}
