/*
 * Event arguments that carry a single settable integer Id.
 */
using System;

namespace IxneVia.Client.BL.Managers
{
    public class InternalMemoryScreenshotEventArgs : EventArgs
    {
        public int Id { get; set; }
    }
}
