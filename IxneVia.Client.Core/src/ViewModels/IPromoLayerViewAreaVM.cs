namespace IxneVia.Client.Core.ViewModels
{
    /// <summary>
    /// A view area that can show a promo layer message; the promo layer manager dismisses it.
    /// </summary>
    public interface IPromoLayerViewAreaVM
    {
        void DismissPromoViewArea();
    }
}
