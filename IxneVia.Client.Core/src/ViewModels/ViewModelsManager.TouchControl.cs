namespace IxneVia.Client.Core.ViewModels
{
    public partial class ViewModelsManager
    {
        /// <summary>
        /// The view model of the touch-control settings window of one game class.
        /// </summary>
        public WindowTCSettingsViewModel ODKGenericTCVM(string i_WindowID) => getOrCreate(nameof(ODKGenericTCVM) + i_WindowID, () => new WindowTCSettingsViewModel());
    }
}
