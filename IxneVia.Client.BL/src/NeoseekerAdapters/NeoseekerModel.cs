/*
 * Model that only passes its NeoseekerService to the ASBaseModel constructor and adds no members.
 */
using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.Client.BL.BaseAdapters;

namespace IxneVia.Client.BL.NeoseekerAdapters
{
    public class NeoseekerModel : ASBaseModel
    {
        public NeoseekerModel(NeoseekerService i_Service) : base(i_Service) { }
    }
}
