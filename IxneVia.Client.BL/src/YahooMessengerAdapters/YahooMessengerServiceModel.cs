/*
 * Service model that adds nothing to PurplizerServiceModelBase and is created by
 * YahooMessengerService's factory override.
 */
using IxneVia.Client.BL.PurplizerAdapters;

namespace IxneVia.Client.BL.YahooMessengerAdapters
{
    public class YahooMessengerServiceModel : PurplizerServiceModelBase
    {
        public YahooMessengerServiceModel(PurplizerServiceBase i_Service) : base(i_Service)
        {
        }
    }
}
