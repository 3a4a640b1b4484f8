/*
 * Tracks the connection state of a social account session and raises change notifications for it.
 * Assigning a new ConnectionStatus fires ConnectionStatusChanged, then PropertyChanged for
 * ConnectionStatus, then PropertyChanged for the derived IsConnected. Both bound views and plain
 * event listeners see each change. Assigning the value it already holds raises nothing.
 */
using Newtonsoft.Json.Linq;
using Ixnevia.Social.Common.Video;
using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.Client.CommonUtils.Utils;
using IxneVia.Client.CommonUtils.Web;
using IxneVia.Client.CommonUtils.Web.RestApi;
using System;
using System.ComponentModel;

namespace Ixnevia.Social.Common.Login
{
    public class SocialModel : ICSModel, INotifyPropertyChanged
    {
        #region Members

        private eCSConnectionStatus m_ConnectionStatus;

        #endregion

        /// <summary>
        /// True for both connected states; any other status reads as not connected.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return ConnectionStatus == eCSConnectionStatus.connected
                    || ConnectionStatus == eCSConnectionStatus.connectedWithMapping;
            }
        }

        #region ConnectionStatusChanged

        public event EventHandler ConnectionStatusChanged;

        public void OnConnectionStatusChanged(EventArgs i_Args)
        {
            ConnectionStatusChanged?.Invoke(this, i_Args);
        }

        #endregion

        public eCSConnectionStatus ConnectionStatus
        {
            get
            {
                return m_ConnectionStatus;
            }
            set
            {
                // Equal values return early, so repeated assignments don't produce repeated
                // events.
                if (m_ConnectionStatus != value)
                {
                    m_ConnectionStatus = value;

                    OnConnectionStatusChanged(EventArgs.Empty);
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(ConnectionStatus)));
                    // IsConnected has no field or setter of its own, so its change has to be
                    // announced here whenever the status it derives from changes.
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsConnected)));
                }
            }
        }

        public ICSAccount LoggedInUser { get; set; }

        /// <summary>
        /// Null while no user is set, instead of throwing.
        /// </summary>
        public string LoggedInUserID => LoggedInUser?.AccountID;

        public IAccountService AccountService { get; set; }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

        #endregion
    }
}
