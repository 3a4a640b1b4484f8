using Newtonsoft.Json;

namespace IxneVia.Client.BL.Managers.Campaigns.DTOs
{
    public enum eCampaignsErrorType
    {
        WebRequestFailure,
        SerializationFailure,
        DBFailure
    }

    public class CampaignError
    {
        public eCampaignsErrorType Type { get; set; }

        public string Description { get; set; }

        public override string ToString()
        {
            return Type + ": " + Description;
        }
    }

    /// <summary>The body the campaigns server answers a failed request with.</summary>
    public class CampaignServerError
    {
        [JsonProperty("errorDetails")]
        public string ErrorDetails { get; set; }
    }

    /// <summary>A campaigns server answer: its data, or the error that took its place.</summary>
    public class CampaignsWebResult<T>
    {
        public CampaignsWebResult(T data)
        {
            Success = true;
            Data = data;
        }

        public CampaignsWebResult(CampaignError error)
        {
            Success = false;
            ErrorCode = error;
        }

        public bool Success { get; }

        public T Data { get; }

        public CampaignError ErrorCode { get; }
    }

    /// <summary>The server's answer to an invite: the referral link and the tokens it carries.</summary>
    public class GetReferralUrlResult
    {
        [JsonProperty("url")]
        public string URL { get; set; }

        [JsonProperty("privateToken")]
        public string PrivateToken { get; set; }

        [JsonProperty("publicToken")]
        public string PublicToken { get; set; }
    }

    public class RedeemCampaignResult
    {
        [JsonProperty("code")]
        public string Code { get; set; }
    }
}
