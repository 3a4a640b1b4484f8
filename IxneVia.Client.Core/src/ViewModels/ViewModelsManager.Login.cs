namespace IxneVia.Client.Core.ViewModels
{
    public partial class ViewModelsManager
    {
        /// <summary>
        /// The view model of the login window opened under the window id.
        /// </summary>
        public WindowLoginViewModel WindowLoginVM(string i_WindowID) => getOrCreate(nameof(WindowLoginVM) + i_WindowID, () => new WindowLoginViewModel());
    }
}
