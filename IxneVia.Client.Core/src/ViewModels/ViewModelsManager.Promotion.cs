namespace IxneVia.Client.Core.ViewModels
{
    public partial class ViewModelsManager
    {
        public WindowPromotionViewModel WindowPromotionVM => getOrCreate(nameof(WindowPromotionVM), () => new WindowPromotionViewModel());
    }
}
