/*
 * Holds an IxneviaService's connection state and logged-in account, logging each change and
 * raising StateChanged only when the state actually changes. It starts disconnected, with an
 * account whose UserName is a fixed string, so LoggedInAccount is not null at first. Only code in
 * the same assembly can set either value.
 */
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.CommonUtils.Logging;
using System;
using System.Runtime.CompilerServices;

namespace IxneVia.Client.BL.IxneviaAdapter
{
    public class IxneviaModel
    {
        private readonly static ILogger s_Logger = LogHelper.GetLogger(false);

        private IxneviaService m_Service;
        eIxneviaServiceState m_State;
        IxneviaAccount m_LoggedInAccount;

        public IxneviaModel(IxneviaService i_Service)
        {
            m_Service = i_Service;
            m_State = eIxneviaServiceState.DisconnectedFromService;
            m_LoggedInAccount = new IxneviaAccount { UserName = "OW_Dummy" };
        }

        public event EventHandler StateChanged;

        private void onStateChanged(EventArgs i_Args)
        {
            if (StateChanged != null)
            {
                StateChanged(this, i_Args);
            }
        }

        /// <summary>
        /// Both accessors call the service's CheckSync before reading or writing the field.
        /// </summary>
        public eIxneviaServiceState State
        {
            get
            {
                m_Service.CheckSync();
                return m_State;
            }
            internal set
            {
                m_Service.CheckSync();
                if (m_State != value)
                {
                    s_Logger.LogInfo("State changed from {0} to {1}", m_State, value);
                    m_State = value;
                    // The event fires after the field is updated, so handlers that read State see
                    // the new value; assigning the current value again raises nothing.
                    onStateChanged(EventArgs.Empty);
                }
            }
        }

        public IxneviaAccount LoggedInAccount
        {
            get
            {
                return m_LoggedInAccount;
            }
            internal set
            {
                m_Service.CheckSync();
                // The comparison is by reference, so a different object with the same UserName
                // still replaces the old one; null is accepted and logged as "null".
                if (!object.ReferenceEquals(m_LoggedInAccount, value))
                {
                    s_Logger.LogInfo("LoggedInAccount changed to {0}", value == null ? "null" : value.UserName);
                    m_LoggedInAccount = value;
                }
            }
        }
    }
}
