using System;

namespace IxneVia.BL.Interfaces.EventArgs
{
#pragma warning disable 0436
    /// <summary>
    /// Warning 0436 is silenced because the _OW types exist both in this source and in a referenced
    /// assembly. The compiler uses the ones from source.
    /// </summary>
    public class InjectionStatusChangedEventArgs : System.EventArgs
    {
        /// <summary>
        /// Extra information which could help clear any ambiguity behind a status change (if not available, eInjectionStatusChangeInfo.None)
        /// </summary>
        public eInjectionStatusChangeInfo_OW Info { get; set; }

        /// <summary>
        /// Gets injection status
        /// </summary>
        public eInjectionStatus_OW InjectionStatus { get; set; }

        /// <summary>
        /// Gets the process name involved in this notification
        /// </summary>
        public string ProcessName { get; set; }
    }
#pragma warning restore 0436
}
