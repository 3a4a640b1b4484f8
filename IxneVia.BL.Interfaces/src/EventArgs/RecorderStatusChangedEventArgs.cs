/*
 * Carries the new recorder status.
 */
using IxneVia.BL.Interfaces.Enums;
using System;

namespace IxneVia.BL.Interfaces.EventArgs
{
    public class RecorderStatusChangedEventArgs : System.EventArgs
    {
        public eClientRecorderStatus Status { get; set; }
    }
}
