/*
 * Keeps client-side TeamSpeak state as a bindable model over a TeamSpeakService: process status,
 * connection state, current channel, buddy list and the current game's TS3 flag. Each accessor
 * first calls syncRequired, which hands off to the service's CheckSync. Setters store and announce
 * a value only when it differs from the current one. Most announce through PropertyChanged,
 * process status through both PropertyChanged and its own event, and State through StateChanged
 * alone. IsConnected is derived from State rather than stored.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using IxneVia.BL.Interfaces;
using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.BL.Interfaces.BaseAdapters;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL.BaseAdapters;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.BL.Interfaces.ObjectModel;

namespace IxneVia.Client.BL.TeamSpeakAdapters
{
    public class TeamSpeakModel : ASBaseModel
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);

        private eTeamSpeakProcessStatus m_TeamSpeakProcessStatus;
        public event EventHandler TeamSpeakProcessStatusChanged;
        private void onTeamSpeakProcessStatusChanged(EventArgs i_Args)
        {
            if (TeamSpeakProcessStatusChanged != null)
            {
                TeamSpeakProcessStatusChanged(this, i_Args);
            }
        }
        public eTeamSpeakProcessStatus TeamSpeakProcessStatus
        {
            get { syncRequired(); return m_TeamSpeakProcessStatus; }
            set
            {
                syncRequired();
                
                // A real change is logged, then PropertyChanged fires, then
                // TeamSpeakProcessStatusChanged, in that order. Reassigning the current status
                // does none of these.
                if (m_TeamSpeakProcessStatus != value)
                {
                    m_TeamSpeakProcessStatus = value;
                    s_Logger.LogInfo("Process Status Changed to: " + m_TeamSpeakProcessStatus.ToString());
                    OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("TeamSpeakProcessStatus"));
                    onTeamSpeakProcessStatusChanged(EventArgs.Empty);
                }
            }
        }

        private TeamSpeakService teamSpeakService
        {
            // Throws InvalidCastException if the model was built over a service that is not a
            // TeamSpeakService.
            get { return (TeamSpeakService)Service; }
        }

        protected override void syncRequired()
        {
            teamSpeakService.CheckSync();
        }

        private bool m_CurrentGameSupportsTS3;
        /// <summary>
        /// Created once and never replaced, so the Buddies getter always returns this same instance
        /// and callers edit it in place.
        /// </summary>
        private readonly BOCDictionary<ICSAccount> m_Buddies = new BOCDictionary<ICSAccount>();
        private string m_CurrentChannel;
        private eTeamSpeakState m_State;

        public TeamSpeakModel(IAccountService i_Service)
            : base(i_Service)
        {
            // Assigned to the field directly rather than through the State setter, so construction
            // neither logs nor raises StateChanged.
            m_State = eTeamSpeakState.Disconnected;
        }

        /// <summary>
        /// The property name and the field name say opposite things, and the change notice uses
        /// the property's own name.
        /// </summary>
        public bool CurrentGameNotSupportsTS3
        {
            get { syncRequired(); return m_CurrentGameSupportsTS3; }
            set
            {
                syncRequired();
                if (m_CurrentGameSupportsTS3 != value)
                {
                    m_CurrentGameSupportsTS3 = value;
                    OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("CurrentGameNotSupportsTS3"));
                }
            }
        }

        public string CurrentChannel
        {
            get { syncRequired(); return m_CurrentChannel; }
            set
            {
                syncRequired();
                if (m_CurrentChannel != value)
                {
                    m_CurrentChannel = value;
                    OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("CurrentChannel"));
                }
            }
        }

        public BOCDictionary<ICSAccount> Buddies
        {
            get { syncRequired(); return m_Buddies; }
        }

        public event EventHandler StateChanged;
        private void onStateChanged(EventArgs i_Args)
        {
            if (StateChanged != null)
            {
                StateChanged(this, i_Args);
            }
        }
        public eTeamSpeakState State
        {
            get { syncRequired(); return m_State; }
            internal set
            {
                syncRequired();
                // Only StateChanged is raised here, and no PropertyChanged notice is sent for
                // State. Listeners must subscribe to that event.
                if (m_State != value)
                {
                    // Logged before the field is overwritten so the message can report both the
                    // old and the new state.
                    s_Logger.LogInfo("State changed from {0} to {1}", m_State, value);
                    m_State = value;
                    onStateChanged(EventArgs.Empty);
                }
            }
        }
        public bool IsConnected
        {
            // Reads State through its getter, so this also runs the sync check. It is true only
            // for the two Connected states; Disconnected, for example, gives false.
            get { return (State == eTeamSpeakState.Connected_WithGameChat || State == eTeamSpeakState.Connected_NoGameChat); }
        }

    }
}
