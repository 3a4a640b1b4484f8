/*
 * Declares the login contract: credential login as a bool or as an eLoginResult, logout, chat
 * reconnect, storing login details, and reads of token, name, error and connection status, with an
 * event for status changes. It also declares a callback type that carries a success flag, data and
 * an error code.
 */
using System;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.ObjectModel;
using IxneVia.Client.BL.Properties;

namespace IxneVia.Client.BL.Managers
{
    public interface ILoginService
    {
        bool Login(string i_Username, string i_Password);
        eLoginResult LoginWithResult(string i_Username, string i_Password);
        void Logout();
        void ReconnectToIxneviaChat();
        void SetLoginDetails(string i_UsernameOrEmail, string i_Username, string i_Password, string i_Token);

        string LoggedInUserToken { get; }
        string LoggedInUserName { get; }
        string ErrorMessage { get; }
        eCSConnectionStatus ConnectionStatus { get; }

        event Action<eCSConnectionStatus> ConnectionStatusChanged;
    }

    public delegate void SuccessAndDataCallback(bool i_IsSuccessful, string i_Data,int errorCode);
}
