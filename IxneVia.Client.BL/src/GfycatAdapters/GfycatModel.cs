/*
 * Gfycat model that adds nothing to ASBaseModel beyond passing the owning service to its
 * constructor.
 */
using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL.BaseAdapters;
using IxneVia.Client.BL.SocialAdapters.Common.VideoPage;

namespace IxneVia.Client.BL.GfycatAdapters
{
    public class GfycatModel : ASBaseModel
    {
        public GfycatModel(IAccountService service) : base(service) {}
    }
}
