/*
 * Builds an account adapter for a Google service. The display name is the part of the account id
 * before the first '@', so "name@host" shows as "name", while an id without '@' is shown in full.
 */
using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.BL.Interfaces.BaseAdapters;
using System;
using System.Linq;

namespace IxneVia.Client.BL.GoogleAdapters
{
    public class GoogleAccount : CSAccountAdapterBase
    {
        private string m_DisplayName;

        public GoogleAccount(GoogleService i_Service, string i_AccountId)
            : base(i_Service)
        {
            m_AccountID = i_AccountId;
            m_DisplayName = m_AccountID;
            if (m_DisplayName.Contains('@'))
            {
                m_DisplayName = m_DisplayName.Substring(0, m_DisplayName.IndexOf('@'));
            }
        }

        public override string DisplayName
        {
            get { return m_DisplayName; }
        }
    }
}
