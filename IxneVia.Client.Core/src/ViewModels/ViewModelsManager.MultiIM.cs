namespace IxneVia.Client.Core.ViewModels
{
    public partial class ViewModelsManager
    {
        public WindowMultiIMViewModel MultiIMVM => getOrCreate(nameof(MultiIMVM), () => new WindowMultiIMViewModel());
    }
}
