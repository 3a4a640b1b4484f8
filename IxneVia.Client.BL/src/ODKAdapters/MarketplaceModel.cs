/*
 * Marketplace model that only passes its service to MarketplaceBaseNotifiable.
 */
namespace IxneVia.Client.BL.ODKAdapters
{
    public class MarketplaceModel : MarketplaceBaseNotifiable
    {
        public MarketplaceModel(MarketplaceService i_Service)
            : base(i_Service)
        {
        }
    }
}
