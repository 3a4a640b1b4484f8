/*
 * Carries a snapshot of a file transfer: byte counts sent and received, their totals, a progress
 * value, an average download rate and a flag for a transfer that is no longer in progress. Byte
 * counts are doubles, and Progress is an int.
 */
using System;
using IxneVia.BL.Interfaces.EventArgs;
using IxneVia.BL.Interfaces.Enums;

namespace IxneVia.BL.Interfaces.EventArgs
{
    public class FileTransferProgressChangedEventArgs: System.EventArgs
    {
        public FileTransferProgressChangedEventArgs() : base()
        {
        }

        public double BytesReceived { get; set; }
 
        public double BytesSent { get; set; }
 
        public double TotalBytesToReceive { get; set; }

        public double TotalBytesToSend { get; set; }

        public int Progress { get; set; }

        public double AverageDownloadRate { get; set; }

        public bool FileTransferNoLongerInProgress { get; set; }

    }
}
