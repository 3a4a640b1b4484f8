namespace IxneVia.Client.Core.ViewModels
{
    public partial class ViewModelsManager
    {
        public WindowWebAppGenericViewModel WebAppGenericVM(string i_WindowID) => getOrCreate(nameof(WebAppGenericVM) + i_WindowID, () => new WindowWebAppGenericViewModel());
    }
}
