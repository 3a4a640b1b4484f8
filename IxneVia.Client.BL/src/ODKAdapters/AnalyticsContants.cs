namespace IxneVia.Client.BL.ODKAdapters
{
    /// <summary>The names of the extra fields that go with an app's analytics events.</summary>
    public static class AnalyticsContants
    {
        public const string ExtraAppId = "app_id";
        public const string ExtraAppChannel = "app_channel";
        public const string ExtraAppVersion = "app_version";
        public const string ExtraParentAppId = "parent_app_id";
        public const string ExtraSource = "source";
        public const string ExtraStoreOrigin = "store_origin";
        public const string ExtraAppUtmSource = "utm_source";
        public const string ExtraAppUtmMedium = "utm_medium";
        public const string ExtraAppUtmCampaign = "utm_campaign";
        public const string ExtraAppUtmTerm = "utm_term";
        public const string ExtraAppUtmContent = "utm_content";
        public const string ExtraAppReferrer = "referrer";
    }
}
