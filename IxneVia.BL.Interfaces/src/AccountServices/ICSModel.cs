/*
 * Describes the connection side of an account service: connection status with a change event, the
 * logged-in user and its ID, and a back-reference to the service, whose own Model points here.
 */
using System;
using System.ComponentModel;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.BL.Interfaces.Enums;

namespace IxneVia.BL.Interfaces.AccountServices
{
    public interface ICSModel : INotifyPropertyChanged
    {
        bool IsConnected { get; }
        eCSConnectionStatus ConnectionStatus { get; set; }
        event EventHandler ConnectionStatusChanged;
        ICSAccount LoggedInUser { get; }
        string LoggedInUserID { get; }
        IAccountService AccountService { get; }

    }
}
