namespace IxneVia.Client.Core.ViewModels
{
    public partial class ViewModelsManager
    {
        /// <summary>
        /// The in-game touch-control guidance: it opens and closes its window as the touch-control
        /// manager asks, and is that window's view model.
        /// </summary>
        public WindowTCGuidanceViewModel TCGuidanceVM => getOrCreate(nameof(TCGuidanceVM), () => new WindowTCGuidanceViewModel());

        /// <summary>
        /// The touch-control trial's timer: it opens and closes its window as the trial runs, and
        /// is that window's view model.
        /// </summary>
        public WindowTCTrialTimerViewModel TCTrialTimerVM => getOrCreate(nameof(TCTrialTimerVM), () => new WindowTCTrialTimerViewModel());
    }
}
