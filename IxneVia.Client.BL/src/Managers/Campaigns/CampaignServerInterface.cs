/*
 * Talks to a campaigns web service by HTTP POST. Each public method builds a JSON body and posts
 * it to a URL built from the campaign name, or from the BaseAddress setting. It returns a
 * CampaignsWebResult that holds either the deserialized reply or a CampaignError. Non-success
 * replies go through CreateServerError, which uses the server's own error details when it can
 * parse them, and every failure is logged. GetCampaigns sends installed extension UIDs plus public
 * and private tokens from CampaignsRepository, while GetReferralUrl and RedeemCampaign add the
 * machine GUID as "muid" to the caller's extra.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using IxneVia.Client.BL.Managers.Campaigns.DTOs;
using IxneVia.Client.BL.ODKAdapters;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.Utils;
using IxneVia.Client.CommonUtils.Web;
using IxneVia.Client.CommonUtils.Web.RestApi;
using Constants = Ixnevia.Extensions;

namespace IxneVia.Client.BL.Managers.Campaigns
{
    internal class CampaignServerInterface : IRestApiRequestDelegate, IDisposable
    {
        //
        // External members
        //
        private static readonly ILogger _logger = LogHelper.GetLogger();

        //
        // Private members
        //
        private readonly string _campaignName;
        /// <summary>
        /// Always ends in "/campaigns/", so the action methods only append campaignID plus
        /// "/invite", "/participate" or "/redeem".
        /// </summary>
        private readonly string kBaseCampaignsUrl;
        private RestApiRequest _rest;

        /// <summary>
        /// The application setting "Campaigns.BaseAddress": where set, the campaigns server is
        /// reached at that address instead of at the campaign's own host.
        /// </summary>
        public static string BaseAddress { get; set; } = System.Configuration.ConfigurationManager.AppSettings["Campaigns.BaseAddress"];

        //
        // Ctor/Dtor
        //
        public CampaignServerInterface(string campaignName)
        {
            _campaignName = campaignName;
            kBaseCampaignsUrl = "https://" + _campaignName + ".service.example/campaigns/";
            if (!string.IsNullOrEmpty(BaseAddress))
            {
                kBaseCampaignsUrl = BaseAddress.TrimEnd('/') + "/campaigns/";
            }
            // The instance passes itself as the request delegate, and every public method posts
            // through this _rest.
            _rest = new RestApiRequest(this, new RestApiRequestConfig());
        }

        //
        // External methods
        //

        public async Task<CampaignsWebResult<CampaignsInfo>> GetCampaigns()
        {
            var result = await _rest.PostAsync(kBaseCampaignsUrl.Replace("campaigns", "status"), CreateCampaignsRequestJson());
            // Key carries the success flag and error code, and Value carries the raw response
            // body, which is used for both the error and the success paths.
            if (!result.Key.Success)
            {
                var error = CreateServerError(result.Key.ErrorCode, result.Value);
                _logger.LogError($"Failed to get remote campaign data on sync. Error: {result.Key.ErrorCode} | {error.Description}");
                return new CampaignsWebResult<CampaignsInfo>(error);
            }

            try
            {
                // A parse exception becomes a SerializationFailure with no description; a body
                // Newtonsoft reads as null is still wrapped as a successful result.
                var campaignsInfo = JsonConvert.DeserializeObject<CampaignsInfo>(result.Value);
                return new CampaignsWebResult<CampaignsInfo>(campaignsInfo);
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Failed to deserialize campaigns", ex);
                return new CampaignsWebResult<CampaignsInfo>(new CampaignError { Type = eCampaignsErrorType.SerializationFailure });
            }
        }

        public async Task<CampaignsWebResult<GetReferralUrlResult>> GetReferralUrl(string campaignID, object extra)
        {
            // The caller's extra, with muid added, is nested under an "extra" key, so the body is
            // {"extra":{...,"muid":...}}.
            var data = new { extra = AddMuidToCampaignExtra(extra) };
            var result = await _rest.PostAsync(kBaseCampaignsUrl + campaignID + "/invite", JsonConvert.SerializeObject(data));
            if (!result.Key.Success)
            {
                var error = CreateServerError(result.Key.ErrorCode, result.Value);
                _logger.LogError($"GetReferralUrl: Failed to start campaign - {result.Key.ErrorCode} | {error.Description}");
                return new CampaignsWebResult<GetReferralUrlResult>(error);
            }

            try
            {
                var urlResult = JsonConvert.DeserializeObject<GetReferralUrlResult>(result.Value);
                return new CampaignsWebResult<GetReferralUrlResult>(urlResult);
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("GetReferralUrl: Failed to deserialize response", ex);
                return new CampaignsWebResult<GetReferralUrlResult>(new CampaignError { Type = eCampaignsErrorType.SerializationFailure });
            }
        }

        /// <summary>
        /// Only the status matters here: any reply body is ignored, and unlike invite and redeem,
        /// extra is sent as given, without muid.
        /// </summary>
        public async Task<CampaignsWebResult<bool>> SetCampaignParticipationComplete(string campaignID, string token, object extra)
        {
            var data = new { token, extra };

            var result = await _rest.PostAsync(kBaseCampaignsUrl + campaignID + "/participate", JsonConvert.SerializeObject(data));
            if (!result.Key.Success)
            {
                var error = CreateServerError(result.Key.ErrorCode, result.Value);
                _logger.LogError($"SetCampaignParticipationComplete: Failed to finalize participation - {result.Key.ErrorCode} | {error.Description}");
                return new CampaignsWebResult<bool>(error);
            }

            return new CampaignsWebResult<bool>(true);
        }

        public async Task<CampaignsWebResult<RedeemCampaignResult>> RedeemCampaign(string campaignID, string token, object extra)
        {
            var data = new { token, extra = AddMuidToCampaignExtra(extra) };

            var result = await _rest.PostAsync(kBaseCampaignsUrl + campaignID + "/redeem", JsonConvert.SerializeObject(data));
            if (!result.Key.Success)
            {
                var error = CreateServerError(result.Key.ErrorCode, result.Value);
                _logger.LogError($"RedeemCampaign: Failed to redeem campaign - {result.Key.ErrorCode} | {error.Description}");
                return new CampaignsWebResult<RedeemCampaignResult>(error);
            }

            try
            {
                var json = JsonConvert.DeserializeObject<RedeemCampaignResult>(result.Value);
                return new CampaignsWebResult<RedeemCampaignResult>(json);
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("RedeemCampaign: Failed to deserialize result", ex);
                // Unlike the other parse failures, this one also keeps the exception message as
                // the description.
                return new CampaignsWebResult<RedeemCampaignResult>(new CampaignError { Type = eCampaignsErrorType.SerializationFailure, Description = ex.Message });
            }
        }

        /// <summary>
        /// Builds the GetCampaigns body {installedExtensions:[UIDs], privateTokens:[...],
        /// publicTokens:[...]}.
        /// </summary>
        private string CreateCampaignsRequestJson()
        {
            dynamic request = new ExpandoObject();
            // Keeps only extensions that are installed, of extension member type, not bundled and
            // not components.
            var installedExtensions = LoginSession.Instance.ExtensionDataManager.GetExtensions().ToList()
                .Where(ext => ext.IsInstalled && ext.Type == Ixnevia.ODK.Common.Objects.MemberData.eMemberType.ExtensionType && !ext.IsBundled && !Constants.Extensions.IsComponent(ext.UID));

            request.installedExtensions = installedExtensions.Select(ext => ext.UID).ToArray();

            List<string> publicTokens;
            // A token lookup failure is only logged; the request still goes out with whatever list
            // the out parameter holds.
            if (!CampaignsRepository.GetPublicTokens(_campaignName, out publicTokens))
                _logger.LogError("CreateCampaignsRequestJson: Failed to get public tokens");

            List<string> privateTokens;
            if (!CampaignsRepository.GetPrivateTokens(_campaignName, out privateTokens))
                _logger.LogError("CreateCampaignsRequestJson: Failed to get private tokens");

            request.privateTokens = privateTokens;
            request.publicTokens = publicTokens;

            return JsonConvert.SerializeObject(request);
        }

        private object AddMuidToCampaignExtra(object extra)
        {
            if (extra == null)
            {
                // We add {} so JsonUtils.AddProperty can work with the extra object
                extra = new { };
            }

            string muid = LoginSession.Instance.IxneviaService.API.MachineGuid;
            // AddProperty's return value is what gets sent, so callers must use the returned
            // object rather than their original extra.
            return extra.AddProperty("muid", muid);
        }

        /// <summary>
        /// The description prefers the server's ErrorDetails. An unparsable body falls back to
        /// baseError text in the catch branch, where a null baseError gives a null description.
        /// </summary>
        private CampaignError CreateServerError(RestApiError? baseError, string json)
        {
            var campaignError = new CampaignError
            {
                Type = eCampaignsErrorType.WebRequestFailure
            };

            try
            {
                var error = JsonConvert.DeserializeObject<CampaignServerError>(json);
                // When error or ErrorDetails is null, baseError.ToString() is used, and a Nullable
                // with no value gives an empty string there.
                campaignError.Description = error?.ErrorDetails ?? baseError.ToString();
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Failed to deserialize server error", ex);
                campaignError.Description = baseError?.ToString();
            }

            return campaignError;
        }

        public void Disconnect() { }
        /// <summary>
        /// GetToken always returns an empty string and Disconnect does nothing.
        /// </summary>
        public string GetToken() { return string.Empty; }

        /// <summary>
        /// Only drops the request reference, so public methods that reach _rest afterwards find it
        /// null.
        /// </summary>
        public void Dispose()
        {
            _rest = null;
        }
    }
}
