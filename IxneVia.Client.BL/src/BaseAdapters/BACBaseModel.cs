/*
 * Account-service model that adds a buddy collection keyed by account. Every read of Buddies first
 * calls the base model's syncRequired and then returns the same dictionary instance.
 */
using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.Client.BL.BaseAdapters;

namespace IxneVia.Client.BL.BaseAdapters
{
    public class BACBaseModel : ASBaseModel
    {
        private readonly BOCDictionary<ICSAccount> m_Buddies = new BOCDictionary<ICSAccount>();

        public BACBaseModel(IAccountService i_Service)
            : base(i_Service)
        {
        }

        public BOCDictionary<ICSAccount> Buddies
        {
            get
            {
                syncRequired();
                return m_Buddies;
            }
        }
    }
}
