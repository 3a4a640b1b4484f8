/*
 * Holds the Steam connection state for one SteamService, starting as Disconnected. Every state
 * read or write passes through syncRequired, which the base model also calls, and that runs the
 * service's CheckSync. Setting a different state logs the old and new value and then raises
 * StateChanged. Setting the same value again does nothing.
 */
using System;
using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL.BaseAdapters;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.Client.CommonUtils.SharedFramework;

namespace IxneVia.Client.BL.SteamAdapters
{
    public class SteamModel : BACBaseModel
    {
        public event EventHandler StateChanged;

        private SteamService steamService { get { return Service as SteamService; } }

        protected override void syncRequired()
        {
            steamService.CheckSync();
        }

        private eSteamServiceState m_State;

        public SteamModel(SteamService i_Service) : base(i_Service)
        {
            m_State = eSteamServiceState.Disconnected;
        }
    
        private void onStateChanged(EventArgs i_Args)
        {
            if (StateChanged != null)
                StateChanged(this, i_Args);
        }

        public eSteamServiceState State
        {
            get
            {
                syncRequired();

                return m_State;
            }
            internal set
            {
                syncRequired();

                if (m_State != value)
                {
                    SteamService.LogInfo("State changed from {0} to {1}", m_State, value);

                    // The field is updated before StateChanged fires, so handlers that read State
                    // see the new value.
                    m_State = value;

                    onStateChanged(EventArgs.Empty);
                }
            }
        }

    }
}
