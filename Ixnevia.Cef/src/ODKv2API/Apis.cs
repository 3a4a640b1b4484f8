namespace ODKv2API
{
    // The app-facing APIs. Page script reaches their methods by name (ODKv2APIHelper looks them up
    // on the object), so an interface declares only what native callers use through it.

    /// <summary>The root API object of an app page.</summary>
    public interface IIxneviaAPI : IApiInstance
    {
        IIxneviaWindows windows { get; }
    }

    public interface IIxneviaWindows : IApiInstance
    {
        void bringToFront();
    }

    public interface IIxneviaExtensions : IApiInstance
    {
        IIxneviaCurrentExtension current { get; }

        void launch(string i_UID, object i_Parameter = null);

        /// <summary>Closes and starts again the calling app.</summary>
        void relaunch();
    }

    public interface IIxneviaExtensions_Internal : IApiInstance
    {
    }

    public interface IIxneviaCurrentExtension : IApiInstance
    {
        void getManifest(JSFunctionDescriptor callback);
    }

    public interface IIxneviaUtils : IApiInstance
    {
        void openUrlInDefaultBrowser(string url);
    }

    public interface IIxneviaLog : IApiInstance
    {
    }

    public interface IIxneviaStreaming : IApiInstance
    {
    }

    public interface IIxneviaSettings : IApiInstance
    {
    }

    public interface IIxneviaGames : IApiInstance
    {
    }

    public interface IIxneviaMedia : IApiInstance
    {
    }

    public interface IIxneviaProfile : IApiInstance
    {
    }

    public interface IIxneviaInternalProfile : IApiInstance
    {
    }

    public interface IIxneviaInternalPerf : IApiInstance
    {
    }

    public interface IIxneviaInternalGamesSettings : IApiInstance
    {
    }

    public interface IIxneviaBenchmarking : IApiInstance
    {
    }

    public interface IIxneviaCampaigns : IApiInstance
    {
    }

    public interface IIxneviaCampaignsCrossApp : IApiInstance
    {
    }

    public interface IIxneviaGameEvents : IApiInstance
    {
    }

    public interface IIxneviaGameEventsProvider : IApiInstance
    {
    }

    public interface IIxneviaTrackedGames : IApiInstance
    {
    }

    public interface IIxneviaSubscription : IApiInstance
    {
    }

    // Older APIs, still served to the pages that use them.
    public interface IIxneviaCommon : IApiInstance
    {
    }

    public interface IIxneviaMarketplace : IApiInstance
    {
    }

    public interface IIxneviaPromotions : IApiInstance
    {
    }

    public interface IIxneviaGamesStore : IApiInstance
    {
    }

    public interface IIWolfAPI : IApiInstance
    {
    }

    // The store app's API.
    public interface IStoreApi : IApiInstance
    {
    }

    public interface IStoreWindowApi : IApiInstance
    {
    }

    public interface IStoreAppsApi : IApiInstance
    {
    }

    public interface IStoreSkinsApi : IApiInstance
    {
    }

    public interface IStoreGamesApi : IApiInstance
    {
    }

    public interface IStoreGamesSettingsApi : IApiInstance
    {
    }

    public interface IStoreLoginApi : IApiInstance
    {
    }

    public interface IStoreSubscriptionsApi : IApiInstance
    {
    }
}

namespace ODKv2API.Launchers
{
    public interface IIxneviaLauncherEventsProvider : IApiInstance
    {
    }
}

namespace ODKv2API.Internal
{
    public interface IIxneviaInternalSettingsExtensions : IApiInstance
    {
    }

    public interface IIxneviaInternalSettingsHotkeys : IApiInstance
    {
    }

    public interface IIxneviaInternalSettingsPrivacy : IApiInstance
    {
    }
}

namespace Ixnevia.ODK.Common.ODKv2API
{
    // The newer API classes name these under this namespace; they are the same contracts.

    public interface IIxneviaAPI : global::ODKv2API.IIxneviaAPI
    {
    }

    public interface IIxneviaCurrentExtension : global::ODKv2API.IIxneviaCurrentExtension
    {
    }

    public interface IIxneviaCaptureSettings : global::ODKv2API.IApiInstance
    {
    }
}
