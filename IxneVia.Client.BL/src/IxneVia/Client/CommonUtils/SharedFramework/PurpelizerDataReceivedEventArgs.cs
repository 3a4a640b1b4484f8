/*
 * Event data that carries one string of received data; only code in its own assembly can set it.
 */
using System;

namespace IxneVia.Client.CommonUtils.SharedFramework
{
    public class PurpelizerDataReceivedEventArgs : EventArgs
    {
        public string Data { get; internal set; }
    }
}
