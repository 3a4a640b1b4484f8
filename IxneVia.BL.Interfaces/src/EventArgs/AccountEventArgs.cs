using System;
using IxneVia.BL.Interfaces.ObjectModel;

namespace IxneVia.BL.Interfaces.EventArgs
{
    /// <summary>
    /// Event arguments for any event that applies to a single account
    /// </summary>
    public class AccountEventArgs : System.EventArgs
    {
        /// <summary>
        /// Gets account associated with the event
        /// </summary>
        public ICSAccount Account { get; set; }
    }
}
