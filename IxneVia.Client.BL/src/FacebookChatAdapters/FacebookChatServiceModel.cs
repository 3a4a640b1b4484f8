/*
 * Service model for Facebook chat; it adds no behavior to the Purplizer base model.
 */
using IxneVia.Client.BL.PurplizerAdapters;

namespace IxneVia.Client.BL.FacebookChatAdapters
{
    public class FacebookChatServiceModel : PurplizerServiceModelBase
    {
        public FacebookChatServiceModel(PurplizerServiceBase i_Service) : base(i_Service)
        {
        }
    }
}
