/*
 * Service model for the Ixnevia chat service; it adds nothing to its base and only passes the
 * service on to it.
 */
using IxneVia.Client.BL.PurplizerAdapters;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.Client.BL.Utils;

namespace IxneVia.Client.BL.IxneviaChatAdapters
{
    public class IxneviaChatServiceModel : PurplizerServiceModelBase
    {
        public IxneviaChatServiceModel(PurplizerServiceBase i_Service)
            : base(i_Service)
        {
        }
    }
}
