namespace IxneVia.Client.Core.ViewModels.WindowMarketplaceViewModels.Enums
{
    /// <summary>
    /// What made the game-stats button change its state.
    /// </summary>
    public enum eGameStatsButtonStateChangeTrigger
    {
        SelectedCategoryChanged,
        StatsNotRelevantInSelectedView,
        LoadingIndicationChanged,
        LogeedInOrConnectionRestored,
        LoggedOutOrConnectionLost,
    }
}
