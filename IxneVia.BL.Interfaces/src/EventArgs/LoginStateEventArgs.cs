/*
 * Carries a view login state together with optional error message text.
 */
using System;
using IxneVia.BL.Interfaces.Enums;

namespace IxneVia.BL.Interfaces.EventArgs
{
    public class LoginStateEventArgs : System.EventArgs
    {
        public eViewLoginState LoginState { get; set; }

        public string ErrorMessage { get; set; }
    }
}
