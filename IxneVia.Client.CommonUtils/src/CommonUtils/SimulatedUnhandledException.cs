using System;

namespace IxneVia.Client.CommonUtils
{
    /// <summary>
    /// Thrown on request (the store's crash test) and let through the handlers that log and
    /// swallow other errors, so it reaches the unhandled-exception path.
    /// </summary>
    public class SimulatedUnhandledException : Exception
    {
        public SimulatedUnhandledException(string i_Message) : base(i_Message)
        {
        }
    }
}
