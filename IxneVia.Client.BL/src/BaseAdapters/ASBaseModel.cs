using System;
using System.ComponentModel;
using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.ObjectModel;

namespace IxneVia.Client.BL.BaseAdapters
{
    /// <summary>
    /// Connection status and logged-in user of one account service. Reads and writes first give the
    /// service the chance to sync (syncRequired); changes raise PropertyChanged, and a status change
    /// also ConnectionStatusChanged.
    /// </summary>
    public class ASBaseModel : ICSModel
    {
        private readonly IAccountService m_Service;
        private eCSConnectionStatus m_ConnectionStatus;
        private ICSAccount m_LoggedInUser;

        public ASBaseModel(IAccountService i_Service)
        {
            m_Service = i_Service;
            LastConnectionStatusChangedTimeStamp = DateTime.Now;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler ConnectionStatusChanged;

        protected IAccountService Service
        {
            get { return m_Service; }
        }

        public IAccountService AccountService
        {
            get { return m_Service; }
        }

        protected virtual void syncRequired()
        {
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs i_Args)
        {
            PropertyChanged?.Invoke(this, i_Args);
        }

        public DateTime LastConnectionStatusChangedTimeStamp { get; private set; }

        public eCSConnectionStatus ConnectionStatus
        {
            get
            {
                syncRequired();
                return m_ConnectionStatus;
            }
            set
            {
                syncRequired();
                if (m_ConnectionStatus != value)
                {
                    m_ConnectionStatus = value;
                    LastConnectionStatusChangedTimeStamp = DateTime.Now;
                    OnPropertyChanged(new PropertyChangedEventArgs("ConnectionStatus"));
                    OnPropertyChanged(new PropertyChangedEventArgs("IsConnected"));
                    ConnectionStatusChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public bool IsConnected
        {
            get { return ConnectionStatus == eCSConnectionStatus.Connected; }
        }

        public ICSAccount LoggedInUser
        {
            get
            {
                syncRequired();
                return m_LoggedInUser;
            }
        }

        public string LoggedInUserID
        {
            get
            {
                ICSAccount user = LoggedInUser;
                return user != null ? user.AccountID : null;
            }
        }

        public void internalSetLoggedInUser(ICSAccount i_User)
        {
            syncRequired();
            if (m_LoggedInUser != i_User)
            {
                m_LoggedInUser = i_User;
                FireLoggedInUserChanged();
            }
        }

        /// <summary>Raises ConnectionStatusChanged again, for services that announce the status themselves.</summary>
        public void onConnectionStatusChanged(EventArgs i_Args)
        {
            ConnectionStatusChanged?.Invoke(this, i_Args);
        }

        /// <summary>
        /// Tells the listeners that the logged-in user, or its details, changed.
        /// </summary>
        public void FireLoggedInUserChanged()
        {
            OnPropertyChanged(new PropertyChangedEventArgs("LoggedInUser"));
            OnPropertyChanged(new PropertyChangedEventArgs("LoggedInUserID"));
        }
    }
}
