/*
 * Enums that name system parameters, split by value type into string, bool and int keys. Alias
 * members reuse an earlier member's value, so two names identify the same parameter.
 */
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
        ExtensionsUpdateURL,
        PackagesUpdateBaseUrlGzip,
        PromoLayer_GeneralOption,
        /// <summary>
        /// FlashPlayerDownloadURL equals FlashInstallURL (2). A member appended after it would take
        /// the next value, 3, and clash with StoreApiServerBase, so new members belong before this
        /// line.
        /// </summary>
        FlashPlayerDownloadURL = FlashInstallURL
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

        HookRebootMessageEnabled,
        AutoLaunchEnabled,
        kSP_LogsUploadDisabled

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
        PromoLayerWindowEachXGames,
        PromoLayer_MinimumGamesTOShowWindow,
        /// <summary>
        /// The aliases start here, so new real members go above this line. A member appended after
        /// PromoLayer_WindowFrequency (12) would get 13, the value of
        /// PromoLayer_MinimumGamesTOShowWindow.
        /// </summary>
        PackagesUpdateNumberOfRetries = PackageUpdateRetries,
        PackagesUpdateInitialTimeoutInSeconds = PackageUpdateInitialTimeout,
        PackagesUpdateInitialSilentTimeoutInSeconds = PackageUpdateInitialSilentTimeout,
        PackagesUpdateCoolDownDelayInSeconds = PackageUpdateCoolDownDelay,
        PackagesUpdateNextCheckDelayInSeconds = PackageUpdateNextCheckDelay,
        SessionXforPromotionLayer = PromoLayerMessageEachXSession,
        /// <summary>
        /// Both this alias and SessionXforPromotionLayer resolve to 7. Enum.ToString on 7 may
        /// return any of the three names.
        /// </summary>
        PromoLayer_UserSessionsNumBeforePromo = PromoLayerMessageEachXSession,
        PromoLayer_PromoLayerMessageAfterGameTerminationInSecond = PromoLayerMessageAfterGameTerminationInSecond,
        PromoLayer_MessagesIntervalInHours = PromoLayerMessageIntervalHour,
        PromoLayer_WindowFrequency = PromoLayerWindowEachXGames
    }
}
