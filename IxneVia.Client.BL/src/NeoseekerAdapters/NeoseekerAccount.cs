/*
 * Account adapter for a NeoseekerService: the constructor stores the given id in the base class's
 * m_AccountID, and DisplayName is a plain read/write field with no checks.
 */
using IxneVia.BL.Interfaces.BaseAdapters;
using IxneVia.Client.BL.BaseAdapters;
using IxneVia.Client.BL.Framework;

using IxneVia.BL.Interfaces;

namespace IxneVia.Client.BL.NeoseekerAdapters
{
    public class NeoseekerAccount : CSAccountAdapterBase
    {
        public NeoseekerAccount(NeoseekerService i_Service, string i_AccountId)
            : base(i_Service)
        {
            this.m_AccountID = i_AccountId;
        }

        private string m_DisplayName;

        public override string DisplayName
        {
            get { return this.m_DisplayName; }
            set { this.m_DisplayName = value; }
        }
    }
}
