namespace IxneVia.Client.Core.ViewModels.WindowMarketplaceViewModels.Enums
{
    /// <summary>
    /// How the game-stats button is shown or hidden: at once, after a delay, or with a quick fade.
    /// </summary>
    public enum eGameStatsButtonDisplayState
    {
        ImmediateOff,
        ImmediateOn,
        DelayedOff,
        DelayedOn,
        QuickFadeIn,
        QuickFadeOut,
    }
}
