namespace IxneVia.Client.CommonUtils.Features
{
    /// <summary>
    /// Switches of the client's browser and windows; all off unless overridden.
    /// </summary>
    public static class CommonFeatures
    {
        public static readonly Feature kEnableDevtools = new Feature("enable-devtools");
        public static readonly Feature kEnableCefLogger = new Feature("enable-cef-logger");
        public static readonly Feature kUseWWWIxneviaDomain = new Feature("use-www-ixnevia-domain");
        public static readonly Feature kUseNaiveCEFUA = new Feature("use-naive-cef-ua");
        public static readonly Feature kProcessPerAdConatiner = new Feature("process-per-ad-container");
        public static readonly Feature kForceOSRIngameDpiUnaware = new Feature("force-osr-ingame-dpi-unaware");
        public static readonly Feature kEnableWPFSofwareRendering = new Feature("enable-wpf-software-rendering");
        public static readonly Feature kChangeReferrerIfOWAdDomainChanges = new Feature("change-referrer-if-ad-domain-changes");
    }
}
