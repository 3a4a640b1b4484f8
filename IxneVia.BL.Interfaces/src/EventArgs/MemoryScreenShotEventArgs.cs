/*
 * Delivers a screenshot as raw bytes in memory, with a success flag and a RequestId that pairs the
 * result with its request.
 */
using System;
using IxneVia.BL.Interfaces.ObjectModel;

namespace IxneVia.BL.Interfaces.EventArgs
{
    public class MemoryScreenShotEventArgs : System.EventArgs
    {
        public byte[] Data { get; set; }

        /// <summary>
        /// Gets if succeded
        /// </summary>
        public bool IsSucceded { get; set; }

        public int RequestId { get; set; }
    }
}
