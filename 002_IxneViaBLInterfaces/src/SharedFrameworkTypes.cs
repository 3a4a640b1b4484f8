using IxneVia.Client.CommonUtils.SharedFramework;

namespace IxneVia.Client.BL
{
    /// <summary>
    /// Members in these three enums take implicit values by position, so inserting one mid-list
    /// renumbers every member after it.
    /// </summary>
    public enum eSystemParamTypeString
    {
        PackageUpdateURL,
        IntrusiveAdsLevel,
        FlashInstallURL,
        StoreApiServerBase,
        ExtensionsUpdateURL
    }

    public enum eSystemParamTypeBool
    {
        UseNewMoodText,

        SkypeDisabled,

        CollectAndSendInjectionFailureData,

        NotificationAnalyticsDisabled,

        SendProcessRunAnalytics,

        EnableOverlayExceptionSending,
        
        SendOverlayHookingError,

        HookRebootMessageEnabled

    }

    public enum eSystemParamTypeInt
    {
        // Package Update service
        PackageUpdateRetries,
        PackageUpdateInitialTimeout,
        PackageUpdateInitialSilentTimeout,
        PackageUpdateCoolDownDelay,
        PackageUpdateNextCheckDelay,
        SessionEndIdleMin,
        SessionResetIdleDay,
        PromoLayerMessageEachXSession,
        PromotionsCheckIntervalInSec,
        PromoLayerMessageAfterGameTerminationInSecond,
        PromoLayerMessageIntervalHour,
        AdsFrequency,
        PromoLayerWindowEachXGames
    }
}
