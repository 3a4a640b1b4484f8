/*
 * Passes a certificate error's URL and code to handlers and returns their allow-or-deny choice
 * through the callback given at construction. Continue forwards the choice on every call and does
 * nothing when no callback was supplied.
 */
using System;

namespace IxneVia.BL.Interfaces.Web
{
    public class CertificateErrorEventArgs : System.EventArgs
    {
        public CertificateErrorEventArgs(string i_Url, int i_CertificateErrorCode, Action<bool> i_DecisionAction)
        {
            CertificateErrorCode = i_CertificateErrorCode;
            URL = i_Url;
            m_DecisionAction = i_DecisionAction;
        }

        public void Continue(bool i_Allow)
        {
            if (m_DecisionAction != null)
            {
                m_DecisionAction(i_Allow);
            }
        }

        public int CertificateErrorCode { get; private set; }

        public string URL { get; private set; }

        private Action<bool> m_DecisionAction;
    }
}
