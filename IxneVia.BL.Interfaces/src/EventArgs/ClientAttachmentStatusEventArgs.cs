/*
 * Carries the client attachment status that an event reports.
 */
using IxneVia.BL.Interfaces.Enums;
using System;

namespace IxneVia.BL.Interfaces.EventArgs
{
    public class ClientAttachmentStatusEventArgs : System.EventArgs
    {
        public eClientAttachmentStatus ClientAttachmentStatus { get; set; }
    }
}
