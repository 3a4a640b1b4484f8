using IxneVia.BL.Interfaces.Enums;
using System;

namespace IxneVia.BL.Interfaces.EventArgs
{
    /// <summary>
    /// The meaning of param depends on Status. It is zero when never set.
    /// </summary>
    public class EncoderStatusChangedEventArgs : System.EventArgs
    {
        /// <summary>
        /// A status changed param (depends on the status type)
        /// </summary>
        public int param { get; set; }  

        public eClientEncoderStatus Status { get; set; }

    }
}
