/*
 * Carries the result of a login attempt and the number of tries, for login events.
 */
using IxneVia.Client.API;
using System;
using LoginResult = IxneVia.Client.BL.Managers.Login.Ixnevia.IxneviaLoginResult;

namespace IxneVia.Client.BL.IxneviaAdapter
{
    public class LoginEventArgs : EventArgs
    {
        public int NumberOfTries { get; set; }
        public LoginResult Result { get; set; }
    }
}
