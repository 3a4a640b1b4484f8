using System;

namespace IxneVia.Client.Core.Managers
{
    /// <summary>A stream of a streaming manager started or stopped.</summary>
    public class SteamingEventArgs : EventArgs
    {
    }
}
