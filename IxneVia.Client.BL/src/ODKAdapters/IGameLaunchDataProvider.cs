using IxneVia.BL.Interfaces.ODKv2;
using IxneVia.BL.Interfaces.ODKv2.AppSettings;

namespace IxneVia.Client.BL.ODKAdapters
{
    /// <summary>
    /// Provides game launch Related data (targeting, launch events) for an app/extension
    /// </summary>
    public interface IGameLaunchDataProvider
    {
        /// <summary>
        /// Targeting data that decides which games the app launches for.
        /// </summary>
        GameTargetingData GameTargeting { get; }
        LaunchEvent[] LaunchEvents { get; }
    }
}
