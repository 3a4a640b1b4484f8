using IxneVia.Client.API;
using System;

namespace IxneVia.Client.BL.IxneviaAdapter
{
    /// <summary>
    /// Carries the login result and how many attempts it took.
    /// </summary>
    public class LoginEventArgs : EventArgs
    {
        public int NumberOfTries { get; set; }
        public LoginResult Result { get; set; }
    }
}
