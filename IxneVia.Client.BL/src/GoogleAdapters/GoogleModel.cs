/*
 * Holds a Google service's state and announces changes through StateChanged. Each read or write of
 * State first asks the service to check its sync. A write with a new value logs the change, stores
 * it and raises the event. Writing the current value again does nothing beyond the sync check.
 */
using IxneVia.Client.BL.BaseAdapters;
using IxneVia.BL.Interfaces.Enums;
using System;

namespace IxneVia.Client.BL.GoogleAdapters
{
    public class GoogleModel : ASBaseModel
    {
        private eGoogleServiceState m_State;

        /// <summary>
        /// The cast throws InvalidCastException if Service is not a GoogleService.
        /// </summary>
        private GoogleService googleService
        {
            get
            {
                return (GoogleService)Service;
            }
        }

        protected override void syncRequired()
        {
            googleService.CheckSync();
        }

        public GoogleModel(GoogleService i_Service)
            : base(i_Service)
        {
            m_State = eGoogleServiceState.Init;
        }
        #region GoogleService
        public event System.EventHandler StateChanged;
        void onStateChanged(System.EventArgs i_Args)
        {
            if (StateChanged != null)
            {
                StateChanged(this, i_Args);
            }
        }

        public eGoogleServiceState State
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
                    GoogleService.LogInfo("State changed from {0} to {1}", m_State, value);
                    m_State = value;
                    onStateChanged(EventArgs.Empty);
                }
            }
        }
        #endregion
    }
}
