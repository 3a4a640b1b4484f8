/*
 * Carries a set of accounts keyed by string, so handlers can look up an account without scanning.
 */
using System;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.BL.Interfaces.DataStructures;

namespace IxneVia.BL.Interfaces.EventArgs
{
    public class AccountsEventArgs : System.EventArgs
    {
        public BOCDictionary<ICSAccount> Accounts { get; set; }
    }
}
