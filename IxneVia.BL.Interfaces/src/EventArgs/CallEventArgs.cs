using System;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.ObjectModel;

namespace IxneVia.BL.Interfaces.EventArgs
{
    /// <summary>
    /// Base for call events. GroupCallEventArgs adds a list of callables.
    /// </summary>
    public class CallEventArgs : System.EventArgs
    {
        /// <summary>
        /// Gets callable object
        /// </summary>
        public ICallable Callable { get; set; }

        /// <summary>
        /// Gets call event type
        /// </summary>
        public eCallEventType CallEventType { get; set; }
    }
}
