/*
 * Pairs a promo message view model, fixed at construction, with the view area showing it, which
 * can be assigned later.
 */
namespace IxneVia.Client.Core.ViewModels
{
    public class PromoLayerManagerMessageData
    {
        public PromoLayerManagerMessageData(PromoLayerMessageViewModel i_MessageVM)
        {
            MessageVM = i_MessageVM;
        }

        public PromoLayerMessageViewModel MessageVM { get; private set; }
        public IPromoLayerViewAreaVM ViewAreaVM { get; set; }
    }
}
