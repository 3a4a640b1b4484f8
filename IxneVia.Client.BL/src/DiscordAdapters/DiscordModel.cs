/*
 * Discord model adding nothing to ASBaseModel; the given service goes straight to the base
 * constructor.
 */
using IxneVia.Client.BL.BaseAdapters;
using IxneVia.BL.Interfaces.AccountServices;

namespace IxneVia.Client.BL.DiscordAdapters
{
    public class DiscordModel : ASBaseModel
    {
        public DiscordModel(IAccountService service)
            : base(service)
        {
        }
    }
}
