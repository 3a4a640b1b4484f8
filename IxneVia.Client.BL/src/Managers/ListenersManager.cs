/*
 * Tracks the OWTCPListener objects the client has opened, so they can be stopped by endpoint or
 * all at once. Creating a listener first stops any active one on the same address and port, then
 * records the new one. StopListener stops the matches and drops one from the list.
 * CloseAllActiveListeners stops every listener but keeps the entries.
 */
using System.Collections.Generic;
using IxneVia.Client.BL.Utils;

namespace IxneVia.Client.BL.Managers
{
    public class ListenersManager
    {
        private IList<OWTCPListener> m_ActiveListeners;
        /// <summary>
        /// The list is created on first access, so callers and the methods below never see null.
        /// </summary>
        public IList<OWTCPListener> ActiveListeners
        {
            get
            {
                if (m_ActiveListeners == null)
                {
                    m_ActiveListeners = new List<OWTCPListener>();
                }
                return m_ActiveListeners;
            }
        }

        internal void CloseAllActiveListeners()
        {
            foreach (OWTCPListener listener in ActiveListeners)
            {
                listener.StopListener();
            }
        }

        internal OWTCPListener CreateOWTCPListener(string i_IPAddress, int i_Port)
        {
            // Matching uses the port and the address string. An old listener on the same endpoint
            // is stopped but stays in the list.
            foreach (OWTCPListener activeListener in ActiveListeners)
            {
                if (activeListener.ListenerPort == i_Port
                    && activeListener.ListenerAddress == i_IPAddress)
                {
                    activeListener.StopListener();
                }
            }

            OWTCPListener newListener = new OWTCPListener(i_IPAddress, i_Port);

            ActiveListeners.Add(newListener);
            return newListener;
        }

        public void StopListener(OWTCPListener i_OWTCPListener)
        {
            // A null argument does nothing.
            if (i_OWTCPListener != null)
            {
                OWTCPListener listenerToRemove = null;
                // Matching is by endpoint, not by reference, so a different object for the same
                // address and port also counts. Every match is stopped, but only the last one
                // found is kept for removal.
                foreach (OWTCPListener activeListener in ActiveListeners)
                {
                    if (activeListener.ListenerAddress == i_OWTCPListener.ListenerAddress
                        && activeListener.ListenerPort == i_OWTCPListener.ListenerPort)
                    {
                        listenerToRemove = activeListener;
                        activeListener.StopListener();
                    }
                }
                // Removal happens after the loop because changing a List while foreach enumerates
                // it throws InvalidOperationException.
                if (listenerToRemove != null)
                {
                    ActiveListeners.Remove(listenerToRemove);
                }
            }
        }
    }
}
