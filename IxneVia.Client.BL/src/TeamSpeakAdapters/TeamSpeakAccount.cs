/*
 * Holds the live state of one TeamSpeak user account (talking, talk power, mute flags, away
 * status, display name and channel) for observers to track. Every property except CurrentChannelID
 * first runs the owning service's sync check. On set, each of those properties compares the new
 * value with its stored field and raises PropertyChanged under its own name only when the value
 * differs. The constructor pushes the initial nickname and input-mute flag through these same
 * setters.
 */
using IxneVia.BL.Interfaces;
using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.BL.Interfaces.BaseAdapters;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.ObjectModel;

namespace IxneVia.Client.BL.TeamSpeakAdapters
{
    public class TeamSpeakAccount : CSAccountAdapterBase
    {
        private bool m_IsTalking;
        private int m_ClientTalkPower;
        private bool m_IsInputMuted;
        private bool m_IsOutputMuted;
        private bool m_IsAway;
        private string m_DisplayName;

        private int type { get; set; }

        public bool IsTalking
        {
            get { CheckSync(); return m_IsTalking; }
            set
            {
                CheckSync();
                // Assigning a value equal to the current one raises nothing; for example, setting
                // true twice notifies listeners once.
                if (m_IsTalking != value)
                {
                    m_IsTalking = value;
                    OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("IsTalking"));
                }
            }
        }

        public int ClientTalkPower
        {
            get { CheckSync(); return m_ClientTalkPower; }
            set
            {
                CheckSync();
                if (m_ClientTalkPower != value)
                {
                    m_ClientTalkPower = value;
                    OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("ClientTalkPower"));
                }
            }
        }
        public bool IsInputMuted
        {
            get { CheckSync(); return m_IsInputMuted; }
            set
            {
                CheckSync();
                if (m_IsInputMuted != value)
                {
                    m_IsInputMuted = value;
                    OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("IsInputMuted"));
                }
            }
        }
        public bool IsOutputMuted
        {
            get { CheckSync(); return m_IsOutputMuted; }
            set
            {
                CheckSync();
                if (m_IsOutputMuted != value)
                {
                    m_IsOutputMuted = value;
                    OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("IsOutputMuted"));
                }
            }
        }
        public bool IsAway
        {
            get { CheckSync(); return m_IsAway; }
            set
            {
                CheckSync();
                if (m_IsAway != value)
                {
                    m_IsAway = value;
                    OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("IsAway"));
                }
            }
        }
        public override string DisplayName
        {
            get { CheckSync(); return m_DisplayName; }
            set
            {
                CheckSync();
                if (m_DisplayName != value)
                {
                    m_DisplayName = value;
                    OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("DisplayName"));
                }
            }
        }
        /// <summary>
        /// Unlike the other properties, this one skips the sync check and raises no change notice.
        /// </summary>
        public int CurrentChannelID { get; set; }

        /// <summary>
        /// The account ID is written straight into the base field, but the nickname and mute flag
        /// go through their setters. Each therefore runs the sync check and notifies only if it
        /// differs from the field's default, so a false i_InputMuted or a null i_NickName raises
        /// nothing.
        /// </summary>
        public TeamSpeakAccount(IAccountService i_Service, string i_AccountID, string i_NickName, bool i_InputMuted)
            : base(i_Service)
        {
            base.m_AccountID = i_AccountID;
            DisplayName = i_NickName;
            IsInputMuted = i_InputMuted;
        }

        /// <summary>
        /// Casts the inherited m_CommunityService to TeamSpeakService; any other service type
        /// throws InvalidCastException on the first property access, including from inside the
        /// constructor.
        /// </summary>
        private void CheckSync()
        {
            ((TeamSpeakService)m_CommunityService).CheckSync();
        }
    }
}
