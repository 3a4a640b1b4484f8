using System;
using System.Collections.Generic;
using IxneVia.BL.Interfaces.ObjectModel;

namespace IxneVia.BL.Interfaces.EventArgs
{
    /// <summary>
    /// The host is an ICSAccount, while participants are ICallable. The list is null unless set.
    /// </summary>
    public class ConferenceParticipantsEventArgs : System.EventArgs
    {
        /// <summary>
        /// Gets conference host
        /// </summary>
        public ICSAccount ConferenceHost { get; set; }

        /// <summary>
        /// Gets conference participants list
        /// </summary>
        public IList<ICallable> ConferenceParticipants { get; set; }
    }
}
