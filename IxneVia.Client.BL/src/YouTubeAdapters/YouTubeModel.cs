/*
 * Adds nothing to ASBaseModel; it only hands the account service to the base constructor.
 */
using IxneVia.Client.BL.BaseAdapters;
using IxneVia.BL.Interfaces.AccountServices;

namespace IxneVia.Client.BL.YouTubeAdapters
{
    public class YouTubeModel : ASBaseModel
    {
        public YouTubeModel(IAccountService service) : base(service) { }
    }
}
