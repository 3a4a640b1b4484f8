using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.BL.Interfaces.Authentication;
using IxneVia.Client.BL.AccountServices;
using IxneVia.Client.BL.AccountServices.Authenticators;
using IxneVia.Client.BL.BaseAdapters;
using IxneVia.Client.Interfaces.AccountServices;

namespace IxneVia.Client.BL.NeoseekerAdapters
{
    /// <summary>
    /// Model for the Neoseeker service; all behavior comes from ASBaseModel.
    /// </summary>
    public class NeoseekerModel : ASBaseModel
    {
        public NeoseekerModel(NeoseekerService i_Service) : base(i_Service) { }
    }
}
